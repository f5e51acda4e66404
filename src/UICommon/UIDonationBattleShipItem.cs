/*
 * Draws one battleship card in a donation request list and forwards taps on it to its
 * UIRequestDonation parent. SetData stores the ship model and parent, then Refresh fills in the
 * name, hp, level, quality frame, formation background and card progress. The upgrade-arrow tween
 * runs while the card is enabled and a ship is set, and stops when the card is disabled. Epic
 * ships show a tip in place of the progress bar and refuse taps with a hint.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace Telnenex.SailCraft.UICommon {
	public class UIDonationBattleShipItem : MonoBehaviour {
		public UISprite spriteTitle;
		public UILabel labelShipName;
		public UISprite spriteBattleShipBg;
		public UISprite spriteQuality;
		public UILabel labelHp;
		public UILabel labelLevel;
		public UISprite spriteSliderType;
		public UISprite spriteSliderForeground;
		public UISlider sliderValue;
		public UILabel labelSliderValue;
		public UISprite spriteNew;
		public UIWidget widgetSlider;
		public UISprite textureBattleShip;
        public UISprite spriteFrame;
		public UISprite spriteSelect;
		public UISprite spriteLightFrame;
		public UILabel labelDownTips;
		public GameObject gameObjectSlider;
		BattleShipModel mBattleShip = null;
		UIRequestDonation mUIRequestDonation;

		/// <summary>
		/// Nothing plays before SetData has stored a ship.
		/// </summary>
		void OnEnable() {
			if(mBattleShip != null) {
				mBattleShip.PlayDoTweenAnimationUpgradeArrow(spriteSliderType.gameObject);
			}
		}

		void OnDisable() {
			if(mBattleShip != null) {
				mBattleShip.StopDoTweenAnimationUpgradeArrow(spriteSliderType.gameObject);
			}
		}

		public void SetData(BattleShipModel battleShip, UIRequestDonation uiRequestDonation) {
			mBattleShip = battleShip;
			mUIRequestDonation = uiRequestDonation;
			Refresh();
		}

		void Refresh() {
			spriteSelect.gameObject.SetActive(false);
			spriteTitle.spriteName = "bg_battleship_frame_title_light";
			textureBattleShip.atlas = this.mBattleShip.ShipIconAtlas;
			this.textureBattleShip.spriteName = mBattleShip.Protype.Appearance;
            this.SetBattleShipFrameAndQualityBg();
            this.widgetSlider.gameObject.SetActive(true);
			spriteSliderType.width = 48;
			spriteSliderType.height = 64;
			spriteSliderType.spriteName = mBattleShip.GetCardProgressArrowsSpriteName();
			// The arrow sprite is hidden when the model returns no sprite name.
			spriteSliderType.enabled = !string.IsNullOrEmpty(spriteSliderType.spriteName);
			spriteSliderForeground.spriteName = mBattleShip.GetCardProgressForegroundSpriteName();
			// Progress is cards held over a target: at top level the configured card limit for the
			// ship's quality, otherwise the next upgrade's card requirement. For example, 12 cards
			// against a target of 20 gives a slider value of 0.6 and the label "12/20".
			if (mBattleShip.IsTopLevel()) {
				int maxCardNum = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[this.mBattleShip.Protype.Quality];
				this.sliderValue.value = (float)this.mBattleShip.CardNum / (float)maxCardNum;
				this.labelSliderValue.text = string.Format("{0}/{1}", this.mBattleShip.CardNum, maxCardNum);
			}
			else {
				BattleShipUpgradeProtype nextLevelupgradePrototype = this.mBattleShip.GetNextLevelUpgradeProtype();
				this.sliderValue.value = (float)this.mBattleShip.CardNum / (float)nextLevelupgradePrototype.Card;
				this.labelSliderValue.text = string.Format("{0}/{1}", this.mBattleShip.CardNum, nextLevelupgradePrototype.Card);
			}
            this.labelShipName.text = mBattleShip.GetShipNameWithColor(labelShipName);
			this.labelHp.text = this.mBattleShip.Protype.Hp.ToString();
			this.labelLevel.text = string.Format(MyLocalization.GetString("text_level_format"), this.mBattleShip.Level);

			// Ships in the local player's current formation get the in-formation background.
			var battleShipModel = ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(this.mBattleShip.Id);
			if (battleShipModel) {
				spriteBattleShipBg.spriteName = "bg_shipInFormation";
			}
			else {
				spriteBattleShipBg.spriteName = "bg_battleship_no_lineup";
			}

			if(mBattleShip != null) {
				// Epic ships swap the slider for the down tip; other ships show the slider and
				// start the arrow tween.
				if(mBattleShip.Protype.Quality == EnumShipQuality.Epic) {
					labelDownTips.gameObject.SetActive(true);
					gameObjectSlider.SetActive(false);
				} else {
					labelDownTips.gameObject.SetActive(false);
					gameObjectSlider.SetActive(true);
					mBattleShip.PlayDoTweenAnimationUpgradeArrow(spriteSliderType.gameObject);
				}
			}
		}

		/// <summary>
		/// The quality sprite and the frame both come from ShipUtils, based on the ship prototype.
		/// </summary>
		void SetBattleShipFrameAndQualityBg() {
			this.spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(this.mBattleShip.Protype);
			this.spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(this.mBattleShip.Protype);
		}

		void SetSelectStatusBg(EnumShipQuality shipQuality) {
			switch (shipQuality) {
				case EnumShipQuality.Common:
					spriteSelect.spriteName = "img_select_frame_common";
					break;
				case EnumShipQuality.Rare:
					spriteSelect.spriteName = "img_select_frame_rare";
					break;
				case EnumShipQuality.Epic:
					spriteSelect.spriteName = "img_select_frame_epic";
					break;
				case EnumShipQuality.Legendary:
					spriteSelect.spriteName = "img_select_frame_legendary";
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// Tapping an Epic ship shows a red not-open hint and stops there; other taps pass the
        /// ship, the slider's grandparent transform and this item to the parent.
        /// </summary>
        public void OnItemClick() {
			if(mBattleShip.Protype.Quality == EnumShipQuality.Epic) {
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_popsetting_notopen"),
					UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f,
					3f, 1f, 300, true);
				return;
			}
			mUIRequestDonation.UIDonationShipItemClick(this.mBattleShip, this.sliderValue.transform.parent.parent, this);
		}
	}
}
