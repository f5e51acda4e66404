/*
 * Exercises the purchase flow against a TestServer: loading the shop list (sinf), creating orders
 * (uhco), polling order status (pcqy), listing gift packs (ugft) and claiming them (urgf). It also
 * covers the local status and price helpers. The three helpers each send one request and block on
 * TestEngine.RunUntil until its callback sets a value, so they must run after Login inside a
 * server block. Orders and gift packs live in server.Host.State.Root, where tests read them or
 * change their status, and MarkOrderPaid sets an order to paid before it is queried.
 */
using System.Collections;
using System.Linq;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.UI;
using Xunit;

namespace Game.Tests.Jobs
{
    public class InAppPurchaseTests
    {
        /// <summary>
        /// GetIAPShopItem is called only after the sinf reply has been handled, so the item for
        /// productId comes from the loaded list.
        /// </summary>
        static IAPShopItem LoadShopAndGetGems(string productId)
        {
            bool done = false;
            ShopData.Instance.RequestGoodsList(() => done = true, null);
            Assert.True(TestEngine.RunUntil(() => done), "sinf answered");
            return ShopData.Instance.GetIAPShopItem(productId);
        }

        /// <summary>
        /// Returns the order id that the uhco reply passes to the callback; null stays the "not yet
        /// answered" marker.
        /// </summary>
        static string CreateOrder(string productId)
        {
            string orderId = null;
            ShopData.Instance.RequestCreateOrder(productId, (pid, oid) => orderId = oid, null);
            Assert.True(TestEngine.RunUntil(() => orderId != null), "uhco answered");
            return orderId;
        }

        /// <summary>
        /// result is null until polling settles on true or false. The 20 s limit covers the several
        /// pcqy queries made before it ends.
        /// </summary>
        static bool? QueryOrder(IAPShopItem item, string orderId)
        {
            bool? result = null;
            // The platform transaction id is the order id here (the billing stand-in never pays).
            PayData.Instance.QueryOrderInfo(item, orderId, orderId, ok => result = ok);
            Assert.True(TestEngine.RunUntil(() => result.HasValue, 20), "pcqy polling ended");
            return result;
        }

        [Fact]
        public void RequestBuyGem_CreatesAnUnpaidOrder_ThenPaymentFailsForDeviceIdLogin()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                LoadShopAndGetGems("local.gem.tier2");
                bool failed = false, succeeded = false;
                // The buy call creates an order and then fails payment under a device id login, so
                // only the failure callback runs.
                ShopData.Instance.RequestBuyGem("local.gem.tier2", t => succeeded = true, () => failed = true, null);
                Assert.True(TestEngine.RunUntil(() => failed), "pay failed");
                Assert.False(succeeded);

