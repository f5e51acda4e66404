/*
 * Runs a two-tab dialog for missions and achievements; each tab is backed by a
 * UISuperScrollViewImpl whose per-item fill delegates are wired in Awake. Start, and OnDialogOpen
 * on later openings, ask the mission and achievement data singletons for data with a UI rebuild as
 * the callback, and register a timer that counts mission countdowns down. OnDialogClose removes
 * that timer and the red-dot observers that OnDialogOpen adds. The opening tab follows the
 * player's red-dot flags. Achievement rebuilds are deferred to the end of a frame and may scroll
 * to the first accomplished entry; the mission tab resizes its items to fit the panel width before
 * it rebuilds.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Achieve;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.UI.UIScrollItems;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Notification;
using Facebook.Unity;


namespace Telnenex.SailCraft.Game.UI
{
    using Localization = Telnenex.SailCraft.Localization.MyLocalization;
    /// <summary>
    /// 成就系统UI，控制成就系统的UI元素、事件与运行逻辑
    /// </summary>
    public class UIAchieve : UIDialog
    {
        public UIToggle tabButtonMission;
        public UnityEngine.GameObject tabContentMission;
        public UISuperScrollViewImpl scrollViewMission;

        public UIToggle tabButtonAchievement;
        public UnityEngine.GameObject tabContentAchievement;
        public UISuperScrollViewImpl scrollViewAchievement;

        public UnityEngine.GameObject achievementDot;
        public UnityEngine.GameObject missionDot;

        public UILabel labelMissionRefreshTime;

        private UnityEngine.Coroutine mUpdateAchievementUICoroutine;
        private Tween mScrollTween;

        void Awake()
        {
            // Set in Awake so the delegates exist before Start triggers any rebuild that asks for
            // items.
            scrollViewAchievement._onInitializeItemDelegate = InitAchieveScrollItemContent;
            scrollViewMission._onInitializeItemDelegate = InitMissionScrollItemContent;
        }

        protected override void Start()
        {
            // Each request passes the matching rebuild method as its callback.
            AchievementData.Instance.RequestAchievementData(UpdateAchievementUI);
            MissionData.Instance.RequestMissionData(UpdateMissionUI);
            TimeMgr.Instance.AddTimer(CountDownMissionData);

            base.Start();
        }

        public override bool OnInit(params object[] args)
        {
            MissionData.Instance.Clear();
            return base.OnInit(args);
        }

        public override void OnDialogOpen()
        {
            // These repeat the three calls in Start and are skipped until IsStarted is true.
            if (IsStarted)
            {
                AchievementData.Instance.RequestAchievementData(UpdateAchievementUI);
                MissionData.Instance.RequestMissionData(UpdateMissionUI);
                TimeMgr.Instance.AddTimer(CountDownMissionData);
            }

            LoggerSingleton<AppLogger>.Info("current status refresh-----------------------------------------");

            // A lit mission dot wins even when the achievement dot is lit too; a lit achievement
            // dot alone opens achievements; with no dot the mission tab opens. Only the mission
            // branches rebuild their list here.
            if (ShareData.Instance.LocalPlayer.GetDotStatus("task.mission") == 1)
            {
                tabButtonAchievement.Set(false);
                tabButtonMission.Set(true);
                UpdateMissionUI();
            }else if(ShareData.Instance.LocalPlayer.GetDotStatus("task.achievement") == 1){
                tabButtonAchievement.Set(true);
                tabButtonMission.Set(false);
            }

            else
            {
                tabButtonAchievement.Set(false);
                tabButtonMission.Set(true);
                UpdateMissionUI();
            }

            RefreshDotStatus();
            // Added on every open and removed in OnDialogClose, so the dots follow changes to
            // either flag while the dialog is open.
            NotificationCenter.GetInstance().AddObsever("task.achievement", RefreshDotStatus);
            NotificationCenter.GetInstance().AddObsever("task.mission", RefreshDotStatus);

            base.OnDialogOpen();
        }

        /// <summary>
        /// Shows each tab's dot exactly when its flag equals 1; the params signature lets it serve
        /// as a notification observer.
        /// </summary>
        private void RefreshDotStatus(params object[] args)
        {
            achievementDot.SetActive(ShareData.Instance.LocalPlayer.GetDotStatus("task.achievement") == 1);
            missionDot.SetActive(ShareData.Instance.LocalPlayer.GetDotStatus("task.mission") == 1);
        }

        public override void OnDialogClose()
        {
            TimeMgr.Instance.RemoveTimer(CountDownMissionData);
            NotificationCenter.GetInstance().RemoveObsever("task.achievement", RefreshDotStatus);
            NotificationCenter.GetInstance().RemoveObsever("task.mission", RefreshDotStatus);
            base.OnDialogClose();
        }

        /// <summary>
        /// Shadows the type name, so code in this class can write AchievementData.X for members of
        /// the singleton instance.
        /// </summary>
        AchievementData AchievementData
        {
            get
            {
                return AchievementData.Instance;
            }
        }

        private void UpdateAchievementUI()
        {
            // Stops any pending rebuild, so at most one coroutine started here is waiting and the
            // newest request replaces older ones.
            if (mUpdateAchievementUICoroutine != null)
            {
                StopCoroutine(mUpdateAchievementUICoroutine);
                mUpdateAchievementUICoroutine = null;
            }
            mUpdateAchievementUICoroutine = StartCoroutine(UpdateAchievementUICoroutine());

        }

        private IEnumerator UpdateAchievementUICoroutine()
        {
            // Because earlier coroutines are stopped, several rebuild requests made before the end
            // of the same frame collapse into a single rebuild.
            yield return new UnityEngine.WaitForEndOfFrame();

            // An index above 0 rebuilds while keeping the position and then scrolls to that entry
            // with animation; 0 or a negative index rebuilds with the position reset.
            int index = AchievementData.GetFirstAccomplishedAchievementIndex();
            if (index > 0)
            {
                //因为没有使用WrapContent，先直接更新和排序（需要OnInitializeItem和ResetPosition）
                UpdateAchievementUIScrollView(false);
                MoveToIndex(index, true);
            }
            else
            {
                UpdateAchievementUIScrollView(true);
            }
        }
        /// <summary>
        /// 更新成就UI ScrollView
        /// </summary>
        private void UpdateAchievementUIScrollView(bool resetPosition = true)
        {
            List<AchievementItem> achievementList = AchievementData.AchievementList;
            // The scroll view is given only the item count; it fills each row through
            // InitAchieveScrollItemContent.
            scrollViewAchievement.RefreshScrollView(achievementList.Count, resetPosition);
        }
        /// <summary>
        /// 更新一个成就Item UI
        /// </summary>
        private void UpdateAchievementScrollItem(UnityEngine.Transform item, AchievementItem achievementItem)
        {
            // Rows without a UIAchievementItemControl are skipped.
            UIAchievementItemControl uiScrollItemControl = item.GetComponent<UIAchievementItemControl>();
            if (uiScrollItemControl != null)
            {
                uiScrollItemControl.SetAchievementItem(this, achievementItem);
                uiScrollItemControl.Refresh();
            }
        }

        private void InitAchieveScrollItemContent(UnityEngine.GameObject go, int finalIndex)
        {
            List<AchievementItem> achievementList = AchievementData.AchievementList;
            // Out-of-range indexes are ignored, so that row keeps its previous content.
            if (finalIndex < 0 || finalIndex >= achievementList.Count)
            {
                return;
            }
            UpdateAchievementScrollItem(go.transform, achievementList[finalIndex]);
        }

        public void Achievement_OnSelected()
        {
            // UIToggle.current is the toggle that fired, so this handler reacts only to the
            // achievement tab. The content follows the toggle state, and the list is rebuilt only
            // when the tab turns on.
            if (UIToggle.current != null && UIToggle.current == tabButtonAchievement)
            {
                tabContentAchievement.SetActive(UIToggle.current.value);

                if (UIToggle.current.value)
                {
                    UpdateAchievementUI();
                }
            }
        }

        public void RequestAchievementAward(UIAchievementItemControl achievementItemControl, System.Action<AchievementItem, SubAchievement> requestAchievementAwardCallback)
        {
            // Only forwards the row's item and callback to the data singleton; the row itself
            // handles the result.
            AchievementData.Instance.RequestAchievementAward(achievementItemControl.GetAchievementItem(), requestAchievementAwardCallback);
        }

        private void MoveToIndex(int index, bool animate = false)
        {
            UIPanel panel = scrollViewAchievement.GetComponent<UIPanel>();
            UIScrollView scrollView = scrollViewAchievement.ScrollView;

            // The target y is the entry's offset, clamped to the furthest scroll. With item size
            // 150, 10 items and a 600-high panel, max is ceil(1500 - 600) = 900: index 8 (offset
            // 1200) stops at 900, and index 3 moves to 450.
            int max = UnityEngine.Mathf.CeilToInt(scrollViewAchievement.SuperWrapContent._itemSize * AchievementData.AchievementList.Count - panel.height);
            float target = UnityEngine.Mathf.Clamp(scrollViewAchievement.SuperWrapContent._itemSize * index, 0, max);

            // If the panel is already within 0.001 of the target nothing moves, but the wrap
            // content is still forced to lay out its items.
            if (UnityEngine.Mathf.Abs(panel.transform.localPosition.y - target) > 0.001f)
            {
                if (animate)
                {
                    // SpringPanel is disabled so it does not move the panel during the tween.
                    // Touch stays disabled until the tween's OnComplete re-enables it.
                    SpringPanel sp = panel.GetComponent<SpringPanel>();
                    if (sp != null)
                    {
                        sp.enabled = false;
                    }
                    UIMgr.Instance.DisableTouch();
                    // An unfinished earlier scroll is killed so two tweens never drive the panel
                    // at once.
                    if (mScrollTween != null && mScrollTween.IsComplete() == false)
                    {
                        mScrollTween.Kill();
                    }

                    mScrollTween = DOTween.To((float value) =>
                    {
                        // Position and clipOffset change by the same amount in opposite
                        // directions, which is how an NGUI panel scrolls: the clip region stays
                        // put on screen while the content moves under it.
                        panel.transform.localPosition = new UnityEngine.Vector3(panel.transform.localPosition.x, value, panel.transform.localPosition.z);
                        panel.clipOffset = new UnityEngine.Vector2(panel.clipOffset.x, -value);
                    }, panel.transform.localPosition.y, target, 0.8f).OnComplete(() =>
                    {
                        UIMgr.Instance.EnableTouch();
                    });


                }
                else
                {
                    // Jumps straight to the target; SetDirty makes the panel update its widgets
                    // for the new clipping.
                    panel.transform.localPosition = new UnityEngine.Vector3(panel.transform.localPosition.x, target, panel.transform.localPosition.z);
                    panel.clipOffset = new UnityEngine.Vector2(panel.clipOffset.x, -target);
                    panel.SetDirty();

                }
            }
            else
			{
                scrollViewAchievement.SuperWrapContent.ForceWrapContent();
			}
        }

        private void UpdateMissionUI()
        {
            // The localized title gets the configured mission refresh time as its format argument.
            labelMissionRefreshTime.text = string.Format(Localization.GetString("text_task_titlenotice", true),
                SailCraftGlobalConfig.Instance.missionRefreshTime);
            List<MissionItem> missionList = MissionData.Instance.GetMissionList();


            UISuperWrapContent grid = scrollViewMission.transform.Find("UIGrid_Mission").GetComponent<UISuperWrapContent>();

            // With three or more missions, each item gets a third of the panel width, rounded by
            // Convert.ToInt32 (1000 / 3 gives 333), and the grid is left-aligned from x 0. One or
            // two missions share the width evenly and are centred, e.g. width 900 with 2 missions
            // gives 450 each. With no missions the layout is left as it was and the view is
            // refreshed with 0 items.
            if (missionList.Count >= 3)
            {
                grid._itemSize = System.Convert.ToInt32(scrollViewMission.GetComponent<UIPanel>().width/3);
                UnityEngine.Vector3 position = grid.transform.localPosition;
                position.x = 0;
                grid.transform.localPosition = position;
                grid.SortBasedOnChildrenList();
                scrollViewMission.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Left;
            }
            else if (missionList.Count > 0)
            {
                UIPanel panel = scrollViewMission.GetComponent<UIPanel>();
                grid._itemSize = System.Convert.ToInt32(panel.width / missionList.Count);
                UnityEngine.Vector3 position = grid.transform.localPosition;
                grid.transform.localPosition = position;
                grid.SortBasedOnChildrenList();
                scrollViewMission.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.Center;
            }
            scrollViewMission.RefreshScrollView(missionList.Count, true);
        }

        private void InitMissionScrollItemContent(UnityEngine.GameObject go, int finalIndex)
        {
            // The row fills itself without using finalIndex, and claiming its award rebuilds the
            // whole mission list.
            UIScrollItem_Mission item = go.GetComponent<UIScrollItem_Mission>();
            item.Refresh();
            item.onAwardReceivedSucceeded = UpdateMissionUI;

        }

        public void Mission_OnSelected()
        {
            if (UIToggle.current != null && UIToggle.current == tabButtonMission)
            {
                // Same guard as Achievement_OnSelected, applied to the mission tab.
                tabContentMission.SetActive(UIToggle.current.value);

                if (UIToggle.current.value)
                {
                    UpdateMissionUI();
                }
            }
        }

        /// <summary>
        /// Called by the timer registered in Start and OnDialogOpen. Each call takes 1 off every
        /// positive countdown, so countdowns stop at 0 and never go negative.
        /// </summary>
        private void CountDownMissionData()
        {
            List<MissionItem> missionList = MissionData.Instance.GetMissionList();
            for (int i = 0; i < missionList.Count; i++)
            {
                if (missionList[i].countdown > 0)
                {
                    missionList[i].countdown--;
                }
            }

        }

        public void OnButtonCloseClick()
        {
            Close();
        }
    }
}
