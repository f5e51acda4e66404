// Stand-in for the Unity engine: UnityEngine.SceneManagement (LoadScene and sceneLoaded)
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal string mName;

        /// <summary>The scene's root objects (active or not), in the order they were made.</summary>
        public GameObject[] GetRootGameObjects()
        {
            return Engine.Objects.FindAll(go => Object.Alive(go) && go.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        static string sPending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The scene that holds the objects: there is one at a time.</summary>
        public static Scene GetActiveScene() { return new Scene(); }

        /// <summary>Takes effect at the end of the frame: every root object not kept by DontDestroyOnLoad is destroyed,
        /// EngineLoop.SceneLoading lets the host build the scene's objects, then sceneLoaded is raised.</summary>
        public static void LoadScene(string sceneName) { sPending = sceneName; }

        internal static void LoadPending()
        {
            if (sPending == null) return;
            string name = sPending;
            sPending = null;
            foreach (GameObject go in Engine.Objects.ToArray())
            {
                if (Object.Alive(go) && go.transform.parent == null && !go.mKeep) Engine.DestroyNow(go);
            }
            EngineLoop.RaiseSceneLoading(name);
            Action<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null) handler(new Scene { mName = name }, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sPending = null;
            sceneLoaded = null;
        }
    }
}
