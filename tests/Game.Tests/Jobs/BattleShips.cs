/*
 * Drives the battleship model and the fleet rules against the test server and the static ship
 * tables: an upgrade through bsup, an honour exchange through exsp, the local upgrade checks, the
 * merging of server ship rows into the fleet and the fleet's two sort comparers. Tests that talk
 * to the server log in first and step the engine until the answer callback fires. Checks that
 * refuse locally report through the callback before the call returns, which is why some results
 * are asserted at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Structs;
using Xunit;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Battleships (bsup upgrade) and the fleet's ship rules. Static data: 10101 / 10301 white (Common),
    /// 10201 blue (Rare), all Hp 100 at level 1; level 2 (x02) is the top and needs 2 cards and 100 gold.
    /// The stand-in's player owns ships 11 (10101, 3 cards), 12 (10201, 1 card), 13 (10301), all in lineup 1.
    /// </summary>
    public class BattleShipsTests
    {
        /// <summary>
        /// Builds a ship from a server-style row that belongs to no fleet or lineup, so a test can
        /// pick any level and card count.
        /// </summary>
        static BattleShipModel Ship(int id, int protypeId, int level, int cards)
        {
            BattleShipModel ship = new BattleShipModel(10001);
            ship.LoadInfo(Table("id", id, "protype_id", protypeId, "level", level, "card_number", cards));
            return ship;
        }

        [Fact]
        public void UpgradeShip_SendsBsupAndLoadsTheUpgradedShip()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                BattleShipModel ship = player.FleetModel.GetBattleShipModel(11);

                EnumFaildType? result = null;
                ship.UpgradeShip(r => result = r);
                Assert.True(TestEngine.RunUntil(() => result.HasValue), "bsup answered");

                // Ship 11 started at level 1 with 3 cards. The upgrade spends 2 cards, leaving 1,
                // and 100 gold, leaving 4900. Its protype moves from 10101 to the level-2 row
                // 10102, while the level-1 row stays reachable as PrimaryLevelProtype.
                Assert.Equal(EnumFaildType.None, result.Value);
                Assert.Equal(2, ship.Level);
                Assert.Equal(10102, ship.Protype.Id);
                Assert.Equal(1, ship.CardNum);
                Assert.Equal(4900, player.Gold);
                Assert.Equal(10101, ship.PrimaryLevelProtype.Id);
            }
        }

        [Fact]
        public void ExchangeShip_CostsTheLevel1RowsHonour_ShortOfItIsRefused()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // The violet Human Galleon (league 3) costs the violet level-1 row's 400 honour; the player holds 300.
                player.LeagueLevel = 3;
                EnumFaildType? result = null;
                player.FleetModel.ExchangeShip("bs_human_02", r => result = r);
                // The refusal is already in result without the engine being stepped, so it is
                // decided on the client: 300 honour is below the 400 asked.
                Assert.Equal(EnumFaildType.HonorNotEnough, result);

                // Honour is raised on both sides, because the client checks its own copy and the
                // server charges its stored value; 500 less 400 leaves the 100 checked below.
                player.Honor = 500;
                server.Host.State.Info["honor"] = 500;
                result = null;
                player.FleetModel.ExchangeShip("bs_human_02", r => result = r);
                Assert.True(TestEngine.RunUntil(() => result.HasValue), "exsp answered");
                Assert.Equal(EnumFaildType.None, result.Value);
                Assert.Equal(100, server.Host.State.Get("honor"));
                Assert.NotNull(player.FleetModel.GetBattleShipModel("bs_human_02"));
            }
        }

        [Fact]
        public void IsCanUpgrade_ReportsTopLevelBeforeMissingCards()
        {
            TestEngine.Init();
            TestStaticData.Load();
            EnumFaildType? fewCards = null;
            // Ship 12 holds 1 card where 2 are needed.
            Ship(12, 10201, 1, 1).IsCanUpgrade(r => fewCards = r);
            Assert.Equal(EnumFaildType.CardNumNotEnough, fewCards);

            // No level-3 upgrade row exists: the top-level check must come first.
            EnumFaildType? top = null;
            Ship(12, 10202, 2, 0).IsCanUpgrade(r => top = r);
            // Checked for cards first, this ship would report CardNumNotEnough instead, since it
            // holds 0 of the 2.
            Assert.Equal(EnumFaildType.AlreadyTopLevel, top);

            EnumFaildType? ok = null;
            // Exactly the 2 cards needed is enough, so the card rule is at least the amount, not
            // more than it.
            Ship(11, 10101, 1, 2).IsCanUpgrade(r => ok = r);
            Assert.Equal(EnumFaildType.None, ok);
        }

        [Fact]
        public void UpdateBattleShip_NewIdIsAGain_KnownIdReloadsInPlace()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                FleetModel fleet = player.FleetModel;
                BattleShipModel known = fleet.GetBattleShipModel(11);
                int count = fleet.BattleShipModelList.Count;

                // Id 11 is already in the fleet, so the row reloads the existing object. The count
                // and the instance stay the same, only the card count changes to 9, and the ship
                // is not flagged as new.
                fleet.UpdateBattleShip(Table("id", 11, "protype_id", 10101, "level", 1, "card_number", 9));
                Assert.Equal(count, fleet.BattleShipModelList.Count);
                Assert.Same(known, fleet.GetBattleShipModel(11));
                Assert.Equal(9, known.CardNum);
                Assert.False(player.IsNewBattleShip(11));

                // Id 50 is unknown, so a ship is added and flagged as new for the player.
                fleet.UpdateBattleShip(Table("id", 50, "protype_id", 10201, "level", 1, "card_number", 0));
                Assert.Equal(count + 1, fleet.BattleShipModelList.Count);
                Assert.True(player.IsNewBattleShip(50));
            }
        }

        [Fact]
        public void SortComparers_PutFormationShipsFirst_ThenTheirOwnKeys()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                FleetModel fleet = ShareData.Instance.LocalPlayer.FleetModel;
                // Ship 99 is outside the formation although it has the best quality and Hp.
                List<BattleShipModel> ships = new List<BattleShipModel>
                {
                    Ship(99, 10202, 2, 0), fleet.GetBattleShipModel(11), fleet.GetBattleShipModel(12), fleet.GetBattleShipModel(13)
                };

                // Ship 99 is a blue level-2 ship, so by quality alone it would lead; its last
                // place shows that the formation test is applied before quality.
                ships.Sort(FleetModel.BattleShipSortByQuality);
                // Rare first; equal quality and Hp fall back to the higher protype id.
                Assert.Equal(new[] { 12, 13, 11, 99 }, ships.Select(s => s.Id).ToArray());

                // Within league 1, 13 still comes before 11, the order the quality sort left them
                // in, and 99 again ends last as the ship outside the formation.
                ships.Sort(FleetModel.BattleShipSortByLeagueUnlockLevel);
                // League 1 ships (human, dwarf) before the league 2 elf.
                Assert.Equal(new[] { 13, 11, 12, 99 }, ships.Select(s => s.Id).ToArray());
            }
        }
    }
}
