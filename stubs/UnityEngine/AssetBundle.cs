// Stand-in for the Unity engine: AssetBundle (the stand-in's plain-text bundle format), its requests and the manifest
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// A bundle file is UTF-8 text: a line "#asset NAME" starts an asset whose content is every following line up to the
    /// next "#asset " line. LoadAsset&lt;TextAsset&gt; gives that text; a GameObject is built from it as a view file is (see Prefab: empty
    /// text, a blank object); any other type gives a blank object of that type named NAME. An untyped LoadAsset goes by the name's extension (.prefab: GameObject, .mat: Material, .png/.jpg/.tga:
    /// Texture2D, .wav/.mp3/.ogg: AudioClip, none or other: TextAsset); the asset "AssetBundleManifest" is the manifest.
    /// A name is matched whole or without its folder and extension, ignoring case.
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly HashSet<string> sLoaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly string mPath;
        readonly Dictionary<string, string> mAssets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> mOrder = new List<string>();
        readonly Dictionary<string, Object> mCache = new Dictionary<string, Object>();

        AssetBundle(string path, string text)
        {
            mPath = path;
            name = Path.GetFileName(path);
            string current = null;
            StringBuilder content = new StringBuilder();
            string t = text.Replace("\r\n", "\n");
            if (t.EndsWith("\n")) t = t.Substring(0, t.Length - 1);
            foreach (string line in (t + "\n#asset ").Split('\n'))
            {
                if (line.StartsWith("#asset "))
                {
                    if (current != null)
                    {
                        if (content.Length > 0) content.Length--;
                        mAssets[current] = content.ToString();
                        mOrder.Add(current);
                    }
                    current = line.Substring(7).Trim();
                    content.Clear();
                }
                else if (current != null) content.Append(line).Append('\n');
            }
        }

        internal static void Reset() { lock (sLoaded) sLoaded.Clear(); }

        /// <summary>An APK path (".../!assets/x") reads StreamingAssets/x. Null for a missing file or a bundle already loaded.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            int apk = path.IndexOf("!assets/", StringComparison.Ordinal);
            if (apk >= 0) path = Application.streamingAssetsPath + "/" + path.Substring(apk + 8);
            string full = Path.GetFullPath(path);
            if (!File.Exists(full)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            lock (sLoaded)
            {
                if (!sLoaded.Add(full)) { Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
            }
            return new AssetBundle(full, File.ReadAllText(full, Encoding.UTF8));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // The bundle is read synchronously and the request comes back already done, whereas
            // Unity loads it over later frames; a coroutine that yields this request still resumes
            // only on the next frame.
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path), isDone = true };
        }

        string FindName(string assetName)
        {
            if (mAssets.ContainsKey(assetName)) return assetName;
            foreach (string n in mOrder)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(n), assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(n), assetName, StringComparison.OrdinalIgnoreCase)) return n;
            }
            return null;
        }

        static Type TypeOf(string assetName)
        {
            if (Path.GetFileName(assetName) == "AssetBundleManifest") return typeof(AssetBundleManifest);
            switch (Path.GetExtension(assetName).ToLowerInvariant())
            {
                case ".prefab": return typeof(GameObject);
                case ".mat": return typeof(Material);
                case ".png": case ".jpg": case ".tga": return typeof(Texture2D);
                case ".wav": case ".mp3": case ".ogg": return typeof(AudioClip);
                default: return typeof(TextAsset);
            }
        }

        Object Make(string n, Type type)
        {
            if (type == typeof(Object)) type = TypeOf(n);
            string key = type.FullName + "|" + n;
            Object asset;
            if (mCache.TryGetValue(key, out asset)) return asset;
            string shortName = Path.GetFileNameWithoutExtension(n);
            if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(Encoding.UTF8.GetBytes(mAssets[n]));
            else if (type == typeof(AssetBundleManifest)) asset = new AssetBundleManifest(mAssets[n]);
            else if (type == typeof(GameObject)) asset = Prefab.Build(shortName, mAssets[n].Split('\n'), mPath + "#" + n);
            else if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(shortName, true);
                asset = type == typeof(Transform) ? go.transform : go.AddComponent(type);
            }
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) asset = (Object)Activator.CreateInstance(type, true);
            if (asset == null) return null;
            asset.name = shortName;
            mCache[key] = asset;
            return asset;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            string n = FindName(name);
            return n == null ? null : Make(n, type);
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            // The asset is loaded at once and the request comes back finished, unlike Unity's
            // background load.
            return new AssetBundleRequest { asset = LoadAsset(name, type), isDone = true };
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (string n in mOrder)
            {
                // The type is judged only from the name's extension, so LoadAllAssets<Material>
                // gives just the assets named *.mat, whereas Unity goes by each asset's real type.
                if (!typeof(T).IsAssignableFrom(TypeOf(n))) continue;
                T a = Make(n, typeof(T)) as T;
                if (a != null) list.Add(a);
            }
            return list.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (sLoaded) sLoaded.Remove(mPath);
            if (unloadAllLoadedObjects) foreach (Object o in mCache.Values) o.mDestroyed = true;
            mCache.Clear();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>Parsed from the JSON object {"bundle": ["dependency", ...], ...}.</summary>
    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> mDependencies = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    List<string> deps = new List<string>();
                    foreach (JsonElement e in p.Value.EnumerateArray()) deps.Add(e.GetString());
                    mDependencies[p.Name] = deps.ToArray();
                }
            }
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            string[] deps;
            // Only the names listed for this bundle in the JSON come back, as a fresh copy on each
            // call; Unity's GetAllDependencies also includes indirect dependencies, which this
            // stub does not follow.
            return mDependencies.TryGetValue(assetBundleName, out deps) ? (string[])deps.Clone() : new string[0];
        }
    }
}
