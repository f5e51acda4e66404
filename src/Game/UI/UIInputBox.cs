/*
 * Shows one shared modal text-input box. Instance creates it on first use from a Resources prefab
 * under the UI root and leaves it inactive. SetContent fills the labels, stores the OK callback,
 * activates the box and plays the open tween. While the box is active the background is blurred,
 * and clicking the blur closes it. OK rejects empty input with a red hint; otherwise it may start
 * closing and then passes the text to the callback. The close tween deactivates the object only
 * when it finishes.
 */
using UnityEngine;
using DG.Tweening;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIInputBox : UIObject
    {
        #region Define
        public delegate void ClickOkEventDelegate(string s);
        #endregion

        /// <summary>
        /// Returns null if the prefab cannot be loaded; mInstance then stays null, so the next call
        /// tries the load again.
        /// </summary>
        public static UIInputBox Instance
        {
            get
            {
                if (mInstance == null) {
                    GameObject prefab = Resources.Load<GameObject>("UIPrefabs/menu/UIInputBox");
                    if (prefab != null) {
                        GameObject go = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                        mInstance = go.GetComponent<UIInputBox>();
                        // Starts inactive so OnEnable's blur and layer setup run only when
                        // SetContent first shows the box.
                        go.SetActive(false);
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Touch is off for the animation. The scale goes 1 → 1.05 → 1 over 0.24 s while the panel
        /// fades from 0.1 to 1 alpha in the same 0.24 s.
        /// </summary>
        void TweenOnOpen()
        {
            mIsOpen = true;
            UIMgr.Instance.DisableTouch();

            this.transform.localScale = Vector3.one;
            this.cycle = UICycle.OnOpenAnimation;

            var seq = DOTween.Sequence();
            seq.Append(transform.DOScale(1.05f, 0.12f).SetEase(Ease.OutSine));
            seq.Append(transform.DOScale(1, 0.12f).SetEase(Ease.OutCubic));

            var panel = GetComponent<UIPanel>();
            panel.alpha = 0.1f;
            panel.Refresh();
            // This setter runs on every tween update, so touch is re-enabled and the cycle marked
            // Openned from the first fade step, not at the end of the fade.
            DOTween.To((value) => {
                panel.alpha = value;
                UIMgr.Instance.EnableTouch();
                this.cycle = UICycle.Openned;
            }, 0.1f, 1, 0.24f).SetEase(Ease.Linear);
        }

        void TweenOnClose()
        {
            mIsOpen = false;
            this.cycle = UICycle.OnExitAnimation;

            UIMgr.Instance.DisableTouch();

            this.transform.localScale = Vector3.one;

            var seq = DOTween.Sequence();
            seq.Append(transform.DOScale(1.05f, 0.12f).SetEase(Ease.InSine));
            seq.Append(transform.DOScale(1, 0.12f).SetEase(Ease.InCubic));
            seq.AppendCallback(() => {
                // This check matters when SetContent reopens the box during the 0.24 s close.
                // mIsOpen is true again, so the box stays active and its data is kept.
                if (!IsOpen) {
                    UIMgr.Instance.EnableTouch();
                    this.gameObject.SetActive(false);
                    ResetData();
                }
                this.cycle = UICycle.OnClosed;
            });
        }

        /// <summary>
        /// Runs only after a finished close.
        /// </summary>
        void ResetData()
        {
            mIsShowingBuyResourceWithGemHint = false;
            mNeedBuyCoinAmount = 0;
            mNeedBuyMineralAmount = 0;
        }

        #region event
        void Awake()
        {
            mPanel = GetComponent<UIPanel>();
        }
        protected override void OnEnable()
        {
            // Clicking the blurred backdrop closes the box; OnDisable removes this handler, so a
            // hidden box does not react.
            UIMgr.Instance.onBlurClick += Close;
            UIMgr.Instance.SetLayerDepth(gameObject);
            UIMgr.Instance.Blur(gameObject);

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            UIMgr.Instance.onBlurClick -= Close;
            UIMgr.Instance.DismissBlur();
            UIMgr.Instance.RestoreLayerDepth(gameObject);
            base.OnDisable();
        }

        /// <summary>
        /// Back is ignored while an open or close animation runs.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (this.cycle == UICycle.Openned)
            {
                Close();
            }
        }
        #endregion

        #region Interface
        public void SetContent(string _title,string _bttonlabel, string inputInit, ClickOkEventDelegate cb,int layer, bool closeOnOkButtonClick = true)
        {
            // uiInput is cleared and inputInit goes only to inputLabel, so the value that OK
            // checks starts empty.
            this.uiInput.value = string.Empty;
            this.tile.text = _title;
            this.buttonLabel.text = _bttonlabel;
            this.inputLabel.text = inputInit;

            okCallBack = cb;


            mCloseOnOkButtonClick = closeOnOkButtonClick;
            SetLayer(layer);

            // When the box is reopened mid-close it is still active, so only the open tween
            // restarts.
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            this.TweenOnOpen();
        }
        public void OnButtonOkClick()
        {
            // Empty input keeps the box open and shows a red localized hint instead of calling
            // back.
            if (string.IsNullOrEmpty(this.uiInput.value))
            {
                string message = string.Empty;
                message = Localization.MyLocalization.GetString("text_playergameId_des", true);
                UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(message, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            }
            else
            {
                // The close starts before the callback. If the callback calls SetContent, mIsOpen
                // is set back to true, so the deferred close step leaves the box shown.
                if (mCloseOnOkButtonClick)
                {
                    TweenOnClose();
                }

                if (this.okCallBack != null)
                {
                    this.okCallBack(this.uiInput.value);
                }
            }
        }

        public void OnButtonCancelClick()
        {
            TweenOnClose();
        }

        public void Close()
        {
            TweenOnClose();
        }

        public void SetLayer(int layer)
        {
            NGUITools.SetLayer(gameObject, layer);
        }
        #endregion

        #region Data define
        public UILabel tile, buttonLabel, inputLabel;
        public UIInput uiInput;
        public ClickOkEventDelegate okCallBack;

        private bool mIsShowingBuyResourceWithGemHint = false;
        private int mNeedBuyCoinAmount = 0;
        private int mNeedBuyMineralAmount = 0;

        /// <summary>
        /// Set on each SetContent call. When false, a valid OK leaves the box open, so only Cancel,
        /// back or a blur click closes it.
        /// </summary>
        bool mCloseOnOkButtonClick = true;

        static UIInputBox mInstance = null;


        UIPanel mPanel;
        /// <summary>
        /// Set true at the start of the open tween and false at the start of the close tween, not
        /// when the animations end.
        /// </summary>
        bool mIsOpen;

        public bool IsOpen { get { return mIsOpen; } }
        #endregion
    }
}
