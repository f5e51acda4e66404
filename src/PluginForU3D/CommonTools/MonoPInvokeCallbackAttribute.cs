/*
 * Attribute that marks a static method as a native callback and records its delegate type, as used
 * on UnityDelegate.OnMessageFromPlugin.
 */
using UnityEngine;

using System;


namespace Telnenex.SailCraft.PluginForU3D.CommonTools
{
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        private Type type;
        public MonoPInvokeCallbackAttribute(Type t) { type = t; }
    }
}
