/*
 * Loading splash screen held as a static instance. Loading code updates the progress bar and the
 * title, version and tip texts, while Update rotates the tips every 8 seconds and stores the tip
 * index in SettingsData. Tapping the screen runs an assigned callback, or else pushes a
 * LobbyState. When that state first switches its substate, the splash unsubscribes and fades the
 * panel alpha from 1 to 0 over 0.4 s. At the end of the fade it records the first hometown entry
 * once and destroys itself.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using DG.Tweening;
    using Telnenex.SailCraft;
    using Telnenex.SailCraft.Bridge;
    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Game.GameState;
    using Telnenex.SailCraft.Localization;
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public class UISplash : UIObject
    {
        public const float FADE_OUT_DURATION = 0.4f;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so Instance is null once the splash has been
        /// destroyed.
        /// </summary>
        private static UISplash mInstance;
        public EventDelegate.Callback onTapScreenToEnterGameCallback;
        public UISlider sliderProgressBar;
        public UILabel labelTitle;
        public UILabel labelTips;
        public UILabel labelVersion;
        public UILabel labelPercentage;
        private int mTipIndex;
        private float mRefreshTipsDuration;
        private string[] mTipsArrayForPlayerLevel;
        private bool mStartToShoTips;
        private UIPanel mPanel;

        private void Awake()
        {
            mInstance = this;
            this.labelTips.text = string.Empty;
            this.sliderProgressBar.value = 0f;
            this.mPanel = base.GetComponent<UIPanel>();
        }

        public void FadeOutToShowHomeTown()
        {
            // The tween's setter writes each value to the panel alpha, and OnFadeOutCompleted runs
            // once it reaches 0.
            DOTween.To(new DG.Tweening.Core.DOSetter<float>(OnFadingOut), 1f, 0f, FADE_OUT_DURATION)
                .OnComplete(new DG.Tweening.TweenCallback(OnFadeOutCompleted));
        }

        private void OnDestroy()
        {
            mInstance = null;
        }

        protected override void OnEnable()
        {
            NGUITools.SetLayer(base.gameObject, LayerUtils.LayerUIToppest);
            base.OnEnable();
        }

        private void OnFadeOutCompleted()
        {
            // The flag in SettingsData makes the first-entry events fire only on the first
            // fade-out that finds it unset.
            if (!SettingsData.Instance.HasFirstEnterHometown)
            {
                SettingsData.Instance.HasFirstEnterHometown = true;
                SDKBridge.Instance.OnEventFirstEnterHometownSuccess(400L);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(0x2f);
            }
            base.gameObject.SetActive(false);
            this.mPanel.alpha = 1f;
            UnityEngine.Object.Destroy(base.gameObject);
        }

        private void OnFadingOut(float alpha)
        {
            this.mPanel.alpha = alpha;
        }

        /// <summary>
        /// Left empty so the back button does nothing while the splash is shown.
        /// </summary>
        protected override void OnBackPressed()
        {
        }

        public void OnTapScreenToEnterGame()
        {
            if (this.onTapScreenToEnterGameCallback != null)
            {
                this.onTapScreenToEnterGameCallback();
            }
            else
            {
                // With no callback assigned, the player data is prepared before the lobby state is
                // pushed.
                ShareData.Instance.FakeLocalPlayerDataBeforeSecondBattleTuitionDone();
                LobbyState state = new LobbyState(1);
                state.OnSubStateSwitched += new GameState.OnSubStateSwitchedDelegate(this.OnLobbyStateSubStateSwitched);
                GameStateMachine.Instance.Push(state);
            }
        }

        private void OnLobbyStateSubStateSwitched(GameState.SubState subState)
        {
            var gameStateMachineInstance = GameStateMachine.Instance;
            // The handler unsubscribes itself, so only the first substate switch of a current
            // LobbyState starts the fade; removing a new delegate instance works because delegates
            // with the same target and method compare equal.
            if ((gameStateMachineInstance.Current != null) && (gameStateMachineInstance.Current is LobbyState))
            {
                LobbyState current = gameStateMachineInstance.Current as LobbyState;
                current.OnSubStateSwitched -= new GameState.OnSubStateSwitchedDelegate(this.OnLobbyStateSubStateSwitched);
                this.FadeOutToShowHomeTown();
            }
        }

        public void SetProgress(float progress)
        {
            this.sliderProgressBar.value = progress;
            // The percentage is truncated, not rounded, e.g. 0.456 shows "45%".
            this.labelPercentage.text = string.Format("{0}%", (int)(100f * progress));
        }

        public void ShowTitle(string title)
        {
            this.labelTitle.text = title;
        }

        public void ShowVersionText()
        {
            this.labelVersion.text = string.Format(MyLocalization.GetString("text_game_version_resource_version"), Telnenex.SailCraft.Utils.BundleVersionChecker.BundleVersion, Telnenex.SailCraft.AssetBundle.CheckListMgr.Instance.ResourceVersion);
        }

        public void StartShowTips()
        {
            this.mStartToShoTips = true;
            int @int = PlayerPrefs.GetInt("key_last_login_player_level_int", 0);
            this.mTipsArrayForPlayerLevel = UIUtils.LoadTipsForPlayerLevel(@int);
            // Resumes from the stored index; ShowTips increments before showing, so the next tip
            // in order appears rather than the last one seen.
            this.mTipIndex = SettingsData.Instance.LastTipIndex;
            this.ShowTips();
        }

        private void ShowTips()
        {
            this.mTipIndex++;
            if (this.mTipsArrayForPlayerLevel.Length > 0)
            {
                // The index wraps with modulo, e.g. index 5 with 5 tips shows tip 0; an empty tip
                // list clears the label instead.
                this.mTipIndex = this.mTipIndex % this.mTipsArrayForPlayerLevel.Length;
                this.labelTips.text = this.mTipsArrayForPlayerLevel[this.mTipIndex];
                SettingsData.Instance.LastTipIndex = this.mTipIndex;
            }
            else
            {
                this.labelTips.text = string.Empty;
            }
        }

        protected override void Update()
        {
            if (this.mStartToShoTips)
            {
                this.mRefreshTipsDuration += Time.deltaTime;
                if (this.mRefreshTipsDuration > 8f)
                {
                    // Subtracting 8 rather than resetting to zero keeps the leftover time, so the
                    // interval does not drift.
                    this.mRefreshTipsDuration -= 8f;
                    this.ShowTips();
                }
            }
            base.Update();
        }

        public static UISplash Instance
        {
            get
            {
                return mInstance;
            }
        }

        public static bool IsActive
        {
            get
            {
                // True only while the instance exists and is active in the hierarchy.
                return (mInstance != null) && mInstance.gameObject.activeInHierarchy;
            }
        }
    }
}
