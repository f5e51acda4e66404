/*
 * Runs the battle phase of the game state machine. Enter fires onEnter and then requests the
 * playground scene; Exit tears the battle down and fires onExit last. Touch gestures are turned
 * into Commander calls for camera drag and zoom, for dragging the skill indicator's sight bead,
 * and for normal attacks, and each handler first checks CanHandleCameraMotion. The mDragStarted
 * flag is shared by OnDrag, OnFingerDown and OnFingerUp, so a finger lifted at the end of a drag
 * does not also count as an attack tap. SwitchSubState rebuilds the battle HUD only on the first
 * move from eNone to eInit.
 */
using UnityEngine;
using System;
using Telnenex.SailCraft.Game.View;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using DG.Tweening;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Sound;

namespace Telnenex.SailCraft.Game.GameState
{
	public class BattleState : GameState 
	{
		/// <summary>
		/// Invoked at the start of Enter, before the scene load is requested.
		/// </summary>
		public System.Action onEnter;
		/// <summary>
		/// Invoked as the last step of Exit, after sounds, playground, battle process and playback
		/// flag have been reset.
		/// </summary>
		public System.Action onExit;
		/// <summary>
		/// Defaults to eNone, and only the transition out of eNone decides whether the HUD is
		/// rebuilt.
		/// </summary>
		GameState.SubState mSubState;
		/// <summary>
		/// Set when a drag starts on a selection, cleared when the drag ends or a new finger goes
		/// down; while true, OnFingerUp ignores the release.
		/// </summary>
		bool mDragStarted = false;

		public BattleState()
		{
		}

		/// <summary>
		/// Stores nextState before notifying OnSubStateSwitched, so listeners that read the state
		/// already see the new value.
		/// </summary>
		public void SwitchSubState (GameState.SubState nextState)
		{
			LoggerSingleton<AppLogger>.Info (string.Format ("Battle State Switch From {0} To {1}", mSubState, nextState));
			if (mSubState == GameState.SubState.eNone) {
				// Only eNone followed by eInit reopens the HUD; a later eInit, or eNone followed
				// by eUpdate, leaves the current UI in place.
				if (nextState == GameState.SubState.eInit) {
					//enter the battlestate,the first time,recreate the ui
					UIMgr.Instance.PopAllAndOpen ("UIBattleHud");
				}
			}
			mSubState = nextState;

			if (OnSubStateSwitched != null) {
				OnSubStateSwitched (nextState);
			}
		}

		public override void Enter ()
		{
            if (onEnter != null)
            {
                onEnter();
            }

			// The scene is requested after onEnter, so anything onEnter prepares is set before the
			// playground scene takes over.
			UnityEngine.SceneManagement. SceneManager.LoadScene(SceneInfoManager.SCENE_NAME_PLAYGROUND);
		}

		public override void Exit ()
		{
            SoundManager.Instance.StopAllSoundEffect();

            // The playground may not exist, for example if the state exits before its scene has
            // loaded.
            if (Playground.Instance != null)
            {
                Playground.Instance.GameOver();
            }

            BattleProcess.Instance.Clear();

            // The playback flag is static, so it is cleared here to keep the next battle from
            // starting in playback mode.
            if (UIBattleHud.IsPlayBack)
            {
                UIBattleHud.IsPlayBack = false;
            }

			if (onExit != null) {
				onExit ();
			}
		}

		public override void Update()
		{

		}

		public override void OnTap(TapGesture gesture)
		{
			if(!CanHandleCameraMotion())
			{
				return;
			}

			// Taps that hit nothing are ignored; a hit object is handed to Commander to pick.
			if(gesture.Selection != null)
			{
				Commander.Instance.PickGameObjectInBattleState(gesture.Selection);
			}
		}

        public override void OnDoubleTap(TapGesture gesture)
        {
            LoggerSingleton<AppLogger>.Info(string.Format("OnDoubleTap in BattleState, Selection: {0}", gesture.Selection == null ? "None" : gesture.Selection.name));
            if (!CanHandleCameraMotion())
            {
                return;
            }

            if (gesture.Selection != null)
            {
                GameObject go = gesture.Selection;

                // Only double taps on the ground collider layer, with the HUD active, change the
                // camera view; other layers do nothing.
                if (go.layer == LayerUtils.LayerGroundCollider)
                {
                    if (UIBattleHud.Instance != null && UIBattleHud.Instance.gameObject.activeSelf)
                    {
                        UIBattleHud.Instance.HandleDoubleTapToChangeCameraViewChessboard();
                    }
                }
            }
        }


