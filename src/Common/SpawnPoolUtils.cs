using System;
using System.Collections.Generic;
using System.IO;
using Telnenex.SailCraft;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Utils;
using PathologicalGames;
using UnityEngine;

namespace Telnenex.SailCraft.Common
{
    public class SpawnPoolUtils
    {
        public const string ShipPoolName = "Ship";

        public const string ChessPoolName = "Chess";

        public const string FXPoolName = "FX";

        public const string BattleFXPoolName = "BattleFX";

        public const string FloatLabelPoolName = "FloatLabel";

        //3D UI模型对象对象池
        public const string UIFXPoolName = "UIFX";

        /// <summary>
        /// 船舰预加载上限
        /// </summary>
        public static int ShipPrefabPoolLimit = 20;

        /// <summary>
        /// Ship prefab key, as cut by FixShipPrefabName, to the live instances spawned from it; an
        /// empty list marks a ship that CleanPrefabPool may unload.
        /// </summary>
        private static Dictionary<String, List<GameObject>>
        sShipPrefabSpawnedDic = new Dictionary<string, List<GameObject>>();

        /// <summary>
        /// Ship name, as cut by FixShipName, to that ship's textures by asset name; filled on first
        /// preload and emptied when the ship is cleaned.
        /// </summary>
        private static Dictionary<String, Dictionary<String, Texture2D>>
        sShipDestroyTextureDic = new Dictionary<string, Dictionary<string, Texture2D>>();

        /// <summary>
        /// Ship names containing any of these (case-insensitive) are never unloaded by
        /// CleanPrefabPool, even when idle.
        /// </summary>
        public static String[] TownShipNames = new String[] { "mother", "merchant", "supply", "guild", "mine", "labship", "energy", "functionwar","woker"};

        public static Dictionary<String, Dictionary<String, Texture2D>> ShipDestroyTextureDic
        {
            get { return sShipDestroyTextureDic; }
        }

        /// <summary>
        /// Replaces both ship tables without destroying what they hold; pools created earlier keep
        /// their prefabs.
        /// </summary>
        public static void ClearAllShipStuff()
        {
            sShipDestroyTextureDic = new Dictionary<string, Dictionary<string, Texture2D>>();
            sShipPrefabSpawnedDic = new Dictionary<string, List<GameObject>>();
        }

        /// <summary>
        ///   <para>Creates a new SpawnPool and adds it to PoolManager.Pools. If a SpawnPool already exists, it returns that instance and can optionally change the transform group parent.</para>
        /// </summary>
        /// <param name="poolName">The new pool's name.</param>
        /// <returns>
        ///   <para>The new pool.</para>
        /// </returns>
        public static SpawnPool CreateSpawnPool(string poolName)
        {
            SpawnPool spawnPool;
            // Returns an existing pool unchanged, so dontDestroyOnLoad is only set on pools
            // created here.
            if (PoolManager.Pools.TryGetValue(poolName, out spawnPool))
                return spawnPool;
            spawnPool = PoolManager.Pools.Create(poolName);
            spawnPool.dontDestroyOnLoad = true; //防止切换场景时候对象池被销毁
            return spawnPool;
        }

        #region 预加载 KIM From Resources

        public static Transform PreLoadSpawnItemFromResources(string poolName, string prefabPath, int preloadAmount = 1)
        {
            SpawnPool cSpawnPool = CreateSpawnPool(poolName);
                
            string fileName = Path.GetFileNameWithoutExtension(prefabPath);
            Transform prefab;
            // The pool key is the file name without extension, so two paths ending in the same
            // file name share one pool entry.
            if (!cSpawnPool.prefabs.TryGetValue(fileName, out prefab))
            {
                prefab = Resources.Load(prefabPath, typeof (Transform)) as Transform;
                if (prefab == null)
                {
                    AppLogger.Warn(string.Format("The prefab: {0} cannot load from resources", prefabPath));
                    return null;
                }
                // Renamed so the prefab name matches the key that SpawnItem derives from a path.
                prefab.name = fileName;

                PrefabPool prefabPool = new PrefabPool(prefab);
                prefabPool.preloadAmount = preloadAmount;
                cSpawnPool.CreatePrefabPool(prefabPool);
                // Also recorded in the per-prefab options list, as every preload here does.
                cSpawnPool._perPrefabPoolOptions.Add(prefabPool);
            }
            return prefab;
        }

        #endregion

