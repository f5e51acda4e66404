/*
 * Shows one super in-app gift pack in a dialog, lets the player buy it or collect it, and plays a
 * reward animation after collecting. OnInit takes the gift only for its id, and every RefreshUI
 * looks the record up again in PackageData and redraws the contents, prices and buttons from its
 * PurchaseStatus. The dialog listens for the "giftspackage.changed" notification between open and
 * close, so changes made elsewhere redraw it. Buy and get requests go through PackageData with
 * callbacks that refresh the dialog. A successful collect runs a coroutine that counts pending
 * animations before it opens the ship gain dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI {
    public class UISuperGift : UIDialog {
        public UILabel labelTitle;
        public UILabel labelGoldTitle;
        public UISprite spriteGoldIcon;
        public UILabel labelGoldCount;
        public UILabel labelGemTitle;
        public UISprite spriteGemIcon;
        public UILabel labelGemCount;
        public UILabel labelBattleShipTitle;
        public UISprite spriteBattleShipIcon;
        public UILabel labelBattleShipCount;
        public UIButton buttonGet;
        public UIButton buttonBuy;
        public UILabel labelOriginalCost;
        public UILabel labelPresentCost;
        public UILabel labelHasBought;

        /// <summary>
        /// Id that RefreshUI uses to fetch the current gift record; it stays at its default of 0
        /// when OnInit gets no arguments.
        /// </summary>
        private int mSuperIAPGiftId;
        /// <summary>
        /// Latest gift record; it is replaced on every RefreshUI, so callbacks that read it later
        /// see the refreshed data.
        /// </summary>
        private SuperIAPGift mData;
        /// <summary>
        /// Accepts an empty argument list, but fails the init when the first argument is not a
        /// SuperIAPGift, such as null or another type.
        /// </summary>
        public override bool OnInit(params object[] args) {
            if (args.Length > 0) {
                mData = args[0] as SuperIAPGift;
                if (mData == null) return false;
                mSuperIAPGiftId = mData.Id;
            }
            return base.OnInit(args);
        }

        public override void OnDialogOpen() {
            base.OnDialogOpen();
            RefreshUI();
            // Registered after the first draw and removed in OnDialogClose, so notifications only
            // reach an open dialog.
            NotificationCenter.GetInstance().AddObsever("giftspackage.changed", OnSuperGiftsDataChanged);
        }

        public override void OnDialogClose() {
            NotificationCenter.GetInstance().RemoveObsever("giftspackage.changed", OnSuperGiftsDataChanged);
            base.OnDialogClose();
        }

        #region RequestLogic

        public void RefreshUI() {
            AppLogger.Info("Refresh UI");
            // Reloads by id instead of reusing the passed object, so the status and counts shown
            // match the package data after a purchase or collect.
            mData = PackageData.Instance.FindSuperIAPGiftById(mSuperIAPGiftId);
            labelTitle.text = mData.LocalizedName;
            // Invalid gold or gem entries are skipped, leaving those widgets as they were.
            if (mData.Content.Gold.Valid) {
                labelGoldTitle.text = mData.Content.Gold.LocalizedName;
                labelGoldCount.text = String.Format("x{0}", mData.Content.Gold.Count);
                spriteGoldIcon.spriteName = mData.Content.Gold.Icon;
            }
            if (mData.Content.Gem.Valid) {
                labelGemTitle.text = mData.Content.Gem.LocalizedName;
                labelGemCount.text = String.Format("x{0}", mData.Content.Gem.Count);
                spriteGemIcon.spriteName = mData.Content.Gem.Icon;
            }

            // Only the first battle ship in the pack is shown, and the gradient colour is applied
            // only when its prototype is found in the database.
            if (mData.Content.BattleShips.Count > 0) {
                PackageBattleShipItem battleShip = mData.Content.BattleShips[0];
                labelBattleShipTitle.text = battleShip.LocalizedName;
                BattleShipProtype bsproto = DataBase.Instance.GetBattleShipProtype(battleShip.ProtypeId);
                if(bsproto != null)
                    ShipUtils.SetBattleShipTitleTextGradientColor(labelBattleShipTitle, bsproto.Quality);
                labelBattleShipCount.text = String.Format("x{0}", battleShip.Count);
                spriteBattleShipIcon.atlas = ShipUtils.ShipIconAtlas;
                spriteBattleShipIcon.spriteName = battleShip.Icon;
            }
            AppLogger.Info("RefreshUI=======PurchaseStatus: {0}", mData.PurchaseStatus);
            // DisPlay and Paid both show the buy button with prices, Arrival shows the get button,
            // and any other status shows only the bought label.
            if (mData.PurchaseStatus == PurchaseStatus.DisPlay || mData.PurchaseStatus == PurchaseStatus.Paid) {
                labelHasBought.gameObject.SetActive(false);
                buttonBuy.gameObject.SetActive(true);
                buttonGet.gameObject.SetActive(false);
                UIUtils.SetCostIconAndLabel(mData.Cost, null, labelPresentCost, mData.ProductId, mData.Tier);
                // The crossed-out original price is derived from the localized present price: its
                // numeric part is multiplied by ValueRatio and put back in place. For example,
                // "$4.99" with ValueRatio 2 gives 9.98 and the label "$9.98".
                string originalPrice = UIUtils.ExtractPrice(labelPresentCost.text);
                double price = Convert.ToDouble(originalPrice) * mData.ValueRatio;
                labelOriginalCost.text = labelPresentCost.text.Replace(originalPrice, price.ToString());
            }
            else if (mData.PurchaseStatus == PurchaseStatus.Arrival) {
                labelHasBought.gameObject.SetActive(false);
                buttonGet.gameObject.SetActive(true);
                buttonBuy.gameObject.SetActive(false);
            }
            else {
                labelHasBought.gameObject.SetActive(true);
                buttonGet.gameObject.SetActive(false);
                buttonBuy.gameObject.SetActive(false);
            }
        }

        public void OnButtonGetClick() {
            PackageData.Instance.RequestReceiveGift(mData,
                delegate(string chestId, ChestResult result, GiftPack pack) {
                    // Refreshing first replaces mData, so the animation below runs with the
                    // refreshed record's contents.
                    RefreshUI();
                    // play animation
                    StartCoroutine(PlayReceivedAnimation(mData));
                }
            );
        }

        public void OnButtonBuyClick() {
            // On success the dialog is redrawn with the new purchase status; on failure only a
            // message box is shown and the dialog stays unchanged.
            PackageData.Instance.RequestBuyGiftPackage(mData,
                delegate(string transId)
                {
                    AppLogger.Info("Buy Super Gift Success.");
                    RefreshUI();
                },
                delegate {
                    UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Buy, UIMessageBox.Desc_Buy_Failed, UIMessageBox.Btn_Sure);
                }
            );
        }

        public void OnBattleShipItemClick() {
            if (mData.Content.BattleShips.Count > 0) {
                PackageBattleShipItem battleShip = mData.Content.BattleShips[0];
                // show ship info
                BattleShipProtype bsproto = DataBase.Instance.GetBattleShipProtype(battleShip.ProtypeId);
                // Prefers the player's own ship model for this ship code, so an owned ship shows
                // its current state; otherwise a new model is built from the prototype.
                BattleShipModel model = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModel(bsproto.ShipCode);
                if (model == null)
                    model = new BattleShipModel(bsproto);
                UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null, model);
            }
        }

        #endregion

        /// <summary>
        /// Observer callback for "giftspackage.changed"; its arguments are ignored.
        /// </summary>
        private void OnSuperGiftsDataChanged(params object[] args) {
            AppLogger.Info("OnSuperGiftsDataChanged");
            RefreshUI();
        }
        
        /// <summary>
        /// Runs with touch disabled and waits frame by frame on animationCount, which each started
        /// animation raises and its completion callback lowers.
        /// </summary>
        private IEnumerator PlayReceivedAnimation(SuperIAPGift giftPack) {
            UIMgr.Instance.DisableTouch();

            int animationCount = 0;

            if ((giftPack.Content.Gem.Valid && giftPack.Content.Gem.Count > 0) || (giftPack.Content.Gold.Valid && giftPack.Content.Gold.Count > 0)) {
                // update the resource bar with old value
                if (giftPack.Content.Gem.Valid) {
                    // The bar is first set to the balance before the gift, with auto refresh off,
                    // so the coin and gem effects can count it up to the new total. For example,
                    // 150 gems after collecting a 50-gem gift starts the bar at 100.
                    UIResourcesTitleBar.Instance.gemProgress.LastTargetCount = ShareData.Instance.LocalPlayer.Gem - (giftPack.Content.Gem.Count);
                    UIResourcesTitleBar.Instance.gemProgress.SetCurrentValue(ShareData.Instance.LocalPlayer.Gem - (giftPack.Content.Gem.Count));
                    UIResourcesTitleBar.Instance.gemProgress.AutoRefresh = false;
                }
                if (giftPack.Content.Gold.Valid) {
                    UIResourcesTitleBar.Instance.goldProgress.LastTargetCount = ShareData.Instance.LocalPlayer.Gold - (giftPack.Content.Gold.Count);
                    UIResourcesTitleBar.Instance.goldProgress.SetCurrentValue(ShareData.Instance.LocalPlayer.Gold - (giftPack.Content.Gold.Count));
                    UIResourcesTitleBar.Instance.goldProgress.AutoRefresh = false;
                }

                // increase animation count
                animationCount++;
                // The effects below start only after the resource bar has finished showing.
                UIResourcesTitleBar.Instance.ShowResourcesBar(delegate {
                    // decrease animation count
                    animationCount--;
                });
            }

            while (animationCount > 0)
                yield return null;


            // Gold and gem effects run at the same time, flying from this dialog's icons toward
            // the bar, and both must finish before the bar is hidden.
            if (giftPack.Content.Gold.Valid && giftPack.Content.Gold.Count > 0) {
                // increase animation count
                animationCount++;

                // play animation
                EffectManager.PlayUIEffect(UIEffecType.Coin, UIResourcesTitleBar.Instance.gameObject.layer, spriteGoldIcon.transform.position, UIResourcesTitleBar.Instance.goldProgress, UIResourcesTitleBar.Instance.goldProgress.Icon.panel, UIResourcesTitleBar.Instance.goldProgress.Icon,
                            Quaternion.identity, false, giftPack.Content.Gold.Count, false, delegate {
                                // decrease animation count
                                animationCount--;
                            });
            }

            if (giftPack.Content.Gem.Valid && giftPack.Content.Gem.Count > 0) {
                // increase animation count
                animationCount++;

                // play animation
                EffectManager.PlayUIEffect(UIEffecType.Gem, UIResourcesTitleBar.Instance.gameObject.layer, spriteGemIcon.transform.position, UIResourcesTitleBar.Instance.gemProgress, UIResourcesTitleBar.Instance.gemProgress.Icon.panel, UIResourcesTitleBar.Instance.gemProgress.Icon,
                            Quaternion.identity, false, giftPack.Content.Gem.Count, false, delegate {
                                // decrease animation count
                                animationCount--;
                            });
            }


            // wait for animation to complete
            while (animationCount > 0)
                yield return null;

            // hide resource bar
            UIResourcesTitleBar.Instance.HideResourceBar();
            // Touch comes back only after every counted animation has completed.
            UIMgr.Instance.EnableTouch();

            // open up the gain dialog
            List<BattleShipCountPair> battleShipList = new List<BattleShipCountPair>();
            // The gain dialog is opened even when the pack has no ships, in which case it gets an
            // empty list.
            foreach (PackageBattleShipItem item in giftPack.Content.BattleShips) {
                BattleShipCountPair pair = new BattleShipCountPair(DataBase.Instance.GetBattleShipProtype(item.ProtypeId), item.Count);
                battleShipList.Add(pair);
            }
            UIDialogManager.Instance.OpenDialog("UIGainBattleShips", true, null, battleShipList);
        }
    }
}
