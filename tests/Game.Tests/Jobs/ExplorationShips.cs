/*
 * Drives exploration ship 6 through its fsip actions against a TestServer player. Explorate starts
 * a timer and names the chest to collect, and quicken finishes it for gems priced from the rest
 * time. Hire starts a hire timer whose rest is taken again from each later answer. Offline, the
 * Ship helper loads a model from hand-built info to check that timers never go negative, how the
 * hire and lock flags read together, and that the first-hire discount changes the model's hire
 * cost but not the protype's.
 */
using System.Collections;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Structs;
using Xunit;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Exploration ships (fsip explorate / quicken / hire) and their timer, hire and lock rules.
    /// Static data: 1701 explores 3600 s for a priate_chest, hires for 10 honour (first hire discount 0.8).
    /// </summary>
    public class ExplorationShipsTests
    {
        static ExplorationShipModel Ship(params object[] keysAndValues)
        {
            // Defaults give ship 6 at level 1 on protype 1701; the given keys and values override
            // or add to them before loading.
            Hashtable info = Table("id", 6, "level", 1, "protype_id", 1701);
            Hashtable extra = Table(keysAndValues);
            foreach (DictionaryEntry entry in extra)
            {
                info[entry.Key] = entry.Value;
            }
            ExplorationShipModel ship = new ExplorationShipModel(10001);
            ship.LoadInfo(info);
            return ship;
        }

        [Fact]
        public void Explorate_SendsFsipAndLoadsTheTimerAndChest()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                ExplorationShipModel ship = ShareData.Instance.LocalPlayer.FleetModel.GetExplorationShipModel(6);
                // An idle ship has no rest time before exploring.
                Assert.Equal(0, ship.RestTime);

                EnumFaildType? result = null;
                ship.Explorate(r => result = r);
                Assert.True(TestEngine.RunUntil(() => result.HasValue), "fsip explorate answered");

                Assert.Equal(EnumFaildType.None, result.Value);
                // 3600 s from the static data; the lower bound allows for seconds passing between
                // the answer and the read.
                Assert.InRange(ship.RestTime, 3590, 3600);
                Assert.Equal("priate_chest", ship.ChestId);
                Assert.Equal(1, ship.ChestCount);
            }
        }

        [Fact]
        public void ExplorateThenQuicken_FinishesTheShipForTheGemsOfTheRestTime()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                ExplorationShipModel ship = player.FleetModel.GetExplorationShipModel(6);
                EnumFaildType? explored = null;
                ship.Explorate(r => explored = r);
                Assert.True(TestEngine.RunUntil(() => explored.HasValue), "fsip explorate answered");
                Assert.Equal(ExplorationShipWorkingStatus.Busy, ship.WorkingStatus);

                int gems = player.Gem;
                // The price comes from the rest time as the client sees it, and the gem count must
                // drop by exactly that amount.
                int price = GameUtils.GetGemCostByLeftTime((int)ship.RestTime);
                EnumFaildType? quickened = null;
                ship.FinishExplorationAtOnce(r => quickened = r);
                Assert.True(TestEngine.RunUntil(() => quickened.HasValue), "fsip quicken answered");
                Assert.Equal(ExplorationShipWorkingStatus.Finish, ship.WorkingStatus);
                Assert.Equal(gems - price, player.Gem);
            }
        }

        [Fact]
        public void Hire_CountsTheHireTimeFromTheHire_LaterAnswersCarryWhatIsLeft()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                Hashtable stateShip = (Hashtable)((ArrayList)server.Host.State.Ships["ship_exploration"])[0];
                // The server-side ship's islock is set before login, so the client loads the ship
                // in that state before hiring.
                stateShip["islock"] = true;
                TestSession.Login();
                ExplorationShipModel ship = ShareData.Instance.LocalPlayer.FleetModel.GetExplorationShipModel(6);
                EnumFaildType? hired = null;
                ship.Hire(r => hired = r);
                Assert.True(TestEngine.RunUntil(() => hired.HasValue), "fsip hire answered");
                Assert.True(ship.IsHire);
                // The hire lasts 3600 s from the moment of hiring.
                Assert.InRange(ship.RestHireTime, 3590, 3600);

                // Ten minutes after the hire, the next answer carries the rest of it.
                stateShip["hiretime"] = GameServerStandIn.PlayerState.ToLong(stateShip["hiretime"]) - 600;
                EnumFaildType? explored = null;
                ship.Explorate(r => explored = r);
                Assert.True(TestEngine.RunUntil(() => explored.HasValue), "fsip explorate answered");
                Assert.InRange(ship.RestHireTime, 2990, 3000);
            }
        }

        [Fact]
        public void Timers_NeverNegative_ExpiredHireReadsUnhiredAndLocked()
        {
            TestEngine.Init();
            TestStaticData.Load();
            // A leftexplorationtime of -50 reads as 0, and ishire with lefthiretime 0 reads as not
            // hired; the ship then reads as locked, though islock is false.
            ExplorationShipModel expired = Ship("islock", false, "ishire", true, "lefthiretime", 0, "leftexplorationtime", -50);
            Assert.Equal(0, expired.RestTime);
            Assert.False(expired.IsHire);
            Assert.True(expired.IsLock);

            // With hire time left the ship reads as hired and not locked, though islock is true.
            ExplorationShipModel hired = Ship("islock", true, "ishire", true, "lefthiretime", 600);
            Assert.True(hired.IsHire);
            Assert.False(hired.IsLock);
        }

        [Fact]
        public void HireCost_FirstHireIsDiscountedAndTheProtypeCostKept()
        {
            TestEngine.Init();
            TestStaticData.Load();
            ExplorationShipModel first = Ship("isfirsthire", true);
            // The first hire costs 10 honour times 0.8 = 8, while the protype keeps its 10.
            Assert.Equal(8, first.HireCost.Honor);
            Assert.Equal(10, first.Protype.HireCost.Honor);
            // HireCost returns the same object on every read rather than building a new one.
            Assert.Same(first.HireCost, first.HireCost);

            ExplorationShipModel later = Ship("isfirsthire", false);
            // Without the first-hire flag the full protype cost of 10 applies.
            Assert.Equal(10, later.HireCost.Honor);
        }
    }
}