		//拖动操作时，才开始移动镜头。
        public override void OnDrag(DragGesture gesture)
        {
            if (!CanHandleCameraMotion())
            {
                return;
            }

            ContinuousGesturePhase dragPhase = gesture.Phase;

            // A drag only begins when it starts on a selection, and that is also the only place
            // mDragStarted is set.
            if (dragPhase == ContinuousGesturePhase.Started)
            {
                if (gesture.Selection != null)
                {
                    mDragStarted = true;
                    if (UIBattleHud.Instance != null && UIBattleHud.Instance.gameObject.activeSelf)
                    {
                        GameObject go = gesture.Selection;
                        
                        // Dragging from the skill indicator moves its sight bead; any other start,
                        // or any start while the HUD is inactive, drags the camera instead.
                        if(go.CompareTag("SkillIndicator"))
                        {
                            Vector3 worldPos;
                            if (Utils.Utils.ScreenPointRaycastToSeaSurface(gesture.Position, out worldPos))
                            {
                                Commander.Instance.DragSkillIndicatorSightbead(worldPos, false);
                            }
                            // The bead drag starts even when the raycast misses the sea surface;
                            // only the initial bead move is skipped.
                            Commander.Instance.StartDragSkillIndicatorSightBead();
                        }
                        else
                        {
                            Commander.Instance.DragToStartMoveCamera(gesture.Position);
                        }
                       
                    }
                    else
                    {
                        Commander.Instance.DragToStartMoveCamera(gesture.Position);
                    }
                }
            }
            else if (dragPhase == ContinuousGesturePhase.Updated)
            {
                // During the player's turn an active bead drag wins over camera movement; outside
                // the turn only the camera can move.
                if (UIBattleHud.Instance != null && UIBattleHud.Instance.IsInTurn)
                {
                    //如果正处于当前回合中,并且没有触碰在技能指示范围。而是在海平面上,才移动镜头
                    if (Commander.Instance.IsDragingSkillIndicatorSightBead)
                    {
                        Vector3 worldPos = Utils.Utils.ScreenPointToSeaSurfacePoint(gesture.Position);
                        Commander.Instance.DragSkillIndicatorSightbead(worldPos, false);

                    }
                    else if (Commander.Instance.IsDraggingToMoveCamera())
                    {
                        // Updates with zero movement are skipped so the camera is not moved on an
                        // unchanged position.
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
            else if (dragPhase == ContinuousGesturePhase.Ended)
            {
                // Cleared before any branch, so the flag resets whether or not a bead or camera
                // drag was active.
                mDragStarted = false;

                if (UIBattleHud.Instance != null && UIBattleHud.Instance.IsInTurn)
                {
                    if (Commander.Instance.IsDragingSkillIndicatorSightBead)
                    {
                        Vector3 worldPos;
                        if (Utils.Utils.ScreenPointRaycastToSeaSurface(gesture.Position, out worldPos))
                        {
                            // The release passes true here, where the moves during the drag pass
                            // false; the bead drag is stopped even if the raycast misses.
                            Commander.Instance.DragSkillIndicatorSightbead(worldPos, true);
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
			if(!CanHandleCameraMotion())
			{
				return;
			}
				
			// Started records the initial finger gap, Updated zooms against the current gap, and
			// Ended closes the zoom.
			ContinuousGesturePhase pinchPhase = gesture.Phase;

            if (pinchPhase == ContinuousGesturePhase.Started)
            {
                Commander.Instance.StartZoomCamera(gesture.Gap);
            }
            else if (pinchPhase == ContinuousGesturePhase.Updated)
            {
                Commander.Instance.ZoomingCamera(gesture.Gap);
            }
            else if(pinchPhase == ContinuousGesturePhase.Ended)
            {
                Commander.Instance.EndZoomCamera();
            }
		}

		public override void OnFingerDown (FingerDownEvent e)
		{
			if(!CanHandleCameraMotion())
			{
				return;
			}
			
			mDragStarted = false;

			// A ship skill panel shown in this same frame stays open; otherwise the touch only
			// closes the panel and is consumed.
			if(UIShipSkill.Instance.IsOpen && UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount)
			{
				UIShipSkill.Instance.Hide();
				return;
			}

			if(e.Selection != null)
			{
				GameObject go = e.Selection;

				// 判定条件里面增加UIBattleHud.IsPlayback == false 是因为回播的时候有时候UIBattleHud.CanProcessBattleMsg会被设置为false
				// 这样会导致点击敌人无法显示技能指示面板,回播的时候无需去关注话UIBattleHud.CanProcessBattleMsg
				if(go.layer == LayerUtils.LayerChessBoardCell && UIBattleHud.Instance.CanProcessBattleMsg && UIBattleHud.IsPlayBack == false)
				{
					GridUnit gridUnit = go.GetComponent<GridUnit>();
					if(gridUnit != null && UIBattleHud.Instance != null)
					{
						// In the player's turn, touching a cell whose owner's Uin differs from the
						// local player's shows the normal attack indicator there and starts the
						// bead drag; the local player's own cells do nothing. Outside the turn a
						// warning is shown instead.
						if(UIBattleHud.Instance.IsInTurn)
						{
							if(gridUnit.owner.Uin != BattleProcess.Instance.LocalPlayer.Uin)
							{
								Commander.Instance.ShowNormalAttackSkillIndictorAtGrid(gridUnit);
								Commander.Instance.StartDragSkillIndicatorSightBead();
							}
						}
						else
						{
							UIBattleHud.Instance.PlayWarningMsg(UIBattleHud.Warning_Msg_Enermy_Turn);
						}
					}
				}
			}
		}

		public override void OnTwist(TwistGesture gesture)
		{
		 
		}

		public override void OnFingerUp (FingerUpEvent e)
		{
			// 解决一种特殊情况，当drag的手势是点击技能指示器之后拖动，进行镜头的拖动的时候,手势中的Selection是技能指示的gameobject.
			// 这样会导致本次点击会触发射击指令的Commander.Instance.CommandNormalAttack();，这种情况下是不合理的所以屏蔽掉
			// 当出界的时候会将拖动标志置为false，所以下面添加此判断进行拦截.
			if (mDragStarted == true) {
				return ;
			}
			
			if(!CanHandleCameraMotion())
			{
				return;
			}
			
			// These panels let drag, pinch and tap through CanHandleCameraMotion, but a finger-up
			// with one of them active never attacks or cancels.
			if(UIViewRivalLineup.IsActive || UIOpenChest.IsActive)
			{
				return;
			}

			if(e.Selection != null)
			{
				GameObject go = e.Selection;
				// Releasing on the indicator fires a normal attack in the player's turn or shows a
				// warning otherwise; releasing on anything else cancels the normal skill. With any
				// selection, the bead drag is stopped afterwards.
				if ( go.CompareTag("SkillIndicator") )
				{
					if(UIBattleHud.Instance != null && UIBattleHud.Instance.IsInTurn)
					{
						Commander.Instance.CommandNormalAttack();
					}
					else
					{
						UIBattleHud.Instance.PlayWarningMsg(UIBattleHud.Warning_Msg_Enermy_Turn);
					}
				}
				else
				{
					Commander.Instance.CancelCommandNormalSkill();
				}
				Commander.Instance.StopDragSkillIndicatorSightBead();
			}
			else
			{
				// With nothing under the finger only the normal skill is cancelled; the bead drag
				// is not stopped here.
				Commander.Instance.CancelCommandNormalSkill();
			}
		}

        public override void OnLongPress(LongPressGesture gesture)
        {
        }

		/// <summary>
		/// 能否处理镜头的拖动操作.只要主界面显示便可
		/// </summary>
		/// <returns></returns>
		bool CanHandleCameraMotion()
		{
            // Besides the fully visible battle HUD, the rival lineup and chest opening views also
            // allow gestures.
            if (UIBattleHud.AllUIPanelsVisible || UIViewRivalLineup.IsActive || UIOpenChest.IsActive)
			{
				return true;
			}

			return false;
		}
	}
}
