/*
 * Shows an indicator that covers a player's whole board. LoadSkillIndicator picks the indicator by
 * class1 attr or by installation object name, then RepositionSubIndicatorsCastToPlayer moves the
 * indicator root onto the target chessboard and sets four sub-indicators just outside the board's
 * corner cells. LoadSkillIndicator stores the protype in a field that the repositioning step
 * checks first, so repositioning does nothing until a protype has been loaded.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator{

	public class CastToPlayerEffect : IndicatorEffect
	{
		/// <summary>
		/// Set by LoadSkillIndicator; RepositionSubIndicatorsCastToPlayer returns early while it is
		/// null.
		/// </summary>
		private SkillProtype mIndicateSkillProtype;

		public CastToPlayerEffect()
		{

		}

		/// <summary>
		/// Takes SubIndicatorParent's first four children in order as bottom-left, top-left,
		/// top-right and bottom-right, so the prefab must have at least four children in that
		/// order. Each child is renamed, moved to its corner cell pushed half a cell outward, and
		/// turned relative to the board root by 90, 180, -90 and 0 degrees about Y.
		/// </summary>
		private void RepositionSubIndicatorsCastToPlayer(int skillCastToTargetPlayerUin, SkillIndicator indicator)
		{
			if (mIndicateSkillProtype == null || indicator == null || indicator.SubIndicatorParent == null)
			{
				return;
			}
            ChessBoard chessboard = Playground.Instance.GetChessboard(skillCastToTargetPlayerUin);
			indicator.gameObject.transform.position = chessboard.RootTransform.position;
			Transform subIndicatorParentTransform = indicator.SubIndicatorParent.transform;

            Transform bottomLeftTransform = subIndicatorParentTransform.GetChild(0);
            bottomLeftTransform.name = "BottomLeftSub";
            // The second GetCellLocalPosition argument runs over rows, so (0, Rows - 1) is the
            // top-left corner and (Cols - 1, 0) the bottom-right.
            Vector3 bottomLeftCellLocalPosition = chessboard.GetCellLocalPosition(0, 0);
            bottomLeftTransform.transform.position = chessboard.RootTransform.TransformPoint(ExtendIndicatorLocalPosition(bottomLeftCellLocalPosition));
            bottomLeftTransform.transform.rotation = chessboard.RootTransform.rotation * Quaternion.Euler(0, 90, 0);

            Transform topLeftTransform = subIndicatorParentTransform.GetChild(1);
            topLeftTransform.name = "TopLeftSub";
            Vector3 topLeftCellLocalPosition = chessboard.GetCellLocalPosition(0, chessboard.Rows - 1);
            topLeftTransform.transform.position = chessboard.RootTransform.TransformPoint(ExtendIndicatorLocalPosition(topLeftCellLocalPosition));
            topLeftTransform.transform.rotation = chessboard.RootTransform.rotation * Quaternion.Euler(0, 180, 0);

            Transform topRightTransform = subIndicatorParentTransform.GetChild(2);
            topRightTransform.name = "TopRightSub";
            Vector3 topRightCellLocalPosition = chessboard.GetCellLocalPosition(chessboard.Cols - 1, chessboard.Rows - 1);
            topRightTransform.transform.position = chessboard.RootTransform.TransformPoint(ExtendIndicatorLocalPosition(topRightCellLocalPosition));
            topRightTransform.transform.rotation = chessboard.RootTransform.rotation * Quaternion.Euler(0, -90, 0);

            Transform bottomRightTransform = subIndicatorParentTransform.GetChild(3);
            bottomRightTransform.name = "BottomRightSub";
            Vector3 bottomRightCellLocalPosition = chessboard.GetCellLocalPosition(chessboard.Cols - 1, 0);
            bottomRightTransform.transform.position = chessboard.RootTransform.TransformPoint(ExtendIndicatorLocalPosition(bottomRightCellLocalPosition));
            bottomRightTransform.transform.rotation = chessboard.RootTransform.rotation * Quaternion.Euler(0, 0, 0);
		}

        /// <summary>
        /// Moves a board-local point half a unit further from the board origin on x and z, keeping
        /// the signs and leaving y as it is.
        /// </summary>
        private Vector3 ExtendIndicatorLocalPosition(Vector3 localPosition)
        {
            float x = localPosition.x;
            float z = localPosition.z;

            // Magnitude plus 0.5, times the sign: x = -3.5 gives (3.5 + 0.5) * -1 = -4, and z =
            // 2.5 gives 3.
            float x2 = (Mathf.Abs(x) + 0.5f) * (x / Mathf.Abs(x));
            float z2 = (Mathf.Abs(z) + 0.5f) * (z / Mathf.Abs(z));

            localPosition.x = x2;
            localPosition.z = z2;
            return localPosition;
        }

        public override SkillIndicator LoadSkillIndicator(int castToTargetPlayerUin, int skillId)
		{
			mIndicateSkillProtype = Skill.GetProtype(skillId);
            string class1Section = mIndicateSkillProtype._section_class1;
            string installationSection = mIndicateSkillProtype._installation;
            // A non-installation skill with a class1 section uses its attr indicator. Otherwise,
            // including every installation skill, the installation obj name is used. Null comes
            // back when neither section applies. Both paths request a size of 0 by 0.
            if (!Skill.IsSetInstallation(skillId) && !string.IsNullOrEmpty(class1Section))
			{
                Hashtable class1Hashtable = Utils.Utils.ConvertStringToHashtable(class1Section);
				string attr = Utils.Utils.LoadString(class1Hashtable, "attr");
				GameObject newObj = SkillIndicator.Instance.GetIndicator(attr, 0, 0);
                // Repositioning runs after GetIndicator, so it moves the indicator that call has
                // just prepared.
                RepositionSubIndicatorsCastToPlayer(castToTargetPlayerUin, SkillIndicator.Instance);
                return SkillIndicator.Instance;
			}
            else if (!string.IsNullOrEmpty(installationSection))
            {
                Hashtable installationHashtable = Utils.Utils.ConvertStringToHashtable(installationSection);
                string objName = Utils.Utils.LoadString(installationHashtable, "obj");
                GameObject newObj = SkillIndicator.Instance.GetIndicator(objName, 0, 0);
                RepositionSubIndicatorsCastToPlayer(castToTargetPlayerUin, SkillIndicator.Instance);
                return SkillIndicator.Instance;
            }
            return null;
		}
	}
}
