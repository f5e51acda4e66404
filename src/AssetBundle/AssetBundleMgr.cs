/*
 * Keeps one persistent manager that loads Unity asset bundles, caches them by name and unloads
 * them on request. On startup it reads the platform's manifest bundle, so later loads can pull in
 * each bundle's dependencies first. A bundle is read from persistentDataPath when a copy exists
 * there, otherwise from the shipped streaming-assets folder. It can be loaded at once through
 * GetAssetBundle or across frames through the GetAssetBundleAsync coroutine. Both paths share the
 * cache dictionary and a list of names in flight, which lets a second request wait instead of
 * loading the same bundle twice.
 */
using Telnenex.SailCraft.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Telnenex.SailCraft.AssetBundle
{
    public class AssetBundleMgr : MonoBehaviour {
        /// <summary>
        /// Set only by the first instance to run Awake and cleared in OnDestroy, so it is null
        /// before any manager has awakened and after the live one is destroyed.
        /// </summary>
        private static AssetBundleMgr mInstance = null;
        public static AssetBundleMgr Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// A second manager destroys its own GameObject and leaves the first in place. The manifest
        /// is loaded before the instance is published because every bundle load asks it for
        /// dependencies. DontDestroyOnLoad keeps the cache alive across scene changes.
        /// </summary>
        private void Awake()
        {
            if (mInstance != null)
            {
                LoggerSingleton<AppLogger>.Warn("AssetBundlesManager: Another AssetBundlesManager has already been created previously. " + gameObject.name + " is goning to be destroyed.");
                Destroy(gameObject);
            }
            else
            {
                if (mainfest == null)
                {
                    LoadManifestAssetBundle();
                }

                mInstance = this;
                GameObject.DontDestroyOnLoad(gameObject);
            }
        }

        public void LoadManifestAssetBundle()
        {
            // The manifest bundle is named after the platform folder, so on iOS this reads
            // "AssetBundles/ios" from streaming assets; it is always the shipped copy, never one
            // in persistentDataPath.
            string path = GetBundlePathForLoadFromFile("AssetBundles/" + GetPlatformName());
            UnityEngine.AssetBundle ab = UnityEngine.AssetBundle.LoadFromFile(path);
            mainfest = (AssetBundleManifest)ab.LoadAsset("AssetBundleManifest");
            // Unload(false) drops the bundle's file data but keeps the loaded manifest object,
            // which mainfest still references.
            ab.Unload(false);
        }

        /// <summary>
        /// Example: on Android "AssetBundles/android" becomes Application.dataPath + "!assets/AssetBundles/android";
        /// other platforms use Application.streamingAssetsPath. This is the shipped copy.
        /// </summary>
        public static string GetBundlePathForLoadFromFile(string relativePath) {
            string dataPath = Application.platform == RuntimePlatform.Android ? Application.dataPath + "!assets" : Application.streamingAssetsPath;
            return System.IO.Path.Combine(dataPath, relativePath);
        }

        private void OnDestroy()
        {
            // Checked so that a duplicate destroyed in Awake does not clear the live singleton.
            if (mInstance == this)
                mInstance = null;
        }

        public static string GetPlatformName()
        {
            return GetPlatformForAssetBundles(Application.platform);
        }

        /// <summary>
        /// Maps the runtime platform to the bundle folder name; any platform not listed here,
        /// including editor platforms, yields null.
        /// </summary>
        private static string GetPlatformForAssetBundles(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "android";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.OSXWebPlayer:
                    return "WebPlayer";
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Cache from bundle name to loaded bundle; a failed load leaves a null value under the
        /// name, so ContainsKey alone does not mean the bundle is usable.
        /// </summary>
        private Dictionary<string, UnityEngine.AssetBundle> mAssetBundleDict = new Dictionary<string, UnityEngine.AssetBundle>();
        /// <summary>
        /// Names whose load has started but not finished; async requests for the same name poll
        /// this list and wait.
        /// </summary>
        private List<string> mLoadingAssetList = new List<string>();
        private static bool _isReadAssetFromStreamingAssetsThreadFinish = false;

        /// <summary>
        /// Reads a file's bytes and hands them to OnFinish, or hands it null after a warning when
        /// the file does not exist.
        /// </summary>
        private class ReadAssetFromStreamingAssetsThread
        {
            public ReadAssetFromStreamingAssetsThread(string path, Action<byte[]> onFinish)
            {
                Path = path;
                OnFinish = onFinish;
            }
            public string Path;
            public Action<byte[]> OnFinish;
            public void ReadAssetFromStreamingAssets()
            {
                byte[] returnContent = null;
                if (!File.Exists(Path))
                {
                    LoggerSingleton<AppLogger>.Warn("File {0} no exist.", Path);
                    OnFinish(returnContent);
                    return;
                }

                returnContent = File.ReadAllBytes(Path);

                if (returnContent == null)
                {
                    LoggerSingleton<AppLogger>.Warn(string.Format("Read no bytes from file: {0}.", Path));
                    OnFinish(returnContent);
                }
                else
                {
                    OnFinish(returnContent);
                }
            }
        }
        private AssetBundleManifest mainfest;

        /// <summary>
        /// Loads a bundle synchronously on first request and returns the cached one afterwards.
        /// Dependencies from the manifest are loaded recursively before the bundle itself, so the
        /// bundle's references resolve. The name stays in mLoadingAssetList for the duration, which
        /// keeps IsAssetBundleLoading true while this call runs. A failed LoadFromFile stores and
        /// returns null.
        /// </summary>
        public UnityEngine.AssetBundle GetAssetBundle(string bundle)
        {
            if (!mAssetBundleDict.ContainsKey(bundle))
            {
                mLoadingAssetList.Add(bundle);
                // A downloaded copy takes precedence unless
                // AssetConfig.sJustUseLocalStreamingAssetBundle is set; e.g.
                // "shipicons.assetbundle" comes from persistentDataPath/shipicons.assetbundle when
                // that file exists, otherwise from streaming assets.
                string urlSteaming = Application.persistentDataPath + "/" + bundle;

                if (AssetConfig.sJustUseLocalStreamingAssetBundle)
                {
                    urlSteaming = GetBundlePathForLoadFromFile("AssetBundles/" + bundle);
                }
                else if (!File.Exists(urlSteaming))
                {
                    urlSteaming = GetBundlePathForLoadFromFile("AssetBundles/" + bundle);
                }
                string[] dps = mainfest.GetAllDependencies(bundle);
                for (int i = 0; i < dps.Length; i++)
                {
                    GetAssetBundle(dps[i]);
                }

                UnityEngine.AssetBundle asset = UnityEngine.AssetBundle.LoadFromFile(urlSteaming);
                mAssetBundleDict.Add(bundle, asset);
                mLoadingAssetList.Remove(bundle);
            }

            UnityEngine.AssetBundle abT = null;
            if (mAssetBundleDict.TryGetValue(bundle, out abT))
            {
                return abT;
            }
            return null;
        }

        public bool IsAssetBundleLoaded(string name)
        {
            return mAssetBundleDict.ContainsKey(name);
        }

        /// <summary>
        /// Linear scan of the in-flight list using string equality.
        /// </summary>
        public bool IsAssetBundleLoading(string name)
        {
            bool isLoading = false;
            int assetCount = this.mLoadingAssetList.Count;

            for (int i = 0; i < assetCount; i++)
            {
                if (this.mLoadingAssetList[i].Equals(name))
                {
                    isLoading = true;
                    break;
                }
            }
            return isLoading;
        }

        /// <summary>
        /// Coroutine counterpart of GetAssetBundle that spreads the load over frames. If the bundle
        /// is cached, the callback fires immediately. If another request is loading it, this one
        /// polls each frame until the name leaves the in-flight list and then reads the cache.
        /// Otherwise it loads missing dependencies one after another as nested coroutines, then the
        /// bundle with LoadFromFileAsync, and passes the result, possibly null, to the callback.
        /// </summary>
        public IEnumerator GetAssetBundleAsync(string bundle, Action<UnityEngine.AssetBundle> callBackAssetBundle)
        {
            if (mAssetBundleDict.ContainsKey(bundle))
            {
                if (callBackAssetBundle != null)
                {
                    callBackAssetBundle(mAssetBundleDict[bundle]);
                }
            }
            else if (IsAssetBundleLoading(bundle))
            {
                // Polls once per frame and logs a warning on each frame it still waits.
                while (IsAssetBundleLoading(bundle))
                {
                    LoggerSingleton<AppLogger>.Warn("bundle name:" + bundle + " LoadAssetBundlAsync request is processing! waitting!");
                    yield return null;
                }

                if (callBackAssetBundle != null)
                {
                    callBackAssetBundle(mAssetBundleDict[bundle]);
                }
            }
            else
            {
                mLoadingAssetList.Add(bundle);
                string urlSteaming = Application.persistentDataPath + "/" + bundle;

                if (AssetConfig.sJustUseLocalStreamingAssetBundle)
                {
                    urlSteaming = GetBundlePathForLoadFromFile("AssetBundles/" + bundle);
                }
                else if (!File.Exists(urlSteaming))
                {
                    urlSteaming = GetBundlePathForLoadFromFile("AssetBundles/" + bundle);
                }
                string[] dps = mainfest.GetAllDependencies(bundle);
                for (int i = 0; i < dps.Length; i++)
                {
                    if (!mAssetBundleDict.ContainsKey(dps[i]))
                    {
                        // Each dependency finishes before the next starts because the nested
                        // coroutine is yielded on.
                        yield return StartCoroutine(GetAssetBundleAsync(dps[i], null));
                    }
                }

                UnityEngine.AssetBundleCreateRequest asr = UnityEngine.AssetBundle.LoadFromFileAsync(urlSteaming);
                while (!asr.isDone)
                {
                    yield return null;
                }
                UnityEngine.AssetBundle asset = asr.assetBundle;
                // A synchronous GetAssetBundle call for the same name can finish while this load
                // is pending. If it stored null, the async result replaces it; if it stored a
                // different bundle, the duplicate just loaded is unloaded and the cached one is
                // kept.
                if (!mAssetBundleDict.ContainsKey(bundle))
                {
                    mAssetBundleDict.Add(bundle, asset);
                }
                else if (mAssetBundleDict[bundle] == null)
                {
                    mAssetBundleDict[bundle] = asset;
                }
                else if (asset != null && asset != mAssetBundleDict[bundle])
                {
                    asset.Unload(false);
                }
                // Removed only after the cache holds an entry for the name, so waiters that stop
                // polling find the key.
                mLoadingAssetList.Remove(bundle);

                if (callBackAssetBundle != null)
                {
                    callBackAssetBundle(mAssetBundleDict[bundle]);
                }

            }
        }

        /// <summary>
        /// Check if assetBundle exists in persistentDataPath
        /// </summary>
        /// <param name="assetBundleFileName"></param>
        /// <returns></returns>
        public bool CheckAssetBundleExistsInPersistentDataPath(string assetBundleFileName)
        {
            string file = Path.Combine(Application.persistentDataPath, assetBundleFileName);
            return File.Exists(file);
        }
        /// <summary>
        /// Fetches a file's bytes through a static Java helper method via AndroidJavaClass; any
        /// exception is logged at info level and null is returned.
        /// </summary>
        public static byte[] ReadAssetFromStreamingAssets(string filename)
        {
            byte[] returnContent = null;
            try
            {
                UnityEngine.AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.galdavik.sailcraftonline.uqutils.Unity3dHelper");
                returnContent = jc.CallStatic<byte[]>("getBytes", filename);
            }
            catch (Exception ex)
            {
                LoggerSingleton<AppLogger>.Info(ex.Message);
                return returnContent;
            }
            return returnContent;
        }

        /// <summary>
        /// Call this on level is end.
        /// </summary>
        /// <param name="isUnloadAllLoadedObjs">
        /// Should unload all loaded objs.
        /// For the situation, when Instantiated an object from AssetBundle, and then call UnloadAll(false).
        /// Which when call Destory() will loss prefab connection.
        /// https://docs.unity3d.com/ScriptReference/AssetBundle.Unload.html
        /// </param>
        public void UnloadAll(bool isUnloadAllLoadedObjs = false)
        {
            // Unloads every cached bundle, skipping null entries from failed loads, then empties
            // the cache; names in the in-flight list are not touched.
            foreach (KeyValuePair<string, UnityEngine.AssetBundle> item in mAssetBundleDict)
            {
                if (item.Value != null)
                {
                    item.Value.Unload(isUnloadAllLoadedObjs);
                }
            }
            mAssetBundleDict.Clear();
        }

        /// <summary>
        /// Unloads and forgets one bundle; a null entry is only logged before removal, and an
        /// unknown name does nothing. Bundles that depend on it stay cached.
        /// </summary>
        public void UnloadBundle(string bundle, bool unloadedAllloadedObjects)
        {
            if (mAssetBundleDict.ContainsKey(bundle))
            {
                UnityEngine.AssetBundle ab = mAssetBundleDict[bundle];
                if (ab != null)
                {
                    ab.Unload(unloadedAllloadedObjects);
                }
                else
                {
                    LoggerSingleton<AppLogger>.Info("{0} is null", bundle);
                }
                mAssetBundleDict.Remove(bundle);
            }

        }

        /// <summary>
        /// Lists the cache size and names in dictionary enumeration order, e.g. two cached bundles
        /// give "count=2 default.assetbundle zion.assetbundle".
        /// </summary>
        public override string ToString()
        {
            string retString = string.Format("count={0}", mAssetBundleDict.Count);
            foreach (KeyValuePair<string, UnityEngine.AssetBundle> item in mAssetBundleDict)
            {
                retString += " " + item.Key;
            }
            return retString;
        }


        /// <summary>
        /// The read itself runs synchronously inside the coroutine; the coroutine then waits one
        /// frame before passing the bytes, or null on failure, to onReadFinish.
        /// </summary>
        public static IEnumerator ReadAssetFromStreamingAssetsSync(string filename, Action<byte[]> onReadFinish)
        {
            byte[] returnContent = null;
            returnContent = ReadAssetFromStreamingAssets(filename);
            yield return null;

            onReadFinish(returnContent);
        }


    }
}
