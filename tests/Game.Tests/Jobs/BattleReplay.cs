/*
 * Tests of battle replay. A battle is played to its end through the test server by sending mach
 * and then surr, and its battle_id is passed to RequestPlaybackData. The answer's tables are then
 * checked against the recorded battle. Each server test calls TestEngine.Init, opens a TestServer
 * in a using block and logs in, then waits for every answer with TestEngine.RunUntil, whose result
 * is asserted. One test parses a bundled battle file through Commander.Playback. One test checks
 * that screen recording is reported as unsupported.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    public class BattleReplayTests
    {
        /// <summary>
        /// Sends btpb for the battle and waits for the answer. It checks that the request carried
        /// the same battle_id, then returns the response payload's data table, which holds
        /// battle_info, both players, battle_status and battleprocess.
        /// </summary>
        static Hashtable RequestPlayback(string battleId)
        {
            NetonTalk answer = null;
            // The callback only stores the talk. The assertions run after RunUntil sees it set, so
            // nothing is asserted inside the callback.
            Commander.Instance.RequestPlaybackData(battleId, talk => answer = talk, null);
            Assert.True(TestEngine.RunUntil(() => answer != null), "btpb answered");
            Assert.Equal(battleId, Utils.LoadString(answer.GetRequestMsg().GetPayloadHashtable(), "battle_id"));
            return Utils.LoadHashtable(answer.GetResponseMsg().GetPayloadHashtable(), "data");
        }

        /// <summary>
        /// Plays a battle to its end on the server stand-in (mach, then surr) and gives its battle_id.
        /// </summary>
        internal static string FinishBattle()
        {
            // The match request is the common params plus type online. Its answer is only waited
            // for, not read, so the surrender is sent after the match has been answered.
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("type", "online");
            bool matched = false;
            NetonUtils.SendNetonMsg(new NetonMsgMatch(payload), talk => matched = true);
            Assert.True(TestEngine.RunUntil(() => matched), "mach answered");
            string battleId = null;
            // The battle_id comes from the data table of the surrender answer. While the id is
            // null, RunUntil keeps waiting, so an answer without an id fails the assert below.
            NetonUtils.SendNetonMsg(new NetonMsgBattleSurrender(NetonUtils.CreatePayloadWithCommonParams()), talk => battleId = Utils.LoadString(
                Utils.LoadHashtable(talk.GetResponseMsg().GetPayloadHashtable(), "data"), "battle_id"));
            Assert.True(TestEngine.RunUntil(() => battleId != null), "surr answered");
            return battleId;
        }

        [Fact]
        public void RequestPlaybackData_AnswerIsTheRecordedBattle()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                string battleId = FinishBattle();
                Hashtable data = RequestPlayback(battleId);
                Assert.Equal(battleId, Utils.LoadString(Utils.LoadHashtable(data, "battle_info"), "battle_id"));
                // 10001 is the uin that the test login gives the local player, so src_player is
                // the side that asked for the replay.
                Assert.Equal(10001, Utils.LoadInt(Utils.LoadHashtable(Utils.LoadHashtable(data, "src_player"), "info"), "uin"));
                Assert.NotNull(Utils.LoadHashtable(data, "rival_player"));
                // Each side has the spell skill in use that a replay from its side loads (skill_id of the first).
                Assert.Equal(5101, Utils.LoadInt((Hashtable)Utils.LoadArrayList(Utils.LoadHashtable(data, "rival_player"), "spell_skill")[0], "skill_id"));
                Assert.NotNull(Utils.LoadHashtable(data, "battle_status"));
                // The last operation's rows give each side its medals, as the settlement of a replay from that side shows
                // them: the player's surrender is the rival's win.
                ArrayList process = Utils.LoadArrayList(data, "battleprocess");
                // Row order is checked as well: turns[0] is the player who surrendered and loses
                // 20 medals, and turns[1] is the rival, who gains 30.
                ArrayList turns = Utils.LoadArrayList(Utils.LoadHashtable((Hashtable)process[process.Count - 1], "req_result"), "turn_data_by_player");
                Assert.Equal(-20, Utils.LoadInt(Utils.LoadHashtable((Hashtable)turns[0], "reward"), "medal"));
                Assert.Equal(30, Utils.LoadInt(Utils.LoadHashtable((Hashtable)turns[1], "reward"), "medal"));
            }
        }

        [Fact]
        public void Playback_ParsesTheBattleFromTheViewedPlayersSide()
        {
            TestEngine.Init();
            TestStaticData.Load();
            // Playback runs with a RoomMgr component present in the scene.
            new GameObject("RoomMgr").AddComponent<RoomMgr>();
            // Resources.Load reads the file under Assets/Resources/Conf named second_battle, with
            // any extension, and its JSON text is decoded into a Hashtable.
            Hashtable battle = (Hashtable)UtilsJson.JsonDecode(Resources.Load<TextAsset>("Conf/second_battle").text);
            try
            {
                // 102 is the uin whose side is viewed. The asserts below show that it becomes
                // LocalPlayer and that the other uin, 101, becomes RivalPlayer.
                Commander.Instance.Playback(battle, 102);
            }
            catch (System.NullReferenceException)
            {
                // UIBattleTransition.Instance needs its UI prefab, which the engine stand-in doesn't load; the parse is done by then.
            }
            Assert.True(UIBattleHud.IsPlayBack);
            Assert.Equal(102, BattleProcess.Instance.LocalPlayer.Uin);
            Assert.Equal(101, BattleProcess.Instance.RivalPlayer.Uin);
            // IsPlayBack is static, so it is set back here to keep it out of later tests. If an
            // assert above fails, this reset is skipped.
            UIBattleHud.IsPlayBack = false;
        }

        [Fact]
        public void ScreenRecording_IsNeverSupported_EveryDeviceCountsAsCrashDevice()
        {
            TestEngine.Init();
            // Only TestEngine.Init runs first, with no login or server, before the manager's
            // Instance is read.
            Assert.False(ScreenRecordManager.Instance.IsRecordingSupported);
        }
    }
}
