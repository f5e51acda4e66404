/*
 * Shows one super gift poster: SetData stores a SuperIAPGift and calls RefreshUI, and
 * OpenSuperGift opens the UISuperGift dialog with that same gift. RefreshUI picks a background by
 * quality, toggles the two poster layouts by icon name, and derives an original price by scaling
 * the displayed present price by the gift's ValueRatio.
 */
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI.Dialog;
using UnityEngine;


namespace Telnenex.SailCraft.Game.UI
{
    public class UISuperGiftPosterItemControl : MonoBehaviour
    {

        #region public NGUI

        public UISprite spriteRedDot;

        public UITexture texturePoster;

        public UILabel labelGiftName;
        
        public UILabel labelGiftDescription;

        public UISprite spriteDiscount;

        public UILabel labelDiscount;

        public UISprite spriteBackground;

        public UILabel labelTips;

        public UILabel labelOriginalCost;

        public UILabel labelPresentCost;

        public UILabel labelHasBought;
        #endregion

        #region private
        private Telnenex.SailCraft.Game.Shop.SuperIAPGift mData;

        public GameObject poster01;

        public GameObject poster02;

        #endregion


        #region public API

        public void SetData(Telnenex.SailCraft.Game.Shop.SuperIAPGift gift)
        {
            mData = gift;

            RefreshUI();
        }

        public void RefreshUI()
        {
            if (mData == null)
            {
                return;
            }

            // The red dot shows only while the purchase status is Arrival.
            spriteRedDot.gameObject.SetActive(mData.PurchaseStatus == PurchaseStatus.Arrival);

            texturePoster.mainTexture = UIUtils.GetGiftIcon(mData.Icon);

            labelGiftName.text = mData.LocalizedName;

            ShipUtils.SetBattleShipTitleTextGradientColor(labelGiftName, mData.Quality);

            labelGiftDescription.text = mData.LocalizedDescription;

            // ValueRatio is scaled to a percentage and truncated toward zero; a ratio of 2.5 shows
            // "250%".
            labelDiscount.text = string.Format("{0:D}%", (int)(mData.ValueRatio * 100));

            // Common, None and any quality not listed fall back to the green background.
            switch (mData.Quality)
            {
                case Structs.EnumShipQuality.Rare:
                    spriteBackground.spriteName = "bg_blue";
                    break;
                case Structs.EnumShipQuality.Epic:
                    spriteBackground.spriteName = "bg_purple";
                    break;
                case Structs.EnumShipQuality.Legendary:
                    spriteBackground.spriteName = "bg_orange";
                    break;
                case Structs.EnumShipQuality.Common:
                case Structs.EnumShipQuality.None:
                default:
                    spriteBackground.spriteName = "bg_green";
                    break;
            }
            
            // The bought label is hidden for Quantity0 and Paid and shown for every other status.
            if (mData.PurchaseStatus == PurchaseStatus.Quantity0 || mData.PurchaseStatus == PurchaseStatus.Paid)
            {
                labelHasBought.gameObject.SetActive(false);
            }
            else
            {
                labelHasBought.gameObject.SetActive(true);
            }

            // SetCostIconAndLabel writes the present price text. ExtractPrice pulls out its
            // numeric part, which is multiplied by ValueRatio and put back into the same text, so
            // surrounding symbols stay in place; for example, "$3" with a ratio of 4 becomes
            // "$12".
            UIUtils.SetCostIconAndLabel(mData.Cost, null, labelPresentCost, mData.ProductId, mData.Tier);
            string tmpstr = UIUtils.ExtractPrice(labelPresentCost.text);
            double tempOriginalPrice = System.Convert.ToDouble(tmpstr) * mData.ValueRatio;
            labelOriginalCost.text = labelPresentCost.text.Replace(tmpstr, tempOriginalPrice.ToString());
            
            // Any other icon name leaves both poster objects as they were.
            if (mData.Icon.Equals("poster_super_gifts_1"))
            {
                poster01.SetActive(true);
                poster02.SetActive(false);
            }
            else if (mData.Icon.Equals("poster_super_gifts_2"))
            {
                poster01.SetActive(false);
                poster02.SetActive(true);
            }
        }

        #endregion


        /// <summary>
        /// Passes the stored gift as the dialog's data.
        /// </summary>
        public void OpenSuperGift()
        {
            UIDialogManager.Instance.OpenDialog("UISuperGift", true, null, mData);
        }

    }
}
