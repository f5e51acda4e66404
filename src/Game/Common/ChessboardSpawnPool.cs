/*
 * Manages the "Chess" pool, which holds chessboard cell markers, faction flags and the skill
 * indicator, through the shared VO instance. Init preloads each of these prefabs once from
 * battledefault.assetbundle or default.assetbundle, and the spawn methods then fetch them from the
 * pool by the same names. Any spawned item goes back through Despawn.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using PathologicalGames;
using Telnenex.SailCraft.Skill.Indicator;
using Telnenex.SailCraft.Game.Ships;

namespace Telnenex.SailCraft.Game.Common
{
    public class ChessboardSpawnPool : VO<ChessboardSpawnPool>
    {
        #region Constants

        public const string POOL_NAME = "Chess";
        public const string PREVIEW_SHIP_SHAPE_CELL_INDICATOR_PREFAB_NAME = "blue_grid";
        public const string CHESSBOARD_CELL_IN_BATTLE_INDICATOR_PREFAB_NAME = "prefab_chess_cell_object";
        public const string CHESSBOARD_CELL_TAKEN_INDICATOR_PREFAB_NAME = "prefab_plane_embattle";
        public const string PREVIEW_SHIP_POSITION_POSSIBLE_CELL_INDICATOR_PREFAB_NAME = "prefab_put_green";
        public const string PREVIEW_SHIP_POSITION_IMPOSSIBLE_CELL_INDICATOR_PREFAB_NAME = "prefab_forbid_red";
        public const string SKILL_INDICATOR = "SkillIndicator";

        #endregion Constants

        #region  Methods

        /// <summary>
        /// Chooses the flag from the first letter of the lower-cased code: "H12" becomes 'h' and
        /// spawns the human flag. Other letters return null, and an empty code fails at letter[0].
        /// </summary>
        public Transform SpawnShipFlag(Transform spawnToParent, string shipCode)
        {

            char[] letter = shipCode.ToLower().ToCharArray();

            switch (letter[0])
            {

                case 'h': return PoolManager.Pools[POOL_NAME].Spawn("prefab_flag_human", spawnToParent);


                case 'e': return PoolManager.Pools[POOL_NAME].Spawn("prefab_flag_elf", spawnToParent);

                case 'd': return PoolManager.Pools[POOL_NAME].Spawn("prefab_flag_dwarf", spawnToParent);
                default:
                    return null;
            }
        }

        public Transform SpawnPreviewShipShapeCell(Transform spawnToParent)
        {
            return PoolManager.Pools[POOL_NAME].Spawn(PREVIEW_SHIP_SHAPE_CELL_INDICATOR_PREFAB_NAME, spawnToParent);
        }

        public Transform SpawnTakenChessboardCell(Transform spawnToParent)
        {
            // AddMissingComponent adds ShipShapeCellIndicator only when it is absent, so reused
            // pooled copies keep the component they already have.
            return (PoolManager.Pools[POOL_NAME].Spawn(CHESSBOARD_CELL_TAKEN_INDICATOR_PREFAB_NAME, spawnToParent).gameObject.AddMissingComponent<ShipShapeCellIndicator>()).transform;
        }

        public Transform SpawnPossibleShipCell(Transform spawnToParent)
        {
            return PoolManager.Pools[POOL_NAME].Spawn(PREVIEW_SHIP_POSITION_POSSIBLE_CELL_INDICATOR_PREFAB_NAME, spawnToParent);
        }

        public Transform SpawnImpossibleShipCell(Transform spawnToParent)
        {
            return PoolManager.Pools[POOL_NAME].Spawn(PREVIEW_SHIP_POSITION_IMPOSSIBLE_CELL_INDICATOR_PREFAB_NAME, spawnToParent);
        }

        public Transform SpawnInBattleChessboardCell(Transform spawnToParent)
        {
            return PoolManager.Pools[POOL_NAME].SpawnWithPrefabLocalSpatialInfo(CHESSBOARD_CELL_IN_BATTLE_INDICATOR_PREFAB_NAME,
                spawnToParent);
        }


        #endregion Methods


        /// <summary>
        /// The in-battle cell and the skill indicator come from battledefault.assetbundle;
        /// everything else comes from default.assetbundle. Each is preloaded with a count of 1.
        /// </summary>
        public void Init()
        {
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "battledefault.assetbundle", CHESSBOARD_CELL_IN_BATTLE_INDICATOR_PREFAB_NAME, 1);
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "default.assetbundle", PREVIEW_SHIP_SHAPE_CELL_INDICATOR_PREFAB_NAME, 1);
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "default.assetbundle", PREVIEW_SHIP_POSITION_POSSIBLE_CELL_INDICATOR_PREFAB_NAME, 1);
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "default.assetbundle", PREVIEW_SHIP_POSITION_IMPOSSIBLE_CELL_INDICATOR_PREFAB_NAME, 1);

            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "default.assetbundle", "prefab_flag_human", 1);
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "default.assetbundle", "prefab_flag_elf", 1);
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "default.assetbundle", "prefab_flag_dwarf", 1);

            PreSpawnSkillIndicator();
            PreSpawnShipShapeCell();
        }

        void PreSpawnSkillIndicator()
        {
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "battledefault.assetbundle", SKILL_INDICATOR, 1);
        }

        void PreSpawnShipShapeCell()
        {
            SpawnPoolUtils.PreLoadSpawnItemFromAssetBundle(POOL_NAME, "default.assetbundle", CHESSBOARD_CELL_TAKEN_INDICATOR_PREFAB_NAME, 1);
        }

        public SkillIndicator SpawnSkillIndicator()
        {
            // Spawned with no parent. The SkillIndicator component is added if the pooled object
            // lacks it.
            return PoolManager.Pools[POOL_NAME].Spawn(SKILL_INDICATOR).gameObject.AddMissingComponent<SkillIndicator>();
        }

        public void Despawn(Transform chessboardCellTransform)
        {
            // Returns any item spawned from this pool, whether a cell, flag or skill indicator.
            SpawnPoolUtils.Despawn(POOL_NAME, chessboardCellTransform, true);
        }


    }


}
