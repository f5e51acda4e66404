/*
 * Covers the friend list and friend battles against a TestServer session. Frid list fills the
 * player's friends and uin set, frid ApplyList fills the applications, and LoadFriendList is fed
 * hand-built tables to check ordering, repeated uins and missing keys. A friend battle begun by
 * cfba and ended by surrender (surr) must leave medals and the win/loss record unchanged. The
 * cancel-push parser gives empty values when the push carries an error status.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Social;
using Telnenex.SailCraft.Game.UI;
using Xunit;

namespace Game.Tests.Jobs
{
    public class FriendsTests
    {
        /// <summary>
        /// Shapes one friend_list entry, with its fields under an info table; online is 1 or 0.
        /// </summary>
        static Hashtable FriendRow(int uin, string name, int online, int medal, int level)
        {
            var info = new Hashtable { { "uin", uin }, { "user_name", name }, { "online", online }, { "medal", medal }, { "level", level } };
            return new Hashtable { { "info", info } };
        }

        [Fact]
        public void RequestFriendsList_FillsFriendsAndUinSetFromTheServersFriendList()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                bool done = false;
                player.MyFriend.RequestFriendsList(() => done = true);
                Assert.True(TestEngine.RunUntil(() => done), "frid list answered");

                // The flag is set once the requested list has been loaded.
                Assert.True(player.MyFriend.AlreadyRequestFriendsList);
                Assert.Equal(3, player.MyFriend.Friends.Count);
                Friend friend = player.MyFriend.Friends.Find(f => f.uin == 20002);
                Assert.Equal(20002, friend.uin);
                Assert.Equal("Bosun", friend.name);
                Assert.Equal(180, friend.trophy);
                Assert.Equal("g1", friend.guild_id);
                // The uin set filled with the list answers IsMyFriend: 20002 is in it, while
                // 30003, an applicant, is not.
                Assert.True(player.MyFriend.IsMyFriend(20002));
                Assert.False(player.MyFriend.IsMyFriend(30003));
            }
        }

        [Fact]
        public void RequestFriendsApplyList_ThenRemoveFriendApply_DropsOnlyTheMatchingApplication()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                var applies = new FriendApplyDataControl();
                bool done = false;
                applies.RequestFriendsApplyList(() => done = true);
                Assert.True(TestEngine.RunUntil(() => done), "frid ApplyList answered");
                Assert.Equal(2, applies.FriendApplyList.Count);
                FriendApplyData apply = applies.FriendApplyList.Find(a => a.uin == 30003);
                // time keeps the value the server sent, unchanged.
                Assert.Equal(1500000200, apply.time);

                // A uin with no application is ignored.
                applies.RemoveFriendApply(99999);
                Assert.Equal(2, applies.FriendApplyList.Count);
                applies.RemoveFriendApply(30003);
                Assert.Equal(30004, Assert.Single(applies.FriendApplyList).uin);
            }
        }

        [Fact]
        public void LoadFriendList_KeepsListWithoutData_EmptiesItWithoutFriendList_SortsAndDropsRepeatedUins()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                FriendModule friends = player.MyFriend;

                var list = new ArrayList
                {
                    FriendRow(1, "offline-low", 0, 100, 5),
                    FriendRow(2, "online", 1, 10, 1),
                    FriendRow(3, "offline-high", 0, 900, 1),
                    FriendRow(1, "repeat", 1, 5000, 9),
                };
                // Online friends come first, then offline ones by medals, high to low: uin 2, then
                // 3 (900), then 1 (100). The second row for uin 1 is dropped and the first kept.
                friends.LoadFriendList(new Hashtable { { "data", new Hashtable { { "friend_list", list } } } });
                Assert.Equal(new[] { 2, 3, 1 }, friends.Friends.ConvertAll(f => f.uin).ToArray());
                Assert.Equal("offline-low", friends.GetFriend(1).name);

                // No "data": the list and the uin set stay.
                friends.LoadFriendList(new Hashtable());
                Assert.Equal(3, friends.Friends.Count);
                Assert.True(friends.IsMyFriend(3));

                // Remove: an unknown uin changes nothing; a friend leaves both the list and the set.
                friends.Remove(42);
                Assert.Equal(3, friends.Friends.Count);
                friends.Remove(3);
                Assert.Equal(2, friends.Friends.Count);
                Assert.False(friends.IsMyFriend(3));

                // "data" without "friend_list": both emptied.
                friends.LoadFriendList(new Hashtable { { "data", new Hashtable() } });
                Assert.Empty(friends.Friends);
                // The set on the player is emptied together with the list.
                Assert.Empty(player.FriendUinHashSet);
            }
        }

        [Fact]
        public void FriendBattle_EndsWithoutMedalsRewardsOrWinLossCounts()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // Accepting Gunner's invitation (cfba) begins the friend battle; the player's surrender ends it.
                Hashtable confirm = NetonUtils.CreatePayloadWithCommonParams();
                // The payload names the inviter by uin in src.
                confirm.Add("src", 20005);
                bool begun = false;
                // Only the answer's arrival is awaited; its content is not checked.
                NetonUtils.SendNetonMsg(new NetonMsgConfirmFriendBattle(confirm), talk => begun = true);
                Assert.True(TestEngine.RunUntil(() => begun), "cfba answered");
                Hashtable data = null;
                // The surrender answer's data carries the finish flag, the per-player turn data
                // and the changed user info.
                NetonUtils.SendNetonMsg(new NetonMsgBattleSurrender(NetonUtils.CreatePayloadWithCommonParams()),
                    talk => data = talk.GetResponseMsg().GetPayloadHashtable()["data"] as Hashtable);
                Assert.True(TestEngine.RunUntil(() => data != null), "surr answered");

                Assert.True((bool)data["battle_finish"]);
                foreach (Hashtable turn in (ArrayList)data["turn_data_by_player"])
                {
                    // Only the turn for uin 10001 is checked, and its reward must give no medals.
                    if (System.Convert.ToInt32(turn["uin"]) == 10001)
                    {
                        Assert.Equal(0, System.Convert.ToInt32(((Hashtable)turn["reward"])["medal"]));
                    }
                }
                // player_state.json: 250 medals and 8 losses, as they were.
                Hashtable changed = (Hashtable)data["user_info_changed"];
                Assert.Equal(250, System.Convert.ToInt32(changed["medal"]));
                Assert.Equal(8, System.Convert.ToInt32(changed["lose"]));
            }
        }

        [Fact]
        public void LoadCancelFriendBattlePushMsg_ReadsInviterAndAutoRefuse_FailedPushGivesEmptyValues()
        {
            TestEngine.Init();
            var data = new Hashtable { { "src", 20002 }, { "src_user_name", "Bosun" }, { "rival", 10001 }, { "rival_user_name", "Captain" }, { "auto_refuse", true } };
            var push = new NetonMsgCancelFriendBattlePush(new Hashtable { { "ret", 0 }, { "data", data } });
            string inviterName, inviteeName;
            int inviterUin, inviteeUin;
            bool autoRefuse;

            // Returns the push's ret; on 0 the out values come from data: src and src_user_name as
            // the inviter, rival and rival_user_name as the invitee, and auto_refuse.
            Assert.Equal(0, UIUtils.LoadCancelFriendBattlePushMsg(push, out inviterName, out inviterUin, out inviteeName, out inviteeUin, out autoRefuse));
            Assert.Equal("Bosun", inviterName);
            Assert.Equal(20002, inviterUin);
            Assert.Equal("Captain", inviteeName);
            Assert.Equal(10001, inviteeUin);
            Assert.True(autoRefuse);

            var failed = new NetonMsgCancelFriendBattlePush(new Hashtable { { "ret", -111 }, { "data", data } });
            // With a non-zero ret the ret is still returned, and the outs are reset to an empty
            // string, 0 and false, even though data is present.
            Assert.Equal(-111, UIUtils.LoadCancelFriendBattlePushMsg(failed, out inviterName, out inviterUin, out inviteeName, out inviteeUin, out autoRefuse));
            Assert.Equal(string.Empty, inviterName);
            Assert.Equal(0, inviterUin);
            Assert.False(autoRefuse);
        }
    }
}
