/*
 * Singleton that registers handlers for plugin messages in UnityDelegate's table.
 * RegisterMessageHandler binds message id 1 to OnTest, which logs a line and reads an ANSI string
 * from the first buffer. UnRegisterMessageHandler removes that id again.
 */
using UnityEngine;

using System;
using System.Runtime.InteropServices;

namespace Telnenex.SailCraft.PluginForU3D.Bridge
{
    public class BridgeStdMsgHandler
    {
        static private BridgeStdMsgHandler s_StdMsgHandler;

        UnityDelegate m_UnityDelegate;
        private BridgeStdMsgHandler()
        {
            // Fetching UnityDelegate here also registers the native callback on its first use.
            m_UnityDelegate = UnityDelegate.GetInstance();
        }

        public static BridgeStdMsgHandler GetInstance()
        {
            if(s_StdMsgHandler == null)
            {
                s_StdMsgHandler = new BridgeStdMsgHandler();
            }

            return s_StdMsgHandler;
        }

        public bool RegisterMessageHandler()
        {
            // AddMsgHandler leaves an already registered id unchanged, yet this method still
            // returns true.
            m_UnityDelegate.AddMsgHandler(1u, OnTest);
            return true;
        }

        public bool UnRegisterMessageHandler()
        {
            m_UnityDelegate.RemoveMsgHandler(1u);
            return true;
        }

        String m_strLevelName;
        IntPtr OnLoadLevelFromPlugin(IntPtr firstParam, IntPtr secondParam)
        {
            m_strLevelName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(firstParam);
            UnityEngine.SceneManagement.SceneManager.LoadScene(m_strLevelName);
            return IntPtr.Zero;
        }

        String m_nameTarget;
        Telnenex.SailCraft.PluginForU3D.Bridge.Vec3 m_posSetted = new Vec3();
        IntPtr OnTest(IntPtr firstParam, IntPtr secondParam)
        {
            
            LoggerSingleton<AppLogger>.Info("test from plugin");
            // firstParam is read as a zero-terminated ANSI string, and IntPtr.Zero is returned to
            // the plugin as the result.
            m_nameTarget = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(firstParam);
            return IntPtr.Zero;
        }

        
    }
}
