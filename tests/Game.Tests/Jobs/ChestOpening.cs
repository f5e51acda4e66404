/*
 * Covers buying and reading chests. Over a TestServer session the shop list (sinf) is fetched
 * before the gold chest is bought (bcht), so its remaining buy count can be checked before and
 * after, and the result's cards are checked against the local fleet and its colours. Offline tests
 * round-trip ChestResult through its JSON form, check that ChestCard ordering follows ship shape
 * priority, and check how ChestModel.Parse scales a protype's counts and gold by a league factor
 * and floors them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Xunit;

namespace Game.Tests.Jobs
{
    public class ChestOpeningTests
    {
        [Fact]
        public void RequestBuyChest_PaysTheChest_GivesItsResult_AndCountsDownTheLimitedChest()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                ShopData shop = ShopData.Instance;
                bool listed = false;
                // The goods list must be loaded before GetChestShopItem can report LeftBuyTimes;
                // chest 2 starts with one purchase left.
                shop.RequestGoodsList(() => listed = true, null);
                Assert.True(TestEngine.RunUntil(() => listed), "sinf answered");
                Assert.Equal(1, shop.GetChestShopItem(2).LeftBuyTimes);

                ChestResult result = null;
                int boughtId = 0;
                // The callback gets the chest id and its result; result stays null until bcht is
                // answered, which RunUntil waits for.
                shop.RequestBuyChest(2, (id, chest) => { boughtId = id; result = chest; }, null);
                Assert.True(TestEngine.RunUntil(() => result != null), "bcht answered");

                Assert.Equal(2, boughtId);
                // gold_chest: 50-100 gold, 10 cards beside the guaranteed bs_human_01 (10101).
                Assert.InRange(result.gold, 50, 100);
                // 11 cards in all: the 10 random ones plus the guaranteed one.
                Assert.Equal(11, result.cardList.ConvertAll(c => c.count).Sum());
                Assert.Contains(result.cardList, c => c.protypeId == 10101);
                // Every card must name a ship the player's fleet knows, so the quality lookups
                // below always find a model.
                Assert.All(result.cardList, c => Assert.NotNull(player.FleetModel.GetBattleShipModeByProtypeId(c.protypeId)));
                // Each colour as its info screen counts it (10 / violet weight 5, 10 / blue weight 10), on ships of that colour.
                Assert.Equal(2, result.cardList.Where(c => player.FleetModel.GetBattleShipModeByProtypeId(c.protypeId).Protype.Quality == EnumShipQuality.Epic).Sum(c => c.count));
                Assert.Equal(1, result.cardList.Where(c => player.FleetModel.GetBattleShipModeByProtypeId(c.protypeId).Protype.Quality == EnumShipQuality.Rare).Sum(c => c.count));
                // The purchase is paid in gems, leaving 200 on the local model, and the limited
                // chest's count drops from 1 to 0.
                Assert.Equal(200, player.Gem);
                Assert.Equal(0, shop.GetChestShopItem(2).LeftBuyTimes);
            }
        }

        [Fact]
        public void ChestResultLoad_RoundTripsThroughToJsonString_WithoutCardsKeepsTheCards()
        {
            var result = new ChestResult();
            result.Load(new Hashtable
            {
                { "gold", 120 },
                { "cards", new ArrayList { new Hashtable { { "protype_id", 10201 }, { "card_number", 4 } }, new Hashtable { { "protype_id", 10101 }, { "card_number", 9 } } } },
            });
            var again = new ChestResult();
            // Decoding ToJsonString's output and loading it again must give the same gold and the
            // cards in their original order.
            again.Load((Hashtable)UtilsJson.JsonDecode(result.ToJsonString()));
            Assert.Equal(120, again.gold);
            Assert.Equal(new[] { 10201, 10101 }, again.cardList.ConvertAll(c => c.protypeId).ToArray());
            Assert.Equal(new[] { 4, 9 }, again.cardList.ConvertAll(c => c.count).ToArray());

            // A table with gold but no cards key updates the gold and keeps the two cards already
            // loaded instead of clearing them.
            again.Load(new Hashtable { { "gold", 5 } });
            Assert.Equal(5, again.gold);
            Assert.Equal(2, again.cardList.Count);
        }

        [Fact]
        public void ChestCardCompareTo_HigherShapePriorityComparesLower_SortPutsLowestPriorityFirst()
        {
            TestEngine.Init();
            TestStaticData.Load();
            // Shapes of the shipped tables: 10101 shape 1 (priority 1), 10201 shape 2 (2), 10301 shape 3 (3).
            var small = new ChestCard { protypeId = 10101, count = 1 };
            var large = new ChestCard { protypeId = 10301, count = 1 };
            // Higher shape priority compares lower, so an ascending sort puts the smallest shape
            // first, as the Sort below shows.
            Assert.True(large.CompareTo(small) < 0);
            Assert.True(small.CompareTo(large) > 0);
            // 10102 with no count set compares equal to 10101 with count 1, so count takes no part
            // in the order.
            Assert.Equal(0, small.CompareTo(new ChestCard { protypeId = 10102 }));

            var result = new ChestResult();
            result.cardList.AddRange(new[] { large, new ChestCard { protypeId = 10201 }, small });
            // Sort reorders cardList in place.
            result.Sort();
            Assert.Equal(new[] { 10101, 10201, 10301 }, result.cardList.ConvertAll(c => c.protypeId).ToArray());
        }

        [Fact]
        public void ChestModelParse_FloorsCountsAndGoldTimesTheLeagueFactor()
        {
            TestEngine.Init();
            var protype = new ChestProtype();
            protype.Load(new Hashtable
            {
                { "id", "test_chest" }, { "name_key", "text_test_chest" }, { "total_card_count", 7 }, { "min_gold", 15 }, { "max_gold", 33 },
                { "orange_card_weight", 3 }, { "violet_card_weight", 4 }, { "blue_card_weight", 2 },
            });
            var model = new ChestModel();
            // With factor 1.5 each value is multiplied, then truncated: total 7 gives 10.5 and so
            // 10, and gold 15 to 33 gives 22 to 49.
            model.Parse(protype, 1.5f);
            Assert.Equal(10, model.TotalCardNum);   // 10.5
            Assert.Equal(22, model.MinGold);        // 22.5
            Assert.Equal(49, model.MaxGold);        // 49.5
            // Colour counts divide the unfloored scaled total by the colour weight: violet 10.5 /
            // 4 = 2.625 floors to 2, and blue 10.5 / 2 = 5.25 floors to 5.
            Assert.Equal(2, model.epicCardNum);     // 10.5 / 4
            Assert.Equal(5, model.rareCardNum);     // 10.5 / 2
        }
    }
}