        #region 预加载 KIM

        public static Transform PreLoadSpawnShipFromAssetBundle(string poolName, string bundleName, string prefabName,
            int preloadAmount = 1)
        {
            SpawnPool cSpawnPool = CreateSpawnPool(poolName);

            
            Transform prefab;
            // Only the first preload of a prefab name loads the bundle; later calls return the
            // pooled prefab.
            if (!cSpawnPool.prefabs.TryGetValue(prefabName, out prefab))
            {
                GameObject[] goArray = AssetBundleUtils.LoadAll<GameObject>(bundleName, false);
                Texture2D[] textureArray = AssetBundleUtils.LoadAll<Texture2D>(bundleName, true);
                
                Dictionary<String, Texture2D> destroyDic = new Dictionary<string, Texture2D>();


                // Textures are checked before the prefabs, so a bundle without textures fails even
                // if it has prefabs.
                if (textureArray == null)
                {
                    AppLogger.Warn(string.Format("The prefab: {0} cannot load from bundle: {1},because ship destroyTexture is null ", prefabName,bundleName));
                    return null;
                }
                for (int i = 0; i < textureArray.Length; i++)
                {
                    destroyDic.Add(textureArray[i].name,textureArray[i]);
                }
                // Dictionary.Add throws if this ship name is already present, for example when a
                // second prefab name reduces to the same name.
                sShipDestroyTextureDic.Add(FixShipName(prefabName), destroyDic);


                // Reached after the textures were stored, so a failure here leaves a texture entry
                // with no prefab pool.
                if (goArray == null || goArray.Length == 0)
                {
                    AppLogger.Warn(string.Format("The prefab: {0} cannot load from bundle: {1} ", prefabName, bundleName));
                    return null;
                }

                for (int i = 0; i < goArray.Length; i++)
                {
                    Transform t = goArray[i].transform;
                    // Only objects whose name contains "prefab" become pooled prefabs; other
                    // objects in the bundle are ignored.
                    if (t.name.Contains("prefab"))
                    {
                        PrefabPool prefabPool = new PrefabPool(t);
                        prefabPool.preloadAmount = preloadAmount;
                        cSpawnPool.CreatePrefabPool(prefabPool);
                        cSpawnPool._perPrefabPoolOptions.Add(prefabPool);
                    }
                }

                // Starts the ship with no live instances; SpawnItem adds the entry if it is missing.
                sShipPrefabSpawnedDic.Add(FixShipPrefabName(prefabName), new List<GameObject>());

            }
            // Indexes by prefabName, so one of the pooled objects must have exactly this name or
            // this throws.
            return cSpawnPool.prefabPools[prefabName].prefab;
        }

