/*
 * Tests ShopData and its item types: the sinf goods list, buying gold with gems, buying battleship
 * cards at a rising unit price, partial reloads through Load, the quality sort, IAP item lookup
 * and the restricted-chest dot. The network tests log in and first fill the shop with
 * RequestGoodsList. The others call Load with hand-built tables and need no server. Offer builds a
 * bare battleship item from a prototype id for the sort test.
 */
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Shop;
using Xunit;

namespace Game.Tests.Jobs
{
    public class ShopTests
    {
        /// <summary>
        /// The item carries only id and protype_id, both set to the given number.
        /// </summary>
        static BattleShipShopItem Offer(int protypeId)
        {
            var item = new BattleShipShopItem();
            item.Load(new Hashtable { { "id", protypeId }, { "protype_id", protypeId } });
            return item;
        }

        [Fact]
        public void RequestGoodsList_FillsTheShop_ThenRequestBuyGoldPaysGemsForGold()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                ShopData shop = ShopData.Instance;
                bool done = false;
                shop.RequestGoodsList(() => done = true, null);
                Assert.True(TestEngine.RunUntil(() => done), "sinf answered");

                // The server's goods give two gold items; item 1 is 1000 gold for 10 gems.
                Assert.Equal(2, shop.goldList.Count);
                Assert.Equal(1000, shop.GetGoldShopItem(1).count);
                Assert.Equal(10, shop.GetGoldShopItem(1).Cost.Gem);
                Assert.Equal("gold_chest", shop.GetChestShopItem(2).ChestId);
                Assert.Equal("local.gem.tier2", shop.GetIAPShopItem("local.gem.tier2").ProductId);
                BattleShipShopItem offer = Assert.Single(shop.battleShipList);
                Assert.Equal(10201, offer.ProtypeId);
                Assert.Equal(5, offer.LeftBuyTimes);

