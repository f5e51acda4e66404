/*
 * Checks the main-quest flow against a local test server: fetching the current quest, replacing it
 * through a server push, and claiming a quest whose successor starts with a cool-down. It also
 * covers how MainQuestItem.Parse reads a quest table and counts a cool-down down. JobPush lets a
 * test make the server push a message at a chosen moment. The parse test loads static data itself,
 * without a server, so that condition types can be looked up.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.MainQuest;
using GameServerStandIn;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Sends a push {ret 0, status 0, data} from the server stand-in to every connected client, as the server does
    /// after an answer.
    /// </summary>
    internal static class JobPush
    {
        public static void Send(TestServer server, NetonMsg push, Hashtable data)
        {
            // The push goes out through the test server's host, so the client receives it as it
            // would any server push.
            server.Host.Push(push, data);
        }
    }

    public class MainQuestTests
    {
        [Fact]
        public void RequestCurrentQuest_FillsTheQuest_MainQuestPushReplacesItAndNotifies()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // Without the client's push handlers registered, the quest push sent later would
                // not reach the controller.
                ServerPush.Instance.RegisterServerPushCallback();
                MainQuestDataCtrl ctrl = ShareData.Instance.LocalPlayer.MainQuestDataCrtl;
                bool answered = false;
                ctrl.RequestCurrentQuest(() => answered = true);
                Assert.True(TestEngine.RunUntil(() => answered), "mmin answered");

                // In the default state quest 1 is completed but its reward is not yet claimed.
                MainQuestItem quest = ctrl.CurrentQuest;
                Assert.Equal(1, quest.ProtypeId);
                Assert.True(quest.Completed);
                Assert.False(quest.RewardClaimed);
                Assert.Equal(1, quest.QuestConditionProgressDict[1].Progress);
                Assert.Equal(1, quest.PrimaryDisplayCondition.Id);

                int notified = 0;
                // The counter is subscribed before the push is sent, so the wait can see the event
                // raised by handling it.
                ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged += () => notified++;
                // The keys, including recieve_reward, are spelled as the quest table uses them;
                // progress is keyed by condition id as a string.
                var next = new Hashtable
                {
                    { "mission_id", 2 }, { "mission_finish", 0 }, { "recieve_reward", 0 },
                    { "mission_progress_data", new Hashtable { { "2", new Hashtable { { "target", 1 }, { "progress", 0 } } } } },
                };
                JobPush.Send(server, new NetonMsgMainQuestPush(), new Hashtable { { "main_mission", next } });
                Assert.True(TestEngine.RunUntil(() => notified == 1), "pumm handled");
                Assert.Equal(2, ctrl.CurrentQuest.ProtypeId);
                Assert.False(ctrl.CurrentQuest.Completed);
            }
        }

        [Fact]
        public void ClaimMainQuest_NextQuestWaitsItsCoolDown_FinishedOnceTheSecondsHavePassed()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // The claim is sent as a raw message instead of through the controller. The next
                // quest is then parsed from data.main_mission in the reply.
                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("main_mission_id", 1);
                MainQuestItem next = null;
                NetonUtils.SendNetonMsg(new NetonMsgClaimMainQuest(payload), talk => next = MainQuestItem.Parse(Telnenex.SailCraft.Utils.Utils.LoadHashtable(
                    Telnenex.SailCraft.Utils.Utils.LoadHashtable(talk.GetResponseMsg().GetPayloadHashtable(), "data"), "main_mission")));
                Assert.True(TestEngine.RunUntil(() => next != null), "rmmr answered");
                Assert.Equal(2, next.ProtypeId);
                Assert.False(next.Completed);
                // Condition 2 is a cool-down of the state's main_quest_cooldowns: 60 s, just begun.
                Assert.Equal(60, next.QuestConditionProgressDict[2].Target);
                // The range allows for up to two seconds passing between the server starting the
                // cool-down and the reply being parsed.
                Assert.InRange(next.QuestConditionProgressDict[2].LeftTimeInSeconds, 58, 60);

                Hashtable quest = (Hashtable)server.Host.State.Root["main_quest"];
                // Moving begin_time 61 s back in the server's state ends the 60 s cool-down
                // without waiting. The refetched quest is completed and reports progress 60, its
                // target, although 61 s have passed.
                quest["begin_time"] = PlayerState.Now() - 61;
                MainQuestDataCtrl ctrl = ShareData.Instance.LocalPlayer.MainQuestDataCrtl;
                bool answered = false;
                ctrl.RequestCurrentQuest(() => answered = true);
                Assert.True(TestEngine.RunUntil(() => answered), "mmin answered");
                Assert.True(ctrl.CurrentQuest.Completed);
                Assert.Equal(60, ctrl.CurrentQuest.QuestConditionProgressDict[2].Progress);
            }
        }

        [Fact]
        public void Parse_NullOrNoMissionIdGivesNull_CoolDownConditionCountsDownFromProgress_PrimaryIsFirstUnmet()
        {
            TestEngine.Init();
            // Parse looks up condition types in static data, so the tables are loaded here.
            TestStaticData.Load();
            Assert.Null(MainQuestItem.Parse(null));
            // A table without mission_id gives null even when other keys are present.
            Assert.Null(MainQuestItem.Parse(new Hashtable { { "mission_finish", 1 } }));

            MainQuestItem quest = MainQuestItem.Parse(new Hashtable
            {
                { "mission_id", 1 }, { "mission_finish", 0 }, { "recieve_reward", 1 },
                { "mission_progress_data", new Hashtable { { "1", new Hashtable { { "target", 60 }, { "progress", 20 } } } } },
            });
            Assert.False(quest.Completed);
            Assert.True(quest.RewardClaimed);
            QuestConditionProgress progress = quest.QuestConditionProgressDict[1];
            Assert.Equal(60, progress.Target);
            // Condition 1 is a cool-down: 60 s to wait, 20 already passed.
            Assert.InRange(progress.LeftTimeInSeconds, 39, 40);
            Assert.Equal(1, quest.PrimaryDisplayCondition.Id);

            // A finished cool-down never goes below zero.
            MainQuestItem done = MainQuestItem.Parse(new Hashtable
            {
                { "mission_id", 1 },
                { "mission_progress_data", new Hashtable { { "1", new Hashtable { { "target", 60 }, { "progress", 90 } } } } },
            });
            // With 90 s passed against a 60 s target, 0 is left instead of -30.
            Assert.Equal(0, done.QuestConditionProgressDict[1].LeftTimeInSeconds);
        }
    }
}
