/*
 * Spawns UI effect prefabs from Resources into the "UIFX" pool and returns them to it.
 * SpawnFXToPoint preloads the prefab into the pool, spawns it with the given point's local spatial
 * info and moves it to the UI layer. DespawnFX resets every UIEffectSortBehavior under an instance
 * before returning it. DespawnAll empties the pool if it has been created.
 */
using Telnenex.SailCraft.Common;
using UnityEngine;
using PathologicalGames;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.Common {
    public class UIFXSpawnPool : VO<UIFXSpawnPool> {
        public const string POOL_NAME = "UIFX";

        public UIFXSpawnPool() {}
        
        public Transform SpawnFXToPoint(string uiFXPrefabPathRelativeInResources, Transform point) {
            var preFab = SpawnPoolUtils.PreLoadSpawnItemFromResources(POOL_NAME, uiFXPrefabPathRelativeInResources, 1);
            // Returns null when the preload yields no prefab, so callers must check the result.
            if(preFab!=null) {
                var fxItem = SpawnPoolExt.SpawnFXPrefabWithLocalSpatialInfo(PoolManager.Pools[POOL_NAME], preFab, point, true);
                // The spawned instance and its children are put on the UI layer so the UI camera
                // renders them.
                NGUITools.SetLayer(fxItem.gameObject, LayerUtils.LayerUI);
                return fxItem;
            }
            return null;
        }

        public void DespawnFX(Transform fxTransform) {
            if(fxTransform!=null) {
                // Sort behaviors are reset before despawning, so a reused instance does not carry
                // over sort settings from its last use.
                var fxBehaviors = fxTransform.GetComponentsInChildren<UIEffectSortBehavior>();
                if(fxBehaviors!=null && fxBehaviors.Length>0) {
                    foreach(var fxBehavior in fxBehaviors) {
                        if(fxBehavior!=null) {
                            fxBehavior.Reset();
                        }
                    }
                }
            }
            SpawnPoolUtils.Despawn(POOL_NAME, fxTransform, true);
        }

        public void DespawnAll() {
            PathologicalGames.SpawnPool pool;
            // Does nothing if no pool named "UIFX" is registered.
            if(!PathologicalGames.PoolManager.Pools.TryGetValue(POOL_NAME, out pool)) {
                return;
            }
            pool.DespawnAll();
        }
    }
}
