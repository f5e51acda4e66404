/*
 * Routes messages from the native PluginForU3D library to managed handlers keyed by UInt32 id. The
 * first GetInstance call builds the handler table, registers the static OnMessageFromPlugin
 * callback with the plugin, and creates BridgeMemory so the shared buffers exist. Each incoming
 * message is then looked up and passed to its handler.
 */
using UnityEngine;

using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Telnenex.SailCraft.PluginForU3D.CommonTools;

namespace Telnenex.SailCraft.PluginForU3D.Bridge
{
    public class UnityDelegate
    {
        private static UnityDelegate g_UnityDelegate = null;
        private static System.Object _lock = new System.Object();

        public delegate IntPtr FunMsgHandler(IntPtr firstParam, IntPtr secondParam);
        public delegate IntPtr FunOnMessageFromPlugin(UInt32 msg, IntPtr firstParam, IntPtr secondParam);
        [DllImport("PluginForU3D", EntryPoint = "SetSendMessageToUnity")]
        public static extern Boolean SetOnMessageFromPlugin(FunOnMessageFromPlugin del);
        /// <summary>
        /// Keeping the delegate in a static field keeps it reachable, so it is not collected while
        /// the plugin holds its function pointer.
        /// </summary>
        public static FunOnMessageFromPlugin funOnMessageFromPlugin;

        private UInt32EqualityComparer intComparer = new UInt32EqualityComparer();


        /// <summary>
        /// This table is static but is created in the private constructor, so GetMsgHandlerById and
        /// the callback rely on GetInstance having run first.
        /// </summary>
        private static Dictionary<UInt32, FunMsgHandler> m_msgHandlers;

        private UnityDelegate()
        {
            m_msgHandlers = new Dictionary<uint, FunMsgHandler>(intComparer);
        }

        public void RegisterTiBridge()
        {
            LoggerSingleton<AppLogger>.Info("start register bridge");
            funOnMessageFromPlugin = new FunOnMessageFromPlugin(OnMessageFromPlugin);
            SetOnMessageFromPlugin(funOnMessageFromPlugin);

            // The returned instance is not used; the call exists so BridgeMemory's constructor
            // allocates the buffers and hands them to the plugin.
            BridgeMemory bm = BridgeMemory.GetInstance();
        }


        public static UnityDelegate GetInstance()
        {
            if (g_UnityDelegate == null)
            {
                // The second null test stops two threads that both passed the first test from each
                // creating an instance.
                lock (_lock)
                {
                    if (g_UnityDelegate == null)
                    {
                        g_UnityDelegate = new UnityDelegate();
                        g_UnityDelegate.RegisterTiBridge();
                    }
                }

            }

            return g_UnityDelegate;
        }

        [MonoPInvokeCallback(typeof(FunOnMessageFromPlugin))]
        private static IntPtr OnMessageFromPlugin(UInt32 msg, IntPtr firstParam, IntPtr secondParam)
        {
            LoggerSingleton<AppLogger>.Info("msg from plugin : " + msg);
            FunMsgHandler handler = GetMsgHandlerById(msg);
            if(handler != null)
            {
               return handler(firstParam, secondParam);
            }
            
            // Returns 1 to the plugin when no handler is registered for msg; a handler's own
            // result is passed back unchanged.
            return (IntPtr)1;
        }

        public bool AddMsgHandler(UInt32 msgId, FunMsgHandler handler)
        {
            // The first handler registered for an id stays in place, and any later registration
            // for that id returns false.
            if(!m_msgHandlers.ContainsKey(msgId))
            {
                m_msgHandlers.Add(msgId, handler);
                return true;
            }
            return false;
        }

        public static FunMsgHandler GetMsgHandlerById(UInt32 msgId)
        {
            if(m_msgHandlers.ContainsKey(msgId))
            {
                return m_msgHandlers[msgId];
            }

            return null;
        }

        public bool RemoveMsgHandler(UInt32 msgId)
        {
            if(m_msgHandlers.ContainsKey(msgId))
            {
                m_msgHandlers.Remove(msgId);
                return true;
            }
            return false;
        }
    }
}
