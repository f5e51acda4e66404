// Stand-in for the Unity engine: the Android JNI bridge (no Java here: every call gives the default value, but for the app's own asset reader)
using System;

#pragma warning disable CS8981 // the engine's own lower-case name

namespace UnityEngine
{
    public struct jvalue
    {
        public IntPtr l;
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { return -1; }
        public static IntPtr FindClass(string name) { return IntPtr.Zero; }
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return null; }
        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { }
        public static int CallIntMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return 0; }
        public static IntPtr GetStaticObjectField(IntPtr clazz, IntPtr fieldID) { return IntPtr.Zero; }
        public static string GetStaticStringField(IntPtr clazz, IntPtr fieldID) { return null; }
        public static void SetStaticStringField(IntPtr clazz, IntPtr fieldID, string val) { }
        public static void SetStaticIntField(IntPtr clazz, IntPtr fieldID, int val) { }
        public static void SetStaticDoubleField(IntPtr clazz, IntPtr fieldID, double val) { }
        public static IntPtr NewGlobalRef(IntPtr obj) { return IntPtr.Zero; }
        public static IntPtr NewStringUTF(string bytes) { return IntPtr.Zero; }
        public static void DeleteLocalRef(IntPtr obj) { }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr ConvertToJNIArray(Array array) { return IntPtr.Zero; }
    }

    public class AndroidJavaClass : IDisposable
    {
        private readonly string mClassName;

        public AndroidJavaClass(string className) { mClassName = className; }

        /// <summary>The app's own Java helper's getBytes(name) reads a file of the APK's assets, which are the
        /// StreamingAssets here (null when it is missing); every other call answers the default.</summary>
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (mClassName.EndsWith(".Unity3dHelper") && methodName == "getBytes" && typeof(T) == typeof(byte[]))
            {
                string path = System.IO.Path.Combine(Application.streamingAssetsPath, (string)args[0]);
                return System.IO.File.Exists(path) ? (T)(object)System.IO.File.ReadAllBytes(path) : default(T);
            }
            return default(T);
        }
        public void Dispose() { }
    }
}
