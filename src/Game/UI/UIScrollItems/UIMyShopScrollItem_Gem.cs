/*
 * Shows one in-app purchase gem pack in the shop list: its localized name, gem count, icon and
 * price. The widgets are private serialized fields, so they are assigned in the Inspector and
 * filled only through SetData and RefreshUI.
 */
using Telnenex.SailCraft.Localization;
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Shop;

namespace Telnenex.SailCraft.Game.UI.UIScrollItems
{
    /// <summary>
    /// 钻石-商城滚动列表条目
    /// </summary>
    public class UIMyShopScrollItem_Gem : MonoBehaviour
    {
        [SerializeField]
        private UILabel labelName;
        [SerializeField]
        private UILabel labelGemCount;
        [SerializeField]
        private UISprite spriteIcon;
        [SerializeField]
        private UILabel labelCostCount;

        private IAPShopItem mData;

        public IAPShopItem Data
        {
            get { return mData; }
        }

        public void SetData(IAPShopItem data)
        {
            mData = data;

            RefreshUI();
        }

        public void RefreshUI()
        {
            // A null item leaves the widgets as they were.
            if(mData == null)
                return;
            labelName.text = MyLocalization.GetString(mData.NameKey);
            labelGemCount.text = mData.Num.ToString();
            spriteIcon.spriteName = mData.Icon;

            // No cost icon sprite is passed here; the product id and tier go to the price helper
            // along with the cost.
            UIUtils.SetCostIconAndLabel(mData.Cost, null, labelCostCount, mData.ProductId, mData.Tier);
        }
    }
}
