/*
 * Shows one ship skill entry with its icon from an atlas loaded out of an asset bundle, a
 * localized name, a type label with its colour, and the energy cost and amount. Refresh picks one
 * of three looks from the UIBattleShipSkillItemInfo data. A locked skill is greyed with an
 * unlock-level tip. A locked skill flagged as the next one keeps normal colours with a saturation
 * pulse. An unlocked skill shows its cost and amount for active skills and a particle loop when
 * flagged for upgrade display. A click passes the skill to the UIShipSkill singleton: with a model
 * it shows the current skill, plus same-type upgrade skills unless mIsOtherPlayerView is set;
 * without a model but with a non-zero ship id it shows only the centred skill info.
 */
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Localization;
using DG.Tweening;
using System.Collections.Generic;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Battle;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIBattleShipSkillItemControl : MonoBehaviour
	{
		public UIWidget skillWidget;

		public UISprite textureSkillIcon;

		public UILabel labelSkillName;

		public UILabel labelWhichLevelUnlockTip;

		public UILabel labelSkillType;

		public UILabel labelEnergy;

		public UILabel labelSkillNum;

		public Transform transformEnergy;

		public Transform transformSkillNum;

		public ParticleSystem skillParticleLoop;

		private UIBattleShipSkillItemInfo mSkillItem;

		private UIWidget transformWidget;

		private BattleShipModel mBattleShipModel;

		private PlayerModel localPlayer = ShareData.Instance.LocalPlayer;

		/// <summary>
		/// Copied from SetData's isLocalPlayerView argument; when true, a centred click shows only
		/// the current skill and skips the upgrade skills.
		/// </summary>
		private bool mIsOtherPlayerView = false;

		private RelativePivot mSkillShowPivot;

		private List<UIBattleShipSkillItemInfo> mBattleShipSkillList = new List<UIBattleShipSkillItemInfo>();

		/// <summary>
		/// Used only when no model is set; the default 0 makes such a click do nothing.
		/// </summary>
		private int mShipId;

		/// <summary>
		/// Chosen on each click from the pivot: CurrentSkillPosition for Center, RightSkillPosition
		/// for any other pivot.
		/// </summary>
		private Vector3 skillShowCurrentPosition;

		/// <summary>
		/// Fixed positions handed to UIShipSkill: the current-skill panel for a centred pivot, the
		/// upgrade-skill panel, and the current-skill panel for other pivots.
		/// </summary>
		private static Vector3 CurrentSkillPosition = new Vector3(13f, 376f, 0f);

		private static Vector3 UpgradeSkillPosition = new Vector3(-285f, 379f, 0f);

		private static Vector3 RightSkillPosition = new Vector3(577f, 373f, 0f);

		private Tweener alphaTweener;

		private Tweener saturationSkillIconTweener;

		private Tweener saturationSkillTransformTweener;



		private void Awake()
		{
			// Cached widget of this object; Refresh changes its saturation and click handlers pass
			// it to UIShipSkill as the anchor widget.
			this.transformWidget = transform.GetComponent<UIWidget>();
		}

		/// <summary>
		/// A null model does not overwrite an earlier one, so the stored model survives calls that
		/// omit it; mShipId and the view flag are replaced on every call.
		/// </summary>
		public void SetData(UIBattleShipSkillItemInfo skillItem, BattleShipModel battleShipModel = null, RelativePivot skillSHowPivot = RelativePivot.Center, bool isLocalPlayerView = false, int shipId=0)
		{

			this.mSkillItem = skillItem;

			if (battleShipModel != null)
			{
				this.mBattleShipModel = battleShipModel;
			}

			this.mIsOtherPlayerView = isLocalPlayerView;
			this.mSkillShowPivot = skillSHowPivot;
			mShipId = shipId;
			this.Refresh();

		}

		public void Refresh()
		{
			// Without item data the entry keeps whatever it showed before.
			if (this.mSkillItem == null) return;

			// The particle loop is stopped and hidden up front, so only the unlocked branch with
			// forUpgradeShow turns it back on.
			this.skillParticleLoop.gameObject.SetActive(false);
			this.skillParticleLoop.Stop(true);
			this.skillParticleLoop.Clear();

            // The atlas is fetched from the skill icon bundle by asset name on every Refresh.
            this.textureSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
			this.textureSkillIcon.spriteName = this.mSkillItem.shipSkill._icon;

			this.labelSkillName.text = MyLocalization.GetString(this.mSkillItem.shipSkill._name, true);
			this.labelSkillType.text = GetSkillTypeStr(this.mSkillItem.shipSkill.SkillType);
			this.labelSkillType.color = GetSkillTypeColor(this.mSkillItem.shipSkill.SkillType);

			// Tweens from an earlier Refresh are killed and both saturations reset to 1 before a
			// look is chosen, so a previous pulse does not carry over.
			alphaTweener.Kill(false);
			saturationSkillIconTweener.Kill(false);
			saturationSkillTransformTweener.Kill(false);
			textureSkillIcon.saturation = 1.0f;
			transformWidget.saturation = 1.0f;

			// A skill is locked when its unlock level is above the ship's level, e.g. unlock 10
			// with level 8 takes this branch, while unlock 10 with level 10 is unlocked.
			if (this.mSkillItem.unlockAtShipLevel> this.mSkillItem.holdShipLevel)
			{
				NGUIEx.SetSelfAndChildrenGray(base.gameObject);

				this.transformEnergy.gameObject.SetActive(false);
				this.transformSkillNum.gameObject.SetActive(false);
				this.labelWhichLevelUnlockTip.gameObject.SetActive(true);
				this.labelWhichLevelUnlockTip.text = string.Format(MyLocalization.GetString("text_battleship_unlockskill_shiplevel", true), this.mSkillItem.unlockAtShipLevel);

                // The next skill to unlock undoes the grey and starts both widgets at saturation
                // 0, from which the yoyo tweens pulse up to 1 and back.
                if (this.mSkillItem.forNextHaveSkill) {
                    NGUIEx.SetSelfAndChildrenNormal(base.gameObject);
                    textureSkillIcon.saturation = 0f;
                    transformWidget.saturation = 0f;
                    PlayNextLevelHaveSkillIconAnimation(this.textureSkillIcon);
                    PlayNextLevelHaveSkillTransformAnimation(this.transformWidget);
                }
			}
			else
			{
				NGUIEx.SetSelfAndChildrenNormal(base.gameObject);
				this.labelWhichLevelUnlockTip.gameObject.SetActive(false);

                this.transformEnergy.gameObject.SetActive(true);
                this.transformSkillNum.gameObject.SetActive(true);
				// Non-active skills hide the energy and count rows; their labels are still filled
				// in below.
				if (this.mSkillItem.shipSkill.SkillType != EnumBattleShipSkillType.Active)
				{
					this.transformEnergy.gameObject.SetActive(false);
					this.transformSkillNum.gameObject.SetActive(false);
				}
				
				this.labelEnergy.text = this.mSkillItem.shipSkill._energy_cost.ToString();
				this.labelSkillNum.text = this.mSkillItem.shipSkill._amount.ToString();

				if (this.mSkillItem.forUpgradeShow)
				{
					this.skillParticleLoop.gameObject.SetActive(true);
					this.skillParticleLoop.Play();
				}
			}
		}

		/// <summary>
		/// Every type other than Active gets the passive text.
		/// </summary>
		private string GetSkillTypeStr(EnumBattleShipSkillType skillType)
		{
			string _str = string.Empty;
			switch (skillType)
			{
				case EnumBattleShipSkillType.Active:
					_str = MyLocalization.GetString("text_battleshipactiveskill_des", true);
					break;
				default:
					_str = MyLocalization.GetString("text_battleshippassiveskill_des", true);
					break;
			}

			return _str;
		}

		/// <summary>
		/// Active skills get a warm yellow and every other type a blue, with channels written as
		/// 0–255 values divided by 255.
		/// </summary>
		private Color GetSkillTypeColor(EnumBattleShipSkillType skillType)
		{
			Color _color = new Color();
			switch (skillType)
			{
				case EnumBattleShipSkillType.Active:
					_color = new Color(251.0f / 255.0f, 203.0f / 255.0f, 90.0f / 255.0f, 1.0f);
					break;
				default:
					_color = new Color(0.0f / 255.0f, 181.0f / 255.0f, 255.0f / 255.0f, 1.0f);
					break;
			}

			return _color;
		}

		public void OnClickItem()
		{
			mBattleShipSkillList.Clear();
			if (mBattleShipModel != null)
			{
				// A centred pivot shows the current skill at CurrentSkillPosition; any other pivot
				// shows only the current skill at RightSkillPosition, with no upgrade skills.
				if (mSkillShowPivot == RelativePivot.Center)
				{
					skillShowCurrentPosition = CurrentSkillPosition;
					if (!mIsOtherPlayerView)
					{
						ShowCurrentSkill(transformWidget);
						ShowUpgradeSkill();
					}
					else
					{
						ShowCurrentSkill(transformWidget, true);
					}
				}
				else
				{
					skillShowCurrentPosition = RightSkillPosition;
					ShowCurrentSkill(transformWidget);
				}

			}
			else
			{
				if (mShipId != 0)
				{
					// In this branch the model is null, so the skill is built from the stored ship
					// id and UIShipSkill receives a null model.
					StShipSkill mStShipSkill = StShipSkill.CreateStShipSkill(mSkillItem.shipSkill._id, mShipId);
					UIShipSkill.Instance.ShowSkillInfo(mBattleShipModel, mStShipSkill, transformWidget, RelativePivot.Center, CurrentSkillPosition, false, false, true, true);
				}

			}
		}

		/// <summary>
		/// The default path records the unlock level on UIShipSkill and defers to IsUnLockSkill;
		/// the other path shows the skill directly with fixed flags and a centred pivot.
		/// </summary>
		private void ShowCurrentSkill(UIWidget iconWidget, bool isOnlyShowCurrentSkill = false)
		{
			if (!isOnlyShowCurrentSkill)
			{
				StShipSkill mStShipSkill = StShipSkill.CreateStShipSkill(mSkillItem.shipSkill._id, mBattleShipModel.Id);
				UIShipSkill.Instance.UpgradeSkillShipLevel = mSkillItem.unlockAtShipLevel;
				IsUnLockSkill(mStShipSkill, iconWidget);
			}
			else
			{
				StShipSkill mStShipSkill = StShipSkill.CreateStShipSkill(mSkillItem.shipSkill._id, mBattleShipModel.Id);
				UIShipSkill.Instance.ShowSkillInfo(mBattleShipModel, mStShipSkill, iconWidget, RelativePivot.Center, skillShowCurrentPosition, false, false, true, true);
			}
		}

		private void ShowUpgradeSkill()
		{
			mBattleShipSkillList.Clear();
			// Ships at top level show no upgrade skills.
			if ((mBattleShipModel.IsTopLevel() != true))
			{
				mBattleShipSkillList.AddRange(ShipUtils.GetUIBattleShipSkillShowUpgradeSkillList(mBattleShipModel.Protype));

				if (mBattleShipSkillList != null && mBattleShipSkillList.Count > 0)
				{
					// Each entry of the same skill type but a different id from the prototype's
					// upgrade list is shown at UpgradeSkillPosition with a left pivot, after its
					// unlock level is written to UIShipSkill.
					for (int i = 0; i < mBattleShipSkillList.Count; i++)
					{
						if (mBattleShipSkillList[i].shipSkill.SkillType == mSkillItem.shipSkill.SkillType)
						{
							if (mBattleShipSkillList[i].shipSkill._id != mSkillItem.shipSkill._id)
							{
								UIShipSkill.Instance.UpgradeSkillShipLevel = mBattleShipSkillList[i].unlockAtShipLevel;
								StShipSkill mStShipSkill = StShipSkill.CreateStShipSkill(mBattleShipSkillList[i].shipSkill._id, mBattleShipModel.Id);
								UIShipSkill.Instance.ShowUpgradeShipSkillInfo(mBattleShipModel, mStShipSkill, transformWidget, RelativePivot.Left, UpgradeSkillPosition, false);
							}

						}
					}
				}

			}
		}

		private void IsUnLockSkill(StShipSkill mStShipSkill, UIWidget iconWidget)
		{
			// The third boolean passed to ShowSkillInfo is false only for a non-active skill whose
			// model has no PassiveSkill; in every other case it is true.
			if (mSkillItem.shipSkill.SkillType == EnumBattleShipSkillType.Active)
			{
				UIShipSkill.Instance.ShowSkillInfo(mBattleShipModel, mStShipSkill, iconWidget, mSkillShowPivot, skillShowCurrentPosition, false, false, true, true);
			}
			else
			{
				if (mBattleShipModel.PassiveSkill == null)
				{
					UIShipSkill.Instance.ShowSkillInfo(mBattleShipModel, mStShipSkill, iconWidget, mSkillShowPivot, skillShowCurrentPosition, false, false, false, true);
				}
				else
				{
					UIShipSkill.Instance.ShowSkillInfo(mBattleShipModel, mStShipSkill, iconWidget, mSkillShowPivot, skillShowCurrentPosition, false, false, true, true);
				}

			}
		}

		/// <summary>
		/// The looping tweens run without end, so they are killed whenever the item is disabled.
		/// </summary>
		void OnDisable()
		{
			alphaTweener.Kill(false);
			saturationSkillIconTweener.Kill(false);
			saturationSkillTransformTweener.Kill(false);
		}

		private void PlayLabelAnimation()
		{
			alphaTweener = DOTween.To(() => { return labelSkillName.alpha; }, (x) => { labelSkillName.alpha = x; }, 1.0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
		}

		/// <summary>
		/// Tweens the widget's saturation toward 1 over 0.5 seconds, looping forever in yoyo mode;
		/// Refresh first sets the saturation to 0, giving a 0↔1 pulse.
		/// </summary>
		private void PlayNextLevelHaveSkillIconAnimation(UIWidget changeWidget)
		{
			if (changeWidget != null)
			{
				saturationSkillIconTweener = DOTween.To(() => { return changeWidget.saturation; }, (x) => { changeWidget.saturation = x; }, 1.0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
			}
		}

		private void PlayNextLevelHaveSkillTransformAnimation(UIWidget changeWidget)
		{
			if (changeWidget != null)
			{
				saturationSkillTransformTweener = DOTween.To(() => { return changeWidget.saturation; }, (x) => { changeWidget.saturation = x; }, 1.0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
			}		
		}

	}
}
