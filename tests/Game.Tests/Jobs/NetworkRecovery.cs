/*
 * Checks how the client recovers its network state. A lastbattle entry in the login answer loads
 * into BattleStatusMgr, and resetting that manager clears it. After a dropped link, a reconnect
 * sends rcon, picks up the new session id and the user info, and resends the requests queued while
 * offline. A third test checks that the two buttons of UIMessageBox each run their own callback.
 * The first two tests edit the TestServer's Host.State before the client asks for it, so the
 * answers carry the edited values.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;
using Xunit;

namespace Game.Tests.Jobs
{
    public class NetworkRecoveryTests
    {
        [Fact]
        public void Login_LoadsTheLastOngoingBattle_ResetClearsIt()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                // Set before Login so the login answer carries it; the asserts below show that
                // type 2 loads as BattleType.Friend.
                server.Host.State.Root["lastbattle"] = new Hashtable { { "type", 2 }, { "battle_id", "b9" }, { "initiator", 40004 } };
                TestSession.Login();
                BattleStatusMgr status = BattleProcess.Instance.StatusMgr;
                Assert.Equal(BattleType.Friend, status.GetLastOngingBattleType());
                Assert.Equal("b9", status.GetLastOngoingBattleId());
                Assert.Equal(40004, status.GetLastOngoingBattleInitiatorPlayerUin());

                // After the reset the three getters give None, an empty string and 0, which is
                // what a player with no ongoing battle reads.
                status.ResetOngoingBattleData();
                Assert.Equal(BattleType.None, status.GetLastOngingBattleType());
                Assert.Equal(string.Empty, status.GetLastOngoingBattleId());
                Assert.Equal(0, status.GetLastOngoingBattleInitiatorPlayerUin());
            }
        }

        [Fact]
        public void Reconnect_SendsRcon_TakesTheNewSessionAndUserInfo_ResendsRequestsMadeOffline()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                string oldSession = NetonConfig.CurrentSessionId;
                // The wait for IsConnected to go false makes sure the requests below are made
                // while offline.
                NetonMgr.Instance.Disconnect();
                Assert.True(TestEngine.RunUntil(() => !NetonClient.Instance.IsConnected), "disconnected");

                bool listed = false;
                // Cleared so that the count of 2 at the end can only come from the mission list
                // resent after the reconnect.
                MissionData.Instance.Clear();
                MissionData.Instance.RequestMissionData(() => listed = true);
                NetonTalk resent = null;
                // Server state changed while the client is offline: battle b7 exists for the
                // playback request, and gold becomes 7777 so the user info taken on rcon can be
                // told apart from the login's.
                server.Host.State.Root["battles"] = new Hashtable { { "b7", new Hashtable() } };
                Commander.Instance.RequestPlaybackData("b7", talk => resent = talk, null);
                server.Host.State.Info["gold"] = 7777;
                // A request that timed out behind a timed-out login: the dump before a reconnect drops only the login.
                NetonTalk listedAgain = null;
                NetonTalk timedOut = new NetonTalk(new NetonMsgMissionList(NetonUtils.CreatePayloadWithCommonParams()));
                timedOut.Timeout = 10f;
                timedOut._onResponseDelegate = talk => listedAgain = talk;
                MELVITIA.Neton.Neton.Instance.EnqueueTalkToTimedoutQueue(new NetonTalkTimeoutActionPair(new NetonTalk(new NetonMsgLogin(new Hashtable())), null, null));
                MELVITIA.Neton.Neton.Instance.EnqueueTalkToTimedoutQueue(new NetonTalkTimeoutActionPair(timedOut, null, null));
                MELVITIA.Neton.Neton.Instance.DumpTimedoutTalkQueueToPendingQueue();
                // A condition that is never true just runs the engine for 0.3 seconds; listed
                // still false shows nothing went out before the reconnect.
                TestEngine.RunUntil(() => false, 0.3);
                Assert.False(listed);
                // A reconnect answer handled after the link dropped again: the resend returns and the requests stay queued.
                Assert.True(System.Threading.Tasks.Task.Run(() => MELVITIA.Neton.Neton.Instance.ResendPendingTalksAfterReconnect()).Wait(5000), "the resend returned");

                // What NetonMgr.OnNetonReconnect does once the link is back for a logged-in player (ManualReconnect first
                // shows UIReconnecting, whose prefab the engine stand-in doesn't load).
                NetonMgr.Instance.Connect(connected => { if (connected) NetonUtils.SendReconnectRequest(); });
                // One wait covers all three callbacks, so it passes only once every queued request
                // has been answered.
                Assert.True(TestEngine.RunUntil(() => listed && resent != null && listedAgain != null, 15), "rcon answered and the queued dtls, btpb and timed-out mission list resent");
                // The resent playback request carries the session id from rcon, not the one it was
                // queued with.
                Assert.Equal(NetonConfig.CurrentSessionId, resent.GetRequestMsg().GetPayloadHashtable()["sessionid"]);
                Assert.NotEqual(oldSession, NetonConfig.CurrentSessionId);
                Assert.False(string.IsNullOrEmpty(NetonConfig.CurrentSessionId));
                Assert.Equal(7777, ShareData.Instance.LocalPlayer.Gold);
                // Both values come from server state set while offline, so they prove the answers
                // arrived after the reconnect.
                Assert.Equal(2, MissionData.Instance.GetMissionList().Count);
            }
        }

        [Fact]
        public void MessageBoxView_ATapOnTheLeftOrRightButtonRunsThatSidesCallback()
        {
            TestEngine.Init();
            Game.Tests.StartPath.BootScene.UIRoot();
            // The view as the game loads it, with the designer's bindings; Show swaps the two callbacks.
            UIMessageBox box = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>("UIPrefabs/menu/UIMessageBox")).GetComponent<UIMessageBox>();
            string tapped = null;
            // The left label is checked first, so that a tap on the left button can be matched to
            // the text shown on it.
            box.ShowWithTwoButtons("Alert", "Leave without saving?", "Leave", "Done", () => tapped = "Leave", () => tapped = "Done");
            Assert.Equal("Leave", box.labelButtonLeft.text);
            box.buttonLeftTrans.GetComponent<UIButton>().OnClick();
            Assert.Equal("Leave", tapped);
            box.buttonRightTrans.GetComponent<UIButton>().OnClick();
            Assert.Equal("Done", tapped);
        }
    }
}
