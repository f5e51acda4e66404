/*
 * Manages the "BattleFX" pool through the shared VO instance. Both spawn methods first preload the
 * named prefab from particle.assetbundle into the pool, then spawn a copy of it, and they return
 * null when loading yields nothing. The despawn, destroy and despawn-all methods act on the same
 * pool name.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using PathologicalGames;

namespace Telnenex.SailCraft.Game.Common
{
    public class BattleFXSpawnPool : VO<BattleFXSpawnPool>
    {
        public const string POOL_NAME = "BattleFX";

        /// <summary>
        /// The copy takes the point's position at spawn time with no rotation, and is placed under
        /// parent when one is given.
        /// </summary>
        public Transform SpawnFXToPoint(string fxPrefabName, Transform point, Transform parent = null)
        {
            Transform fxTransform = SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "particle.assetbundle", fxPrefabName, 1);
            if (fxTransform != null)
            {
                return PoolManager.Pools[POOL_NAME].SpawnFXPrefab(fxTransform, point.position, Quaternion.identity, parent, true);
            }
            return null;
        }

        public Transform SpawnFX(string fxPrefabName)
        {
            Transform fxTransform = SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "particle.assetbundle", fxPrefabName, 1);
            if (fxTransform != null)
            {
                return PoolManager.Pools[POOL_NAME].SpawnFXPrefab(fxTransform, true);
            }
            return null;
        }

        public void DespawnFX(Transform fxTransform)
        {
            SpawnPoolUtils.Despawn(POOL_NAME, fxTransform, true);
        }

        /// <summary>
        /// Checks for the pool first, so it is harmless to call when no pool exists.
        /// </summary>
        public void DestroyPool()
        {
            if (PathologicalGames.PoolManager.Pools.ContainsKey(POOL_NAME))
            {
                PathologicalGames.PoolManager.Pools.Destroy(POOL_NAME);
            }
        }

        public void DespawnAll()
        {
            SpawnPool pool = null;
            // Returns quietly when the pool has not been created.
            if (!PathologicalGames.PoolManager.Pools.TryGetValue(POOL_NAME, out pool))
            {
                return;
            }
            pool.DespawnAll();
        }
    }
}
