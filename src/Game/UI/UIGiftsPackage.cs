/*
 * Shows a gift package dialog for either the first-purchase gift or the on-sale gift. The choice
 * is made once in OnInit from the argument that Open passes, and it is kept with the package in
 * mPackage and mPackageType. Opening the dialog runs RefreshUI, which sets the button group and
 * hints from the package's status, fills the title and value ratio, and shows either a single
 * chest card or a grid of chest, gem and gold items. A "giftspackage.changed" notification and a
 * successful payment both rerun RefreshUI, and a per-second timer keeps the on-sale countdown
 * current until the dialog closes. Click handlers send buy or receive requests to PackageData, and
 * a successful receive plays the resource and chest animations in a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Dialog component whose public fields are scene references. No code here assigns them, so
    /// they must be wired up before the dialog opens.
    /// </summary>
    public class UIGiftsPackage : Telnenex.SailCraft.Game.UI.Dialog.UIDialog
    {
        //-----------------------------------------------
        // Variables
        public UILabel labelTitle;
        /// <summary>
        /// Hint row shown only for on-sale packages with GiftType 2. It holds the league text set
        /// in RefreshDailyGiftPackageUI.
        /// </summary>
        public Transform leagueGiftsPackageHint;
        public UILabel labelLeagueGiftsPackageHint;
        /// <summary>
        /// Badge is hidden when the package's ValueRatio is zero. Otherwise labelValueRatio shows
        /// the ratio formatted into the localized text.
        /// </summary>
        public GameObject valueRaito;
        public UILabel labelValueRatio;
        public UIGrid gridGiftsPackage;
        public GameObject giftsPackageItemPrefab;
        /// <summary>
        /// Active only for the FirstIAP type. leagueGiftsPackageButtonsGroup is its counterpart for
        /// the on-sale type, and exactly one of the two is shown after each refresh.
        /// </summary>
        public Transform firstPurchaseGiftsPackageButtonsGroup;
        public UISimpleButton buttonPurchaseFirstPurchaseGiftsPackage;
        public UILabel labelPurchaseFirstPurchaseGiftsPackageCost;
        public UISimpleButton buttonClaimFirstPurchaseGiftsPackage;
        public UILabel labelClaimFirstPurchaseGiftsPackage;
        public Transform leagueGiftsPackageButtonsGroup;
        public Transform purchaseLeagueGiftsPackageGroup;
        public UISimpleButton buttonPurchaseLeagueGiftsPackage;
        public UISprite spritePurchaseLeagueGiftsPackageIcon;
        public UILabel labelPurchaseLeagueGiftsPackage;
        /// <summary>
        /// Countdown label rewritten once a second by RefreshLeftTimePerSecond while the on-sale
        /// status is 1.
        /// </summary>
        public UILabel labelPurchaseLeagueGiftsPackageTimeLeft;
        public UISimpleButton buttonClaimLeagueGiftsPackage;
        public UILabel labelClaimLeagueGiftsPackage;
        [Space(10f)]
        public GameObject multiItems;
        public UILabel labelHintOnlyOneTime;
        public UIGrid gridItems;
        public UIGiftsPackageItem chestItem;
        public UIGiftsPackageItem gemItem;
        public UIGiftsPackageItem goldItem;
        [Space(10f)]
        public GameObject singleItem;
        public UILabel labelHintOnlyOneTime_Single;

        public UISprite spriteChestGoldIcon;
        public UILabel labelChestGoldCount;
        public UILabel labelChestTitle;
        public UILabel labelChestLeagueLevel;
        public UISprite spriteChestIcon;
        public UIGrid gridShipItems;
        /// <summary>
        /// Fixed slots filled in the order legendary, epic, rare. Unused slots are hidden, and if
        /// there are fewer slots than nonzero counts, the later qualities are dropped.
        /// </summary>
        public List<UIChestShipItemControl> shipItems;
        public GameObject gameobjectVioletEffect;
        public GameObject gameobjectOrangeEffect;

        // constants
        private const string CHEST_ICON_VIOLET = "img_ship_violet_chest";
        /// <summary>
        /// Only this name is compared. Any other chest icon name, including the violet constant
        /// above, gets the violet effect.
        /// </summary>
        private const string CHEST_ICON_ORANGE = "img_ship_orange_chest";
        /// <summary>
        /// Package shown by the dialog, taken from PackageData in OnInit. RefreshUI and
        /// RefreshGiftsItems read the title, ratio and contents from it.
        /// </summary>
        private Telnenex.SailCraft.Game.Shop.GiftPack mPackage;
        /// <summary>
        /// Defaults to OnSaleGifts, so a dialog initialized without the type argument behaves as
        /// the on-sale dialog.
        /// </summary>
        private Telnenex.SailCraft.Game.Shop.PackageType mPackageType = Telnenex.SailCraft.Game.Shop.PackageType.OnSaleGifts;
        //-----------------------------------------------
        //-----------------------------------------------
        // Functions
        public override bool OnInit(params object[] args)
        {
            // Only exactly one argument is read as the package type, which is what Open passes. A
            // type other than FirstIAP or OnSaleGifts updates mPackageType but leaves mPackage as
            // it was.
            if (args.Length == 1) {
                mPackageType = (Telnenex.SailCraft.Game.Shop.PackageType) args[0];
                if (mPackageType == Telnenex.SailCraft.Game.Shop.PackageType.FirstIAP) {
                    mPackage = Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift;
                } else if (mPackageType == Telnenex.SailCraft.Game.Shop.PackageType.OnSaleGifts) {
                    mPackage = Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift;
                }
            } else {
                // With zero or several arguments the on-sale gift is shown, and mPackageType keeps
                // its current value.
                mPackage = Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift;
            }
            return base.OnInit(args);
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();

            // The view is filled from current data first; later data changes reach it through the
            // observer registered next.
            this.RefreshUI();

            Telnenex.SailCraft.Notification.NotificationCenter.GetInstance().AddObsever("giftspackage.changed", this.OnGiftsPackageDataChanged);
        }

        public override void OnDialogClose()
        {
            base.OnDialogClose();

            // The observer and the countdown timer added while the dialog was open are both
            // removed on close, so neither keeps refreshing this dialog afterward.
            Telnenex.SailCraft.Notification.NotificationCenter.GetInstance().RemoveObsever("giftspackage.changed", this.OnGiftsPackageDataChanged);
            Telnenex.SailCraft.Game.Logic.TimeMgr.Instance.RemoveTimer(this.RefreshLeftTimePerSecond);
        }

        public void RefreshUI()
        {
            // The type decides which button group and hints are set. The title, ratio and item
            // display below are shared by both types and read from mPackage.
            if (mPackageType == Telnenex.SailCraft.Game.Shop.PackageType.FirstIAP) {
                this.RefreshFirstIAPPackageUI();
            } else {
                this.RefreshDailyGiftPackageUI();
            }

            this.labelTitle.text = this.mPackage.LocalizedName;
            if (this.mPackage.ValueRatio == 0) {
                this.valueRaito.SetActive(false);
            } else {
                this.valueRaito.SetActive(true);
                this.labelValueRatio.text = string.Format(Telnenex.SailCraft.Localization.MyLocalization.GetString("text_value_ratio"), this.mPackage.ValueRatio);
            }

            this.RefreshGiftsItems();
        }

        /// <summary>
        /// Hides all one-time and league hints and shows the first-purchase button group. It then
        /// sets the buttons from FirstIAPGift.Status: 1 shows a normal purchase button with its
        /// cost, 2 swaps to a claim button with the localized receive text, and 3 or any other
        /// value shows the purchase button grayed with the cost still filled in.
        /// </summary>
        private void RefreshFirstIAPPackageUI()
        {
            this.labelHintOnlyOneTime.gameObject.SetActive(false);
            this.labelHintOnlyOneTime_Single.gameObject.SetActive(false);
            this.leagueGiftsPackageHint.gameObject.SetActive(false);

            this.firstPurchaseGiftsPackageButtonsGroup.gameObject.SetActive(true);
            this.leagueGiftsPackageButtonsGroup.gameObject.SetActive(false);
            switch (Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.Status) {
                case 1:
                    this.buttonPurchaseFirstPurchaseGiftsPackage.gameObject.SetActive(true);
                    this.buttonClaimFirstPurchaseGiftsPackage.gameObject.SetActive(false);
                    this.buttonPurchaseFirstPurchaseGiftsPackage.gameObject.SetSelfAndChildrenNormal();
                    // The icon sprite argument is null, so only the cost label is set for this
                    // button.
                    UIUtils.SetCostIconAndLabel(Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.Cost, null, this.labelPurchaseFirstPurchaseGiftsPackageCost, Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.ProductId,
                        Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.Tier);
                    break;
                case 2:
                    this.buttonPurchaseFirstPurchaseGiftsPackage.gameObject.SetActive(false);
                    this.buttonClaimFirstPurchaseGiftsPackage.gameObject.SetActive(true);
                    this.labelClaimFirstPurchaseGiftsPackage.text = Telnenex.SailCraft.Localization.MyLocalization.GetString("text_receive");
                    this.buttonClaimFirstPurchaseGiftsPackage.gameObject.SetSelfAndChildrenNormal();
                    break;
                case 3:
                default:
                    this.buttonPurchaseFirstPurchaseGiftsPackage.gameObject.SetActive(true);
                    this.buttonClaimFirstPurchaseGiftsPackage.gameObject.SetActive(false);
                    this.buttonPurchaseFirstPurchaseGiftsPackage.gameObject.SetSelfAndChildrenGray();
                    UIUtils.SetCostIconAndLabel(Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.Cost, null, this.labelPurchaseFirstPurchaseGiftsPackageCost, Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.ProductId,
                        Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.Tier);
                    break;

            }
        }

        /// <summary>
        /// Sets the hints from the on-sale gift's GiftType, then its button group from Status.
        /// GiftType 2 shows the league hint and both one-time hints, and 1 and 3 hide them. Any
        /// other value leaves them as a previous refresh set them.
        /// </summary>
        private void RefreshDailyGiftPackageUI()
        {
            switch(Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.GiftType)
            {
                case 2:
                    this.leagueGiftsPackageHint.gameObject.SetActive(true);
                    // FirstEnterLeague picks between two localized formats. Both are filled with
                    // the chest's league level text.
                    if (Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.FirstEnterLeague) {
                        this.labelLeagueGiftsPackageHint.text = string.Format(Telnenex.SailCraft.Localization.MyLocalization.GetString("text_hint_league_upgrade"), 
                            UIUtils.GetLeagueLevelLocalizedText(Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Content.ChestItem.LeagueLevel));
                    } else {
                        this.labelLeagueGiftsPackageHint.text = string.Format(Telnenex.SailCraft.Localization.MyLocalization.GetString("text_league_missed_package") ,
                            UIUtils.GetLeagueLevelLocalizedText(Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Content.ChestItem.LeagueLevel));
                    }
                    this.labelHintOnlyOneTime.gameObject.SetActive(true);
                    this.labelHintOnlyOneTime_Single.gameObject.SetActive(true);
                    break;
                case 1:
                case 3:
                    this.labelHintOnlyOneTime.gameObject.SetActive(false);
                    this.labelHintOnlyOneTime_Single.gameObject.SetActive(false);
                    this.leagueGiftsPackageHint.gameObject.SetActive(false);
                    break;
            }
            
            this.firstPurchaseGiftsPackageButtonsGroup.gameObject.SetActive(false);
            this.leagueGiftsPackageButtonsGroup.gameObject.SetActive(true);
            switch (Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Status) {
                case 1:
                    this.purchaseLeagueGiftsPackageGroup.gameObject.SetActive(true);
                    this.buttonClaimLeagueGiftsPackage.gameObject.SetActive(false);
                    this.buttonPurchaseLeagueGiftsPackage.gameObject.SetSelfAndChildrenNormal();
                    // Here the cost helper is given the icon sprite. The sprite's active state
                    // afterwards decides the label offset below.
                    UIUtils.SetCostIconAndLabel(Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Cost,
                        this.spritePurchaseLeagueGiftsPackageIcon, this.labelPurchaseLeagueGiftsPackage, Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.ProductId,
                            Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Tier);

                    // With the icon visible, the label moves 40 units right to sit beside it.
                    // Without the icon it is placed at 0.
                    if (this.spritePurchaseLeagueGiftsPackageIcon.gameObject.activeSelf) {
                        this.labelPurchaseLeagueGiftsPackage.transform.localPosition = new Vector3(40, 0, 0);
                    } else {
                        this.labelPurchaseLeagueGiftsPackage.transform.localPosition = new Vector3(0, 0, 0);
                    }

                    this.labelPurchaseLeagueGiftsPackageTimeLeft.gameObject.SetActive(true);
                    // The label gets its first value here so it is not blank until the first timer
                    // tick.
                    this.labelPurchaseLeagueGiftsPackageTimeLeft.text = Telnenex.SailCraft.Common.TimeUtils.GetTimeString(
                        System.Convert.ToInt32(Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.LeftTimeToRefresh));
                    // The timer is added only in status 1. It is removed in OnDialogClose rather
                    // than when the status changes, which is why RefreshLeftTimePerSecond checks
                    // the status again.
                    Telnenex.SailCraft.Game.Logic.TimeMgr.Instance.AddTimer(RefreshLeftTimePerSecond);
                    break;
                case 2:
                    this.purchaseLeagueGiftsPackageGroup.gameObject.SetActive(false);
                    this.buttonClaimLeagueGiftsPackage.gameObject.SetActive(true);
                    this.buttonClaimLeagueGiftsPackage.gameObject.SetSelfAndChildrenNormal();
                    this.labelClaimLeagueGiftsPackage.text = Telnenex.SailCraft.Localization.MyLocalization.GetString("text_receive");
                    break;
                case 3:
                default:
                    this.purchaseLeagueGiftsPackageGroup.gameObject.SetActive(true);
                    this.buttonClaimLeagueGiftsPackage.gameObject.SetActive(false);
                    this.buttonPurchaseLeagueGiftsPackage.gameObject.SetSelfAndChildrenGray();
                    // The grayed state hides the countdown but still shows the cost, placed the
                    // same way as in status 1.
                    this.labelPurchaseLeagueGiftsPackageTimeLeft.gameObject.SetActive(false);
                    UIUtils.SetCostIconAndLabel(Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Cost,
                        this.spritePurchaseLeagueGiftsPackageIcon, this.labelPurchaseLeagueGiftsPackage, Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.ProductId,
                            Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Tier);
                    if (this.spritePurchaseLeagueGiftsPackageIcon.gameObject.activeSelf) {
                        this.labelPurchaseLeagueGiftsPackage.transform.localPosition = new Vector3(40, 0, 0);
                    } else {
                        this.labelPurchaseLeagueGiftsPackage.transform.localPosition = new Vector3(0, 0, 0);
                    }
                    break;
            }

        }

        /// <summary>
        /// Timer callback. It acts only for the on-sale type while its status is 1. Once
        /// LeftTimeToRefresh is zero or less it closes the dialog; otherwise it rewrites the
        /// countdown text.
        /// </summary>
        private void RefreshLeftTimePerSecond()
        {
            if (this.mPackageType == Telnenex.SailCraft.Game.Shop.PackageType.OnSaleGifts
                && Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Status == 1) {
                if (Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.LeftTimeToRefresh <= 0) {
                    this.Close();
                } else {
                    this.labelPurchaseLeagueGiftsPackageTimeLeft.text = Telnenex.SailCraft.Common.TimeUtils.GetTimeString(
                        System.Convert.ToInt32(Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.LeftTimeToRefresh));
                }
            }
        }

        /// <summary>
        /// Chooses between the single and multi layouts from the Valid flags. If gem, gold and
        /// chest are all invalid, neither layout is toggled and both keep their previous state.
        /// </summary>
        private void RefreshGiftsItems()
        {
            if (!mPackage.Content.Gem.Valid && !mPackage.Content.Gold.Valid) { //门票物品是自定义的，无需消耗金币或钻石
                if (mPackage.Content.ChestItem.Valid) {
                    this.singleItem.SetActive(true);
                    this.multiItems.SetActive(false);
                    // A league level of 0 or less hides the level label instead of showing an
                    // empty or invalid level.
                    if (mPackage.Content.ChestItem.LeagueLevel > 0) {
                        this.labelChestLeagueLevel.gameObject.SetActive(true);
                        this.labelChestLeagueLevel.text = UIUtils.GetLeagueLevelLocalizedText(mPackage.Content.ChestItem.LeagueLevel);
                    } else {
                        this.labelChestLeagueLevel.gameObject.SetActive(false);
                    }
                    this.labelChestTitle.text = Telnenex.SailCraft.Localization.MyLocalization.GetString(mPackage.Content.ChestItem.LocalizedName);
                    this.spriteChestIcon.spriteName = mPackage.Content.ChestItem.Icon;
                    // The effects follow the icon: if the icon object is inactive, both effects
                    // are hidden whatever the sprite name is.
                    if (spriteChestIcon.gameObject.activeSelf) {
                        if (spriteChestIcon.spriteName == CHEST_ICON_ORANGE) {
                            this.gameobjectVioletEffect.SetActive(false);
                            this.gameobjectOrangeEffect.SetActive(true);
                        } else {
                            this.gameobjectVioletEffect.SetActive(true);
                            this.gameobjectOrangeEffect.SetActive(false);
                        }
                    } else {
                        this.gameobjectVioletEffect.SetActive(false);
                        this.gameobjectOrangeEffect.SetActive(false);
                    }

                    int veryRareChance, legendaryCount, epicCount, rareCount, minGold, maxGold;
                    // GetCardNum fills the ship counts and the gold range from the chest id and
                    // league level. veryRareChance is fetched but not shown in this view.
                    UIUtils.GetCardNum(mPackage.Content.ChestItem.ChestId, mPackage.Content.ChestItem.LeagueLevel, out veryRareChance, out legendaryCount, out epicCount, out rareCount, out minGold, out maxGold);
                    // Example: min 100 and max 100 gives "100", and min 50 and max 120 gives
                    // "50-120". A max of 0 or 1 hides the icon and leaves the label text as it
                    // was.
                    if(maxGold > 1) {
                        this.spriteChestGoldIcon.gameObject.SetActive(true);
                        if (maxGold == minGold) {
                            this.labelChestGoldCount.text = string.Format("{0}", minGold);
                        } else {
                            this.labelChestGoldCount.text = string.Format("{0}-{1}", minGold, maxGold);
                        }
                    }else {
                        this.spriteChestGoldIcon.gameObject.SetActive(false);
                    }
                    // Example with three slots, legendary 0, epic 2 and rare 5: slot 0 shows epic
                    // "2", slot 1 shows rare "5", and the loop below hides slot 2.
                    int index = 0;
                    if(legendaryCount > 0 && index < this.shipItems.Count) {
                        this.shipItems[index].gameObject.SetActive(true);
                        this.shipItems[index].spriteShipQualityIcon.spriteName = "img_ship_legendary";
                        this.shipItems[index].labelShipCount.text = legendaryCount.ToString();
                        index++;
                    }
                    if (epicCount > 0 && index < this.shipItems.Count) {
                        this.shipItems[index].gameObject.SetActive(true);
                        this.shipItems[index].spriteShipQualityIcon.spriteName = "img_ship_epic";
                        this.shipItems[index].labelShipCount.text = epicCount.ToString();
                        index++;
                    }
                    if (rareCount > 0 && index < this.shipItems.Count) {
                        this.shipItems[index].gameObject.SetActive(true);
                        this.shipItems[index].spriteShipQualityIcon.spriteName = "img_ship_rare";
                        this.shipItems[index].labelShipCount.text = rareCount.ToString();
                        index++;
                    }
                    for(; index < this.shipItems.Count; index++) {
                        this.shipItems[index].gameObject.SetActive(false);
                    }
                    // The grid is repositioned after the active slots change, so its layout
                    // matches the slots now shown.
                    this.gridShipItems.Reposition();

                }
            } else {
                this.singleItem.SetActive(false);
                this.multiItems.SetActive(true);

                this.chestItem.gameObject.SetActive(this.mPackage.Content.ChestItem.Valid);
                // SetData is called even for invalid entries; those items are only hidden.
                this.chestItem.SetData(UIGiftsPackageItem.ItemType.Chest, this.mPackage.Content.ChestItem);

                this.gemItem.gameObject.SetActive(this.mPackage.Content.Gem.Valid);
                this.gemItem.SetData(UIGiftsPackageItem.ItemType.Gem, this.mPackage.Content.Gem);

                this.goldItem.gameObject.SetActive(this.mPackage.Content.Gold.Valid);
                this.goldItem.SetData(UIGiftsPackageItem.ItemType.Gold, this.mPackage.Content.Gold);

                // Repositioned after the visibility changes above, for the same reason as
                // gridShipItems.
                this.gridItems.Reposition();
            }
        }

        /// <summary>
        /// Sends a purchase request only when PurchaseStatus is PendingPayment. In any other state
        /// a red fading hint asks the player to wait for the payment. Success refreshes the dialog,
        /// and failure shows the buy-failed message box.
        /// </summary>
        public void OnButtonPurchaseFirstPurchaseGiftsPackageClick()
        {
            if (Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift.PurchaseStatus == Telnenex.SailCraft.Game.Shop.PurchaseStatus.PendingPayment) {
                Telnenex.SailCraft.Game.Shop.PackageData.Instance.RequestBuyGiftPackage(
                    Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift, OnPayForGiftsPackageSuccess, OnPayForGiftsPackageFailed);
            } else {
                Telnenex.SailCraft.UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                    Telnenex.SailCraft.Localization.MyLocalization.GetString("text_hint_wait_for_pay_success")
                    , Vector3.zero, Telnenex.SailCraft.Common.ColorUtils.red, true);
            }
            
        }

        public void OnButtonPurchaseOnSaleGiftsPackageClick()
        {
            // A RealDollar above float.Epsilon marks a real-money price. Zero or less goes to the
            // resource-priced path below.
            if (Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Cost.RealDollar > float.Epsilon) {

                if (Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.PurchaseStatus == Telnenex.SailCraft.Game.Shop.PurchaseStatus.PendingPayment) {
                    // Unlike the first-purchase button, no failure callback is passed here, so
                    // OnPayForGiftsPackageFailed is not reached from this path.
                    Telnenex.SailCraft.Game.Shop.PackageData.Instance.RequestBuyGiftPackage(
                        Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift, OnPayForGiftsPackageSuccess);
                } else {
                    Telnenex.SailCraft.UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                        Telnenex.SailCraft.Localization.MyLocalization.GetString("text_hint_wait_for_pay_success"),
                        Vector3.zero, Telnenex.SailCraft.Common.ColorUtils.red, true);
                }
            } else {//镇店指定商品消耗的是门票或金币
                // The gem shortage check runs first. Gold is checked next with GetResourceLacked,
                // which returns true when something is short and reports it in lackedResource.
                if (Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Cost.Gem > 0
                    && Telnenex.SailCraft.Game.Common.ShareData.Instance.LocalPlayer.Gem < Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Cost.Gem) { //门票是钻石
                    UIUtils.HandleGemNotEnough();
                } else if (Telnenex.SailCraft.Structs.CostStruct.GetResourceLacked(
                    Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift.Cost,
                    out Telnenex.SailCraft.Structs.CostStruct lackedResource, out Telnenex.SailCraft.Structs.EnumFaildType faildType)) { //门票是金币
                    // The receive request is given to HandleGoldNotEnough as a callback, so it
                    // runs only if that handler invokes it.
                    UIUtils.HandleGoldNotEnough(lackedResource, () => {
                        Telnenex.SailCraft.Game.Shop.PackageData.Instance.RequestReceiveGift(
                            Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift, OnReceiveGiftPackageSuccess, OnReceiveGiftPackageFailed);
                    });
                } else {
                    // When the player has enough, a resource-priced package goes straight through
                    // RequestReceiveGift rather than the purchase call.
                    Telnenex.SailCraft.Game.Shop.PackageData.Instance.RequestReceiveGift(
                        Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift, OnReceiveGiftPackageSuccess, OnReceiveGiftPackageFailed);
                }
            }
        }

        public void OnButtonReceiveFirstPurchaseGiftsPackageClick()
        {
            // Claiming the first-purchase gift uses the same receive callbacks as the on-sale
            // claim, so both end in PlayReceivedAnimation.
            Telnenex.SailCraft.Game.Shop.PackageData.Instance.RequestReceiveGift(
                Telnenex.SailCraft.Game.Shop.PackageData.Instance.FirstIAPGift, OnReceiveGiftPackageSuccess, OnReceiveGiftPackageFailed);
        }

        public void OnButtonReceiveOnSaleGiftsPackageClick()
        {
            // Claim for the on-sale gift, used when its Status is 2.
            Telnenex.SailCraft.Game.Shop.PackageData.Instance.RequestReceiveGift(
                Telnenex.SailCraft.Game.Shop.PackageData.Instance.OnSaleGift, OnReceiveGiftPackageSuccess, OnReceiveGiftPackageFailed);
        }

        /// <summary>
        /// transId is not used. Refreshing makes the buttons follow the post-payment status now
        /// held in PackageData.
        /// </summary>
        private void OnPayForGiftsPackageSuccess(string transId)
        {
            LoggerSingleton<AppLogger>.Info("Pay Success");
            RefreshUI();
            
        }

        private void OnPayForGiftsPackageFailed()
        {
            // The message box has no callback, so closing it leaves the dialog as it was.
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Buy, UIMessageBox.Desc_Buy_Failed, UIMessageBox.Btn_Sure, null);
        }

        /// <summary>
        /// Both claim buttons are set back to their normal style, then the animation coroutine runs
        /// on this component.
        /// </summary>
        private void OnReceiveGiftPackageSuccess(string chestId, Telnenex.SailCraft.Game.Chest.ChestResult chestResult, Telnenex.SailCraft.Game.Shop.GiftPack giftPack)
        {
            NGUIEx.SetSelfAndChildrenNormal(this.buttonClaimFirstPurchaseGiftsPackage.gameObject);
            NGUIEx.SetSelfAndChildrenNormal(this.buttonClaimLeagueGiftsPackage.gameObject);
            StartCoroutine(PlayReceivedAnimation(chestId, chestResult, giftPack));
        }

        /// <summary>
        /// Empty, so a failed receive gets no visible response from this dialog.
        /// </summary>
        private void OnReceiveGiftPackageFailed()
        {

        }

        /// <summary>
        /// Plays the reward in order. First it shows the resource bar, then it flies coins and gems
        /// into it, hides the bar, and finally opens the chest effect. A shared counter,
        /// incremented per started animation and decremented in each completion callback, gates
        /// each stage.
        /// </summary>
        private IEnumerator PlayReceivedAnimation(string chestId, Game.Chest.ChestResult chestResult, Telnenex.SailCraft.Game.Shop.GiftPack giftPack)
        {
            // Touch stays disabled until every counted callback has fired. If one never fires,
            // EnableTouch below is never reached.
            UIMgr.Instance.DisableTouch();
            int animationCount = 0;
            if ((giftPack.Content.Gem.Valid && giftPack.Content.Gem.Count > 0)
                || (giftPack.Content.Gold.Valid && giftPack.Content.Gold.Count > 0)) {
                if (giftPack.Content.Gem.Valid) {
                    // The bar is rewound by the reward amount. Example: a local Gem total of 150
                    // with a reward of 50 starts the bar at 100. AutoRefresh is turned off so the
                    // bar does not jump back to 150 before the gem effect plays.
                    UIResourcesTitleBar.Instance.gemProgress.LastTargetCount = Game.Common.ShareData.Instance.LocalPlayer.Gem - giftPack.Content.Gem.Count;
                    UIResourcesTitleBar.Instance.gemProgress.SetCurrentValue(Game.Common.ShareData.Instance.LocalPlayer.Gem - giftPack.Content.Gem.Count);
                    UIResourcesTitleBar.Instance.gemProgress.AutoRefresh = false;
                }

                if (giftPack.Content.Gold.Valid) {
                    UIResourcesTitleBar.Instance.goldProgress.LastTargetCount = Game.Common.ShareData.Instance.LocalPlayer.Gold - giftPack.Content.Gold.Count;
                    UIResourcesTitleBar.Instance.goldProgress.SetCurrentValue(Game.Common.ShareData.Instance.LocalPlayer.Gold - giftPack.Content.Gold.Count);
                    UIResourcesTitleBar.Instance.goldProgress.AutoRefresh = false;
                }
                // One count covers the whole bar showing, released by ShowResourcesBar's callback.
                animationCount++;
                UIResourcesTitleBar.Instance.ShowResourcesBar(() => {
                    animationCount--;
                });
            }

            // Polls once per frame until the bar has finished showing.
            while (animationCount > 0) {
                yield return null;
            }

            if (giftPack.Content.Gold.Valid && giftPack.Content.Gold.Count > 0) {
                animationCount++;
                // Coins fly from the goldItem icon to the gold progress in the title bar, carrying
                // Gold.Count.
                Effect.EffectManager.PlayUIEffect(Effect.UIEffecType.Coin, UIResourcesTitleBar.Instance.gameObject.layer, this.goldItem.spriteIcon.transform.position,
                    UIResourcesTitleBar.Instance.goldProgress, UIResourcesTitleBar.Instance.goldProgress.Icon.panel, UIResourcesTitleBar.Instance.goldProgress.Icon, Quaternion.identity, false, giftPack.Content.Gold.Count, false, () => {
                        animationCount--;
                    });
            }

            if (giftPack.Content.Gem.Valid && giftPack.Content.Gem.Count > 0) {
                animationCount++;
                // Gems fly from the gemItem icon in the same way; this effect and the coin effect
                // run at the same time.
                Effect.EffectManager.PlayUIEffect(Effect.UIEffecType.Gem, UIResourcesTitleBar.Instance.gameObject.layer, this.gemItem.spriteIcon.transform.position,
                    UIResourcesTitleBar.Instance.gemProgress, UIResourcesTitleBar.Instance.gemProgress.Icon.panel, UIResourcesTitleBar.Instance.gemProgress.Icon, Quaternion.identity, false, giftPack.Content.Gem.Count, false, () => {
                        animationCount--;
                    });
            }

            // Waits until both resource effects have reported completion.
            while (animationCount > 0) {
                yield return null;
            }

            UIResourcesTitleBar.Instance.HideResourceBar();
            UIMgr.Instance.EnableTouch();

            // The chest effect starts only after touch is re-enabled. A null chestId logs the
            // first message; an empty id or a null result logs the second.
            if (!string.IsNullOrEmpty(chestId) && chestResult != null) {
                Game.Common.UIChestEffect.Instance.Show(chestId, chestResult, giftPack.Content.ChestItem.LeagueLevel);
            } else {
                if (chestId == null) {
                    LoggerSingleton<AppLogger>.Error("chest id is null on receive gifts success.");
                } else  {
                    LoggerSingleton<AppLogger>.Error("chest result is null on receive gifts success.");
                }
            }
        }

        /// <summary>
        /// Any change notification repaints the whole dialog; the arguments are ignored.
        /// </summary>
        private void OnGiftsPackageDataChanged(params object[] args)
        {
            this.RefreshUI();
        }
        //-----------------------------------------------

        /// <summary>
        /// Open dialog
        /// </summary>
        public static void Open(Telnenex.SailCraft.Game.Shop.PackageType type)
        {
            // The type is passed as the single dialog argument, which OnInit reads as args[0].
            Telnenex.SailCraft.Game.UI.Dialog.UIDialogManager.Instance.OpenDialog("UIGiftsPackage", true, null, type);
        }
    }
}
