/*
 * Tests of guild chat and donations. Chat history, sending and donation requests go through the
 * test server's gild ops 23, 11 and 24. Pushes are fed straight to GuildChatPushCallback, and
 * donation entries are loaded from hand-built tables. Most tests run TestEngine.Init, log in
 * inside a TestServer and use ShareData's local player, uin 10001 in guild g1; the ParseChatType
 * test needs neither. Server state under server.Host.State.Root is read to check what was stored
 * and edited to set up times between requests. The last test clones a chat line from the guild
 * view prefab and taps it.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GuildChat;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Xunit;

namespace Game.Tests.Jobs
{
    public class GuildChatTests
    {
        /// <summary>
        /// A request_donation from uin 20002 for ten cards of shipCode. The local player 10001 has
        /// given myCount cards and uin 30003 has given 4, so the total is myCount + 4.
        /// </summary>
        static GuildChatDonation LoadDonation(string shipCode, int myCount)
        {
            var donation = new GuildChatDonation();
            donation.Load(new Hashtable
            {
                { "subtype", "request_donation" }, { "uin", 20002 }, { "ts", 1500000300 }, { "ship_code", shipCode },
                { "request_cardnum", 10 },
                { "who_donation", new ArrayList { new Hashtable { { "uin", 10001 }, { "count", myCount } }, new Hashtable { { "uin", 30003 }, { "count", 4 } } } },
            });
            return donation;
        }

        [Fact]
        public void RequestGuildChatHistory_FillsOlderFirst_SendGuildChatStoresLineAndIgnoresOwnEcho()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // g1 is the guild that the login gives the player, and op 23 asks for that guild's
                // history.
                Assert.Equal("g1", player.MyGuild.GuildId);
                bool done = false;
                player.MyChat.RequestGuildChatHistory(() => done = true);
                Assert.True(TestEngine.RunUntil(() => done), "gild op 23 answered");

                Assert.True(player.MyChat.HasLoadGuildChatHistory);
                // The entries come back oldest first: the first has timestamp 1500000100, and the
                // second is uin 30003's join request.
                Assert.Equal(3, player.MyChat.GuildChatItemList.Count);
                GuildChatBase first = player.MyChat.GuildChatItemList[0];
                Assert.IsType<GuildChatContent>(first);
                Assert.Equal(1500000100, first.timestamp);
                GuildChatRequestJoin apply = Assert.IsType<GuildChatRequestJoin>(player.MyChat.GuildChatItemList[1]);
                Assert.Equal(30003, apply.uin);
                // League 2's daily_donation_limit, none donated today; the day's seconds left to its reset (UTC).
                Assert.Equal(10, player.MyGuild.donationRemainExpPerDay);
                Assert.InRange(player.MyGuild.EveryDayRestDonationTime, 1, 86400);

                // The server's chat list holds one line before the send. It reaches 3 once op 11
                // stores the player's line and the answering line.
                ArrayList serverChat = (ArrayList)((Hashtable)server.Host.State.Root["guild"])["chat"];
                player.MyChat.SendGuildChat(new ArrayList { "hello crew" });
                Assert.True(TestEngine.RunUntil(() => serverChat.Count == 3), "gild op 11 stored the line and Bosun's answer");
                Assert.Equal("hello crew", ((Hashtable)serverChat[1])["content"]);
                Assert.Equal("Bosun", ((Hashtable)serverChat[2])["user_name"]);
                // The gchp echo of the player's own line adds nothing.
                TestEngine.RunUntil(() => false, 0.5);
                Assert.Equal(3, player.MyChat.GuildChatItemList.Count);
            }
        }

        [Fact]
        public void RequestDonation_StartsTheConfigsCoolDown_ChatHistoryCountsItFromTheRequest()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // No request has been made yet, so the cool-down is 0 after login.
                Assert.Equal(0, player.MyGuild.RequestDonationShipRestTime);
                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("op", 24);
                payload.Add("subcmd", "req_donation");
                payload.Add("ship_id", 11);
                long? answered = null;
                // The remaining time is read from data.donation_limit_info in the op 24 answer.
                // The long? stays null until the callback runs, which is what RunUntil waits on.
                NetonUtils.SendNetonMsg(new NetonMsgGuild(payload), talk => answered = Utils.LoadLong(Utils.LoadHashtable(
                    Utils.LoadHashtable(talk.GetResponseMsg().GetPayloadHashtable(), "data"), "donation_limit_info"), "request_donation_remain_time"));
                Assert.True(TestEngine.RunUntil(() => answered.HasValue), "gild op 24 answered");
                // GlobalConfig guild.donationcd_request: 25200 s.
                Assert.Equal(25200, answered.Value);

                // Index 1 of the server's donations is the request just made. Moving its ts back
                // 200 s makes the history count the cool-down from that earlier time.
                Hashtable own = (Hashtable)((ArrayList)((Hashtable)server.Host.State.Root["guild"])["donations"])[1];
                own["ts"] = (int)own["ts"] - 200;
                bool done = false;
                player.MyChat.RequestGuildChatHistory(() => done = true);
                Assert.True(TestEngine.RunUntil(() => done), "gild op 23 answered");
                // The cool-down is at most 25200 - 200 = 25000. The lower bound leaves room for
                // seconds that pass during the test.
                Assert.InRange(player.MyGuild.RequestDonationShipRestTime, 24990, 25000);
            }
        }

        [Fact]
        public void ParseChatType_UnknownOrMissingSubtypeIsChat_ParseBuildsTheMatchingClass()
        {
            // An unknown subtype such as world, or no subtype at all, falls back to Chat.
            Assert.Equal(GuildChatType.Chat, GuildChatBase.ParseChatType(new Hashtable { { "subtype", "world" } }));
            Assert.Equal(GuildChatType.Chat, GuildChatBase.ParseChatType(new Hashtable()));
            Assert.Equal(GuildChatType.RequestJoin, GuildChatBase.ParseChatType(new Hashtable { { "subtype", "apply" } }));
            Assert.Equal(GuildChatType.Donation, GuildChatBase.ParseChatType(new Hashtable { { "subtype", "complete_donation" } }));

            // Parse picks the class from subtype: notify gives a GuildChatNotification, DataType
            // is its enum value as an int, and ts becomes timestamp.
            GuildChatBase notify = GuildChatBase.Parse(new Hashtable { { "subtype", "notify" }, { "uin", 7 }, { "ts", 99 } });
            Assert.IsType<GuildChatNotification>(notify);
            Assert.Equal(GuildChatType.Notification, notify.mGuildChatType);
            Assert.Equal((int)GuildChatType.Notification, notify.DataType);
            Assert.Equal(99, notify.timestamp);
        }

        [Fact]
        public void DonationLoad_ReachLimitCapsCommonAndRareByLeague_RequestCountFallsBackToCommon()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // League 2 of the shipped LeagueData: max_donate_count white 10, blue 1.
                Assert.Equal(2, player.LeagueLevel);

                // Under the blue cap of 1, the player's one card for bs_elf_01 reaches the limit,
                // and the total is 1 + 4 = 5.
                GuildChatDonation rare = LoadDonation("bs_elf_01", 1);
                Assert.Equal(GuildChatDonation.DonationStatus.RequestDonation, rare.mDonationStatus);
                Assert.Equal(5, rare.donationShipTotalCount);
                Assert.Equal(1, rare.myDonationShipCount);
                Assert.True(rare.donationLimit);

                // bs_human_01 falls under the white cap of 10: 9 cards leave the request open, and
                // 10 reach the limit.
                GuildChatDonation common = LoadDonation("bs_human_01", 9);
                Assert.False(common.donationLimit);
                Assert.True(LoadDonation("bs_human_01", 10).donationLimit);
                Assert.True(common.IHaveThisDonationShip);
                Assert.Equal(3, common.CanDonationShipCardNum());

                // request_donate_size of league 2: white 10, blue 1, violet 0, orange 0.
                var mgr = player.MyLeagueAndChestModelMgr;
                Assert.Equal(1, mgr.GetRequestShipDonationCount(EnumShipQuality.Rare));
                Assert.Equal(0, mgr.GetRequestShipDonationCount(EnumShipQuality.Epic));
                // Legendary gives 10, the white size, rather than the orange size of 0 in the
                // config.
                Assert.Equal(10, mgr.GetRequestShipDonationCount(EnumShipQuality.Legendary));
            }
        }

        [Fact]
        public void DonationUpdatePush_WithTheGuildClosed_UpdatesTheStoredRequest()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // The donation is added to the chat list directly, without a history request, so
                // the push finds a stored request from 20002 for bs_human_01 with the player's
                // count at 1.
                GuildChatDonation stored = LoadDonation("bs_human_01", 1);
                player.MyChat.GuildChatItemList.Add(stored);
                player.MyChat.GuildChatPushCallback(new NetonMsgGuildChatPush(new Hashtable { { "ret", 0 }, { "data", new Hashtable
                {
                    { "subtype", "update_donation" }, { "uin", 20002 }, { "ts", 1500000400 }, { "ship_code", "bs_human_01" },
                    { "request_cardnum", 10 }, { "who_donation", new ArrayList { new Hashtable { { "uin", 10001 }, { "count", 2 } } } },
                } } }));
                // The guild view is closed, yet the stored entry is still updated, with the
                // player's count going from 1 to 2.
                Assert.False(UIGuild.IsActive());
                Assert.Equal(2, stored.myDonationShipCount);
            }
        }

        [Fact]
        public void ChatLineView_ATapOnAMembersLineTogglesTheirPopMenu_OwnLineOpensNone()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                Game.Tests.StartPath.BootScene.UIRoot();
                new UnityEngine.GameObject("SoundManager").AddComponent<Telnenex.SailCraft.Sound.SoundManager>();
                // A line as the chat list copies it from the hall view's template, with the designer's binding.
                UnityEngine.GameObject template = UnityEngine.Resources.Load<UnityEngine.GameObject>("UIPrefabs/menu/UIGuild").transform.Find("guildChatScrollview/itemPrefabs1").gameObject;
                UnityEngine.GameObject line = UnityEngine.Object.Instantiate(template);
                // Makes the clone active whatever the template's state is.
                line.SetActive(true);
                var content = new GuildChatContent();
                content.Load(new Hashtable { { "uin", 20002 }, { "user_name", "Bosun" }, { "content", "Ahoy!" } });
                line.GetComponent<UIGuildChatContentCtrl>().SetData(content);
                // The first tap on member 20002's line opens the pop menu for that uin, and a
                // second tap on the same line closes it.
                line.GetComponent<UIButton>().OnClick();
                Assert.True(UIPopMenu_Personal.Instance.IsOpen);
                Assert.Equal(20002, UIPopMenu_Personal.Instance.Uin);
                line.GetComponent<UIButton>().OnClick();
                Assert.False(UIPopMenu_Personal.Instance.IsOpen);

                // The same view reloaded with the player's own uin 10001 opens no menu when
                // tapped.
                content.Load(new Hashtable { { "uin", 10001 }, { "content", "Mine" } });
                line.GetComponent<UIGuildChatContentCtrl>().SetData(content);
                line.GetComponent<UIButton>().OnClick();
                Assert.False(UIPopMenu_Personal.Instance.IsOpen);
            }
        }
    }
}
