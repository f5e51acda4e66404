/*
 * Holds static helpers shared by indicator effects. One moves an indicator's center onto the
 * chessboard cell grid and works out its bottom-left cell; the other plays a skill's effect
 * through Playground and ties its lifetime to the skill effect data.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class IndicatorUtils
    {
        public IndicatorUtils()
        {
        }

        /// <summary>
        /// An even size has no middle cell, so the center point moves half a world unit back along
        /// the board's right or forward axis. The bottom-left index is the center minus size/2,
        /// using integer division. Example: colSize 4 at column 5 gives bottom-left 3 (columns 3 to
        /// 6) plus the 0.5 shift, while colSize 3 gives bottom-left 4 (columns 4 to 6) and no
        /// shift. A size of zero or less leaves that axis untouched.
        /// </summary>
        public static void AdjustIndicatorPosition(IndicatorParams indicatorParams)
        {
            ChessBoard targetChessboard = indicatorParams.targetChessboard;
            Vector3 rRight = targetChessboard.RootTransform.right;
            Vector3 rForward = targetChessboard.RootTransform.forward;

            int innerCenterCol = indicatorParams.centerColIndex;
            int innerCenterRow = indicatorParams.centerRowIndex;

            Vector3 point = targetChessboard.RootTransform.TransformPoint(indicatorParams.centerPointLocalPositionToChessboard);

            #region 调整指示器角点坐标
            if (indicatorParams.colSize > 0)
            {
                if (indicatorParams.colSize % 2 == 0)
                {
                    point = point - rRight * 0.5f;
                }

                indicatorParams.bottomLeftColIndex = innerCenterCol - indicatorParams.colSize / 2;
            }

            if (indicatorParams.rowSize > 0)
            {
                if (indicatorParams.rowSize % 2 == 0)
                {
                    point = point - rForward * 0.5f;
                }

                indicatorParams.bottomLeftRowIndex = innerCenterRow - indicatorParams.rowSize / 2;
            }

            // Converted back to board-local space, so the value is stored in the same space it was
            // read from.
            indicatorParams.centerPointLocalPositionToChessboard = targetChessboard.RootTransform.InverseTransformPoint(point);
            #endregion
        }

        /// <summary>
        /// Returns null when Playground plays nothing, and in that case no lifetime control is
        /// attached.
        /// </summary>
        public static Transform PlayFX(SkillFXParams fxParams)
        {
            Transform fxTransform = Playground.Instance.PlaySkillFX(fxParams.skillChainInfo, fxParams.skillCastCenterColIndex, fxParams.skillCastCenterRowIndex, fxParams.FXName);

            if (fxTransform != null)
            {
                BattleFXLifetimeCtrl.AttachToFXObject(fxTransform.gameObject, fxParams.skillFX);
            }

            return fxTransform;
        }
    }
}
