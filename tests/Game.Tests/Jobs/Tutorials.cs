/*
 * Tests TuitionMgr's bit mask of finished tutorials and the energy rules of the tutorial battle.
 * Each tutorial key with an index owns one bit. Syncing a key sets that bit and every lower one,
 * and sends nbgd only when the key's own bit was not already set. The battle test parses a stored
 * battle configuration, then drives TuitionBattleDataMgr round by round and checks energy, rounds
 * and combos.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    public class TutorialsTests
    {
        [Fact]
        public void SyncTuitionStateToServer_SetsLowerBitsAndSendsOnlyWhenItsOwnBitIsNew()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                server.Host.State.Info["newbie_guide"] = 4; // only TuitionOpenBox (bit 2)
                TestSession.Login();
                TuitionMgr tuition = TuitionMgr.Instance;
                Assert.True(tuition.CheckServerState(TuitionOpenBox.TKey));
                Assert.False(tuition.CheckServerState(TuitionSecondBattle.TKey));
                Assert.False(tuition.IsAllTuitionDone());
                // Before the PVP tutorial is done the common payload carries no core_src.
                Assert.False(NetonUtils.CreatePayloadWithCommonParams().ContainsKey("core_src"));

                tuition.SyncTuitionStateToServer(TuitionStartPVP.Tkey); // bit 4
                // Bit 4 with every lower bit set gives 16 + 8 + 4 + 2 + 1 = 31, up from the
                // server's 4.
                Assert.Equal(31u, tuition.tuitionState);
                Assert.True(TestEngine.RunUntil(() => server.Host.State.Get("newbie_guide") == 31), "nbgd 31 sent");
                // The client's resources go with every request once the PVP tutorial is done.
                Assert.True(NetonUtils.CreatePayloadWithCommonParams().ContainsKey("core_src"));

                // The server value is changed to 99 so that any send would show up as an
                // overwrite.
                server.Host.State.Info["newbie_guide"] = 99;
                tuition.SyncTuitionStateToServer(TuitionChangeBattleShip.Tkey); // bit 3, already set below bit 4
                TestEngine.RunUntil(() => false, 0.5);
                // It stays 99: bit 3 was already set by the previous sync, so nothing was sent.
                Assert.Equal(99, server.Host.State.Get("newbie_guide"));

                tuition.SyncTuitionStateToServer(TuitionMainQuest.Tkey); // bit 5
                // Adding bit 5 gives 31 + 32 = 63, all six bits, which makes IsAllTuitionDone
                // true.
                Assert.True(TestEngine.RunUntil(() => server.Host.State.Get("newbie_guide") == 63), "nbgd 63 sent");
                Assert.True(tuition.IsAllTuitionDone());
            }
        }

        [Fact]
        public void CheckServerState_BitPerTutorialIndex_KeysWithoutIndexNeverDone()
        {
            TestEngine.Init();
            new GameObject("GameStateMachine").AddComponent<GameStateMachine>();
            TuitionMgr tuition = TuitionMgr.Instance;
            // Bits 1 and 5 give 2 + 32 = 34: LeagueLevelUp and MainQuest read done, while
            // SecondBattle and StartPVP do not.
            tuition.SetTuitionState((1u << 1) | (1u << 5));
            Assert.True(tuition.CheckServerState(TuitionLeagueLevelUp.TKey));
            Assert.True(tuition.CheckServerState(TuitionMainQuest.Tkey));
            Assert.False(tuition.CheckServerState(TuitionSecondBattle.TKey));
            Assert.False(tuition.CheckServerState(TuitionStartPVP.Tkey));
            Assert.False(tuition.IsAllTuitionDone());

            tuition.SetTuitionState(63);
            Assert.True(tuition.IsAllTuitionDone());
            // Even with every bit set, SplashBattle and an unknown key read false, because neither
            // has a bit index.
            Assert.False(tuition.CheckServerState(TuitionSplashBattle.TKey));
            Assert.False(tuition.CheckServerState("NoSuchTuition"));
            // A key without a bit index sends nothing and changes nothing.
            tuition.SyncTuitionStateToServer(TuitionSplashBattle.TKey);
            Assert.Equal(63u, tuition.tuitionState);
        }

        [Fact]
        public void TuitionBattleData_EnergyRegensOnlyWhenTheTurnComesBack_CappedAt10_SkillCostFlooredAt0()
        {
            TestEngine.Init();
            TestStaticData.Load();
            new GameObject("RoomMgr").AddComponent<RoomMgr>();
            // The battle configuration is parsed with 101 as the local uin, and the battle id is
            // built from both players as "101_vs_102".
            BattleProcess.Instance.Parse((Hashtable)UtilsJson.JsonDecode(Resources.Load<TextAsset>("Conf/second_battle").text), 101, true);
            TuitionBattleDataMgr data = TuitionBattleDataMgr.Instance;
            // Init(101, 3) starts the local player with 3 energy, the value still held after the
            // first switch.
            data.Init(101, 3);
            Assert.Equal("101_vs_102", data.CurrentBattleId);

            data.PlayerComboInOneRound(101);
            data.PlayerComboInOneRound(101);
            // After this switch the local player's round count reads 2 and the energy stays at 3.
            data.SwitchRound(); // to the rival: no regen
            Assert.Equal(102, data.CurrentInTurnPlayerUin);
            Assert.Equal(2, data.LocalPlayerRoundCount);
            Assert.Equal(3, data.LocalPlayerCurrentEnergy);
            // The combo count restarts at 1 in the new round, while the recorded maximum stays 2.
            Assert.Equal(1, data.PlayerComboInOneRound(101)); // combos restart each round, the maximum stays
            Assert.Equal(2, data.LocalPlayerMaxComboInOneRound);

            data.SwitchRound(); // back to the local player: +4
            Assert.Equal(101, data.CurrentInTurnPlayerUin);
            Assert.Equal(2, data.RivalPlayerRoundCount);
            // Energy goes 3 + 4 = 7 when the turn comes back to the local player.
            Assert.Equal(7, data.LocalPlayerCurrentEnergy);
            data.SwitchRound();
            data.SwitchRound();
            // Two more switches bring the turn back once more: 7 + 4 = 11, capped at 10.
            Assert.Equal(10, data.LocalPlayerCurrentEnergy);

            data.LocalPlayerCostEnergyToCastSkill(new StShipSkill { skillId = 1 }); // the default skill is free
            Assert.Equal(10, data.LocalPlayerCurrentEnergy);
            data.LocalPlayerCostEnergyToCastSkill(new StShipSkill { skillId = 301 }); // costs 4
            // Skill 301 costs 4: 10 − 4 = 6.
            Assert.Equal(6, data.LocalPlayerCurrentEnergy);
            data.LocalPlayerCostEnergyToCastSkill(new StShipSkill { skillId = 301 });
            data.LocalPlayerCostEnergyToCastSkill(new StShipSkill { skillId = 301 });
            // 6 − 4 = 2, and the next cast floors 2 − 4 at 0 instead of going negative.
            Assert.Equal(0, data.LocalPlayerCurrentEnergy);
        }
    }
}