                Hashtable orders = (Hashtable)server.Host.State.Root["orders"];
                // Exactly one order exists, and it is for the requested product with paid still
                // false.
                Hashtable order = (Hashtable)Assert.Single(orders.Values.Cast<object>());
                Assert.Equal("local.gem.tier2", order["product_id"]);
                Assert.Equal(false, order["paid"]);
            }
        }

        [Fact]
        public void QueryOrderInfo_UnpaidOrderEndsFalseAfterThreeQueries_PaidOrderEndsTrueAndCreditsGems()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                IAPShopItem gems = LoadShopAndGetGems("local.gem.tier2");

                string unpaid = CreateOrder("local.gem.tier2");
                // An unpaid order ends false and leaves gems at 300. A paid order ends true and
                // credits 550, giving 850.
                Assert.Equal(false, QueryOrder(gems, unpaid));
                Assert.Equal(300, player.Gem);

                string paid = CreateOrder("local.gem.tier2");
                server.Host.MarkOrderPaid(paid);
                Assert.Equal(true, QueryOrder(gems, paid));
                Assert.Equal(850, player.Gem);
            }
        }

        [Fact]
        public void SetPurchaseStatus_MapsBackToTheSameStatus_UnknownBecomesReceived_OnSaleUnpaidExpires()
        {
            var pack = new GiftPack();
            // Paid is stored as status 101 and maps back to Paid. Arrival is valid, while Unkown
            // is stored as Received, which is not valid.
            pack.SetPurchaseStatus(PurchaseStatus.Paid);
            Assert.Equal(101, pack.Status);
            Assert.Equal(PurchaseStatus.Paid, pack.PurchaseStatus);
            pack.SetPurchaseStatus(PurchaseStatus.Arrival);
            Assert.Equal(PurchaseStatus.Arrival, pack.PurchaseStatus);
            Assert.True(pack.Valid);
            pack.SetPurchaseStatus(PurchaseStatus.Unkown);
            Assert.Equal(PurchaseStatus.Received, pack.PurchaseStatus);
            Assert.False(pack.Valid);

            TestEngine.Init();
            var onSale = new OnSaleGift();
            // Content status 1 reads as PendingPayment, which is not valid for an on-sale gift
            // until it is set to Paid.
            onSale.Load(new Hashtable { { "left_time_to_fresh", 0 }, { "content", new Hashtable { { "status", 1 }, { "gift_id", "g" } } }, { "gift_config_info", new Hashtable { { "iapid", "p" } } } });
            Assert.Equal(PurchaseStatus.PendingPayment, onSale.PurchaseStatus);
            Assert.False(onSale.Valid);
            onSale.SetPurchaseStatus(PurchaseStatus.Paid);
            Assert.True(onSale.Valid);
        }

        [Fact]
        public void RequestGiftPackageData_ListsThePacksWithTierPrices_ReceiveGiftClaimsOnlyAnArrivedPack()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                PackageData packs = PackageData.Instance;
                bool pulled = false;
                packs.RequestGiftPackageData(() => pulled = true, null);
                Assert.True(TestEngine.RunUntil(() => pulled), "ugft answered");
                Assert.Equal(PurchaseStatus.PendingPayment, packs.FirstIAPGift.PurchaseStatus);
                Assert.Equal("silver_chest", packs.FirstIAPGift.Content.ChestItem.ChestId);
                Assert.True(packs.OnSaleGift.Valid);
                SuperIAPGift super = Assert.Single(packs.SuperIAPGifts);
                // A super gift on sale is status 101: UISuperGift shows its buy button then, the claim button at 2.
                Assert.Equal(PurchaseStatus.Paid, super.PurchaseStatus);
                // The displayed price comes from the gift's tier through localization.
                Assert.Equal("$4.99", Telnenex.SailCraft.Localization.MyLocalization.GetPriceByTier(super.Tier));

                bool failed = false;
                // The super gift is at Paid (101), not yet claimable, so urgf refuses and only the
                // failure callback runs.
                packs.RequestReceiveGift(super, (id, result, pack) => { }, () => failed = true);
                Assert.True(TestEngine.RunUntil(() => failed), "urgf refused an unpaid gift");

                var gift = (Hashtable)((ArrayList)((Hashtable)server.Host.State.Root["gift_packs"])["super_iap_list"])[0];
                // Status 2 on the server's entry makes it claimable. After the claim the server
                // sets it to 3, gems reach 800, and ship 10201 holds 11 cards.
                gift["status"] = 2;
                string received = null;
                packs.RequestReceiveGift(super, (id, result, pack) => received = id, null);
                Assert.True(TestEngine.RunUntil(() => received != null), "urgf answered");
                Assert.Equal("3", received);
                Assert.Equal(3, gift["status"]);
                Assert.Equal(800, player.Gem);
                Assert.Equal(11, player.FleetModel.GetBattleShipModeByProtypeId(10201).CardNum);
            }
        }

        [Fact]
        public void ExtractPrice_CutsFromFirstToLastDigitDotOrComma()
        {
            // ExtractPrice keeps the span from the first to the last digit, dot or comma, dropping
            // currency signs on either side.
            Assert.Equal("1,299.00", UIUtils.ExtractPrice("$1,299.00"));
            Assert.Equal("4,99", UIUtils.ExtractPrice("4,99 €"));
            Assert.Equal("120", UIUtils.ExtractPrice("JP¥120"));
        }
    }
}
