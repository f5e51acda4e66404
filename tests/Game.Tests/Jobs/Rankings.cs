/*
 * Tests TopRankData's guild and league rankings as built from the tpgd and lgif answers, and the
 * comparer that orders league players. RankedPlayer builds one league row in the shape the answer
 * carries. The league tests place such rows in server state, run the request as a coroutine, wait
 * for its callback and then read the lists it built. The comparer test finds the comparer by its
 * full type name through reflection and creates it with its parameterless constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Rank;
using Telnenex.SailCraft.Game.UI;
using Xunit;

namespace Game.Tests.Jobs
{
    public class RankingsTests
    {
        /// <summary>
        /// Only rank, uin and medal vary per call; the user name is "p" plus the uin, level and
        /// league level are 3, the guild is g7 "Seven", and the guild symbol string is not JSON.
        /// </summary>
        static Hashtable RankedPlayer(int rank, int uin, int medal)
        {
            return new Hashtable
            {
                { "info", new Hashtable { { "rank", rank }, { "uin", uin }, { "user_name", "p" + uin }, { "level", 3 }, { "medal", medal } } },
                { "guild_info", new Hashtable { { "guild_id", "g7" }, { "guild_name", "Seven" }, { "guild_symbol", "not json" } } },
                { "leagueinfo", new Hashtable { { "current_league_level", 3 } } },
            };
        }

        [Fact]
        public void RequestTopGuildList_FillsTheGuildsRankedByReputation()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                bool done = false;
                // The request is an iterator, so it runs only when started as a coroutine; done
                // flips when its callback fires after the answer is parsed.
                CoroutineUtil.StartMonoCoroutine(TopRankData.Instance.RequestTopGuildList(() => done = true));
                Assert.True(TestEngine.RunUntil(() => done), "tpgd answered");

                List<TopGuild> guilds = TopRankData.Instance.GetTopGuildList();
                // g2 comes first with rank 1 and 800 medals, ahead of g1.
                Assert.Equal(new[] { "g2", "g1" }, guilds.ConvertAll(g => g.guildId).ToArray());
                Assert.Equal("Storm Riders", guilds[0].guildName);
                Assert.Equal(1, guilds[0].rank);
                Assert.Equal(800, guilds[0].guildMedal);
                Assert.Equal(3, guilds[1].num);
                Assert.Equal(50, guilds[1].totalNum);
                // Assert.Same checks identity: g1 holds the shared DefaultSymbol instance, not an
                // equal copy.
                Assert.Same(GuildSymbol.DefaultSymbol, guilds[1].guildSymbol);
            }
        }

        [Fact]
        public void RequestLeagueRankInfo_SplitsLegendsAtTheSettlementMedal_NoTopPlayersGivesTheNoneRow()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // GlobalConfig league_season.legend_medal_threshold 4000.
                server.Host.State.Root["league_rank"] = new Hashtable
                {
                    { "rank", 2 },
                    { "top_players", new ArrayList { RankedPlayer(1, 50005, 4000), RankedPlayer(2, 10001, 3999) } },
                    { "last_top_three_players", new ArrayList { RankedPlayer(1, 60006, 5000) } },
                };
                bool done = false;
                CoroutineUtil.StartMonoCoroutine(TopRankData.Instance.RequestLeagueRankInfo(() => done = true));
                Assert.True(TestEngine.RunUntil(() => done), "lgif answered");

                List<InfiniteListDataBase> rows = TopRankData.Instance.GetInsLeagueRankItemInfo();
                // Four rows: the head, one legend row, the line that separates legends from the
                // rest, and one normal row.
                Assert.Equal(4, rows.Count);
                var head = Assert.IsType<LeagueRankHeadItemInfo>(rows[0]);
                // The season's seconds left, counted from the state file's league_season_left_time at the server's start.
                Assert.InRange(head.LegendTime, 259100, 259200);
                // The head's list is filled from last_top_three_players only, so it holds 60006
                // alone.
                Assert.Equal(60006, Assert.Single(head.LastLeagueTopThreePlayerList).playerUin);
                Assert.Equal(50005, Assert.IsType<LeagueRankLegendPlayerInfo>(rows[1]).rankPlayerInfo.playerUin);
                Assert.IsType<LeagueRankLegendLine>(rows[2]);
                LeagueRankPlayerInfo normal = Assert.IsType<LeagueRankNormalPlayerInfo>(rows[3]).rankPlayerInfo;
                Assert.Equal(10001, normal.playerUin);
                Assert.Equal(2, normal.rank);
                Assert.Equal("Seven", normal.guildName);
                Assert.Equal(3, normal.leagueLevel);

                // A league_rank with rank 0 and no top_players gives just the head and a
                // LeagueRankLegendNonePlayer row.
                server.Host.State.Root["league_rank"] = new Hashtable { { "rank", 0 } };
                done = false;
                CoroutineUtil.StartMonoCoroutine(TopRankData.Instance.RequestLeagueRankInfo(() => done = true));
                Assert.True(TestEngine.RunUntil(() => done), "lgif answered again");
                rows = TopRankData.Instance.GetInsLeagueRankItemInfo();
                Assert.Equal(2, rows.Count);
                Assert.IsType<LeagueRankLegendNonePlayer>(rows[1]);
            }
        }

        [Fact]
        public void RequestLeagueRankInfo_ThePlayersRowCarriesItsCurrentMedalsInItsRankedPlace()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // The state's row says 3999; the player holds 250 (player_state.json), less than 20002's 300.
                server.Host.State.Root["league_rank"] = new Hashtable
                {
                    { "rank", 1 },
                    { "top_players", new ArrayList { RankedPlayer(1, 10001, 3999), RankedPlayer(2, 20002, 300) } },
                };
                bool done = false;
                CoroutineUtil.StartMonoCoroutine(TopRankData.Instance.RequestLeagueRankInfo(() => done = true));
                Assert.True(TestEngine.RunUntil(() => done), "lgif answered");

                List<LeagueRankPlayerInfo> players = TopRankData.Instance.GetLeagueRankPlayerList();
                // The local player's row uses the player's own 250 medals instead of the row's
                // 3999, which puts it below 20002's 300; the two swap places and their ranks are
                // renumbered 1 and 2 in the new order.
                Assert.Equal(new[] { 20002, 10001 }, players.ConvertAll(p => p.playerUin).ToArray());
                Assert.Equal(new[] { 1, 2 }, players.ConvertAll(p => p.rank).ToArray());
                // players[1] is the local player 10001, now in second place.
                Assert.Equal(250, players[1].playerMedal);
            }
        }

        [Fact]
        public void LeagueRankComparer_OrdersByRankAndNeverAnswersZero()
        {
            Type comparerType = typeof(LeagueRankPlayerInfo).Assembly.GetType("Telnenex.SailCraft.Game.Rank.LeagueRankComparer");
            var comparer = (IComparer<LeagueRankPlayerInfo>)Activator.CreateInstance(comparerType);
            var first = new LeagueRankPlayerInfo { rank = 1 };
            var second = new LeagueRankPlayerInfo { rank = 2 };
            // A lower rank sorts first: rank 1 against rank 2 answers -1, and the reverse answers
            // 1.
            Assert.Equal(-1, comparer.Compare(first, second));
            Assert.Equal(1, comparer.Compare(second, first));
            // Equal ranks still answer -1, never 0, so the first argument sorts ahead.
            Assert.Equal(-1, comparer.Compare(first, new LeagueRankPlayerInfo { rank = 1 }));
        }
    }
}
