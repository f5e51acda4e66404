/*
 * Drives one row of the achievement list. UIAchieve hands the row an AchievementItem and itself
 * through SetAchievementItem, then calls Refresh. Refresh fills the title, the description of the
 * current section, the tier stars, the gem award and the progress, and once the section is found
 * shows one of the claim button, the progress slider or the finished label. The claim button goes
 * back through the parent's RequestAchievementAward. Its callback stores the returned item,
 * redraws the row, shows a hint, rewinds the title bar's gem counter and then flies the gem reward
 * into it.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Game.Achieve;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;


namespace Telnenex.SailCraft.Game.UI
{
    using Localization = Telnenex.SailCraft.Localization.MyLocalization;
    /// <summary>
    /// AchievementItem Prefab相关UI 元素、事件与逻辑
    /// </summary>
    public class UIAchievementItemControl : UnityEngine.MonoBehaviour
    {

        public UISprite[] achievementStars;
        public UILabel labelAchievementTitle;
        public UILabel labelAchievementDescription;
        public UISprite spriteAwardType;
        public UILabel labelAwardValue;
        public UISlider sliderAchievementProgress;
        public UILabel labelAchievementProgress;
        public UIButton buttonReceiveAward;
        public UILabel labelAchievementFinished;

        /// <summary>
        /// Set by SetAchievementItem and replaced by the item the award callback returns.
        /// </summary>
        private AchievementItem mAchievementItem;
        private UIAchieve mParentControl;

        void Start()
        {

        }

        void Update()
        {

        }

        public void SetAchievementItem(UIAchieve uiAchieve, AchievementItem achievementItem)
        {
            mAchievementItem = achievementItem;
            mParentControl = uiAchieve;
        }

        public AchievementItem GetAchievementItem()
        {
            return mAchievementItem;
        }

        public void Refresh()
        {
            if (mAchievementItem != null)
            {
                labelAchievementTitle.text = Localization.GetString(mAchievementItem.Protype._name,true);

                SubAchievement currentSubAchievement = mAchievementItem.CurrentSubAchievement;
				// The section comes from the current sub-achievement's sectionId; if it is
				// missing, this is logged and the rest of the row keeps its earlier content.
				AchieveProtype.Section currentSection = mAchievementItem.Protype.GetSection(currentSubAchievement.sectionId);

                if (currentSection == null)
                {
                    LoggerSingleton<AppLogger>.Info(string.Format("{0} do not has this section in protype which section id is {1}",
                        mAchievementItem.Protype._type_id, currentSubAchievement.sectionId));
                    return;
                }

                labelAchievementDescription.text = string.Format(Localization.GetString(currentSection._name,true),currentSection._amount);

                // An achieved item lights every star. Otherwise star i is lit only when
                // sub-achievement i exists and is completed, e.g. 3 stars with subs [done, not
                // done] give on, off, off.
                if (mAchievementItem.IsAchieved)
                {
                    for (int i = 0; i < achievementStars.Length; i++)
                    {
                        achievementStars[i].gameObject.SetActive(true);
                    }
                }
                else
                {
                    for (int i = 0; i < achievementStars.Length; i++)
                    {
                        if (i < mAchievementItem.subAchievementList.Count)
                        {
                            if (mAchievementItem.subAchievementList[i].Completed)
                            {
                                achievementStars[i].gameObject.SetActive(true);
                            }
                            else
                            {
                                achievementStars[i].gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            achievementStars[i].gameObject.SetActive(false);
                        }

                    }
                }

                

                labelAwardValue.text = currentSection._gem.ToString();

                int targetAmount = mAchievementItem.CurrentSubAchievement.targetAmount;
                int achievementAmount = mAchievementItem.amount;

                // Progress is the item's amount over the current sub-achievement's target,
                // computed in float; e.g. 30 of 50 gives a slider value of 0.6 and the text
                // "30/50".
                float sliderV = achievementAmount / (float)targetAmount;
                sliderAchievementProgress.value = sliderV;
                labelAchievementProgress.text = string.Format("{0}/{1}",achievementAmount,targetAmount);

                // Completed but unclaimed shows the claim button, completed and claimed shows the
                // finished label, and anything else shows the progress slider.
                if (currentSubAchievement.Completed && !currentSubAchievement.AwardReceived)
                {
                    buttonReceiveAward.gameObject.SetActive(true);
                    sliderAchievementProgress.gameObject.SetActive(false);
                    labelAchievementFinished.gameObject.SetActive(false);
                }
                else if (currentSubAchievement.Completed && currentSubAchievement.AwardReceived)
                {
                    buttonReceiveAward.gameObject.SetActive(false);
                    sliderAchievementProgress.gameObject.SetActive(false);
                    labelAchievementFinished.gameObject.SetActive(true);
                }
                else
                {
                    buttonReceiveAward.gameObject.SetActive(false);
                    sliderAchievementProgress.gameObject.SetActive(true);
                    labelAchievementFinished.gameObject.SetActive(false);
                }


            }
        }
        /// <summary>
        /// 领取成就奖励
        /// </summary>
        public void OnButtonReceiveAwardClick()
        {
            // Passes this row so the parent can read its item through GetAchievementItem.
            mParentControl.RequestAchievementAward(this, RequestAchievementAwardCallback);
        }

        private void RequestAchievementAwardCallback(AchievementItem achievementItem, SubAchievement subItem)
        {
            mAchievementItem = achievementItem;

            // The section is taken from the claimed sub-achievement rather than from
            // CurrentSubAchievement, so the gem count matches the tier just claimed even if the
            // returned item's current tier is a later one.
            AchieveProtype.Section currentSection = achievementItem.Protype.GetSection(subItem.sectionId);

            // Refresh runs first, so the row already shows the claim before the hint and effect
            // play.
            Refresh();
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(Localization.GetString("text_ahievement_award_received",true),
                        UnityEngine.Vector3.zero, UnityEngine.Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);

            UIResourceProgress resourcesProgress = UIResourcesTitleBar.Instance.gemProgress;//获取优惠金币或钻石数

            # region 数值修改比特效速度快则先将数值调整到获取优惠卷之前再播放金币和钻石的特效，特效还留有残余或者数值滞后一点点改变 —— 这样才实事求是
            if (resourcesProgress.AutoRefresh)
            {
                // Rewinds the gem bar to the total before this award (500 gems after a 50-gem
                // award shows 450) and switches AutoRefresh off.
                resourcesProgress.LastTargetCount = ShareData.Instance.LocalPlayer.Gem - currentSection._gem;
                resourcesProgress.SetCurrentValue(ShareData.Instance.LocalPlayer.Gem - currentSection._gem);
                resourcesProgress.AutoRefresh = false;
            }

            #endregion

            UIResourcesTitleBar.Instance.ShowResourcesBar(() =>
            {
                // The effect flies the section's gem amount from the award icon's world position
                // to the gem bar's icon.
                EffectManager.PlayUIEffect(UIEffecType.Gem, resourcesProgress.gameObject.layer, spriteAwardType.transform.position, resourcesProgress, resourcesProgress.Icon.GetComponentInParent<UIPanel>() , resourcesProgress.Icon, UnityEngine.Quaternion.identity, false, currentSection._gem, true, () =>
                {
                    // The bar is hidden only if AutoRefresh is true again by the time the effect
                    // completes. Since the rewind above sets it false, the bar otherwise stays
                    // shown.
                    if (resourcesProgress.AutoRefresh == false)
                    {
                        return;
                    }
                    UIResourcesTitleBar.Instance.HideResourceBar(null);//特效播放完成之后，隐藏UI资源条
                });
            });

        }

    }
}
