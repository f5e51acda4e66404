/*
 * Shows up to three stacked warning lines from a prefab that is placed under the UI root on first
 * use. Play shifts the texts one slot down, current to prev_1 and prev_1 to prev_2, and replays
 * the tween of each slot that received text. ClearLabelData empties a slot by its child object
 * name. Enabling raises the layer depth and hides all slots, and disabling restores the depth and
 * clears the texts.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIWarningText : MonoBehaviour
    {
        private static UIWarningText mInstance;
        /// <summary>
        /// Loads and instantiates the prefab on first access. If the prefab is missing this returns
        /// null, and each later access tries the load again.
        /// </summary>
        public static UIWarningText Instance
        {
            get
            { 
                if (mInstance == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("UIPrefabs/menu/UIWarningText");
                    if (prefab != null)
                    {
                        GameObject instance = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                        mInstance = instance.GetComponent<UIWarningText>();
                    }
                }

                return mInstance;
            }
        }

        private Transform mCurrentWarningTextTransform;
        private Transform mPreviousWarningTextTransform1;
        private Transform mPreviousWarningTextTransform2;

        private UILabel mCurrentWarningLabel;
        private UILabel mPreviousWarningLabel1;
        private UILabel mPreviousWarningLabel2;

        /// <summary>
        /// The three children are looked up by exact name, and ClearLabelData matches the same
        /// names.
        /// </summary>
        void Awake()
        {
            mCurrentWarningTextTransform = transform.Find("warning_text_current");
            mPreviousWarningTextTransform1 = transform.Find("warning_text_prev_1");
            mPreviousWarningTextTransform2 = transform.Find("warning_text_prev_2");

            mCurrentWarningLabel = transform.Find("warning_text_current").GetComponent<UILabel>();
            mPreviousWarningLabel1 = transform.Find("warning_text_prev_1").GetComponent<UILabel>();
            mPreviousWarningLabel2 = transform.Find("warning_text_prev_2").GetComponent<UILabel>();
        }

        private void InitUI()
        {
            ResetData();

            mCurrentWarningTextTransform.gameObject.SetActive(false);
            mPreviousWarningTextTransform1.gameObject.SetActive(false);
            mPreviousWarningTextTransform2.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each enable hides all three slots and empties their texts, so the stack starts empty.
        /// </summary>
        void OnEnable()
        {
            UIMgr.Instance.SetLayerDepth(gameObject);
            InitUI();
        }

        private void ResetData()
        {
            mCurrentWarningLabel.text = string.Empty;
            mPreviousWarningLabel1.text = string.Empty;
            mPreviousWarningLabel2.text = string.Empty;
        }

        void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
            ResetData();
        }

        /// <summary>
        /// Activates the slot and restarts its TweenAlpha from the beginning; without one the slot
        /// is just shown.
        /// </summary>
        private void PlayTweenAlphaAnimation(Transform trans)
        {
            trans.gameObject.SetActive(true);
            TweenAlpha tweenAlpha = trans.GetComponent<TweenAlpha>();
            if (tweenAlpha != null)
            {
                tweenAlpha.ResetToBeginning();
                tweenAlpha.enabled = true;
                tweenAlpha.PlayForward();
            }
        }

        /// <summary>
        /// Activates the slot and plays its UIPlayTween forward, if it has one.
        /// </summary>
        private void PlayTweenAnimation(Transform trans)
        {
            trans.gameObject.SetActive(true);
            UIPlayTween playTween = trans.GetComponent<UIPlayTween>();
            if (playTween != null)
            {
                playTween.Play(true);
            }
        }

        /// <summary>
        /// Reads the old texts before overwriting them so each moves down one slot. Example: with
        /// current "A" and prev_1 "B", Play("C") gives prev_2 "B", prev_1 "A" and current "C".
        /// </summary>
        public void Play(string warningText)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            string label = mCurrentWarningLabel.text;

            string label1 = mPreviousWarningLabel1.text;
            // Empty slots are not shifted, so a cleared line never pushes a blank into the slot
            // below.
            if (!string.IsNullOrEmpty(label1))
            {
                mPreviousWarningLabel2.text = label1;
                PlayTweenAlphaAnimation(mPreviousWarningTextTransform2);
            }

            if (!string.IsNullOrEmpty(label))
            {
                mPreviousWarningLabel1.text = label;
                PlayTweenAlphaAnimation(mPreviousWarningTextTransform1);
            }

            // With an empty warningText the older lines still shift, but the current slot keeps
            // its text and its tween is not replayed.
            if (!string.IsNullOrEmpty(warningText))
            {
                mCurrentWarningLabel.text = warningText;
                PlayTweenAnimation(mCurrentWarningTextTransform);
            }
        }

        /// <summary>
        /// Empties the slot whose GameObject name matches; any other name changes nothing.
        /// </summary>
        public void ClearLabelData(GameObject obj)
        {
            if (obj.name == "warning_text_current")
            {
                mCurrentWarningLabel.text = string.Empty;
            }
            if (obj.name == "warning_text_prev_1")
            {
                mPreviousWarningLabel1.text = string.Empty;
            }
            if (obj.name == "warning_text_prev_2")
            {
                mPreviousWarningLabel2.text = string.Empty;
            }
        }

        /// <summary>
        /// Static shortcut that creates the panel on first use through Instance.
        /// </summary>
        public static void PlayString(string warningText)
        {
            Instance.Play(warningText);
        }
    }
}
