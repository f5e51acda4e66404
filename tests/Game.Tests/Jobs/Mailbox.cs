/*
 * Checks the client mailbox against a local test server. The tests cover filling the inbox,
 * rejecting a guild invitation and clearing the mail dot by claiming a reward, and merging locally
 * cached attack battle logs with the server's logs. They also cover the static parse helpers for
 * mail and battle logs and the in-place refresh of a reward mail. The server tests wait for each
 * request's callback by pumping the engine with TestEngine.RunUntil. The parse tests use no server
 * and build their input tables directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Mailbox;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    public class MailboxTests
    {
        /// <summary>
        /// Builds a battle-log row in the shape the server and the cache file use; only the id and
        /// timestamp vary, and winner is always 1.
        /// </summary>
        static Hashtable Log(string battleId, long timestamp)
        {
            return new Hashtable { { "battle_id", battleId }, { "timestamp", timestamp }, { "winner", 1 } };
        }

        [Fact]
        public void RequestInboxInfo_FillsTheRewardMailFromTheServersInbox()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                var mailbox = new MailboxData();
                bool answered = false;
                mailbox.RequestInboxInfo(() => answered = true);
                Assert.True(TestEngine.RunUntil(() => answered), "fthm answered");

                // The default inbox holds three mails; Find picks m1 by id and IsType fails unless
                // it was parsed as a MailReward.
                Assert.Equal(3, mailbox.MailList.Count);
                MailReward mail = Assert.IsType<MailReward>(mailbox.MailList.Find(m => m.id == "m1"));
                Assert.Equal("m1", mail.id);
                Assert.Equal(MailInboxType.Reward, mail.type);
                Assert.Equal(1500000300L, mail.sendTimeStamp);
                Assert.Equal("Welcome aboard", mail.title);
                Assert.False(mail.hasReceived);
                // Single fails if the rewards hold no gem entry or more than one.
                Assert.Equal(20, mail.rewardList.Single(r => r.ItemsType == RewardItemInfo.ItemType.Gem).ItemsCount);
            }
        }

        [Fact]
        public void RejectingAnInvitationRemovesItsMail_ClaimingTheLastRewardPushesTheMailDotOut()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // Registers the client's push handlers, which the mail-dot change at the end
                // relies on to reach the player model.
                ServerPush.Instance.RegisterServerPushCallback();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // The default state starts with the mail dot set to 1.
                Assert.Equal(1, player.MyMessageDot.GetDotStatus("mail"));
                bool rejected = false;
                // Refusing guild 40004 removes its invitation, so the inbox fetched afterwards
                // holds no MailGuildInvitation.
                GuildUtils.RequestRefuseJoinGuild(40004, () => rejected = true);
                Assert.True(TestEngine.RunUntil(() => rejected), "gild op 9 answered");
                var mailbox = new MailboxData();
                bool answered = false;
                mailbox.RequestInboxInfo(() => answered = true);
                Assert.True(TestEngine.RunUntil(() => answered), "fthm answered");
                Assert.DoesNotContain(mailbox.MailList, m => m is MailGuildInvitation);

                // Claims reward mail m1 with a raw user-info action of type addsrc. The direct
                // reply is ignored, and the test waits for the pushed dot change that clears the
                // mail dot instead.
                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("type", "addsrc");
                payload.Add("id", "m1");
                NetonUtils.SendNetonMsg(new NetonMsgUserInfoAction(payload), talk => { });
                Assert.True(TestEngine.RunUntil(() => player.MyMessageDot.GetDotStatus("mail") == 0), "pdot cleared the mail dot");
            }
        }

        [Fact]
        public void RequestAttackBattleLogList_MergesCacheYoungerThan14DaysWithServerLogs_NewestFirst_20Kept()
        {
            string persistent = TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                long now = TimeUtils.GetTimeStamp();
                // The cache gets one log 15 days old, past the 14-day limit, and 19 logs 100 s
                // apart, l1 at now-100 down to l19 at now-1900.
                var cached = new ArrayList { Log("old", now - 15 * 24 * 3600) };
                for (int i = 1; i <= 19; i++)
                {
                    cached.Add(Log("l" + i, now - 100 * i));
                }
                // The cache lives under the persistent folder that TestEngine.Init returns, in
                // BattleLogs, keyed by the file name used here.
                Directory.CreateDirectory(Path.Combine(persistent, "BattleLogs"));
                File.WriteAllText(Path.Combine(persistent, "BattleLogs", "10001_battleLog.txt"), UtilsJson.JsonEncode(cached));
                // The server's logs interleave with the cache: s1 at -50, s2 at -150, s3 at -250.
                server.Host.State.Root["battle_logs"] = new ArrayList { Log("s1", now - 50), Log("s2", now - 150), Log("s3", now - 250) };

                var mailbox = new MailboxData();
                bool loaded = false;
                mailbox.RequestAttackBattleLogList(() => loaded = true, null);
                Assert.True(TestEngine.RunUntil(() => loaded), "fthm mail_type 2 answered and logs loaded");

                // Trace: 3 server logs plus 19 young cached logs make 22, and "old" is dropped.
                // Sorted newest first they read s1, l1, s2, l2, s3, l3, l4 and so on, and keeping
                // 20 cuts l18 and l19, so l17 is last.
                string[] ids = mailbox.AttackBattleLogList.Select(l => l.battleId).ToArray();
                Assert.Equal(20, ids.Length);
                Assert.Equal(new[] { "s1", "l1", "s2", "l2", "s3", "l3" }, ids.Take(6).ToArray());
                Assert.Equal("l17", ids[19]);
                Assert.DoesNotContain("old", ids);
                // Only logs that came from the server can be played back; every cached one cannot.
                Assert.All(mailbox.AttackBattleLogList, l => Assert.Equal(l.battleId.StartsWith("s"), l.canPlayBack));

                // The cache file is rewritten with the merged list of 20.
                ArrayList rewritten = (ArrayList)UtilsJson.JsonDecode(File.ReadAllText(Path.Combine(persistent, "BattleLogs", "10001_battleLog.txt")));
                Assert.Equal(20, rewritten.Count);
            }
        }

        [Fact]
        public void MailParse_ByFeedTypeUnknownIsNull_BattleLogParse_VersionAbsentIs1_OtherVersionNull()
        {
            // feed_type 1, 2 and 3 select notification, guild invitation and reward; 4 or a
            // missing feed_type gives null.
            Assert.IsType<MailNotification>(Mail.Parse(new Hashtable { { "feed_type", 1 }, { "id", "n" } }));
            MailGuildInvitation invitation = Assert.IsType<MailGuildInvitation>(Mail.Parse(new Hashtable { { "feed_type", 2 }, { "guild_id", "g7" } }));
            Assert.Equal("g7", invitation.guildId);
            Assert.IsType<MailReward>(Mail.Parse(new Hashtable { { "feed_type", 3 } }));
            Assert.Null(Mail.Parse(new Hashtable { { "feed_type", 4 } }));
            Assert.Null(Mail.Parse(new Hashtable()));

            // Trace: winner 2 becomes result, medal is read from the reward table, and the rewards
            // come out as gold -30, gem 2 and plunder 1. No mineral is given, so no entry is made
            // for it.
            BattleLogInfo log = BattleLogInfo.Parse(new Hashtable
            {
                { "battle_id", "b1" }, { "winner", 2 }, { "timestamp", 1500000000 },
                { "reward", new Hashtable { { "plunder_letter_delta", 1 }, { "gem_delta", 2 }, { "gold_delta", -30 }, { "medal", 5 } } },
            });
            Assert.Equal(2, log.result);
            Assert.Equal(5, log.medal);
            // Coin, mineral, gem, plunder ticket in that order, non-zero amounts only (losses too).
            Assert.Equal(new[] { RewardItemInfo.ItemType.Coin, RewardItemInfo.ItemType.Gem, RewardItemInfo.ItemType.PlunderTicket },
                log.rewardList.Select(r => r.ItemsType).ToArray());
            Assert.Equal(-30, log.rewardList[0].ItemsCount);
            // Any version other than an absent one or 1 makes Parse return null.
            Assert.Null(BattleLogInfo.Parse(new Hashtable { { "version", 2 }, { "battle_id", "b2" } }));
        }

        [Fact]
        public void UpdateMailReward_CopiesIntoTheSameObjectAndRefillsTheSameRewardList()
        {
            var held = (MailReward)Mail.Parse(new Hashtable
            {
                { "feed_type", 3 }, { "id", "m1" }, { "title", "old" }, { "has_received", false },
                { "rewards", new Hashtable { { "gem", 20 }, { "mineral", 5 } } },
            });
            // The reference to the held list is kept so that identity can be checked after the
            // update.
            List<RewardItemInfo> list = held.rewardList;
            var answer = (MailReward)Mail.Parse(new Hashtable
            {
                { "feed_type", 3 }, { "id", "m1" }, { "title", "new" }, { "has_received", true }, { "is_read", true },
                { "timestamp", 1500000400 }, { "rewards", new Hashtable { { "coin", 500 } } },
            });

            // Copies the answer's fields into the held mail. The old gem and mineral entries are
            // cleared, and the same list object is refilled with the answer's single coin reward.
            held.UpdateMailReward(answer);
            Assert.Same(list, held.rewardList);
            Assert.Equal("new", held.title);
            Assert.True(held.hasReceived);
            Assert.True(held.isReaded);
            Assert.Equal(1500000400L, held.sendTimeStamp);
            RewardItemInfo reward = Assert.Single(held.rewardList);
            Assert.Equal(RewardItemInfo.ItemType.Coin, reward.ItemsType);
            Assert.Equal(500, reward.ItemsCount);
        }
    }
}
