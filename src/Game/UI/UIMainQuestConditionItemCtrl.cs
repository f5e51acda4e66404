/*
 * Draws one condition row of the main quest window: a description, a progress text and slider, a
 * done mark, and an info button shown only for conditions with a guide text. SetData binds a quest
 * and one of its conditions. Cooldown conditions show the remaining time and, while the quest is
 * unfinished, register HandleCoolDownCondition with TimeMgr so it runs on every tick; other
 * conditions are drawn once as progress over target. When a countdown reaches zero the row asks
 * for the current quest, and a flag stops repeated requests while one is pending. The timer is
 * removed on each new SetData, when the quest is completed, and when the component is disabled.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.MainQuest;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIMainQuestConditionItemCtrl : MonoBehaviour
    {
        public UILabel labelDescription;
        public UILabel labelProgress;
        public UISlider sliderProgress;
        public UISprite spriteCompletedIndicator;
        public UISprite spriteButtonInfo;
        public UISprite spriteLeftTimeIcon;

        MainQuestItem mMainQuestItem;
        MainQuestConditionProtype mMainQuestConditionProtype;
        /// <summary>
        /// True while a current-quest request from an expired countdown is pending.
        /// </summary>
        bool mBeingRequestCurrentQuest = false;
        public void SetData(MainQuestItem mainQuestItem, MainQuestConditionProtype conditionProtype)
        {
            SetInfoButtionVisibility(true);
            mBeingRequestCurrentQuest = false;
            // Removing the timer first stops the previously bound condition from updating this
            // row.
            TimeMgr.Instance.RemoveTimer(HandleCoolDownCondition);
            mMainQuestItem = mainQuestItem;
            mMainQuestConditionProtype = conditionProtype;
            if (mMainQuestConditionProtype.Type == MainQuestConditionType.CoolDown)
            {
                spriteLeftTimeIcon.gameObject.SetActive(true);
                labelDescription.text = mMainQuestConditionProtype.Description;
                if (!mainQuestItem.Completed)
                {
                    // Draws once right away so the row is correct before the first timer tick.
                    HandleCoolDownCondition();
                    TimeMgr.Instance.AddTimer(HandleCoolDownCondition);
                }
                else
                {
                    // A completed quest shows a full slider and the completed text, and needs no
                    // timer.
                    labelProgress.text = MyLocalization.GetString("text_main_quest_cooldown_completed");
                    sliderProgress.value = 1f;
                    TimeMgr.Instance.RemoveTimer(HandleCoolDownCondition);
                    spriteCompletedIndicator.gameObject.SetActive(true);
                    SetInfoButtionVisibility(false);
                }
            }
            else
            {
                spriteLeftTimeIcon.gameObject.SetActive(false);
                HandleNotCoolDownCondition();
            }
        }

        /// <summary>
        /// A disabled row stops its countdown updates.
        /// </summary>
        void OnDisable()
        {
            TimeMgr.Instance.RemoveTimer(HandleCoolDownCondition);
        }

        void HandleCoolDownCondition()
        {
            // The progress entry is found by condition id; the quest must hold an entry for this
            // condition.
            QuestConditionProgress progress = mMainQuestItem.QuestConditionProgressDict[mMainQuestConditionProtype.Id];
            spriteCompletedIndicator.gameObject.SetActive(false);
            SetInfoButtionVisibility(true);
            string coolDownString = TimeUtils.GetTimeString(progress.LeftTimeInSeconds);
            labelProgress.text = coolDownString;
            // The slider shows elapsed time: Target 600 with 150 seconds left gives 450 / 600 =
            // 0.75.
            sliderProgress.value = (float)(progress.Target - progress.LeftTimeInSeconds) / progress.Target;
            // Once the time runs out, the row shows the completed state and requests the current
            // quest a single time.
            if (progress.LeftTimeInSeconds <= 0 && !mBeingRequestCurrentQuest)
            {
                spriteCompletedIndicator.gameObject.SetActive(true);
                SetInfoButtionVisibility(false);
                labelProgress.text = MyLocalization.GetString("text_main_quest_cooldown_completed");
                sliderProgress.value = 1f;
                mBeingRequestCurrentQuest = true;
                // Both callbacks clear the flag, so after a failed request a later tick with no
                // time left asks again.
                ShareData.Instance.LocalPlayer.MainQuestDataCrtl.RequestCurrentQuest(delegate {
                    mBeingRequestCurrentQuest = false;
                }, delegate {
                    mBeingRequestCurrentQuest = false;
                });
            }
        }

        void HandleNotCoolDownCondition()
        {
            labelDescription.text = mMainQuestConditionProtype.Description;
            QuestConditionProgress progress = mMainQuestItem.QuestConditionProgressDict[mMainQuestConditionProtype.Id];
            // Progress 3 of target 5 gives a slider value of 0.6 and the text "3/5".
            sliderProgress.value = (float)progress.Progress / progress.Target;
            labelProgress.text = string.Format("{0}/{1}", progress.Progress, progress.Target);
            // Progress at or above the target counts as done and hides the info button.
            if (progress.Progress >= progress.Target)
            {
                spriteCompletedIndicator.gameObject.SetActive(true);
                SetInfoButtionVisibility(false);
            }
            else
            {
                spriteCompletedIndicator.gameObject.SetActive(false);
                SetInfoButtionVisibility(true);
            }
        }

        /// <summary>
        /// Shows the info button only when the condition has a non-empty Guide; visible decides
        /// only in that case.
        /// </summary>
        void SetInfoButtionVisibility(bool visible)
        {
            if (mMainQuestConditionProtype != null)
            {
                if (string.IsNullOrEmpty(mMainQuestConditionProtype.Guide))
                {
                    spriteButtonInfo.gameObject.SetActive(false);
                }
                else
                {
                    spriteButtonInfo.gameObject.SetActive(visible);
                }
            }
            else
            {
                spriteButtonInfo.gameObject.SetActive(false);
            }
        }

        public void OnButtonInfoClick()
        {
            // Shows the guide text in a pop-up anchored to the info button, offset by (20, -8, 0).
            if (mMainQuestConditionProtype != null && !string.IsNullOrEmpty(mMainQuestConditionProtype.Guide))
            {
                UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Normal, mMainQuestConditionProtype.Guide,
                    spriteButtonInfo.transform, new Vector3(20f, -8f, 0f), RelativePivot.Right, true, null, true);
            }
        }
    }
}
