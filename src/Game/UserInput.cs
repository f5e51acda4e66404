/*
 * Routes touch gestures to the game. Each gesture handler first calls its static override delegate
 * if one is set; otherwise it forwards the gesture to the current GameStateMachine state, and does
 * nothing when there is no current state. Start publishes the instance, installs a global touch
 * filter with FingerGestures and keeps the object across scene loads. DisableAllUserInput fills
 * every override with a no-op so the game state gets nothing, and EnableAllUserInput clears them
 * so routing returns to the state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.GameState;

namespace Telnenex.SailCraft.Game
{
    public class UserInput : MonoBehaviour
    {
        /// <summary>
        /// Static overrides: when a delegate of a kind is non-null, it receives that event and the
        /// game state does not.
        /// </summary>
        public static Action<LongPressGesture> onLongPress;
        public static Action<TapGesture> onTap;
        public static Action<DragGesture> onDrag;
        public static Action<FingerDownEvent> onFingerDown;
        public static Action<FingerUpEvent> onFingerUp;
        public static Action<PinchGesture> onPinch;
        public static Action<TwistGesture> onTwist;
        public static Action<TapGesture> onDoubleTap;

        /// <summary>
        /// Set in Start and cleared in OnDestroy, so Instance is null before Start runs and after
        /// destruction.
        /// </summary>
        private static UserInput mInstance;

        public static UserInput Instance
        {
            get { return mInstance; }
        }

        private ScreenRaycaster mScreenRayCaster;

        /// <summary>
        /// Looked up on this object on first access, then cached.
        /// </summary>
        public ScreenRaycaster screenRayCaster
        {
            get
            {
                if (mScreenRayCaster == null)
                {
                    mScreenRayCaster = GetComponent<ScreenRaycaster>();
                }
                return mScreenRayCaster;
            }
        }

        private void Start()
        {
            mInstance = this;
            FingerGestures.GlobalTouchFilter = FingerGesturesGlobalFilter;
            DontDestroyOnLoad(this);
        }

        private void Update()
        {
        }

        private void OnDestroy()
        {
            mInstance = null;
        }

        private void OnLongPress(LongPressGesture gesture)
        {
            if (onLongPress != null)
            {
                onLongPress(gesture);
            }
            else
            {
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnLongPress(gesture);
                }
            }
        }

        private void OnTap(TapGesture gesture)
        {
            if (onTap != null)
            {
                onTap(gesture);
            }
            else
            {
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnTap(gesture);
                }
            }
        }

        private void OnDoubleTap(TapGesture gesture)
        {
            if (onDoubleTap != null)
            {
                onDoubleTap(gesture);
            }
            else
            {
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnDoubleTap(gesture);
                }
            }
        }

        private void OnDrag(DragGesture gesture)
        {
            if (onDrag != null)
            {
                onDrag(gesture);
            }
            else
            {
                // A drag that NGUI already tracks on a UI object is logged and not passed to the
                // game state. This check applies only when no onDrag override is set.
                if (UICamera.currentTouch != null && UICamera.currentTouch.dragged != null)
                {
                    LoggerSingleton<AppLogger>.Info(string.Format("UICamera.currentTouch.dragged: {0}", UICamera.currentTouch.dragged.name));
                    return;
                }
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnDrag(gesture);
                }
            }
        }

        private void OnFingerDown(FingerDownEvent e)
        {
            if (onFingerDown != null)
            {
                onFingerDown(e);
            }
            else
            {
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnFingerDown(e);
                }
            }
        }

        public void OnFingerUp(FingerUpEvent e)
        {
            if (onFingerUp != null)
            {
                onFingerUp(e);
            }
            else
            {
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnFingerUp(e);
                }
            }
        }

        private void OnPinch(PinchGesture gesture)
        {
            if (onPinch != null)
            {
                onPinch(gesture);
            }
            else
            {
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnPinch(gesture);
                }
            }
        }

        private void OnTwist(TwistGesture gesture)
        {
            if (onTwist != null)
            {
                onTwist(gesture);
            }
            else
            {
                if (GameStateMachine.Instance.Current != null)
                {
                    GameStateMachine.Instance.Current.OnTwist(gesture);
                }
            }
        }

        /// <summary>
        /// Decides whether a touch at a screen position is accepted. Points outside the screen are
        /// rejected. Inside the screen, cameras are tried from highest to lowest depth. The first
        /// camera whose viewport contains the point and whose ray hits a collider decides the
        /// result: true if that camera is in screenRayCaster.Cameras, false otherwise. If no camera
        /// gets such a hit, the touch is accepted.
        /// </summary>
        private bool FingerGesturesGlobalFilter(int fingerIndex, Vector2 position)
        {
            bool isInScreen = true;
            if (position.x < 0 || position.x > Screen.width)
            {
                isInScreen = false;              
            }

            if (isInScreen)
            {
                if (position.y < 0 || position.y > Screen.height)
                {
                    isInScreen = false;
                }
            }

            if (isInScreen)
            {
                List<UnityEngine.Camera> sortedCamera = new List<UnityEngine.Camera>(UnityEngine.Camera.allCameras);
                // Descending depth order, so a camera at depth 5 is tried before one at depth 0.
                sortedCamera.Sort((x, y) =>
                {
                    if (x == null || y == null)
                    {
                        LoggerSingleton<AppLogger>.Info("Camera is null.");
                    }
                    if (x.depth > y.depth)
                    {
                        return -1;
                    }
                    else
                    {
                        if (x.depth < y.depth)
                        {
                            return 1;
                        }
                        return 0;
                    }
                });

                for (int i = 0; i < sortedCamera.Count; i++)
                {
                    Vector3 cameraPosition = sortedCamera[i].ScreenToViewportPoint(position);
                    // A camera that gives no numeric viewport position for the point is skipped.
                    if (Single.IsNaN(cameraPosition.x) || Single.IsNaN(cameraPosition.y))
                    {
                        continue;
                    }
                    if (cameraPosition.x < 0 || cameraPosition.x > 1 || cameraPosition.y < 0 ||
                        cameraPosition.y > 1)
                    {
                        continue;
                    }
                    Ray ray = sortedCamera[i].ScreenPointToRay(new Vector3(position.x, position.y, 0));
                    // The ray reaches as far as the camera's far clip plane and tests only layers
                    // in its culling mask.
                    if (Physics.Raycast(ray, sortedCamera[i].farClipPlane, sortedCamera[i].cullingMask))
                    {
                        for (int j = 0; j < screenRayCaster.Cameras.Length; j++)
                        {
                            if (screenRayCaster.Cameras[j] == sortedCamera[i])
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
            }
            return isInScreen;
        }

        /// <summary>
        /// When toggled is true, layerMask is ORed into the ignore mask; when false, its bits are
        /// cleared. For example, ignore 0b0011 with mask 0b0100 becomes 0b0111, and turning it off
        /// gives 0b0011 again. Nothing happens when the object has no ScreenRaycaster.
        /// </summary>
        public void ToggleIgnoreLayerMask(LayerMask layerMask, bool toggled)
        {
            ScreenRaycaster screenRaycaster = this.GetComponent<ScreenRaycaster>();
            if (screenRaycaster != null)
            {
                if (toggled)
                {
                    screenRaycaster.IgnoreLayerMask = screenRaycaster.IgnoreLayerMask | layerMask;
                }
                else
                {
                    screenRaycaster.IgnoreLayerMask = screenRaycaster.IgnoreLayerMask & ~layerMask;
                }
            }
        }

        /// <summary>
        /// No-op handlers swallow every event before it reaches the game state. onDoubleTap is
        /// included here.
        /// </summary>
        public void DisableAllUserInput()
        {
            onDoubleTap = NonResponse;
            onDrag = NonResponse;
            onFingerDown = NonResponse;
            onFingerUp = NonResponse;
            onLongPress = NonResponse;
            onPinch = NonResponse;
            onTap = NonResponse;
            onTwist = NonResponse;
        }

        public void EnableAllUserInput()
        {
            // Null restores forwarding to the current game state for every kind, and also clears
            // any override other code has set.
            onDoubleTap = null;
            onDrag = null;
            onFingerDown = null;
            onFingerUp = null;
            onLongPress = null;
            onPinch = null;
            onTap = null;
            onTwist = null;
        }

        /// <summary>
        /// There are two overloads so one no-op fits every delegate: Gesture for the gesture
        /// delegates and FingerEvent for finger down and up.
        /// </summary>
        private void NonResponse(Gesture gesture)
        {
        }

        private void NonResponse(FingerEvent finger)
        {
        }
    }
}
