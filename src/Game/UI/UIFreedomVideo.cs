/*
 * Runs a free screen-recording widget with four views: the icon, the control panel, the recording
 * view with a running timer, and the share view. RefreshCurrentVideoState hides all four and shows
 * the one passed in, which is how each button handler moves between views. Starting a recording
 * goes from the icon to the recording view, stopping goes to the share view with the final time,
 * and closing the share view resets the time and returns to the icon. Each switch copies the
 * previous view's local position to the next, so the widget stays in place. ScreenRecordManager
 * does the recording itself.
 */
using Telnenex.SailCraft;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Tuition;
using UnityEngine;

using Telnenex.SailCraft.Game;


namespace Telnenex.SailCraft.Game.UI
{
    public class UIFreedomVideo : MonoBehaviour
    {
    
        public GameObject videoIcon;

        public GameObject videoControl;

        public GameObject videoTaping;

        public GameObject videoShare;

        public UILabel videoTapingTime;

        public UILabel videoTime;

        public UILabel labelVideoText;

        public GameObject videoShareContent;  //视频分享内容大小图标
        
        private bool isShowRecordingtime = false;
        
        private void Update()
        {
            // Once a recording starts, the label is rewritten every frame from the manager's
            // elapsed time.
            if(isShowRecordingtime)
            {
                videoTapingTime.text = TimeTransformToShow();
            }
        }

        void OnEnable()
        {
            LoggerSingleton<AppLogger>.Debug("UIFreedomVideo OnEnable isInTuition:" + TuitionMgr.Instance.IsInTuition);
            // During the tutorial the option is switched off and the widget deactivates itself.
            // Unity then calls OnDisable, which resets the views.
            if (TuitionMgr.Instance.IsInTuition)
            {
                SettingsData.Instance.IsOpenFreedomVideo = false;
                this.gameObject.SetActive(false);
            }
            else
            {
                NGUITools.SetLayer(this.gameObject, LayerUtils.LayerEveryplayHudCamera);
                RefreshCurrentVideoState(videoIcon);
            }
        }

        public void RefreshCurrentVideoState(GameObject currentGameObject)
        {
            videoIcon.SetActive(false);
            videoControl.SetActive(false);
            videoTaping.SetActive(false);
            videoShare.SetActive(false);

            // Passing any object other than the four views leaves all of them hidden.
            if (currentGameObject == videoIcon)
            {
                videoIcon.SetActive(true);
                videoShare.SetActive(false);
            }
            else if (currentGameObject == videoControl)
            {
                videoControl.SetActive(true);
            }
            else if (currentGameObject == videoTaping)
            {
                videoTaping.SetActive(true);
            }
            else if (currentGameObject == videoShare)
            {
                videoShare.SetActive(true);
            }
        
        }

        public void OnVideoIconButtonClick()
        {
        }

        public void OnFoldToVideoIconButtonClick()
        {
        }
    
        // 点击开始录制按钮
        public void OnStartVidoButtonClick()
        {
          
            // Does nothing when the device does not support recording, so the current view is
            // unchanged.
            if (ScreenRecordManager.Instance.IsRecordingSupported)
            {
                RefreshCurrentVideoState(videoTaping);
                videoTaping.transform.localPosition = videoIcon.transform.localPosition;
                isShowRecordingtime = true;
                videoTapingTime.gameObject.SetActive(true);
                ScreenRecordManager.Instance.StartFreeRecording();
            }
        }

        //点击分享视频按钮
        public void FoldShareVideo()
        {
            if (videoShareContent.activeSelf)
            {
                videoShareContent.SetActive(false);
            }
            else
            {
                videoShareContent.SetActive(true);
            }
        }

        //转换时间格式
        private string TimeTransformToShow()
        {
            // RecordingTime is treated as milliseconds. Minutes are taken within the hour and
            // seconds within the minute, without padding. Example: 3,725,000 ms gives 2 minutes
            // and 5 seconds, shown as 2:5.
            int IntMinute = (ScreenRecordManager.Instance.RecordingTime % (1000 * 3600)) / (1000 * 60);
            int IntSecond = (ScreenRecordManager.Instance.RecordingTime % (1000 * 60)) / 1000;
            string StrResule = IntMinute + ":" + IntSecond;
            return StrResule;
        }
        
        //点击音频开关按钮
        public void OnAudioControlButtonClick()
        {
        }

        //点击录制结束按钮
        public void OnVideoTapingButtonClick()
        {
            videoShare.transform.localPosition = videoTaping.transform.localPosition;
            labelVideoText.gameObject.SetActive(false);
            RefreshCurrentVideoState(videoShare);
            videoTapingTime.gameObject.SetActive(false);
            videoTime.gameObject.SetActive(true);
            // Shows the time read just before the manager is told to stop.
            // OnCloseShareVideoButtonClick later resets it.
            videoTime.text = TimeTransformToShow();
            ScreenRecordManager.Instance.StoppedFreeRecording();
        }
    
        //点击关闭分享视频
        public void OnCloseShareVideoButtonClick()
        {
            labelVideoText.gameObject.SetActive(true);
            ScreenRecordManager.Instance.ResetRecordingTime();
            videoTime.gameObject.SetActive(false);
            videoIcon.transform.localPosition = videoShare.transform.localPosition;
            RefreshCurrentVideoState(videoIcon);
        }

        //点击播放视频
        public void OnPlayVideoButtonClick()
        {
            ScreenRecordManager.Instance.EditVideo();
        }
       
        //点击分享视频
        public void OnShareVideoButtonClick()
        {
            ScreenRecordManager.Instance.ShareVideo();
        }

        private void OnDisable()
        {
            // Leaves the widget in the icon view with both time labels hidden, ready for the next
            // enable.
            RefreshCurrentVideoState(videoIcon);
            videoTapingTime.gameObject.SetActive(false);
            videoTime.gameObject.SetActive(false);
        }
    }
}
