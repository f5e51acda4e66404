/*
 * Shows one shared pop message beside a target, with an arrow pointing at it: a scene Transform,
 * an NGUI widget or a box collider. A ShowPopMessage overload styles the popup and turns the
 * target into a point in UIRoot local space through a matching ShowPopInfo overload. The core
 * ShowPopInfo stores that point and sets a counter so that the next two LateUpdate passes size the
 * container, place it beside the point according to relativePivot and shift the label back inside
 * the root panel. Asking again for the target that is already shown closes the popup instead.
 * Close can come from callers, a touch release in a later frame or the background click; it may
 * play a scale and fade animation, then deactivates the object and runs the caller's callback
 * once.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    using Camera = UnityEngine.Camera;
    using Common = Telnenex.SailCraft.Common;
    /// <summary>
    /// One instance is shared through the static Instance property, and every ShowPopMessage
    /// overload works on it.
    /// </summary>
    public class UIPopMessage : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake and by the Instance getter, and cleared in OnDestroy; the static Close acts
        /// only on this object.
        /// </summary>
        private static UIPopMessage mInstance;

        [SerializeField]
        private UILabel labelTip;
        [SerializeField]
        private UISprite spriteBackground;

        [Space(10)]
        [SerializeField]
        private GameObject leftArrow;
        [SerializeField]
        private GameObject rightArrow;
        [SerializeField]
        private GameObject topArrow;
        [SerializeField]
        private GameObject bottomArrow;

        [SerializeField]
        private UISprite sptriteLeftArrow;
        [SerializeField]
        private UISprite spriteRightArrow;
        [SerializeField]
        private UISprite spriteTopArrow;
        [SerializeField]
        private UISprite spriteBottomArrow;

        [Space(10)]
        [SerializeField]
        private UIWidget container;

        /// <summary>
        /// Chooses the side of the target that the popup sits on. The ShowPopMessage overloads
        /// overwrite it on each call, and RefreshArrow, RePosition and the widget and collider
        /// anchor paths all read it.
        /// </summary>
        public RelativePivot relativePivot = RelativePivot.Top;
        private ShowType showType = ShowType.Normal;
        private static int popMessageDefaultX = 652;
        private static int sideDistance = 130;
        /// <summary>
        /// When false, a touch release does not close the popup. Only the Transform overload of
        /// ShowPopMessage can set it false, and Close sets it back to true.
        /// </summary>
        private bool mNextClickClose = true;
        /// <summary>
        /// Used to detect a repeated request for the same target so that it toggles the popup
        /// closed. OnDisable clears it, so once the popup is fully hidden the same target opens it
        /// again.
        /// </summary>
        private GameObject targetGameObject;

        /// <summary>
        /// Anchor point in UIRoot local space, with the caller's offset already added. RePosition
        /// reads it on each LateUpdate pass.
        /// </summary>
        private Vector3 mContainerLocalPosistion;

        /// <summary>
        /// Loads and instantiates the prefab under the UI root on first use and leaves it inactive.
        /// Returns null when the prefab cannot be loaded, and the ShowPopMessage overloads then do
        /// nothing.
        /// </summary>
        public static UIPopMessage Instance
        {
            get
            {
                if (mInstance == null)
                {
                    var prefab = Resources.Load<GameObject>("UIPrefabs/menu/UIPopMessage");
                    if (prefab != null)
                    {
                        var go = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                        mInstance = go.GetComponent<UIPopMessage>();
                        go.SetActive(false);
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Design-time local position of the label, captured in Awake. Every layout restores it
        /// first, because RestrictInScreen moves the label to keep it on screen.
        /// </summary>
        private static Vector3 messageLabelLocalPosition;

        private UIPanel mPanel;
        /// <summary>
        /// True from the core ShowPopInfo until Close. OnTweenCloseCompleted uses it to decide
        /// whether the object stays active.
        /// </summary>
        private bool mIsOpen = false;
        /// <summary>
        /// Set by the latest ShowPopMessage, and also decides whether Close animates or finishes at
        /// once.
        /// </summary>
        private bool haveAnimation = false;
        private System.Action mOnCloseCallback;
        private System.Action mOnTweenCloseCallback;
        /// <summary>
        /// Frame in which the popup was last shown. BeforTouch ignores touches in that frame, so
        /// the release that opened the popup does not close it again.
        /// </summary>
        private int mOpenFrame = 0;

        /// <summary>
        /// Number of LateUpdate layout passes still to run. The core ShowPopInfo sets it to 2.
        /// </summary>
        private int mRePosition = 0;

        public bool IsOpen => mIsOpen;

        public enum ShowType
        {
            Guide = 1,
            Normal = 2,
        }

        /// <summary>
        /// Besides registering the singleton, the object survives scene loads, so the popup and its
        /// cached label position are kept across scenes.
        /// </summary>
        private void Awake()
        {
            mInstance = this;
            DontDestroyOnLoad(this);
            messageLabelLocalPosition = labelTip.transform.localPosition;
        }

        /// <summary>
        /// Finishes and removes any running scale tweens on the container first, so that open and
        /// close animations do not fight over its scale. It then pops the scale from 0.8 to 1.1 and
        /// back to 1 over 0.1 s + 0.1 s, while alpha fades from 0 to 1 in 0.2 s.
        /// </summary>
        private void TweenOnOpen()
        {
            // Animation
            container.transform.DOComplete();
            container.transform.DOKill();

            container.transform.localScale = Vector3.one * 0.8f;
            var sequence = DOTween.Sequence();
            sequence.Append(container.transform.DOScale(1.1f, 0.1f).SetEase(Ease.OutSine));
            sequence.Append(container.transform.DOScale(1f, 0.1f).SetEase(Ease.OutCubic));
            // This alpha tween has no target, so the DOKill on the transform above does not stop
            // it.
            DOTween.To((float value) =>
            {
                container.alpha = value;
            }, 0, 1, 0.2f).SetEase(Ease.OutCubic);
        }

        /// <summary>
        /// Uses the same 0.8, 1.1, 1 scale pop as opening while alpha fades from 1 to 0. Both last
        /// 0.2 s, so the appended callback fires as the fade ends.
        /// </summary>
        private void TweenOnClose()
        {
            // Animation
            container.transform.DOComplete();
            container.transform.DOKill();

            container.transform.localScale = Vector3.one * 0.8f;
            var sequence = DOTween.Sequence();
            sequence.Append(container.transform.DOScale(1.1f, 0.1f).SetEase(Ease.InCubic));
            sequence.Append(container.transform.DOScale(1, 0.1f).SetEase(Ease.InSine));
            // The object is deactivated, and the close callback runs, only here, after the
            // animation has finished.
            sequence.AppendCallback(OnTweenCloseCompleted);

            DOTween.To((float value) =>
            {
                container.alpha = value;
            }, 1, 0.0f, 0.2f).SetEase(Ease.InCubic);
        }

        /// <summary>
        /// Shared end of every close, with or without animation. The stored close callback is
        /// invoked once and then cleared.
        /// </summary>
        private void OnTweenCloseCompleted()
        {
            // Uses mIsOpen instead of false, so a ShowPopMessage call that reopened the popup
            // during the close animation leaves it visible.
            gameObject.SetActive(mIsOpen);
            if (mOnTweenCloseCallback != null)
            {
                mOnTweenCloseCallback();
                mOnTweenCloseCallback = null;
            }
        }

        private void OnDestroy()
        {
            mInstance = null;
        }

        /// <summary>
        /// Runs when ShowPopMessage activates the object. Each overload then sets the layer again
        /// by show type, so a guide popup ends on the guide layer rather than the one set here.
        /// </summary>
        private void OnEnable()
        {
            NGUITools.SetLayer(gameObject, Common.LayerUtils.LayerUIToppest);
            UIMgr.Instance.SetLayerDepth(gameObject);
            // Subscribed here and removed in OnDisable, so the handler is registered only while
            // the popup is active and is never added twice.
            UICamera.onCustomInput += BeforTouch;
        }

        private void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
            UICamera.onCustomInput -= BeforTouch;
            // Clearing the target means the next request for the same object opens a fresh popup
            // instead of toggling it closed.
            targetGameObject = null;
        }

        /// <summary>
        /// Closes on the end of the first touch, but not in the frame the popup opened and not when
        /// mNextClickClose is false. Only touch input is checked here, not mouse clicks.
        /// </summary>
        private void BeforTouch()
        {
            if (Input.touchCount > 0 && mOpenFrame < Time.frameCount && mNextClickClose)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Anchors to the Transform's own position; relativePivot does not move the anchor here and
        /// only chooses the arrow and the side in RePosition.
        /// </summary>
        private void ShowPopInfo(string message, Transform pointTo, Vector3 offsetInScreen)
        {
            labelTip.transform.localPosition = messageLabelLocalPosition; // HACK: 复用同一个UIPopMessage实例时，labelTip的不恢复原来位置，导致显示出问题，在此恢复真实位置
            Vector3 point;
            // A target outside any UIRoot is treated as a scene object. Its world position is
            // projected to the screen by the main camera, then back into the UI camera's world
            // space. z is zeroed so that the point lands on the UI plane.
            if (pointTo.GetComponentInParent<UIRoot>() == null)
            {
                var tmpPoint = Camera.main.WorldToScreenPoint(pointTo.position);
                tmpPoint.z = 0;
                point = UIMgr.Instance.MainUICamera.ScreenToWorldPoint(tmpPoint);
            }
            else
            {
                point = pointTo.position;
            }
            // The point is expressed in UIRoot local space, the same space used by RePosition and
            // RestrictInScreen. The offset is therefore in root units.
            var position = UIRoot.list[0].transform.InverseTransformPoint(point);
            position += offsetInScreen;
            ShowPopInfo(message, position);
        }

        /// <summary>
        /// Anchors to the middle of the widget's edge chosen by relativePivot. The edge point is
        /// turned from widget local space to world space, then to UIRoot local space; an unknown
        /// pivot uses the widget's position.
        /// </summary>
        private void ShowPopInfo(string message, UIWidget pointTo, Vector3 offSetInScreen)
        {
            labelTip.transform.localPosition = messageLabelLocalPosition;
            Vector3 point;
            switch (relativePivot)
            {
                case RelativePivot.Top:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.GetWidgetTopLocalPosition()));
                    break;
                case RelativePivot.Bottom:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.GetWidgetBottomLocalPosition()));
                    break;
                case RelativePivot.Left:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.GetWidgetLeftLocalPosition()));
                    break;
                case RelativePivot.Right:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.GetWidgetRightLocalPosition()));
                    break;
                default:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.position);
                    break;
            }
            point += offSetInScreen;
            ShowPopInfo(message, point);
        }

        /// <summary>
        /// Measures the background in UIRoot space and moves only the label, by the amount the
        /// background overflows the root panel on each side. In NGUI, corner 0 is bottom-left and
        /// corner 2 is top-right. For example, a background left edge at -700 against a panel edge
        /// at -640 gives delta -60, which moves the label 60 to the right.
        /// </summary>
        private void RestrictInScreen()
        {
            // Corners are read once before any shift, so each of the four checks compares the
            // original bounds. A background wider than the panel is shifted by both the left and
            // the right checks.
            Vector3[] labelCorners = spriteBackground.worldCorners;
            Vector3 labelBottomLeft = UIRoot.list[0].transform.InverseTransformPoint(labelCorners[0]);
            Vector3 labelTopRight = UIRoot.list[0].transform.InverseTransformPoint(labelCorners[2]);

            UIPanel rootPanel = UIRoot.list[0].GetComponent<UIPanel>();
            Vector3 panelBottomLeft = rootPanel.localCorners[0];
            Vector3 panelTopRight = rootPanel.localCorners[2];

            if (labelBottomLeft.x < panelBottomLeft.x)
            {
                float delta = labelBottomLeft.x - panelBottomLeft.x;
                labelTip.transform.localPosition = new Vector3(labelTip.transform.localPosition.x - delta,
                    labelTip.transform.localPosition.y, labelTip.transform.localPosition.z);
            }

            if (labelTopRight.x > panelTopRight.x)
            {
                float delta = labelTopRight.x - panelTopRight.x;
                labelTip.transform.localPosition = new Vector3(labelTip.transform.localPosition.x - delta,
                    labelTip.transform.localPosition.y, labelTip.transform.localPosition.z);
            }

            if (labelTopRight.y > panelTopRight.y)
            {
                float delta = labelTopRight.y - panelTopRight.y;
                labelTip.transform.localPosition = new Vector3(labelTip.transform.localPosition.x,
                    labelTip.transform.localPosition.y - delta, labelTip.transform.localPosition.z);
            }

            if (labelBottomLeft.y < panelBottomLeft.y)
            {
                float delta = labelBottomLeft.y - panelBottomLeft.y;
                labelTip.transform.localPosition = new Vector3(labelTip.transform.localPosition.x,
                    labelTip.transform.localPosition.y - delta, labelTip.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Public, unlike the other anchor overloads. The anchor is the centre of the collider face
        /// on the relativePivot side, found as center plus half of size along that axis. For
        /// example, center (0,0,0) and size (4,2,1) with Top give local (0,1,0).
        /// </summary>
        public void ShowPopInfo(string message, BoxCollider pointTo, Vector3 offSetInScreen)
        {
            labelTip.transform.localPosition = messageLabelLocalPosition;
            Vector3 point;
            switch (relativePivot)
            {
                case RelativePivot.Top:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.center + Vector3.Scale(pointTo.size, Vector3.up) / 2));
                    break;
                case RelativePivot.Bottom:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.center + Vector3.Scale(pointTo.size, Vector3.down) / 2));
                    break;
                case RelativePivot.Left:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.center + Vector3.Scale(pointTo.size, Vector3.left) / 2));
                    break;
                case RelativePivot.Right:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.TransformPoint(pointTo.center + Vector3.Scale(pointTo.size, Vector3.right) / 2));
                    break;
                default:
                    point = UIRoot.list[0].transform.InverseTransformPoint(pointTo.transform.position);
                    break;
            }
            point += offSetInScreen;
            ShowPopInfo(message, point);
        }

        /// <summary>
        /// Sets the text and the background padding, chooses the arrow, then hides the container
        /// and leaves positioning to LateUpdate. This method also marks the popup as open.
        /// </summary>
        private void ShowPopInfo(string message, Vector3 containerLocalPosition)
        {
            switch (showType)
            {
                case ShowType.Guide:
                    labelTip.text = message;
                    // The label height is read after the new text is set. Guide labels of height
                    // 92 or less get larger absolute offsets on both background anchors than
                    // taller ones.
                    if (labelTip.height <= 92)
                    {
                        spriteBackground.bottomAnchor.absolute = -25;
                        spriteBackground.topAnchor.absolute = 40;
                    }
                    else
                    {
                        spriteBackground.bottomAnchor.absolute = -10;
                        spriteBackground.topAnchor.absolute = 30;

                    }
                    break;
                case ShowType.Normal:
                    labelTip.text = message;
                    spriteBackground.bottomAnchor.absolute = -15;
                    spriteBackground.topAnchor.absolute = 30;
                    break;
                default:
                    break;
            }

            // Alpha 0 keeps the container invisible while it still sits at its old place;
            // LateUpdate restores alpha 1 after the last layout pass.
            RefreshArrow();
            container.alpha = 0.0f;

            mContainerLocalPosistion = containerLocalPosition;

            // Layout runs on two consecutive frames, so a background size that changes after the
            // first pass, following the new text and anchors, is measured again.
            mRePosition = 2;

            // mIsOpen is set here, before TweenOnOpen runs, and OnTweenCloseCompleted then keeps
            // the object active if a close animation is still playing.
            mOpenFrame = Time.frameCount;
            mIsOpen = true;
        }

        /// <summary>
        /// Each pass sizes the container before positioning it, because RePosition offsets by the
        /// container's width or height.
        /// </summary>
        private void LateUpdate()
        {
            if (mRePosition > 0)
            {
                CaculateContainerSize();
                RePosition();
                mRePosition--;

                if (mRePosition == 0)
                {
                    container.alpha = 1.0f;
                }
            }
        }

        /// <summary>
        /// Offsets the container from the anchor by its pivot offset times its size, toward the
        /// relativePivot side, then keeps the label on screen. For a centre pivot (pivotOffset 0.5,
        /// 0.5) and height 160 with Top, y rises by 80, which puts the container's bottom edge on
        /// the anchor.
        /// </summary>
        private void RePosition()
        {
            switch (relativePivot)
            {
                case RelativePivot.Top:
                    container.transform.localPosition = Vector2.Scale(container.pivotOffset, Vector2.up) * container.height + new Vector2(mContainerLocalPosistion.x, mContainerLocalPosistion.y);
                    break;
                case RelativePivot.Bottom:
                    container.transform.localPosition = Vector2.Scale(container.pivotOffset, Vector2.up * -1) * container.height + new Vector2(mContainerLocalPosistion.x, mContainerLocalPosistion.y);
                    break;
                case RelativePivot.Left:
                    // Left and Right use width and the x pivot offset, and Top and Bottom use
                    // height and the y pivot offset. Assigning a Vector2 sets local z to 0.
                    container.transform.localPosition = Vector2.Scale(container.pivotOffset, Vector2.right * -1) * container.width + new Vector2(mContainerLocalPosistion.x, mContainerLocalPosistion.y);
                    break;
                case RelativePivot.Right:
                    container.transform.localPosition = Vector2.Scale(container.pivotOffset, Vector2.right) * container.width + new Vector2(mContainerLocalPosistion.x, mContainerLocalPosistion.y);
                    break;
                default:
                    break;
            }

            RestrictInScreen();
        }

        /// <summary>
        /// Reserves room for one arrow on each side of the background, whichever arrow is shown.
        /// For example, a 400x120 background with a 30-wide left arrow and a 20-high bottom arrow
        /// gives a 460x160 container.
        /// </summary>
        private void CaculateContainerSize()
        {
            container.width = spriteBackground.width + leftArrow.GetComponent<UIWidget>().width * 2;
            container.height = spriteBackground.height + bottomArrow.GetComponent<UIWidget>().height * 2;
        }

        /// <summary>
        /// Hides every arrow, then shows only the one on the side facing the target: the side
        /// opposite relativePivot.
        /// </summary>
        public void RefreshArrow()
        {
            //将所有的箭头全部清空
            if (this.leftArrow.activeSelf)
            {
                this.leftArrow.SetActive(false);
            }
            if (this.rightArrow.activeSelf)
            {
                this.rightArrow.SetActive(false);
            }
            if (this.topArrow.activeSelf)
            {
                this.topArrow.SetActive(false);
            }
            if (this.bottomArrow.activeSelf)
            {
                this.bottomArrow.SetActive(false);
            }

            switch (this.relativePivot)
            {
                case RelativePivot.Top:
                    //箭头勾选控制箭头的位置和能不能看见 ，由于向上的箭头开在底下，所以控制下部箭头，
                    this.bottomArrow.SetActive(true);
                    break;
                case RelativePivot.Bottom:
                    this.topArrow.SetActive(true);
                    break;
                case RelativePivot.Left:
                    this.rightArrow.SetActive(true);
                    break;
                case RelativePivot.Right:
                    this.leftArrow.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Goes through the same static Close path as a touch release.
        /// </summary>
        public void OnBackgroundClick()
        {
            Close();
        }

        /// <summary>
        /// Safe to call when the popup was never created, because it does nothing without an
        /// instance. With animation off it finishes at once through OnTweenCloseCompleted.
        /// </summary>
        public static void Close()
        {
            if (mInstance != null)
            {
                mInstance.mIsOpen = false;
                mInstance.mNextClickClose = true;
                // The callback moves to a separate field so that a new ShowPopMessage storing its
                // own callback before the close animation ends does not replace the one for this
                // close. A second Close before the animation ends keeps the moved callback.
                if (mInstance.mOnCloseCallback != null)
                {
                    mInstance.mOnTweenCloseCallback = mInstance.mOnCloseCallback;
                }
                mInstance.mOnCloseCallback = null;
                if (mInstance.haveAnimation)
                {
                    mInstance.TweenOnClose();
                }
                else
                {
                    mInstance.OnTweenCloseCompleted();
                }
            }
        }

        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="message">显示Text</param>
        /// <param name="pointTo">箭头指向</param>
        /// <param name="offsetInScreen">偏移位置</param>
        /// <param name="relativePivot">箭头方向</param>
        /// <param name="animation">动画</param>
        /// <param name="callBack">回调</param>
        public void ShowPopMessage(ShowType type, string message, Transform pointTo, Vector3 offsetInScreen, RelativePivot relativePivot = RelativePivot.Top, bool animation = true, System.Action callBack = null, bool nextClickClose = true)
        {
            // Expects to be called on Instance: the style fields are written on this object and
            // the target fields through Instance, so they match only on the shared instance. A
            // repeat request for the active target closes the popup and returns.
            if (Instance != null)
            {
                //如果再次点击之后同一个物体并且当前弹窗是打开的，则再次点击之后是要关闭掉。
                if (Instance.gameObject.activeSelf && Instance.targetGameObject == pointTo.gameObject)
                {
                    UIPopMessage.Close ();
                    return;
                }

                // Replaces any pending close callback, so showing the popup for a different target
                // while it is open drops the previous callback without running it.
                showType = type;
                mOnCloseCallback = callBack;
                // Both types use the same sprites and differ only in font size, 36 for Guide and
                // 32 for Normal.
                switch (type)
                {
                    case ShowType.Guide:
                        spriteBackground.spriteName = "bg_Language";
                        sptriteLeftArrow.spriteName = "img_borderangle";
                        spriteRightArrow.spriteName = "img_borderangle";
                        spriteTopArrow.spriteName = "img_borderangle";
                        spriteBottomArrow.spriteName = "img_borderangle";
                        labelTip.fontSize = 36;
                        break;
                    case ShowType.Normal:
                        spriteBackground.spriteName = "bg_Language";
                        sptriteLeftArrow.spriteName = "img_borderangle";
                        spriteRightArrow.spriteName = "img_borderangle";
                        spriteTopArrow.spriteName = "img_borderangle";
                        spriteBottomArrow.spriteName = "img_borderangle";
                        labelTip.fontSize = 32;
                        break;
                    default:
                        break;
                }

                // Activation comes before the layer change below, because activation runs
                // OnEnable, which would reset the layer to the topmost UI layer.
                if (!Instance.gameObject.activeSelf)
                {
                    Instance.gameObject.SetActive(true);
                }

                if (showType == ShowType.Guide)
                {
                    NGUITools.SetLayer(gameObject, Common.LayerUtils.LayerGuide);
                    UIMgr.Instance.SetLayerDepth(gameObject);
                }
                else
                {
                    NGUITools.SetLayer(gameObject, Common.LayerUtils.LayerUIToppest);
                    UIMgr.Instance.SetLayerDepth(gameObject);
                }

                haveAnimation = animation;
                // Set after the toggle check, so a toggle-close keeps the reset to true that Close
                // makes.
                mNextClickClose = nextClickClose;
                Instance.targetGameObject = pointTo.gameObject;
                Instance.relativePivot = relativePivot;

                // The Transform overload of ShowPopInfo is chosen here, so relativePivot affects
                // only the arrow and the side, not the anchor point.
                Instance.ShowPopInfo(message, pointTo, offsetInScreen);
                if (haveAnimation)
                {
                    Instance.TweenOnOpen();
                }
            }
        }

        /// <summary>
        /// Same flow as the Transform overload, but anchors to the widget edge chosen by
        /// relativePivot and always allows closing by touch.
        /// </summary>
        public void ShowPopMessage(ShowType type, string message, UIWidget pointTo, Vector3 offsetInScreen, RelativePivot relativePivot = RelativePivot.Top, bool animation = true, System.Action callback = null)
        {
            // Reset before the toggle check, so every call to this overload leaves touch-release
            // closing on.
            mNextClickClose = true;
            if (Instance != null)
            {
                if (Instance.gameObject.activeSelf && Instance.targetGameObject == pointTo.gameObject)
                {
                    UIPopMessage.Close ();
                    return;
                }

                showType = type;
                mOnCloseCallback = callback;
                switch (type)
                {
                    case ShowType.Guide:
                        spriteBackground.spriteName = "bg_Language";
                        sptriteLeftArrow.spriteName = "img_borderangle";
                        spriteRightArrow.spriteName = "img_borderangle";
                        spriteTopArrow.spriteName = "img_borderangle";
                        spriteBottomArrow.spriteName = "img_borderangle";
                        labelTip.fontSize = 36;
                        break;
                    case ShowType.Normal:
                        spriteBackground.spriteName = "bg_Language";
                        sptriteLeftArrow.spriteName = "img_borderangle";
                        spriteRightArrow.spriteName = "img_borderangle";
                        spriteTopArrow.spriteName = "img_borderangle";
                        spriteBottomArrow.spriteName = "img_borderangle";
                        labelTip.fontSize = 32;
                        break;
                    default:
                        break;
                }
                if (!Instance.gameObject.activeSelf)
                {
                    Instance.gameObject.SetActive(true);
                }

                if (showType == ShowType.Guide)
                {
                    NGUITools.SetLayer(gameObject, Common.LayerUtils.LayerGuide);
                    UIMgr.Instance.SetLayerDepth(gameObject);
                }
                else
                {
                    NGUITools.SetLayer(gameObject, Common.LayerUtils.LayerUIToppest);
                    UIMgr.Instance.SetLayerDepth(gameObject);
                }

                haveAnimation = animation;

                Instance.targetGameObject = pointTo.gameObject;
                Instance.relativePivot = relativePivot;
                Instance.ShowPopInfo(message, pointTo, offsetInScreen);
                if (haveAnimation)
                {
                    Instance.TweenOnOpen();
                }
            }
        }

        /// <summary>
        /// Same flow as the widget overload, with the anchor at the collider face on the
        /// relativePivot side.
        /// </summary>
        public void ShowPopMessage(ShowType type, string message, BoxCollider pointTo, Vector3 offsetIncreen, RelativePivot relativePivot = RelativePivot.Top, bool animation = true, System.Action callback = null)
        {
            mNextClickClose = true;
            if (Instance != null)
            {
                if (Instance.gameObject.activeSelf && Instance.targetGameObject == pointTo.gameObject)
                {
                    UIPopMessage.Close ();
                    return;
                }

                showType = type;
                mOnCloseCallback = callback;
                switch (type)
                {
                    case ShowType.Guide:
                        spriteBackground.spriteName = "bg_Language";
                        sptriteLeftArrow.spriteName = "img_borderangle";
                        spriteRightArrow.spriteName = "img_borderangle";
                        spriteTopArrow.spriteName = "img_borderangle";
                        spriteBottomArrow.spriteName = "img_borderangle";
                        labelTip.fontSize = 36;
                        break;
                    case ShowType.Normal:
                        spriteBackground.spriteName = "bg_Language";
                        sptriteLeftArrow.spriteName = "img_borderangle";
                        spriteRightArrow.spriteName = "img_borderangle";
                        spriteTopArrow.spriteName = "img_borderangle";
                        spriteBottomArrow.spriteName = "img_borderangle";
                        labelTip.fontSize = 32;
                        break;
                    default:
                        break;
                }
                if (!Instance.gameObject.activeSelf)
                {
                    Instance.gameObject.SetActive(true);
                }

                if (showType == ShowType.Guide)
                {
                    NGUITools.SetLayer(gameObject, Common.LayerUtils.LayerGuide);
                    UIMgr.Instance.SetLayerDepth(gameObject);
                }
                else
                {
                    NGUITools.SetLayer(gameObject, Common.LayerUtils.LayerUIToppest);
                    UIMgr.Instance.SetLayerDepth(gameObject);
                }

                haveAnimation = animation;

                Instance.targetGameObject = pointTo.gameObject;
                Instance.relativePivot = relativePivot;
                // The offset is added in UIRoot local units after the face point has been
                // converted.
                Instance.ShowPopInfo(message, pointTo, offsetIncreen);
                if (haveAnimation)
                {
                    Instance.TweenOnOpen();
                }
            }
        }
    }
}
