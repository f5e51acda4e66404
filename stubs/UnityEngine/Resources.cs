// Stand-in for the Unity engine: Resources (text assets from Assets/Resources) and TextAsset
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] mBytes;
        public TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] bytes) { mBytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(mBytes); } }
        public byte[] bytes { get { return mBytes; } }
    }

    public static class Resources
    {
        /// <summary>A TextAsset read from Assets/Resources/&lt;path&gt; with any extension, or a GameObject (or its component of
        /// the type) built from the view file &lt;path&gt;.prefab (see Prefab); any other type is an engine asset that isn't here,
        /// so null, as for a missing asset.</summary>
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = InFolders(Path.Combine(Application.dataPath, "Resources"), path);
            if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)) && File.Exists(full + ".prefab")) return Prefab.Load(full + ".prefab", path);
            if (typeof(Component).IsAssignableFrom(systemTypeInstance) && File.Exists(full + ".prefab")) return Prefab.Load(full + ".prefab", path).GetComponent(systemTypeInstance);
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = File.Exists(full) ? full : null;
            if (file == null)
            {
                foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                {
                    if (!f.EndsWith(".meta") && Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) { file = f; break; }
                }
            }
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(full) };
        }

        /// <summary>The path under the root with each folder matched ignoring case, as the engine matches Resources paths.</summary>
        static string InFolders(string root, string path)
        {
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string exact = Path.Combine(root, parts[i]);
                root = Directory.Exists(exact) || !Directory.Exists(root) ? exact
                    : Array.Find(Directory.GetDirectories(root), d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) ?? exact;
            }
            return Path.Combine(root, parts[parts.Length - 1]);
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
