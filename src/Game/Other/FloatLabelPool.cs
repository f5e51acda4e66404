/*
 * Spawns and despawns floating labels through the "FloatLabel" pool of PathologicalGames'
 * PoolManager, adding a prefab pool the first time a prefab name is used.
 */
using Telnenex.SailCraft.Common;
using PathologicalGames;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Other
{
    public class FloatLabelPool : VO<FloatLabelPool>
    {
        public const string POOL_NAME = "FloatLabel";
        public FloatLabelPool()
            : base()
        {
        }

        /// <summary>
        /// The pool must already exist, since it is read through the indexer. Whatever prefabName
        /// is passed, the "UIFloat_Label" asset is loaded and registered under that name by
        /// renaming its transform, with 12 instances preloaded. Returns null if the asset could not
        /// be loaded.
        /// </summary>
        public static Transform SpawnFloatLabelToPoint(string prefabName, Transform point)
        {
            SpawnPool floatLabelPool = PoolManager.Pools[POOL_NAME];
            if (!floatLabelPool.prefabs.ContainsKey(prefabName))
            {
                GameObject prefab = Resources.Load("UIPrefabs/other/" + "UIFloat_Label") as GameObject;

                if (prefab != null)
                {
                    Transform treeTransform = prefab.transform;
                    treeTransform.name = prefabName;
                    PrefabPool prefabPool = new PrefabPool(treeTransform);
                    prefabPool.preloadAmount = 12;
                    floatLabelPool.CreatePrefabPool(prefabPool);
                    floatLabelPool._perPrefabPoolOptions.Add(prefabPool);
                }
            }

            if (floatLabelPool.prefabs.ContainsKey(prefabName))
            {
                Transform labelTransform = floatLabelPool.Spawn(prefabName, point.position, Quaternion.identity);
                // The layer is set on every spawn, including spawns that reuse an instance.
                NGUITools.SetLayer(labelTransform.gameObject, LayerUtils.LayerUIToppest);
                return labelTransform;
            }

            return null;
        }

        public static void DespawnFloatLabel(Transform floatLabelTransform)
        {
            SpawnPoolUtils.Despawn(POOL_NAME, floatLabelTransform, true);
        }

        public static void DespawnAll()
        {
            SpawnPool floatLabelPool = null;
            // Unlike spawning, a missing pool is tolerated here and nothing happens.
            if (!PoolManager.Pools.TryGetValue(POOL_NAME, out floatLabelPool))
                return;
            LoggerSingleton<AppLogger>.Info("FloatLabelPool DespawnAll");
            floatLabelPool.DespawnAll();
        }
    }
}
