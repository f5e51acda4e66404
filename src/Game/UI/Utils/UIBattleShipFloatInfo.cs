/*
 * Floating panel over a battleship that extends UIFloatInfo with a quality-coloured title ribbon,
 * level label, card progress bar, red dot and upgrade arrow. CreateBattleShipFloatInfo
 * instantiates the cached prefab, and SetData stores the ship, view mode and first-gain flag
 * before calling InitUI, whose override runs the base setup and then RefreshBattleShipFloatInfo.
 * The view mode decides where the quality colour goes: OpenChest colours the ribbon and shows the
 * card-count subtitle and red dot, while BattleShip colours the title text and hides both. The
 * progress bar and arrow appear only for ships owned by the local player, set from the result
 * IsCanUpgrade passes to its callback.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.UI.Utils
{
	/// <summary>
	/// 战舰浮动信息显示
	/// </summary>
	public class UIBattleShipFloatInfo : UIFloatInfo
	{
		private const string BATTLE_SHIP_FLOAT_INFO_PREFAB_PATH = "UIPrefabs/other/UIBattleShipFloatInfo";
		/// <summary>
		/// Foreground sprite used while cards are still short of the next level; the full sprite
		/// below is used once an upgrade is possible.
		/// </summary>
		private const string BATTLE_SHIP_CARDS_PROGRESS_NOT_FULL_FOREGROUND = "fg_ship_float_card_progress";
		private const string BATTLE_SHIP_CARDS_PROGRESS_FULL_FOREGROUND = "fg_ship_float_card_progress_full";
		/// <summary>
		/// Shared by all instances; Prefab loads it from Resources on first access and reuses it
		/// afterwards.
		/// </summary>
		private static GameObject mPrefab;

		/// <summary>
		/// 升级进度条级管理
		/// </summary>
		public UISprite spriteBattleShipCardsProgressBackground;
		public UISprite spriteBattleShipCardsProgressForeground;

		/// <summary>
		/// 等级标签，进度条未满时显示等级标签
		/// </summary>
		public UILabel labelBattleShipLevel;

		/// <summary>
		/// 红点
		/// </summary>
		public UISprite spriteRedDot;
		public UISprite spriteUpgradeArrow;

		/// <summary>
		/// Set by SetData before InitUI runs, because InitUI calls RefreshBattleShipFloatInfo,
		/// which branches on this mode.
		/// </summary>
		private UIBattleShipFloatInfo.ViewMode mViewMode;
		private bool mFirstGainBattleShip;

		private static GameObject Prefab{ 
			get{
				if (mPrefab == null) {
					mPrefab = Resources.Load<GameObject> (BATTLE_SHIP_FLOAT_INFO_PREFAB_PATH);
				}
				return mPrefab;
			} 
		}

		public enum ViewMode
		{
			BattleShip,
			OpenChest
		}

		protected override void OnEnable (){
			base.OnEnable ();
		}

		/// <summary>
		/// Set only in SetData and read without a null check by RefreshBattleShipFloatInfo, so
		/// SetData must come before any refresh, including one from OnForwardChanged(true).
		/// </summary>
		private BattleShipModel mTargetShip;

		private void OnDisable(){ 
			// Stops the arrow tween whenever the panel is disabled; the next refresh restarts it
			// through EnableUpgradeArrow if the upgrade is still affordable.
			ShipUtils.StopDoTweenShipUpgradeArrowAnimation (spriteUpgradeArrow.gameObject);
		}

		protected override void InitUI (Transform target, Vector3 offset, string title, string subTitle, Color titleTextColor, Color subTitleTextColor, string spriteNameTitleBackground, string spriteNameSubTitleBackground){
			// The base call sets labels, ribbon and colours first; the refresh then overwrites
			// colours and ribbon per view mode, so the order matters.
			base.InitUI (target, offset, title, subTitle, titleTextColor, subTitleTextColor, spriteNameTitleBackground, spriteNameSubTitleBackground);
			RefreshBattleShipFloatInfo ();
			followPosition.Follow();
			followScale.DoScale();
		}
			
		public void SetData(Transform target, Vector3 offset, BattleShipModel battleShipModel,ViewMode viewMode, int gainCardsCount = 0, bool firstGainBattleShip = false){
			var titleText = battleShipModel.GetShipNameText ();
			// The subtitle shows the gained card count, e.g. 3 becomes "x3"; the empty subtitle
			// background name passed below makes the base hide that sprite.
			var subTitleText = string.Format(
				"x{0}", gainCardsCount);	
			mTargetShip = battleShipModel;
			mViewMode = viewMode;
			mFirstGainBattleShip = firstGainBattleShip;
			InitUI (target, offset, titleText, subTitleText, Color.white, Color.white,
				GetBattleShipQualityFloatTitleBackgroundSpriteName (battleShipModel.Protype.Quality), string.Empty);
		}

		public void RefreshBattleShipFloatInfo(){ 
			var quality = mTargetShip.Protype.Quality;
			// In chest mode the ribbon carries the quality colour and the title stays white.
			if (mViewMode == ViewMode.OpenChest) {
				labelTitle.color = Color.white;
				spriteTitleBackground.spriteName = GetBattleShipQualityFloatTitleBackgroundSpriteName (quality);
				labelSubTitle.color = ShipUtils.GetBattleShipTitleTextNormalColor (quality);
				if (!labelSubTitle.gameObject.activeSelf) {
					labelSubTitle.gameObject.SetActive (true);
				}
				if (mFirstGainBattleShip) {
					if (!spriteRedDot.gameObject.activeSelf) {
						spriteRedDot.gameObject.SetActive (true);
					}
				} else {
					if (spriteRedDot.gameObject.activeSelf) {
						spriteRedDot.gameObject.SetActive (false);
					}
				}
			} else if (mViewMode == ViewMode.BattleShip) {
				// In battleship mode the quality colour moves to the title text and the ribbon
				// falls back to the neutral sprite (None maps to the default name).
				labelTitle.color = ShipUtils.GetBattleShipTitleTextNormalColor (quality);
				spriteTitleBackground.spriteName = GetBattleShipQualityFloatTitleBackgroundSpriteName (EnumShipQuality.None);
				if (spriteRedDot.gameObject.activeSelf) {
					spriteRedDot.gameObject.SetActive (false);
				}
				labelSubTitle.color = Color.white;

				if (labelSubTitle.gameObject.activeSelf) {
					labelSubTitle.gameObject.SetActive (false);
				}
			}
			// Both modes need the ribbon visible, and this restores it if it was switched off.
			if (!spriteTitleBackground.gameObject.activeSelf) {
				spriteTitleBackground.gameObject.SetActive (true);
			}
			labelBattleShipLevel.text = mTargetShip.Level.ToString ();
			// Progress and upgrade hints apply only when the ship's owner Uin matches the local
			// player; other players' ships hide the bar and arrow.
			if (mTargetShip.OwnerPlayerUin == ShareData.Instance.LocalPlayer.Uin) {
				if (!spriteBattleShipCardsProgressBackground.gameObject.activeSelf) {
					spriteBattleShipCardsProgressBackground.gameObject.SetActive (true);
				}
				// The callback reports why an upgrade is blocked; only None, AlreadyTopLevel and
				// CardNumNotEnough are handled, and any other value leaves sprite, fill and arrow
				// as they were.
				mTargetShip.IsCanUpgrade (failedType => {
					if (failedType == EnumFaildType.None) {
						spriteBattleShipCardsProgressForeground.spriteName = BATTLE_SHIP_CARDS_PROGRESS_FULL_FOREGROUND;
						EnableUpgradeArrow(true);
						spriteBattleShipCardsProgressForeground.fillAmount = 1f;
					} else if (failedType == EnumFaildType.AlreadyTopLevel) {
						if (spriteBattleShipCardsProgressBackground.gameObject.activeSelf) {
							// At top level no further progress exists, so the whole bar is hidden
							// rather than drawn full.
							spriteBattleShipCardsProgressBackground.gameObject.SetActive (false);
						}
						EnableUpgradeArrow(false);
					} else if (failedType == EnumFaildType.CardNumNotEnough) {
						spriteBattleShipCardsProgressForeground.spriteName = BATTLE_SHIP_CARDS_PROGRESS_NOT_FULL_FOREGROUND;
						EnableUpgradeArrow(false);
						var maxCardCount = mTargetShip.GetNextLevelUpgradeProtype().Card;
						// Fill is owned cards over the next level's card requirement, e.g. 6 of 10
						// gives 0.6.
						spriteBattleShipCardsProgressForeground.fillAmount = (float)mTargetShip.CardNum / (float)maxCardCount;
					}
				});
			} else {
				if (spriteBattleShipCardsProgressBackground.gameObject.activeSelf) {
					spriteBattleShipCardsProgressBackground.gameObject.SetActive (false);
				}
				EnableUpgradeArrow(false);
			}
		}

		private void EnableUpgradeArrow(bool enabled){ 
			// Showing the arrow moves the ribbon's left anchor to -50 to leave room for it; hiding
			// restores -20.
			if (enabled && mTargetShip != null) {
				if (!spriteUpgradeArrow.gameObject.activeSelf) {
					spriteUpgradeArrow.gameObject.SetActive (true);
				}
				spriteTitleBackground.leftAnchor.absolute = -50;
				// The arrow bounces only when the player can also pay the next level's cost;
				// otherwise it is shown still.
				if (CostStruct.IsEnoughCost (mTargetShip.GetNextLevelUpgradeProtype ().Cost) == EnumFaildType.None) {
					ShipUtils.PlayDoTweenShipUpgradeArrowAnimation (spriteUpgradeArrow.gameObject);
				} else {
					ShipUtils.StopDoTweenShipUpgradeArrowAnimation (spriteUpgradeArrow.gameObject);
				}
			} else {
				spriteTitleBackground.leftAnchor.absolute = -20;
				if (spriteUpgradeArrow.gameObject.activeSelf) {
					spriteUpgradeArrow.gameObject.SetActive (false);
				}
				ShipUtils.StopDoTweenShipUpgradeArrowAnimation (spriteUpgradeArrow.gameObject);
			}
		}

		protected override void OnForwardChanged (bool forward){
			base.OnForwardChanged (forward);
			// Every direct child is switched with the forward state, then a forward refresh
			// re-applies the per-mode visibility that turning all children on can undo.
			EnableAllChildren (forward);
			if (forward) {
				RefreshBattleShipFloatInfo ();
			}
		}

		private void EnableAllChildren(bool active){
			var count = transform.childCount;
			for (int i = 0; i < count; i++) {
				var child = transform.GetChild (i);
				child.gameObject.SetActive (active);
			}
		}

		/// <summary>
		/// Instantiates the prefab and fills it at once; the prefab must carry a
		/// UIBattleShipFloatInfo component.
		/// </summary>
		public static UIBattleShipFloatInfo CreateBattleShipFloatInfo(Transform target, Vector3 offset, BattleShipModel battleShipModel,ViewMode viewMode, int gainCardsCount = 0, bool firstGainBattleShip = false){ 
			var go = GameObject.Instantiate (Prefab);
			var floatInfo = go.GetComponent<UIBattleShipFloatInfo> ();
			floatInfo.SetData (target, offset, battleShipModel, viewMode, gainCardsCount, firstGainBattleShip);
			return floatInfo;
		}

		#region 不同路线品质等级的飘带
		/// <summary>
		/// Maps quality to a ribbon sprite; None and any unlisted value use the plain ribbon.
		/// </summary>
		public static string GetBattleShipQualityFloatTitleBackgroundSpriteName(EnumShipQuality quality){ 
			switch (quality) {
			case EnumShipQuality.Common:
				return "bg_ship_float_name_green_background";
			case EnumShipQuality.Rare:
				return "bg_ship_float_name_blue_background";
			case EnumShipQuality.Epic:
				return "bg_ship_float_name_violet_background";
			case EnumShipQuality.Legendary:
				return "bg_ship_float_name_orange_background";
			case EnumShipQuality.None:
			default:
				return "bg_ship_float_name_background";
			}
		}
		#endregion
	}
}
