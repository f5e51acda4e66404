/*
 * Drives the guided tutorial battle: Enter loads the guide scene and its music, the first switch
 * from eNone to eInit opens the battle HUD, and Exit tears down the playground and the battle
 * process. Touch handlers pass input to Commander only when every battle HUD panel is visible and
 * the current tuition reports that it is in its stage. OnFingerDown, OnDrag and OnFingerUp
 * together handle one press. Finger down may arm a skill indicator and set the restriction flag. A
 * drag sets mDragStarted so finger up ignores the release. Finger up then fires or cancels the
 * attack and clears the restriction.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using UnityEngine.SceneManagement;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.View;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Sound;


namespace Telnenex.SailCraft.Game.GameState
{
    public class GuideState : GameState
    {
        /// <summary>
        /// Starts at eNone, so the HUD setup in SwitchSubState runs only on the first switch to
        /// eInit.
        /// </summary>
        private SubState mSubState = SubState.eNone;
        /// <summary>
        /// Set on finger down while a guide mask clone or a pop message is showing. While it is
        /// set, drags are ignored, the sightbead drag is not started, and a release off the
        /// indicator replays the tuition step. It is cleared at the end of OnFingerUp.
        /// </summary>
        private bool mShouldOnlyCastSkillOnTuitionCell;
        /// <summary>
        /// Set when a drag starts on an object, so OnFingerUp skips that release and the drag is
        /// not also handled as a tap. Reset on finger down and when the drag ends.
        /// </summary>
        private bool mDragStarted;

        public GuideState()
        {

        }

        /// <summary>
        /// Only the eNone to eInit transition replaces every open UI with the battle HUD and hides
        /// a black transition that is not disabled. Any other switch just records the new value and
        /// notifies listeners.
        /// </summary>
        public void SwitchSubState(SubState nextSubState)
        {

            if (this.mSubState.Equals(SubState.eNone) && nextSubState.Equals(SubState.eInit))
            {
                UIMgr.Instance.PopAllAndOpen("UIBattleHud");

                if (UIBlackTransition.Instance.State != UIBlackTransition.TransitionState.Disable)
                {
                    UIBlackTransition.Instance.Hide(true, 0.3f);
                }
            }

            this.mSubState = nextSubState;

            // Listeners run after mSubState is updated, so they already see the new sub-state.
            if (this.OnSubStateSwitched != null)
            {
                this.OnSubStateSwitched.Invoke(nextSubState);
            }
        }

        public override void Enter()
        {
            SceneManager.LoadScene(SceneInfoManager.SCENE_NAME_GUIDE);

            //播放背景音乐
            SoundManager.Instance.PlayBGM("bgm_bonusbattle_loop", 2);
        }

        public override void Exit()
        {
            // Effects are stopped before teardown so none keep playing after the state is left.
            // GameOver runs only if a playground exists, while BattleProcess is cleared every
            // time.
            SoundManager.Instance.StopAllSoundEffect();

            if (Playground.Instance != null)
            {
                Playground.Instance.GameOver();
            }
            BattleProcess.Instance.Clear();
        }

        public override void Update()
        {
        }

        public override void OnTap(TapGesture gesture)
        {
            // Taps are ignored unless every battle HUD panel is visible, and a tap on empty space
            // picks nothing.
            if (!CanHandleCameraMotion())
                return;

            if (gesture.Selection != null)
            {
                Commander.Instance.PickGameObjectInBattleState(gesture.Selection);
            }
        }

        public override void OnDrag(DragGesture gesture)
        {
            if (!CanHandleCameraMotion())
                return;

            // Drags count only while a tuition is active and in its stage.
            if (TuitionMgr.Instance.CurrentTuition == null || !(TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface).IsInTuitionStage())
                return;

            // During a restricted press the drag is dropped entirely, so only the release on the
            // guided cell matters.
            if (mShouldOnlyCastSkillOnTuitionCell)
                return;

            // A drag that starts with no selection does nothing, so its later phases find neither
            // the sightbead drag nor the camera drag active.
            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                if (gesture.Selection != null)
                {
                    mDragStarted = true;
                    //在回合内时圈选技能范围，在回合外或不可操作的格子以外的地方拖拽视为移动摄像机
                    if (UIBattleHud.Instance != null && UIBattleHud.Instance.IsInTurn)
                    {
                        var selection = gesture.Selection;
                        // During the player's turn, a drag that starts on the SkillIndicator first
                        // moves the sightbead to the sea-surface hit point (only if the ray hits)
                        // and then starts dragging it. Any other start pans the camera.
                        if ("SkillIndicator".Equals(selection.tag))
                        {
                            Vector3 position;
                            if (Utils.Utils.ScreenPointRaycastToSeaSurface(gesture.Position, out position)) {
                                Commander.Instance.DragSkillIndicatorSightbead(position, false);
                            }
                            Commander.Instance.StartDragSkillIndicatorSightBead();
                        }
                        else {
							Commander.Instance.DragToStartMoveCamera(gesture.Position);
						}
                    }
                    else {
                        Commander.Instance.DragToStartMoveCamera(gesture.Position);
                    }
                }
            }
            else if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                // During the player's turn the sightbead follows the finger. Otherwise the camera
                // pans, and an update with a zero delta is skipped.
                if (UIBattleHud.Instance != null && UIBattleHud.Instance.IsInTurn)
                {
                    if (Commander.Instance.IsDragingSkillIndicatorSightBead)
                    {
                        // Unlike the start and end phases, this uses the plain conversion and does
                        // not check for a raycast hit.
                        var position = Utils.Utils.ScreenPointToSeaSurfacePoint(gesture.Position);
                        Commander.Instance.DragSkillIndicatorSightbead(position, false);
                    }
                    else if (Commander.Instance.IsDraggingToMoveCamera())
                    {
                        if (gesture.DeltaMove.sqrMagnitude > 0)
                        {
                            Commander.Instance.DraggingToMoveCamera(gesture.Position);
                        }
                    }
                }
                else
                {
                    if (Commander.Instance.IsDraggingToMoveCamera())
                    {
						if (gesture.DeltaMove.sqrMagnitude > 0)
						{
							Commander.Instance.DraggingToMoveCamera(gesture.Position);
						}
                    }
                }
            }
            else if (gesture.Phase == ContinuousGesturePhase.Ended)
            {
                // Clearing the flag here lets the next plain release be handled as a tap again.
                mDragStarted = false;
                //回合内发技能并取消摄像机移动
                if (UIBattleHud.Instance != null && UIBattleHud.Instance.IsInTurn)
                {
                    if (Commander.Instance.IsDragingSkillIndicatorSightBead)
                    {
                        Vector3 position;
                        if (Utils.Utils.ScreenPointRaycastToSeaSurface(gesture.Position, out position))
                        {
                            // The final position is passed with true, where the in-progress calls
                            // pass false, and the drag is then stopped.
                            Commander.Instance.DragSkillIndicatorSightbead(position, true);
                        }
                        Commander.Instance.StopDragSkillIndicatorSightBead();
                    }
                    else if (Commander.Instance.IsDraggingToMoveCamera())
                    {
                        Commander.Instance.EndDragToMoveCamera(gesture.Position);
                    }
                }
                else
                {
                    if (Commander.Instance.IsDraggingToMoveCamera())
                    {
                        Commander.Instance.EndDragToMoveCamera(gesture.Position);
                    }
                }
            }
        }

        public override void OnPinch(PinchGesture gesture)
        {
        }

        public override void OnFingerDown(FingerDownEvent e)
        {
            if (!CanHandleCameraMotion())
                return;

            if (TuitionMgr.Instance.CurrentTuition == null || !(TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface).IsInTuitionStage())
                return;

            // Each new press starts with no drag recorded.
            mDragStarted = false;

            // The skill panel is closed on a new press unless it was opened in this same frame.
            if (UIShipSkill.Instance.gameObject.activeSelf)
            {
                if (UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount)
                {
                    //如果不是当前帧打开层调用的长按，就关闭面板
                    UIShipSkill.Instance.Hide();
                }
            }

            if (e.Selection != null)
            {
                var selection = e.Selection;
                // The restriction is chosen before any other step of the press, so the rest of the
                // handler and OnFingerUp already see it.
                if (UIGuideMask.Instance.ClonedObject != null || UIPopMessage.Instance.gameObject.activeInHierarchy) {
                    mShouldOnlyCastSkillOnTuitionCell = true;
                }
                // When battle messages can be processed, only certain objects are accepted: any
                // chessboard cell when there is no mask clone, or only the cloned object itself
                // when there is one.
                if (UIBattleHud.Instance.CanProcessBattleMsg)
                {
                    //仅指定格子可点击
                    if ((UIGuideMask.Instance.ClonedObject == null && selection.layer == LayerUtils.LayerChessBoardCell) || (UIGuideMask.Instance.ClonedObject != null && UIGuideMask.Instance.ClonedObject == selection))
                    {
                        GridUnit gridUnit = selection.GetComponent<GridUnit>();
                        // During the player's turn, a grid cell shows the normal-attack indicator
                        // and, unless restricted, starts the sightbead drag. During the enemy's
                        // turn it shows a warning instead.
                        if (gridUnit != null && UIBattleHud.Instance != null)
                        {
                            //回合内需算出技能范围，显示预警
                            if (UIBattleHud.Instance.IsInTurn)
                            {
                                Commander.Instance.ShowNormalAttackSkillIndictorAtGrid(gridUnit);
                                if (!mShouldOnlyCastSkillOnTuitionCell) {
                                    Commander.Instance.StartDragSkillIndicatorSightBead();
                                }
                            }
                            else
                            {
                                UIBattleHud.Instance.PlayWarningMsg(UIBattleHud.Warning_Msg_Enermy_Turn);
                            }

                            // The mask and the pop message close whenever a grid cell is accepted,
                            // whichever side's turn it is.
                            UIGuideMask.Instance.Close();
                            UIPopMessage.Close();
                        }
                        // Picking still runs for an accepted selection that has no GridUnit.
                        Commander.Instance.PickGameObjectInBattleState(e.Selection);
                    }
                }
            }

            //判断技能界面被打开的条件是否满足
            if (UIShipSkill.Instance.gameObject.activeSelf)
            {
                // This repeats the check after picking. A panel whose recorded frame equals
                // Time.frameCount was opened during this event, so it stays open.
                if (UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount)
                {
                    //如果不是当前帧打开层调用的长按，就关闭面板
                    UIShipSkill.Instance.Hide();
                }
            }

        }

        public override void OnTwist(TwistGesture gesture)
        {
        }

        public override void OnFingerUp(FingerUpEvent e)
        {
            if (!CanHandleCameraMotion())
                return;

            if (TuitionMgr.Instance.CurrentTuition == null || !(TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface).IsInTuitionStage())
                return;

            // A release that ends a drag is not treated as a tap.
            if (this.mDragStarted)
                return;

            if (e.Selection != null)
            {
                var selection = e.Selection;

                //点到技能加点端
                if ("SkillIndicator".Equals(selection.tag))
                {
                    //发技能
                    if (UIBattleHud.Instance.IsInTurn)
                    {
                        // A tap on the indicator during the player's turn commands the normal
                        // attack.
                        Commander.Instance.CommandNormalAttack();
                    }
                    else
                    {
                        UIBattleHud.Instance.PlayWarningMsg(UIBattleHud.Warning_Msg_Enermy_Turn);
                    }
                }
                else
                {
                    //点到技能加点端之外的格子
                    Commander.Instance.CancelCommandNormalSkill();
                    // During a restricted press, a release off the indicator replays the current
                    // tuition step so the player is guided again.
                    if (mShouldOnlyCastSkillOnTuitionCell) {
                        (TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface).ReplayTuitionStep();
                    }
                }
            }
            else
            {
                //啥也没点到
                Commander.Instance.CancelCommandNormalSkill();
                if (mShouldOnlyCastSkillOnTuitionCell) {
                    (TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface).ReplayTuitionStep();
                }
            }

            // The restriction is cleared only here. The early returns above leave it set until a
            // later finger up reaches this line.
            mShouldOnlyCastSkillOnTuitionCell = false;
        }

        public override void OnLongPress(LongPressGesture gesture)
        {
        }

        public override void OnDoubleTap(TapGesture gesture)
        {
        }

        /// <summary>
        /// Returns true only when every battle HUD panel is visible.
        /// </summary>
        private bool CanHandleCameraMotion()
        {
            //战斗层
            if (UIBattleHud.AllUIPanelsVisible)
                return true;

			return false;
        }
    }
}