        private static bool IsTownShip(String shipName)
        {
            shipName = shipName.ToLower();
            for (int i = 0; i < TownShipNames.Length; i++)
            {
                if (shipName.Contains(TownShipNames[i]))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// If the second-to-last character is a digit, everything from the last '_' on is dropped;
        /// otherwise the name is kept. Needs at least two characters, and a '_' whenever that test
        /// passes.
        /// </summary>
        public static String FixShipPrefabName(String name)
        {
            if (Utils.Utils.IsInt(name.Substring(name.Length - 2, 1)))
            {
                return name.Substring(0, name.LastIndexOf("_"));
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Keeps the text after the last "prefab_" (7 characters), then drops a trailing "_NN" the
        /// same way as FixShipPrefabName.
        /// </summary>
        private static String FixShipName(String name)
        {
            String shipName = name.Substring(name.LastIndexOf("prefab_") + 7);
            if (Utils.Utils.IsInt(shipName.Substring(shipName.Length - 2, 1)))
            {
                return shipName.Substring(0, shipName.LastIndexOf("_"));
            }
            else
            {
                return shipName;
            }
        }

        public static Transform PreLoadSpawnItemFromAssetBundle(string poolName, string bundleName, string prefabName,
            int preloadAmount = 1)
        {
            if (poolName.Equals(ShipPoolName))
            {
                // preloadAmount is not passed on, so ships always use the default of 1.
                return PreLoadSpawnShipFromAssetBundle(poolName, bundleName, prefabName);
            }
            SpawnPool cSpawnPool = CreateSpawnPool(poolName);
            Transform prefab;
            if (!cSpawnPool.prefabs.TryGetValue(prefabName, out prefab))
            {
                GameObject cAssetGameObject = AssetBundleUtils.Load<GameObject>(bundleName, prefabName, false);
                if (cAssetGameObject == null)
                {
                    AppLogger.Warn(string.Format("The prefab: {0} cannot load from bundle: {1} ", prefabName,bundleName));
                    return null;
                }
                prefab = cAssetGameObject.transform;
                PrefabPool prefabPool = new PrefabPool(prefab);
                prefabPool.preloadAmount = preloadAmount;
                cSpawnPool.CreatePrefabPool(prefabPool);
                cSpawnPool._perPrefabPoolOptions.Add(prefabPool);
            }

            return prefab;
        }

        #endregion

        public static Transform PreLoadSpawnItem(string poolName, Transform prefabTransform, int preloadAmount = 1)
        {
            SpawnPool cSpawnPool = CreateSpawnPool(poolName);
            // The transform's own name is the pool key, so prefabs sharing a name share one entry.
            string fileName = prefabTransform.name;
            Transform prefab;
            if (!cSpawnPool.prefabs.TryGetValue(fileName, out prefab))
            {
                prefab = prefabTransform;

                PrefabPool prefabPool = new PrefabPool(prefab);
                prefabPool.preloadAmount = preloadAmount;
                cSpawnPool.CreatePrefabPool(prefabPool);
                cSpawnPool._perPrefabPoolOptions.Add(prefabPool);
            }
            return prefab;
        }

        /// <summary>
        /// 判断池种是否已经预加载预置到对象池
        /// </summary>
        public static bool HasPooledItem(string poolName, string prefabName)
        {
            SpawnPool cSpawnPool;
            if (!PoolManager.Pools.TryGetValue(poolName, out cSpawnPool)) return false;

            return cSpawnPool.prefabs.ContainsKey(prefabName);
        }

        #region Spawn  Extension

        /// <summary>
        ///   <para>Spawn a preloaded instance from the SpawnPool. Can be specified with or without flags nor parent to parent the instance to once spawned.\n\nSees the Spawned section above for more on using Spawn.\n</para>
        /// </summary>
        /// <param name="poolName">Name of the SpawnPool to spawn from. You can optionally provide just the source to let it infer the pool.</param>
        /// <param name="prefabPath">Name of the prefab to spawn in the SpawnPool. If this was not preloaded you will receive an error.</param>
        /// <returns>
        ///   <para>The spawned prefab, ready for use.</para>
        /// </returns>
        public static Transform SpawnItem(string poolName, string prefabPath)
        {
            SpawnPool cSpawnPool;
            // Returns null if the pool was never created; the pool itself is asked for the file
            // name only.
            if (!PoolManager.Pools.TryGetValue(poolName, out cSpawnPool)) return null;
            string fileName = Path.GetFileNameWithoutExtension(prefabPath);

            return cSpawnPool.Spawn(fileName);
        }

        /// <summary>
        ///   <para>Spawn a preloaded instance from the SpawnPool to parent to once spawned. Can be provided with flags to handle additional settings on Spawn.\n\nSees the Spawned section above for more on using Spawn.\n</para>
        /// </summary>
        /// <param name="poolName">Name of the SpawnPool to spawn from. You can optionally provide just the source to let it infer the pool.</param>
        /// <param name="prefab">Name of the prefab to spawn in the SpawnPool. If this was not preloaded you will receive an error.</param>
        /// <param name="parent">The parent to set the spawned prefab instance to.</param>
        /// <returns>
        ///   <para>The spawned prefab instance, ready for use.</para>
        /// </returns>
        public static Transform SpawnItem(string poolName, Transform prefab, Transform parent)
        {
            SpawnPool cSpawnPool;
            if (!PoolManager.Pools.TryGetValue(poolName, out cSpawnPool)) return null;
            Transform t = cSpawnPool.Spawn(prefab, parent);
            // Ship spawns are tracked so idle ships can be found, and each spawn may trigger
            // cleanup.
            if (poolName.Equals(ShipPoolName))
            {
                
                // A prefab kept by the pool after ClearAllShipStuff gets a new entry here.
                List<GameObject> spawnedList;
                if (!sShipPrefabSpawnedDic.TryGetValue(FixShipPrefabName(prefab.name), out spawnedList))
                {
                    spawnedList = new List<GameObject>();
                    sShipPrefabSpawnedDic.Add(FixShipPrefabName(prefab.name), spawnedList);
                }
                spawnedList.Add(t.gameObject);
                CleanPrefabPool(ShipPrefabPoolLimit);
            }
            return t;
        }

        public static Transform SpawnWithPrefabLocalSpatialInfo(string poolName, string prefabPath)
        {
            return SpawnWithPrefabLocalSpatialInfo(poolName, prefabPath, null);
        }

        public static Transform SpawnWithPrefabLocalSpatialInfo(string poolName, string prefabPath, Transform parent)
        {
            SpawnPool cSpawnPool;
            if (!PoolManager.Pools.TryGetValue(poolName, out cSpawnPool)) return null;
            string fileName = Path.GetFileNameWithoutExtension(prefabPath);
            return cSpawnPool.SpawnWithPrefabLocalSpatialInfo(fileName, parent);
        }

        #endregion

        #region Despawn Extension

        /// <summary>
        ///   <para>Despawn (hide and move) a spawned prefab instance that is currently spawned. The optional parameter reparentToPool will set the prefab instance back to the SpawnPool transform position. This can be convenient to minimize the need to store the pool as an external reference when all you have is the instance transform.\n\nSee Despawning section above for more info.\n</para>
        /// </summary>
        /// <param name="poolName">Name of the SpawnPool to despawn from. You can optionally provide just the source to let it infer the pool.</param>
        /// <param name="spawnItemInstance">The spawned prefab instance to Despawn.</param>
        public static void Despawn(string poolName, Transform spawnItemInstance, bool reparentToPool = false)
        {
            // Null or empty input is ignored, not reported.
            if (string.IsNullOrEmpty(poolName) || spawnItemInstance == null) return;

            SpawnPool cSpawnPool;
            if (!PoolManager.Pools.TryGetValue(poolName, out cSpawnPool)) return;

            if (cSpawnPool.IsSpawned(spawnItemInstance))
            {
                // Takes the instance off the ship's live list first, so the ship counts as idle
                // once all its instances are gone.
                if (poolName.Equals(ShipPoolName))
                {
                    //找到对应的prefabPools删除
                    foreach (var prefabPool in cSpawnPool.prefabPools)
                    {
                        if (prefabPool.Value.spawned.Contains(spawnItemInstance))
                        {
                            List<GameObject> spawnedList;
                            if (sShipPrefabSpawnedDic.TryGetValue(FixShipPrefabName(prefabPool.Value.prefab.name), out spawnedList))
                            {
                                spawnedList.Remove(spawnItemInstance.gameObject);
                            }
                            break;
                        }
                    }
                }
                if (reparentToPool)
                {
                    cSpawnPool.Despawn(spawnItemInstance, cSpawnPool.group);
                }
                else
                {
                    cSpawnPool.Despawn(spawnItemInstance);
                }

                // After despawning, the instance takes its new parent's layer, or layer 0 when it
                // has no parent.
                if (spawnItemInstance.parent != null)
                {
                    NGUITools.SetLayer(spawnItemInstance.gameObject, spawnItemInstance.parent.gameObject.layer);
                }
                else
                {
                    NGUITools.SetLayer(spawnItemInstance.gameObject, 0);
                }
            }
            else
            {
                AppLogger.Debug(string.Format("{0} is not spawned in pool {1}, maybe it has been despawned from somewhere", spawnItemInstance.name, cSpawnPool.name));
            }
        }

        /// <summary>
        /// Runs only when the number of tracked ship prefabs reaches the limit; then every idle,
        /// non-town ship is unloaded together with its textures.
        /// </summary>
        private static void CleanPrefabPool(int limitPrefabPoolNum)
        {
            
            SpawnPool cSpawnPool = PoolManager.Pools[ShipPoolName];
            
            
            AppLogger.Info("Judge CleanPrefabPool,Used ship count now:"+sShipPrefabSpawnedDic.Count);
            
            if (sShipPrefabSpawnedDic.Count < limitPrefabPoolNum)
            {
                return;
            }
            else
            {
                
                List<String> tList = new List<string>();
                bool needGCCollect = false;
                // Keys are gathered first because the dictionary cannot be changed while it is
                // being enumerated.
                foreach (var item in sShipPrefabSpawnedDic)
                {
                    if (item.Value.Count == 0)
                    {
                        if (IsTownShip(item.Key))
                        {
                            continue;
                        }
                        if (!needGCCollect)
                        {
                            needGCCollect = true;
                        }
                        tList.Add(item.Key);
                    }
                }

                for (int i = 0; i < tList.Count; i++)
                {
                    foreach (var item in cSpawnPool.prefabPools)
                    {
                        // Matches pools whose key reduces to this ship name, as tracked on spawn.
                        if (FixShipPrefabName(item.Key).Equals(tList[i]))
                        {
                            cSpawnPool.DestroyPrefabPool(item.Value);
                        }
                    }
                    sShipPrefabSpawnedDic.Remove(tList[i]);

                    // Uses the ship-prefab key, not the bundle prefab name, to find the texture
                    // entry.
                    Dictionary<String, Texture2D> textureDic;
                    if (sShipDestroyTextureDic.TryGetValue(FixShipName(tList[i]), out textureDic))
                    {
                        foreach (var tItem in textureDic)
                        {
                            // allowDestroyingAssets is true because these are loaded assets, not scene
                            // objects.
                            Texture2D.DestroyImmediate(tItem.Value,true);
                        }
                    }
                    sShipDestroyTextureDic[FixShipName(tList[i])] = null;
                    sShipDestroyTextureDic.Remove(FixShipName(tList[i]));

                    AppLogger.Debug("Clean ship:" + tList[i]);
                }

                if (needGCCollect)
                {
                    // Unloading is delayed to a coroutine so it runs after the pools are
                    // destroyed.
                    CoroutineUtil.StartMonoCoroutine(StartGCCollect());
                }

            }
        }

        private static float GC_INTERVAL_TIME = 0.5f;
        private static float GC_Time = 0.0f;
        private static bool IS_GCING = false;
        /// <summary>
        /// Waits about GC_INTERVAL_TIME seconds, then unloads unused assets and collects. A call
        /// made while one is waiting ends at once but resets the timer, so the waiting run starts
        /// its delay again.
        /// </summary>
        public static System.Collections.IEnumerator StartGCCollect()
        {
            GC_Time = 0.0f;
            if (IS_GCING)
            {
                yield return null;
            }
            else
            {
                IS_GCING = true;
                GC_Time = 0.0f;
                while (GC_Time < GC_INTERVAL_TIME)
                {
                    GC_Time += Time.deltaTime;
                    yield return null;
                }
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
                IS_GCING = false;
            }
        }
        

        /// <summary>
        ///   <para>Despawn (hide and move) a spawned prefab instance that is currently spawned. The optional parameter reparentToPool will set the prefab instance back to the SpawnPool transform position. This can be convenient to minimize the need to store the pool as an external reference when all you have is the instance transform.\n\nSee Despawning section above for more info.\n</para>
        /// </summary>
        /// <param name="poolName">Name of the SpawnPool to despawn from. You can optionally provide just the source to let it infer the pool.</param>
        /// <param name="spawnItemInstance">The spawned prefab instance to Despawn.</param>
        public static void DespawnForceReparentToPool(string poolName, Transform spawnItemInstance)
        {
            if (string.IsNullOrEmpty(poolName) || spawnItemInstance == null) return;
            SpawnPool cSpawnPool;
            if (!PoolManager.Pools.TryGetValue(poolName, out cSpawnPool)) return;
            if (cSpawnPool.IsSpawned(spawnItemInstance))
            {
                cSpawnPool.Despawn(spawnItemInstance, cSpawnPool.group);
                NGUITools.SetLayer(spawnItemInstance.gameObject, 0);
            }
        }

        #endregion
    }

    /// <summary>
    /// Steps through a string one character at a time, starting before index 0, and tracks whether
    /// the current character follows a single backslash.
    /// </summary>
    public class StringWalker
    {
        private readonly string _s;

        public StringWalker(string s)
        {
            _s = s;
            Index = -1;
        }

        public int Index { get; private set; }

        public bool IsEscaped { get; private set; }

        public char CurrentChar { get; private set; }

        public bool MoveNext()
        {
            // Stops at the last character; with an empty string Index is -1 and Length - 1 is -1,
            // so it returns false at once.
            if (Index == _s.Length - 1) 
                return false;
            if (!IsEscaped)
            {
                // Escaped means the previous character was a backslash that was not itself
                // escaped. With "\\\\a", the second backslash is escaped and the 'a' is not.
                IsEscaped = CurrentChar == '\\';
            }
            else
            {
                IsEscaped = false;
            }
            Index++;
            CurrentChar = _s[Index];
            return true;
        }
    }
}
