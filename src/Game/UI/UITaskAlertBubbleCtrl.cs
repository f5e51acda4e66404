/*
 * Drives a task alert bubble through a repeating timed cycle while the component is enabled. The
 * bubble is hidden for 3 seconds, then a show step may display it, 9 seconds later it is hidden,
 * and after 30 more seconds the show step runs again. Each step starts the next coroutine and
 * stores it in mCurrentCoroutine, so OnDisable stops whichever wait is pending and OnEnable
 * restarts from the hold step.
 */
using System.Collections;


using UnityEngine;

using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;


namespace Telnenex.SailCraft.Game.UI {
    public class UITaskAlertBubbleCtrl : MonoBehaviour {

        public Transform taskAlertBubble;
        public UILabel labelTaskAlert;
        public enum CountdownStep{
            Hold = 0,
            Show = 1,
            Dismiss = 2
        }
        /// <summary>
        /// All values are in seconds: hold is the delay after enable, show is how long the bubble
        /// may stay visible, and dismiss is the hidden gap before the next show step, so one full
        /// repeat takes 39 seconds.
        /// </summary>
        private const float HOLD_STEP_DURATION = 3.0f;
        private const float SHOW_STEP_DURATION = 9.0f;
        private const float DISMISS_STEP_DURATION = 30.0f;
        
        private Coroutine mCurrentCoroutine;
        private CountdownStep mCurrentStep;

        #region UNITY_CALLBACK
        /// <summary>
        /// Hides the bubble and starts the cycle from the hold step with WaitForShow.
        /// </summary>
        private void OnEnable() {
            taskAlertBubble.gameObject.SetActive(false);
            mCurrentCoroutine = StartCoroutine(WaitForShow());
        }

        IEnumerator WaitForShow() {
            yield return new WaitForSeconds(HOLD_STEP_DURATION);
            mCurrentStep = CountdownStep.Show;
            HandleShowTaskAlert();
        }

        private void HandleShowTaskAlert(){
            // A message dot status of 1 for "task.mission" hides the bubble; otherwise the first
            // new mission to complete, if there is one, fills the localized template and the
            // bubble is shown.
            if (ShareData.Instance.LocalPlayer.MyMessageDot.GetDotStatus("task.mission") == 1)
            {
                if (taskAlertBubble.gameObject.activeSelf)
                {
                    taskAlertBubble.gameObject.SetActive(false);
                }
            }
            else
            { 
                MissionItem missionitem = MissionData.Instance.GetFirstNewMissionToComplete();
                if (missionitem != null) {
                    labelTaskAlert.text = string.Format(MyLocalization.GetString("text_complete_quest_to_get_award_template", true), missionitem.LocalizedTitle);
                    if (!taskAlertBubble.gameObject.activeSelf)
                    { 
                        taskAlertBubble.gameObject.SetActive(true);
                    }
                }
                else
                {
            	    if (taskAlertBubble.gameObject.activeSelf)
                    {
                        taskAlertBubble.gameObject.SetActive(false);
                    }
                }
            }
            // The next wait is started in every branch, so the cycle continues even when nothing
            // is shown.
            mCurrentCoroutine = StartCoroutine(WaitForDismiss());
        }

        IEnumerator WaitForDismiss() {
            yield return new WaitForSeconds(SHOW_STEP_DURATION);
            mCurrentStep = CountdownStep.Dismiss;
            if (taskAlertBubble.gameObject.activeSelf)
            {
                taskAlertBubble.gameObject.SetActive(false);
            }
            mCurrentCoroutine = StartCoroutine(WaitForShowAgain());
        }
        
        IEnumerator WaitForShowAgain() {
            yield return new WaitForSeconds(DISMISS_STEP_DURATION);
            mCurrentStep = CountdownStep.Show;
            HandleShowTaskAlert();
        }

        private void OnDisable()
        { 
            taskAlertBubble.gameObject.SetActive(false);
            // The bubble is hidden even if no coroutine was started.
            if(mCurrentCoroutine != null)
                StopCoroutine(mCurrentCoroutine);
        }

        #endregion
    }
}
