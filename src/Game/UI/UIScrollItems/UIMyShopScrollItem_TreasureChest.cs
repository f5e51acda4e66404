/*
 * Shows one chest offer in the shop list with its name, the player's current league name, icon and
 * price. For daily-limited chests it also shows the remaining purchases or a countdown to the next
 * refresh. SetData resolves the chest prototype from the database by chest id, and RefreshUI draws
 * only when both the offer and the prototype exist. While a limited chest is sold out, RefreshTime
 * is registered with TimeMgr to update the countdown, and OnDisable unregisters it.
 */
using System;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.UIScrollItems
{
    /// <summary>
    /// 宝箱-商城滚动列表
    /// </summary>
    public class UIMyShopScrollItem_TreasureChest : MonoBehaviour
    {
        private ChestShopItem mData;
        private ChestProtype mProtype;

        public UILabel labelName;
        public UILabel labelLeagueLevel;
        public UISprite spriteChestIcon;
        public UILabel labelTip;
        public GameObject cost;
        public UISprite spriteCostIcon;
        public UILabel labelCostCount;
        public GameObject restriction;
        public UILabel labelRestTimes;
        public GameObject restrictionRefresh;
        public UILabel labelRefreshTimes;
        public UILabel labelSoldOut;

        public ChestShopItem Data
        {
            get { return mData; }
        }

        public ChestProtype Protype
        {
            get { return mProtype; }
        }

        public void SetData(ChestShopItem data)
        {
            mData = data;
            // A null offer or an unknown chest id stops before drawing, and RefreshUI returns
            // early in the same cases.
            if (mData == null)
            {
                return;
            }

            mProtype = DataBase.Instance.GetChestProtype(data.ChestId);
            if (mProtype == null)
            {
                return;
            }

            RefreshUI();
        }

        public void RefreshUI()
        {
            if (mData == null || mProtype == null)
            {
                return;
            }
            labelName.text = MyLocalization.GetString(mProtype.NameKey);
            labelLeagueLevel.text =
                ShareData.Instance.LocalPlayer.MyLeagueAndChestModelMgr.GetCurrentLeagueData()
                    .LeagueName;
            // The tip label is cleared on each refresh.
            labelTip.text = string.Empty;
            spriteChestIcon.spriteName = mProtype.Icon;

            // 价格
            UIUtils.SetCostIconAndLabel(mData.Cost, spriteCostIcon, labelCostCount);

            // 如果宝箱有每日限制购买次数的设置，限购完则直接显示明天可购买的倒计时
            // 如果没有限购，则Restriction和RestrictionRefresh都为非激活态
            if (mData.Type == 2)
            {
                // Reached only for offer type 2, the daily-limited kind; every other type shows
                // the price and hides the restriction group.
                restriction.SetActive(true);

                // With purchases left, for example 3, the price is shown and the localized limit
                // text is formatted with 3 as its argument.
                if (mData.LeftBuyTimes > 0)
                {
                    cost.SetActive(true);
                    restrictionRefresh.SetActive(false);

                    labelSoldOut.gameObject.SetActive(false);
                    labelRestTimes.gameObject.SetActive(true);
                    labelRestTimes.text = string.Format(MyLocalization.GetString("text_buy_limit_tody"),
                        mData.LeftBuyTimes);
                }
                else
                {
                    cost.SetActive(false);
                    restrictionRefresh.SetActive(true);

                    labelSoldOut.gameObject.SetActive(true);
                    labelRestTimes.gameObject.SetActive(false);

                    // Draws the countdown immediately, then registers RefreshTime so TimeMgr keeps
                    // it updated until OnDisable removes it.
                    RefreshTime();
                    TimeMgr.Instance.AddTimer(RefreshTime);
                }
            }
            else
            {
                cost.SetActive(true);
                restriction.SetActive(false);
            }
        }

        private void RefreshTime()
        {   
            // TimeUtils formats LeftRefreshTime, and the text is always drawn in green.
            labelRefreshTimes.text = TimeUtils.GetTimeString(mData.LeftRefreshTime);
            labelRefreshTimes.color = ColorUtils.green;
        }

        private void OnDisable()
        {
            // Removal is skipped when no TimeMgr instance exists.
            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(RefreshTime);
            }
        }
    }
}
