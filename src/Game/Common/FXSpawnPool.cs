/*
 * Manages the "FX" pool of particle effects through the shared VO instance. Each spawn preloads
 * the named prefab from particle.assetbundle and then spawns a copy, returning null when nothing
 * loads. SpwanBattleShipFX picks a faction effect from the first letter of a ship code, and Pool
 * exposes the pool object so callers can reparent effects under it.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using PathologicalGames;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.Common
{
    public class FXSpawnPool : VO<FXSpawnPool>
    {
        public const string POOL_NAME = "FX";

        /// <summary>
        /// The human and dwarf effects use the same prefab name.
        /// </summary>
        public const string PREFAB_FX_HUMANSHIP = "prefab_effect01_smoke";
        public const string PREFAB_FX_ELF = "prefab_guildship02_effect";
        public const string PREFAB_FX_DWARF = "prefab_effect01_smoke";

        public Transform SpawnFXToPoint(string fxPrefabName, Transform point, Transform parent = null)
        {
            Transform fxTransform = SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "particle.assetbundle", fxPrefabName, 1);
            // Puts the loaded prefab's particles on the TransparentFX layer before the copy is
            // spawned.
            LayerUtils.SetParticlesToLayer(fxTransform, LayerUtils.LayerTransparentFX);
            if (fxTransform != null)
            {
                return PoolManager.Pools[POOL_NAME].SpawnFXPrefab(fxTransform, point.position, Quaternion.identity, parent, true);
            }
            return null;
        }

        public Transform SpawnFX(string fxPrefabName, bool autoPlayAtStart = true)
        {
            Transform fxTransform = SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "particle.assetbundle", fxPrefabName, 1);
            if (fxTransform != null)
            {
                return PoolManager.Pools[POOL_NAME].SpawnFXPrefab(fxTransform, autoPlayAtStart);
            }
            return null;
        }

        /// <summary>
        /// The first letter picks the effect: a code starting with 'e' gets the elf effect. Other
        /// letters return null, and an empty code fails at letter[0]. The effect is spawned without
        /// autoplay and placed at the parent's origin with unit scale.
        /// </summary>
        public Transform SpwanBattleShipFX(Transform parent, string shipCode)
        {
            Transform shipAttackEffect = null;
            char[] letter = shipCode.ToLower().ToCharArray();

            switch (letter[0])
            {

                case 'h':
                    shipAttackEffect = SpawnFX(FXSpawnPool.PREFAB_FX_HUMANSHIP, false);
                    break;


                case 'e':
                    shipAttackEffect = SpawnFX(FXSpawnPool.PREFAB_FX_ELF, false);
                    break;

                case 'd':
                    shipAttackEffect = SpawnFX(FXSpawnPool.PREFAB_FX_DWARF, false);
                    break;
                default:
                    return null;
            }

            if (shipAttackEffect != null)
            {
                shipAttackEffect.parent = parent;
                shipAttackEffect.localPosition = Vector3.zero;
                shipAttackEffect.localScale = Vector3.one;
            }
            return shipAttackEffect;
        }

        public void DespawnFX(Transform fxTransform)
        {
            SpawnPoolUtils.Despawn(POOL_NAME, fxTransform, true);
        }

        /// <summary>
        /// Returns null while no "FX" pool exists. View360 uses it as the parent for level-up
        /// effects.
        /// </summary>
        public SpawnPool Pool
        {
            get
            {
                SpawnPool pool;
                if (!PoolManager.Pools.TryGetValue(FXSpawnPool.POOL_NAME, out pool))
                {
                    return null;
                }
                return pool;
            }
        }

    }

}
