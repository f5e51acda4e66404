/*
 * Sets up and plays the torpedo skill's visuals. It sizes a one-row indicator from the skill's
 * config table and anchors it at the cast center. On playback it works out the span of hit cells
 * along the cast row, which ship or installation cells were struck, and an effect type, then
 * passes all of it to the playground's torpedo FX.
 */
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Ships;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class TorpedoEffect : IndicatorEffect
    {
        public TorpedoEffect() : base()
        {
            
        }
        /// <summary>
        /// Width comes from the table's "width" entry. A width of 0 falls back to the target
        /// player's current formation column count, so the indicator covers every formation column.
        /// </summary>
        private int GetColSize(Hashtable tb, int castToTargetPlayerUin)
        {
            int col = Utils.Utils.LoadInt(tb, "width");
            if (0 == col)
            {
                col = BattleProcess.Instance.GetPlayer(castToTargetPlayerUin).CurrentBattleFormationCols;
            }
            return col;
        }
        /// <summary>
        /// Requests a col-by-1 indicator and returns the shared SkillIndicator instance, or null
        /// when the skill has no section table.
        /// </summary>
        public override SkillIndicator LoadSkillIndicator(int castToTargetPlayerUin, int skillId)
        {
            Hashtable tb = Skill.GetSkillClass1SectionHashtable(skillId);
            if (null != tb)
            {
                string attr = Utils.Utils.LoadString(tb, "attr");
                int col = GetColSize(tb, castToTargetPlayerUin);
                int row = 1;
                GameObject fxPrefab = null;
                // A penetrate value of 1 selects the "aptorpedo" indicator instead of the one
                // named by the attr entry.
                if (1 == Utils.Utils.LoadInt(tb, "penetrate"))
                {
                    fxPrefab = SkillIndicator.Instance.GetIndicator("aptorpedo", col, row);
                }
                else
                {
                    fxPrefab = SkillIndicator.Instance.GetIndicator(attr, col, row);
                }
                return SkillIndicator.Instance;
            }
            return null;
        }
        /// <summary>
        /// Anchors the bottom-left cell at the cast center, so the indicator is laid out starting
        /// from that cell.
        /// </summary>
        public override void AdjustIndicatorPosition(IndicatorParams indicatorParams)
        {
            indicatorParams.bottomLeftColIndex = indicatorParams.centerColIndex;
            indicatorParams.bottomLeftRowIndex = indicatorParams.centerRowIndex;
        }

        public override Transform PlayFX(SkillFXParams animationParams)
        {
            var hitTargetSet = animationParams.skillChainInfo.hitTargetGridList;
            var shipPosSet = new HashSet<GridPos>();
            List<CellInChessBoardIndex> listHitPos = new List<CellInChessBoardIndex>();
            int mEffectType = 0;

            // Start and end both begin at the cast center. The loop moves start to the largest and
            // end to the smallest column hit on the cast row. E.g. center (3,2) with hits (5,2),
            // (1,2) and (4,0) gives start 5 and end 1, while (4,0) is off the row and leaves the
            // span alone.
            int torpedoHitStartCellColIndex = animationParams.skillCastCenterColIndex;
            int torpedoHitStartCellRowIndex = animationParams.skillCastCenterRowIndex;
            int torpedoHitEndCellColIndex = animationParams.skillCastCenterColIndex;
            int torpedoHitEndCellRowIndex = animationParams.skillCastCenterRowIndex;
            LoggerSingleton<AppLogger>.Info("torpedoHitStartCellColIndex: {0}, torpedoHitStartCellRowIndex: {1}, torpedoHitEndCellColIndex:{2}, torpedoHitEndCellRowIndex:{3}",
                torpedoHitStartCellColIndex, torpedoHitStartCellRowIndex,
                torpedoHitEndCellColIndex, torpedoHitEndCellRowIndex);
            foreach (var gridPos in hitTargetSet)
            {
                if (gridPos.rowIndexInChessboard == animationParams.skillCastCenterRowIndex)
                {
                    if (gridPos.colIndexInChessboard > torpedoHitStartCellColIndex)
                    {
                        torpedoHitStartCellColIndex = gridPos.colIndexInChessboard;
                    }
                    if (gridPos.colIndexInChessboard < torpedoHitEndCellColIndex)
                    {
                        torpedoHitEndCellColIndex = gridPos.colIndexInChessboard;
                    }
                }
                // Ship and installation hits set effect type 1 and are collected once, skipping
                // positions already in the set.
                EHitTargetType targetType = (EHitTargetType)gridPos.hitTargetType;
                if (targetType == EHitTargetType.eShip || targetType == EHitTargetType.eSetInstallationObject)
                {
                    mEffectType = 1;
                    if (!shipPosSet.Contains(gridPos))
                    {
                        listHitPos.Add(new CellInChessBoardIndex(gridPos.colIndexInChessboard, gridPos.rowIndexInChessboard));
                        shipPosSet.Add(gridPos);
                    }
                }
            }
            // Any triggered torpedo-fence skill sets type 2, overriding 1. With neither, the type
            // stays 0.
            foreach (var ts in animationParams.skillChainInfo.triggerSkillList)
            {
                if (Skill.IsTorpedoFence(ts.skillId))
                {
                    mEffectType = 2;
                    break;
                }
            }
            return Playground.Instance.PlayTorpedoFX(
                animationParams.skillChainInfo.targetPlayerUin,
                torpedoHitStartCellColIndex,
                torpedoHitStartCellRowIndex,
                torpedoHitEndCellColIndex,
                torpedoHitEndCellRowIndex,
                listHitPos,
                mEffectType,
                animationParams.skillChainInfo, animationParams.castingParams);
        }
    }
}
