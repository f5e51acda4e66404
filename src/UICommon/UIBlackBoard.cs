/*
 * Shows floating hint labels on the top UI layer. Each Show method puts the board on
 * LayerUIToppest, shifts the requested position by 40% of its height, and limits the rise height
 * so the label stays on screen. It then takes a pooled label, parents it to this object,
 * configures its UILed and starts the tween. Instance is only set in Awake, so callers need the
 * board to have awoken first.
 */
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.UICommon
{
    public class UIBlackBoard : MonoBehaviour
    {
        public static UIBlackBoard Instance
        {
            get
            {
                return mInstance;
            }
        }
        private static UIBlackBoard mInstance;

        /// <summary>
        /// A UILed is appended for every hint shown. Nothing in this class removes entries, and
        /// GetUILedList returns this same list.
        /// </summary>
        public List<UILed> mLedList = new List<UILed>();

        // Use this for initialization
        void Awake()
        {
            mInstance = this;

            // The layer is applied here, again in Start, and again before each hint is shown.
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
        }

        void Start()
        {
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
        }

        public List<UILed> GetUILedList()
        {
            return mLedList;
        }

        public UILed ShowFadeAnimationHintTextWithoutOverLap(string text, Vector3 positionInUI = default(Vector3), Color? color = null, bool displayBg = true, int fontSize = 50, UILabel.Effect effect = UILabel.Effect.Shadow, float fadeAndMoveToDstDuration = 0.5f, float keepingDuration = 3f, float fadeOutDuration = 1f, float moveHeight = 300f, bool autoOffsetY = true)
        {
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
            // Both branches raise y by 40% of its magnitude. A y of -100 becomes -60, and a y of
            // 100 becomes 140.
            if (autoOffsetY)
            {
                float y = positionInUI.y;
                if (y < 0)
                {
                    positionInUI.y = y + (-0.4f) * y;
                }
                else
                {
                    positionInUI.y = y + 0.4f * y;
                }
            }
            // If the rise would reach the screen top, moveHeight is cut to leave an 80 pixel
            // margin. For example, with a screen height of 1080, a label at 900 and a moveHeight
            // of 300 gives 1200, so moveHeight becomes 1080-900-80=100. A label already within 80
            // pixels of the top gets zero or a negative rise.
            if (UIMgr.Instance.ToppestUICamera.WorldToScreenPoint(positionInUI).y + moveHeight >= Screen.height)
            {
                moveHeight = Screen.height - UIMgr.Instance.ToppestUICamera.WorldToScreenPoint(positionInUI).y - 80;
            }
            Transform UI_Label = Game.Other.FloatLabelPool.SpawnFloatLabelToPoint("UIFloat_Label", transform);
            if (UI_Label == null)
            {
                // When the pool gives no label, null is returned and nothing is added to mLedList.
                return null;
            }
            UI_Label.parent = transform;
            UILed uiLed = UI_Label.GetComponent<UILed>();
            // A null color falls back to ColorUtils.red.
            uiLed.SetContent(text, color ?? ColorUtils.red, positionInUI, fontSize, effect, displayBg);
            // The tween values are passed in the order fade-and-move duration, keeping duration,
            // fade-out duration, rise height.
            uiLed.SetTweenType(UILed.EnumTweenType.eTweenFadeAndMoveWithoutOverLap, new float[]{fadeAndMoveToDstDuration, keepingDuration, fadeOutDuration, moveHeight});
            mLedList.Add(uiLed);
            // A null target is passed here, while the follow variant below passes targetTransform.
            uiLed.SetFollowTarget(null);
            uiLed.StartTween();    
            return uiLed;
        }
        /// <summary>
        /// 跟随Target显示
        /// </summary>
        /// <param name="targetTransform"></param>
        /// <param name="text"></param>
        /// <param name="positionInUI"></param>
        /// <param name="color"></param>
        /// <param name="fontSize"></param>
        /// <param name="effect"></param>
        /// <param name="fadeAndMoveToDstDuration"></param>
        /// <param name="keepingDuration"></param>
        /// <param name="fadeOutDuration"></param>
        /// <param name="moveHeight"></param>
        public void ShowFadeAnimationHintTextWithoutOverLapFollwTargetTransform(Transform targetTransform, string text, Vector3 positionInUI, Color color, bool displayBg = true, int fontSize = 50, UILabel.Effect effect = UILabel.Effect.Shadow, float fadeAndMoveToDstDuration = 0.5f, float keepingDuration = 0.5f, float fadeOutDuration = 0.5f, float moveHeight = 200f)
        {
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
            // Unlike the method above, this variant always applies the 40% shift because it has no
            // autoOffsetY switch. It also returns nothing, so callers cannot get the UILed back.
            float y = positionInUI.y;
            if (y < 0)
            {
                positionInUI.y = y + (-0.4f) * y;
            }
            else
            {
                positionInUI.y = y + 0.4f * y;
            }
            if (UIMgr.Instance.ToppestUICamera.WorldToScreenPoint(positionInUI).y + moveHeight >= Screen.height)
            {
                moveHeight = Screen.height - UIMgr.Instance.ToppestUICamera.WorldToScreenPoint(positionInUI).y - 80;
            }
            Transform UI_Label = Game.Other.FloatLabelPool.SpawnFloatLabelToPoint("UIFloat_Label", transform);
            if (UI_Label == null)
            {
                return;
            }
            UI_Label.parent = transform;
            UILed uiLed = UI_Label.GetComponent<UILed>();
            uiLed.SetContent(text, color, positionInUI, fontSize, effect, displayBg);
            uiLed.SetTweenType(UILed.EnumTweenType.eTweenFadeAndMoveWithoutOverLap, new float[]{fadeAndMoveToDstDuration, keepingDuration, fadeOutDuration, moveHeight});
            mLedList.Add(uiLed);
            uiLed.SetFollowTarget(targetTransform);
            uiLed.StartTween();     
        }

        public void ShowLabShipUpDateUnLockShipLabel(int level,int[] shipArray)
        {

        }

        /// <summary>
        /// This simpler variant uses the plain eTweenFadeAndMove tween, a fixed font size of 50
        /// with no label effect, and the SetContent overload without displayBg. It never sets a
        /// follow target.
        /// </summary>
        public void ShowFadeAnimationHintText(string text, Vector3 positionInUI, Color color, float fadeAndMoveToDstDuration = 0.5f, float keepingDuration = 0.5f, float fadeOutDuration = 0.5f, float moveHeight = 200f)
        {
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
            float y = positionInUI.y;
            if (y < 0)
            {
                positionInUI.y = y + (-0.4f) * y;
            }
            else
            {
                positionInUI.y = y + 0.4f * y;
            }
            if (UIMgr.Instance.ToppestUICamera.WorldToScreenPoint(positionInUI).y + moveHeight >= Screen.height)
            {
                moveHeight = Screen.height - UIMgr.Instance.ToppestUICamera.WorldToScreenPoint(positionInUI).y - 80;
            }
            Transform UI_Label = Game.Other.FloatLabelPool.SpawnFloatLabelToPoint("UIFloat_Label", transform);
            if (UI_Label == null)
            {
                return;
            }
            UI_Label.transform.parent = transform;
            // Only this variant activates the spawned label here itself.
            UI_Label.gameObject.SetActive(true);
            UILed uiLed = UI_Label.GetComponent<UILed>();
            uiLed.SetContent(text, color, positionInUI, 50, UILabel.Effect.None);
            uiLed.SetTweenType(UILed.EnumTweenType.eTweenFadeAndMove, new float[]{fadeAndMoveToDstDuration, keepingDuration, fadeOutDuration, moveHeight});
            mLedList.Add(uiLed);
            uiLed.StartTween();
        }


    }
}
