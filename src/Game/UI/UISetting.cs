/*
 * Drives the settings dialog: music and sound volume, language choice, the two mutually exclusive
 * screen-recording modes, Facebook binding, gift-code exchange, credits and license pages, outside
 * links, and a hidden account-restore flow. OnDialogOpen calls OnShowUI, which rebuilds every
 * control from SoundManager, SettingsData and ShareData, then asks the server for fresh
 * third-party binding state. Most actions write straight to those shared singletons and then call
 * a matching Refresh method to redraw. Language changes, account replacement and device-id reset
 * all finish by rebooting the game. A successful gift-code exchange runs a coroutine that animates
 * the rewards while touch input is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.UQPayUtils;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Telnenex.SailCraft.Game.UI
{
    using Social = UnityEngine.Social;
    /// <summary>
    /// Settings dialog. Most public handlers are called by button and slider callbacks, and each
    /// one either changes shared settings and redraws, or opens a sub-panel, a link or a server
    /// request.
    /// </summary>
    public class UISetting : UIDialog
    {
        /// <summary>
        /// Shown or hidden by Init based on the server environment.
        /// </summary>
        public UISimpleButton buttonResetDeviceId;

        public UIButton buttonChangeLanguage;

        /// <summary>
        /// Music slider. OnMusicVolumeChanged copies its value into SoundManager only when the
        /// change comes from the user, not from SetMusicSliderValue.
        /// </summary>
        public UISlider sliderMusic;
        public UISlider sliderSound;

        public UISprite soundNoticeSprite;
        public UISprite soundIcon;

        public UISprite musicNoticeSprite;
        public UISprite musicIcon;

        public UIButton BattleVideoNormalSprite;
        public UIButton FreedomVideoNormalSprite;

        public UIButton buttonFacebook;
        public UILabel labelBindFacebook;

        public UILabel labelCurrentLanguage;

        /// <summary>
        /// Credits panel. OnButtonProductionStaffClick shows it in place of settingTransform and
        /// scrolls the credits text through it.
        /// </summary>
        public Transform teamDesTransform;  //制作人员以及鸣谢的按钮就位
        public Transform settingTransform;  //设置栏位

        public UILabel labelTeamDes;
        /// <summary>
        /// Language picker sub-panel. OnBackPressed, OnShowUI and a repeat choice of the current
        /// language all close it.
        /// </summary>
        public Transform chooseLanguageUI;
        public Transform videoExplainUI;

        public UILabel battleVideoStateLabel;
        public UILabel FreedomVideoStateLabel;

        /// <summary>
        /// License page. OnButtonThankClick fills it and shows it in place of the settings and
        /// credits panels.
        /// </summary>
        public Transform transThank;
        public UILabel labelThank;
        public UIScrollView thankScrollview;

        public UILabel labelVersion;
        /// <summary>
        /// Visibility comes from the environment in Init, then from SettingsData.IsCDKeyVisible
        /// each time the dialog is shown.
        /// </summary>
        public Transform buttonCDKeyExchange;

        private const string privacyURL = "http://www.publisher.example/PrivacyPolicy.htm";
        private const string termsOfServiceURL = "http://www.publisher.example/TermsofService.htm";
        private const string facebookFansPageURL = "https://www.facebook.com/SailCraftOnline/";
        private const string forumURL = "http://forum.game.example";
        private const string twitterPageURL = "https://twitter.com/SailCraftOnline";
        private const string customerseviceURL = "mailto:support@game.example";

        /// <summary>
        /// Sprite names swapped into toggle buttons: green marks an enabled or unbound state, red
        /// marks a disabled or bound one.
        /// </summary>
        private const string SPRITE_NAME_BUTTON_GREEN_BACKGROUND = "btn_green";
        private const string SPRITE_NAME_BUTTON_RED_BACKGROUND = "btn_red";

        //Freedom视频的的UI在Scene上的脚本
        private GameObject mFreedomvideoUI;

        /// <summary>
        /// Lazily gets the free-recording overlay. It tries the cached object first, then an
        /// existing clone under the UI root, and only then instantiates the prefab. Any read of
        /// this property can therefore create the overlay, including reads that only hide it.
        /// </summary>
        private GameObject FreedomVideoObj
        {
            get
            {
                if (mFreedomvideoUI != null)
                    return mFreedomvideoUI;

                mFreedomvideoUI = GameObject.Find("UI Root/UIFreedomVideo(Clone)");
                if (mFreedomvideoUI != null)
                    return mFreedomvideoUI;

                var go = Resources.Load<GameObject>("UIPrefabs/menu/UIFreedomVideo");

                // New overlays are parented to the UI manager's root and moved to the recording
                // HUD camera layer, so later Find calls by path locate the same clone.
                mFreedomvideoUI = NGUITools.AddChild(UIMgr.Instance.root.gameObject, go);
                NGUITools.SetLayer(mFreedomvideoUI, LayerUtils.LayerEveryplayHudCamera);

                return mFreedomvideoUI;
            }
        }

        /// <summary>
        /// Picks the credits file by the current language on each read, so the text follows a
        /// language change without caching.
        /// </summary>
        private string Credits
        {
            get
            {
                return LoadCreditsText(MyLocalization.Language);
            }
        }

        private string ChangeToLanguageLocallizationString { get; set; }

        /// <summary>
        /// 从本地加载第三方库许可文件并返回内容
        /// </summary>
        private string License
        {
            // Reads the bundled license text on each access and gives an empty string if the asset
            // does not load.
            get
            {
                string path = "Conf/LICENSE";

                TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;

                if (textAsset != null)
                {
                    return textAsset.text;
                }

                return string.Empty;
            }
        }

        //滑动条 滑块产生变化
        private bool mSliderChangeEventEffective = true;
        //滑动条 滑块产生变化
        private bool mSoundChangeEventEffective = true;


        /// <summary>
        /// Runs Init once when the component wakes. This happens before any OnDialogOpen, so
        /// OnShowUI can override the gift-code button visibility.
        /// </summary>
        private void Awake()
        {
            Init();
        }

        #region 内部方法

        /// <summary>
        /// 初始化
        /// </summary>
        void Init()
        {
            // Device id reset and gift code buttons are only shown on Development and Stage servers.
            // OnShowUI later sets the gift code button again from SettingsData.IsCDKeyVisible, and
            // that value wins.
            if (LocalConfiguration.Instance.ServerEnvironment == LocalConfiguration.EnumServerEnviroment.Development
                || LocalConfiguration.Instance.ServerEnvironment == LocalConfiguration.EnumServerEnviroment.Stage)
            {
                buttonResetDeviceId.gameObject.SetActive(true);
                buttonCDKeyExchange.gameObject.SetActive(true);
            }
            else
            {
                buttonResetDeviceId.gameObject.SetActive(false);
                buttonCDKeyExchange.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// UI 打开的时候执行
        /// </summary>
        public override void OnDialogOpen()
        {
            // The base open runs first, then the controls are rebuilt. Binding state is then
            // re-queried, and its response redraws the Facebook button a second time once server
            // data arrives.
            base.OnDialogOpen();
            OnShowUI();
            RequestRefreshThirdParty();
        }

        /// <summary>
        /// Back closes the innermost open layer first: the video help panel, then the language
        /// picker, and the dialog itself only when neither is showing. Presses before the dialog
        /// reaches the Openned cycle are ignored.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (cycle != UICycle.Openned)
            {
                return;
            }
            if (videoExplainUI.gameObject.activeSelf)
            {
                videoExplainUI.gameObject.SetActive(false);
            }
            else if (chooseLanguageUI.gameObject.activeSelf)
            {
                chooseLanguageUI.gameObject.SetActive(false);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// 刷新当前语言
        /// </summary>
        private void RefreshCurrentLanguage()
        {
            labelCurrentLanguage.text = MyLocalization.GetString("text_current_language");
        }

        /// <summary>
        /// Rebuilds the whole dialog from shared state. Every open always starts on the main
        /// settings page with the credits and license panels hidden and the sub-panels closed.
        /// </summary>
        public void OnShowUI()
        {
            // Fills the version format string with the app bundle version and the downloaded
            // resource version.
            labelVersion.text = string.Format(MyLocalization.GetString("text_game_version_resource_version"), BundleVersionChecker.BundleVersion, CheckListMgr.Instance.ResourceVersion);

            thankScrollview.ResetPosition();

            settingTransform.gameObject.SetActive(true);
            teamDesTransform.gameObject.SetActive(false);
            transThank.gameObject.SetActive(false);
            // A disabled channel shows its slider at 0, while SoundManager keeps the stored volume
            // for re-enabling.
            if (SoundManager.Instance.EnableMusic)
            {
                SetMusicSliderValue(SoundManager.Instance.MusicVolume);
            }
            else
            {
                SetMusicSliderValue(0);
            }
            if (SoundManager.Instance.EnableSound)
            {
                SetSoundSliderValue(SoundManager.Instance.SoundVolume);
            }
            else
            {
                SetSoundSliderValue(0);
            }
            // Overrides the environment-based visibility set in Init.
            buttonCDKeyExchange.gameObject.SetActive(SettingsData.Instance.IsCDKeyVisible);
            RefreshCurrentLanguage();
            RefreshFacebookBindButtonStatus();
            RefreshBattleVideoState();
            RefreshFreedomVideoState();
            SetDefaultVideoExplainAndChooseLanguageUIState();
            RefreshSoundSettings();
        }

        private void SetDefaultVideoExplainAndChooseLanguageUIState()
        {
            if (videoExplainUI.gameObject.activeSelf)
            {
                videoExplainUI.gameObject.SetActive(false);
            }
            if (chooseLanguageUI.gameObject.activeSelf)
            {
                chooseLanguageUI.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// 刷新UI上 声音和音效设置相关的UI显示内容
        /// </summary>
        private void RefreshSoundSettings()
        {
            if (SoundManager.Instance.EnableMusic)
            {
                musicNoticeSprite.gameObject.SetActive(false);
                musicIcon.grey = false;
            }
            else
            {
                musicNoticeSprite.gameObject.SetActive(true);
                musicIcon.grey = true;
            }
            if (SoundManager.Instance.EnableSound)
            {
                soundNoticeSprite.gameObject.SetActive(false);
                soundIcon.grey = false;
            }
            else
            {
                soundNoticeSprite.gameObject.SetActive(true);
                soundIcon.grey = true;
            }
        }




        #endregion

        #region 界面基础按钮
        public void OnCloseButtonClick()
        {
            // Sub-panels are reset after Close so the next open starts without them, even though
            // OnShowUI also resets them.
            Close();
            SetDefaultVideoExplainAndChooseLanguageUIState();
        }

        public void OnButtonBindSeviceClick()
        {
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_popsetting_notopen"),
                        Vector3.zero, ColorUtils.red, true);

        }

        void Click_button_new(GameObject go)
        {
        }

        /// <summary>
        /// Ignores its argument and only closes the dialog.
        /// </summary>
        void SendLINKToSever(string str)
        {
            Close();
        }

        private void SendLINKResponse(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                return;
            }
        }

        private void OnButtonGameCenterBindClick()
        {
        }

        /// <summary>
        /// Asks the server to bind this device to the local Game Center account. op "to" is the
        /// direction that, on success, only closes the dialog.
        /// </summary>
        private void SendBindToGameCenter()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();

            payload.Add("device_id", NetonUtils.GetDeviceId());
            payload.Add("type", "gamecenter");
            payload.Add("op", "to");
            // Uses the platform Social API's local user id as the account to bind.
            payload.Add("account", Social.localUser.id);

            NetonMsgBindAccount msg = new NetonMsgBindAccount(payload);
            NetonUtils.SendNetonMsg(msg, OnSendBindToGameCenterResponse);
        }

        private void OnSendBindToGameCenterResponse(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap("Bind Failed!",
                    Vector3.zero, ColorUtils.red, true);

                return;
            }

            Close();

            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap("Bind Success!",
                    Vector3.zero, ColorUtils.green, true);
        }

        /// <summary>
        /// Same request as SendBindToGameCenter but with op "from". On success it reboots the game,
        /// so the session reloads under the bound account.
        /// </summary>
        private void SendBindFromGameCenter()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();

            payload.Add("device_id", NetonUtils.GetDeviceId());
            payload.Add("type", "gamecenter");
            payload.Add("op", "from");
            payload.Add("account", Social.localUser.id);

            NetonMsgBindAccount msg = new NetonMsgBindAccount(payload);
            NetonUtils.SendNetonMsg(msg, OnSendBindFromGameCenterResponse);
        }

        private void OnSendBindFromGameCenterResponse(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap("Bind Failed!",
                    Vector3.zero, ColorUtils.red, true);

                return;
            }

            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap("Bind Success!",
                    Vector3.zero, ColorUtils.green, true);

            Reboot.RebootGame();
        }

        /// <summary>
        /// Development reset: it stores a fresh random GUID under the device-id prefs key and marks
        /// the next launch as a first open. The reboot scene is then loaded, so the client comes
        /// back with a new identity.
        /// </summary>
        public void OnButtonResetDeviceIdClick()
        {
            string newDeviceId = System.Guid.NewGuid().ToString();
            SettingsData.Instance.IsFirstTimeOpen = true;
            PlayerPrefs.SetString("device_id_prefs_key", newDeviceId);
            // Saves explicitly so the new id is on disk before the scene change drops this dialog.
            PlayerPrefs.Save();

            SceneManager.LoadScene(SceneInfoManager.SCENE_NAME_REBOOT);
        }
        #endregion

        #region 声音设置 Music

        /// <summary>
        /// Lowers the flag around the assignment so that, if setting the slider value raises the
        /// change callback, OnMusicVolumeChanged ignores it. Without this, showing 0 for a disabled
        /// channel would write 0 into MusicVolume and lose the stored volume.
        /// </summary>
        private void SetMusicSliderValue(float value)
        {
            mSliderChangeEventEffective = false;
            sliderMusic.value = value;
            mSliderChangeEventEffective = true;
        }
        /// <summary>
        /// 音乐音量条发改变的时候
        /// </summary>
        public void OnMusicVolumeChanged()
        {
            // Three checks: the change is user-driven, a progress bar is reporting, and that bar
            // is the music slider rather than the sound slider sharing the same callback.
            if (mSliderChangeEventEffective && UIProgressBar.current != null && UIProgressBar.current == sliderMusic)
            {
                SoundManager.Instance.MusicVolume = UIProgressBar.current.value;
                RefreshSoundSettings();
            }
        }


        /// <summary>
        ///  音乐设置按钮
        /// </summary>
        public void OnMusicButtonClick()
        {
            if (SoundManager.Instance.EnableMusic)
            {
                SoundManager.Instance.EnableMusic = false;
                SetMusicSliderValue(0);
            }
            else
            {
                SoundManager.Instance.EnableMusic = true;
                SetMusicSliderValue(SoundManager.Instance.MusicVolume);
            }
            RefreshSoundSettings();
        }

        #endregion

        #region 声音设置 Sounds


        /// <summary>
        /// Same guard as SetMusicSliderValue, but with its own flag for the sound slider.
        /// </summary>
        private void SetSoundSliderValue(float value)
        {
            mSoundChangeEventEffective = false;
            sliderSound.value = value;
            mSoundChangeEventEffective = true;
        }
        /// <summary>
        /// 音效音量条发改变的时候
        /// </summary>
        public void OnSoundVolumeChanged()
        {
            // Same checks as the music handler, but matched against sliderSound.
            if (mSoundChangeEventEffective && UIProgressBar.current != null && UIProgressBar.current == sliderSound)
            {
                SoundManager.Instance.SoundVolume = UIProgressBar.current.value;
                RefreshSoundSettings();
            }
        }
        /// <summary>
        /// 音效设置按钮
        /// </summary>
        public void OnSoundButtonClick()
        {
            if (SoundManager.Instance.EnableSound || SoundManager.Instance.SoundVolume < 0.01f)
            {
                SoundManager.Instance.EnableSound = false;
                SetSoundSliderValue(0);
            }
            else
            {
                SoundManager.Instance.EnableSound = true;
                SetSoundSliderValue(SoundManager.Instance.SoundVolume);
            }
            RefreshSoundSettings();
        }

        #endregion

        #region 窗口一些按钮相关事件

        #region  选择语言
        /// <summary>
        /// 选择语言的按钮
        /// </summary>
        public void ChooseLanguageButtonClick()
        {
            if (!chooseLanguageUI.gameObject.activeSelf)
            {
                chooseLanguageUI.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// 选择语言关闭按钮
        /// </summary>
        public void CloseChooseLanguageUIButtonClick()
        {
            chooseLanguageUI.gameObject.SetActive(false);
        }
        /// <summary>
        /// 语言中文
        /// </summary>
        public void ChangeLanguageToChinese()
        {
            // Each ChangeLanguageTo handler only passes its language code to ChangeLanguage, which
            // does all the work.
            ChangeLanguage("zh-Hans");
        }
        /// <summary>
        /// 语言俄语
        /// </summary>
        public void ChangeLanguageToRussian()
        {
            ChangeLanguage("ru");
        }
        /// <summary>
        /// 语言英语
        /// </summary>
        public void ChangeLanguageToEnglish()
        {
            ChangeLanguage("en");
        }
        /// <summary>
        /// 语言意大利
        /// </summary>
        public void ChangeLanguageToItalian()
        {
            ChangeLanguage("it");
        }
        /// <summary>
        /// 语言日语
        /// </summary>
        public void ChangeLanguageToJapanes()
        {
            ChangeLanguage("jp");
        }
        /// <summary>
        /// 语言西班牙
        /// </summary>
        public void ChangeLanguageToSpanish()
        {
            ChangeLanguage("es");
        }
        /// <summary>
        /// 语言繁体中文
        /// </summary>
        public void ChangeLanguageToTraditionCHinese()
        {
            ChangeLanguage("zh-Hant");
        }
        /// <summary>
        /// 语言法语
        /// </summary>
        public void ChangeLanguageToFrench()
        {
            ChangeLanguage("fr");
        }

        /// <summary>
        ///语言方式 德语
        /// </summary>
        public void ChangeLanguageToGermany()
        {
            ChangeLanguage("de");
        }
        /// <summary>
        ///语言方式 荷兰
        /// </summary>
        public void ChangeLanguageToNetherlands()
        {
            ChangeLanguage("nl");
        }
        /// <summary>
        ///语言方式  越南
        /// </summary>
        public void ChangeLanguageToVietnamese()
        {
            ChangeLanguage("vi");
        }
        /// <summary>
        ///语言方式  韩国
        /// </summary>
        public void ChangeLanguageToKorean()
        {
            ChangeLanguage("ko");
        }
        /// <summary>
        ///语言方式  泰国
        /// </summary>
        public void ChangeLanguageToThailand()
        {
            ChangeLanguage("th");
        }

        /// <summary>
        ///语言方式  葡萄牙语
        /// </summary>
        public void ChangeLanguageToPortuguese()
        {
            ChangeLanguage("pt");
        }
        
        /// <summary>
        ///语言方式  印尼语
        /// </summary>
        public void ChangeLanguageToIndonesia()
        {
            ChangeLanguage("id");
        }


        /// <summary>
        /// 选择改变语言
        /// </summary>
        /// <param name="language">Language.</param>
        private void ChangeLanguage(string language)
        {
            if (MyLocalization.Language.Equals(language))
            {
                CloseChooseLanguageUIButtonClick();
                return;
            }

            UIMessageBox.Instance.Show(UIMessageBox.Title_Setting_Language,
                MyLocalization.GetString("key_really_chooese_langauge"), UIMessageBox.Btn_Sure, delegate ()
                {
                    MyLocalization.Language = language;

                    Reboot.RebootGame();
                },
                null, null);
        }

        #endregion
        #region  鸣谢界面
        /// <summary>
        /// 从本地加载制作人员配置文件并返回内容
        /// </summary>
        private string LoadCreditsText(string language)
        {
            string path = "Conf/credits_zh-CN";

            if (language != "zh-Hans")
            {
                path = "Conf/credits_en";
            }

            TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;

            if (textAsset != null)
            {
                return textAsset.text;
            }

            return string.Empty;
        }
        #endregion

        #region 自由视频的设置
        /// <summary>
        /// 打开或关闭战斗录像
        /// </summary>
        public void OnBattleVideoButtonClick()
        {
            if (ScreenRecordManager.Instance.IsRecordingSupported)
            {
                if (SettingsData.Instance.IsOpenBattleVideo)
                {
                    SettingsData.Instance.IsOpenBattleVideo = false;
                }
                else
                {
                    if (SettingsData.Instance.IsOpenFreedomVideo)
                    {
                        SettingsData.Instance.IsOpenFreedomVideo = false;
                        RefreshFreedomVideoState();
                    }

                    SettingsData.Instance.IsOpenBattleVideo = true;
                }
                RefreshBattleVideoState();
                BattleVideoControl(!SettingsData.Instance.IsOpenBattleVideo);

            }
            else
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_video_notsupported"), Vector3.zero, ColorUtils.red, true);
            }
        }

        /// <summary>
        /// 刷新战斗录像的状态
        /// </summary>
        private void RefreshBattleVideoState()
        {
            // When battle recording is on, the free-recording overlay is hidden as well. Reading
            // FreedomVideoObj here instantiates the overlay if it does not exist yet.
            if (SettingsData.Instance.IsOpenBattleVideo)
            {
                battleVideoStateLabel.text = MyLocalization.GetString("text_uiseting_videoopen");
                BattleVideoNormalSprite.normalSprite = SPRITE_NAME_BUTTON_GREEN_BACKGROUND;
                FreedomVideoObj.SetActive(false);
            }
            else
            {
                battleVideoStateLabel.text = MyLocalization.GetString("text_uiseting_videoclose");
                BattleVideoNormalSprite.normalSprite = SPRITE_NAME_BUTTON_RED_BACKGROUND;
            }
        }

        /// <summary>
        /// 战斗录像控制
        /// </summary>
        /// <param name="IsOpenVideo">If set to <c>true</c> is open video.</param>
        public void BattleVideoControl(bool IsOpenVideo)
        {
            if (IsOpenVideo)
            {
            }
            else
            {
            }
        }

        /// <summary>
        /// 打开或关闭自由录像
        /// </summary>
        public void OnFreedomVideoButtonClick()
        {
            if (ScreenRecordManager.Instance.IsRecordingSupported)
            {
                if (SettingsData.Instance.IsOpenFreedomVideo)
                {
                    SettingsData.Instance.IsOpenFreedomVideo = false;
                }
                else
                {
                    if (SettingsData.Instance.IsOpenBattleVideo)
                    {
                        SettingsData.Instance.IsOpenBattleVideo = false;
                        RefreshBattleVideoState();
                    }

                    SettingsData.Instance.IsOpenFreedomVideo = true;
                }
                RefreshFreedomVideoState();
            }
            else
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_video_notsupported"), Vector3.zero, ColorUtils.red, true);
            }
        }

        /// <summary>
        /// 更新自由录像的状态
        /// </summary>
        private void RefreshFreedomVideoState()
        {
            if (SettingsData.Instance.IsOpenFreedomVideo)
            {
                FreedomVideoStateLabel.text = MyLocalization.GetString("text_uiseting_videoopen");
                FreedomVideoNormalSprite.normalSprite = SPRITE_NAME_BUTTON_GREEN_BACKGROUND;

                // Activates the overlay only if it is inactive.
                if (!FreedomVideoObj.activeSelf)
                    FreedomVideoObj.SetActive(true);
            }
            else
            {
                FreedomVideoStateLabel.text = MyLocalization.GetString("text_uiseting_videoclose");
                FreedomVideoNormalSprite.normalSprite = SPRITE_NAME_BUTTON_RED_BACKGROUND;
                FreedomVideoObj.SetActive(false);
            }
        }

        /// <summary>
        /// 视频教程
        /// </summary>
        public void OnVideoExplainButtonClick()
        {
            if (!videoExplainUI.gameObject.activeSelf)
            {
                videoExplainUI.gameObject.SetActive(true);
            }
        }
        /// <summary>
        ///关闭视频教程
        /// </summary>
        public void OnCloseVideoExplainButtonClick()
        {
            videoExplainUI.gameObject.SetActive(false);
        }
        #endregion
        #region Facebook账号绑定相关
        /// <summary>
        /// 刷新FaceBook账号绑定按钮状态
        /// </summary>
        public void RefreshFacebookBindButtonStatus()
        {
            if (!ShareData.Instance.LocalPlayer.HasBindFacebook)
            {
                buttonFacebook.normalSprite = SPRITE_NAME_BUTTON_GREEN_BACKGROUND;
                labelBindFacebook.text = MyLocalization.GetString("text_bind");
            }
            else
            {
                buttonFacebook.normalSprite = SPRITE_NAME_BUTTON_RED_BACKGROUND;
                labelBindFacebook.text = MyLocalization.GetString("text_unbind");
            }
        }
        /// <summary>
        /// Facebook账号绑定
        /// </summary>
        public void OnButtonFacebookBindClick()
        {
            // The action follows the local player's current binding. The SDK bridge calls one of
            // the four callbacks below when it finishes.
            if (!ShareData.Instance.LocalPlayer.HasBindFacebook)
            {
                SDKBridge.Instance.BindFacebook(OnBindFacebookSuccess, OnBindFacebookFailed);
            }
            else
            {
                SDKBridge.Instance.UnbindFacebook(OnUnbindFacebookSuccess, OnUnbindFacebookFailed);
            }
        }

        private void OnBindFacebookSuccess()
        {
            RefreshFacebookBindButtonStatus();
        }

        private void OnBindFacebookFailed()
        {
            RefreshFacebookBindButtonStatus();
        }

        private void OnUnbindFacebookSuccess()
        {
            RefreshFacebookBindButtonStatus();
        }

        /// <summary>
        /// Unlike the other three callbacks, a failed unbind re-asks the server for binding state
        /// before redrawing. The redraw happens in OnRefreshThirdPartyResponse, whatever result it
        /// reports.
        /// </summary>
        private void OnUnbindFacebookFailed()
        {
            RequestRefreshThirdParty();
        }


        private void RequestRefreshThirdParty()
        {
            ThirdParty.ThirdPartyData.Instance.RequestRefreshThirdParty(OnRefreshThirdPartyResponse);
        }

        private void OnRefreshThirdPartyResponse(EnumBindThirdPartyResult result)
        {
            RefreshFacebookBindButtonStatus();
        }
        #endregion

        #region CDKey的兑换功能
        /// <summary>
        /// Closes the settings dialog before showing the input box on the topmost UI layer. Empty
        /// input is dropped without a request, and any other text is sent as a gift code.
        /// </summary>
        public void OnButtonCDKeyExchangeClick()
        {
            UIDialogManager.Instance.CloseDialog("UISetting");

            UIInputBox.Instance.SetContent(MyLocalization.GetString("text_title_cdkey_exchange"), UIMessageBox.Btn_Sure,
                MyLocalization.GetString("text_keyin_cdkey_hint"), (result) =>
                {
                    if (string.IsNullOrEmpty(result)) return;

                    RequestCDKeyExchange(result);
                }, LayerUtils.LayerUIToppest);
        }
        #endregion

        #region GameCenter + Helpshift
        #endregion


        #region 播放3个链接的按钮事件
        public void OnButtonPrivacyClick()
        {
            Application.OpenURL(privacyURL);
        }

        public void OnButtonFacebookFansPageClick()
        {
            Application.OpenURL(facebookFansPageURL);
        }

        public void OnButtonTermsOfServieceClick()
        {
            Application.OpenURL(termsOfServiceURL);
        }

        /// <summary>
        /// 产品人员 转到  相应页面
        /// </summary>
        public void OnButtonProductionStaffClick()
        {
            settingTransform.gameObject.SetActive(false);
            teamDesTransform.gameObject.SetActive(true);
            // tp and the component reset on the next line are the same TweenPosition. The new from
            // and to values are assigned after the reset.
            TweenPosition tp = labelTeamDes.gameObject.GetComponent<TweenPosition>();
            labelTeamDes.gameObject.GetComponent<TweenPosition>().ResetToBeginning();
            UIRoot r = UIMgr.Instance.UIRoot;
            // The label text is set before the height is read, so the end position uses the height
            // of the new credits text.
            labelTeamDes.text = Credits;
            tp.from = new Vector3(0, -(r.activeHeight / 2), 0);
            tp.to = new Vector3(0, (r.activeHeight / 2) + labelTeamDes.height, 0);
        }


        #endregion

        #region 客服 语言切换


        /// <summary>
        /// HelpShift 的常见问题
        /// </summary>
        public void OnButtonOpenHelpShiftClick()
        {
            // Both support buttons hand off to the UQPay instance: this one opens the FAQ view,
            // and OnButtonOpenHelpShiftChatServiceClick opens live support.
            UQPay.Instance.OpenFAQs();
        }

        public void OnButtonOpenTwitterClick()
        {
            Application.OpenURL(twitterPageURL);
        }

        /// <summary>
        /// HelpShift 人工客服
        /// </summary>
        public void OnButtonOpenHelpShiftChatServiceClick()
        {
            UQPay.Instance.OpenArtificialCS();
        }
        #endregion

        #region  论坛
        /// <summary>
        /// 论坛按钮
        /// </summary>
        public void OnButtonForumClick()
        {
            Application.OpenURL(forumURL);
        }
        #endregion

        #region 第三方库相关人员
        /// <summary>
        /// 第三方库相关人员
        /// </summary>
        public void OnButtonThankClick()
        {
            // Scrolls the license view back to its top before swapping panels, so each visit
            // starts at the beginning of the text.
            thankScrollview.ResetPosition();

            settingTransform.gameObject.SetActive(false);
            teamDesTransform.gameObject.SetActive(false);
            transThank.gameObject.SetActive(true);
            labelThank.text = License;
        }

        /// <summary>
        /// Time of the previous hidden-button press, in real seconds since startup, so time scaling
        /// does not affect the gap check.
        /// </summary>
        private float lastClickTime;
        /// <summary>
        /// Count of presses in the current run. It is reset when a gap exceeds 0.2s and after it
        /// reaches 5.
        /// </summary>
        private int clickCounter;
        /// <summary>
        /// 隐藏按钮：快速连续点击5次后，通过第三方账号查询旧角色信息，确认后替换为旧账号并重启
        /// </summary>
        public void OnButtonSecretClick()
        {
            // Each press must follow the previous one within 0.2s, or the count restarts at this
            // press. Presses at 0.0, 0.15, 0.3, 0.45 and 0.6 reach 5 and open the prompt. A 0.25s
            // gap anywhere resets the count to 1.
            float time = Time.realtimeSinceStartup;
            if (time - lastClickTime > 0.2f) //在200毫秒内连续点击有效
            {
                clickCounter = 0;
            }
            clickCounter++;
            lastClickTime = time;

            if (clickCounter >= 5)
            {
                clickCounter = 0;

                // Confirm chain: bind the third-party account, then confirm again and log in to
                // Google Play. The resulting login is used to look up the old character. Failure
                // at either SDK step shows the bind-failed hint and stops.
                UIMessageBox.Instance.Show(UIMessageBox.Title_Info, MyLocalization.GetString("text_restore_old_accounts_login_play_games"), UIMessageBox.Btn_Sure, delegate ()
                {

                  SDKBridge.Instance.BindThirParty(delegate (LoginResult result)
                        {
                            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_bind_success"),
                                 Vector3.zero, Color.green, true);

                            UIMessageBox.Instance.Show(UIMessageBox.Title_Google_Account, MyLocalization.GetString("text_restore_old_accounts_login_googl_plus"), UIMessageBox.Btn_Sure, delegate ()
                            {
                                SDKBridge.Instance.LoginGooglePlus(delegate (LoginResult plusResult)
                                {
                                    ThirdParty.UQData.Instance.QueryUserInfoByUqUser(plusResult, OnQueryUserInfoSuccess, OnQueryUserInfoFailed);

                                },delegate ()
                                {
                                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_bind_failed"),
                                         Vector3.zero, Color.red, true);
                                });


                            }, null, null);

                        }, () =>
                         {
                             UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_bind_failed"),
                                  Vector3.zero, Color.red, true);
                         });
                }, null, null);
            }
        }


        /// <summary>
        /// Called with the old character's uin, level and name. A uin equal to the current player's
        /// means there is nothing to restore. Otherwise the player confirms the name and level, the
        /// account is replaced, and the game reboots on success.
        /// </summary>
        private void OnQueryUserInfoSuccess(int uin, int level, string userName)
        {
            var title = UIMessageBox.Title_Google_Account;
            if (uin == ShareData.Instance.LocalPlayer.Uin)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_progress_coincident"), Vector3.zero, ColorUtils.red, true);
                return;
            }
            else
            {
                // The level is first formatted with its own template and then placed, with the
                // name, into the replacement prompt.
                var content = string.Format( MyLocalization.GetString("text_replace_to_old_character"), userName, string.Format(MyLocalization.GetString("text_level_format"), level));


                UIMessageBox.Instance.Show(title, content, UIMessageBox.Btn_Sure, delegate ()
                {
                    SDKBridge.Instance.ReplaceGP2GS(delegate (LoginResult result)
                    {
                        Reboot.RebootGame();
                    }, null);

                }, null, null);
            }
        }

        private void OnQueryUserInfoFailed()
        {
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                MyLocalization.GetString("text_progress_detect_failed"), Vector3.zero, ColorUtils.red, true);

        }

        #endregion

        #endregion

        #region 网络请求相关
        /// <summary>
        /// Sends the trimmed gift code with the common request fields, so leading or trailing
        /// spaces typed into the input box do not reach the server.
        /// </summary>
        private void RequestCDKeyExchange(string cdkey)
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();

            payload["cdkey"] = cdkey.Trim();

            // The channel id is sent only under BySDK. A key the server rejects for channel
            // comes back as ChannelIsInValid.
            if (LocalConfiguration.Instance.LoginType == LocalConfiguration.EnumLoginType.BySDK)
            {
                payload["channel_id"] = SDKBridge.Instance.ChannelId;
            }

            NetonMsgCDKeyExchange msg = new NetonMsgCDKeyExchange(payload);

            NetonUtils.SendNetonMsg(msg, OnCDKeyExchangeResponse);
        }

        private void OnCDKeyExchangeResponse(NetonTalk talk)
        {
            // A negative result is treated as a gift-code error code. Expired codes get their own
            // message, the five listed codes share the invalid-code message, and any other
            // negative code returns with no message.
            int errorCode = UIUtils.CheckResponseSucc(talk);
            if (errorCode < 0)
            {
                switch ((EnumCDKeyErrorType)errorCode)
                {
                    case EnumCDKeyErrorType.Overdue:
                        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_cdkey_expired")
                        , Vector3.zero, ColorUtils.red, true);
                        break;
                    case EnumCDKeyErrorType.ChannelIsInValid:
                    case EnumCDKeyErrorType.HasReceivedSameBatchGift:
                    case EnumCDKeyErrorType.IsAbolish:
                    case EnumCDKeyErrorType.HasReceived:
                    case EnumCDKeyErrorType.NotExist:
                        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_cdkey_invalid")
                        , Vector3.zero, ColorUtils.red, true);
                        break;
                    default:
                        break;
                }
                return;
            }

            // Success payload layout read here: data.chest_result (granted ships under ship_battle
            // plus chest contents) and data.packet_content (gem count, gold count, chest id and
            // league level).
            Hashtable payload = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable data = Telnenex.SailCraft.Utils.Utils.LoadHashtable(payload, "data");
            Hashtable chestResultHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(data, "chest_result");

            ArrayList itemlist = Telnenex.SailCraft.Utils.Utils.LoadArrayList(chestResultHashtable, "ship_battle");

            // The fleet's battle ships are updated from the chest result before any animation
            // plays.
            ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(itemlist);

            ChestResult chestResult = null;
            // A ChestResult is built only when the response carried chest_result. The coroutine
            // opens the chest view only when this and a chest id are both present.
            if (chestResultHashtable != null)
            {
                chestResult = new ChestResult();
                chestResult.Load(chestResultHashtable);
            }

            Hashtable packetHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(data, "packet_content");
            Hashtable gemHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(packetHashtable, "gem");
            Hashtable goldHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(packetHashtable, "gold");
            Hashtable chestHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(packetHashtable, "chest");

            int gem = Telnenex.SailCraft.Utils.Utils.LoadInt(gemHashtable, "count");
            int gold = Telnenex.SailCraft.Utils.Utils.LoadInt(goldHashtable, "count");
            string chestid = Telnenex.SailCraft.Utils.Utils.LoadString(chestHashtable, "chest_id");
            int level = Telnenex.SailCraft.Utils.Utils.LoadInt(chestHashtable, "league_level");

            // Each currency hint shows only for a positive amount. The success hint always shows.
            if (gem > 0)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_tips_buy_gem_received"), gem)
                    , Vector3.zero, Color.white, true);
            }

            if (gold > 0)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_tips_buy_gold_received"), gold)
                    , Vector3.zero, Color.white, true);
            }

            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_cdkey_exchange_succeed")
                , Vector3.zero, ColorUtils.green, true);

            // Runs on the shared CoroutineUtil rather than this dialog, because the dialog was
            // closed before the input box opened.
            CoroutineUtil.Instance.StartCoroutine(PlayReceivedAnimation(gem, gold, chestid, chestResult, level));
        }

        /// <summary>
        /// Blocks touch for the whole sequence. It shows the resource bar, waits for it, flies coin
        /// and gem effects, waits for all of them, then hides the bar and re-enables touch.
        /// animationCount counts pending callbacks, and each wait loop yields one frame at a time
        /// until the count returns to 0.
        /// </summary>
        private IEnumerator PlayReceivedAnimation(int gem, int gold, string chestId, ChestResult chestResult, int leagueLevel)
        {
            UIMgr.Instance.DisableTouch();
            int animationCount = 0;
            if (gem > 0 || gold > 0)
            {
                if (gem > 0)
                {
                    // The local player's totals already include the reward, so the bars are
                    // rewound to the pre-reward value and auto refresh is paused. The fly-in
                    // effect then counts up to the new total. For example, Gem 150 after receiving
                    // 50 starts the bar at 100.
                    UIResourcesTitleBar.Instance.gemProgress.LastTargetCount = ShareData.Instance.LocalPlayer.Gem - gem;
                    UIResourcesTitleBar.Instance.gemProgress.SetCurrentValue(ShareData.Instance.LocalPlayer.Gem - gem);
                    UIResourcesTitleBar.Instance.gemProgress.AutoRefresh = false;
                }
                if (gold > 0)
                {
                    UIResourcesTitleBar.Instance.goldProgress.LastTargetCount = ShareData.Instance.LocalPlayer.Gold - gold;
                    UIResourcesTitleBar.Instance.goldProgress.SetCurrentValue(ShareData.Instance.LocalPlayer.Gold - gold);
                    UIResourcesTitleBar.Instance.goldProgress.AutoRefresh = false;
                }
                animationCount++;
                UIResourcesTitleBar.Instance.ShowResourcesBar(new TweenCallback(() => { animationCount--; }));
            }
            // Waits for the resource bar to finish appearing before any effect starts flying
            // toward its icons.
            while (animationCount > 0)
            {
                yield return null;
            }
            if (gold > 0)
            {
                animationCount++;
                EffectManager.PlayUIEffect(UIEffecType.Coin
                    , UIResourcesTitleBar.Instance.gameObject.layer
                    , Vector3.zero
                    , UIResourcesTitleBar.Instance.goldProgress
                    , UIResourcesTitleBar.Instance.goldProgress.Icon.GetComponentInParent<UIPanel>()
                    , UIResourcesTitleBar.Instance.goldProgress.Icon
                    , Quaternion.identity, false, gold, false, () => { animationCount--; });
            }
            if (gem > 0)
            {
                animationCount++;
                EffectManager.PlayUIEffect(UIEffecType.Gem
                    , UIResourcesTitleBar.Instance.gameObject.layer
                    , Vector3.zero
                    , UIResourcesTitleBar.Instance.gemProgress
                    , UIResourcesTitleBar.Instance.gemProgress.Icon.GetComponentInParent<UIPanel>()
                    , UIResourcesTitleBar.Instance.gemProgress.Icon
                    , Quaternion.identity, false, gem, false, () => { animationCount--; });
            }

            while (animationCount > 0)
            {
                yield return null;
            }
            // Runs only after every effect callback has fired, so the bar is not hidden while
            // coins or gems are still flying.
            UIResourcesTitleBar.Instance.HideResourceBar(null);
            UIMgr.Instance.EnableTouch();
            // The input box is closed in both branches. The chest opening view follows only when
            // both a chest id and a parsed chest result exist.
            if (!string.IsNullOrEmpty(chestId) && chestResult != null)
            {
                UIInputBox.Instance.Close();
                UIChestEffect.Instance.Show(chestId, chestResult, leagueLevel);

            }
            else
                UIInputBox.Instance.Close();
        }

        #endregion
    }
}
