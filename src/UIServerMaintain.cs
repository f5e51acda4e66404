/*
 * Top-layer popup shown while the server is under maintenance, counting down to its end. Show
 * loads the prefab once into a shared instance under the UI root, activates it and calls
 * ShowPopup. ShowPopup stores the end time, refreshes, and registers Refresh with TimeMgr while
 * time remains; OnDisable removes that timer. Refresh shows the remaining time until it runs out,
 * then replaces the countdown with a reboot button. The close button, the back key once open, and
 * a click outside the box all quit the application.
 */
using UnityEngine;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;

public class UIServerMaintain : UIPopupBoxBase {

    /// <summary>
    /// Created by the first Show and cleared in OnDestroy, so a later Show loads the prefab again.
    /// </summary>
    private static UIServerMaintain mInstance;

    public UILabel labelTitle;
    public UILabel labelContent;
    public UILabel labelTimeLeft;

    public Transform buttonClose;
    public Transform buttonReboot;
    public Transform transTimeLeft;

    /// <summary>
    /// 维护结束时间
    /// </summary>
    private long mServerMaintainEndTimestamp;

    void Awake() {
        buttonClose.gameObject.SetActive(true);
    }

    protected override void OnDisable() {
        if (TimeMgr.Instance != null) {
            TimeMgr.Instance.RemoveTimer(Refresh);
        }
        base.OnDisable();
    }

    void OnDestroy() {
        mInstance = null;
    }

    /// <summary>
    /// 显示提示框
    /// </summary>
    private void ShowPopup(int leftTimeInSeconds) {
        // Kept as an absolute end time so each Refresh recomputes the remainder from the current
        // timestamp, treated as seconds here and in Refresh.
        mServerMaintainEndTimestamp = TimeUtils.GetTimeStamp() + leftTimeInSeconds;
        Refresh();
        // With zero or negative time no timer is added, since Refresh has already shown the reboot
        // button.
        if (leftTimeInSeconds > 0) {
            TimeMgr.Instance.AddTimer(Refresh);
        }
        TweenOnOpen();
    }

    private void DismissPopup() {
        this.gameObject.SetActive(false);
    }

    private void Refresh() {
        var timeLeft = mServerMaintainEndTimestamp - TimeUtils.GetTimeStamp();
        if (timeLeft <= 0) {
            buttonReboot.gameObject.SetActive(true);
            transTimeLeft.gameObject.SetActive(false);
        } else {
            // Seconds become ticks for the TimeSpan; e.g. 90 seconds left formats as one minute
            // thirty.
            var ts = new System.TimeSpan(timeLeft * System.TimeSpan.TicksPerSecond);
            var timeLeftStr = TimeUtils.GetTimeSpanString(ts, false);
            labelTimeLeft.text = string.Format(MyLocalization.GetString("text_server_maintaining_time_left_template", true), timeLeftStr);
            buttonReboot.gameObject.SetActive(false);
            transTimeLeft.gameObject.SetActive(true);
        }
    }

    protected override void OnBackPressed() {
        // Back quits only after the popup has finished opening.
        if (cycle == UICycle.Openned) {
            Application.Quit();
        }
    }
    /// <summary>
    /// 关闭游戏
    /// </summary>
    public void OnButtonCloseClick() {
        Application.Quit();
    }
    /// <summary>
    /// 重启游戏
    /// </summary>
    public void OnButtonRebootClick() {
        Reboot.RebootGame();
    }

    public static void Show(int leftTimeInSeconds) {
        if (mInstance == null) {
            GameObject prefab = Resources.Load<GameObject>("UIPrefabs/menu/UIServerMaintain");
            if (prefab != null) {
                GameObject go = NGUITools.AddChild(UIMgr.Instance.root.gameObject, prefab);
                mInstance = go.GetComponent<UIServerMaintain>();
            }
        }
        // Applied on every Show so the popup sits on the topmost UI layer.
        NGUITools.SetLayer(mInstance.gameObject, LayerUtils.LayerUIToppest);
        if (!mInstance.gameObject.activeSelf) {
            mInstance.gameObject.SetActive(true);
        }
        mInstance.ShowPopup(leftTimeInSeconds);
    }

    public static void Dismiss() {
        if (mInstance != null && mInstance.gameObject.activeSelf) {
            // Closes through the close tween; DismissPopup is not used here.
            mInstance.TweenOnClose();
        }
    }

    protected override void OnBlurClick() {
        OnButtonCloseClick();
    }
}
