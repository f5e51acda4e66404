/*
 * Drives one row of a scrollable mission list. Refresh reads the row's index from the attached
 * UISuperScrollViewItem, takes the matching MissionItem from MissionData and its prototype from
 * DataBase, then fills the award icon, the title and condition text, and the progress area, in
 * that order. A mission with a positive countdown shows a greyed row with a countdown callback
 * registered with TimeMgr, which OnDisable removes again. Claiming an award copies the mission
 * first, because the success handler calls Refresh before it reads the award; the copy then
 * decides between preloading an opened chest and flying a gem or gold effect to the resource bar.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Telnenex.SailCraft.Game.Chest;

namespace Telnenex.SailCraft.Game.UI.UIScrollItems
{
    public class UIScrollItem_Mission : MonoBehaviour
    {
        /// <summary>
        /// Static list shared by every row: StopAllEffects recovers and clears it, and
        /// OnAwardReceivedAnimationFinished removes this row's effect from it.
        /// </summary>
        private static List<UIEffect> mEffects = new List<UIEffect>();

        [SerializeField]
        private UILabel labelTitle;
        [SerializeField]
        private UILabel labelDesc;
        [SerializeField]
        private UILabel labelCondition;

        [Space(10f)]
        [SerializeField]
        private UISprite spriteAwardType;

        [SerializeField]
        private UILabel labelAwardValue;

        [SerializeField]
        private GameObject buttonAward;

        [SerializeField]
        private GameObject award;

        [SerializeField]
        private GameObject awardLight;

        [Space(10f)]
        [SerializeField]
        private UISlider sliderProgress;

        [SerializeField]
        private UILabel labelProgress;

        [Space(10f)]
        [SerializeField]
        private GameObject refreshTime;

        [SerializeField]
        private UILabel labelRefreshTime;

        private UISuperScrollViewItem mItem;

        /// <summary>
        /// Fetches the component lazily, so the property also works if it is read before Awake has
        /// cached it.
        /// </summary>
        public UISuperScrollViewItem Item
        {
            get
            {
                if (mItem == null)
                {
                    mItem = GetComponent<UISuperScrollViewItem>();
                }
                return mItem;
            }
        }

        /// <summary>
        /// Set only by Refresh, and only when the index is in range; it stays null until then,
        /// which RefreshTimeProgress checks before using it.
        /// </summary>
        private MissionItem mMissionItem;

        private MissionProtype mProtype;

        private GameObject mSelf;

        public delegate void OnMissionAwardReceived();
        public OnMissionAwardReceived onAwardReceivedSucceeded;
        public OnMissionAwardReceived onAwardReceivedFailed;

        /// <summary>
        /// Snapshot taken when the award button is clicked. The success handler reads the claimed
        /// award from it because Refresh may already have replaced mMissionItem with another list
        /// entry.
        /// </summary>
        MissionItem mOldMission;
        UIEffect mAwardEffect;

        void Awake()
        {
            mItem = GetComponent<UISuperScrollViewItem>();
            mSelf = gameObject;
        }

        /// <summary>
        /// Unregisters the countdown callback and recovers any award effect, so a row that is
        /// disabled keeps no timer calling into it. Removal is skipped when TimeMgr.Instance is
        /// null.
        /// </summary>
        void OnDisable()
        {
            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(this.RefreshTimeProgress);
            }

            if (mAwardEffect != null)
            {
                mAwardEffect.Recover();
                mAwardEffect = null;
            }
        }

        public void Refresh()
        {
            // An index outside the current mission list returns at once, leaving the row's
            // previous content and fields unchanged.
            int index = Item.finalIndex;
            List<MissionItem> dataList = MissionData.Instance.GetMissionList();
            if (index < 0 || index >= dataList.Count)
                return;

            mMissionItem = dataList[index];
            mProtype = DataBase.Instance.GetMissionProtype(mMissionItem.id);
            RefreshAward();
            RefreshTitleAndCondition();
            RefreshProgress();
        }

        private void RefreshTitleAndCondition()
        {
            labelTitle.text = mMissionItem.LocalizedTitle;
            // With no conditions, both the description and condition labels are hidden. The
            // activeSelf checks avoid calling SetActive when the state already matches.
            if (mMissionItem.conditionList.Count == 0)
            {
                if (labelCondition.gameObject.activeSelf)
                {
                    labelCondition.gameObject.SetActive(false);
                }
                if (labelDesc.gameObject.activeSelf)
                {
                    labelDesc.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!labelDesc.gameObject.activeSelf)
                {
                    labelDesc.gameObject.SetActive(true);
                }
                // The description template receives shipNum as its only argument.
                labelDesc.text = string.Format(MyLocalization.GetString("text_mission_condition_desc"), mMissionItem.shipNum);
                StringBuilder sb = new StringBuilder();
                foreach (MissionCondition condition in mMissionItem.conditionList)
                {
                    // A '+' condition with value 0 adds nothing and is skipped, but a '-'
                    // condition with value 0 is still listed. For example, opt 1 with val 0 is
                    // dropped, while opt 0 with val 0 prints with '-'.
                    if (condition.opt == 1 && condition.val == 0)
                        continue;

                    // Unknown types fall through to default and add no text. Each known type
                    // passes the value and then the sign to its own localized template.
                    switch (condition.type)
                    {
                        case "hp": //hp opt 0:'-' 1:'+'
                            sb.AppendFormat(MyLocalization.GetString("text_mission_condition_hp"), condition.val, condition.opt == 1 ? "+" : "-");
                            break;
                        case "sea_area":
                            sb.AppendFormat(MyLocalization.GetString("text_mission_condition_sea_area"), condition.val, condition.opt == 1 ? "+" : "-");
                            break;
                        case "duration": //续航    opt 0:'-' 1:'+'
                            sb.AppendFormat(MyLocalization.GetString("text_mission_condition_duration"), condition.val, condition.opt == 1 ? "+" : "-");
                            break;
                        case "lv": //舰船等级    opt 0:'-' 1:'+'
                            sb.AppendFormat(MyLocalization.GetString("text_mission_condition_lv"), condition.val, condition.opt == 1 ? "+" : "-");
                            break;
                        default:
                            break;
                    }
                }
                //船势力
                if (!string.IsNullOrEmpty(mMissionItem.conditionRace))
                {
                    sb.AppendFormat(MyLocalization.GetString("text_mission_condition_race"), mMissionItem.conditionRace);
                }
                //船型号
                if (!string.IsNullOrEmpty(mMissionItem.conditionName))
                {
                    sb.AppendFormat(MyLocalization.GetString("text_mission_condition_name"), mMissionItem.conditionName);
                }
                //船异常
                if (mMissionItem.abnormal == 1)
                {
                    sb.AppendFormat(MyLocalization.GetString("text_mission_condition_abnormal"));
                }

                if (!labelCondition.gameObject.activeSelf)
                {
                    labelCondition.gameObject.SetActive(true);
                }
                // The parts are concatenated with no separator, so any spacing or line breaks must
                // come from the localized templates.
                labelCondition.text = sb.ToString();
            }
        }

        private void RefreshAward()
        {
            spriteAwardType.spriteName = mMissionItem.Award.Icon;

            // Chests show only a 394x392 icon from the chest atlas at y 60, with the count label
            // hidden. Other awards use the shop atlas at 424x372 and y 110, with the count
            // visible. The count text is set in both branches.
            if (mMissionItem.Award.IsChest)
            {
                labelAwardValue.text = mMissionItem.Award.Count.ToString();
                spriteAwardType.atlas = MyAtlasManager.Instance.ChestAtlas;
                spriteAwardType.width = 394;
                spriteAwardType.height = 392;
                labelAwardValue.gameObject.SetActive(false);
                spriteAwardType.transform.localPosition = new Vector3(0, 60);
            }
            else
            {
                labelAwardValue.text = mMissionItem.Award.Count.ToString();
                spriteAwardType.atlas = MyAtlasManager.Instance.ShopAtlas;
                spriteAwardType.width = 424;
                spriteAwardType.height = 372;
                labelAwardValue.gameObject.SetActive(true);
                spriteAwardType.transform.localPosition = new Vector3(0, 110);
            }
        }

        private void RefreshProgress()
        {
            // A positive countdown means the mission is waiting: the slider and claim button are
            // hidden, the timer label is shown, and both the row and the award light are greyed.
            if (mMissionItem.countdown > 0)
            {
                if (sliderProgress.gameObject.activeSelf)
                {
                    sliderProgress.gameObject.SetActive(false);
                }
                if (buttonAward.gameObject.activeSelf)
                {
                    buttonAward.gameObject.SetActive(false);
                }
                if (!refreshTime.gameObject.activeSelf)
                {
                    refreshTime.gameObject.SetActive(true);
                }
                // The callback is called once directly, so the label has text right away rather
                // than only after TimeMgr next invokes it.
                RefreshTimeProgress();
                TimeMgr.Instance.AddTimer(this.RefreshTimeProgress);
                awardLight.GetComponent<UIWidget>().grey = true;
                GetComponent<UIWidget>().grey = true;
            }
            else
            {
                if (refreshTime.gameObject.activeSelf)
                {
                    refreshTime.gameObject.SetActive(false);
                }
                // Once the target is reached, the claim button replaces the slider. For example,
                // currentpg 5 with target 5 shows the button.
                if (mMissionItem.currentpg >= mMissionItem.target)
                {
                    if (sliderProgress.gameObject.activeSelf)
                    {
                        sliderProgress.gameObject.SetActive(false);
                    }
                    if (!buttonAward.gameObject.activeSelf)
                    {
                        buttonAward.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (!sliderProgress.gameObject.activeSelf)
                    {
                        sliderProgress.gameObject.SetActive(true);
                    }
                    if (buttonAward.gameObject.activeSelf)
                    {
                        buttonAward.gameObject.SetActive(false);
                    }
                    // Multiplying by 1.0f forces float division. For example, currentpg 3 and
                    // target 5 give a value of 0.6 and the text "3/5".
                    sliderProgress.value = mMissionItem.currentpg * 1.0f / mMissionItem.target;
                    labelProgress.text = string.Format("{0}/{1}", mMissionItem.currentpg, mMissionItem.target);
                }
                awardLight.GetComponent<UIWidget>().grey = false;
                GetComponent<UIWidget>().grey = false;
            }
        }

        /// <summary>
        /// Timer callback. While the countdown is positive, it only rewrites the label. Once the
        /// countdown reaches zero or below, it unregisters itself and calls Refresh, which redraws
        /// the row in the non-countdown state.
        /// </summary>
        private void RefreshTimeProgress()
        {
            if (mMissionItem == null)
                return;

            if (mMissionItem.countdown <= 0)
            {
                TimeMgr.Instance.RemoveTimer(this.RefreshTimeProgress);
                Refresh();
            }
            else
            {
                labelRefreshTime.text = TimeUtils.GetTimeString(mMissionItem.countdown);
            }
        }

        /// <summary>
        /// The row and the award button each carry a UIDragScrollView, so both are toggled
        /// together.
        /// </summary>
        public void SetDragEnable(bool enable)
        {
            GetComponent<UIDragScrollView>().enabled = enable;
            buttonAward.GetComponent<UIDragScrollView>().enabled = enable;
        }
        #region 事件
        /// <summary>
        /// 点击领取奖励
        /// </summary>
        public void OnButtonReceiveAwardClick()
        {
            // The copy is taken before the request because the success callback calls Refresh,
            // after which mMissionItem may point to a different mission.
            mOldMission = mMissionItem.Copy();
            MissionData.Instance.RequestMissionPrize(
                mMissionItem,
                OnMissionAwardReceivedSucceeded,
                OnMissionAwardReceivedFailed
                );
        }

        /// <summary>
        /// Forwards a failed prize request to the listener, if one is set; the row's UI is not
        /// changed here.
        /// </summary>
        public void OnMissionAwardReceivedFailed()
        {
            if (onAwardReceivedFailed != null)
                onAwardReceivedFailed();
        }

        public void OnMissionAwardReceivedSucceeded()
        {
            // Refresh redraws the row from the updated list first. Everything after this reads the
            // claimed award from mOldMission.
            Refresh();

            if (mOldMission.Award.IsChest)
            {
                OpenedChest openedChest = new OpenedChest();
                // PreloadShips overwrites this league level with MissionData's
                // chestResultLeagueLevel before the chest is shown.
                openedChest.leagueLevel = ShareData.Instance.LocalPlayer.LeagueLevel;
                openedChest.ChestProtype = DataBase.Instance.GetChestProtype(mOldMission.Award.Type);
                
                UIUtils.CloseFloatInfo();
                StartCoroutine(PreloadShips(openedChest, MissionData.Instance.ChestResult, MissionData.Instance.chestResultLeagueLevel));
            }
            else
            {
                UIAchieve achieve = UIDialogManager.Instance.GetDialog("UIAchieve") as UIAchieve;

                UIResourceProgress resourcesProgress = null;
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                 MyLocalization.GetString("text_mission_award_received"),
                 Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1, 300
                 );
                UIEffecType effectType = UIEffecType.None;
                int currentCount = 0;
                // Only gem and gold awards are animated. Any other type leaves effectType as None
                // and returns after the hint text, so onAwardReceivedSucceeded is not raised for
                // it.
                switch (mOldMission.Award.Type)
                {
                    case "gem":
                        effectType = UIEffecType.Gem;
                        resourcesProgress = UIResourcesTitleBar.Instance.gemProgress;
                        // The start value is the player's total minus the award. For example, a
                        // Gem total of 150 with a 50 award starts the bar at 100, and the effect
                        // carries the remaining 50.
                        currentCount = ShareData.Instance.LocalPlayer.Gem - mOldMission.Award.Count;
                        break;
                    case "gold":
                        effectType = UIEffecType.Coin;
                        resourcesProgress = UIResourcesTitleBar.Instance.goldProgress;
                        currentCount = ShareData.Instance.LocalPlayer.Gold - mOldMission.Award.Count;
                        break;
                    default:
                        break;
                }
                if (effectType == UIEffecType.None)
                    return;

                // When the bar refreshes automatically, it is pinned to the pre-award value and
                // its auto refresh is turned off. Otherwise, the bar is left as it is.
                if (resourcesProgress.AutoRefresh)
                {
                    resourcesProgress.LastTargetCount = currentCount;
                    resourcesProgress.SetCurrentValue(currentCount);
                    resourcesProgress.AutoRefresh = false;
                }
                // The chain runs in order: show the resource bar, fly the effect from the award
                // icon to the bar's icon with the award count, hide the bar, then call
                // OnAwardReceivedAnimationFinished.
                UIResourcesTitleBar.Instance.ShowResourcesBar(() =>
                {
                    EffectManager.PlayUIEffect(effectType, resourcesProgress.gameObject.layer, spriteAwardType.transform.position,
                        resourcesProgress, resourcesProgress.Icon.GetComponentInParent<UIPanel>(), resourcesProgress.Icon, Quaternion.identity, false, mOldMission.Award.Count, true,
                        () =>
                        {
                            UIResourcesTitleBar.Instance.HideResourceBar(OnAwardReceivedAnimationFinished);
                        });
                });
            }
        }

        /// <summary>
        /// Shows a loading screen while the chest's ship view is built and its ship assets are
        /// preloaded. It then hides the screen with the same key and pushes UIOpenChest with the
        /// chest as its argument. ComeFromShop is set to false here.
        /// </summary>
        private IEnumerator PreloadShips(OpenedChest openedChest, ChestResult result, int leagueLevel)
        {
            UILoading.Instance.Show("loading_chest_ship");

            openedChest.ComeFromShop = false;
            openedChest.leagueLevel = leagueLevel;
            openedChest.ChestResult = result;
            openedChest.CreateShipView();
            yield return CoroutineUtil.StartMonoCoroutine(openedChest.PreLoadShipAssets());

            UILoading.Instance.Hide("loading_chest_ship");
            UIMgr.Instance.Push("UIOpenChest", null, false, openedChest);
            openedChest = null;
        }

        /// <summary>
        /// Last step of the gem and gold animation chain: touch is re-enabled, this row's effect is
        /// dropped from the shared list, and then the listener is notified.
        /// </summary>
        private void OnAwardReceivedAnimationFinished()
        {
            UIMgr.Instance.EnableTouch();
            mEffects.Remove(mAwardEffect);
            mAwardEffect = null;
            if(onAwardReceivedSucceeded!=null)
                onAwardReceivedSucceeded();
        }

        #endregion
        /// <summary>
        /// Recovers each non-null tracked effect and empties the shared list. Because the list is
        /// static, this affects every row at once.
        /// </summary>
        public static void StopAllEffects()
        {
            foreach (UIEffect effect in mEffects)
            {
                if(effect != null)
                    effect.Recover();
            }
            mEffects.Clear();
        }
    }
}
