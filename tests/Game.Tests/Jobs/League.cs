/*
 * Checks the player's league data against a local test server: what login loads, how partial
 * league and season-reward tables are merged into the player, the settlement push sent when a
 * season ends, and the lookup of the league that unlocks a ship. Every test calls TestEngine.Init
 * first, then opens a TestServer in a using block so the server is disposed even when an assertion
 * throws. It then logs in through TestSession before reading ShareData.Instance.LocalPlayer. The
 * expected numbers come from the server's default player state and static tables.
 */
using System;
using System.Collections;
using System.IO;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Utils;
using Xunit;

namespace Game.Tests.Jobs
{
    public class LeagueTests
    {
        [Fact]
        public void Login_LoadsTheLeagueInfo_AndTheCurrentLeagueModelHoldsOnlyLeagueDependentChests()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // The default state puts the player in league 2, coming from league 1, with league
                // 2 as the best reached.
                Assert.Equal(2, player.LeagueLevel);
                Assert.Equal(1, player.LastLeagueLevel);
                Assert.Equal(2, player.BestLeagueLevel);

                LeagueAndChestModelMgr mgr = player.MyLeagueAndChestModelMgr;
                LeagueModel league = mgr.GetCurrentLeagueData();
                // Assert.Same requires the current league to be the very instance kept under its
                // level, not an equal copy.
                Assert.Same(league, mgr.GetLeagueData(2));
                // A level with no league model gives null instead of throwing.
                Assert.Null(mgr.GetLeagueData(4));
                Assert.Equal(2, league.StarNum);
                // TreasureChestProtype: priate_chest, silver_chest and gold_chest (the shop's chests) depend on the league.
                var chestIds = league.ChestModelList.ConvertAll(c => c.Protype.Id);
                // The list is sorted first so the check does not depend on the order
                // ChestModelList holds the chests in.
                chestIds.Sort();
                Assert.Equal(new[] { "gold_chest", "priate_chest", "silver_chest" }, chestIds.ToArray());
                // The card counts are those of the league-2 versions of the chests.
                Assert.Equal(6, mgr.GetCurrentLeagueChestModel("silver_chest").TotalCardNum);
                Assert.Equal(2, mgr.GetCurrentLeagueChestModel("gold_chest").epicCardNum);
                // Assert.Single fails unless the league lists exactly one battleship, and then
                // returns it.
                Assert.Equal("bs_elf_01", Assert.Single(league.BattleShipModelList).Protype.ShipCode);
            }
        }

        [Fact]
        public void LoadLeagueInfo_KeepsMissingFields_LoadSeasonRewardInfoZeroesMissingInnerKeys()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // The table carries only current_league_level, so LastLeagueLevel keeps its
                // earlier value of 1 while the league manager follows the new level 3.
                player.LoadLeagueInfo(new Hashtable { { "leagueinfo", new Hashtable { { "current_league_level", 3 } } } });
                Assert.Equal(3, player.LeagueLevel);
                Assert.Equal(1, player.LastLeagueLevel);
                Assert.Equal(3, player.MyLeagueAndChestModelMgr.GetCurrentLeagueData().LeagueLevel);

                player.LoadSeasonRewardInfo(new Hashtable { { "season_reward_info", new Hashtable { { "league_level", 2 }, { "status", 1 }, { "league_season_id", 7 } } } });
                // A table without season_reward_info leaves the season id of 7 set by the previous
                // call.
                player.LoadSeasonRewardInfo(new Hashtable());
                Assert.Equal(7, player.LeagueSettlementSeasonId);
                // The inner table names only status, so league_level and league_season_id fall to
                // 0 instead of keeping 2 and 7.
                player.LoadSeasonRewardInfo(new Hashtable { { "season_reward_info", new Hashtable { { "status", 2 } } } });
                Assert.Equal(2, player.SeasonRewardStatus);
                Assert.Equal(0, player.SeasonLeagueLevel);
                Assert.Equal(0, player.LeagueSettlementSeasonId);
            }
        }

        [Fact]
        public void SeasonEnd_PushesTheMedalsSetToTheLeaguesAdjustToMedalNum()
        {
            TestEngine.Init();
            // A copy of the state whose season ends 3 s after the server starts, and again 3 s after each end.
            string stateFile = Path.Combine(Path.GetTempPath(), "season_end_" + Guid.NewGuid().ToString("N") + ".json");
            // The shared stub player_state.json is read, its season time left is cut to 3, and the
            // result is written to a file with a unique name, so the stub itself stays unchanged.
            Hashtable root = (Hashtable)UtilsJson.JsonDecode(File.ReadAllText(Path.Combine(TestEngine.RepositoryRoot, "stubs", "Server", "player_state.json")));
            ((Hashtable)root["league_rank"])["league_season_left_time"] = 3;
            File.WriteAllText(stateFile, UtilsJson.JsonEncode(root));
            Hashtable data = null;
            // The handler keeps only the push's data table; the wait below ends once it is no
            // longer null.
            NetonClient.OnMessageDelegate onSettlement = message => data = ((NetonMsg)message).GetPayloadHashtable()["data"] as Hashtable;
            try
            {
                using (var server = new TestServer(settings => settings.PlayerStateFile = stateFile))
                {
                    TestSession.Login();
                    // The handler is registered after login, so only a push that arrives after
                    // login is caught.
                    NetonClient.Instance.RegisterToNotification(typeof(NetonMsgLeagueSettlement), onSettlement);
                    // Pumps the engine until the push has been stored or the limit of 10 runs out;
                    // the failure message is shown only when it times out.
                    Assert.True(TestEngine.RunUntil(() => data != null, 10), "lfpu pushed");
                    // League 2's LeagueData row: adjust_to_medal_num 100, extra_medal_num 0.
                    Assert.Equal(100, Utils.LoadInt(Utils.LoadHashtable(data, "user_info_changed"), "medal"));
                    // last_league_level reports league 2, the league the player was in when the
                    // season ended.
                    Assert.Equal(2, Utils.LoadInt(Utils.LoadHashtable(data, "leagueinfo"), "last_league_level"));
                    Assert.Equal(1, Utils.LoadInt(Utils.LoadHashtable(data, "season_reward_info"), "status"));
                }
            }
            finally
            {
                // The finally block unregisters the handler and deletes the temporary state, so
                // neither outlives the test even when an assertion fails.
                NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgLeagueSettlement), onSettlement);
                File.Delete(stateFile);
            }
        }

        [Fact]
        public void GetLeagueDataByShipCode_GivesTheLeagueThatUnlocksTheShip()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                FleetModel fleet = ShareData.Instance.LocalPlayer.FleetModel;
                Assert.Equal(1, fleet.GetLeagueDataByShipCode("bs_dwarf_01").Id);
                Assert.Equal(2, fleet.GetLeagueDataByShipCode("bs_elf_01").Id);
                // A ship code that no league unlocks gives null.
                Assert.Null(fleet.GetLeagueDataByShipCode("bs_unknown"));
            }
        }
    }
}
