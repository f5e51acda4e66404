/*
 * Shows one gold pack in the shop list: its localized name, icon, gold amount and price. SetData
 * stores the item and redraws at once; RefreshUI has no null check, so it needs a non-null item
 * from SetData.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.UIScrollItems
{
    /// <summary>
    /// 金币-商城滚动列表条目
    /// </summary>
    public class UIMyShopScrollItem_Coin : MonoBehaviour
    {
        public UILabel labelName;
        public UILabel labelCoinCount;
        public UISprite spriteIcon;

        public UISprite spriteCostIcon;
        public UILabel labelCostCount;

        private GoldShopItem mData;

        public GoldShopItem Data
        {
            get { return mData; }
        }

        public void SetData(GoldShopItem data)
        {
            mData = data;

            RefreshUI();
        }

        public void RefreshUI()
        {
            labelName.text = MyLocalization.GetString(mData.nameKey);
            spriteIcon.spriteName = mData.icon;

            labelCoinCount.text = mData.count.ToString();

            // The shared helper fills both the price icon and the amount from the item's Cost.
            UIUtils.SetCostIconAndLabel(mData.Cost, spriteCostIcon, labelCostCount);
        }
    }
}
