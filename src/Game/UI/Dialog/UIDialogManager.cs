/*
 * A singleton that loads dialog prefabs from Resources on demand and keeps one instance per name
 * as its own child. It drives each instance through UIDialog's lifecycle hooks while setting its
 * cycle state. It tracks the current dialog by name, and each dialog's lastOpennedDialog restores
 * the previous one on close. It also records which dialogs were opened under each UIMgr node so
 * they can be closed when that node closes. Both open and close key that record by
 * UIMgr.Instance.CurrentNode at the time of the call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI.Dialog
{
    public class UIDialogManager : MonoBehaviour
    {
        public const string DIALOG_PATH = "UIPrefabs/other/Dialog/";
        private static UIDialogManager mInstance;
        public static UIDialogManager Instance
        {
            get
            {
                return mInstance;
            }
        }

        private string mCurrentDialogName;
        /// <summary>
        /// Returns the named current dialog only if its GameObject is active (activeSelf),
        /// otherwise null; the GetDialog call can load and instantiate the prefab as a side effect.
        /// </summary>
        public UIDialog CurrentDialog
        {
            get
            {
                UIDialog dialog = null;
                if (!string.IsNullOrEmpty(mCurrentDialogName))
                {
                    dialog = GetDialog(mCurrentDialogName);
                    if (dialog != null && !dialog.gameObject.activeSelf)
                    {
                        dialog = null;
                    }
                }
                return dialog;
            }
        }


        #region dialog cache

        /// <summary>
        /// Instances cached by name; an entry can become null once Unity destroys the object, after
        /// which GetDialog reloads it and IsDialogOpen removes it.
        /// </summary>
        private Dictionary<string, UIDialog> mDialogDict = new Dictionary<string, UIDialog>();


        #endregion


        #region dialog relationship with UINode
        /// <summary>
        /// Maps a node name to the dialogs opened while that node was current. Every successful
        /// open adds the name, and List.Remove in close drops only the first match.
        /// </summary>
        private Dictionary<string, List<string>> mUINode2DialogDict = new Dictionary<string, List<string>>();


        #endregion


        #region for unity

        /// <summary>
        /// A second manager destroys only its own component, leaving the first instance and the
        /// other GameObject in place.
        /// </summary>
        private void Awake()
        {
            if (mInstance != null)
            {
                DestroyImmediate(this);
            }
            else
            {
                mInstance = this;
            }
        }

        private void OnDestroy()
        {
            // Only the live instance clears the static field, so destroying a duplicate does not
            // null the active manager.
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        #endregion


        #region open and close dialog
        /// <summary>
        /// 打开界面
        /// </summary>
        /// <param name="dialogName">界面名称</param>
        /// <param name="animate">打开时是否有动画效果</param>
        /// <param name="onOpenFinished">动画播放结束后的回调</param>
        public void OpenDialog(string dialogName, bool animate = true, VoidDelegate onOpenFinished = null, params object[] args)
        {
            // An empty name returns at once and no callback is invoked.
            if (string.IsNullOrEmpty(dialogName))
            {
                return;
            }
            LoggerSingleton<AppLogger>.Info("Begin open dialog \"{0}\"", dialogName);
            UIDialog dialog = GetDialog(dialogName);
            if (dialog == null)
            {
                LoggerSingleton<AppLogger>.Error("There is no dialog named {0}", dialogName);
                return;
            }

            // OnInit runs while the object is still inactive on a fresh open, so the dialog takes
            // its Blur branch rather than BringBlurToTop.
            dialog.cycle = UICycle.OnInit;
            if (dialog.OnInit(args))
            {
                // Captured before mCurrentDialogName is overwritten below. For example, opening B
                // while A is current stores A in B, so closing B makes A current again.
                dialog.lastOpennedDialog = mCurrentDialogName;
                dialog.dialogName = dialogName;

                // Activation fires OnEnable, which sets the layer depth, before OnDialogOpen and
                // the animation run.
                dialog.gameObject.SetActive(true);

                dialog.cycle = UICycle.OnOpen;
                dialog.OnDialogOpen();
                mCurrentDialogName = dialogName;

                UIMgr.Instance.Repaint();

                dialog.cycle = UICycle.OnOpenAnimation;
                // With animation, cycle stays OnOpenAnimation until the tween's callback, so back
                // presses are ignored until it reaches Openned; without animation the states
                // advance synchronously within this call.
                if (animate)
                {
                    dialog.OnOpenAnimation(() =>
                        {
                            dialog.cycle = UICycle.OnOpenAnimationFinished;
                            if (onOpenFinished != null)
                            {
                                onOpenFinished();
                            }
                            dialog.cycle = UICycle.Openned;
                        });
                }
                else
                {
                    dialog.cycle = UICycle.OnOpenAnimationFinished;
                    if (onOpenFinished != null)
                    {
                        onOpenFinished();
                    }
                    dialog.cycle = UICycle.Openned;
                }


                // The node list is created on first use for whichever node UIMgr reports as
                // current right now.
                if (!mUINode2DialogDict.ContainsKey(UIMgr.Instance.CurrentNode))
                {
                    mUINode2DialogDict.Add(UIMgr.Instance.CurrentNode, new List<string>());
                }
                mUINode2DialogDict[UIMgr.Instance.CurrentNode].Add(dialogName);

            }
            else
            {
                // After a failed init the dialog is never activated, so CloseDialog finds it not
                // open, logs and returns.
                LoggerSingleton<AppLogger>.Error("\"{0}\" init failed. we must closed it.", dialogName);
                CloseDialog(dialogName);
            }

        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        /// <param name="dialogName">界面名称</param>
        /// <param name="animate">关闭时是否有动画效果</param>
        /// <param name="onCloseFinished">动画播放结束后的回调</param>
        public void CloseDialog(string dialogName, bool animate = false, VoidDelegate onCloseFinished = null, params object[] args)
        {
            // An empty name returns without invoking onCloseFinished.
            if (string.IsNullOrEmpty(dialogName))
            {
                return;
            }
            LoggerSingleton<AppLogger>.Info("Begin close dialog \"{0}\"", dialogName);
            bool isOpened = IsDialogOpen(dialogName);
            if (!isOpened)
            {
                // An unknown, destroyed or hidden dialog still invokes onCloseFinished, so callers
                // that chain work on close carry on.
                LoggerSingleton<AppLogger>.Info("Dialog named {0} is not open, just skip it.", dialogName);
                if (onCloseFinished != null)
                {
                    onCloseFinished();
                }
                return;
            }
            UIDialog dialog = GetDialog(dialogName);
            if (dialog == null)
            {
                LoggerSingleton<AppLogger>.Error("There is no dialog named {0}", dialogName);
                return;
            }

            if (!dialog.gameObject.activeInHierarchy)
            {
                if (dialog.gameObject.activeSelf)
                {
                    LoggerSingleton<AppLogger>.Error("\"{0}\" is already not visible.", dialogName);
                }
                else
                {
                    LoggerSingleton<AppLogger>.Error("\"{0}\" is not visible in hierarchy.", dialogName);
                }


                if (onCloseFinished != null)
                {
                    onCloseFinished();
                }
                return;
            }
            // The object is deactivated before OnDialogClose, so OnDisable restores the layer
            // depth before the blur is dismissed.
            VoidDelegate onClose = () =>
                {
                    dialog.gameObject.SetActive(false);
                    dialog.OnDialogClose();
                    if (onCloseFinished != null)
                    {
                        onCloseFinished();
                    }
                };
            dialog.cycle = UICycle.OnExit;
            if (dialog.OnExit(args))
            {
                // The current name reverts as soon as exit succeeds, not after the animation. If
                // dialogs closed out of order, it may name an inactive dialog, and CurrentDialog
                // then returns null.
                mCurrentDialogName = dialog.lastOpennedDialog;
                dialog.cycle = UICycle.OnExitAnimation;
                if (animate)
                {
                    dialog.OnCloseAnimation(() =>
                        {
                            dialog.cycle = UICycle.OnExitAnimationFinished;
                            if (onClose != null)
                            {
                                onClose();
                            }
                            dialog.cycle = UICycle.OnClosed;
                        });
                }
                else
                {
                    dialog.cycle = UICycle.OnExitAnimationFinished;
                    onClose();
                    dialog.cycle = UICycle.OnClosed;
                }

                // Only the current node's list is updated, and only the first occurrence of the
                // name is removed.
                if (mUINode2DialogDict.ContainsKey(UIMgr.Instance.CurrentNode))
                {
                    mUINode2DialogDict[UIMgr.Instance.CurrentNode].Remove(dialogName);
                }
            }
            else
            {
                // A failed exit leaves cycle at OnExit and the dialog visible and active.
                LoggerSingleton<AppLogger>.Info("\"{0}\" exit failed.", dialogName);
            }
        }

        /// <summary>
        /// 当 UINode 被关闭时回调
        /// </summary>
        /// <param name="uiName"></param>
        public void OnUINodeClosed(string uiName)
        {
            // The names are copied first because CloseDialog removes entries from the current
            // node's list, which may be this same list, and changing it inside foreach would
            // throw.
            if (mUINode2DialogDict.ContainsKey(uiName))
            {
                List<string> list = mUINode2DialogDict[uiName];
                string[] tmp = new string[list.Count];
                list.CopyTo(tmp);
                foreach (string name in tmp)
                {
                    CloseDialog(name);
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads DIALOG_PATH plus the name, so "Settings" resolves to
        /// UIPrefabs/other/Dialog/Settings. The prefab is instantiated under this manager and
        /// deactivated at once, so it stays hidden until OpenDialog. Returns null if the prefab is
        /// missing or lacks a UIDialog; later calls reuse the cached instance.
        /// </summary>
        public UIDialog GetDialog(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            UIDialog dialog = null;
            if (!mDialogDict.ContainsKey(name) || mDialogDict[name] == null)
            {
                GameObject go = Resources.Load<GameObject>(DIALOG_PATH + name);
                if (go == null)
                {
                    return null;
                }
                UIDialog uiDialog = go.GetComponent<UIDialog>();
                if (uiDialog == null)
                {
                    return null;
                }

                GameObject goNew = NGUITools.AddChild(gameObject, go);

                goNew.SetActive(false);
                dialog = goNew.GetComponent<UIDialog>();
                mDialogDict[name] = dialog;
            }
            return mDialogDict[name];
        }

        /// <summary>
        /// Runs OnExit and the animated close on every cached dialog, open or not. It does not set
        /// cycle or the current name; each object is deactivated only when its animation ends.
        /// </summary>
        public void CloseAllDialog()
        {
            foreach (var item in mDialogDict)
            {
                UIDialog dialog = item.Value;

                VoidDelegate onClose = () =>
                    {
                        dialog.gameObject.SetActive(false);
                        dialog.OnDialogClose();
                    };
                dialog.OnExit(null);
                dialog.OnCloseAnimation(onClose);
                if (mUINode2DialogDict.ContainsKey(UIMgr.Instance.CurrentNode))
                {
                    mUINode2DialogDict[UIMgr.Instance.CurrentNode].Remove(item.Key);
                }
            }
        }

        /// <summary>
        /// Returns a copy for the current node, so callers may close dialogs while iterating; an
        /// unknown node yields an empty array.
        /// </summary>
        public string[] GetOpennedDialogs()
        {
            if (mUINode2DialogDict.ContainsKey(UIMgr.Instance.CurrentNode) && mUINode2DialogDict[UIMgr.Instance.CurrentNode] != null)
            {
                return mUINode2DialogDict[UIMgr.Instance.CurrentNode].ToArray();
            }
            return new string[] { };
        }

        /// <summary>
        /// A dialog counts as open only if it is cached, not destroyed and active in the hierarchy;
        /// a destroyed entry is pruned here as a side effect.
        /// </summary>
        public bool IsDialogOpen(string dialogName)
        {
            if (string.IsNullOrEmpty(dialogName))
            {
                return false;
            }
            if (!mDialogDict.ContainsKey(dialogName))
            {
                return false;
            }
            if (mDialogDict[dialogName] == null)
            {
                mDialogDict.Remove(dialogName);
                return false;
            }
            UIDialog dialog = mDialogDict[dialogName];
            if (dialog.gameObject.activeInHierarchy)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 关闭当前界面
        /// </summary>
        public void CloseCurrentDialog()
        {
            // Closes through CloseDialog by the dialog's own dialogName, without animation or a
            // callback.
            UIDialog dialog = CurrentDialog;
            if (dialog != null)
            {
                CloseDialog(dialog.dialogName);
            }
        }
    }
}
