/*
 * Runs the hometown lobby: Enter loads the scene, and the first eInit switch starts the music and
 * the wave loop and may open UITownHud with the stored parameters. Drag, pinch and twist gestures
 * drive Commander's camera pan, zoom and rotation, all gated by CanHandleCameraMotionWithGesture.
 * Taps go to lobby picking, and finger up is forwarded to the fleet screen when it is open. Exit
 * ends the wave-sound coroutine by clearing its flag and stopping it on SoundManager.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Common;
using DG.Tweening;
using Telnenex.SailCraft.Game.ShipModels;
using UnityEngine.SceneManagement;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Sound;

namespace Telnenex.SailCraft.Game.GameState
{
    public class LobbyState : GameState
    {
        const float OPEN_UI_DELAY_DURATION = 0.36f;

        /// <summary>
        /// Each member is one bit, so flags combine with OR. For example, eFlagTownHud | eFlagShop
        /// is 1 | 8 = 9.
        /// </summary>
        public enum Flags
        {
            eFlagTownHud    = 1 << 0,
            eFlagFleet      = 1 << 1,
            eFlagMatch      = 1 << 2,
            eFlagShop       = 1 << 3,
            eFlagShips      = 1 << 4,
        }

        /// <summary>
        /// Arguments for UITownHud on the first init. They are replaced with an empty array once
        /// passed on.
        /// </summary>
        public object[] parameters;


        public LobbyState(int flags)
        {
            this.flags = flags;
        }

        public int flags { get; set; }

        /// <summary>
        /// Returns true only when every bit of flag is set. With flags 9, eFlagShop gives 9 &amp; 8
        /// = 8 (true) and eFlagFleet gives 9 &amp; 2 = 0 (false).
        /// </summary>
        public bool HasFlag(Flags flag)
        {
            return (flags & (int)flag) == (int)flag;
        }

        public override void Enter()
        {
            SceneManager.LoadScene(SceneInfoManager.SCENE_NAME_HOMETOWN);
        }

        public GameState.SubState subState;
        /// <summary>
        /// Guard for the PlayWaveSound loop. Exit clears it.
        /// </summary>
        private bool playingWaveSoundLoop = false;

        public void SwitchSubState(SubState nextState)
        {
            // Music, the wave loop and the town HUD start only on the eNone to eInit transition.
            if (this.subState.Equals(SubState.eNone) && nextState.Equals(SubState.eInit))
            {
                SoundManager.Instance.PlayBGM("bgm_main_loop", 2);
                SoundManager.Instance.PlaySoundEffect("bgm_wave_loop", true);

                if (HasFlag(Flags.eFlagTownHud))
                {
                    UIMgr.Instance.PopAllAndOpen("UITownHud", null, parameters);
                    parameters = new object[0];
                }
            }
            this.subState = nextState;

            if (this.OnSubStateSwitched != null)
            {
                this.OnSubStateSwitched.Invoke(nextState);
            }
        }

        /// <summary>
        /// While the flag is set, plays one of three wave clips chosen at random and then waits.
        /// The integer Random.Range excludes its maximum, so the index is 0 to 2 and the wait is 10
        /// to 29 seconds. Clearing the flag ends the loop at its next check after the wait.
        /// </summary>
        System.Collections.IEnumerator PlayWaveSound()
        {
            playingWaveSoundLoop = true;

            string[] wavesound = {"sfx_wave_once", "sfx_wave01_once", "sfx_wave02_once"}; 

            while (playingWaveSoundLoop)
            {
                int sketch = Random.Range(0, 3);
                int nextTime = Random.Range(10, 30);
                SoundManager.Instance.PlaySoundEffect(wavesound[sketch]);
               
                yield return new WaitForSeconds(nextTime);
            }
        }

        public override void Exit()
        {
            playingWaveSoundLoop = false;
            SoundManager.Instance.StopCoroutine("PlayWaveSound");
        }

        public override void Update()
        {
        }

        public override void OnTap(TapGesture gesture)
        {
            // The selection is passed on even when it is null.
            Commander.Instance.PickGameObjectInLobbyState(gesture.Selection);
        }

        /// <summary>
        /// Checks run in order and the first match allows the gesture: the town HUD fully visible,
        /// then the fleet screen, then a gesture that started on the ground collider, then the
        /// visit screen.
        /// </summary>
        private bool CanHandleCameraMotionWithGesture(Gesture gesture)
        {
            //主城主层
            if (UITownHud.AllUIPanelsVisible)
            {
                return true;
            }
            //舰队编辑层非移动舰队就能移动场景
            if (UIFleet.Instance != null && UIFleet.Instance.gameObject.activeInHierarchy)
            {
                // On the fleet screen the camera may move outside edit mode. In edit mode it may
                // move only if the gesture started on the ground collider.
                if (UIFleet.Instance.CurrentFleetLineUpMode != UIFleet.FleetLineUpMode.EditMode || (gesture.StartSelection != null && gesture.StartSelection.layer == LayerUtils.LayerGroundCollider))
                    return true;
            }
            //主城层的其他UI可滑动背景
            if (gesture.StartSelection != null && gesture.StartSelection.layer == LayerUtils.LayerGroundCollider)
                return true;
            //参观层
            if (UIVisit.Instance != null && UIVisit.Instance.gameObject.activeInHierarchy)
            {
                return true;
            }          

            return false;
        }

        public override void OnDrag(DragGesture gesture)
        {
            if (!CanHandleCameraMotionWithGesture(gesture))
            {
                return;
            }

            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
				Commander.Instance.DragToStartMoveCamera(gesture.Position);
            }
            else if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                // If the camera drag is not active yet, the update phase starts it, so a drag
                // whose Started phase was missed or refused still pans once it is allowed.
                if (!Commander.Instance.IsDraggingToMoveCamera())
                {
                    Commander.Instance.DragToStartMoveCamera(gesture.Position);
                }

                if (Commander.Instance.IsDraggingToMoveCamera())
                {
                    // A zero movement since the last update is skipped.
                    if (gesture.DeltaMove.sqrMagnitude > 0)
                    {
                        Commander.Instance.DraggingToMoveCamera(gesture.Position);                    
                    }
                }
            }                                    
            else if (gesture.Phase == ContinuousGesturePhase.Ended)
            {
                if (Commander.Instance.IsDraggingToMoveCamera())
                {
                    Commander.Instance.EndDragToMoveCamera(gesture.Position);
                }
            }
        }

        public override void OnPinch(PinchGesture gesture)
        {
			if (!CanHandleCameraMotionWithGesture(gesture))
			{
				return;
			}

            // Zoom works only when Commander enables it, and it passes the current gap between the
            // fingers at each phase.
            if (Commander.Instance.EnableZoomCamera)
            {
                if (gesture.Phase == ContinuousGesturePhase.Started)
                {
                    Commander.Instance.StartZoomCamera(gesture.Gap);
                }
                else if (gesture.Phase == ContinuousGesturePhase.Updated)
                {
                    Commander.Instance.ZoomingCamera(gesture.Gap);
                }
                else if (gesture.Phase == ContinuousGesturePhase.Ended)
                {
                    Commander.Instance.EndZoomCamera();
                }
            }
        }

        public override void OnFingerDown(FingerDownEvent e)
        {
        }

        public override void OnFingerUp(FingerUpEvent e)
        {
            // Finger up is forwarded only while the fleet screen is active in the hierarchy.
            if (UIFleet.Instance != null && UIFleet.Instance.gameObject.activeInHierarchy)
            {
                UIFleet.Instance.NotifyFingerUpEventToShapeControls(e);
            }
        }

        public override void OnTwist(TwistGesture gesture)
        {
            if (!CanHandleCameraMotionWithGesture(gesture))
            {
                return;
            }

            //此时为编辑模式，不允许旋转场景
            if (UIFleet.Instance != null && UIFleet.Instance.gameObject.activeInHierarchy)
            {
                return;
            }

			// Rotation works only when Commander enables it, and each phase passes the twist's
			// delta rotation.
			if (Commander.Instance.EnableRotateCamera)
			{
				if (gesture.Phase == ContinuousGesturePhase.Started)
				{
					Commander.Instance.StartRotateCamera(gesture.DeltaRotation);
				}
				else if (gesture.Phase == ContinuousGesturePhase.Updated)
				{
					Commander.Instance.RotatingCamera(gesture.DeltaRotation);
				}
				else if (gesture.Phase == ContinuousGesturePhase.Ended)
				{
					Commander.Instance.EndRotateCamera(gesture.DeltaRotation);
				}
			}
        }

        public override void OnLongPress(LongPressGesture gesture)
        {
        }

        public override void OnDoubleTap(TapGesture gesture)
        {
        }
    }
}
