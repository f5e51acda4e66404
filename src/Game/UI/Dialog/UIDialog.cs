/*
 * Base behaviour for dialogs driven by UIDialogManager, which calls OnInit, OnDialogOpen,
 * OnOpenAnimation, OnExit, OnCloseAnimation and OnDialogClose in that order while it sets cycle.
 * Each hook does its own UI work (blur, touch lock, back-key registration, tweened scale and
 * alpha) and then raises the matching public Action so outside code can react. The open and close
 * animations lock touch through UIMgr until their tween sequence ends. The blur-click handler
 * added in OnInit is removed in OnExit, so these two calls must stay paired. Message routes a
 * clicked widget to a Message_ method named after it on the same object.
 */
using UnityEngine;

using DG.Tweening;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Tuition;
namespace Telnenex.SailCraft.Game.UI.Dialog
{
    public class UIDialog : UIObject
    {
        /// <summary>
        /// 对话框生命周期的流程如下
        /// 		初始化:Init
        /// 			====>Binding数据
        /// 			====>获取控件
        /// 		打开:Open
        /// 			====>允许用户与本界面交互
        /// 		若果按返回键或者坚持退出就会进入:Exit
        /// 			====>触发退出回调
        /// 			====>A界面调用B界面，先Exit A界面 再Open B界面
        /// 		Close
        /// 			====>清楚数据缓存
        /// </summary>

