/*
 * Gates gold spending through a lazily created single instance. A caller passes a cost and two
 * callbacks. The spend runs at once when the local player's gold covers the cost; otherwise the
 * exchange popup is shown for the shortfall.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.Logic
{
    public class CommonLogic
    {
        private CommonLogic()
        {
        }

        private static CommonLogic mInstance;
        public static CommonLogic Instance 
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new CommonLogic();
                }
                return mInstance;
            }
        }


///	<summary>
///	执行花费金币的操作，金币不足时弹出兑换界面
///	</summary>
///	<param name="coinCost">金币花费.</param>
///	<param name="costCoinAction">金币足够时执行的操作.</param>
///	<param name="jumpToShopAction">跳转商店的操作.</param>
        public void PerformActionCostCoin(int coinCost, UIPopupBoxBase.VoidDelegate costCoinAction, UIPopupBoxBase.VoidDelegate jumpToShopAction)
        {
            int isCoinEnough = ShareData.Instance.LocalPlayer.Gold;
            if (isCoinEnough >= coinCost)
            {
                costCoinAction();
            }
            else
            {
                // Example: with gold 80 and cost 100, the popup gets a cost with Gold = 20, plus
                // both callbacks. Gold equal to the cost takes the direct branch instead.
                UIGemExchangeToResource.Show(new CostStruct() { Gold = (coinCost - isCoinEnough) }, costCoinAction, jumpToShopAction);
            }
        }

        /// <summary>
        /// 产生消费之后的回调函数委托
        /// </summary>
        /// <param name="commonCost"></param>
        public delegate void CommonCostDelegate(CommonCost[] commonCost);

    }
}
