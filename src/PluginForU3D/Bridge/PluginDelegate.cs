/*
 * Declares the native entry point that sends a message id and two buffer addresses to PluginForU3D
 * and returns the plugin's result pointer.
 */
using UnityEngine;

using System;
using System.Runtime.InteropServices;

namespace Telnenex.SailCraft.PluginForU3D.Bridge
{
    public class PluginDelegate
    {

        [DllImport("PluginForU3D", EntryPoint = "OnMessageFromUnity")]
        public static extern IntPtr SendMessageToPlugin(UInt32 msg, IntPtr firstParam, IntPtr secondPtr);
    }
}