        protected bool mIsStarted;
        /// <summary>
        /// Becomes true once Unity has run Start, which happens after the first activation; nothing
        /// here sets it back to false.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return mIsStarted;
            }
        }


        /// <summary>
        /// Optional hooks raised at the end of the matching lifecycle method; each one is checked
        /// for null before it is invoked.
        /// </summary>
        public System.Action onInit;
        public System.Action onDialogOpen;

        public System.Action onOpenAnimation;
        public System.Action onOpenAnimationFinished;

        public System.Action onExit;

        public System.Action onCloseAnimation;
        public System.Action onCloseAnimationFinished;

        public System.Action onDialogClosed;

        /// <summary>
        /// Set by the manager to the dialog that was current when this one opened; closing this
        /// dialog makes that name current again, forming a back chain.
        /// </summary>
        public string lastOpennedDialog;
        /// <summary>
        /// Assigned by the manager on each successful open; Close relies on it to tell the manager
        /// which dialog to close.
        /// </summary>
        public string dialogName;
        public string fromUINode;


        /// <summary>
        /// Each activation asks UIMgr to assign a layer depth, and OnDisable restores it, so every
        /// activation is matched by a restore on deactivation.
        /// </summary>
        protected override void OnEnable()
        {
            UIMgr.Instance.SetLayerDepth(this.gameObject);
        }

        protected override void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(this.gameObject);

        }

        protected virtual void Start()
        {
            mIsStarted = true;
        }

        /// <summary>
        /// The back key is handled only when cycle is Openned, so presses during the open animation
        /// are ignored; during tuition the exit prompt is shown instead of closing.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (cycle == UICycle.Openned)
            {
                if (TuitionMgr.Instance.IsInTuition)
                {
                    UIExit.Instance.Show();
                }
                else
                {
                    // 关闭自身界面
                    Close();
                }

            }
        }



        protected bool mIsOpenBefore = false;

        /// <summary>
        /// A dialog that is already active only raises its blur to the top, while an inactive one
        /// gets a new blur. The method then subscribes blur clicks to close the topmost dialog and
        /// registers the back key. Returning true lets the manager continue the open; an override
        /// returning false makes the manager log an error and call CloseDialog.
        /// </summary>
        public virtual bool OnInit(params object[] args)
        {
            if (gameObject.activeInHierarchy)
            {
                UIMgr.Instance.BringBlurToTop(gameObject);
            }
            else
            {
                UIMgr.Instance.Blur(gameObject);
            }
            UIMgr.Instance.onBlurClick += CloseCurrentDialog;

            RegisterBackPressedEvent();

            if (onInit != null)
            {
                onInit();
            }
            return true;
        }

        public virtual void OnDialogOpen()
        {
            if (onDialogOpen != null)
            {
                onDialogOpen();
            }
        }


        protected bool mIsOpenAnimationComleted = false;
        public bool IsOpenAnimationComleted
        {
            get
            {
                return mIsOpenAnimationComleted;
            }
        }

        protected VoidDelegate mOnOpenAnimationCompleted;
        /// <summary>
        /// The manager's completion callback is stored and run later from OnOpenAnimationFinished.
        /// The scale goes up to 1.05 in 0.12 s and back to 1 in 0.12 s, so the bounce lasts 0.24 s,
        /// the same length as the alpha fade from 0.1 to 1. Touch stays disabled until the
        /// sequence's final callback.
        /// </summary>
        public virtual void OnOpenAnimation(VoidDelegate onOpenAnimationCompleted)
        {
            UIMgr.Instance.DisableTouch();
            mOnOpenAnimationCompleted = onOpenAnimationCompleted;
            mIsOpenAnimationComleted = false;

            // The scale is reset first, so the bounce always starts from 1 even if an earlier
            // tween left it elsewhere.
            transform.localScale = Vector3.one;

            Sequence seq = DOTween.Sequence();
            seq.Append(transform.DOScale(1.05f, 0.12f).SetEase(Ease.OutSine));
            seq.Append(transform.DOScale(1f, 0.12f).SetEase(Ease.OutCubic));
            seq.AppendCallback(OnOpenAnimationFinished);


            // A UIPanel is expected on the same object; its alpha is set to 0.1 and refreshed so
            // the panel is drawn faint before the fade tween starts.
            UIPanel panel = GetComponent<UIPanel>();
            panel.alpha = 0.1f;
            panel.Refresh();
            DOTween.To(value =>
                {
                    panel.alpha = value;
                }, 0.1f, 1, 0.24f).SetEase(Ease.Linear);

            if (onOpenAnimation != null)
            {
                onOpenAnimation();
            }
        }
        /// <summary>
        /// Touch is re-enabled and the completed flag set before any callback runs, so callbacks
        /// see IsOpenAnimationComleted as true; the manager's callback runs before the public
        /// Action.
        /// </summary>
        private void OnOpenAnimationFinished()
        {
            UIMgr.Instance.EnableTouch();
            mIsOpenAnimationComleted = true;
            if (mOnOpenAnimationCompleted != null)
            {
                mOnOpenAnimationCompleted();
            }
            if (onOpenAnimationFinished != null)
            {
                onOpenAnimationFinished();
            }
        }


        /// <summary>
        /// Undoes the subscriptions made in OnInit. Returning false makes the manager log an exit
        /// failure and leave the dialog visible.
        /// </summary>
        public virtual bool OnExit(params object[] args)
        {
            UIMgr.Instance.onBlurClick -= CloseCurrentDialog;

            UnRegisterBackPressedEvent();
            
            if (onExit != null)
            {
                onExit();
            }
            return true;
        }

        /// <summary>
        /// Plays the same 0.24 s bounce with In eases but no alpha fade. Unlike the open animation,
        /// the callback is captured in the lambda rather than stored, and touch is re-enabled
        /// before either callback runs.
        /// </summary>
        public virtual void OnCloseAnimation(VoidDelegate onCloseAnimationCompleted)
        {
            UIMgr.Instance.DisableTouch();

            transform.localScale = Vector3.one;

            Sequence seq = DOTween.Sequence();
            seq.Append(transform.DOScale(1.05f, 0.12f).SetEase(Ease.InSine));
            seq.Append(transform.DOScale(1f, 0.12f).SetEase(Ease.InCubic));
            seq.AppendCallback(() =>
            {
                UIMgr.Instance.EnableTouch();
                if (onCloseAnimationCompleted != null)
                {
                    onCloseAnimationCompleted();
                }
                if (onCloseAnimationFinished != null)
                {
                    onCloseAnimationFinished();
                }
            });
            if (onCloseAnimation != null)
            {
                onCloseAnimation();
            }
        }


        /// <summary>
        /// The manager calls this after deactivating the object. It dismisses the blur, stops every
        /// UI effect, hides the resource bar and then raises onDialogClosed.
        /// </summary>
        public virtual void OnDialogClose()
        {
            UIMgr.Instance.DismissBlur();
            EffectManager.StopAllUIEffect();
            UIResourcesTitleBar.Instance.HideResourceBar(null);

            if (onDialogClosed != null)
            {
                onDialogClosed();
            }
        }

        /// <summary>
        /// The method name comes from the sender's name with spaces replaced, so a widget named
        /// "Buy Now" calls Message_Buy_Now. DontRequireReceiver makes a missing handler a silent
        /// no-op.
        /// </summary>
        public virtual void Message(GameObject sender)
        {
            string tMessageName = ("Message_" + sender.name).Replace(' ', '_');
            LoggerSingleton<AppLogger>.Info("calling message " + tMessageName);
            base.gameObject.SendMessage(tMessageName, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// 关闭当前dialog
        /// </summary>
        public void Close()
        {
            // Closing goes through the manager with its default non-animated close, so the
            // current-dialog name and the node lists stay in step.
            UIDialogManager.Instance.CloseDialog(dialogName);
        }

        /// <summary>
        /// 关闭最顶端的dialog
        /// </summary>
        public void CloseCurrentDialog()
        {
            
            UIDialogManager.Instance.CloseCurrentDialog();
        }

        /// <summary>
        /// Scans UIMgr's direct children for active UI objects drawn above this dialog; children
        /// with one MonoBehaviour or none are skipped.
        /// </summary>
        protected bool HasOtherUIOpenedAboveThis()
        {
            int layer = gameObject.layer;
            // Assumes this dialog carries a UIPanel; its depth is the threshold that same-layer
            // panels must strictly exceed.
            int depth = gameObject.GetComponent<UIPanel>().depth;
            int childCount = UIMgr.Instance.transform.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                Transform child = UIMgr.Instance.transform.GetChild(i);
                if (child.gameObject.activeInHierarchy)
                {
                    // On the same layer, a child counts only if it holds one of the listed UI
                    // types and its panel depth is greater; equal depth does not count.
                    if (child.gameObject.layer == layer)
                    {
                        MonoBehaviour[] comps = child.GetComponents<MonoBehaviour>();
                        if (comps != null && comps.Length > 1)
                        {
                            for (int j = 0; j < comps.Length; ++j)
                            {
                                MonoBehaviour mono = comps[j];
                                if (mono is UINode
                                    || mono is UIDialog
                                    || mono is UIPopupBoxBase
                                        || mono is UIInputBox
                                        || mono is UINotifyBattle)
                                {
                                    
                                    UIPanel panel = child.GetComponent<UIPanel>();
                                    if (panel != null && panel.depth > depth)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MonoBehaviour[] comps = child.GetComponents<MonoBehaviour>();
                        if (comps != null && comps.Length > 1)
                        {
                            // Across layers, a child counts only when this dialog is on LayerUI
                            // and the child is on LayerUIToppest with a UIPanel, whatever its
                            // depth.
                            if (layer == LayerUtils.LayerUI && child.gameObject.layer == LayerUtils.LayerUIToppest
                                && child.GetComponent<UIPanel>() != null)
                            {
                                for (int j = 0; j < comps.Length; ++j)
                                {
                                    MonoBehaviour mono = comps[j];
                                    if (mono is UINode
                                        || mono is UIDialog
                                        || mono is UIPopupBoxBase
                                            || mono is UIInputBox
                                            || mono is UINotifyBattle)
                                    {
                                        return true;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return false;
        }
    }
}
