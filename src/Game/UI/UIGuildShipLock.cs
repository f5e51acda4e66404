/*
 * Shows the locked guild ship with its gold cost and level requirement, previews it in 3D, and
 * unlocks it on request. OnInit takes the GuildShipModel passed in, and OnDialogOpen calls Refresh
 * to colour the cost and button and start the preview. OnButtonUnLockClick checks level, then
 * gold, before asking the fleet's guild ship model to activate. A gold shortfall opens the gem
 * exchange for the missing amount and retries activation from its callback. Success starts
 * ShowUnLockEffect, which after one second shows a hint and closes, while OnDialogClose ends the
 * preview and stops that coroutine.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIGuildShipLock : UIDialog
    {
        int mNeedPlayerLevel;
        int mLockNeedCoin;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        static UIGuildShipLock mInstance;
        public UILabel labelShipDescription;
        public UILabel labelShipCanLock;
        public UISprite spriteButtonUnLock;
        public UILabel labelCoinCost;
        public Transform guildShip3DViewTopLeft;
        public Transform guildShip3DViewButtomRight;

        GuildShipModel guildShipModel;
        public GameObject gamobjectPanelLock;
        public GameObject effectUnLock;
        public UIWidget widgetEffectObj;
        public UISprite spriteLockIcon;

        public static UIGuildShipLock Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Refresh reads guildShipModel, so the dialog has to be opened with the model as its first
        /// argument; with no arguments the field stays unset.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            if (param.Length > 0)
            {
                guildShipModel = (GuildShipModel)param[0];
            }
            return base.OnInit(param);
        }
        /// <summary>
        /// Makes sure effectUnLock carries a UIEffectSortBehavior whose widgetInFrontOfMe is
        /// widgetEffectObj, adding the component only when it is missing.
        /// </summary>
        private void Awake()
        {
            mInstance = this;
            if (effectUnLock.GetComponent<UIEffectSortBehavior>() == null)
            {
                UIEffectSortBehavior uieffectSortBehavior = effectUnLock.AddComponent<UIEffectSortBehavior>();
                uieffectSortBehavior.widgetInFrontOfMe = widgetEffectObj;
            }
            else
            {
                effectUnLock.GetComponent<UIEffectSortBehavior>().widgetInFrontOfMe = widgetEffectObj;
            }
        }

        void OnDestroy()
        {
            mInstance = null;
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            Refresh();
        }
        void Refresh()
        {
            spriteLockIcon.gameObject.SetActive(true);
            mLockNeedCoin = guildShipModel.Protype.Cost.Gold;
            mNeedPlayerLevel = guildShipModel.Protype.RequirePlayerlevel;
            // Too little gold only recolours the label, and the button sprite depends on level
            // alone; both conditions are checked again on click.
            if (ShareData.Instance.LocalPlayer.Gold >= mLockNeedCoin)
            {
                labelCoinCost.color = Color.white;
            }
            else
            {
                labelCoinCost.color = ColorUtils.red;
            }
            if (ShareData.Instance.LocalPlayer.Level < mNeedPlayerLevel)
            {
                spriteButtonUnLock.spriteName = "btn_grey";
            }
            else
            {
                spriteButtonUnLock.spriteName = "btn_green";
            }
            // Moves the lock panel onto the topmost UI layer at depth 0.
            NGUITools.SetLayer(gamobjectPanelLock, LayerUtils.LayerUIToppest);
            gamobjectPanelLock.GetComponent<UIPanel>().depth = 0;
            labelCoinCost.text = mLockNeedCoin.ToString();
            labelShipCanLock.text = string.Format(MyLocalization.GetString("text_guildship_canlock"), mNeedPlayerLevel);
            labelShipCanLock.color = ColorUtils.red;


            // Previews the prototype of the local fleet's guild ship between the two corner
            // transforms under the key "Preview3D", which OnDialogClose uses to remove it.
            PreviewShipControlMgr.Instance.PreviewShip("Preview3D", ShareData.Instance.LocalPlayer.FleetModel.GuildShipModel.Protype, guildShip3DViewTopLeft, guildShip3DViewButtomRight, false, false, false, false, EnumShipQuality.Common, true);
        }
        public override void OnDialogClose()
        {
            // Stopping coroutines keeps a pending ShowUnLockEffect from hiding the icon and
            // calling Close after the dialog has closed.
            PreviewShipControlMgr.Instance.ClosePreview("Preview3D");
            StopAllCoroutines();
            base.OnDialogClose();
        }
        //点击关闭按钮
        public void OnButtonCloseClick()
        {
            Close();
        }

        //点击解锁
        public void OnButtonUnLockClick()
        {
            // Level is checked first: a player below the requirement gets a red hint at the
            // dialog's position, and nothing is sent.
            if (ShareData.Instance.LocalPlayer.Level < mNeedPlayerLevel)
            {
                var uipointpos = UIDialogManager.Instance.GetDialog("UIGuildShipLock").transform.position;
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_guildship_canlock"), mNeedPlayerLevel), uipointpos, ColorUtils.red, true, 50);
            }
            else
            {
                if (ShareData.Instance.LocalPlayer.Gold < mLockNeedCoin)
                {
                    // The exchange asks only for the shortfall, so a cost of 5000 with 3200 gold
                    // gives Gold 1800. Its callback retries activation directly.
                    UIGemExchangeToResource.Show(new CostStruct() { Gold = mLockNeedCoin - ShareData.Instance.LocalPlayer.Gold }, delegate()
                    {
                        ShareData.Instance.LocalPlayer.FleetModel.GuildShipModel.ActiveShip((EnumFaildType enumType) =>
                        {
                            if (enumType == EnumFaildType.None)
                            {
                                ShareData.Instance.LocalFleetView.GuildShipView.ShowGuildShipStatusIcon();
                                StartCoroutine(ShowUnLockEffect());
                                effectUnLock.gameObject.SetActive(true);
                            }
                        });
                    });
                }
                else
                {
                    // With enough gold the request goes out once, and OnActiveGuildShipResponse
                    // handles the result, including a gold shortage reported back.
                    ShareData.Instance.LocalPlayer.FleetModel.GuildShipModel.ActiveShip(OnActiveGuildShipResponse);
                }
            }
        }
        /// <summary>
        /// None shows the status icon and starts the unlock effect, GoldNotEnough offers the same
        /// gem exchange as the click handler, and any other value does nothing.
        /// </summary>
        public void OnActiveGuildShipResponse(EnumFaildType failedType)
        {
            if (failedType == EnumFaildType.None)
            {
                ShareData.Instance.LocalFleetView.GuildShipView.ShowGuildShipStatusIcon();
                effectUnLock.gameObject.SetActive(true);
                StartCoroutine(ShowUnLockEffect());
            }
            else if (failedType == EnumFaildType.GoldNotEnough)
            {
                UIGemExchangeToResource.Show(new CostStruct() { Gold = mLockNeedCoin - ShareData.Instance.LocalPlayer.Gold }, delegate()
                {
                    ShareData.Instance.LocalPlayer.FleetModel.GuildShipModel.ActiveShip(delegate(EnumFaildType enumType)
                    {
                        // Only a successful retry starts ShowUnLockEffect, so only then does the
                        // dialog close by itself.
                        if (enumType == EnumFaildType.None)
                        {
                           StartCoroutine(ShowUnLockEffect());
                            
                        }
                        ShareData.Instance.LocalFleetView.GuildShipView.ShowGuildShipStatusIcon();
                        effectUnLock.gameObject.SetActive(true);
                       
                    });
                });
            }
            
        }

        /// <summary>
        /// Waits one second while the unlock effect object is active, then hides the lock icon,
        /// shows the success hint in white at the origin and closes the dialog.
        /// </summary>
        IEnumerator ShowUnLockEffect()
        {
            yield return new WaitForSeconds(1.0f);
            spriteLockIcon.gameObject.SetActive(false);
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guildship_unlock_success"), Vector3.zero, Color.white, true, 50);
            Close();
        }

        //前往商店回调
        void OnGoToShopOkCallBack()
        {
            // Opens the shop on its coin tab.
            UIMyShop.OpenShop(MyShopSubType.TYPE_COIN, false);
        }
        void OnGoToShopCancleCallBack()
        {

        }
    }
}
