/*
 * Defines the base skill indicator effect and the parameter objects passed to it. Subclasses
 * override LoadSkillIndicator to build the shared SkillIndicator from the skill's class1 section.
 * PlayFX and AdjustIndicatorPosition forward to IndicatorUtils unless a subclass overrides them.
 */
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using System.Collections;

namespace Telnenex.SailCraft.Skill.Indicator{
	public class IndicatorParams
	{
		public int skillId;
		public ChessBoard targetChessboard;
		public int chessboardCols;
		public int chessboardRows;
		public int centerColIndex;
		public int centerRowIndex;
		public int colSize;
		public int rowSize;
		public Vector3 centerPointLocalPositionToChessboard;
		public int bottomLeftColIndex;
		public int bottomLeftRowIndex;
	}

	public class SkillFXParams
	{
		public CastingParams castingParams;
		public SkillChainInfo skillChainInfo;
		public int skillCastCenterColIndex;
		public int skillCastCenterRowIndex;

		public SkillFXInfo skillFX;

		/// <summary>
		/// Empty string rather than null when no FX info is attached.
		/// </summary>
		public string FXName
		{
			get
			{
				if (skillFX != null)
				{
					return skillFX.fxPrefabName;
				}
				return string.Empty;
			}
		}
	}

	public abstract class IndicatorEffect
	{
		protected IndicatorEffect()
		{
		}

		/// <summary>
		/// Reads attr, width and height from class1, with a fallback of 1 for each size. A size of
		/// 0 means the target player's whole formation, so width 0 on a 10-column formation
		/// requests 10 columns. Returns the shared SkillIndicator instance, or null when class1 is
		/// missing.
		/// </summary>
		public virtual SkillIndicator LoadSkillIndicator(int skillCastToTargetPlayerUin,int skillId)
		{
			Hashtable class1Hashtable = Skill.GetSkillClass1SectionHashtable(skillId);
			if(class1Hashtable != null)
			{
				string attr = Utils.Utils.LoadString(class1Hashtable, "attr");
				int wsize = Utils.Utils.LoadInt(class1Hashtable, "width", 1);
				if (wsize == 0)
				{
					wsize = BattleProcess.Instance.GetPlayer(skillCastToTargetPlayerUin).CurrentBattleFormationCols;
				}
				int hsize = Utils.Utils.LoadInt(class1Hashtable, "height", 1);
				if (hsize == 0)
				{
                    hsize = BattleProcess.Instance.GetPlayer(skillCastToTargetPlayerUin).CurrentBattleFormationRows;
				}
				GameObject newObj = SkillIndicator.Instance.GetIndicator(attr, wsize, hsize);
				return SkillIndicator.Instance;
			}
			return null;
		}

		public virtual Transform PlayFX(SkillFXParams fxParams)
		{
			return IndicatorUtils.PlayFX(fxParams);
		}

        public virtual void AdjustIndicatorPosition(IndicatorParams indicatorParams)
		{
            IndicatorUtils.AdjustIndicatorPosition(indicatorParams);
		}
	}
}
