/*
 * Exercises the merchant function ship against a local TestServer. Each server test initialises
 * the engine, logs in inside the server's using block, drives the ship model, then waits with
 * TestEngine.RunUntil for the fsip reply. The Merchant helper builds a ship straight from a table,
 * so gold output and collect rules can be checked at chosen work durations without any server
 * round trip. Replies come back through nullable EnumFaildType callbacks, which stay null until an
 * answer arrives, so a test can tell "not yet answered" from "answered with None".
 */
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Structs;
using Xunit;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Function ships (fsip upgrade / activate / gather) and their upgrade and gold rules.
    /// Static data: merchant level 1 (1501) output 10 gold an hour, capacity 1000, collect time 60 s;
    /// level 2 (1502) needs player level 2 and 500 gold.
    /// </summary>
    public class FunctionShipsTests
    {
        /// <summary>
        /// Builds a merchant owned by the logged-in player's uin, so it must run after
        /// TestSession.Login. The prototype id follows the level, 1500 + 1 = 1501 for level 1,
        /// matching the static data. workSeconds sets how long the ship has been working, which is
        /// what OutputedGoldCount and CouldCollectGold are computed from.
        /// </summary>
        static MerchantShipModel Merchant(int level, bool locked, long workSeconds)
        {
            MerchantShipModel ship = new MerchantShipModel(ShareData.Instance.LocalPlayer.Uin);
            ship.LoadInfo(Table("id", 5, "level", level, "protype_id", 1500 + level, "islock", locked, "work_duration_time", workSeconds));
            return ship;
        }

        [Fact]
        public void UpgradeShip_SendsFsipAndLoadsTheNextLevel()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                MerchantShipModel merchant = player.FleetModel.MerchantShipModel;
                Assert.Equal(1, merchant.Level);

                // Nullable so that RunUntil can wait on it: a value only appears once the fsip
                // reply has reached the callback.
                EnumFaildType? result = null;
                merchant.UpgradeShip(r => result = r);
                Assert.True(TestEngine.RunUntil(() => result.HasValue), "fsip answered");

                Assert.Equal(EnumFaildType.None, result.Value);
                Assert.Equal(2, merchant.Level);
                Assert.Equal(1502, merchant.Protype.Id);
                // Level 2 costs 500 gold, so 4500 left means the session started the player with
                // 5000.
                Assert.Equal(4500, player.Gold);
                // Level 2 is the highest level the static data defines, so the upgraded ship
                // already reports top level.
                Assert.True(merchant.IsTopLevel());
            }
        }

        [Fact]
        public void IsCanUpgrade_ReportsTopLevelBeforePlayerLevel()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                // Player level 1 is below the level 2 that the next merchant level needs, so the
                // first check fails on player level.
                ShareData.Instance.LocalPlayer.Level = 1;

                EnumFaildType? lowLevel = null;
                MerchantShipModel ship = Merchant(1, false, 0);
                ship.IsCanUpgrade(r => lowLevel = r);
                Assert.Equal(EnumFaildType.PlayerLevelNotEnough, lowLevel);

                // Now at the top level, still needing player level 2 from before: top level wins.
                ship.LoadInfo(Table("level", 2, "protype_id", 1502));
                // The player is still at level 1, but the top-level check comes first, so
                // AlreadyTopLevel is reported instead of PlayerLevelNotEnough.
                EnumFaildType? top = null;
                ship.IsCanUpgrade(r => top = r);
                Assert.Equal(EnumFaildType.AlreadyTopLevel, top);
            }
        }

        [Fact]
        public void ActiveShip_AsksTheServerOnlyForALockedShip()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                MerchantShipModel merchant = ShareData.Instance.LocalPlayer.FleetModel.MerchantShipModel;
                // The pending-request dictionary is static and shared by all ship models, so the
                // test compares against this baseline rather than zero.
                int pending = ShipModel.DictOnRequestShipOperationResponse.Count;

                EnumFaildType? unlocked = null;
                // An unlocked ship answers None at once and registers no request, so the count
                // stays at the baseline.
                merchant.ActiveShip(r => unlocked = r);
                Assert.Equal(EnumFaildType.None, unlocked);
                Assert.Equal(pending, ShipModel.DictOnRequestShipOperationResponse.Count);

                // Locking the ship locally forces ActiveShip down the server path.
                merchant.IsLock = true;
                EnumFaildType? locked = null;
                merchant.ActiveShip(r => locked = r);
                // Still null right after the call, because the answer comes only with the fsip
                // reply; one request is pending meanwhile.
                Assert.Null(locked);
                Assert.Equal(pending + 1, ShipModel.DictOnRequestShipOperationResponse.Count);
                Assert.True(TestEngine.RunUntil(() => locked.HasValue), "fsip activate answered");
                Assert.Equal(EnumFaildType.None, locked);
                Assert.False(merchant.IsLock);
            }
        }

        [Fact]
        public void MerchantGold_OneCoinPer3600OverOutputSeconds_CappedAtCapacity()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                // Output 10 an hour: one coin per 360 s; collecting needs 60 s of work.
                Assert.Equal(0, Merchant(1, false, 358).OutputedGoldCount);
                Assert.Equal(10, Merchant(1, false, 3600).OutputedGoldCount);
                Assert.Equal(1000, Merchant(1, false, 10000000).OutputedGoldCount);

                // Collecting needs 60 s of work: 58 s is too little and exactly 60 s is enough, so
                // the bound is inclusive.
                Assert.False(Merchant(1, false, 58).CouldCollectGold);
                Assert.True(Merchant(1, false, 60).CouldCollectGold);
            }
        }

        [Fact]
        public void CollectGold_PaysTheGoldTheMerchantShowed()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                MerchantShipModel merchant = player.FleetModel.MerchantShipModel;
                // The state's merchant started work long ago ("progress"), so it is full.
                Assert.True(merchant.CouldCollectGold);
                // The shown amount is captured before the request, because the gather reply must
                // pay exactly this amount and reset the count to zero.
                int shown = merchant.OutputedGoldCount;
                int goldBefore = player.Gold;

                EnumFaildType? result = null;
                merchant.CollectGold(r => result = r);
                Assert.True(TestEngine.RunUntil(() => result.HasValue), "fsip gather answered");
                Assert.Equal(goldBefore + shown, player.Gold);
                Assert.Equal(0, merchant.OutputedGoldCount);
            }
        }
    }
}
