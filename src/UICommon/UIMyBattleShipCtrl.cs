/*
 * Draws one card in the battleship collection grid and opens the matching dialog when the card is
 * tapped. A card is filled from an owned BattleShipModel through SetBattleShipData, or from a
 * NotAvailableBattleShip through SetNotAvailableBattleShip. Both setters end in Refresh, which
 * picks sprites, labels and the card progress bar by status. SetNoBattleShip instead hides the
 * content and marks the slot blank, so clicks are ignored. A click clears the selection on the
 * other cards through the parent UIMyAllBattleShips, highlights this card, opens a dialog and
 * hides the grid until the dialog's close callback shows it again.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.ShipModels;
using UnityEngine;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.UICommon
{
    public class UIMyBattleShipCtrl : MonoBehaviour
    {
        /// <summary>
        /// Chooses the branch in Refresh and OnItemClick. InFormation and Idle read mBattleShip,
        /// while Unlocked and Locked read mNotAvailableBattleShip, so the status passed to a setter
        /// must match the data it supplies.
        /// </summary>
        public enum BattleShipStatusEnum
        {
            InFormation, //阵型中
            Idle, //空闲中
            Locked,  //未解锁状态
            Unlocked
        }



        public UISprite spriteItemBg;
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
        public UILabel labelNotObtainedHint;
        public UILabel labelUnlockCondition;
        public UIWidget widgetSlider;
        public UISprite textureBattleShip;
        public UISprite spriteFrame;
        public Transform tfBattleShip;
        public UISprite spriteSelect;
        public UISprite spriteLightFrame;
        public UITweener tweenAlpha;


        private BattleShipStatusEnum mBattleShipStatus;
        private BattleShipModel mBattleShip;
        private NotAvailableBattleShip mNotAvailableBattleShip;
        /// <summary>
        /// mBlank makes OnItemClick return at once. mIsNew drives the "new" badge for owned ships.
        /// </summary>
        private bool mIsNew, mIsBattleFormation, mBlank;
        private UIMyAllBattleShips mMyAllBattleShips;

        /// <summary>
        /// Restarts the arrow tween each time the card is re-enabled, because OnDisable stops it.
        /// No tween plays until an owned model has been assigned.
        /// </summary>
        void OnEnable()
        {
            if (mBattleShip != null)
            {
                mBattleShip.PlayDoTweenAnimationUpgradeArrow(spriteSliderType.gameObject);
            }
        }

        /// <summary>
        /// Marks an empty slot: its content is hidden and clicks are ignored until one of the
        /// setters clears mBlank.
        /// </summary>
        public void SetNoBattleShip()
        {
            tfBattleShip.gameObject.SetActive(false);
            mBlank = true;
        }

        public void SetBattleShipData(UIMyAllBattleShips shipCtrl, BattleShipModel battleShip, bool isNew, bool isBattleFormation, BattleShipStatusEnum status)
        {
            // Clearing mBlank lets a slot that was blank accept clicks again, and Refresh re-shows
            // its content.
            mBlank = false;
            mBattleShip = battleShip;
            mIsNew = isNew;
            mIsBattleFormation = isBattleFormation;
            mBattleShipStatus = status;
            mMyAllBattleShips = shipCtrl;
            Refresh();
        }

        public void SetNotAvailableBattleShip(UIMyAllBattleShips shipCtrl, NotAvailableBattleShip notAvailiableship, BattleShipStatusEnum status)
        {
            mNotAvailableBattleShip = notAvailiableship;
            mBattleShipStatus = status;
            mMyAllBattleShips = shipCtrl;
            // Ships the player does not own never show the new badge, so these flags are forced
            // off.
            mIsNew = false;
            mIsBattleFormation = false;
            mBlank = false;
            Refresh();
        }

        private void SetBattleShipFrameAndQualityBg()
        {
            spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(mBattleShip.Protype);
            spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(mBattleShip.Protype);
        }

        /// <summary>
        /// Tints the selection frame by quality. A quality outside the four listed cases, such as
        /// None, leaves the previous sprite name in place.
        /// </summary>
        private void SetSelectStatusBg(EnumShipQuality shipQuality)
        {
            switch (shipQuality)
            {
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
            }
        }

        private void Refresh()
        {
            // These resets undo what an earlier refresh or SetNoBattleShip may have left on a
            // reused card. Only Locked greys the icon, and only Unlocked lowers the saturation.
            tfBattleShip.gameObject.SetActive(true);
            textureBattleShip.grey = false;
            spriteItemBg.gameObject.SetSelfAndChildrenSaturation(1);
            switch (mBattleShipStatus)
            {
                case BattleShipStatusEnum.InFormation:
                    {
                        spriteItemBg.spriteName = "bg_battleship_frame_light";
                        spriteTitle.spriteName = "bg_battleship_frame_title_light";
                        spriteBattleShipBg.spriteName = "bg_shipInFormation";

                        labelUnlockCondition.gameObject.SetActive(false);
                        labelNotObtainedHint.gameObject.SetActive(false);

                        textureBattleShip.atlas = mBattleShip.ShipIconAtlas;
                        textureBattleShip.spriteName = mBattleShip.Protype.Appearance;
                        SetBattleShipFrameAndQualityBg();

                        if (mIsNew)
                        {
                            spriteNew.gameObject.SetActive(true);
                        }
                        else
                        {
                            spriteNew.gameObject.SetActive(false);
                        }

                        widgetSlider.gameObject.SetActive(true);

                        // The arrow sprite is sized explicitly and is disabled when the model
                        // returns no sprite name, so an empty name leaves no blank widget behind.
                        spriteSliderType.width = 48;
                        spriteSliderType.height = 64;

                        spriteSliderType.spriteName = mBattleShip.GetCardProgressArrowsSpriteName();
                        spriteSliderType.enabled = !string.IsNullOrEmpty(spriteSliderType.spriteName);
                        spriteSliderForeground.spriteName = mBattleShip.GetCardProgressForegroundSpriteName();
                        // A ship at top level has no next upgrade, so the bar's denominator comes
                        // from the per-quality limit in the global config. For example, 30 cards
                        // against a limit of 60 give a value of 0.5 and the text 30/60.
                        if (mBattleShip.IsTopLevel())
                        {
                            int maxCardNum = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[mBattleShip.Protype.Quality];
                            sliderValue.value = (float)mBattleShip.CardNum / maxCardNum;
                            labelSliderValue.text = string.Format("{0}/{1}", mBattleShip.CardNum, maxCardNum);
                        }
                        else
                        {
                            // Otherwise the denominator is the card count the next level needs.
                            // For example, 12 of 20 gives 0.6 and 12/20. The float cast stops the
                            // division from truncating to 0.
                            BattleShipUpgradeProtype nextLevelUpgradeProtype = mBattleShip.GetNextLevelUpgradeProtype();
                            int maxCardNum = nextLevelUpgradeProtype.Card;
                            sliderValue.value = (float)mBattleShip.CardNum / maxCardNum;
                            labelSliderValue.text = string.Format("{0}/{1}", mBattleShip.CardNum, maxCardNum);
                        }

                        labelShipName.text = mBattleShip.GetShipNameWithColor(labelShipName);
                        labelHp.text = mBattleShip.Protype.Hp.ToString();
                        labelLevel.text = string.Format(MyLocalization.GetString("text_level_format"), mBattleShip.Level);
                        break;
                    }
                // Same as InFormation except for the background sprite, which marks the ship as
                // not in the lineup.
                case BattleShipStatusEnum.Idle:
                    {
                        spriteItemBg.spriteName = "bg_battleship_frame_light";
                        spriteTitle.spriteName = "bg_battleship_frame_title_light";
                        spriteBattleShipBg.spriteName = "bg_battleship_no_lineup";

                        labelUnlockCondition.gameObject.SetActive(false);
                        labelNotObtainedHint.gameObject.SetActive(false);

                        textureBattleShip.atlas = mBattleShip.ShipIconAtlas;
                        textureBattleShip.spriteName = mBattleShip.Protype.Appearance;
                        SetBattleShipFrameAndQualityBg();

                        if (mIsNew)
                        {
                            spriteNew.gameObject.SetActive(true);
                        }
                        else
                        {
                            spriteNew.gameObject.SetActive(false);
                        }

                        widgetSlider.gameObject.SetActive(true);

                        spriteSliderType.width = 48;
                        spriteSliderType.height = 64;

                        spriteSliderType.spriteName = mBattleShip.GetCardProgressArrowsSpriteName();
                        spriteSliderType.enabled = !string.IsNullOrEmpty(spriteSliderType.spriteName);
                        spriteSliderForeground.spriteName = mBattleShip.GetCardProgressForegroundSpriteName();
                        if (mBattleShip.IsTopLevel())
                        {
                            int maxCardNum = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[mBattleShip.Protype.Quality];
                            sliderValue.value = (float)mBattleShip.CardNum / maxCardNum;
                            labelSliderValue.text = string.Format("{0}/{1}", mBattleShip.CardNum, maxCardNum);
                        }
                        else
                        {
                            BattleShipUpgradeProtype nextLevelUpgradeProtype = mBattleShip.GetNextLevelUpgradeProtype();
                            int maxCardNum = nextLevelUpgradeProtype.Card;
                            sliderValue.value = (float)mBattleShip.CardNum / maxCardNum;
                            labelSliderValue.text = string.Format("{0}/{1}", mBattleShip.CardNum, maxCardNum);
                        }

                        labelShipName.text = mBattleShip.GetShipNameWithColor(labelShipName);
                        labelHp.text = mBattleShip.Protype.Hp.ToString();
                        labelLevel.text = string.Format(MyLocalization.GetString("text_level_format"), mBattleShip.Level);
                        break;
                    }
                case BattleShipStatusEnum.Unlocked:
                    {
                        // Half saturation across the whole card marks a ship that is not owned but
                        // can be exchanged. The reset at the top of Refresh restores full
                        // saturation for the other statuses.
                        spriteItemBg.gameObject.SetSelfAndChildrenSaturation(0.5f);
                        spriteItemBg.spriteName = "bg_battleship_frame_light";
                        spriteTitle.spriteName = "bg_battleship_frame_title_light";
                        spriteBattleShipBg.spriteName = "bg_battleship_no_lineup";

                        labelUnlockCondition.gameObject.SetActive(false);
                        labelNotObtainedHint.gameObject.SetActive(true);

                        // A ship the player does not own has no model to supply an atlas, so the
                        // shared ship icon atlas is loaded from the asset bundle by name.
                        textureBattleShip.atlas = AssetBundleUtils.Load<GameObject>("shipicons.assetbundle",
                      "ShipIconAtlas").GetComponent<UIAtlas>();
                        textureBattleShip.spriteName = mNotAvailableBattleShip.Protype.Appearance;
                        spriteNew.gameObject.SetActive(false);
                        spriteQuality.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(mNotAvailableBattleShip.Protype);
                        spriteFrame.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(mNotAvailableBattleShip.Protype);

                        widgetSlider.gameObject.SetActive(false);

                        labelShipName.text = mNotAvailableBattleShip.GetShipNameWithColor(labelShipName);
                        labelHp.text = mNotAvailableBattleShip.Protype.Hp.ToString();
                        // Ships the player does not own always show level 1.
                        labelLevel.text = string.Format(MyLocalization.GetString("text_level_format"), 1);
                        break;
                    }
                case BattleShipStatusEnum.Locked:
                    {
                        // Locked cards use grey frames and a white quality sprite whatever the
                        // ship's real quality is, and show the unlock condition in place of the
                        // progress bar.
                        spriteItemBg.spriteName = "bg_battleship_frame_grey";
                        spriteTitle.spriteName = "bg_battleship_frame_title_grey";
                        spriteBattleShipBg.spriteName = "bg_battleship_grey";
                        spriteQuality.spriteName = "img_ship_level_white";
                        spriteFrame.spriteName = "img_common_frame";

                        widgetSlider.gameObject.SetActive(false);
                        labelUnlockCondition.gameObject.SetActive(true);
                        labelNotObtainedHint.gameObject.SetActive(false);
                        spriteNew.gameObject.SetActive(false);
                        textureBattleShip.grey = true;
                        textureBattleShip.atlas = AssetBundleUtils.Load<GameObject>("shipicons.assetbundle",
                            "ShipIconAtlas").GetComponent<UIAtlas>();
                        textureBattleShip.spriteName = mNotAvailableBattleShip.Protype.Appearance;
                        labelUnlockCondition.text = mNotAvailableBattleShip.UnlockCondition;
                        // The name is coloured as quality None, with an outline, instead of going
                        // through GetShipNameWithColor.
                        labelShipName.color = ShipUtils.GetBattleShipTitleTextNormalColor(EnumShipQuality.None);
                        ShipUtils.SetBattleShipRarityTypeColorOutline8(labelShipName);

                        labelShipName.text = mNotAvailableBattleShip.BattleShipName;
                        labelHp.text = mNotAvailableBattleShip.Protype.Hp.ToString();
                        labelLevel.text = string.Format(MyLocalization.GetString("text_level_format"), 1);
                        break;
                    }
            }
            // Runs after every status, so the arrow tween restarts on the sprite just set whenever
            // an owned model has been assigned.
            if (mBattleShip != null)
            {
                mBattleShip.PlayDoTweenAnimationUpgradeArrow(spriteSliderType.gameObject);
            }
        }

        public void OnItemClick()
        {
            if (mBlank)
            {
                return;
            }
            // Clears the highlight on the other cards first, so only this card shows the selection
            // frame and glow.
            mMyAllBattleShips.SetBattleShipUnSelectStatus();
            spriteSelect.gameObject.SetActive(true);
            spriteLightFrame.gameObject.SetActive(true);
            // Rewinding the factor to 0 before playing forward makes the fade start over on
            // repeated clicks.
            tweenAlpha.tweenFactor = 0f;
            tweenAlpha.enabled = true;
            tweenAlpha.PlayForward();
            // Passed to each dialog so that closing it shows the grid again. The Locked branch
            // opens no dialog and never hides the grid.
            VoidDelegate closeCallback = () =>
            {
                mMyAllBattleShips.SetGridsShowable(true);
            };
            switch (mBattleShipStatus)
            {
                case BattleShipStatusEnum.InFormation:
                case BattleShipStatusEnum.Idle:
                    {
                        // Viewing an owned ship removes its new mark from the player's list as
                        // well as the badge on this card.
                        if (ShareData.Instance.LocalPlayer.IsNewBattleShip(mBattleShip.Id))
                        {
                            ShareData.Instance.LocalPlayer.DeleteNewBattleShipFromList(mBattleShip.Id);

                            if (spriteNew.gameObject.activeSelf)
                            {
                                spriteNew.gameObject.SetActive(false);
                            }
                        }

                        SetSelectStatusBg(mBattleShip.Protype.Quality);
                        UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null, mBattleShip, closeCallback);
                        mMyAllBattleShips.SetGridsShowable(false); //这里必须在OpenDialog后面执行,因为need hide other ui
                        break;
                    }
                case BattleShipStatusEnum.Unlocked:
                    {
                        SetSelectStatusBg(mNotAvailableBattleShip.Protype.Quality);
                        // The exchange dialog receives the prototype itself rather than the
                        // NotAvailableBattleShip that wraps it.
                        UIDialogManager.Instance.OpenDialog("UIBattleShipExchange", true, null, mNotAvailableBattleShip.Protype, closeCallback);
                        mMyAllBattleShips.SetGridsShowable(false); //这里必须在OpenDialog后面执行,因为need hide other ui
                        break;
                    }
                case BattleShipStatusEnum.Locked:
                    {
                        // Locked ships get a white selection frame, and their unlock condition is
                        // shown as a red fading hint instead of a dialog.
                        spriteSelect.spriteName = "img_select_frame_white";
                        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(mNotAvailableBattleShip.UnlockCondition,
                            Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
                        break;
                    }
            }
        }

        void OnDisable()
        {
            if (mBattleShip != null)
            {
                // Pairs with OnEnable, so the arrow tween runs only while the card is enabled.
                mBattleShip.StopDoTweenAnimationUpgradeArrow(spriteSliderType.gameObject);
            }
        }
    }
}
