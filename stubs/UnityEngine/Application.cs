// Stand-in for the Unity engine: Application, Debug, SystemInfo, Screen, QualitySettings and the enums they use
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }
    public enum ThreadPriority { Low = 0 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Fed by every Debug.Log*, with its LogType.</summary>
        public static event LogCallback logMessageReceived;

        public static string dataPath { get; private set; }
        public static string streamingAssetsPath { get; private set; }
        public static string persistentDataPath { get; private set; }
        /// <summary>
        /// Always "1.0.0" in this stub, whereas Unity reports the version set in the project's
        /// player settings.
        /// </summary>
        public static string version { get { return "1.0.0"; } }
        /// <summary>Android: the code paths the game takes on its main platform.</summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always true in this stub, whereas Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Fixed to local-network reachability, so a lost connection is never seen here, whereas
        /// Unity reports the device's current network state.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }

        static int sMainThread;
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> sPendingLogs = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        static Application() { Reset(Path.GetFullPath("Assets"), Path.GetFullPath("persistent")); }

        internal static void Reset(string assetsPath, string persistent)
        {
            sMainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            dataPath = assetsPath.TrimEnd('/', '\\');
            streamingAssetsPath = dataPath + "/StreamingAssets";
            persistentDataPath = persistent.TrimEnd('/', '\\');
            targetFrameRate = -1;
            backgroundLoadingPriority = (ThreadPriority)2;
            logMessageReceived = null;
        }

        /// <summary>There is no browser: the URL is written to the console.</summary>
        public static void OpenURL(string url) { Console.WriteLine("[Application.OpenURL] " + url); }

        /// <summary>Ends the frame loop at the end of the current frame.</summary>
        public static void Quit() { Engine.QuitRequested = true; }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            TextWriter w = type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error;
            w.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            if (type == LogType.Exception) w.WriteLine(stackTrace);
            Action raise = () =>
            {
                LogCallback handler = logMessageReceived;
                try { if (handler != null) handler(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("logMessageReceived handler failed: " + e); }
            };
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == sMainThread) raise();
            else sPendingLogs.Enqueue(raise);
        }

        /// <summary>Messages logged on other threads reach logMessageReceived on the main thread, in the next frame.</summary>
        internal static void PumpLogs()
        {
            Action raise;
            while (sPendingLogs.TryDequeue(out raise)) raise();
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always false in this stub, whereas Unity gives true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Application.Log(Convert.ToString(message), "", LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Application.Log(string.Format(format, args), "", LogType.Log); }
        public static void LogWarning(object message) { Application.Log(Convert.ToString(message), "", LogType.Warning); }
        public static void LogError(object message) { Application.Log(Convert.ToString(message), Environment.StackTrace, LogType.Error); }
        internal static void LogException(Exception exception)
        {
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return Environment.StackTrace; }
    }

    /// <summary>A plain machine: the values are fixed except the device id, taken from the machine's name.</summary>
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static bool supportsImageEffects { get { return false; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static int graphicsShaderLevel { get { return 30; } }
        public static int systemMemorySize { get { return 4096; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1280 by 720 in this stub, whereas Unity reports the
        /// current window or screen size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class QualitySettings
    {
        static int sLevel = 2;
        /// <summary>
        /// A fixed list of six names and a starting level of 2 in this stub, whereas Unity takes
        /// both from the quality levels set in the project.
        /// </summary>
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int GetQualityLevel() { return sLevel; }
        public static void SetQualityLevel(int index) { sLevel = index; }
    }
}
