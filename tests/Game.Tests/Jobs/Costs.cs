/*
 * Checks the client's cost rules against a logged-in TestServer player and against the shipped
 * static data. It covers whether an action runs when gold covers it, how shortfalls are reported
 * per resource, how a purchase short of gold is topped up in gems, the time-to-gem and
 * resource-to-gem prices, and the CostStruct encode and decode. Tests that depend on the player's
 * amounts log in first, because shortfalls are measured against the amounts the login loads. The
 * pure price and encoding tests load only static data, or nothing.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Structs;
using Xunit;

namespace Game.Tests.Jobs
{
    public class CostsTests
    {
        [Fact]
        public void PerformActionCostCoin_RunsTheActionWhenTheServersGoldCoversIt_GetResourceLackedReportsEveryShortfall()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // The server's player: gold 5000, mineral 1000, gem 300, honor 300.
                bool ran = false;
                // 5000 equals the gold held, so the action runs; ran is true right after the call,
                // without pumping the engine.
                CommonLogic.Instance.PerformActionCostCoin(5000, () => ran = true, null);
                Assert.True(ran);

                CostStruct lacked;
                EnumFaildType fail;
                // Every lacking resource is reported: gold 5100 - 5000 = 100, gem 350 - 300 = 50,
                // and honour 10 within 300 gives 0. The fail type is the first shortfall, gold.
                Assert.True(CostStruct.GetResourceLacked(new CostStruct { Gold = 5100, Gem = 350, Honor = 10 }, out lacked, out fail));
                Assert.Equal(EnumFaildType.GoldNotEnough, fail);
                Assert.Equal(100, lacked.Gold);
                Assert.Equal(50, lacked.Gem);
                Assert.Equal(0, lacked.Honor);
                // Costs exactly equal to the holdings lack nothing: the method returns false and
                // fail is None.
                Assert.False(CostStruct.GetResourceLacked(new CostStruct { Gold = 5000, Mineral = 1000, Gem = 300, Honor = 300 }, out lacked, out fail));
                Assert.Equal(EnumFaildType.None, fail);
            }
        }

        [Fact]
        public void AnActionShortOfGold_PaysTheShortfallInGemsAtTheExchangePrice_ShortOfGemsItFails()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                // Set before login, so the client loads 150 gold and 55 gems.
                server.Host.State.Info["gold"] = 150;
                server.Host.State.Info["gem"] = 55;
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // The shop's battleship: all 5 cards for 1200 gold, 1050 short (UIGemExchangeToResource's price).
                int price = GameUtils.GetExchangeToGemCount(new CommonCost(EnumCostType.Gold, 1050));
                // The four prices asserted in this file all fit 1 gem per 20 resource, rounded up:
                // 1050 / 20 = 52.5 gives 53.
                Assert.Equal(53, price);
                bool bought = false, failed = false;
                // Two cards of ship 10201 cost 1200 gold with 150 held. The 1050 shortfall is paid
                // in gems, leaving 0 gold and 55 - 53 = 2 gems.
                Telnenex.SailCraft.Game.Shop.ShopData.Instance.RequestBuyBattleShip(10201, 2, () => bought = true, () => failed = true);
                Assert.True(TestEngine.RunUntil(() => bought || failed), "bshp answered");
                Assert.True(bought);
                Assert.Equal(0, player.Gold);
                Assert.Equal(55 - price, player.Gem);

                // The gold chest costs 100 gems: 2 held.
                bought = failed = false;
                // With 2 gems against the chest's 100 the request fails through the failure
                // callback, and the gems stay at 2.
                Telnenex.SailCraft.Game.Shop.ShopData.Instance.RequestBuyChest(2, (id, result) => bought = true, () => failed = true);
                Assert.True(TestEngine.RunUntil(() => bought || failed), "bcht answered");
                Assert.True(failed);
                Assert.Equal(2, player.Gem);
            }
        }

        [Fact]
        public void IsEnoughCost_ReportsTheFirstShortfallInGoldMineralGemHonorOrder()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // Mineral 1001 > 1000 is reported even though gem and honour are short too;
                // removing each earlier shortfall in turn exposes the next.
                Assert.Equal(EnumFaildType.MineralNotEnough, CostStruct.IsEnoughCost(new CostStruct { Mineral = 1001, Gem = 301, Honor = 301 }));
                Assert.Equal(EnumFaildType.GemNotEnough, CostStruct.IsEnoughCost(new CostStruct { Gem = 301, Honor = 301 }));
                Assert.Equal(EnumFaildType.HonorNotEnough, CostStruct.IsEnoughCost(new CostStruct { Honor = 301 }));
            }
        }

        [Fact]
        public void GetGemCostByLeftTime_IsZeroForNoTime_ElseCeilOfTimeOverRate()
        {
            TestEngine.Init();
            TestStaticData.Load();
            Assert.Equal(600, SailCraftGlobalConfig.Instance.timeInSecondToGemRate);
            // Zero or negative seconds cost nothing; otherwise the cost is seconds / 600 rounded
            // up, so 1 and 600 both give 1 and 601 gives 2.
            Assert.Equal(0, GameUtils.GetGemCostByLeftTime(0));
            Assert.Equal(0, GameUtils.GetGemCostByLeftTime(-30));
            Assert.Equal(1, GameUtils.GetGemCostByLeftTime(1));
            Assert.Equal(1, GameUtils.GetGemCostByLeftTime(600));
            Assert.Equal(2, GameUtils.GetGemCostByLeftTime(601));
        }

        [Fact]
        public void GetExchangeToGemCount_AddsGemsAsIs_AndGoldOrMineralAlongTheExchangeCurve()
        {
            TestEngine.Init();
            TestStaticData.Load();
            // The shipped ResourceGemExchangeConfig: resource {100, 1000}, gem {5, 50}.
            Assert.Equal(28, GameUtils.GetExchangeToGemCount(new CommonCost(EnumCostType.Gold, 550)));
            Assert.Equal(3, GameUtils.GetExchangeToGemCount(new CommonCost(EnumCostType.Mineral, 50)));
            Assert.Equal(60, GameUtils.GetExchangeToGemCount(new CommonCost(EnumCostType.Gold, 1200)));
            // Gems count as they are (7) and gold 550 adds 28; honour and the negative mineral add
            // nothing, so the total is 7 + 28 = 35.
            Assert.Equal(35, GameUtils.GetExchangeToGemCount(new CommonCost(EnumCostType.Gem, 7), new CommonCost(EnumCostType.Gold, 550),
                new CommonCost(EnumCostType.Honor, 40), new CommonCost(EnumCostType.Mineral, -5)));
        }

        [Fact]
        public void EncodeCostStruct_KeepsOnlyPositiveAmounts_DecodeReadsThemBack()
        {
            // Only the positive amounts, gold 30 and honour 4, are encoded; zero and negative ones
            // are left out, and decode gives 0 for an absent resource.
            var encoded = CostStruct.EncodeCostStruct(new CostStruct { Gold = 30, Gem = 0, Mineral = -2, Honor = 4 });
            Assert.Equal(2, encoded.Count);
            CostStruct decoded = CostStruct.DecodeCostStruct(encoded);
            Assert.Equal(30, decoded.Gold);
            Assert.Equal(4, decoded.Honor);
            Assert.Equal(0, decoded.Mineral);
        }
    }
}
