// Stand-in for the Unity engine: the frame loop (EngineLoop, the entry point for the host and tests)
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's entry point: Init, then Frame() again and again (or Run). All engine work runs on the calling thread.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Raised with the scene's name when SceneManager.LoadScene takes effect (after the old scene's objects
        /// are destroyed, before SceneManager.sceneLoaded): the host builds the scene's objects here.</summary>
        public static event Action<string> SceneLoading;

        /// <summary>Resets the engine: destroys every object, clears the stand-in's state, Time to 0, PlayerPrefs read
        /// again from the new folder.</summary>
        public static void Init(string assetsPath, string persistentDataPath)
        {
            foreach (GameObject go in Engine.Objects.ToArray()) if (go.transform.parent == null) Engine.DestroyNow(go);
            Engine.Reset();
            Application.Reset(assetsPath, persistentDataPath);
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            Time.Reset();
            Prefab.Reset();
            PlayerPrefs.Reset();
            AssetBundle.Reset();
            Networking.UnityWebRequest.Reset();
            SceneManagement.SceneManager.Reset();
            Random.Reset();
            LayerMask.Reset();
        }

        /// <summary>Runs one frame: Start, Update, invokes, coroutines, LateUpdate, end-of-frame coroutines, destroys,
        /// scene load. False once Application.Quit was called.</summary>
        public static bool Frame()
        {
            if (Engine.Quitted) return false;
            Time.Advance(Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 30f);
            Application.PumpLogs();
            Networking.UnityWebRequest.Pump();
            MonoBehaviour[] all = Engine.LiveBehaviours();
            foreach (MonoBehaviour b in all)
            {
                if (!b.mStarted && b.enabled && Engine.IsLive(b))
                {
                    b.mStarted = true;
                    MethodInfo m = Engine.FindMethod(b.GetType(), "Start", 0);
                    IEnumerator routine = m == null ? null : Engine.Invoke(b, m, null) as IEnumerator;
                    if (routine != null) b.StartCoroutine(routine);
                }
            }
            Engine.CallAll(all, "Update");
            Engine.RunInvokes();
            Engine.RunCoroutines(false);
            Engine.CallAll(Engine.LiveBehaviours(), "LateUpdate");
            Engine.RunCoroutines(true);
            Engine.EndOfFrame();
            if (Engine.QuitRequested)
            {
                Engine.CallAll(Engine.LiveBehaviours(), "OnApplicationQuit");
                Engine.Quitted = true;
                return false;
            }
            return true;
        }

        /// <summary>Runs frames until Application.Quit or maxFrames; with realTime, each frame waits until the wall clock
        /// has caught up with Time.realtimeSinceStartup (so network time-outs and game timers agree).</summary>
        public static int Run(int maxFrames, bool realTime = false)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double start = Time.realtimeSinceStartup;
            int n = 0;
            while (n < maxFrames && Frame())
            {
                n++;
                if (!realTime) continue;
                double ahead = Time.realtimeSinceStartup - start - clock.Elapsed.TotalSeconds;
                if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            return n;
        }

        internal static void RaiseSceneLoading(string name) { if (SceneLoading != null) SceneLoading(name); }
    }
}
