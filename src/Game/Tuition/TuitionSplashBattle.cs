/*
 * Runs a scripted tutorial battle as a fixed sequence of TuitionStep values, from a welcome dialog
 * through guided shots on fixed cells to a final result message. Enter loads the battle from a
 * bundled JSON resource and pushes a GuideState. StartTuition then calls MoveToNextStep, which
 * bumps mCurrentStep by one, fires and clears any pending onMoveToNextStep hook, and lets
 * HandleTuitionStep run the handler for the new step. Each handler either advances itself from a
 * tween, coroutine, popup or dialog callback, or waits for the public MoveToNextStep to be called
 * again. Rival turns are hand-built CastingParams queued on Commander, and progress is reported to
 * SDKBridge and analytics through mBehaviorStep, a counter separate from the step enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Skill.Indicator;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Game.View;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Tuition
{
    /// <summary>
    /// 过场战斗教学
    /// </summary>
    public class TuitionSplashBattle : TuitionInterface, TuitionBattleInterface
    {
#region TuitionStep
        /// <summary>
        /// Steps run strictly in numeric order, because MoveToNextStep adds one to the current
        /// value. Inserting, removing or renumbering a member shifts every later step and changes
        /// what the switches in HandleTuitionStep and StateEffectCellsToStop run. It also changes
        /// the test in MoveToNextAfterTurnChange and the Init/End bounds used by IsInTuitionStage.
        /// Init (0) has no handler and is the state before StartTuition; End (38) queues the result
        /// message.
        /// </summary>
        public enum TuitionStep
        {
            Init = 0,
            ShowGirlWelcome = 1,
            LocalPlayerShipsMoveIn = 2,
            PlaceLocalPlayerCellsAndShips = 3,
            ShowLocalPlayerShipsHint = 4,

            /// <summary>
            /// Steps 5 to 8 repeat the local-side introduction for the rival board, except that the
            /// rival ships are not shown again after their move-in.
            /// </summary>
            TweenCameraToRivalChessboard = 5,
            RivalPlayerShipsMoveIn = 6,
            PlaceRivalCellsHideShips = 7,
            ShowRivalPlayerShipsHint = 8,

            /// <summary>
            /// From here on, the ShowLocalPlayer...Hit steps each guide one tap on a fixed rival
            /// cell and do not call MoveToNextStep themselves; the dialog and popup steps in
            /// between do.
            /// </summary>
            ShowLocalPlayerFirstCellHitHint = 9,
            ShowLocalPlayerFirstHitToContinueHint = 10,
            ShowLocalPlayerFirstHitNeighbouringGridsHint = 11,
            ShowLocalPlayerThirdHitHint = 12,
            ShowLocalPlayerMissToChangeTurnHint = 13,

            /// <summary>
            /// Rival turns at 14, 16, 28 and 29 are hand-built CastingParams messages; their
            /// handlers only hand the message to Commander and queue it.
            /// </summary>
            RivalPlayerFirstHitWithSalvo = 14,
            ShowRivalPlayerFirstHitDestroyLocalPlayerShipHint = 15,
            RivalPlayerSecondHitMissWithDefaultSkill = 16,
            ShowLocalPlayerCastSkillHint = 17,
            ShowLocalPlayerCastSalvoSkillHint = 18,
            ShowLocalPlayerFireToCastSalvoSkillHint = 19,

            ShowLocalPlayerFifthHitHint = 20,
            ShowLocalPlayerDestroyedRivalPlayerShipHint = 21,

            /// <summary>
            /// Steps 22 to 24 chain by taps on cloned buttons and by a tween completion, not by
            /// popup callbacks.
            /// </summary>
            ShowLocalPlayerCastSpellSkillHint = 22,
            ShowLocalPlayerMoveSpellSkillIndicatorHint = 23,
            ShowLocalPlayerFireToCastSpellSkillHint = 24,

            ShowLocalPlayerSeventhHitHint = 25,
            ShowLocalPlayerEighthHitHint = 26,
            ShowLocalPlayerNinthHitToMissHint = 27,
            RivalPlayerThirdHitWithCriticalHint = 28,
            RivalPlayerFourthHitWithDefaultSkillMissHint = 29,

            /// <summary>
            /// Steps 30 to 36 lead the player across row 0 and then row 4 of the rival board.
            /// </summary>
            ShowLocalPlayerLastTwoShipsFirstHitHint = 30,
            ShowLocalPlayerLastTwoShipsFirstHitToContinueHint = 31,
            ShowLocalPlayerLastTwoShipsSecondHitToContinueHint = 32,
            ShowRivalPlayerLeftOneShipHint = 33,
            ShowLocalPlayerLastShipFirstHitHint = 34,
            ShowLocalPlayerLastShipFirstHitToContinueHint = 35,
            ShowLocalPlayerLastShipLastChanceToHitHint = 36,
            ShowLocalPlayerWinHint = 37,
            End = 38,
        }
#endregion

        /// <summary>
        /// Last behaviour number reported to SDKBridge and analytics. It runs from 1 to 27 and is
        /// separate from TuitionStep: several steps report nothing, and for example
        /// ShowLocalPlayerFirstCellHitHint (step 9) reports behaviour 4. Each report sets this
        /// field first and then sends the same value to both receivers.
        /// </summary>
        private int mBehaviorStep = 0;
        /// <summary>
        /// One-shot hook run by MoveToNextStep after the step number is increased and before the
        /// new step's handler. Shot steps store a delegate here that nulls the field and then
        /// reports the finished shot, so the report fires exactly when that step is left. Because
        /// the hook clears itself before the new handler runs, the hook the new handler stores is
        /// not wiped out.
        /// </summary>
        public System.Action onMoveToNextStep;
        
        /// <summary>
        /// Exposes TKey as this tutorial's key to the base class.
        /// </summary>
        public override string key
        {
            get
            {
                return TKey;
            }
        }

        public const string TKey = "SplashBattle";
        /// <summary>
        /// Current position in TuitionStep; starts at Init because the field defaults to 0. Read by
        /// HandleTuitionStep, StateEffectCellsToStop, MoveToNextAfterTurnChange and
        /// IsInTuitionStage, and written only by MoveToNextStep.
        /// </summary>
        TuitionStep mCurrentStep;
        /// <summary>
        /// Holds the four corner markers made by ShowChessboardIndicatorsHint, indexed 0
        /// bottom-left, 1 top-left, 2 top-right, 3 bottom-right. Only the latest set is kept, so
        /// each Show must be followed by HideChessboardIndicatorsHint before the next Show, as the
        /// local and rival ship hints do; otherwise the earlier markers lose their references and
        /// remain in the scene.
        /// </summary>
        private GameObject[] mChessboardIndicators = new GameObject[4];

        /// <summary>
        /// Completion is tied to the first-launch setting, not to mCurrentStep: the tutorial counts
        /// as done whenever SettingsData says this is not the first open, even if the steps never
        /// reached End.
        /// </summary>
        public override bool IsDone
        {
            get
            {
                return SettingsData.Instance.IsFirstTimeOpen == false;
            }
        }

        /// <summary>
        /// Same test as IsDone, as an explicit branch: false while IsFirstTimeOpen is set, true
        /// otherwise.
        /// </summary>
        protected override bool CheckDone()
        {
            if (SettingsData.Instance.IsFirstTimeOpen)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Defers the base completion. Instead of finishing now, it stores a callback on
        /// UIBattleSettlementCtrl's static OnTapToExitBattleInGuideState hook, so base.Done runs
        /// only when that hook is invoked. The callback clears the hook right after, so a second
        /// invocation finds nothing to run. Calling Done twice before the tap just replaces the
        /// stored callback.
        /// </summary>
        public override void Done()
        {
            UIBattleSettlementCtrl.OnTapToExitBattleInGuideState = () =>
            {
                base.Done();
                UIBattleSettlementCtrl.OnTapToExitBattleInGuideState = null;
            };
        }

        /// <summary>
        /// Runs the base entry logic first, then builds the tutorial battle. StartTuition is a
        /// separate public call, so entering alone starts no tutorial step.
        /// </summary>
        protected override void Enter()
        {
            base.Enter();

            EnterBattleHud();
        }

        /// <summary>
        /// Handles the GuideState's sub-state switches. It checks the state machine's current state
        /// rather than the sender, and only when that is a GuideState does it unsubscribe and fade
        /// the splash to the home town. If another state is on top, the handler stays subscribed
        /// and runs again on the next switch. The subState argument is not inspected.
        /// </summary>
        private void OnGuideStateSubStateSwitched(GameState.GameState.SubState subState)
        {
            if (GameStateMachine.Instance.Current != null
                && GameStateMachine.Instance.Current is GuideState)
            {
                GuideState guideState = GameStateMachine.Instance.Current as GuideState;
                // Unsubscribing before fading makes the fade a one-time action even if the guide
                // state keeps switching sub-states.
                guideState.OnSubStateSwitched -= OnGuideStateSubStateSwitched;

                // UISplash may already be gone; the null check skips only the fade, and the
                // unsubscribe above has already happened.
                if (UISplash.Instance != null)
                {
                    UISplash.Instance.FadeOutToShowHomeTown();
                }
            }
        }

        /// <summary>
        /// Builds the tutorial battle from bundled data: the JSON resource feeds BattleProcess, the
        /// tutorial data manager is seeded with whoever is in turn, and a GuideState is pushed to
        /// run the battle.
        /// </summary>
        private void EnterBattleHud()
        {
            LoggerSingleton<AppLogger>.Info("EnterBattleHud in TuitionSplashBattle");

            // Resources.Load returns null when Conf/splash_battle is not a TextAsset under a
            // Resources folder, and reading .text then throws. The decoded root must also be a
            // JSON object, since the as-cast yields null for anything else.
            TextAsset textAsset = UnityEngine.Resources.Load<TextAsset>("Conf/splash_battle");
            Hashtable baseLineData = UtilsJson.JsonDecode(textAsset.text) as Hashtable;

            // Feeds the decoded table into the BattleProcess singleton; the lines below read
            // LocalPlayer and RivalPlayer, so they must follow this call.
            BattleProcess.Instance.Parse(baseLineData, 101, true);
            // Assigned after Parse, so any names that came with the parsed data are replaced by
            // localized strings, including the rival guild name.
            BattleProcess.Instance.LocalPlayer.Name = MyLocalization.GetString("text_tuition_local_player_name");
            BattleProcess.Instance.RivalPlayer.Name = MyLocalization.GetString("text_tuition_rival_player_name");
            BattleProcess.Instance.RivalPlayer.MyGuild.guildName = MyLocalization.GetString("text_tuition_rival_player_guild_name");

            // Seeds the tutorial data manager with the uin BattleProcess reports as in turn after
            // Parse. The round counts, operation counts and battle id read later by the scripted
            // casts and the result message come from this manager.
            TuitionBattleDataMgr.Instance.Init(BattleProcess.Instance.GetPlayerUinInTurn(), 0);

            // NOTE: 使用GuideState引导至战斗结束
            GuideState guideState = new GuideState();
            // Subscribing before Push means any sub-state switch raised once the state is on the
            // machine reaches the handler.
            guideState.OnSubStateSwitched += OnGuideStateSubStateSwitched;

            GameStateMachine.Instance.Push(guideState);       // 进入Guide状态
        }

        /// <summary>
        /// Points the guide mask and its finger at one rival cell, addressed by column then row
        /// like every GetCellTransform call here. SetTarget leaves a clone in
        /// UIGuideMask.ClonedObject, and the clone's GridUnit is then given the real cell's col,
        /// row, owner and status. Anything that reads the tapped clone therefore sees the same cell
        /// as the original.
        /// </summary>
        private void HintToHitRivalChessboardCell(int col, int row)
        {
            // Show indicator to player
            ChessBoard rivalChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            Transform cellTransform = rivalChessboard.GetCellTransform(col, row);

            // SetTarget must run first: ClonedObject is read right after it, and the copied fields
            // go onto that object.
            UIGuideMask.Instance.SetTarget(cellTransform.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            GridUnit clonedGridUnit = UIGuideMask.Instance.ClonedObject.GetComponent<GridUnit>();
            GridUnit targetGridUnit = cellTransform.GetComponent<GridUnit>();
            {
                clonedGridUnit.col = targetGridUnit.col;
                clonedGridUnit.row = targetGridUnit.row;
                clonedGridUnit.owner = targetGridUnit.owner;
                clonedGridUnit.status = targetGridUnit.status;
            }
        }

        /// <summary>
        /// Public entry that begins the scripted steps. The full-screen event mask goes up first,
        /// then MoveToNextStep moves from Init to ShowGirlWelcome. Calling this again later does
        /// not restart; it only advances one more step, since MoveToNextStep only increments.
        /// </summary>
        public void StartTuition()
        {
            // 禁止点击，nguiCamera等
            UIBattleHud.Instance.EnableFullScreenEventMask();

            MoveToNextStep();
        }

        /// <summary>
        /// Step 1: shows the guide character moving in from the left with the welcome text. The
        /// dialog callback reports behaviour 1, closes the dialog and advances to
        /// LocalPlayerShipsMoveIn; nothing advances until that callback runs.
        /// </summary>
        private void ShowGirlWelcome()
        {
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight
                                                                     , "idle"
                                                                     , MyLocalization.GetString("text_tuition_splash_battle_welcome")
                , delegate {
                mBehaviorStep = 1;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_welcome");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                UICharacterAndDialogCtrl.Instance.Close();
                MoveToNextStep();
            });
        }

        /// <summary>
        /// Step 2, run as a coroutine hosted on Playground like every coroutine in this class. The
        /// 1.0 s wait matches the 1.0 s camera tween, so the ships only start moving once the
        /// camera has arrived; change both together. The step then advances through a callback
        /// chain: 1.5 s move-in, a 0.6 s hold, a 0.3 s hide, then MoveToNextStep, about 3.4 s after
        /// the step starts.
        /// </summary>
        private IEnumerator LocalPlayerShipsMoveIn()
        {
            // 1. Tween Camera To Hover
            Commander.Instance.TweenCameraToLookAtChessboardCenter(BattleProcess.Instance.LocalPlayerUin, 1.0f);

            // 2. Wait for a while when tweening camera to hover
            yield return new WaitForSeconds(1.0f);

            // 3. Tween ShipFormation From Outside
            Playground.Instance.DoLocalPlayerShipMoving(1.5f, OnLocalPlayerShipsMoveInCompleted);
        }

        /// <summary>
        /// Runs from the move-in completion callback and starts the hold-and-hide coroutine on
        /// Playground. Unity stops coroutines when their host is disabled or destroyed, and in that
        /// case this step never advances.
        /// </summary>
        private void OnLocalPlayerShipsMoveInCompleted()
        {
            //  4. Start WaitLocalPlayerShipsToDisappearRoutine
            Playground.Instance.StartCoroutine(WaitLocalPlayerShipsToDisappearRoutine(0.6f));
        }

        /// <summary>
        /// Holds the formation on screen for stayDuration seconds, then hides it over 0.3 s. Only
        /// the hide callback advances to PlaceLocalPlayerCellsAndShips, so if that callback never
        /// runs, the tutorial stays on this step.
        /// </summary>
        private IEnumerator WaitLocalPlayerShipsToDisappearRoutine(float stayDuration)
        {
            // 5. Wait for a while when Ship Formation is stay
            yield return new WaitForSeconds(stayDuration);

            // 6. Call functions when Ship Formation disappear
            Playground.Instance.DoFormationShipDisappear(BattleProcess.Instance.LocalPlayer.Uin, delegate
            {
                // 7. Next Step
                MoveToNextStep();
            }, 0.3f);
        }

        /// <summary>
        /// Step 3: creates the local board, then fades in cells and ships together, each over 0.3
        /// s, and slides the skill panels in. Only the ship-appear callback advances. The cell fade
        /// and panel tween have no callbacks, so their completion does not gate the next step.
        /// </summary>
        private void PlaceLocalPlayerCellsAndShips()
        {
            // 1. Set LocalPlayerCell to Valid, Show -> create LocalPlayerCell / GridCell
            Playground.Instance.PlaceLocalPlayerCellsAndShips();

            // 2. CellsAppear for LocalPlayer
            Playground.Instance.DoChessboardCellAppear(BattleProcess.Instance.LocalPlayer.Uin, 0.3f, null);

            // 3. LocalPlayer Battle ShipsAppear
            Playground.Instance.DoFormationShipAppear(BattleProcess.Instance.LocalPlayer.Uin, delegate
            {
                // The installation refresh runs before MoveToNextStep, so it has happened by the
                // time ShowLocalPlayerShipsHint starts.
                Playground.Instance.RefreshSetInstallationObjectsStatus(BattleProcess.Instance.LocalPlayer.Uin, true);
                MoveToNextStep();
            }, 0.3f);

            // 4. Show UI for LocalPlayer
            UIBattleHud.Instance.TweenActiveAndSpellSkillsPanelMoveIn(null);
        }

        /// <summary>
        /// Step 4: puts corner markers around the local board and anchors the popup 80 units above
        /// the top-right cell, found as (Cols - 1, Rows - 1); on a 5 by 5 board that is (4, 4). The
        /// popup callback reports behaviour 2, destroys the markers and advances, which frees the
        /// indicator array for the rival board hint in step 8.
        /// </summary>
        private void ShowLocalPlayerShipsHint()
        {
            ShowChessboardIndicatorsHint(BattleProcess.Instance.LocalPlayerUin);

            ChessBoard chessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayerUin);

            Transform centerCellTransform = chessboard.GetCenterCellTransform();
            Transform topRightCellTransform = chessboard.GetCellTransform(chessboard.Cols - 1, chessboard.Rows - 1);

            string message = MyLocalization.GetString("text_tuition_splash_battle_show_local_battle_ships");
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                message,
                                                                topRightCellTransform,
                                                                Vector3.up * 80,
                                                                RelativePivot.Top,
                                                                false,
                                                                delegate
                                                                {
                    mBehaviorStep = 2;
                    SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_my_ships");
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                    HideChessboardIndicatorsHint();
                    MoveToNextStep();
                                                                }, true);
        }

        /// <summary>
        /// Step 5: turns the camera to the rival board. The 0.3 s wait equals the 0.3 s tween, so
        /// the step advances as the camera arrives.
        /// </summary>
        private IEnumerator TweenCameraToRivalChessboard()
        {
            // 1. Tween Camera To Rival Cells
            Commander.Instance.TweenCameraToLookAtChessboardCenter(BattleProcess.Instance.RivalPlayer.Uin, 0.3f);

            // 2. Wait For Tween Camera Completed
            yield return new WaitForSeconds(0.3f);

            MoveToNextStep();
        }

        /// <summary>
        /// Step 6: same move-in pattern and timings as the local side, chained through the rival
        /// callbacks below.
        /// </summary>
        private void RivalPlayerShipsMoveIn()
        {
            // 1. Tween ShipFormation From Outside
            Playground.Instance.DoRivalPlayerShipMoving(1.5f, OnRivalPlayerShipsMoveInCompleted);
        }

        /// <summary>
        /// Called when the rival move-in tween completes; starts the 0.6 s hold on Playground.
        /// </summary>
        private void OnRivalPlayerShipsMoveInCompleted()
        {
            // 2. Start WaitRivalPlayerShipsToDisappearRoutine
            Playground.Instance.StartCoroutine(WaitRivalPlayerShipsToDisappearRoutine(0.6f));
        }

        /// <summary>
        /// After the hold and a 0.3 s hide, advances to PlaceRivalCellsHideShips. The rival
        /// formation is not shown again, since the next step reveals only cells.
        /// </summary>
        private IEnumerator WaitRivalPlayerShipsToDisappearRoutine(float stayDuration)
        {
            // 3. Wait for a while when Ship Formation is stay
            yield return new WaitForSeconds(stayDuration);

            // 4. Call functions when Ship Formation disappear
            Playground.Instance.DoFormationShipDisappear(BattleProcess.Instance.RivalPlayer.Uin, delegate
            {
                // 5. Next Step
                MoveToNextStep();
            }, 0.3f);
        }

        /// <summary>
        /// Step 7 (PlaceRivalCellsHideShips): creates the rival board and fades in only its cells.
        /// No ship-appear call is made, so the rival ships stay out of sight. Here the cell-appear
        /// callback is what advances, unlike the local side where the ship callback does, and the
        /// rival info panel tweens in without gating the step.
        /// </summary>
        private void PlaceRivalCellsAndShips()
        {
            // 1. Set RivalPlayerCell to Valid, Show -> create RivalPlayerCell / GridCell
            Playground.Instance.PlaceRivalPlayerCellsAndShips();

            // 2. CellsAppear for RivalPlayer
            Playground.Instance.DoChessboardCellAppear(BattleProcess.Instance.RivalPlayer.Uin, 0.3f, OnPlaceRivalCellsAndShipsCompleted);

            // 3. Show UI for RivalPlayer
            UIBattleHud.Instance.TweenRivalInfoPanelMoveIn(null);
        }

        /// <summary>
        /// Completion target for the rival cell fade-in; it exists only to advance.
        /// </summary>
        private void OnPlaceRivalCellsAndShipsCompleted()
        {
            MoveToNextStep();
        }

        /// <summary>
        /// Step 8: corner markers around the rival board and a popup on rival cell (0, 2), offset
        /// 40 up and 30 right. The callback reports behaviour 3, removes the markers and advances
        /// to the first guided shot.
        /// </summary>
        private void ShowRivalPlayerShipsHint()
        {
            ShowChessboardIndicatorsHint(BattleProcess.Instance.RivalPlayer.Uin);

            ChessBoard chessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            Transform leftTopCellTransform = chessboard.GetCellTransform(0, 2);

            string message = MyLocalization.GetString("text_tuition_splash_battle_show_rival_battle_ships");
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                message,
                                                                leftTopCellTransform,
                                                                Vector3.up * 40 + Vector3.right * 30,
                                                                RelativePivot.Right,
                                                                false,
                                                                delegate
                                                                {
                    mBehaviorStep = 3;
                    SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_enemy_ships");
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                    HideChessboardIndicatorsHint();
                    MoveToNextStep();
                                                                }, true);
        }

#region Destory an enemy ship with first cell

        /// <summary>
        /// Step 9, a coroutine: starts the battle turn in the HUD, then puts a popup and the guide
        /// finger on rival cell (1, 3). The popup callback only reports behaviour 4 and does not
        /// advance. The step moves on only when the public MoveToNextStep is called again.
        /// </summary>
        private IEnumerator ShowLocalPlayerFirstCellHitHint()
        {
            // Start First Turn
            UIBattleHud.Instance.StartBattle();

            // Delay between starting the battle and showing the first hint; the popup and finger
            // appear only after it ends.
            yield return new WaitForSeconds(3.2f);

            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            Transform rivalCell_1_3 = rivalPlayerChessboard.GetCellTransform(1, 3);
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                MyLocalization.GetString("text_tuition_splash_battle_destroy_rival_battle_ships_to_win"),
                                                                rivalCell_1_3,
                                                                Vector3.right * 60,
                                                                RelativePivot.Right,
                                                                false,
                                                                delegate
                                                                {
                    mBehaviorStep = 4;
                    SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_1");
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(4);
                                                                });

            HintToHitRivalChessboardCell(1, 3);
        }

        /// <summary>
        /// Step 10: a dialog telling the player to keep firing after a hit. Unlike the shot steps,
        /// its callback reports behaviour 5 and advances by itself.
        /// </summary>
        private void ShowLocalPlayerFirstHitToContinueHint()
        {
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight
                                                                     , "idle"
                                                                     , MyLocalization.GetString("text_tuition_splash_battle_hit_to_continue"), delegate {
                 mBehaviorStep = 5;
                 SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_hit_continue");
                 TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                UICharacterAndDialogCtrl.Instance.Close();
                MoveToNextStep();
            });
        }

        /// <summary>
        /// Step 11: marks the four orthogonal neighbours of the first hit at (1, 3), which are (0,
        /// 3), (2, 3), (1, 4) and (1, 2), then points the popup and finger at (1, 2). These four
        /// cells are what StateEffectCellsToStop returns for this step. The popup callback only
        /// reports behaviour 6; advancing comes from outside.
        /// </summary>
        private void ShowLocalPlayerFirstHitNeighbouringGridsHint()
        {
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            ChessboardCell cell_1_3 = rivalPlayerChessboard.GetCell(1, 3);
            ChessboardCell cell_0_3 = rivalPlayerChessboard.GetCell(0, 3);
            ChessboardCell cell_2_3 = rivalPlayerChessboard.GetCell(2, 3);
            ChessboardCell cell_1_4 = rivalPlayerChessboard.GetCell(1, 4);
            ChessboardCell cell_1_2 = rivalPlayerChessboard.GetCell(1, 2);

            // Show the neighbour grids
            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , new ChessboardCell[] { cell_0_3, cell_2_3, cell_1_4, cell_1_2 }
                                                                );

            // Indicator to neighbour grids
            Transform neighbourGridTransform = rivalPlayerChessboard.GetCellTransform(1, 2);
            // Popup offset (60, -10, 0) puts it right of and slightly below cell (1, 2), with the
            // right pivot.
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                MyLocalization.GetString("text_tuition_splash_battle_show_four_neighbouring_grids"),
                                                                neighbourGridTransform,
                                                                new Vector3(60, -10, 0),
                                                                RelativePivot.Right,
                                                                false,
                                                                delegate
                                                                {
                    mBehaviorStep = 6;
                    SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_2");
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

                                                                });

            HintToHitRivalChessboardCell(1, 2);
        }

        /// <summary>
        /// Step 12: marks (1, 1) plus the remaining candidates (1, 4), (2, 2), (2, 3) and (0, 3),
        /// and guides the tap to (1, 1), the cell the next step's popup calls a miss.
        /// StateEffectCellsToStop returns the same five cells while this step is current.
        /// MoveToNextAfterTurnChange returns false only at this step, because the next one is
        /// ShowLocalPlayerMissToChangeTurnHint.
        /// </summary>
        private void ShowLocalPlayerThirdHitHint()
        {
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            ChessboardCell cell_1_2 = rivalPlayerChessboard.GetCell(1, 2);
            ChessboardCell cell_1_1 = rivalPlayerChessboard.GetCell(1, 1);
            ChessboardCell cell_1_4 = rivalPlayerChessboard.GetCell(1, 4);
            ChessboardCell cell_2_2 = rivalPlayerChessboard.GetCell(2, 2);
            ChessboardCell cell_2_3 = rivalPlayerChessboard.GetCell(2, 3);
            ChessboardCell cell_0_3 = rivalPlayerChessboard.GetCell(0, 3);

            List<ChessboardCell> regularCells = new List<ChessboardCell>();
            regularCells.Add(cell_1_1); // Center
            regularCells.Add(cell_1_4); regularCells.Add(cell_2_2); regularCells.Add(cell_2_3); regularCells.Add(cell_0_3);

            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , regularCells.ToArray()
                                                                );

            HintToHitRivalChessboardCell(1, 1);
            // The shot's report is deferred to the next MoveToNextStep; the delegate nulls the
            // field before reporting behaviour 7, so it fires once.
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 7;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_3");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 13: holds the HUD's automatic turn change while the miss popup is open. The
        /// callback resumes it before advancing, so the rival's scripted turn only begins after the
        /// popup callback runs. Keep the skip and resume calls paired.
        /// </summary>
        private void ShowLocalPlayerMissToChangeTurnHint()
        {
            UIBattleHud.Instance.SkipChangeTurnInPlayUsersTurn();
            ChessBoard rivalChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            Transform miss_1_1 = rivalChessboard.GetCellTransform(1, 1);
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                MyLocalization.GetString("text_tuition_splash_battle_miss_to_change_turn"),
                                                                miss_1_1,
                                                                Vector3.right * 60,
                                                                RelativePivot.Right,
                                                                false,
                                                                 delegate
                                                                 {
                     mBehaviorStep = 8;
                     SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_miss");
                     TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                     UIBattleHud.Instance.ResumeChanageTurnAfterPlayUsersTurn();
                     MoveToNextStep();
                                                                 }, true);
        }

        /// <summary>
        /// Step 14: plays a rival turn by hand. Both PlayerTurnData entries carry only the uin and
        /// the round count from the tutorial data manager. The message names the rival as caster,
        /// the local player as target and the rival as the player in turn next, with skill 104001
        /// from ship 100103. The handler does not advance; a later MoveToNextStep call moves on.
        /// </summary>
        private void RivalPlayerFirstHitWithSalvo()
        {
            CastingParams castingParams = new CastingParams();
            // 1. Add PlayerTurnData
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            // Dictionary.Add throws on a duplicate key, so the two players' uins must differ; the
            // same holds for every CastingParams built in this class.
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);

            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);

            // 2. Add Replay Data
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            castingParams.skillId = 104001;
            castingParams.skillReleaseByShipId = 100103;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            {
                // The cast is centred on local cell (0, 3) with its bottom-left corner at (0, 2),
                // so the area begins one row below the centre; desGrid below uses the centre cell.
                castingParams.skillCastCenterColIndex = 0;
                castingParams.skillCastCenterRowIndex = 3;
                castingParams.skillCastBottomLeftColIndex = 0;
                castingParams.skillCastBottomLeftRowIndex = 2;

                ChessBoard localChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);

                GridUnit desGrid = localChessboard.GetCellTransform(0, 3).GetComponent<GridUnit>();
                StShipSkill bombCannonShipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
                // Commander's tuition handler receives the params, the centre GridUnit and a skill
                // built from skillId and ship id, and the same CastingParams instance is then
                // queued as a battle message.
                Commander.Instance.HandleCastingParamsInTuition(castingParams, desGrid, bombCannonShipSkill);
            }

            // 3. Add BattleMsgQueue
            Commander.Instance.EnqueueBattleMsg(castingParams);

        }

        /// <summary>
        /// Step 15: dialog with the dismay pose after the rival's hit; the callback reports
        /// behaviour 9, closes and advances to the rival's second shot.
        /// </summary>
        private void ShowRivalPlayerFirstHitDestroyLocalPlayerShipHint()
        {
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight
                                                                     , "dismay"
                                                                     , MyLocalization.GetString("text_tuition_splash_battle_sinking_battle_ship")
                                                                     , delegate {
                 mBehaviorStep = 9;
                 SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_hit_by_enemy");
                 TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                UICharacterAndDialogCtrl.Instance.Close();
                MoveToNextStep();
            });
        }

        /// <summary>
        /// Step 16: the second scripted rival shot, with Skill.DEFAULT_SKILL_ID and ship id 0.
        /// Centre and bottom-left are both (3, 3), so the area is that one local cell. It is built
        /// like the first rival shot and, like it, is advanced by an outside MoveToNextStep.
        /// </summary>
        private void RivalPlayerSecondHitMissWithDefaultSkill()
        {
            CastingParams castingParams = new CastingParams();
            // 1. Add PlayerTurnData
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);

            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);

            // 2. Add Replay Data
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            castingParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;             // Default Skill
            castingParams.skillReleaseByShipId = 0;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            {
                castingParams.skillCastCenterColIndex = 3;
                castingParams.skillCastCenterRowIndex = 3;
                castingParams.skillCastBottomLeftColIndex = 3;
                castingParams.skillCastBottomLeftRowIndex = 3;

                ChessBoard localChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);
                GridUnit desGrid = localChessboard.GetCellTransform(3, 3).GetComponent<GridUnit>();
                StShipSkill defaultShipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
                Commander.Instance.HandleCastingParamsInTuition(castingParams, desGrid, defaultShipSkill);
            }

            // 3. Add BattleMsgQueue
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }

        // Hint the player that a skill can be cast now
        private void ShowLocalPlayerCastSkillHint()
        {
            // Step 17: dialog announcing that a skill can be cast; the callback reports behaviour
            // 10 and advances to the salvo card hint.
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight
                                                                     , "idle"
                                                                     , MyLocalization.GetString("text_tuition_splash_battle_hint_to_cast_skill"), delegate {
                 mBehaviorStep = 10;
                 SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_energy_enough");
                 TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                UICharacterAndDialogCtrl.Instance.Close();
                MoveToNextStep();
            });
        }

        //  Hint the salvo skill available now
        private void ShowLocalPlayerCastSalvoSkillHint()
        {
            // 1. Place Cell Effect OnChessBoard
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            // Step 18 marks these four rival cells, the same set StateEffectCellsToStop returns
            // once step 19 is current.
            ChessboardCell cell_0_3 = rivalPlayerChessboard.GetCell(0, 3);
            ChessboardCell cell_1_4 = rivalPlayerChessboard.GetCell(1, 4);
            ChessboardCell cell_2_3 = rivalPlayerChessboard.GetCell(2, 3);
            ChessboardCell cell_2_2 = rivalPlayerChessboard.GetCell(2, 2);
            List<ChessboardCell> notSurfaceWaveCells = new List<ChessboardCell>();
            notSurfaceWaveCells.Add(cell_0_3);
            notSurfaceWaveCells.Add(cell_1_4);
            notSurfaceWaveCells.Add(cell_2_3);
            notSurfaceWaveCells.Add(cell_2_2);

            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                , false
                                                                 , notSurfaceWaveCells.ToArray()
                                                                );

            // 2. Card & Hand
            Telnenex.SailCraft.Game.UI.UIActiveSkillItemControl uiActiveSkillItemControl
                = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetFirstActiveSkillItem();
            // The mask targets the first active skill card; the popup below is anchored to the
            // real card, 60 units to its left.
            UIGuideMask.Instance.SetTarget(uiActiveSkillItemControl.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            // 点击事件
            UIEventTrigger eventTrigger = UIGuideMask.Instance.ClonedObject.GetComponent<UIEventTrigger>();
            // The clone's energy-cost panel is set 10 above the mask panel's depth, so that part
            // draws over the mask; NGUI draws higher panel depths on top.
            UIActiveSkillItemControl clonedSkillItemControl = UIGuideMask.Instance.ClonedObject.GetComponent<Telnenex.SailCraft.Game.UI.UIActiveSkillItemControl>();
            UIPanel guideMaskPanel = UIGuideMask.Instance.GetComponent<UIPanel>();
            clonedSkillItemControl.panelEnergyCost.depth = guideMaskPanel.depth + 10;

            // The clone's own click handlers are cleared and replaced, so tapping it runs
            // OnSalvoSkillItemClick only; that handler then fires the real card's handlers.
            eventTrigger.onClick.Clear();
            eventTrigger.onClick.Add(new EventDelegate(OnSalvoSkillItemClick));

            // The popup callback only reports behaviour 11. This step advances through
            // OnSalvoSkillItemClick, not through the popup.
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                    MyLocalization.GetString("text_tuition_splash_battle_hint_salvo_skill"),
                                                                    uiActiveSkillItemControl.transform,
                                                                    Vector3.left * 60,
                                                                    RelativePivot.Left,
                                                                    false,
                                                                    delegate {
                 mBehaviorStep = 11;
                 SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "tap_skill_salvo_icon");
                 TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            });
        }

        /// <summary>
        /// Forwards the tap on the cloned card to the real card by executing the real
        /// UIEventTrigger's onClick list. It then closes the mask and popup and advances to
        /// ShowLocalPlayerFireToCastSalvoSkillHint. The real handlers run first, before the mask
        /// closes and the next step retargets it.
        /// </summary>
        private void OnSalvoSkillItemClick()
        {
            Telnenex.SailCraft.Game.UI.UIActiveSkillItemControl uiActiveSkillItemControl
                = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetFirstActiveSkillItem();
            UIEventTrigger item1 = uiActiveSkillItemControl.GetComponent<UIEventTrigger>();
            EventDelegate.Execute(item1.onClick);

            UIGuideMask.Instance.Close();
            UIPopMessage.Close();

            //Skip To Next
            MoveToNextStep();
        }

        /// <summary>
        /// Step 19: redirects the cloned cast button to OnButtonToCastSalvoSkillClick. That handler
        /// does not advance, so ShowLocalPlayerFifthHitHint waits for an outside MoveToNextStep.
        /// </summary>
        private void ShowLocalPlayerFireToCastSalvoSkillHint()
        {
            UIButton castSkillButton = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetCastSkillButton();
            UIGuideMask.Instance.SetTarget(castSkillButton.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            // 点击事件
            UIButton item = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();
            item.onClick.Clear();
            item.onClick.Add(new EventDelegate(OnButtonToCastSalvoSkillClick));
        }

        /// <summary>
        /// Reports behaviour 12, then forwards the tap to the real cast button's onClick list and
        /// closes the mask. MoveToNextStep is not called here.
        /// </summary>
        private void OnButtonToCastSalvoSkillClick()
        {
            // 发送事件
            mBehaviorStep = 12;
            SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "tap_skill_salvo_button_ok");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            UIButton castSkillButton = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetCastSkillButton();
            EventDelegate.Execute(castSkillButton.onClick);

            UIGuideMask.Instance.Close();

        }

        /// <summary>
        /// Step 20: marks only (3, 2) and guides the tap there; the hook reports behaviour 13 when
        /// this step is left.
        /// </summary>
        private void ShowLocalPlayerFifthHitHint()
        {
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            ChessboardCell cell_3_2 = rivalPlayerChessboard.GetCell(3, 2);

            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , new ChessboardCell[] { cell_3_2 }
                                                                );

            HintToHitRivalChessboardCell(3, 2);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 13;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_4");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 21: happy-pose dialog after a rival ship sinks; the callback reports behaviour 14
        /// and advances to the spell button hint.
        /// </summary>
        private void ShowLocalPlayerDestroyedRivalPlayerShipHint()
        {
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight
                                                                     , "happy"
                                                                     , MyLocalization.GetString("text_tuition_splash_battle_sunk_rival_battle_ship")
                                                                     , delegate {
                mBehaviorStep = 14;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_sink_two_ships");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                 UICharacterAndDialogCtrl.Instance.Close();
                MoveToNextStep();
            });
        }

#endregion

#region Fire Spell Skill

        /// <summary>
        /// Step 22: the same clone-and-redirect pattern as the salvo card, on the spell skill
        /// button. The popup sits 80 units left of the real button and its callback only reports
        /// behaviour 15. Advancing happens in OnButtonSpellSkillClick.
        /// </summary>
        private void ShowLocalPlayerCastSpellSkillHint()
        {
            UIEventTrigger spellSkillButton = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetSpellSkillButton();
            UIGuideMask.Instance.SetTarget(spellSkillButton.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            // 点击事件
            UIEventTrigger item = UIGuideMask.Instance.ClonedObject.GetComponent<UIEventTrigger>();
            item.onClick.Clear();
            item.onClick.Add(new EventDelegate(OnButtonSpellSkillClick));

            // Indicator
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                MyLocalization.GetString("text_tuition_splash_battle_hint_to_cast_spell_skill"),
                                                                spellSkillButton.transform,
                                                                Vector3.left * 80,
                                                                RelativePivot.Left,
                                                                false,
                                                                delegate {
                 mBehaviorStep = 15;
                 SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "tap_magic_missile_icon");
                 TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            });
        }

        /// <summary>
        /// Turns on the dialog controller's background, forwards the tap to the real spell button,
        /// closes the mask and popup, and advances to the indicator step. The real button's
        /// handlers run before the next step's coroutine starts.
        /// </summary>
        private void OnButtonSpellSkillClick()
        {
            UICharacterAndDialogCtrl.Instance.EnableBackground();
            // Click Event

            UIEventTrigger spellSkillButton = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetSpellSkillButton();
            EventDelegate.Execute(spellSkillButton.onClick);

            // Close UIGuideMask
            UIGuideMask.Instance.Close();
            UIPopMessage.Close();


            MoveToNextStep();
        }

        /// <summary>
        /// Step 23, a coroutine: highlights the skill indicator, waits 0.5 s, then slides it by +2
        /// on local x and +2 on local z over 0.8 s with DOTween, snapping off. Example: from (1, 0,
        /// 1) it moves to (3, 0, 3), and y is kept. The final aim is set by cell index when the
        /// tween completes, not by where the indicator ends up.
        /// </summary>
        private IEnumerator ShowLocalPlayerMoveSpellSkillIndicatorHint()
        {
            // Highlight Spell Skill Indicator
            UIGuideMask.Instance.SetTarget(SkillIndicator.Instance.MainIndicatorParent, UIGuideMask.FingerRelativePivot.BottomRight);

            // 0.5f wait for a while to Highlight Spell Skill Indicator
            yield return new WaitForSeconds(0.5f);

            // The start position is read after the 0.5 s wait, so the +2 offsets apply to wherever
            // the indicator is at that moment.
            Vector3 oldLocalPosition = SkillIndicator.Instance.transform.localPosition;

            SkillIndicator.Instance.transform.DOLocalMove(new Vector3(oldLocalPosition.x + 2, oldLocalPosition.y, oldLocalPosition.z + 2), 0.8f, false)
                          .OnComplete(OnSpellSkillIndicatorMoveCompleted)
                          .OnUpdate(OnSpellSkillIndicatorMoving);
        }

        /// <summary>
        /// Runs on every tween update and keeps the mask's clone over the moving indicator; the
        /// clone's position is set nowhere else during the move.
        /// </summary>
        private void OnSpellSkillIndicatorMoving()
        {
            UIGuideMask.Instance.ClonedObject.transform.position = SkillIndicator.Instance.MainIndicatorParent.transform.position;
        }

        /// <summary>
        /// On tween completion, places the local player's sight bead at cell index (4, 4) for
        /// BattleProcess's spell skill, then advances to ShowLocalPlayerFireToCastSpellSkillHint.
        /// </summary>
        private void OnSpellSkillIndicatorMoveCompleted()
        {
            // (4, 4)
            Playground.Instance.UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCellIndex(4, 4
                    , BattleProcess.Instance.SpellSkill.skillId);

            // Click the cast skill button
            MoveToNextStep();
        }

        /// <summary>
        /// Step 24: redirects the cloned cast button to OnButtonToCastSpellSkillClick; as in the
        /// salvo version, that handler does not advance.
        /// </summary>
        private void ShowLocalPlayerFireToCastSpellSkillHint()
        {
            UIButton castSkillButton = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetCastSkillButton();
            UIGuideMask.Instance.SetTarget(castSkillButton.gameObject, UIGuideMask.FingerRelativePivot.BottomRight);

            // 点击事件
            UIButton item = UIGuideMask.Instance.ClonedObject.GetComponent<UIButton>();
            item.onClick.Clear();
            item.onClick.Add(new EventDelegate(OnButtonToCastSpellSkillClick));
        }

        /// <summary>
        /// Reports behaviour 16, fires the real cast button's handlers and closes the mask; the
        /// next step needs an outside MoveToNextStep.
        /// </summary>
        private void OnButtonToCastSpellSkillClick()
        {
            // 发送事件
            mBehaviorStep = 16;
            SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "tap_magic_missile_button_ok");
            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);

            UIButton castSkillButton = Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.GetCastSkillButton();
            EventDelegate.Execute(castSkillButton.onClick);

            UIGuideMask.Instance.Close();
        }

        /// <summary>
        /// Step 25: marks (4, 4) and (4, 2) and guides the tap to (4, 2); behaviour 17 is reported
        /// when the step is left.
        /// </summary>
        private void ShowLocalPlayerSeventhHitHint()
        {
            // show the cells become valid
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            ChessboardCell cell_4_4 = rivalPlayerChessboard.GetCell(4, 4);
            ChessboardCell cell_4_2 = rivalPlayerChessboard.GetCell(4, 2);
            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , new ChessboardCell[] { cell_4_4, cell_4_2 }
                                                                );

            HintToHitRivalChessboardCell(4, 2);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 17;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_5");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 26: marks (4, 4) and (4, 1) and guides the tap to (4, 1); behaviour 18 is reported
        /// when the step is left.
        /// </summary>
        private void ShowLocalPlayerEighthHitHint()
        {
            // show the cells become valid
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            ChessboardCell cell_4_4 = rivalPlayerChessboard.GetCell(4, 4);
            ChessboardCell cell_4_1 = rivalPlayerChessboard.GetCell(4, 1);
            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , new ChessboardCell[] { cell_4_4, cell_4_1 }
                                                                );

            HintToHitRivalChessboardCell(4, 1);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 18;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_6");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 27: guides the tap to (1, 0) without placing any state effect, and
        /// StateEffectCellsToStop returns null for this step. Behaviour 19 is reported when the
        /// step is left.
        /// </summary>
        private void ShowLocalPlayerNinthHitToMissHint()
        {
            HintToHitRivalChessboardCell(1, 0);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 19;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_7");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 28: scripted rival cast of skill 108001 from ship 100101 on the single local cell
        /// (1, 1), with centre and bottom-left both (1, 1). It is built like the other rival casts,
        /// and advancing comes from outside.
        /// </summary>
        private void RivalPlayerThirdHitWithCriticalHint()
        {
            CastingParams castingParams = new CastingParams();
            // 1. Add PlayerTurnData
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);

            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);

            // 2. Add Replay Data
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            castingParams.skillId = 108001;
            castingParams.skillReleaseByShipId = 100101;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;

            {
                castingParams.skillCastCenterColIndex = 1;
                castingParams.skillCastCenterRowIndex = 1;
                castingParams.skillCastBottomLeftColIndex = 1;
                castingParams.skillCastBottomLeftRowIndex = 1;

                GridUnit desGrid;
                ChessBoard localChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);
                desGrid = localChessboard.GetCellTransform(1, 1).GetComponent<GridUnit>();

                StShipSkill shipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
                Commander.Instance.HandleCastingParamsInTuition(castingParams, desGrid, shipSkill);
            }

            // 3. Add BattleMsgQueue
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }

        private void RivalPlayerFourthHitWithDefaultSkillHint()
        {
            CastingParams castingParams = new CastingParams();
            // 1. Add PlayerTurnData
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);

            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);

            // 2. Add Replay Data
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            castingParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;             // Default Skill
            castingParams.skillReleaseByShipId = 0;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            {
                castingParams.skillCastCenterColIndex = 4;
                castingParams.skillCastCenterRowIndex = 1;
                castingParams.skillCastBottomLeftColIndex = 4;
                castingParams.skillCastBottomLeftRowIndex = 1;

                ChessBoard localChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);
                GridUnit desGrid = localChessboard.GetCellTransform(4, 1).GetComponent<GridUnit>();
                StShipSkill shipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
                Commander.Instance.HandleCastingParamsInTuition(castingParams, desGrid, shipSkill);
            }

            // 3. Add BattleMsgQueue
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }

        private void RivalPlayerFifthHitWithDefaultSkillHint()
        {
            CastingParams castingParams = new CastingParams();
            // 1. Add PlayerTurnData
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);

            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);

            // 2. Add Replay Data
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            castingParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;             // Default Skill
            castingParams.skillReleaseByShipId = 0;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            {
                castingParams.skillCastCenterColIndex = 4;
                castingParams.skillCastCenterRowIndex = 2;
                castingParams.skillCastBottomLeftColIndex = 4;
                castingParams.skillCastBottomLeftRowIndex = 2;

                ChessBoard localChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);
                GridUnit desGrid = localChessboard.GetCellTransform(4, 2).GetComponent<GridUnit>();
                StShipSkill shipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
                Commander.Instance.HandleCastingParamsInTuition(castingParams, desGrid, shipSkill);
            }

            // 3. Add BattleMsgQueue
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }

        private void RivalPlayerSixthHitWithDefaultSkillMissHint()
        {
            CastingParams castingParams = new CastingParams();
            // 1. Add PlayerTurnData
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);

            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);

            // 2. Add Replay Data
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            castingParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;             // Default Skill
            castingParams.skillReleaseByShipId = 0;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            {
                castingParams.skillCastCenterColIndex = 4;
                castingParams.skillCastCenterRowIndex = 3;
                castingParams.skillCastBottomLeftColIndex = 4;
                castingParams.skillCastBottomLeftRowIndex = 3;

                ChessBoard localChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);
                GridUnit desGrid = localChessboard.GetCellTransform(4, 3).GetComponent<GridUnit>();
                StShipSkill shipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
                Commander.Instance.HandleCastingParamsInTuition(castingParams, desGrid, shipSkill);
            }

            // 3. Add BattleMsgQueue
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }

        /// <summary>
        /// Step 29: scripted rival shot with the default skill and ship id 0 on the single local
        /// cell (2, 2), queued like the others.
        /// </summary>
        private void RivalPlayerFourthHitWithDefaultSkillMissHint()
        {
            CastingParams castingParams = new CastingParams();
            // 1. Add PlayerTurnData
            PlayerTurnData localPlayerTurnData = new PlayerTurnData();
            localPlayerTurnData.uin = BattleProcess.Instance.LocalPlayer.Uin;
            localPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(localPlayerTurnData.uin, localPlayerTurnData);

            PlayerTurnData rivalPlayerTurnData = new PlayerTurnData();
            rivalPlayerTurnData.uin = BattleProcess.Instance.RivalPlayer.Uin;
            rivalPlayerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
            castingParams.playerTurnDataDict.Add(rivalPlayerTurnData.uin, rivalPlayerTurnData);

            // 2. Add Replay Data
            castingParams.casterPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            castingParams.targetPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            castingParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            castingParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;             // Default Skill
            castingParams.skillReleaseByShipId = 0;
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.type = CastingParams.TypeNormalPush;
            {
                castingParams.skillCastCenterColIndex = 2;
                castingParams.skillCastCenterRowIndex = 2;
                castingParams.skillCastBottomLeftColIndex = 2;
                castingParams.skillCastBottomLeftRowIndex = 2;

                ChessBoard localChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.LocalPlayer.Uin);
                GridUnit desGrid = localChessboard.GetCellTransform(2, 2).GetComponent<GridUnit>();
                StShipSkill shipSkill = StShipSkill.CreateStShipSkill(castingParams.skillId, castingParams.skillReleaseByShipId);
                Commander.Instance.HandleCastingParamsInTuition(castingParams, desGrid, shipSkill);
            }

            // 3. Add BattleMsgQueue
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }

#endregion

#region Sink the last 2 enemy ships

        private void ShowRivalPlayerLeftTowShipsHint()
        {
            Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.RivalPlayerInfo.PlayHighlightEffectOnAliveShipItems();

            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                 MyLocalization.GetString("text_tuition_splash_battle_hint_rival_left_two_ships"),
                                                                Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.FirstRivalBattleShipItemTransform,
                                                                Vector3.down * 60 + Vector3.right * 230,
                                                                RelativePivot.Bottom,
                                                                false,
                                                                delegate
                                                                {
                    Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.RivalPlayerInfo.StopHighlightEffectOnAliveShipItems();
                    MoveToNextStep();
                                                                }, true);
        }

        private void ShowRivalPlayerChessboardPossibleGridsHint()
        {
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            ChessboardCell[] possibleCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(3, 0), rivalPlayerChessboard.GetCell(2, 0),
                                                   rivalPlayerChessboard.GetCell(1, 0), rivalPlayerChessboard.GetCell(4, 4),
                                                   rivalPlayerChessboard.GetCell(3, 4), rivalPlayerChessboard.GetCell(2, 4),
                                                   rivalPlayerChessboard.GetCell(1, 4), rivalPlayerChessboard.GetCell(0, 4) };
            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , possibleCells
                                                                );

            Transform cell_1_1_Transform = rivalPlayerChessboard.GetCellTransform(1, 1);
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                MyLocalization.GetString("text_tuition_splash_battle_hint_grids_to_place_two_ships"),
                                                                cell_1_1_Transform,
                                                                Vector3.right * 60,
                                                                RelativePivot.Right,
                                                                false,
                                                                delegate
                                                                {
                    MoveToNextStep();
                                                                }, true);
        }

        /// <summary>
        /// Step 30: highlights the rival's remaining ship items and shows a popup under the first
        /// rival ship item with no callback. That popup therefore stays until this step's hook
        /// closes it. It marks eight rival cells, (4, 0), (3, 0), (2, 0) and all of row 4, and
        /// guides the tap to (4, 0). The hook stops the highlight, closes the popup and reports
        /// behaviour 20.
        /// </summary>
        private void ShowLocalPlayerLastTwoShipsFirstHitHint()
        {
            Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.RivalPlayerInfo.PlayHighlightEffectOnAliveShipItems();

            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                 MyLocalization.GetString("text_tuition_splash_battle_hint_rival_left_two_ships"),
                                                                Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.FirstRivalBattleShipItemTransform,
                                                                Vector3.down * 60
                + Vector3.right * 230, RelativePivot.Bottom, false, null);

            // 1. change cells status
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , new ChessboardCell[] { rivalPlayerChessboard.GetCell(4, 0), rivalPlayerChessboard.GetCell(3, 0),
                                                                     rivalPlayerChessboard.GetCell(2, 0), rivalPlayerChessboard.GetCell(4, 4),
                                                                     rivalPlayerChessboard.GetCell(3, 4), rivalPlayerChessboard.GetCell(2, 4),
                                                                     rivalPlayerChessboard.GetCell(1, 4), rivalPlayerChessboard.GetCell(0, 4) }
                                                                 );

            HintToHitRivalChessboardCell(4, 0);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                Telnenex.SailCraft.Game.UI.UIBattleHud.Instance.RivalPlayerInfo.StopHighlightEffectOnAliveShipItems();

                UIPopMessage.Close();
                mBehaviorStep = 20;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_8");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 31: guides the tap to (3, 0) with no new state effect; behaviour 21 is reported
        /// when the step is left.
        /// </summary>
        private void ShowLocalPlayerLastTwoShipsFirstHitToContinueHint()
        {
            HintToHitRivalChessboardCell(3, 0);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 21;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_9");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 32: guides the tap to (2, 0); behaviour 22 is reported when the step is left.
        /// </summary>
        private void ShowLocalPlayerLastTwoShipsSecondHitToContinueHint()
        {
            HintToHitRivalChessboardCell(2, 0);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 22;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_10");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

#endregion

#region Sink the last ship with the rest grids
        /// <summary>
        /// Step 33: marks every cell of row 4, from (0, 4) to (4, 4), the row the next three shots
        /// target, then shows a dialog whose callback reports behaviour 23 and advances.
        /// </summary>
        private void ShowRivalPlayerLeftOneShipHint()
        {
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            ChessboardCell cell_4_4 = rivalPlayerChessboard.GetCell(4, 4);
            ChessboardCell cell_3_4 = rivalPlayerChessboard.GetCell(3, 4);
            ChessboardCell cell_2_4 = rivalPlayerChessboard.GetCell(2, 4);
            ChessboardCell cell_1_4 = rivalPlayerChessboard.GetCell(1, 4);
            ChessboardCell cell_0_4 = rivalPlayerChessboard.GetCell(0, 4);

            Playground.Instance.PlaceCellStateEffectOnChessBoard(BattleProcess.Instance.RivalPlayer.Uin
                                                                 , false
                                                                 , new ChessboardCell[] { cell_4_4, cell_3_4, cell_2_4, cell_1_4, cell_0_4 }
                                                                 );

            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight
                                                                     , "idle"
                                                                     , MyLocalization.GetString("text_tuition_splash_battle_hint_caution_last_ship")
                                                                     , delegate {
                 mBehaviorStep = 23;
                 SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_enemy_left_one_ships");
                 TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                UICharacterAndDialogCtrl.Instance.Close();
                MoveToNextStep();
            });
        }

        /// <summary>
        /// Step 34: guides the tap to (2, 4); behaviour 24 is reported when the step is left.
        /// </summary>
        private void ShowLocalPlayerLastShipFirstHitHint()
        {
            HintToHitRivalChessboardCell(2, 4);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 24;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_11");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 35: guides the tap to (1, 4); behaviour 25 is reported when the step is left.
        /// </summary>
        private void ShowLocalPlayerLastShipFirstHitToContinueHint()
        {
            HintToHitRivalChessboardCell(1, 4);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 25;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_12");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 36: a popup with no callback and the finger, both on (3, 4); the hook reports
        /// behaviour 26 when the step is left. StateEffectCellsToStop gives (4, 4), (3, 4) and (0,
        /// 4) here, which is row 4 without the two cells shot in steps 34 and 35.
        /// </summary>
        private void ShowLocalPlayerLastShipLastChanceToHitHint()
        {
            // 1. Play Indicator
            ChessBoard rivalChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);
            Transform lastCellTransform = rivalChessboard.GetCellTransform(3, 4);
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Guide,
                                                                MyLocalization.GetString("text_tuition_splash_battle_hint_last_grid"),
                                                                lastCellTransform,
                                                                Vector3.right * 60,
                                                                RelativePivot.Right,
                                                                false,
                                                                null);

            HintToHitRivalChessboardCell(3, 4);
            onMoveToNextStep = delegate
            {
                onMoveToNextStep = null;
                mBehaviorStep = 26;
                SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "fight_cell_13");
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
            };
        }

        /// <summary>
        /// Step 37: happy-pose win dialog, with an extra true argument that only this dialog
        /// passes; the callback reports behaviour 27 and advances to End.
        /// </summary>
        private void ShowLocalPlayerWinHint()
        {
            UICharacterAndDialogCtrl.Instance.ShowCharacterAndDialog(UICharacterAndDialogCtrl.EnumMoveType.FromLeftToRight
                                                                     , "happy"
                                                                     , MyLocalization.GetString("text_tuition_splash_battle_win")
                                                                     , delegate {
                 mBehaviorStep = 27;
                 SDKBridge.Instance.OnEventTuitionSplashBattleBehavior(mBehaviorStep, "close_tips_win");
                 TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(mBehaviorStep);
                UICharacterAndDialogCtrl.Instance.Close();
                MoveToNextStep();
            }, true);
        }
#endregion

#region End Battle
        /// <summary>
        /// Step 38: queues the result message from MakeBattleResultParams through the same
        /// Commander queue the rival shots use. Done is not called here.
        /// </summary>
        private void End()
        {
            CastingParams castingParams = MakeBattleResultParams();
            Commander.Instance.EnqueueBattleMsg(castingParams);
        }
#endregion

        // skill index blocked
        public ChessboardCell[] StateEffectCellsToStop()
        {
            // Public lookup for the rival cells listed for the current step. For most shot steps
            // it gives the guided target plus the other cells that step marked. Step 19 gives the
            // four salvo cells marked in step 18, and step 30 gives its marked cells except (3, 0)
            // and (2, 0), the targets of steps 31 and 32. Every other step yields null, so callers
            // must check for null; a new array is built on each call.
            ChessboardCell[] stateEffectCells = null;
            ChessBoard rivalPlayerChessboard = Playground.Instance.GetChessboard(BattleProcess.Instance.RivalPlayer.Uin);

            switch (mCurrentStep)
            {
                case TuitionStep.ShowLocalPlayerFirstHitNeighbouringGridsHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(0, 3),
                                                     rivalPlayerChessboard.GetCell(2, 3), rivalPlayerChessboard.GetCell(1, 4),
                                                     rivalPlayerChessboard.GetCell(1, 2)
                                                   };
                    break;
                case TuitionStep.ShowLocalPlayerThirdHitHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(1, 1), rivalPlayerChessboard.GetCell(1, 4),
                                                   rivalPlayerChessboard.GetCell(2, 2), rivalPlayerChessboard.GetCell(2, 3),rivalPlayerChessboard.GetCell(0, 3) };
                    break;
                case TuitionStep.ShowLocalPlayerFireToCastSalvoSkillHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(0, 3), rivalPlayerChessboard.GetCell(1, 4),
                                                   rivalPlayerChessboard.GetCell(2, 3), rivalPlayerChessboard.GetCell(2, 2) };
                    break;
                case TuitionStep.ShowLocalPlayerFifthHitHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(3, 2) };
                    break;
                case TuitionStep.ShowLocalPlayerSeventhHitHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(4, 4),
                                                   rivalPlayerChessboard.GetCell(4, 2) };
                    break;
                case TuitionStep.ShowLocalPlayerEighthHitHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(4, 4),
                                                   rivalPlayerChessboard.GetCell(4, 1) };
                    break;
                case TuitionStep.ShowLocalPlayerLastTwoShipsFirstHitHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(4, 0), rivalPlayerChessboard.GetCell(4, 4),
                                                   rivalPlayerChessboard.GetCell(3, 4), rivalPlayerChessboard.GetCell(2, 4),
                                                   rivalPlayerChessboard.GetCell(1, 4),rivalPlayerChessboard.GetCell(0, 4) };
                    break;
                case TuitionStep.ShowLocalPlayerLastTwoShipsFirstHitToContinueHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(3, 0) };
                    break;
                case TuitionStep.ShowLocalPlayerLastTwoShipsSecondHitToContinueHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(2, 0) };
                    break;
                case TuitionStep.ShowLocalPlayerLastShipFirstHitHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(2, 4) };
                    break;
                case TuitionStep.ShowLocalPlayerLastShipFirstHitToContinueHint:
                    stateEffectCells = new ChessboardCell[] { rivalPlayerChessboard.GetCell(1, 4) };
                    break;
                case TuitionStep.ShowLocalPlayerLastShipLastChanceToHitHint:
                    stateEffectCells = new ChessboardCell[]
                    { rivalPlayerChessboard.GetCell(4, 4)
                        , rivalPlayerChessboard.GetCell(3, 4)
                        , rivalPlayerChessboard.GetCell(0, 4)
                    };
                    break;
                default:
                    break;
            }

            return stateEffectCells;
        }

        /// <summary>
        /// Tells a caller whether a turn change should advance the tutorial, judged by the step
        /// after the current one. At ShowLocalPlayerThirdHitHint (12) the next is
        /// ShowLocalPlayerMissToChangeTurnHint (13), so it returns false. Every other step returns
        /// true, including End, where 38 + 1 is simply not 13.
        /// </summary>
        public bool MoveToNextAfterTurnChange()
        {
            TuitionStep nextStep = mCurrentStep + 1;
            if (nextStep == TuitionStep.ShowLocalPlayerMissToChangeTurnHint)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts exactly one handler for mCurrentStep and changes no state of its own, which is
        /// why ReplayTuitionStep can call it again. Coroutine steps are started on Playground. Init
        /// and any value past End fall to the default case and do nothing.
        /// </summary>
        private void HandleTuitionStep()
        {
            switch (mCurrentStep)
            {
                    #region Step 1 ~ Step 8
                case TuitionStep.ShowGirlWelcome:
                    {
                        ShowGirlWelcome();
                    }
                    break;
                case TuitionStep.LocalPlayerShipsMoveIn:
                    {
                        // Started on Playground because the handler is an iterator; calling it
                        // directly would only create the enumerator without running it.
                        Playground.Instance.StartCoroutine(LocalPlayerShipsMoveIn());
                    }
                    break;
                case TuitionStep.PlaceLocalPlayerCellsAndShips:
                    {
                        PlaceLocalPlayerCellsAndShips();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerShipsHint:
                    {
                        ShowLocalPlayerShipsHint();
                    }
                    break;
                case TuitionStep.TweenCameraToRivalChessboard:
                    {
                        Playground.Instance.StartCoroutine(TweenCameraToRivalChessboard());
                    }
                    break;
                case TuitionStep.RivalPlayerShipsMoveIn:
                    {
                        RivalPlayerShipsMoveIn();
                    }
                    break;
                case TuitionStep.PlaceRivalCellsHideShips:
                    {
                        PlaceRivalCellsAndShips();
                    }
                    break;
                case TuitionStep.ShowRivalPlayerShipsHint:
                    {
                        ShowRivalPlayerShipsHint();
                    }
                    break;
                    #endregion Step 1 ~ Step 8

                case TuitionStep.ShowLocalPlayerFirstCellHitHint:
                    {
                        // Show Indicator
                        Playground.Instance.StartCoroutine(ShowLocalPlayerFirstCellHitHint());
                    }
                    break;
                case TuitionStep.ShowLocalPlayerFirstHitToContinueHint:
                    {
                        ShowLocalPlayerFirstHitToContinueHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerFirstHitNeighbouringGridsHint:
                    {
                        ShowLocalPlayerFirstHitNeighbouringGridsHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerThirdHitHint:
                    {
                        ShowLocalPlayerThirdHitHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerMissToChangeTurnHint:
                    {
                        ShowLocalPlayerMissToChangeTurnHint();
                    }
                    break;
                case TuitionStep.RivalPlayerFirstHitWithSalvo:
                    {
                        RivalPlayerFirstHitWithSalvo();
                    }
                    break;
                case TuitionStep.ShowRivalPlayerFirstHitDestroyLocalPlayerShipHint:
                    {
                        ShowRivalPlayerFirstHitDestroyLocalPlayerShipHint();
                    }
                    break;
                case TuitionStep.RivalPlayerSecondHitMissWithDefaultSkill:
                    {
                        RivalPlayerSecondHitMissWithDefaultSkill();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerCastSkillHint:
                    {
                        ShowLocalPlayerCastSkillHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerCastSalvoSkillHint:
                    {
                        ShowLocalPlayerCastSalvoSkillHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerFireToCastSalvoSkillHint:
                    {
                        ShowLocalPlayerFireToCastSalvoSkillHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerFifthHitHint:
                    {
                        ShowLocalPlayerFifthHitHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerDestroyedRivalPlayerShipHint:
                    {
                        ShowLocalPlayerDestroyedRivalPlayerShipHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerCastSpellSkillHint:
                    {
                        // Indicator to the spell icon
                        ShowLocalPlayerCastSpellSkillHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerMoveSpellSkillIndicatorHint:
                    {
                        Playground.Instance.StartCoroutine(ShowLocalPlayerMoveSpellSkillIndicatorHint());
                    }
                    break;
                case TuitionStep.ShowLocalPlayerFireToCastSpellSkillHint:
                    {
                        ShowLocalPlayerFireToCastSpellSkillHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerSeventhHitHint:
                    {
                        ShowLocalPlayerSeventhHitHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerEighthHitHint:
                    {
                        ShowLocalPlayerEighthHitHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerNinthHitToMissHint:
                    {
                        ShowLocalPlayerNinthHitToMissHint();
                    }
                    break;
                case TuitionStep.RivalPlayerThirdHitWithCriticalHint:
                    {
                        RivalPlayerThirdHitWithCriticalHint();
                    }
                    break;
                case TuitionStep.RivalPlayerFourthHitWithDefaultSkillMissHint:
                    {
                        RivalPlayerFourthHitWithDefaultSkillMissHint();
                    }
                    break;

                case TuitionStep.ShowLocalPlayerLastTwoShipsFirstHitHint:
                    {
                        ShowLocalPlayerLastTwoShipsFirstHitHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerLastTwoShipsFirstHitToContinueHint:
                    {
                        ShowLocalPlayerLastTwoShipsFirstHitToContinueHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerLastTwoShipsSecondHitToContinueHint:
                    {
                        ShowLocalPlayerLastTwoShipsSecondHitToContinueHint();
                    }
                    break;
                case TuitionStep.ShowRivalPlayerLeftOneShipHint:
                    {
                        ShowRivalPlayerLeftOneShipHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerLastShipFirstHitHint:
                    {
                        ShowLocalPlayerLastShipFirstHitHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerLastShipFirstHitToContinueHint:
                    {
                        ShowLocalPlayerLastShipFirstHitToContinueHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerLastShipLastChanceToHitHint:
                    {
                        ShowLocalPlayerLastShipLastChanceToHitHint();
                    }
                    break;
                case TuitionStep.ShowLocalPlayerWinHint:
                    {
                        ShowLocalPlayerWinHint();
                    }
                    break;
                case TuitionStep.End:
                    {
                        End();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The only writer of mCurrentStep. The step is increased first, then the previous step's
        /// hook runs, then the new handler. So the hook runs while mCurrentStep already names the
        /// new step, and it cannot clear a hook the new handler stores. Each call advances exactly
        /// one step, whoever makes it.
        /// </summary>
        public void MoveToNextStep()
        {
            // Enum arithmetic through int: from End (38) this gives 39, which has no member, and
            // HandleTuitionStep then does nothing.
            mCurrentStep = (TuitionStep)((int)mCurrentStep + 1);

            if (onMoveToNextStep != null)
            {
                // The hooks stored by the shot steps set onMoveToNextStep to null inside this
                // call, so each one runs only once.
                onMoveToNextStep();
            }

            LoggerSingleton<AppLogger>.Info("MoveToNextStep in TuitionSplashBattle, NextStep: {0}", mCurrentStep.ToString());
            HandleTuitionStep();
        }

        /// <summary>
        /// Ships left = formation size minus entries marked dead in the local status. Example: 4
        /// ships in the formation and 1 dead entry return 3. Only entries in shipStatusDict are
        /// counted, so a ship with no entry counts as alive.
        /// </summary>
        private int GetLocalPlayerLeftShipsCount()
        {
            PlayerModel playerModel = BattleProcess.Instance.LocalPlayer;
            int totalShipsCount = playerModel.CurrentBattleFormation.ShipFormationList.Count;

            int deadShipsCount = 0;

            foreach (KeyValuePair<int, ShipStatus> pair in BattleStatusMgr.Instance.LocalPlayerBattleStatus.shipStatusDict)
            {
                if (pair.Value.dead)
                {
                    deadShipsCount++;
                }
            }

            return totalShipsCount - deadShipsCount;
        }

        /// <summary>
        /// Counts entries in the local player's hitGridDict with status EHit; other statuses are
        /// ignored and each entry is logged at debug level. MakeBattleResultParams puts this count
        /// on the rival's result entry.
        /// </summary>
        private int GetLocalPlayerHitGridsCount()
        {
            int hitGridsCount = 0;

            foreach (KeyValuePair<string, GridStatusInfo> pair in BattleStatusMgr.Instance.LocalPlayerBattleStatus.hitGridDict)
            {
                LoggerSingleton<AppLogger>.Debug("LocalPlayer Cell: {0}, Status: {1}", pair.Key, pair.Value.status);

                if (pair.Value.status == EGridStatus.EHit)
                {
                    hitGridsCount++;
                }
            }

            return hitGridsCount;
        }

        /// <summary>
        /// Same scan as above, counting EMiss instead; each entry has one status, so no grid is
        /// counted by both methods.
        /// </summary>
        private int GetLocalPlayerMissGridsCount()
        {
            int missGridsCount = 0;

            foreach (KeyValuePair<string, GridStatusInfo> pair in BattleStatusMgr.Instance.LocalPlayerBattleStatus.hitGridDict)
            {
                LoggerSingleton<AppLogger>.Debug("LocalPlayer Cell: {0}, Status: {1}", pair.Key, pair.Value.status);

                if (pair.Value.status == EGridStatus.EMiss)
                {
                    missGridsCount++;
                }
            }

            return missGridsCount;
        }

        /// <summary>
        /// Rival counterpart of GetLocalPlayerLeftShipsCount, reading the rival formation and the
        /// rival status.
        /// </summary>
        private int GetRivalPlayerLeftShipsCount()
        {
            PlayerModel playerModel = BattleProcess.Instance.RivalPlayer;
            int totalShipsCount = playerModel.CurrentBattleFormation.ShipFormationList.Count;

            int deadShipsCount = 0;

            foreach (KeyValuePair<int, ShipStatus> pair in BattleStatusMgr.Instance.RivalPlayerBattleStatus.shipStatusDict)
            {
                if (pair.Value.dead)
                {
                    deadShipsCount++;
                }
            }

            return totalShipsCount - deadShipsCount;
        }

        /// <summary>
        /// Counts EHit entries in the rival's hitGridDict; this count goes on the local player's
        /// result entry.
        /// </summary>
        private int GetRivalPlayerHitGridsCount()
        {
            int hitGridsCount = 0;

            foreach (KeyValuePair<string, GridStatusInfo> pair in BattleStatusMgr.Instance.RivalPlayerBattleStatus.hitGridDict)
            {
                LoggerSingleton<AppLogger>.Debug("RivalPlayer Cell: {0}, Status: {1}", pair.Key, pair.Value.status);

                if (pair.Value.status == EGridStatus.EHit)
                {
                    hitGridsCount++;
                }
            }

            return hitGridsCount;
        }

        /// <summary>
        /// Counts EMiss entries in the rival's hitGridDict, also for the local player's result
        /// entry.
        /// </summary>
        private int GetRivalPlayerMissGridsCount()
        {
            int missGridsCount = 0;

            foreach (KeyValuePair<string, GridStatusInfo> pair in BattleStatusMgr.Instance.RivalPlayerBattleStatus.hitGridDict)
            {
                LoggerSingleton<AppLogger>.Debug("RivalPlayer Cell: {0}, Status: {1}", pair.Key, pair.Value.status);

                if (pair.Value.status == EGridStatus.EMiss)
                {
                    missGridsCount++;
                }
            }

            return missGridsCount;
        }

        /// <summary>
        /// Maps the share of the opponent's ships destroyed to 0 to 3 stars, using a percentage
        /// floored to an int. Examples: 1 of 4 gives 25 and 1 star; 2 of 4 gives 50 and 2 stars; 3
        /// of 4 gives 75 and 2 stars; 4 of 4 gives 100 and 3 stars. 1 of 10 gives exactly 10, which
        /// fails the strict &gt; 10 test, so 0 stars; every value from 0 to 10 gives 0.
        /// </summary>
        private int GetStarCount(int destroyShipCounts, int totalShipsCount)
        {
            int hpPercent = Mathf.FloorToInt((((float)destroyShipCounts / (float)totalShipsCount) * 100f));

            if (hpPercent > 10 && hpPercent < 50)
            {
                return 1;
            }

            if (hpPercent >= 50 && hpPercent < 100)
            {
                return 2;
            }

            if (hpPercent >= 100)
            {
                return 3;
            }

            return 0;
        }

        /// <summary>
        /// Builds the final CastingParams for End from the current counts. The two PlayerTurnData
        /// entries are crossed: each side's hit and miss figures are counted from the other side's
        /// hitGridDict, and its stars from the other side's destroyed ships. Rewards and the league
        /// level change go on the local entry only. The message is marked finished with
        /// battleResult 1, the local player as caster, and the battle id from the tutorial data
        /// manager.
        /// </summary>
        public CastingParams MakeBattleResultParams()
        {

            CastingParams resultParams = new CastingParams();
            PlayerModel localPlayerModel = BattleProcess.Instance.LocalPlayer;
            PlayerModel rivalPlayerModel = BattleProcess.Instance.RivalPlayer;

            int localPlayerLeftShipsCount = GetLocalPlayerLeftShipsCount();
            int localPlayerTotalShipsCount = localPlayerModel.CurrentBattleFormation.ShipFormationList.Count;
            // Destroyed = total - left for the local side; this feeds the rival's star count
            // below.
            int loaclPlayerDestroyedShipsCount = localPlayerTotalShipsCount - localPlayerLeftShipsCount;
            int localPlayerHitGridsCount = GetLocalPlayerHitGridsCount();
            int localPlayerMissGridsCount = GetLocalPlayerMissGridsCount();

            int rivalPlayerLeftShipsCount = GetRivalPlayerLeftShipsCount();
            int rivalPlayerTotalShipsCount = rivalPlayerModel.CurrentBattleFormation.ShipFormationList.Count;
            int rivalDestroyedShipsCount = rivalPlayerTotalShipsCount - rivalPlayerLeftShipsCount;
            int rivalPlayerHitGridsCount = GetRivalPlayerHitGridsCount();
            int rivalPlayerMissGridsCount = GetRivalPlayerMissGridsCount();

            {
                PlayerTurnData playerTurnData = new PlayerTurnData();
                playerTurnData.uin = localPlayerModel.Uin;
                playerTurnData.roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;
                playerTurnData.fleetHp = localPlayerModel.CurrentBattleFormation.FleetHP;
                playerTurnData.battleShipsNum = localPlayerTotalShipsCount;
                playerTurnData.leftBattleShipsNum = localPlayerLeftShipsCount;
                // Taken from the rival's hitGridDict, not the local one, and the rival entry below
                // mirrors this.
                playerTurnData.hitGridNum = rivalPlayerHitGridsCount;
                playerTurnData.missGridNum = rivalPlayerMissGridsCount;
                int totalHitTimes = playerTurnData.hitGridNum + playerTurnData.missGridNum;

                // With no shots at all, the division would be by zero, so hitRate is set to 0.
                // Otherwise, 7 hits and 3 misses give 700 / 10 = 70, and 2 hits and 1 miss give
                // 66.67, floored to 66.
                if (totalHitTimes == 0)
                {
                    playerTurnData.hitRate = 0;
                }
                else
                {
                    playerTurnData.hitRate = Mathf.FloorToInt((float)(playerTurnData.hitGridNum * 100f / ((float)totalHitTimes)));
                }

                // Local stars depend on rival ships destroyed; with all 4 of 4 rival ships sunk,
                // 100 percent gives 3 stars.
                playerTurnData.starNum = GetStarCount(rivalDestroyedShipsCount, rivalPlayerTotalShipsCount);
                playerTurnData.maxComboInAllRound = TuitionBattleDataMgr.Instance.LocalPlayerMaxComboInOneRound;

                // Fixed rewards on the local entry only; the rival entry carries no reward or
                // league change.
                playerTurnData.reward.medal = 60;
                playerTurnData.reward.coin = 5;
                playerTurnData.reward.mineral = 10;
                playerTurnData.LeagueLevelChange = 1;

                resultParams.playerTurnDataDict.Add(playerTurnData.uin, playerTurnData);
            }

            {
                PlayerTurnData playerTurnData = new PlayerTurnData();
                playerTurnData.uin = rivalPlayerModel.Uin;
                playerTurnData.roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;
                playerTurnData.fleetHp = rivalPlayerModel.CurrentBattleFormation.FleetHP;
                playerTurnData.battleShipsNum = rivalPlayerTotalShipsCount;
                playerTurnData.leftBattleShipsNum = rivalPlayerLeftShipsCount;
                playerTurnData.hitGridNum = localPlayerHitGridsCount;
                playerTurnData.missGridNum = localPlayerMissGridsCount;

                int totalHitTimes = playerTurnData.hitGridNum + playerTurnData.missGridNum;

                if (totalHitTimes == 0)
                {
                    playerTurnData.hitRate = 0;
                }
                else
                {
                    playerTurnData.hitRate = Mathf.FloorToInt((float)(playerTurnData.hitGridNum * 100f / ((float)totalHitTimes)));
                }

                // Rival stars come from local losses; for example 1 of 4 local ships lost gives 25
                // percent and 1 star.
                playerTurnData.starNum = GetStarCount(loaclPlayerDestroyedShipsCount, localPlayerTotalShipsCount);
                playerTurnData.maxComboInAllRound = TuitionBattleDataMgr.Instance.RivalPlayerMaxComboInOneRound;
                resultParams.playerTurnDataDict.Add(playerTurnData.uin, playerTurnData);
            }

            // battleResult is fixed at 1 whatever the counts are; only the per-player figures
            // vary.
            resultParams.battleFinished = true;
            resultParams.battleResult = 1;

            resultParams.casterPlayerUin = BattleProcess.Instance.LocalPlayer.Uin;
            resultParams.targetPlayerUin = BattleProcess.Instance.RivalPlayer.Uin;
            resultParams.playerUinInTurnNext = BattleProcess.Instance.RivalPlayer.Uin;   // next
            resultParams.skillId = Skill.Skill.DEFAULT_SKILL_ID;             // Default Skill
            resultParams.skillReleaseByShipId = 0;
            resultParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            resultParams.type = CastingParams.TypeNormalPush;

            // The battle id comes from the tutorial data manager seeded in EnterBattleHud.
            resultParams.battleId = TuitionBattleDataMgr.Instance.CurrentBattleId;

            return resultParams;
        }

        /// <summary>
        /// True only for steps 1 to 37: false at Init before StartTuition, false once End is
        /// reached, and false for any value past End.
        /// </summary>
        public bool IsInTuitionStage()
        {
            return mCurrentStep > TuitionStep.Init && mCurrentStep < TuitionStep.End;
        }

        /// <summary>
        /// Re-runs the current step's handler without advancing or running onMoveToNextStep.
        /// Handlers that start coroutines, tweens, popups or markers start them again, and shot
        /// steps store the same hook again.
        /// </summary>
        public void ReplayTuitionStep()
        {
            HandleTuitionStep();
        }

        /// <summary>
        /// Loads one marker prefab from battledefault.assetbundle, prefab_selection01 for the rival
        /// board and prefab_selection02 otherwise, and makes four copies as children of the board
        /// root, one per corner cell. Each copy is moved half a unit further out on x and z by
        /// ExtendIndicatorLocalPosition and turned about y by 90, 180, -90 or 0 degrees. The copies
        /// are stored in mChessboardIndicators slots 0 to 3.
        /// </summary>
        private void ShowChessboardIndicatorsHint(int chessboardOwnerPlayerUin)
        {
            ChessBoard chessBoard = Playground.Instance.GetChessboard(chessboardOwnerPlayerUin);
            string prefabName = "prefab_selection02";
            if (chessboardOwnerPlayerUin == BattleProcess.Instance.RivalPlayer.Uin)
            {
                prefabName = "prefab_selection01";
            }

            GameObject mesh = AssetBundleUtils.Load<GameObject>("battledefault.assetbundle", prefabName);
            GameObject indicator = UnityEngine.Object.Instantiate(mesh) as GameObject;
            indicator.name = "BottomLeftIndicator";
            // localPosition is set after parenting, so the corner position is applied in the board
            // root's space.
            indicator.transform.parent = chessBoard.RootTransform;
            mChessboardIndicators[0] = indicator;
            Vector3 cellLocalPosition = chessBoard.GetCellLocalPosition(0, 0);
            indicator.transform.localPosition = this.ExtendIndicatorLocalPosition(cellLocalPosition);
            indicator.transform.localEulerAngles = new Vector3(0f, 90f, 0f);

            GameObject indicator01 = UnityEngine.Object.Instantiate(mesh) as GameObject;
            indicator01.name = "TopLeftIndicator";
            indicator01.transform.parent = chessBoard.RootTransform;
            mChessboardIndicators[1] = indicator01;
            // The four corners use (0, 0), (0, Rows - 1), (Cols - 1, Rows - 1) and (Cols - 1, 0),
            // column first.
            Vector3 cellLocalPositionTopLeft = chessBoard.GetCellLocalPosition(0, chessBoard.Rows - 1);
            indicator01.transform.localPosition = this.ExtendIndicatorLocalPosition(cellLocalPositionTopLeft);
            indicator01.transform.localEulerAngles = new Vector3(0f, 180f, 0f);

            GameObject indicator02 = UnityEngine.Object.Instantiate(mesh) as GameObject;
            indicator02.name = "TopRightIndicator";
            indicator02.transform.parent = chessBoard.RootTransform;
            mChessboardIndicators[2] = indicator02;
            Vector3 cellLocalPositionTopRight = chessBoard.GetCellLocalPosition(chessBoard.Cols - 1, chessBoard.Rows - 1);
            indicator02.transform.localPosition = this.ExtendIndicatorLocalPosition(cellLocalPositionTopRight);
            indicator02.transform.localEulerAngles = new Vector3(0f, -90f, 0f);

            GameObject indicator03 = UnityEngine.Object.Instantiate(mesh) as GameObject;
            indicator03.name = "BottomRightIndicator";
            indicator03.transform.parent = chessBoard.RootTransform;
            mChessboardIndicators[3] = indicator03;
            Vector3 cellLocalPositionBottomRight = chessBoard.GetCellLocalPosition(chessBoard.Cols - 1, 0);
            indicator03.transform.localPosition = this.ExtendIndicatorLocalPosition(cellLocalPositionBottomRight);
            indicator03.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }

        /// <summary>
        /// Pushes x and z half a unit further from 0 while keeping their sign, and leaves y as it
        /// is; value / |value| supplies the sign. Example: x = 1.5 becomes 2, and x = -1.5 becomes
        /// -2. Both x and z must be non-zero, because otherwise the sign term is 0 / 0, which is
        /// NaN in float math.
        /// </summary>
        private Vector3 ExtendIndicatorLocalPosition(Vector3 localPosition)
        {
            float oldX = localPosition.x;
            float oldZ = localPosition.z;

            // x -0.5 -> -1
            // z -0.5 -> -1, z 3.5 -> 4
            float newX = (Mathf.Abs(oldX) + 0.5f) * (oldX / Mathf.Abs(oldX));
            float newZ = (Mathf.Abs(oldZ) + 0.5f) * (oldZ / Mathf.Abs(oldZ));

            localPosition.x = newX;
            localPosition.z = newZ;

            return localPosition;
        }

        /// <summary>
        /// Destroys the four stored markers; Unity defers the actual destruction to the end of the
        /// frame. The slots keep their references, which compare equal to null once destroyed, and
        /// the next ShowChessboardIndicatorsHint overwrites all four.
        /// </summary>
        private void HideChessboardIndicatorsHint()
        {
            foreach (GameObject indicator in mChessboardIndicators)
            {
                GameObject.Destroy(indicator);
            }
        }
    }
}
