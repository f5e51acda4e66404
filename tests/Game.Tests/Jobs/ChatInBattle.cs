/*
 * Exercises in-battle quick chat from two sides. Pushes built locally are parsed by
 * UIUtils.ParseChatInBattleData, queued on Commander and drained in timestamp order from
 * BattleProcess. Over a TestServer session, a bact request for the battle FinishBattle just ended
 * is answered both by its ret and by a bctp push. The chat queue is shared singleton state, so
 * each test calls TestEngine.Init and the ordering test first empties the queue. The NetonClient
 * handler is removed in a finally block, so a failed assertion leaves no handler for later tests.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Skill;
using Xunit;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// In-battle quick chat: the bctp push, parsed by UIUtils.ParseChatInBattleData and queued by
    /// Commander.EnqueueChatDataMsg, as ServerPush does in battle; bact for the battle just ended.
    /// </summary>
    public class ChatInBattleTests
    {
        /// <summary>
        /// Builds a successful (ret 0) bctp push for battle b1 with sender uin 102; only the
        /// content id and the push's timestamp vary, and that timestamp is what the queue orders
        /// by.
        /// </summary>
        static NetonMsgChatInBattlePush Push(string contentId, long timestamp)
        {
            return new NetonMsgChatInBattlePush(Table("ret", 0, "timestamp", timestamp,
                "data", Table("battle_id", "b1", "content_id", contentId, "content_uin", 102)));
        }

        [Fact]
        public void ChatPushes_AreQueuedInTimestampOrder()
        {
            TestEngine.Init();
            // The queue may still hold entries from earlier tests; dequeue gives null once it is
            // empty, which ends this drain loop.
            while (BattleProcess.Instance.DequeueChatData() != null)
            {
            }

            // Enqueued out of order as 200, 100, 150, so dequeue must hand them back as 100, 150,
            // 200: good_luck first, hurry_up last.
            Commander.Instance.EnqueueChatDataMsg(UIUtils.ParseChatInBattleData(Push("bt_msg_hurry_up", 200)));
            Commander.Instance.EnqueueChatDataMsg(UIUtils.ParseChatInBattleData(Push("bt_msg_good_luck", 100)));
            Commander.Instance.EnqueueChatDataMsg(UIUtils.ParseChatInBattleData(Push("bt_msg_awesome", 150)));

            ChatInBattleData first = BattleProcess.Instance.DequeueChatData();
            Assert.Equal("bt_msg_good_luck", first.ContentId);
            // The parse maps the content id to a text key by its suffix: bt_msg_good_luck gives
            // text_good_luck, as bt_msg_hurry_up gives text_hurry_up below.
            Assert.Equal("text_good_luck", first.TextKey);
            Assert.Equal(102, first.ContentUin);
            Assert.Equal("b1", first.BattleId);
            Assert.Equal(150, BattleProcess.Instance.DequeueChatData().timeStamp);
            Assert.Equal("text_hurry_up", BattleProcess.Instance.DequeueChatData().TextKey);
            // After the three entries the queue is empty again, and dequeue gives null rather than
            // throwing.
            Assert.Null(BattleProcess.Instance.DequeueChatData());
        }

        [Fact]
        public void ALineForTheBattleJustEnded_IsAnsweredByTheRival_OneForAnotherBattleIsRefused()
        {
            TestEngine.Init();
            Hashtable line = null;
            // The handler keeps only the push's data table; line stays null until a bctp arrives,
            // which RunUntil polls for.
            NetonClient.OnMessageDelegate onLine = message => line = ((NetonMsg)message).GetPayloadHashtable()["data"] as Hashtable;
            using (var server = new TestServer())
            {
                TestSession.Login();
                NetonClient.Instance.RegisterToNotification(typeof(NetonMsgChatInBattlePush), onLine);
                try
                {
                    // The settlement's quick chat sends the battle_id of the battle that has just ended.
                    string battleId = BattleReplayTests.FinishBattle();
                    // A line for the battle just finished is accepted with ret 0 and makes the
                    // server push it out as bctp.
                    Assert.Equal(0, SendLine(battleId));
                    Assert.True(TestEngine.RunUntil(() => line != null, 5), "bctp pushed");
                    Assert.Equal(battleId, line["battle_id"]);
                    // The push names the rival, uin 40004, as sender rather than the local player.
                    Assert.Equal(40004, Telnenex.SailCraft.Utils.Utils.LoadInt(line, "content_uin"));
                    // A battle id other than the one just ended is refused with -115; SendLine
                    // returns the ret, so no push is needed to see the refusal.
                    Assert.Equal(-115, SendLine("battle0"));
                }
                finally
                {
                    // Runs even when an assertion fails, so the closure over line cannot fire in
                    // later tests.
                    NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgChatInBattlePush), onLine);
                }
            }
        }

        /// <summary>
        /// Sends bact with a line for that battle as UIChatInBattleMgr does and gives the answer's ret.
        /// </summary>
        static int SendLine(string battleId)
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("battle_id", battleId);
            payload.Add("content_id", "bt_msg_good_game");
            // 1 marks "not answered yet"; the answers seen in these tests are 0 or negative, so
            // RunUntil can tell an answer from none.
            int ret = 1;
            NetonUtils.SendNetonMsg(new NetonMsgChatInBattle(payload), talk => ret = Telnenex.SailCraft.Utils.Utils.LoadInt(talk.GetResponseMsg().GetPayloadHashtable(), "ret"));
            // Pumps the engine until the answer callback has set ret; the assertion fails if no
            // bact answer arrives in time.
            Assert.True(TestEngine.RunUntil(() => ret != 1), "bact answered");
            return ret;
        }

        [Fact]
        public void ParseChatInBattleData_GivesNothingForAnErrorStatus()
        {
            TestEngine.Init();
            // -116: the server's limit on chat in one battle.
            NetonMsgChatInBattlePush refused = new NetonMsgChatInBattlePush(Table("ret", -116, "msg", "too many"));
            // A push whose ret is an error status parses to null rather than to an empty entry.
            Assert.Null(UIUtils.ParseChatInBattleData(refused));
        }
    }
}
