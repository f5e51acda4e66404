using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Skill;
using UnityEngine;
using Xunit;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Online PVP: mach and the mchp push that loads the battle, a battle won by shots on every rival ship
    /// cell, and the battle rules (process queue, data version, round, cast lock, cell keys, the aim's cast onto the sea).
    /// </summary>
    public class OnlineBattleTests
    {
        static CastingParams Cast(int operationCount, long timestamp)
        {
            CastingParams cp = new CastingParams();
            cp.battleOperationCount = operationCount;
            cp.castingTimestamp = timestamp;
            return cp;
        }

        /// <summary>
        /// Logs in, sends mach, waits for the mchp push that loads the battle, then runs inBattle.
        /// </summary>
        static void InMatchedBattle(System.Action<TestServer> inBattle)
        {
            TestEngine.Init();
            sOperationCount = 0;
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                // The battle scene's room keeps the two players.
                new UnityEngine.GameObject("RoomMgr").AddComponent<RoomMgr>();
                Hashtable before = BattleProcess.Instance.DataTable;
                ServerPush.Instance.RegisterServerPushCallback();
                try
                {
                    Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                    payload.Add("type", "online");
                    payload.Add("medal", ShareData.Instance.LocalPlayer.MedalNum);
                    int match = -1;
                    NetonUtils.SendNetonMsg(new NetonMsgMatch(payload), talk => match = Telnenex.SailCraft.Utils.Utils.LoadInt(
                        Telnenex.SailCraft.Utils.Utils.LoadHashtable(talk.GetResponseMsg().GetPayloadHashtable(), "data"), "match"));
                    Assert.True(TestEngine.RunUntil(() => match >= 0), "mach answered");
                    Assert.Equal(0, match);

                    // The mchp push follows a second later with match 1 and the battle data.
                    Assert.True(TestEngine.RunUntil(() => BattleProcess.Instance.DataTable != before && BattleProcess.Instance.BattleInfo != null, 5), "mchp pushed");
                    inBattle(server);
                }
                finally
                {
                    ServerPush.Instance.UnRegisterServerPushCallback();
                }
            }
        }

        [Fact]
        public void Match_PushLoadsTheBattleWithTheLocalPlayerInTurn()
        {
            InMatchedBattle(server =>
            {
                BattleProcess battle = BattleProcess.Instance;
                Assert.StartsWith("battle", battle.GetBattleId());
                Assert.Equal(10001, battle.LocalPlayer.Uin);
                Assert.NotNull(battle.RivalPlayer);
                Assert.NotEqual(10001, battle.RivalPlayer.Uin);
                Assert.Equal(10001, battle.GetPlayerUinInTurn());
                Assert.InRange(battle.GetPlayerCurrentRoundTimeLeft(10001), 29, 30);
                Assert.Same(battle.RivalPlayer, battle.GetPlayer(12345));
            });
        }

        [Fact]
        public void ShotsOnEveryRivalShipCell_EndTheBattleWonWithTheWinnersMedals()
        {
            InMatchedBattle(server =>
            {
                // 290 medals: the win's 30 reach league 2's promotion line (300).
                server.Host.State.Info["medal"] = 290;
                // The rival's lineup (player_state.json players[0]): each shot as Commander.CastSpellRequest sends it.
                CastingParams cp = null;
                foreach (int[] cell in new[] { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 0, 2 }, new[] { 1, 2 }, new[] { 2, 2 }, new[] { 4, 4 }, new[] { 5, 4 }, new[] { 4, 5 }, new[] { 5, 5 } })
                {
                    Assert.True(cp == null || !cp.battleFinished, "the battle goes on until the last cell");
                    cp = Shot(1, cell[0], cell[1]);
                }

                // What the settlement reads: the finish, the result and the reward's medals.
                Assert.True(cp.battleFinished);
                Assert.Equal(1, cp.battleResult);
                Assert.Equal(30, cp.GetMyTurnData().reward.medal);
                // The rival's row carries its loss by the same rule (its 260 medals less 20).
                Assert.Equal(-20, cp.GetRivalTurnData().reward.medal);
                // The player's 1000 mineral fill GlobalConfig's mineral limit: the league's victory mineral is cut to 0.
                Assert.Equal(0, cp.GetMyTurnData().reward.mineral);
                Assert.True(cp.GetMyTurnData().reward.mineralGainReachLimit);
                // The promotion chest waits: pdot lights its dot.
                Assert.True(TestEngine.RunUntil(() => ShareData.Instance.LocalPlayer.GetDotStatus("league.promotionreward") == 1), "pdot pushed");
            });
        }

        /// <summary>The battle's operation count as the client has it before its next shot.</summary>
        static int sOperationCount;

        /// <summary>
        /// Sends a shot of the skill at the cell as Commander.CastSpellRequest sends it (the indicator's bottom-left)
        /// and gives the casting params of batt's answer; the rival's shot follows it, so the next shot's count is
        /// one past the answer's.
        /// </summary>
        static CastingParams Shot(int skillId, int col, int row)
        {
            CastingParams cp = null;
            NetonUtils.SendNetonMsg(new NetonMsgBattle(ShotPayload(skillId, col, row)), talk => cp = UIUtils.ConvertBattleMsgToCastingParams(talk.GetResponseMsg()));
            Assert.True(TestEngine.RunUntil(() => cp != null), "batt answered");
            sOperationCount = cp.battleOperationCount + 1;
            return cp;
        }

        static Hashtable ShotPayload(int skillId, int col, int row)
        {
            Hashtable shot = NetonUtils.CreatePayloadWithCommonParams();
            shot.Add("src", BattleProcess.Instance.LocalPlayer.Uin);
            shot.Add("rival", BattleProcess.Instance.RivalPlayer.Uin);
            shot.Add("skill_id", skillId);
            shot.Add("ship_id", 0);
            shot.Add("battle_id", BattleProcess.Instance.GetBattleId());
            shot.Add("target", new Hashtable { { "type", 1 }, { "pos", new CellInChessBoardIndex(col, row).ToHashtable() } });
            shot.Add("battle_operation_count", sOperationCount);
            return shot;
        }

        [Fact]
        public void AShotSentAgainWithItsStaleOperationCount_IsRefused_TheBattleGoesOnFromTheServersCount()
        {
            InMatchedBattle(server =>
            {
                // The first shot as the client's timed-out transaction left it (count 0), taken once.
                Hashtable stale = ShotPayload(1, 7, 0);
                Assert.Equal(1, Shot(1, 7, 0).battleOperationCount);
                // The player's turn again (the rival's shot was 2); the Timeout box's Retry sends the same payload.
                NetonTalk retry = null;
                NetonUtils.SendNetonMsg(new NetonMsgBattle(stale), talk => retry = talk);
                Assert.True(TestEngine.RunUntil(() => retry != null), "batt answered");
                Assert.Equal(-1, Telnenex.SailCraft.Utils.Utils.LoadInt(retry.GetResponseMsg().GetPayloadHashtable(), "ret"));
                // The next shot with the battle's count is its third operation.
                Assert.Equal(3, Shot(1, 7, 1).battleOperationCount);
            });
        }

        [Fact]
        public void ASalvoShot_HitsTheColumnOfItsHeightFromTheCellSent()
        {
            InMatchedBattle(server =>
            {
                // Skill 101's class1 is a salvo of height 3; the rival's ships hold 0,0 and 0,2, not 0,1.
                CastingParams cp = Shot(101, 0, 0);
                Assert.Equal(new[] { "0,0 EHit", "0,1 EMiss", "0,2 EHit" }, cp.skillChainList[0].hitTargetGridList.ConvertAll(
                    g => g.colIndexInChessboard + "," + g.rowIndexInChessboard + " " + g.status).ToArray());
                Assert.Equal(1, cp.skillCastCenterRowIndex); // the client's centre: the cell sent plus half the height
            });
        }

        [Fact]
        public void TheRivalsShots_EachAimAtACellNotYetHit()
        {
            InMatchedBattle(server =>
            {
                // Nine misses, each answered by the rival's salvo (skill 101, height 3) pushed two seconds later (batp).
                foreach (int[] cell in new[] { new[] { 7, 0 }, new[] { 7, 1 }, new[] { 7, 2 }, new[] { 7, 3 }, new[] { 7, 4 }, new[] { 7, 5 }, new[] { 7, 6 }, new[] { 7, 7 }, new[] { 6, 0 } })
                {
                    Shot(1, cell[0], cell[1]);
                }
                Assert.True(TestEngine.RunUntil(() => BattleProcess.Instance.PendingProcessCount == 9, 5), "the rival's shots pushed");
                var hit = new System.Collections.Generic.HashSet<string>();
                for (CastingParams cp = BattleProcess.Instance.DequeueProcess(); cp != null; cp = BattleProcess.Instance.DequeueProcess())
                {
                    // Each salvo covers cells not yet hit: the one it aims at, at least.
                    Assert.NotEmpty(cp.skillChainList[0].hitTargetGridList);
                    Assert.All(cp.skillChainList[0].hitTargetGridList, g => Assert.True(hit.Add(g.colIndexInChessboard + "," + g.rowIndexInChessboard)));
                }
            });
        }

        [Fact]
        public void EnqueueProcess_DequeuesByOperationCountThenTimestamp()
        {
            BattleProcessData data = new BattleProcessData();
            data.EnqueueProcess(Cast(3, 100));
            data.EnqueueProcess(Cast(2, 900));
            data.EnqueueProcess(Cast(2, 500));
            data.EnqueueProcess(Cast(1, 999));

            Assert.Equal(1, data.DequeueProcess().battleOperationCount);
            Assert.Equal(500, data.DequeueProcess().castingTimestamp);
            Assert.Equal(900, data.DequeueProcess().castingTimestamp);
            Assert.Equal(3, data.DequeueProcess().battleOperationCount);
            Assert.Null(data.DequeueProcess());
        }

        [Fact]
        public void Parse_LoadsNothingForADataVersionOtherThan1()
        {
            BattleProcessData data = new BattleProcessData();
            data.EnqueueProcess(Cast(1, 1));
            data.Parse(Table("scene_data_version", 2, "src_player", Table(), "rival_player", Table(), "battle_info", Table("battle_id", "b")));
            Assert.Null(data.SrcPlayer);
            Assert.Null(data.BattleInfo);
            Assert.Equal(0, data.PendingProcessCount);
        }

        [Fact]
        public void GetCurrentBattleRound_IsOneBeforeTurnData_ThenTheInTurnPlayersCount()
        {
            BattleInfo info = new BattleInfo(Table("whos_turn", 7));
            Assert.Equal(1, info.GetCurrentBattleRound());

            info.RefreshPlayerTurnData(new ArrayList { Table("uin", 8, "round_count", 9), Table("uin", 7, "round_count", 4) });
            Assert.Equal(4, info.GetCurrentBattleRound());
        }

        [Fact]
        public void CanCastSkillNow_TakesTheOneSlotUntilReset()
        {
            Commander.Instance.ResetCastingSkillNow();
            Assert.True(Commander.Instance.CanCastSkillNow(null));
            Assert.False(Commander.Instance.CanCastSkillNow(null));
            Commander.Instance.ResetCastingSkillNow();
            Assert.True(Commander.Instance.CanCastSkillNow(null));
            Commander.Instance.ResetCastingSkillNow();
        }

        [Fact]
        public void BattleStatus_LoadedAndAddedCellsShareOneKeyPerColumnAndRow()
        {
            BattleStatus status = new BattleStatus();
            status.LoadInfo(Table("gridstatus", new ArrayList { Table("x", 3, "y", 5, "hit", (int)EGridStatus.EHit) }, "shipstatus", new ArrayList()));
            Assert.Equal(EGridStatus.EHit, status.GetCellStatus(3, 5));
            Assert.Equal(EGridStatus.ENone, status.GetCellStatus(5, 3));

            // The same cell added again updates the loaded entry instead of adding a second one.
            status.AddHitGrid(new GridStatusInfo(3, 5, EGridStatus.EMiss));
            Assert.Equal(EGridStatus.EMiss, status.GetCellStatus(3, 5));
            Assert.Single(status.hitGridDict);
        }

        [Fact]
        public void EachLevelsCamera_CastsARivalCellsScreenPointBackOntoTheCell()
        {
            TestEngine.Init();
            GameObject main = new GameObject("Main Camera");
            main.tag = "MainCamera";
            main.AddComponent<Camera>();
            main.AddComponent<MainCamera>();
            AssetBundle bundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundles/battledefault.assetbundle");
            // Cell 1,3 of an 8x8 rival board, its centre at x = 4 + 0.75 (Playground.AdjustChessBoardSpawnPoints, ChessBoard.Init).
            Vector3 cell = new Vector3(4.75f - 3.5f + 1f, 0f, -3.5f + 3f);
            foreach (string level in new[] { "default", "ice", "desert", "ancient", "buddha", "lava" })
            {
                // The level's camera as Playground.LoadScene takes it; BattleState's drag phases cast the finger's point so.
                UIUtils.LoadSceneCamera(Camera.main, bundle.LoadAsset<GameObject>("prefab_level_" + level), "Camera");
                Vector3 sea;
                Assert.True(Telnenex.SailCraft.Utils.Utils.ScreenPointRaycastToSeaSurface(Camera.main.WorldToScreenPoint(cell), out sea), level);
                Assert.True(Vector3.Distance(cell, sea) < 0.01f, level);
            }
        }
    }
}
