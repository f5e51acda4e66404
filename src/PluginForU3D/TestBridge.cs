/*
 * Debug component with an on-screen test button. Pressing it writes an Int32 into the first bridge
 * buffer, sends message 501 to the plugin, and logs the Int32 found at the pointer the plugin
 * returns.
 */
using UnityEngine;

using System;
using System.Runtime.InteropServices;

using Telnenex.SailCraft.PluginForU3D.Bridge;

namespace Telnenex.SailCraft.PluginForU3D
{
    public class TestBridge : MonoBehaviour
    {

        UnityDelegate unityDelegate;

        BridgeMemory bridgeMemory;


        [DllImport("ASimplePlugin", EntryPoint = "PrintANumber")]
        private static extern int PrintANumber();
        [DllImport("ASimplePlugin", EntryPoint = "PrintHello")]
        private static extern IntPtr PrintHello();
        [DllImport("ASimplePlugin", EntryPoint = "AddTwoIntegers")]
        private static extern int AddTwoIntegers(int i1, int i2);
        [DllImport("ASimplePlugin", EntryPoint = "AddTwoFloats")]
        private static extern float AddTwoFloats(float f1, float f2);

        // Use this for initialization
        void Start()
        {
            // Getting UnityDelegate first registers the callback and allocates the shared buffers
            // before BridgeMemory is fetched.
            unityDelegate = UnityDelegate.GetInstance();

            bridgeMemory = BridgeMemory.GetInstance();
        }


        void OnGUI()
        {
            if (GUI.Button(new Rect(200, 200, 200, 200), "test"))
            {
                Int32 i = 2;
                bridgeMemory.FirstParam_ReadFromObject(i);

                IntPtr res = PluginDelegate.SendMessageToPlugin(501, bridgeMemory.firstParam, bridgeMemory.secondParam);

                // This read assumes the plugin returned a non-null pointer to an Int32.
                Int32 resIn = Marshal.ReadInt32(res);
                LoggerSingleton<AppLogger>.Info("return from plugin :" + resIn);
                // This pairs with the write above and releases anything StructureToPtr allocated
                // for the boxed value.
                bridgeMemory.FirstParam_ClearRefBuffer(i);
            }

        }
    }
}
