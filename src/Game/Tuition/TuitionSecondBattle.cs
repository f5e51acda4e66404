/*
 * Runs the scripted second tutorial battle, from the guide's spoken intro through a fake battle
 * against a scripted rival to the settlement screen. Enter shows the intro dialog, its close
 * callback points the finger at the PVP button, and the button click loads a local JSON battle and
 * enters the battle scene. Once the battle scene calls StartTuition, each MoveToNextStep call
 * either highlights the rival cells worth hitting (local turn) or makes the rival fire at a chosen
 * local cell (rival turn). The battle ends when no rival ship is left: a result message is queued,
 * and Done defers finishing until the settlement screen is tapped.
 */
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.View;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class TuitionSecondBattle : TuitionInterface, TuitionBattleInterface
    {
        /// <summary>
        /// Hides the base key constant so this tutorial is registered and looked up under its own
        /// name.
        /// </summary>
        new public const string TKey = "SecondBattle";

        /// <summary>
        /// Step values: 1 and 2 are set directly by the intro and button hints, and MoveToNextStep
        /// then counts upward from 2 during the battle. 1000 marks the battle as finished and stops
        /// any more turns from being scripted.
        /// </summary>
        public const int TUITION_STEP_INIT = 0;
        public const int TUITION_STEP_GRIL_INTRODUCE = 1;
        public const int TUITION_STEP_SHOW_BATTLE_BUTTON = 2;
        public const int TUITION_STEP_BATTLE_END = 1000;
        /// <summary>
        /// Behavior id last reported to the SDK bridge and analytics; only 48 (intro closed) and 49
        /// (battle button tapped) are assigned.
        /// </summary>
        private int mBehaviorStep;

        //监视前进到下一步
        public Action onMoveToNextStep;

        //当前的引导步骤
        private int mCurrentTuitionStep = TUITION_STEP_INIT;
        /// <summary>
        /// Rival cells next to already-hit rival ship cells, rebuilt on every local turn and
        /// returned by StateEffectCellsToStop so the highlight effect can be removed.
        /// </summary>
        private List<ChessboardCell> mRivalChessboardPossibleCells = new List<ChessboardCell>();
        /// <summary>
        /// Local board cells that held a ship part when StartTuition ran; they are not rebuilt
        /// later, so the rival's targeting checks each cell's live GridUnit status instead.
        /// </summary>
        private List<ChessboardCell> mLocalPlayerTakenCells = new List<ChessboardCell>();
        /// <summary>
        /// Local board cells that were empty when StartTuition ran, used as miss targets for the
        /// rival.
        /// </summary>
        private List<ChessboardCell> mLocalPlayerIdleCells = new List<ChessboardCell>();

        public TuitionSecondBattle()
        {
        }

        /// <summary>
        /// Returns the hidden TKey, so the instance key and the constant always match.
        /// </summary>
        public override string key
        {
            get
            {
                return TuitionSecondBattle.TKey;
            }
        }

        //----------------------------------------------private func----------------------------------
        protected override void Enter()
        {

            // The base Enter runs before the intro so any setup it does is in place before the
            // first hint shows.
            base.Enter();
            mBehaviorStep = 0;
            // Enter only starts the intro; the rest of the flow is driven by UI callbacks and the
            // battle calling StartTuition.
            ShowGirlIntroduceHint();
        }

        //开始引导
        private void ShowGirlIntroduceHint()
        {
            // Setting step 1 makes IsInTuitionStage true from the intro onward.
            mCurrentTuitionStep = TUITION_STEP_GRIL_INTRODUCE;
            LoggerSingleton<AppLogger>.Info("ShowGirlIntroduceHint in TuitionSecondBattle, mCurrentTuitionStep: {0}", mCurrentTuitionStep);
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(
              moveType: UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight,
                animationName: "idle",
                content: MyLocalization.GetString("text_tuition_second_battle_girl_introduce_hint"),
                textFontSizeMax: false,
                callBack: () =>
                {
                    // The close callback reports step 48, closes the dialog, and only then moves
                    // on, so the button hint never shows while the dialog is still open.
                    mBehaviorStep = 48;
                    SDKBridge.Instance.OnEventTuitionSecondBattleBehavior(mBehaviorStep, "close_tips_another_battle");
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                    UICharacterAndDialogCtrl.Instance.Close();
                    ShowBattleButtonHint();
                }
                );
        }

        private void ShowBattleButtonHint()
        {
            // Step 2 is the value that MoveToNextStep later counts up from once the battle starts.
            mCurrentTuitionStep = TUITION_STEP_SHOW_BATTLE_BUTTON;
            LoggerSingleton<AppLogger>.Info("ShowBattleButtonHint in TuitionSecondBattle, mCurrentTuitionStep: {0}", mCurrentTuitionStep);
            // SetTarget must run first, because it creates the clone that ClonedObject returns;
            // forceTouch with a fully transparent mask makes the player tap the highlighted PVP
            // button.
            UIGuideMask.Instance.SetTarget(
                target: UITownHud.Instance.spritePVP.gameObject,
                relativePivot: UIGuideMask.FingerRelativePivot.BottomRight,
                offset: Vector3.zero,
                blackMaskAlpha: 0f,
                forceTouch: true
            );
            // The clone's click handlers are cleared before adding ours, so a tap on the
            // highlighted button runs only OnBattleButtonClick and not the button's normal
            // behaviour.
            UIButton uiButton = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();
            uiButton.onClick.Clear();
            EventDelegate.Callback callbackDelegate = OnBattleButtonClick;
            uiButton.onClick.Add(new EventDelegate(callbackDelegate));
        }

        private void OnBattleButtonClick()
        {
            // Reports behavior 49, then closes the guide mask before the scene change so the clone
            // does not stay on screen.
            mBehaviorStep = 49;
            SDKBridge.Instance.OnEventTuitionSecondBattleBehavior(mBehaviorStep, "tap_button_battle_first");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            //闭掉提示
            UIGuideMask.Instance.Close();
            //进入对战界面
            EnterBattleHud();
        }

        private void EnterBattleHud()
        {
            // Builds the whole battle from a local JSON asset instead of a server reply.
            LoggerSingleton<AppLogger>.Info("EnterBattleHud in TuitionSecondBattle");
            //初始化战斗数据
            TextAsset textAsset = Resources.Load<TextAsset>("Conf/second_battle");
            // The decoded root is expected to be a Hashtable; if the JSON decodes to something
            // else, the cast yields null and is passed on to Parse as it is.
            Hashtable battleInfo = UtilsJson.JsonDecode(textAsset.text) as Hashtable;
            //模拟收到服务器消息后的处理逻辑
            BattleProcess.Instance.Parse(battleInfo, 101, true);
            //更改玩家名称
            BattleProcess.Instance.LocalPlayer.Name = MyLocalization.GetString("text_tuition_local_player_name");
            // The players get localized tutorial names after Parse, so these overwrite whatever
            // names came from the JSON.
            BattleProcess.Instance.RivalPlayer.Name = MyLocalization.GetString("text_tuition_rival_player_name");
            BattleProcess.Instance.RivalPlayer.MyGuild.guildName = MyLocalization.GetString("text_tuition_rival_player_guild_name");
            // The tutorial battle data starts with whichever player Parse marked as in turn, so
            // CurrentInTurnPlayerUin is correct for the first HandleTuitionStep.
            TuitionBattleDataMgr.Instance.Init(BattleProcess.Instance.GetPlayerUinInTurn());
            //战斗场景预加载 -- 既然是引导战斗，要配置成引导加载，这样显示局内的奖励框时就有问题。。。
            UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Guide);
        }

        /// <summary>
        /// Never reports itself done by polling; completion goes only through Done, which waits for
        /// the settlement tap.
        /// </summary>
        protected override bool CheckDone()
        {
            return false;
        }

        /// <summary>
        /// Does not finish at once: it installs a one-shot hook that the settlement screen calls
        /// when the player taps to leave the battle.
        /// </summary>
        public override void Done()
        {
            UIBattleSettlementCtrl.OnTapToExitBattleInGuideState = () =>
            {
                // base.Done runs inside the hook, so the tutorial counts as finished only after
                // the settlement screen is dismissed.
                base.Done();
                LoggerSingleton<AppLogger>.Info("Fake local player basic info after second battle tuition");
                // Overwrites the shared local player profile with fixed post-battle values, since
                // no server answered this battle.
                ShareData.Instance.LocalPlayer.MedalNum = 120;
                ShareData.Instance.LocalPlayer.LeagueLevel = 2;
                ShareData.Instance.LocalPlayer.Mineral = 20;
                ShareData.Instance.LocalPlayer.Gold = 1010;
                // Listeners are told about the profile change only when any are attached.
                if (ShareData.Instance.LocalPlayer.OnUserInfoChanged != null)
                {
                    ShareData.Instance.LocalPlayer.OnUserInfoChanged();
                }
                // Clearing the static hook keeps a later guide-state exit from running this
                // tutorial's completion again.
                UIBattleSettlementCtrl.OnTapToExitBattleInGuideState = null;
            };
        }

        /// <summary>
        /// True only for steps 1 to 999, meaning from the intro until End sets step 1000.
        /// </summary>
        public bool IsInTuitionStage()
        {
            return mCurrentTuitionStep > TUITION_STEP_INIT && mCurrentTuitionStep < TUITION_STEP_BATTLE_END;
        }

        //获取玩家剩余存活的战船数量
        private int GetLocalPlayerLeftShipsCount()
        {
            // Survivors are the formation size minus ship entries marked dead; a ship with no
            // status entry counts as alive. For example, 5 ships with 2 dead entries leaves 3.
            int totalCount = BattleProcess.Instance.LocalPlayer.CurrentBattleFormation.ShipFormationList.Count;
            int destroyCount = 0;
            foreach (KeyValuePair<int, ShipStatus> kvp in BattleStatusMgr.Instance.LocalPlayerBattleStatus.shipStatusDict)
            {
                if (kvp.Value.dead)
                {
                    destroyCount++;
                }
            }
            return (totalCount - destroyCount);
        }

        //获取玩家命中格子的数量
        private int GetLocalPlayerHitGridsCount()
        {
            int hitGridCount = 0;
            // Counts only cells marked EHit in the local player's status; miss and other states
            // are ignored.
            foreach (KeyValuePair<string, GridStatusInfo> kvp in BattleStatusMgr.Instance.LocalPlayerBattleStatus.hitGridDict)
            {
                if (kvp.Value.status == EGridStatus.EHit)
                {
                    hitGridCount++;
                }
            }
            return hitGridCount;
        }

        //获取玩家未命中格子的数量
        private int GetLocalPlayerMissGridsCount()
        {
            int missGridCount = 0;
            // Same loop as the hit count, but it keeps only EMiss cells.
            foreach (KeyValuePair<string, GridStatusInfo> kvp in BattleStatusMgr.Instance.LocalPlayerBattleStatus.hitGridDict)
            {
                if (kvp.Value.status == EGridStatus.EMiss)
                {
                    missGridCount++;
                }
            }
            return missGridCount;
        }

        //获取对手剩余存活的战船数量
        private int GetRivalPlayerLeftShipsCount()
        {
            // Same method as the local count, applied to the rival's formation and status;
            // HandleTuitionStep ends the battle when this reaches 0.
            int totalCount = BattleProcess.Instance.RivalPlayer.CurrentBattleFormation.ShipFormationList.Count;
            int destroyCount = 0;
            foreach (KeyValuePair<int, ShipStatus> kvp in BattleStatusMgr.Instance.RivalPlayerBattleStatus.shipStatusDict)
            {
                if (kvp.Value.dead)
                {
                    destroyCount++;
                }
            }
            return (totalCount - destroyCount);
        }

        //获取对手命中格子的数量
        private int GetRivalPlayerHitGridsCount()
        {
            int hitGridCount = 0;
            foreach (KeyValuePair<string, GridStatusInfo> kvp in BattleStatusMgr.Instance.RivalPlayerBattleStatus.hitGridDict)
            {
                if (kvp.Value.status == EGridStatus.EHit)
                {
                    hitGridCount++;
                }
            }
            return hitGridCount;
        }

        //获取对手未命中格子的数量
        private int GetRivalPlayerMissGridsCount()
        {
            int missGridCount = 0;
            foreach (KeyValuePair<string, GridStatusInfo> kvp in BattleStatusMgr.Instance.RivalPlayerBattleStatus.hitGridDict)
            {
                if (kvp.Value.status == EGridStatus.EMiss)
                {
                    missGridCount++;
                }
            }
            return missGridCount;
        }

        /// <summary>
        /// Turns destroyed ships into 0 to 3 stars by whole-number percentage, rounded down: up to
        /// 10% gives 0, 11 to 49% gives 1, 50 to 99% gives 2 and 100% gives 3. For example, 3 of 5
        /// destroyed is 60%, so 2 stars; 1 of 10 is exactly 10%, so still 0 stars.
        /// </summary>
        private int GetStarCount(int destroyShipCounts, int totalShipsCount)
        {
            int destroyPercentage = Mathf.FloorToInt(100 * ((float)destroyShipCounts / (float)totalShipsCount));
            if (destroyPercentage > 10 && destroyPercentage < 50)
            {
                return 1;
            }
            else if (destroyPercentage >= 50 && destroyPercentage < 100)
            {
                return 2;
            }
            else if (destroyPercentage >= 100)
            {
                return 3;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds the final battle message that a server would send, with per-player statistics
        /// keyed by uin and marked as a finished battle with result 1. End enqueues it so the
        /// normal battle pipeline shows the settlement.
        /// </summary>
        public CastingParams MakeBattleResultParams()
        {
            CastingParams castingParams = new CastingParams();
            PlayerModel localPlayerModel = BattleProcess.Instance.LocalPlayer;
            PlayerModel rivalPlayerModel = BattleProcess.Instance.RivalPlayer;

            //战斗数据统计
            int localPlayerLeftShipsCount = GetLocalPlayerLeftShipsCount();
            int localPlayerTotalShipsCount = localPlayerModel.CurrentBattleFormation.ShipFormationList.Count;
            // Destroyed counts are derived from survivors, so they follow the same rule: ships
            // without a dead status entry are treated as alive.
            int localPlayerDestroyShipCount = localPlayerTotalShipsCount - localPlayerLeftShipsCount;
            int localPlayerHitGridsCount = GetLocalPlayerHitGridsCount();
            int localPlayerMissGridsCount = GetLocalPlayerMissGridsCount();
            int rivalPlayerLeftShipsCount = GetRivalPlayerLeftShipsCount();
            int rivalPlayerTotalShipsCount = rivalPlayerModel.CurrentBattleFormation.ShipFormationList.Count;
            int rivalPlayerDestroyShipCount = rivalPlayerTotalShipsCount - rivalPlayerLeftShipsCount;
            int rivalPlayerHitGridsCount = GetRivalPlayerHitGridsCount();
            int rivalPlayerMissGridsCount = GetRivalPlayerMissGridsCount();

            //设置对战统计 - local player
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = localPlayerModel.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            localPlayerTurnData.fleetHp = localPlayerModel.CurrentBattleFormation.FleetHP;
            localPlayerTurnData.battleShipsNum = localPlayerTotalShipsCount;
            localPlayerTurnData.leftBattleShipsNum = localPlayerLeftShipsCount;
            // The local player's entry takes its hit and miss numbers from the rival's battle
            // status, and the rival's entry takes them from the local status, so each player's
            // figures are those recorded on the other side.
            localPlayerTurnData.hitGridNum = rivalPlayerHitGridsCount;
            localPlayerTurnData.missGridNum = rivalPlayerMissGridsCount;
            // The hit rate is a whole percentage rounded down, and 0 when no shots were recorded,
            // which avoids dividing by zero. For example, 7 hits and 3 misses gives 700 / 10 = 70.
            int hitTargetTimes = localPlayerTurnData.hitGridNum + localPlayerTurnData.missGridNum;
            if (hitTargetTimes == 0)
            {
                localPlayerTurnData.hitRate = 0;
            }
            else
            {
                localPlayerTurnData.hitRate = Mathf.FloorToInt(localPlayerTurnData.hitGridNum * 100 / (float)hitTargetTimes);
            }
            // Stars come from how much of the opponent's fleet was destroyed, so the local
            // player's stars use the rival's losses.
            localPlayerTurnData.starNum = GetStarCount(rivalPlayerDestroyShipCount, rivalPlayerTotalShipsCount);
            // Only the local player gets the fixed reward and league change; the rival's entry
            // keeps the PlayerTurnData defaults.
            localPlayerTurnData.reward.medal = 60;
            localPlayerTurnData.reward.coin = 5;
            localPlayerTurnData.reward.mineral = 10;

            localPlayerTurnData.LeagueLevelChange = 2;
            localPlayerTurnData.maxComboInAllRound = TuitionBattleDataMgr.Instance.LocalPlayerMaxComboInOneRound;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);
            //设置对战统计 - rival player
            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = rivalPlayerModel.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            rivalPlayerTurnData.fleetHp = rivalPlayerModel.CurrentBattleFormation.FleetHP;
            rivalPlayerTurnData.battleShipsNum = rivalPlayerTotalShipsCount;
            rivalPlayerTurnData.leftBattleShipsNum = rivalPlayerLeftShipsCount;
            rivalPlayerTurnData.hitGridNum = localPlayerHitGridsCount;
            rivalPlayerTurnData.missGridNum = localPlayerMissGridsCount;
            hitTargetTimes = rivalPlayerTurnData.hitGridNum + rivalPlayerTurnData.missGridNum;
            if (hitTargetTimes == 0)
            {
                rivalPlayerTurnData.hitRate = 0;
            }
            else
            {
                rivalPlayerTurnData.hitRate = Mathf.FloorToInt(rivalPlayerTurnData.hitGridNum * 100 / (float)hitTargetTimes);
            }
            // The rival's stars come from the local player's losses, the mirror of the local
            // entry.
            rivalPlayerTurnData.starNum = GetStarCount(localPlayerDestroyShipCount, localPlayerTotalShipsCount);
            rivalPlayerTurnData.maxComboInAllRound = TuitionBattleDataMgr.Instance.RivalPlayerMaxComboInOneRound;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);
            castingParams.battleFinished = true;
            castingParams.battleResult = 1;

            // Caster, target, next-turn player and the default skill are filled like a normal push
            // so the message passes the same handling as a real skill result.
            castingParams.casterPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;
            castingParams.skillReleaseByShipId = 0;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            castingParams.battleId = TuitionBattleDataMgr.Instance.CurrentBattleId;
            return castingParams;
        }

        /// <summary>
        /// Always false, so a turn change alone never advances this tutorial; advancing goes only
        /// through MoveToNextStep.
        /// </summary>
        public bool MoveToNextAfterTurnChange()
        {
            return false;
        }

        /// <summary>
        /// Each call raises the step by one, notifies any listener, and then scripts the turn of
        /// whoever is now in turn.
        /// </summary>
        public void MoveToNextStep()
        {
            mCurrentTuitionStep++;
            if (onMoveToNextStep != null)
            {
                onMoveToNextStep();
            }
            LoggerSingleton<AppLogger>.Info("MoveToNextStep in TuitionSecondBattle, NextStep: {0}", mCurrentTuitionStep);
            HandleTuitionStep();
        }

        public void ReplayTuitionStep()
        {

        }

        /// <summary>
        /// Entry point from the battle scene: it snapshots the local board first, because the
        /// rival's targeting reads those lists. The full-screen event mask is disabled so the
        /// player can tap the board, and the first turn is then scripted.
        /// </summary>
        public void StartTuition()
        {
            InitLocalPlayerCellList();
            UIBattleHud.Instance.DisableFullScreenEventMask();
            MoveToNextStep();
        }

        /// <summary>
        /// Splits every non-null local cell into idle or taken by its taken status at this moment;
        /// cells with any other status are left out of both lists.
        /// </summary>
        private void InitLocalPlayerCellList()
        {
            mLocalPlayerIdleCells.Clear();
            mLocalPlayerTakenCells.Clear();
            PlayerModel localPlayerModel = BattleProcess.Instance.LocalPlayer;
            ChessBoard localChessboard = Playground.Instance.GetChessboard(localPlayerModel.Uin);
            for (int col = 0; col < localChessboard.Cols; col++)
            {
                for (int row = 0; row < localChessboard.Rows; row++)
                {
                    ChessboardCell cell = localChessboard.GetCell(col, row);
                    if (cell != null)
                    {
                        if (cell.takenStatus == ChessboardCellTakenStatus.Idle)
                        {
                            mLocalPlayerIdleCells.Add(cell);
                        }
                        else if (cell.takenStatus == ChessboardCellTakenStatus.Taken)
                        {
                            mLocalPlayerTakenCells.Add(cell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new array copy of the current highlight set, so callers cannot change the
        /// field through it.
        /// </summary>
        public ChessboardCell[] StateEffectCellsToStop()
        {
            return mRivalChessboardPossibleCells.ToArray();
        }

        //处理当前步骤剧本
        private void HandleTuitionStep()
        {
            // Acts only while the battle is in progress (step 1 to 999), on the player
            // TuitionBattleDataMgr reports as in turn; if that uin matches neither player, nothing
            // is scripted.
            PlayerModel localPlayerModel = BattleProcess.Instance.LocalPlayer;
            PlayerModel rivalPlayerModel = BattleProcess.Instance.RivalPlayer;
            if (mCurrentTuitionStep > TUITION_STEP_INIT && mCurrentTuitionStep < TUITION_STEP_BATTLE_END)
            {
                if (TuitionBattleDataMgr.Instance.CurrentInTurnPlayerUin == localPlayerModel.Uin)
                {
                    ShowRivalChessboardPossibleCellsHint();
                }
                else if (TuitionBattleDataMgr.Instance.CurrentInTurnPlayerUin == rivalPlayerModel.Uin)
                {
                    // The picked cell is used without a null check, and the picker can return null
                    // when no listed local cell is still active and idle.
                    ChessboardCell hitCell = RandomRivalPlayerHitLocalPlayerChessboardCell();
                    RivalPlayerCastSkill(hitCell.cellInChessBoardIndex.col, hitCell.cellInChessBoardIndex.row);
                }
            }
            // The end check runs after the turn is scripted, and the step test keeps End from
            // firing twice once step 1000 is set.
            int rivalPlayerLeftShipsCount = GetRivalPlayerLeftShipsCount();
            if (rivalPlayerLeftShipsCount == 0 && mCurrentTuitionStep < TUITION_STEP_BATTLE_END)
            {
                End();
            }
        }

        private void End()
        {
            // Setting step 1000 first stops HandleTuitionStep and IsInTuitionStage from treating
            // the battle as live while the result is processed.
            mCurrentTuitionStep = TUITION_STEP_BATTLE_END;
            CastingParams battleResult = MakeBattleResultParams();
            Commander.Instance.EnqueueBattleMsg(battleResult);

            // Elapsed time is the current timestamp minus the tutorial's start timestamp, reported
            // with the local round count as the tutorial win.
            float costSeconds = TimeUtils.GetTimeStamp() - mTuitionStartTimestamp;
            SDKBridge.Instance.OnEventTuitionSecondBattleWin(TuitionBattleDataMgr.Instance.LocalPlayerRoundCount, costSeconds);
        }

        /// <summary>
        /// Picks where the scripted rival shoots in three stages: first follow up next to an
        /// existing hit while the player still has more than 2 ships, then a random untouched cell,
        /// then the first usable cell found. It can return null if none of the recorded local cells
        /// is still active with an EIdle grid unit.
        /// </summary>
        private ChessboardCell RandomRivalPlayerHitLocalPlayerChessboardCell()
        {
            //[1] 看看玩家是否已经命中了他的船，集中攻击
            int localPlayerLeftShipsCount = GetLocalPlayerLeftShipsCount();

            PlayerModel localPlayerModel = BattleProcess.Instance.LocalPlayer;
            ChessBoard chessboard = Playground.Instance.GetChessboard(localPlayerModel.Uin);
            ChessboardCell targetCell = null;
            // Follow-up only happens while more than 2 local ships survive; with 2 or fewer left,
            // the rival stops chasing hit ships.
            if (localPlayerLeftShipsCount > 2)
            {
                List<ChessboardCell> hitCellList = new List<ChessboardCell>();
                for (int i = 0; i < mLocalPlayerTakenCells.Count; i++)
                {
                    ChessboardCell tmpCell = mLocalPlayerTakenCells[i];
                    if (tmpCell != null && tmpCell.cellGO.activeInHierarchy)
                    {
                        GridUnit unit = tmpCell.cellGO.GetComponent<GridUnit>();
                        if (unit != null && unit.status == EGridStatus.EHit)
                        {
                            hitCellList.Add(tmpCell);
                        }
                    }
                }
                if (hitCellList.Count > 0)
                {
                    // A random hit cell is chosen, and then a random neighbour of it that can
                    // still be hit; if that hit cell has no such neighbour, stage two runs even if
                    // other hit cells have free neighbours.
                    int hittedCellRandomIndex = UnityEngine.Random.Range(0, hitCellList.Count);
                    ChessboardCell hittedCell = hitCellList[hittedCellRandomIndex];

                    List<ChessboardCell> neighbouredCanHitCellsList = GetNeighbouredCanHitCells(chessboard, hittedCell);
                    if (neighbouredCanHitCellsList.Count > 0)
                    {
                        int neighbouredCellRandomIndex = UnityEngine.Random.Range(0, neighbouredCanHitCellsList.Count);
                        targetCell = neighbouredCanHitCellsList[neighbouredCellRandomIndex];
                    }
                }
            }
            //[2] 劣势下尽量选择没有击中的格子
            if (targetCell == null)
            {
                // Random.Range with int bounds returns 0 to 99, so values 51 to 99 choose the ship
                // cells: 49 chances in 100 to aim at a ship, otherwise at empty water.
                int rangeLimit = UnityEngine.Random.Range(0, 100);
                bool selectFromTakenCells = rangeLimit > 50;
                //剩余一艘船时，肯定选择idle级别的
                if (localPlayerLeftShipsCount == 1)
                {
                    // With one local ship left the rival always aims at originally empty cells, so
                    // it keeps missing and the player's last ship survives.
                    selectFromTakenCells = false;
                }
                List<ChessboardCell> targetCellList = new List<ChessboardCell>();
                // Only cells whose grid unit is still EIdle qualify, so a cell is never targeted
                // twice.
                if (selectFromTakenCells)
                {
                    for (int i = 0; i < mLocalPlayerTakenCells.Count; i++)
                    {
                        ChessboardCell tmpCell = mLocalPlayerTakenCells[i];
                        if (tmpCell != null && tmpCell.cellGO.activeInHierarchy)
                        {
                            GridUnit unit = tmpCell.cellGO.GetComponent<GridUnit>();
                            if (unit != null && unit.status == EGridStatus.EIdle)
                            {
                                targetCellList.Add(tmpCell);
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < mLocalPlayerIdleCells.Count; i++)
                    {
                        ChessboardCell tmpCell = mLocalPlayerIdleCells[i];
                        if (tmpCell != null && tmpCell.cellGO.activeInHierarchy)
                        {
                            GridUnit unit = tmpCell.cellGO.GetComponent<GridUnit>();
                            if (unit != null && unit.status == EGridStatus.EIdle)
                            {
                                targetCellList.Add(tmpCell);
                            }
                        }
                    }
                }
                if (targetCellList.Count > 0)
                {
                    int targetCellRandomIndex = UnityEngine.Random.Range(0, targetCellList.Count);
                    targetCell = targetCellList[targetCellRandomIndex];
                }
            }
            //[3] 如果还没有，那就只好来硬的了，随机获取一个
            if (targetCell == null)
            {
                // Last resort: the first untouched empty cell is taken in list order, with no
                // randomness.
                for (int i = 0; i < mLocalPlayerIdleCells.Count; i++)
                {
                    ChessboardCell tmpCell = mLocalPlayerIdleCells[i];
                    if (tmpCell != null && tmpCell.cellGO.activeInHierarchy)
                    {
                        GridUnit unit = tmpCell.cellGO.GetComponent<GridUnit>();
                        if (unit != null && unit.status == EGridStatus.EIdle)
                        {
                            targetCell = tmpCell;
                            break;
                        }
                    }
                }
                if (targetCell == null)
                {
                    // This loop has no break, so when several ship cells qualify the last one in
                    // list order wins.
                    for (int i = 0; i < mLocalPlayerTakenCells.Count; i++)
                    {
                        ChessboardCell tmpCell = mLocalPlayerTakenCells[i];
                        if (tmpCell != null && tmpCell.cellGO.activeInHierarchy)
                        {
                            GridUnit unit = tmpCell.cellGO.GetComponent<GridUnit>();
                            if (unit != null && unit.status == EGridStatus.EIdle)
                            {
                                targetCell = tmpCell;
                            }
                        }
                    }
                }
            }
            return targetCell;
        }

        //对手使用技能 -- 既然释放技能，相当于将一个发过来的消息数据加入到命令队列，有了消息数据，其他字段 ICommand 会去考虑
        private void RivalPlayerCastSkill(int hitCellCol, int hitCellRow)
        {
            // Builds the message a server would send for the rival's shot at the local board. Only
            // uins and round counts are filled in the turn data, and the shot is aimed at a single
            // cell, which is both the cast center and the bottom-left corner.
            CastingParams castingParams = new CastingParams();
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);
            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;
            castingParams.skillReleaseByShipId = 0;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            castingParams.skillCastCenterColIndex = hitCellCol;
            castingParams.skillCastCenterRowIndex = hitCellRow;
            castingParams.skillCastBottomLeftColIndex = hitCellCol;
            castingParams.skillCastBottomLeftRowIndex = hitCellRow;
            ChessBoard chessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);
            // The GridUnit at the target cell is looked up on the local board, which is where the
            // rival's shot lands.
            GridUnit selectedGridUnit = chessboard.GetCellTransform(hitCellCol, hitCellRow).GetComponent<GridUnit>();
            StShipSkill stShipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
            //对于各个步骤里预先计算好的数据对象，如果施放命令，将它放入消息队列也就消除了，尴尬的是每个步骤对于命令生成的时机又不一样，，，这次不再是回溯战斗，使用场景单一
            Commander.Instance.HandleCastingParamsInTuition(castingParams, selectedGridUnit, stShipSkill);
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }

        //提示玩家去点击的操作格子
        private void ShowRivalChessboardPossibleCellsHint()
        {
            // Rebuilds the highlight set from scratch each local turn: for every active rival ship
            // cell already marked EHit, its hittable side neighbours are added without duplicates.
            PlayerModel rivalPlayerModel = BattleProcess.Instance.RivalPlayer;
            ChessBoard chessboard = Playground.Instance.GetChessboard(rivalPlayerModel.Uin);
            mRivalChessboardPossibleCells.Clear();
            for (int col = 0; col < chessboard.Cols; col++)
            {
                for (int row = 0; row < chessboard.Rows; row++)
                {
                    ChessboardCell cell = chessboard.GetCell(col, row);
                    if (cell != null)
                    {
                        if (cell.takenStatus == ChessboardCellTakenStatus.Taken)
                        {
                            if (cell.cellGO.activeInHierarchy)
                            {
                                GridUnit unit = cell.cellGO.GetComponent<GridUnit>();
                                if (unit != null)
                                {
                                    if (unit.status == EGridStatus.EHit)
                                    {
                                        List<ChessboardCell> validCells = GetNeighbouredCanHitCells(chessboard, cell);
                                        for (int i = 0; i < validCells.Count; i++)
                                        {
                                            ChessboardCell validCell = validCells[i];
                                            if (!mRivalChessboardPossibleCells.Contains(validCell))
                                            {
                                                mRivalChessboardPossibleCells.Add(validCell);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            // The effect is placed even when the set is empty, so with no hit ship cells yet no
            // cell is highlighted.
            Playground.Instance.PlaceCellStateEffectOnChessBoard(rivalPlayerModel.Uin, false, mRivalChessboardPossibleCells.ToArray());
        }

        /// <summary>
        /// Checks the four side neighbours in the order west, east, north, south, with north as row
        /// plus one. Null cells and cells the board says cannot be hit are skipped, so the list
        /// holds 0 to 4 cells.
        /// </summary>
        private List<ChessboardCell> GetNeighbouredCanHitCells(ChessBoard chessboard, ChessboardCell cell)
        {
            List<ChessboardCell> results = new List<ChessboardCell>();
            ChessboardCell westCell = chessboard.GetCell(cell.cellInChessBoardIndex.col - 1, cell.cellInChessBoardIndex.row);
            ChessboardCell eastCell = chessboard.GetCell(cell.cellInChessBoardIndex.col + 1, cell.cellInChessBoardIndex.row);
            ChessboardCell northCell = chessboard.GetCell(cell.cellInChessBoardIndex.col, cell.cellInChessBoardIndex.row + 1);
            ChessboardCell southCell = chessboard.GetCell(cell.cellInChessBoardIndex.col, cell.cellInChessBoardIndex.row - 1);
            if (westCell != null && chessboard.CanCellBeHit(westCell.cellInChessBoardIndex.col, westCell.cellInChessBoardIndex.row))
            {
                results.Add(westCell);
            }
            if (eastCell != null && chessboard.CanCellBeHit(eastCell.cellInChessBoardIndex.col, eastCell.cellInChessBoardIndex.row))
            {
                results.Add(eastCell);
            }
            if (northCell != null && chessboard.CanCellBeHit(northCell.cellInChessBoardIndex.col, northCell.cellInChessBoardIndex.row))
            {
                results.Add(northCell);
            }
            if (southCell != null && chessboard.CanCellBeHit(southCell.cellInChessBoardIndex.col, southCell.cellInChessBoardIndex.row))
            {
                results.Add(southCell);
            }
            return results;
        }

        /// <summary>
        /// Points the guide finger at one rival cell and forces the player to tap it, through the
        /// same clone mechanism as the battle button hint.
        /// </summary>
        private void HintToHitRivalChessboardCell(int col, int row)
        {
            ChessBoard chessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            Transform cellRoot = chessboard.GetCellTransform(col, row);
            UIGuideMask.Instance.SetTarget(
                target: cellRoot.gameObject,
                relativePivot: UIGuideMask.FingerRelativePivot.BottomRight,
                offset: Vector3.zero,
                blackMaskAlpha: 0f,
                forceTouch: true
            );
            // The clone's GridUnit is read after SetTarget, because only then does ClonedObject
            // refer to the copy of this cell.
            GridUnit uiGridUnit = UIGuideMask.Instance.ClonedObject.GetComponent<GridUnit>();
            GridUnit gridUnit = cellRoot.GetComponent<GridUnit>();
            //先给UI引导填充必要的数据，以便放大的动画可以切换状态
            uiGridUnit.col = gridUnit.col;
            uiGridUnit.row = gridUnit.row;
            uiGridUnit.owner = gridUnit.owner;
            uiGridUnit.status = gridUnit.status;
        }
    }
}
