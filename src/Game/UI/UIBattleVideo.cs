/*
 * Shows the length of the current screen recording and offers buttons that play, share or close
 * it, delegating each action to ScreenRecordManager. During tuition the panel turns the
 * battle-video setting off and hides itself.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Tuition;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIBattleVideo : MonoBehaviour
    {
        private static UIBattleVideo mInstance;
        public static UIBattleVideo Instance
        {
            get { return UIBattleVideo.mInstance; }
        }

        public UILabel videoTime;

        public GameObject shareVideoObj;

        /// <summary>
        /// 记录次数
        /// </summary>
        private int times = 0;

        /// <summary>
        /// 启用
        /// </summary>
        void OnEnable()
        {
            if (TuitionMgr.Instance.IsInTuition)
            {
                // Turns the setting off as well as hiding the panel, so the panel stays off during
                // tuition.
                SettingsData.Instance.IsOpenBattleVideo = false;
                gameObject.SetActive(false);
                return;
            }
            int currentTimes = ScreenRecordManager.Instance.RecordingTime;

            // The divisors treat the time as milliseconds and drop hours: 125000 gives minute 2
            // and seconds 5, shown as "2:5" without zero padding.
            int minute = (currentTimes % 3600000) / 60000;

            int seconds = (currentTimes % 60000) / 1000;

            videoTime.text = minute + ":" + seconds;

        }
        /// <summary>
        /// 播放视频
        /// </summary>
        public void OnPlayVideoButtonClick()
        {
            ScreenRecordManager.Instance.EditVideo();
        }
        /// <summary>
        /// 分享视频
        /// </summary>
        public void OnShareButtonClick()
        {
            ScreenRecordManager.Instance.ShareVideo();
        }

        public void OnCloseVideoButtonClick()
        {
            gameObject.SetActive(false);
            ScreenRecordManager.Instance.ResetRecordingTime();
        }
        public void OnCameraIconButtonClick()
        {

            // With nothing recorded, the share panel is not toggled.
            if (ScreenRecordManager.Instance.RecordingTime > 0)
            {
                if (shareVideoObj.activeSelf)
                {
                    shareVideoObj.SetActive(false);
                }
                else
                {
                    shareVideoObj.SetActive(true);
                }
            }
        }

        private void OnDisable()
        {
            // Restores the share panel so it is visible the next time this view is enabled.
            shareVideoObj.SetActive(true);
        }


    }
}