                int bought = 0;
                // Buying item 1 adds its 1000 gold and takes its 10 gems: gold goes from 5000 to
                // 6000 and gems end at 290.
                shop.RequestBuyGold(1, id => bought = id, null);
                Assert.True(TestEngine.RunUntil(() => bought != 0), "bgod answered");
                Assert.Equal(1, bought);
                Assert.Equal(6000, player.Gold);
                Assert.Equal(290, player.Gem);
            }
        }

        [Fact]
        public void RequestBuyBattleShip_OneCardRaisesTheUnitPrice_BuyAllCostsTheLeftCardsPrices()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                ShopData shop = ShopData.Instance;
                bool done = false;
                shop.RequestGoodsList(() => done = true, null);
                Assert.True(TestEngine.RunUntil(() => done), "sinf answered");

                // 5 cards from 200 gold, each 20 more: all of them 1200; after one, 4 from 220: 1000.
                bool bought = false;
                // A mode of 1 buys a single card; the 2 used further on buys every card left.
                shop.RequestBuyBattleShip(10201, 1, () => bought = true, null);
                Assert.True(TestEngine.RunUntil(() => bought), "bshp one answered");
                BattleShipShopItem offer = shop.GetBattleShipShopItem(10201);
                Assert.Equal(4, offer.LeftBuyTimes);
                // After one card the unit price rises by 20, from 200 to 220, and BuyAllCost is
                // 220 + 240 + 260 + 280 = 1000.
                Assert.Equal(220, offer.Cost.Gold);
                Assert.Equal(1000, offer.BuyAllCost.Gold);

                int gold = player.Gold;
                bought = false;
                shop.RequestBuyBattleShip(10201, 2, () => bought = true, null);
                Assert.True(TestEngine.RunUntil(() => bought), "bshp all answered");
                // Buying all charges exactly BuyAllCost, 1000 gold, and leaves no cards.
                Assert.Equal(gold - 1000, player.Gold);
                Assert.Equal(0, shop.GetBattleShipShopItem(10201).LeftBuyTimes);
            }
        }

        [Fact]
        public void Load_ReplacesOnlyTheSectionsPresent()
        {
            TestEngine.Init();
            ShopData shop = ShopData.Instance;
            // The first load fills all three sections: one chest, one gold item and one ship
            // offer.
            shop.Load(new Hashtable
            {
                { "chest", new ArrayList { new Hashtable { { "id", 7 }, { "chest_id", "silver_chest" } } } },
                { "gold", new ArrayList { new Hashtable { { "id", 1 }, { "count", 10 } } } },
                { "fresh_ship", new Hashtable { { "left_time_to_fresh", 60 }, { "ship_list", new ArrayList { new Hashtable { { "protype_id", 10101 } } } } } },
            });

            // A load with only a gold section replaces goldList with ids 2 and 3 and leaves the
            // chest and battleship lists as they were.
            shop.Load(new Hashtable { { "gold", new ArrayList { new Hashtable { { "id", 2 }, { "count", 20 } }, new Hashtable { { "id", 3 }, { "count", 30 } } } } });
            Assert.Equal(new[] { 2, 3 }, shop.goldList.ConvertAll(g => g.Id).ToArray());
            Assert.Equal(7, Assert.Single(shop.chestList).Id);
            Assert.Equal(10101, Assert.Single(shop.battleShipList).ProtypeId);

            // fresh_ship without ship_list keeps the offers.
            shop.Load(new Hashtable { { "fresh_ship", new Hashtable { { "left_time_to_fresh", 30 } } } });
            Assert.Equal(10101, Assert.Single(shop.battleShipList).ProtypeId);
        }

        [Fact]
        public void BattleShipSortByQuality_PutsHigherQualityThenHigherProtypeFirst_NullsFirst()
        {
            TestEngine.Init();
            TestStaticData.Load();
            BattleShipShopItem common = Offer(10101);
            BattleShipShopItem rare = Offer(10201);
            BattleShipShopItem otherCommon = Offer(10301);
            var list = new System.Collections.Generic.List<BattleShipShopItem> { common, null, otherCommon, rare };
            // Higher quality sorts first, and within one quality the higher prototype id: 10201
            // first, then 10301 ahead of 10101.
            list.Sort(BattleShipShopItem.BattleShipSortByQuality);
            // The comparer answers 1 for (item, null): a null sorts ahead of every item.
            Assert.Equal(new BattleShipShopItem[] { null, rare, otherCommon, common }, list.ToArray());
        }

        [Fact]
        public void GetIAPShopItem_PrefersTheShopListThenTheFirstPurchaseGift_CanBuyAnyRestrictChestSetsTheDot()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                ShopData shop = ShopData.Instance;
                shop.Load(new Hashtable
                {
                    { "iap", new ArrayList { new Hashtable { { "id", 1 }, { "iapid", "p.same" }, { "num", 100 } } } },
                    { "chest", new ArrayList { new Hashtable { { "id", 1 }, { "type", 2 }, { "left_buy_times", 1 } }, new Hashtable { { "id", 2 }, { "type", 1 }, { "left_buy_times", 5 } } } },
                });
                // Status 1 with the same iapid as the shop's own item: the shop list wins, so the
                // gift is not returned.
                PackageData.Instance.FirstIAPGift.Load(new Hashtable { { "status", 1 }, { "gift_config_info", new Hashtable { { "iapid", "p.same" } } } });
                Assert.IsNotType<FirstIAPGift>(shop.GetIAPShopItem("p.same"));
                PackageData.Instance.FirstIAPGift.Load(new Hashtable { { "status", 1 }, { "gift_config_info", new Hashtable { { "iapid", "p.first" } } } });
                // An id missing from the shop list falls back to the first-purchase gift when the
                // gift's iapid matches; any other id gives null.
                Assert.Same(PackageData.Instance.FirstIAPGift, shop.GetIAPShopItem("p.first"));
                Assert.Null(shop.GetIAPShopItem("p.none"));

                var dots = ShareData.Instance.LocalPlayer.MyMessageDot;
                // Chest 1 is type 2 with one purchase left, so the check answers true and also
                // sets the dot "shop.restrictches" to 1.
                Assert.True(shop.CanBuyAnyRestrictChest());
                Assert.Equal(1, dots.GetDotStatus("shop.restrictches"));
                // The chest section replaces the list with chest 1 at zero purchases, so the check
                // answers false and sets the dot back to 0.
                shop.Load(new Hashtable { { "chest", new ArrayList { new Hashtable { { "id", 1 }, { "type", 2 }, { "left_buy_times", 0 } } } } });
                Assert.False(shop.CanBuyAnyRestrictChest());
                Assert.Equal(0, dots.GetDotStatus("shop.restrictches"));
            }
        }
    }
}
