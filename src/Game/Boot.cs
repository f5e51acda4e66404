/*
 * Drives application startup from the splash screen to the point where the player can tap into the
 * hometown. A nested queue runs loading coroutines one after another and maps each one's local 0–1
 * progress onto a shared bar, which Update pushes to the splash UI every frame. When
 * IsFirstTimeOpen is set, it prepares data, preloads a few resources and starts a scripted splash
 * battle that ends in a reboot. Otherwise it checks the server checklist and downloads stale asset
 * bundles, prepares static data, logs in through the SDK and the login endpoint, connects and logs
 * in to the game server, and then preloads hometown resources. Failures at most stages show a
 * dialog whose button reboots or quits the game, and many stages send a one-time analytics event
 * guarded by a SettingsData flag.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Telnenex.SailCraft.UQPayUtils;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.CGI;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.SeaSurface;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Structs;
using BrainTechLLC.ThreadSafeObjects;
using UnityEngine.Networking;
using ThirdParty;
using Telnenex.SailCraft.Localization;
using MELVITIA.Neton;


namespace Telnenex.SailCraft.Game
{
    public class Boot : MonoBehaviour
    {
        #region -- Class --
        /// <summary>
        /// One queued loading step: the coroutine, and the cumulative overall progress (0–1) that
        /// the bar should reach when it finishes.
        /// </summary>
        class LoadingStep
        {
            public float progress;
            public IEnumerator enumerator;
        }
        /// <summary>
        /// Runs queued steps in order and converts each step's own 0–1 progress into overall
        /// progress. Steps must be enqueued with rising targets, because each step's share of the
        /// bar is its target minus the previous step's target; a lower target would make the bar
        /// move backwards.
        /// </summary>
        class LoadingStepQueue
        {
            /// <summary>
            /// Share of the overall bar owned by the running step, that is, its target minus
            /// LastStepProgress.
            /// </summary>
            private float mProgressDelta = 0f;
            /// <summary>
            /// Overall progress, read by TotalProgress and shown by Boot.Update.
            /// </summary>
            private float mProgress = 0f;
            /// <summary>
            /// Last clamped value given to ProgressDuringCurrentStep.
            /// </summary>
            private float mCurrentStepProgress = 0f;
            private Queue<LoadingStep> mLoadingQueue = new Queue<LoadingStep>();

            public LoadingStep CurrentStep { get; private set; }

            public float TotalProgress
            {
                get
                {
                    return mProgress;
                }
            }
            /// <summary>
            /// Progress inside the running step. Reading returns the clamped stored value, so code
            /// that uses += on it builds on whatever was last set.
            /// </summary>
            public float ProgressDuringCurrentStep
            {
                get
                {
                    return mCurrentStepProgress;
                }
                set
                {
                    // Clamping keeps a step from pushing the bar past its own target or below the
                    // point where the previous step ended.
                    mCurrentStepProgress = Mathf.Clamp01(value);

                    // With targets 0.8 and 1: during the first step LastStepProgress is 0 and the
                    // delta 0.8, so a step value of 0.5 gives 0.4 overall; during the second,
                    // LastStepProgress is 0.8 and the delta 0.2, so 0.5 gives 0.9.
                    mProgress = LastStepProgress + mProgressDelta * mCurrentStepProgress;
                }
            }

            /// <summary>
            /// Target of the most recently finished step, which is where the current step's range
            /// begins.
            /// </summary>
            public float LastStepProgress { get; private set; }

            /// <summary>
            /// Only stores the step; nothing runs until StartLoading is started as a coroutine. The
            /// enumerator has already been created by the caller but has not been advanced.
            /// </summary>
            public void Enqueue(float progress, IEnumerator enumerator)
            {
                LoadingStep step = new LoadingStep();
                step.progress = progress;
                step.enumerator = enumerator;

                mLoadingQueue.Enqueue(step);
            }

            /// <summary>
            /// Dequeues and runs steps one at a time, waiting for each to finish, then calls
            /// onCompleted. It starts each step through Boot.Instance, so a Boot must have passed
            /// Awake. Because the steps run on that component, StopAllCoroutines on it ends the
            /// whole sequence and onCompleted is never called.
            /// </summary>
            public IEnumerator StartLoading(Action onCompleted)
            {
                LastStepProgress = 0;
                mProgressDelta = 0;

                // Steps enqueued while this loop is running are also run before completion.
                while (mLoadingQueue.Count > 0)
                {
                    CurrentStep = mLoadingQueue.Dequeue();

                    // Computed before the step progress is reset, so that the reset below lands
                    // exactly where the previous step ended.
                    mProgressDelta = CurrentStep.progress - LastStepProgress;

                    ProgressDuringCurrentStep = 0;

                    // Starting the enumerator as a child coroutine and yielding on it makes the
                    // queue wait until the step has finished completely, including its own nested
                    // waits.
                    yield return Instance.StartCoroutine(CurrentStep.enumerator);

                    // Forces the bar to the step's full target even if the step never reported 1
                    // itself.
                    ProgressDuringCurrentStep = 1;

                    // The next step's range starts from this target.
                    LastStepProgress = CurrentStep.progress;
                }

                // After all steps, overall progress is pinned at 1 even if the last target was
                // lower. With an empty queue the bar jumps straight to 1.
                LastStepProgress = 1;
                mProgress = 1;

                // Waits one frame so that Update can show a full bar before the completion
                // callback switches to the next stage.
                yield return null;

                if (onCompleted != null)
                {
                    onCompleted();
                }
            }

            /// <summary>
            /// Empties the queue and resets every progress value to 0, so the bar visibly restarts
            /// when a new sequence is built. Callers pair it with StopAllCoroutines so that an
            /// older StartLoading loop is not still dequeuing.
            /// </summary>
            public void Clear()
            {
                mLoadingQueue.Clear();
                mProgress = 0;
                mProgressDelta = 0;
                LastStepProgress = 0;
                mCurrentStepProgress = 0;
            }
        }
        #endregion -- Class --

        #region -- Fields --

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the loading queue uses it to start step
        /// coroutines.
        /// </summary>
        private static Boot mInstance = null;
        /// <summary>
        /// Key passed to UILoading when the connect and login overlay is shown; the overlay is
        /// later hidden with ForceHide once resource loading starts.
        /// </summary>
        private const string LOGIN_LOADING_KEY = "Boot_Login_Loading_Key";

        /// <summary>
        /// Timeout for the first checklist request; if that request times out, the retry gets 60
        /// seconds instead.
        /// </summary>
        private const int CHECK_UPDATE_TIMEOUT_IN_SECONDS = 30;
        /// <summary>
        /// Base timeout for one asset bundle download attempt; HandleDownloadAssetBundle raises it
        /// after timeouts.
        /// </summary>
        private const int DOWNLOAD_ASSET_BUNDLE_TIMEOUT_IN_SECONDS = 300;
        /// <summary>
        /// Bytes of local files hashed while comparing against the checklist before the loop yields
        /// a frame: 4 * 1024 * 1024 = 4,194,304.
        /// </summary>
        private const long CHECK_MD5_FILE_SIZE_IN_ONE_FRAME = 4 * 1024 * 1024;// 4m for one frame

        public GameObject mainCamera;
        public UISplash uiSplash;
        public AudioSource splashAudioSource;
        public AudioSource checkUpdateAudioSource;

        /// <summary>
        /// When true, no checklist request is made and only local asset bundles are used; Start
        /// copies the value into AssetConfig.
        /// </summary>
        public bool skipCheckUpdate;

        /// <summary>
        /// A single queue reused by every loading sequence; Update reads its overall progress each
        /// frame.
        /// </summary>
        private LoadingStepQueue mLoadingStepQueue = new LoadingStepQueue();

        /// <summary>
        /// Holds downloads for out-of-date bundles found while scanning the checklist; they are
        /// taken off one at a time and downloaded in order.
        /// </summary>
        private ThreadSafeQueue<AssetBundleDownloadTask> mAssetBundleDownloadTaskQueue = new ThreadSafeQueue<AssetBundleDownloadTask>();
        /// <summary>
        /// Shared 8 KB buffer handed to each download handler; only one download uses it at a time
        /// because downloads run strictly one after another.
        /// </summary>
        private byte[] mDownloadAssetBundleBuffer = new byte[8192];

        /// <summary>
        /// Total number of login checks allowed when each one times out. The counter is only reset
        /// in Awake, so it counts all retries for this Boot instance.
        /// </summary>
        private const int CHECK_LOGIN_MAX_TIMES = 3;
        private int mCheckLoginTimes = 0;

        /// <summary>
        /// Bytes of bundles fully downloaded and verified in this run; together with
        /// mAllAssetBundleFilesSize it gives the download share of the bar.
        /// </summary>
        private long mDownloadedAssetBundlesFileSize = 0L;
        /// <summary>
        /// Sum of the checklist sizes of all bundles queued for download.
        /// </summary>
        private long mAllAssetBundleFilesSize = 0L;
        /// <summary>
        /// Time stamp taken when hometown resource loading starts; OnLoadingCompleted uses it to
        /// report how long loading took.
        /// </summary>
        private long mLoadResourceStartAtTimestampInMilliseconds;

        /// <summary>
        /// While this is set, the connect and login coroutines wait frame by frame before
        /// contacting the server.
        /// </summary>
        public static bool isLogout;

        #endregion -- Fields --

        #region -- Properties --

        /// <summary>
        /// Current Boot, or null before Awake and after the object is destroyed.
        /// </summary>
        public static Boot Instance
        {
            get { return mInstance; }
        }

        #endregion -- Properties --


        #region -- Methods --

        /// <summary>
        /// Prepares everything the splash screen needs before Start chooses a loading path.
        /// Settings load first because later steps read them, then localized strings, which the
        /// version text and tips use.
        /// </summary>
        private void Awake()
        {
            mInstance = this;
            // Reset so that each Boot starts with a fresh login check budget.
            mCheckLoginTimes = 0;

            SettingsData.Instance.LoadCommonSetting();

            MyLocalization.ClearAll();
            MyLocalization.LoadStringDictFromLocalJson();

            SetQualityLevelAndFrameRate();

            uiSplash.ShowVersionText();
            uiSplash.StartShowTips();

            // Both audio sources follow the saved music settings, so with music off neither is
            // enabled and PlayCheckUpdateAudio plays nothing.
            splashAudioSource.enabled = SoundManager.Instance.EnableMusic;
            splashAudioSource.volume = SoundManager.Instance.MusicVolume;
            checkUpdateAudioSource.enabled = SoundManager.Instance.EnableMusic;
            checkUpdateAudioSource.volume = SoundManager.Instance.MusicVolume;
        }

        // Use this for initialization
        void Start()
        {
            // Starts the audio, applies runtime settings, and then picks a loading path: the
            // splash battle sequence while IsFirstTimeOpen is set, and the update-and-login
            // sequence otherwise.
            PlayCheckUpdateAudio();

            // Copies the inspector flag into the asset config so that later bundle loads also use
            // only local bundles when the check is skipped.
            AssetConfig.sJustUseLocalStreamingAssetBundle = skipCheckUpdate;

            // The FPS overlay stays enabled only in environments other than Release and Stage.
            if (LocalConfiguration.Instance.ServerEnvironment == LocalConfiguration.EnumServerEnviroment.Release
                || LocalConfiguration.Instance.ServerEnvironment == LocalConfiguration.EnumServerEnviroment.Stage)
            {
                HUDFPS.Instance.enabled = false;
            }

            // Keeps the screen awake during long downloads and loading.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //加载背景优先级设置为最低
            Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Low;

            Commander.Instance.NeedZoomInCamera = true;

            ServerPush.Instance.RegisterServerPushCallback();

            // IsFirstTimeOpen is set to false only in OnSplashBattleCompleted, right before the
            // game reboots.
            if (SettingsData.Instance.IsFirstTimeOpen)
            {
                StartSplashBattle();
            }
            else
            {
                StartNormalLoaing();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Pushes overall loading progress to the splash bar every frame; steps only change
            // numbers and never touch the bar directly.
            if (uiSplash != null)
            {
                uiSplash.SetProgress(mLoadingStepQueue.TotalProgress);
            }
        }

        /// <summary>
        /// Drops the static reference once this object is gone.
        /// </summary>
        void OnDestroy()
        {
            mInstance = null;
        }

        #endregion -- Methods --

        #region -- Quality --
        /// <summary>
        /// Chooses the quality level third from the end of the project's list: with six level
        /// names, index 3 is used; with fewer than three names, index 0 is used.
        /// </summary>
        private void SetQualityLevelAndFrameRate()
        {
            //UQ ： 使用机型最好的画质设置
            int qualityLevel = QualitySettings.names.Length >= 3 ? QualitySettings.names.Length - 3 : 0;
            if (QualitySettings.GetQualityLevel() != qualityLevel)
            {
                QualitySettings.SetQualityLevel(qualityLevel);
            }

            //帧率上限
            Application.targetFrameRate = CHECK_UPDATE_TIMEOUT_IN_SECONDS;
        }
        #endregion -- Quality --

        #region -- Update --
        /// <summary>
        /// Plays the splash clip and schedules the check-update clip to start when the splash clip
        /// ends; a 4.5 s splash clip delays the second clip by 4.5 s. The second clip is only
        /// started from here when the splash source is enabled.
        /// </summary>
        private void PlayCheckUpdateAudio()
        {
            if (splashAudioSource.enabled)
            {
                splashAudioSource.Play();

                if (checkUpdateAudioSource.enabled)
                {
                    checkUpdateAudioSource.PlayDelayed(splashAudioSource.clip.length);
                }
            }
        }
        
        #endregion -- Update --


        #region -- Tuition --
        /// <summary>
        /// First-launch sequence: static data preparation fills the bar to 80%, common bundles to
        /// 90% and the battle result UI to 100%, and then the scripted splash battle starts. No
        /// update check, login or server connection happens on this path.
        /// </summary>
        private void StartSplashBattle()
        {
            // Enqueue step progress in sequence

            mLoadingStepQueue.Enqueue(0.8f, PrepareData());

            mLoadingStepQueue.Enqueue(0.9f, PreloadAssetBundlesForHometownAndBattle());

            mLoadingStepQueue.Enqueue(1f, PreloadUIBattleSettlementForSplashBattle());

            // EneterSplashBattle runs only after all three steps have finished and one more frame
            // has passed.
            StartCoroutine(mLoadingStepQueue.StartLoading(EneterSplashBattle));
        }

        /// <summary>
        /// Hands control to the tutorial manager, which calls OnSplashBattleCompleted back when the
        /// battle is over.
        /// </summary>
        private void EneterSplashBattle()
        {
            TuitionMgr.Instance.EneterSplashBattle(OnSplashBattleCompleted);
        }

        /// <summary>
        /// Marks the first launch as done and restarts the game so that startup runs again from the
        /// beginning.
        /// </summary>
        private void OnSplashBattleCompleted()
        {
            SettingsData.Instance.IsFirstTimeOpen = false;
            Reboot.RebootGame();
        }
        #endregion -- Tuition --


        #region -- Update --

        /// <summary>
        /// Normal launch sequence: the checklist check and bundle downloads fill the bar to 80%,
        /// static data preparation takes it to 100%, and then SDK login starts. Data preparation
        /// begins only after the update step has fully finished.
        /// </summary>
        private void StartNormalLoaing()
        {
            // Stops any coroutine already running on this Boot and resets the queue before
            // enqueuing, so that only this sequence drives the bar.
            StopAllCoroutines();
            mLoadingStepQueue.Clear();
            // Enqueue step progress in sequence
            mLoadingStepQueue.Enqueue(0.8f, CheckUpdate());

            mLoadingStepQueue.Enqueue(1f, PrepareData());

            // LoginSDK starts only after PrepareData has completed.
            StartCoroutine(mLoadingStepQueue.StartLoading(LoginSDK));
        }

        /// <summary>
        /// Starts the login chain, which always ends in CheckCGILogin if it gets that far. With SDK
        /// login, the SDK is initialised first and then logged in; any failure there shows a dialog
        /// whose button reboots the game.
        /// </summary>
        private void LoginSDK()
        {
            if (LocalConfiguration.Instance.LoginType == LocalConfiguration.EnumLoginType.BySDK)
            {
                SDKBridge.Instance.Init(
                    () =>
                    {
                        // on init failed
                        SDKBridge.Instance.OnEventLoginSDKFailed("Init UQSDK failed.");

                        LoggerSingleton<AppLogger>.Error("[NetonMgr] Init Failed.");

                        UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                            "Failed to init UQSDK to login.",
                            UIMessageBox.Btn_Sure,
                            () =>
                            {
                                Reboot.RebootGame();
                            },
                            null);
                    },
                    () =>
                    {
                        // on init success
                        SDKBridge.Instance.LoginSDK(
                            (errorCode) =>
                            {
                                // on login failed

                                if (!SettingsData.Instance.HasFirstLoginSDK)
                                {
                                    // The first-failure event is sent only while HasFirstLoginSDK
                                    // is still false.
                                    SDKBridge.Instance.OnEventFirstLoginSDKFailed(
                                        string.Format("errorCode:{0}", errorCode));
                                }

                                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                                    string.Format("Failed to login with UQSDK. ErrorCode: {0}", errorCode),
                                    UIMessageBox.Btn_Sure,
                                    () =>
                                    {
                                        Reboot.RebootGame();
                                    },
                                    null);
                            },
                        () =>
                        {
                            // on login success
                            if (!SettingsData.Instance.HasFirstLoginSDK)
                            {
                                // The first-success events are sent only while HasFirstLoginSDK is
                                // false, and it is set to true here, so they fire once.
                                SettingsData.Instance.HasFirstLoginSDK = true;
                                SDKBridge.Instance.OnEventFirstLoginSDKSuccess();
                                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.PlayerClickGuestLoginBtnOnLoginPage);
                            }

                            // After a successful SDK login, the server login check runs next.
                            CheckCGILogin();
                        });
                    });
            }
            else
            {
                // Without SDK login, the login check goes straight to the server.
                CheckCGILogin();
            }
        }

        /// <summary>
        /// Sends one login check to the server and counts it; the response, timeout and failure
        /// handlers decide what happens next. Only a timeout leads back here, up to
        /// CHECK_LOGIN_MAX_TIMES attempts in all.
        /// </summary>
        private void CheckCGILogin()
        {
            // Counted before the request, so the timeout handler sees this attempt already
            // included.
            mCheckLoginTimes++;

            CGIClient.Instance.CheckLogin(OnCheckLoginResponse,
                OnCheckLoginTimeout,
                OnCheckLoginFailed);
        }

        /// <summary>
        /// Handles the server reply to a login check. A null table ends in a reboot dialog.
        /// Otherwise ReturnCode picks the outcome: 0 connects to the game server, 1 reports a
        /// disabled account, 2 asks for an app update and quits, 3 shows the maintenance screen
        /// with a countdown, and any other code is shown with a reboot button.
        /// </summary>
        private void OnCheckLoginResponse(Hashtable responseHashtable)
        {
            if (responseHashtable == null)
            {
                SDKBridge.Instance.OnEventCheckLoginFailed("Invalid response.");

                if (!SettingsData.Instance.HasFirstCheckLogin)
                {
                    SDKBridge.Instance.OnEventFirstCheckLoginFailed("Invalid response.");
                }

                LoggerSingleton<AppLogger>.Warn("CheckLogin return invalid json data.");

                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                    string.Format("Check login failed with invalid response."),
                    UIMessageBox.Btn_Sure,
                    () =>
                    {
                        Reboot.RebootGame();
                    },
                    null);
            }
            else
            {
                // The first-success events fire once, on the first non-null reply, whatever its
                // return code.
                if (!SettingsData.Instance.HasFirstCheckLogin)
                {
                    SettingsData.Instance.HasFirstCheckLogin = true;
                    SDKBridge.Instance.OnEventFirstCheckLoginSuccess();
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.GuestLoginRequestServerOnLoginPage);
                }

                // These fields are read and the client IP is stored before ReturnCode is checked,
                // so the IP is recorded whatever the outcome.
                int returnCode = responseHashtable.LoadInt("ReturnCode");
                Hashtable resDataHashtable = responseHashtable.LoadHashtable("ResData");
                Hashtable ParamsHashtable = resDataHashtable.LoadHashtable("Params");
                string clientInternetIp = ParamsHashtable.LoadString("ClientInternetIP");

                NetonUtils.SetOutterIPAddress(clientInternetIp);

                if (returnCode == 0)
                {
                    Connect();
                }
                else if (returnCode == 1)
                {
                    string content = "This account has beed disabled.";
                    UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                        content,
                        UIMessageBox.Btn_Sure,
                        () =>
                        {
                            Reboot.RebootGame();
                        },
                        null);
                }
                else if (returnCode == 2)
                {
                    string newVersion = ParamsHashtable.LoadString("NewVersion");
                    string updateUrl = ParamsHashtable.LoadString("UpdateUrl");

                    UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_appversionerror_tourl_downloadgame_title", true),
                        MyLocalization.GetString("text_appversionerror_tourl_downloadgame_content", true),
                        MyLocalization.GetString("text_appversionerror_tourl_downloadgame_button", true),
                        () =>
                        {
                            // When no update URL is given, the app quits without opening a page.
                            if (!string.IsNullOrEmpty(updateUrl))
                            {
                                Application.OpenURL(updateUrl);
                            }

                            Application.Quit();
                        },
                        null);
                }
                else if (returnCode == 3)
                {
                    // Seconds left until maintenance ends, passed to the maintenance screen; no
                    // reboot button is offered on this path.
                    int remainingSeconds = ParamsHashtable.LoadInt("RemainingSeconds");

                    UIServerMaintain.Show(remainingSeconds);
                }
                else
                {
                    UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                        string.Format("Check login return error code: {0}", returnCode),
                        UIMessageBox.Btn_Sure,
                        () =>
                        {
                            Reboot.RebootGame();
                        },
                        null);
                }
            }
        }
        /// <summary>
        /// After a timeout, retries the login check until mCheckLoginTimes reaches
        /// CHECK_LOGIN_MAX_TIMES. With the limit of 3, the first and second timeouts retry and the
        /// third shows the reboot dialog. Timeout events are reported on every attempt.
        /// </summary>
        private void OnCheckLoginTimeout()
        {
            SDKBridge.Instance.OnEventCheckLoginFailed("Timeout");

            if (!SettingsData.Instance.HasFirstCheckLogin)
            {
                SDKBridge.Instance.OnEventFirstCheckLoginFailed("Timeout");
            }

            LoggerSingleton<AppLogger>.Warn("CheckLogin Timeout");

            if (mCheckLoginTimes >= CHECK_LOGIN_MAX_TIMES)
            {
                LoggerSingleton<AppLogger>.Debug("CheckLogin timeout times: {0}, alert to reboot game", mCheckLoginTimes);

                string content = "Check login timed out.";

                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                    content,
                    UIMessageBox.Btn_Sure,
                    () =>
                    {
                        Reboot.RebootGame();
                    },
                    null);
            }
            else
            {
                LoggerSingleton<AppLogger>.Debug("CheckLogin timeout times: {0}, just retry the check", mCheckLoginTimes);

                CheckCGILogin();
            }

        }

        /// <summary>
        /// A failed login check, unlike a timeout, is not retried: it logs the reason, reports it
        /// and shows a reboot dialog with the reason.
        /// </summary>
        private void OnCheckLoginFailed(string failedReason)
        {
            SDKBridge.Instance.OnEventCheckLoginFailed(failedReason);

            if (!SettingsData.Instance.HasFirstCheckLogin)
            {
                SDKBridge.Instance.OnEventFirstCheckLoginFailed(failedReason);
            }

            string errorDesrciption = string.Format("Check login failed with exception: {0}", failedReason);
            LoggerSingleton<AppLogger>.Warn(errorDesrciption);

            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                errorDesrciption,
                UIMessageBox.Btn_Sure,
                () =>
                {
                    Reboot.RebootGame();
                },
                null);
        }

        /// <summary>
        /// Shows the logging-in title and overlay, then connects to the game server; once
        /// connected, Login runs.
        /// </summary>
        private void Connect()
        {
            uiSplash.ShowTitle(MyLocalization.GetString("text_logining", true));
            // This overlay is hidden with ForceHide in StartLoadResources after login is done.
            UILoading.Instance.Show(LOGIN_LOADING_KEY);

            StartCoroutine(BeginConnect(Login));
        }

        /// <summary>
        /// Logs in to the game server; when that finishes, StartLoadResources builds the hometown
        /// loading sequence.
        /// </summary>
        private void Login()
        {
            StartCoroutine(BeginLogin(StartLoadResources));
        }

        /// <summary>
        /// Builds the post-login sequence and restarts the bar from 0: common bundles to 30%, the
        /// hometown sea surface to 50%, function ships to 70%, formation battle ships to 90% and
        /// the town HUD to 100%. OnLoadingCompleted then lets the player tap to enter.
        /// </summary>
        private void StartLoadResources()
        {
            uiSplash.ShowTitle(MyLocalization.GetString("text_initializing_game", true));

            UILoading.Instance.ForceHide();

            // Stops the connect and login coroutines, and any earlier queue run on this Boot,
            // before the queue is reused.
            StopAllCoroutines();
            mLoadingStepQueue.Clear();

            mLoadingStepQueue.Enqueue(0.3f, PreloadAssetBundlesForHometownAndBattle());

            mLoadingStepQueue.Enqueue(0.5f, PreloadHomeTownSurface());

            mLoadingStepQueue.Enqueue(0.7f, GenerateFunctionShips());

            mLoadingStepQueue.Enqueue(0.9f, GenerateInFormationBattleShips());

            // should be after GenerateFleetShips, because UITownHud will reference it.
            mLoadingStepQueue.Enqueue(1f, PreloadUITownhud());

            // Start time for the cost that OnLoadingCompleted reports.
            mLoadResourceStartAtTimestampInMilliseconds = TimeUtils.GetTimeStampInMilliseconds();

            StartCoroutine(mLoadingStepQueue.StartLoading(OnLoadingCompleted));
        }

        /// <summary>
        /// Reports how long hometown loading took: a start at 10,000 ms and an end at 14,500 ms
        /// gives 4,500 ms. A first-time event is added only on the first completion, and then the
        /// game waits for the player's tap.
        /// </summary>
        private void OnLoadingCompleted()
        {
            long loadResourceCostTimeInMilliseconds = TimeUtils.GetTimeStampInMilliseconds() - mLoadResourceStartAtTimestampInMilliseconds;
            if (!SettingsData.Instance.HasFirstInitCompleted)
            {
                SettingsData.Instance.HasFirstInitCompleted = true;
                SDKBridge.Instance.OnEventFirstLoadResourceSuccess(loadResourceCostTimeInMilliseconds);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemPrepareHometownDueToLoginSuccess);
            }

            SDKBridge.Instance.OnEventLoadResourceSuccess(loadResourceCostTimeInMilliseconds);

            // Loading ends here; entering the game is left to the splash screen's tap handling.
            uiSplash.OnTapScreenToEnterGame();
        }
        #endregion -- Update --


        #region -- Assets --

        /// <summary>
        /// First step of normal loading. Unless skipCheckUpdate is set, it fetches the server
        /// checklist with one retry, parses it as JSON and passes it on so stale bundles can be
        /// downloaded. Any failure goes through HandleCheckUpdateFailed, which stops all coroutines
        /// on this Boot and leaves a reboot dialog. Within this step the bar goes to 0.1, to 0.2
        /// once the checklist is in hand, through 0.4 after comparing files, and to 1 after
        /// downloads.
        /// </summary>
        private IEnumerator CheckUpdate()
        {
            Stopwatch checkStopwatch = new Stopwatch();
            checkStopwatch.Start();

            mLoadingStepQueue.ProgressDuringCurrentStep = 0.1f;
            uiSplash.ShowTitle(MyLocalization.GetString("text_checking_assets_update", true));

            // Number of checklist requests sent, 1 or 2, reported with every checklist event.
            int checkStartTimes = 0;
            // Skip checking update, just load assetbundle in the persistentDataPath
            if (skipCheckUpdate)
            {
                LoggerSingleton<AppLogger>.Info("Boot: Skip the check update, just use the assetbunles in the persistentDataPath folder build from the resource project.");

                // Skipping goes straight to the finishing work of a completed download: saving
                // checklist info and loading the manifest bundle.
                HandleAllAssetBundleDownloaded();
                mLoadingStepQueue.ProgressDuringCurrentStep = 1f;
                yield return null;
            }
            else
            {
                // Check update 
                checkStartTimes += 1;
                Stopwatch checkUpdateStopwatch = new Stopwatch();
                checkUpdateStopwatch.Start();

                // The URL comes from the asset config; the timeout is given in seconds.
                UnityWebRequest www = UnityWebRequest.Get(AssetConfig.CheckUpdateUrl);
                int timeOutInSeconds = CHECK_UPDATE_TIMEOUT_IN_SECONDS;
                www.timeout = timeOutInSeconds;
                yield return www.Send();

                checkUpdateStopwatch.Stop();

                string checklistJsonTxt = null;
                if (www.isError)
                {
                    // A timeout is recognised by comparing the error text.
                    if ("Request timeout".Equals(www.error))
                    {
                        LoggerSingleton<AppLogger>.Warn("Load checklist from {0} timed out", www.url);
                        // Only a timeout on the first request lengthens the retry, from 30 to 60
                        // seconds; other errors retry with 30.
                        timeOutInSeconds = 60;
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Warn("Load checklist occurs error: {0}", www.error);
                    }

                    SDKBridge.Instance.OnEventChecklistDownloadFailed(www.error, checkUpdateStopwatch.ElapsedMilliseconds, checkStartTimes);
                }
                else
                {
                    LoggerSingleton<AppLogger>.Debug("ResponseCode: {0}", www.responseCode);
                    if (www.responseCode == 200)
                    {
                        LoggerSingleton<AppLogger>.Debug("Check list: {0} \n{1}", www.url, www.downloadHandler.text);
                        checklistJsonTxt = www.downloadHandler.text;
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Warn("Check list failed with responseCode: {0}, content: {1}", www.responseCode, www.downloadHandler.text);
                        SDKBridge.Instance.OnEventChecklistDownloadFailed(www.downloadHandler.text, checkUpdateStopwatch.ElapsedMilliseconds, checkStartTimes);
                    }
                }
                // Retries once when the first request errored, returned a code other than 200, or
                // returned an empty body. If the retry also fails, the step stops here.
                if (string.IsNullOrEmpty(checklistJsonTxt))
                {
                    // Retry check update
                    checkStartTimes += 1;
                    checkUpdateStopwatch.Reset();
                    checkUpdateStopwatch.Start();
                    UnityWebRequest wwwRetry = UnityWebRequest.Get(AssetConfig.CheckUpdateUrl);
                    wwwRetry.timeout = timeOutInSeconds;
                    yield return wwwRetry.Send();

                    checkUpdateStopwatch.Stop();

                    if (wwwRetry.isError)
                    {
                        LoggerSingleton<AppLogger>.Warn("Load checklist occurs error: {0}", wwwRetry.error);
                        SDKBridge.Instance.OnEventChecklistDownloadFailed(wwwRetry.error, checkUpdateStopwatch.ElapsedMilliseconds, checkStartTimes);
                        // HandleCheckUpdateFailed stops the queue and the other coroutines; yield
                        // break ends this one at once so that no later code runs.
                        HandleCheckUpdateFailed(wwwRetry.error);
                        yield break;
                    }
                    else
                    {
                        if (wwwRetry.responseCode == 200)
                        {
                            LoggerSingleton<AppLogger>.Debug("Check list: {0} \n{1}", AssetConfig.CheckUpdateUrl, wwwRetry.downloadHandler.text);
                            checklistJsonTxt = wwwRetry.downloadHandler.text;
                        }
                        else
                        {
                            LoggerSingleton<AppLogger>.Warn("Check list failed with responseCode: {0}, content: {1}", wwwRetry.responseCode, wwwRetry.downloadHandler.text);
                            SDKBridge.Instance.OnEventChecklistDownloadFailed(wwwRetry.downloadHandler.text, checkUpdateStopwatch.ElapsedMilliseconds, checkStartTimes);
                            HandleCheckUpdateFailed(wwwRetry.downloadHandler.text);
                            yield break;
                        }
                    }
                }
                // The overall check time, covering both requests, is used for the JSON and success
                // events below.
                checkStopwatch.Stop();

                // A body that does not decode to a JSON object fails the same way as a failed
                // request.
                Hashtable checkListHashtable = UtilsJson.JsonDecode(checklistJsonTxt) as Hashtable;
                if (checkListHashtable == null)
                {
                    LoggerSingleton<AppLogger>.Warn("Checklist file loaded from server is not a valid json file: {0}", checklistJsonTxt);
                    if (!SettingsData.Instance.HasFirstLoadChecklistSucceed)
                    {
                        SDKBridge.Instance.OnEventFirstChecklistDownloadFailed("invalid json", checkStopwatch.ElapsedMilliseconds, checkStartTimes);
                    }
                    SDKBridge.Instance.OnEventChecklistDownloadFailed("invalid json", checkStopwatch.ElapsedMilliseconds, checkStartTimes);
                    HandleCheckUpdateFailed(checklistJsonTxt);
                    yield break;
                }

                // The first-success flag is set here, so these first-time events are sent on the
                // first successful check only.
                if (!SettingsData.Instance.HasFirstLoadChecklistSucceed)
                {
                    SettingsData.Instance.HasFirstLoadChecklistSucceed = true;
                    SDKBridge.Instance.OnEventFirstChecklistDownloadSuccess("complete_resource_check", checkStopwatch.ElapsedMilliseconds, checkStartTimes);
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemCheckResorceUpdateAfterLoginSuccess);
                }

                SDKBridge.Instance.OnEventChecklistDownloadSuccess("complete_resource_check", checkStopwatch.ElapsedMilliseconds, checkStartTimes);
                // Yielding the nested enumerator makes this step wait until all downloads are done
                // before the queue moves on.
                yield return HandleCheckUpdateSucceed(checklistJsonTxt);
            }
        }

        /// <summary>
        /// Fills the step's bar and shows the localized failure text with the reason and a reboot
        /// button. It then stops every coroutine on this Boot, which ends the loading queue so that
        /// PrepareData and the login never start.
        /// </summary>
        private void HandleCheckUpdateFailed(string failedReason)
        {
            mLoadingStepQueue.ProgressDuringCurrentStep = 1f;
            string description = string.Format(MyLocalization.GetString("text_check_resource_version_failed_template", true), failedReason);
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                description,
                MyLocalization.GetString("text_check_resource_version_failed_reboot_game", true),
                () =>
                {
                    Reboot.RebootGame();
                },
                null);

            StopAllCoroutines();
        }


        /// <summary>
        /// Moves the bar to 0.2 of this step and runs the download phase inside the same step.
        /// </summary>
        private IEnumerator HandleCheckUpdateSucceed(string checkListJsonText)
        {
            mLoadingStepQueue.ProgressDuringCurrentStep = 0.2f;
            yield return HandleDownloadAllAssetBundles(checkListJsonText);
        }


        /// <summary>
        /// Compares the server checklist with local files, queues each out-of-date bundle and
        /// downloads the bundles one by one. The bar moves from 0.2 to 0.4 while comparing and from
        /// 0.4 to 1 while downloading, measured in bytes. The first download that fails shows a
        /// reboot dialog and ends the phase. An empty checklist text does nothing and leaves
        /// progress where it was.
        /// </summary>
        private IEnumerator HandleDownloadAllAssetBundles(string checkListJsonTxt)
        {
            if (!string.IsNullOrEmpty(checkListJsonTxt))
            {
                var checkListParseStopWatch = new Stopwatch();
                checkListParseStopWatch.Start();

                // Runs before the server checklist is loaded; the comparisons below work on the
                // state both calls leave behind.
                CheckListMgr.Instance.ProcessOutOfDatePersistentDataAssetBundlesWithStreamingAssets();

                CheckListMgr.Instance.LoadServerCheckList(checkListJsonTxt);
                // The size counters are reset here so that download progress for this run starts
                // from 0 bytes.
                mAllAssetBundleFilesSize = 0;
                mDownloadedAssetBundlesFileSize = 0;

                long checkedAssetBundlesMD5FileSize = 0;

                for (int i = 0; i < CheckListMgr.Instance.ServerCheckListInfo.itemList.Count; ++i)
                {
                    CheckListItemInfo serverCheckListItemInfo = CheckListMgr.Instance.ServerCheckListInfo.itemList[i];

                    string assetBundleFileSaveDirectory = Application.persistentDataPath;
                    long md5HashFileSize;
                    // The out parameter returns how many bytes were hashed to check this item; it
                    // is used only to pace the loop.
                    if (CheckListMgr.Instance.CheckAssetBundleIsOutOfDate(serverCheckListItemInfo, out md5HashFileSize))
                    {
                        LoggerSingleton<AppLogger>.Debug("{0} is out of date, need to download the latest one from server", serverCheckListItemInfo.fileName);

                        // The stale local file is removed before its download is queued.
                        CheckListMgr.Instance.DeleteDatFileInPersistentDataPath(serverCheckListItemInfo.fileName);

                        string downloadFileName = serverCheckListItemInfo.fileName;
                        string serverMd5 = serverCheckListItemInfo.fileMd5;
                        long fileLength = serverCheckListItemInfo.size;
                        string url = AssetConfig.GetFileDownloadUrl(serverCheckListItemInfo);
                        // One-based position in the server checklist, not in the download queue:
                        // if only the first and third items are stale, they get indexes 1 and 3.
                        // The index is sent with download events.
                        int taskIndex = i + 1;

                        mAssetBundleDownloadTaskQueue.Enqueue(
                            new AssetBundleDownloadTask(url, downloadFileName, serverMd5, fileLength, assetBundleFileSaveDirectory, taskIndex));

                        // The download bar is measured against the checklist size, not the size on
                        // disk.
                        mAllAssetBundleFilesSize += fileLength;

                        LoggerSingleton<AppLogger>.Debug("[Boot] Add Download Task Url: {0}", url);
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Debug("{0} is up to date, do not need to download from server", serverCheckListItemInfo.fileName);
                    }

                    // Up-to-date items count toward the pacing too, since checking them also
                    // hashed a local file.
                    checkedAssetBundlesMD5FileSize += md5HashFileSize;

                    // Spreads hashing over frames. Three files of 1.5 MB sum to 4,718,592 bytes
                    // after the third, which passes 4,194,304, so the loop yields a frame and
                    // restarts the sum from 0.
                    if (checkedAssetBundlesMD5FileSize >= CHECK_MD5_FILE_SIZE_IN_ONE_FRAME)
                    {
                        LoggerSingleton<AppLogger>.Info("[Boot] Check MD5 File Size: {0}, after check file {1} yield return", checkedAssetBundlesMD5FileSize, serverCheckListItemInfo.fileName);
                        checkedAssetBundlesMD5FileSize = 0;
                        yield return null;
                    }

                    // With 10 checklist items, the value after the 3rd is 0.2 + 3 * 0.2 / 10 =
                    // 0.26. The division only runs inside the loop, so an empty list never divides
                    // by zero here.
                    mLoadingStepQueue.ProgressDuringCurrentStep = 0.2f + (i + 1) * 0.2f / CheckListMgr.Instance.ServerCheckListInfo.itemList.Count;
                }

                // Sets the start of the download range even when nothing needed downloading.
                mLoadingStepQueue.ProgressDuringCurrentStep = 0.4f;
                uiSplash.ShowTitle(MyLocalization.GetString("text_downloading_file_text_template", true));

                AssetBundleDownloadTask assetBundleDownloadTask = null;

                // Dequeue returns false once the queue is empty. Each task finishes, retries
                // included, before the next one starts.
                while (mAssetBundleDownloadTaskQueue.Dequeue(out assetBundleDownloadTask))
                {
                    yield return HandleDownloadAssetBundle(assetBundleDownloadTask);

                    // One bundle failing all its attempts stops the phase, and the remaining tasks
                    // stay in the queue.
                    if (assetBundleDownloadTask.DownloadFailed)
                    {
                        HandleAssetBundleDownloadFailed(assetBundleDownloadTask, assetBundleDownloadTask.DownloadFailedReason);

                        yield break;
                    }
                }

                // The elapsed time covers both comparing and downloading and is reported with the
                // all-bundles success events.
                checkListParseStopWatch.Stop();

                // Setting HasFirstDownloadedAllAssetBundles also turns off the per-file first-time
                // events in the report methods.
                if (!SettingsData.Instance.HasFirstDownloadedAllAssetBundles)
                {
                    SettingsData.Instance.HasFirstDownloadedAllAssetBundles = true;
                    SDKBridge.Instance.OnEventFirstAssetBundleDownloadSuccess("all", "complete_resource_update", checkListParseStopWatch.ElapsedMilliseconds);
                    TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemResourceUpdateCompleteAfterLoginSuccess);
                }

                SDKBridge.Instance.OnEventAssetBundleDownloadSuccess("all", "complete_resource_update", checkListParseStopWatch.ElapsedMilliseconds);

                // Reached only when every queued download succeeded, or when none were needed.
                HandleAllAssetBundleDownloaded();
            }
        }
        
        /// <summary>
        /// Downloads one bundle in up to three attempts, writing straight to the save directory
        /// through a handler that reports byte progress. An attempt succeeds only with HTTP 200, a
        /// saved file whose length equals the checklist size, and an MD5 equal to the checklist
        /// value. Each failed attempt is reported with its reason. After three failures, the last
        /// reason is stored on the task for the caller to read.
        /// </summary>
        private IEnumerator HandleDownloadAssetBundle(AssetBundleDownloadTask assetBundleDownloadTask)
        {
            const int tryTimes = 3;
            int downloadTimes = 0;
            bool downloadSucceed = false;
            string failedReason = string.Empty;

            var downloadStopWatch = new Stopwatch();
            downloadStopWatch.Start();

            // Timeout per attempt, raised only after a timeout error. The first attempt gets 300
            // s; if it times out, the second gets (1 + 1) * 300 = 600 s, and a second timeout
            // gives the third attempt 900 s.
            int downloadTimeOutInSeconds = DOWNLOAD_ASSET_BUNDLE_TIMEOUT_IN_SECONDS;

            // try download three times at most
            while (!downloadSucceed && downloadTimes < tryTimes)
            {
                // download timeout is from 300s ~ 300 * downloadTimes + 1
                var downloadOneTimeSw = new Stopwatch();
                downloadOneTimeSw.Start();
                downloadTimes++;

                UnityWebRequest www = UnityWebRequest.Get(assetBundleDownloadTask.DownloadUrl);
                www.timeout = downloadTimeOutInSeconds;

                // The handler writes the file as data arrives and calls
                // HandleAssetBundleDownloadingProgress with the bytes received so far for this
                // file.
                var assetBundleDownloadHandler = new Telnenex.SailCraft.Utils.AssetBundleDownloadHandler(assetBundleDownloadTask.SaveDirectory,
                                                    assetBundleDownloadTask.DownloadFileName,
                                                    assetBundleDownloadTask.ContentLength,
                                                    mDownloadAssetBundleBuffer,
                                                    HandleAssetBundleDownloadingProgress);
                www.downloadHandler = assetBundleDownloadHandler;
                yield return www.Send();

                downloadOneTimeSw.Stop();
                long downloadOneTimeConsumedTime = downloadOneTimeSw.ElapsedMilliseconds;
                if (www.isError)
                {
                    if ("Request timeout".Equals(www.error))
                    {
                        downloadTimeOutInSeconds = (downloadTimes + 1) * DOWNLOAD_ASSET_BUNDLE_TIMEOUT_IN_SECONDS;
                    }
                    ReportAssetBundleDownloadFailedEvent(assetBundleDownloadTask, www.error, downloadOneTimeConsumedTime, downloadTimes);
                    failedReason = www.error;
                }
                else
                {
                    if (www.responseCode == 200)
                    {
                        var saveFile = new FileInfo(Path.Combine(assetBundleDownloadTask.SaveDirectory, assetBundleDownloadTask.DownloadFileName));

                        // The length is checked first, so the MD5 is only computed for files of
                        // the expected size.
                        if (saveFile.Length == assetBundleDownloadTask.ContentLength)
                        {
                            //验证md5
                            string assetFileMD5 = Utils.Utils.GetMD5HashFromFile(saveFile.FullName);
                            // An ordinal string comparison, so the hash text in the checklist must
                            // match the format returned by GetMD5HashFromFile exactly, including
                            // letter case.
                            if (assetBundleDownloadTask.CheckSum.Equals(assetFileMD5))
                            {
                                downloadSucceed = true;
                            }
                            else
                            {
                                string differentHashFailedDes = string.Format("The md5 of downloaded file {0} is {1}, not equals the server file's md5 {2}",
                                        assetBundleDownloadTask.DownloadFileName,
                                        assetFileMD5,
                                        assetBundleDownloadTask.CheckSum);
                                ReportAssetBundleDownloadFailedEvent(assetBundleDownloadTask, differentHashFailedDes, downloadOneTimeConsumedTime, downloadTimes);
                                failedReason = differentHashFailedDes;
                            }
                        }
                        else
                        {
                            string differentLengthFailedDes = string.Format("The length of downloaded file {0} is {1}, not equals the server file's length {2}",
                                assetBundleDownloadTask.DownloadFileName,
                                saveFile.Length,
                                assetBundleDownloadTask.ContentLength);
                            ReportAssetBundleDownloadFailedEvent(assetBundleDownloadTask, differentLengthFailedDes, downloadOneTimeConsumedTime, downloadTimes);
                            failedReason = differentLengthFailedDes;
                        }
                    }
                    else
                    {
                        string failedDes = string.Format("HTTP response code: {0}", www.responseCode);
                        ReportAssetBundleDownloadFailedEvent(assetBundleDownloadTask, failedDes, downloadOneTimeConsumedTime, downloadTimes);
                        failedReason = failedDes;
                    }
                }
            }

            // On success, this file's checklist size is added to the downloaded total before
            // HandleAssetBundleDownloadSucceed updates progress from that total. On failure, the
            // task is flagged and HandleDownloadAllAssetBundles shows the dialog.
            if (downloadSucceed)
            {
                downloadStopWatch.Stop();
                long costTimeInMilliseconds = downloadStopWatch.ElapsedMilliseconds;

                mDownloadedAssetBundlesFileSize += assetBundleDownloadTask.ContentLength;
                ReportAssetBundleDownloadSucceedEvent(assetBundleDownloadTask, costTimeInMilliseconds, downloadTimes);
                HandleAssetBundleDownloadSucceed(assetBundleDownloadTask);
            }
            else
            {
                // can't connect to the server, alert user.
                assetBundleDownloadTask.HandleDownloadFailed(failedReason);
            }
        }

        /// <summary>
        /// Download progress while a file is arriving: finished bytes plus this file's received
        /// bytes, divided by all queued bytes, mapped onto 0.4–1. With 100 MB queued, 40 MB
        /// finished and 10 MB of the current file received, the step is at 0.4 + 0.6 * 0.5 = 0.7,
        /// which is 0.56 overall in the check-update step with its 0.8 target.
        /// </summary>
        private void HandleAssetBundleDownloadingProgress(long downloadedAssetBundleLength, long assetBundleTotalLength)
        {
            mLoadingStepQueue.ProgressDuringCurrentStep = 0.4f + 0.6f * ((mDownloadedAssetBundlesFileSize + downloadedAssetBundleLength) / (float)mAllAssetBundleFilesSize);
        }

        private void HandleAssetBundleDownloadSucceed(AssetBundleDownloadTask downloadTask)
        {
            LoggerSingleton<AppLogger>.Debug("Download {0} succeed", downloadTask.DownloadFileName);

            // Writes this item into the persistent-data checklist right after each file finishes,
            // not only at the end of all downloads.
            CheckListMgr.Instance.SaveDownloadedCheckListItemToPersistentDataCheckList(downloadTask.DownloadFileName);

            mLoadingStepQueue.ProgressDuringCurrentStep = 0.4f + 0.6f * (mDownloadedAssetBundlesFileSize / (float)mAllAssetBundleFilesSize);
        }

        /// <summary>
        /// Shows the failure reason with a reboot button, then stops every coroutine on this Boot,
        /// which ends the loading queue.
        /// </summary>
        private void HandleAssetBundleDownloadFailed(AssetBundleDownloadTask downloadTask, string failedReason)
        {
            string failedDescription = string.Format(MyLocalization.GetString("text_download_assets_web_exception_other_template", true), failedReason);
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert,
                failedDescription,
                MyLocalization.GetString("text_check_resource_version_failed_reboot_game", true),
                () =>
                {
                    Reboot.RebootGame();
                },
                null);

            StopAllCoroutines();
        }

        /// <summary>
        /// Logs one failed attempt and sends the failure event; the first-time variant is also sent
        /// until all bundles have been downloaded once.
        /// </summary>
        private void ReportAssetBundleDownloadFailedEvent(AssetBundleDownloadTask downloadTask, string failedReason, long costTimeInMilliseconds, int downloadTimes)
        {
            LoggerSingleton<AppLogger>.Warn("Download file: {0} faialed with reason: {1}", downloadTask.DownloadFileName, failedReason);
                
            if (!SettingsData.Instance.HasFirstDownloadedAllAssetBundles)
            {
                SDKBridge.Instance.OnEventFirstAssetBundleDownloadFailed(downloadTask.DownloadFileName, null, costTimeInMilliseconds, downloadTask.TaskIndex, downloadTimes);
            }

            SDKBridge.Instance.OnEventAssetBundleDownloadFailed(downloadTask.DownloadFileName, failedReason, costTimeInMilliseconds, downloadTask.TaskIndex, downloadTimes);
        }

        /// <summary>
        /// Reports one finished download with its total time over all attempts and the number of
        /// attempts used. The first-time variants and the CDN analytics event are sent only until
        /// all bundles have been downloaded once.
        /// </summary>
        private void ReportAssetBundleDownloadSucceedEvent(AssetBundleDownloadTask downloadTask, long costTimeInMilliseconds, int downloadTimes)
        {
            if (!SettingsData.Instance.HasFirstDownloadedAllAssetBundles)
            {
                SDKBridge.Instance.OnEventFirstAssetBundleDownloadSuccess(downloadTask.DownloadFileName, null, costTimeInMilliseconds, downloadTask.TaskIndex, downloadTimes);

                TelnenexAnalysticsEventSender.Instance.SendCDNResourceDownloadReportEvent(downloadTask.DownloadFileName, costTimeInMilliseconds, downloadTask.TaskIndex, downloadTimes);
            }

            SDKBridge.Instance.OnEventAssetBundleDownloadSuccess(downloadTask.DownloadFileName, null, costTimeInMilliseconds, downloadTask.TaskIndex, downloadTimes);
        }
        
        /// <summary>
        /// Finishing work shared by the skip path and the download path: it fills the step, writes
        /// the checklist base info, refreshes the version text and loads the manifest bundle.
        /// </summary>
        private void HandleAllAssetBundleDownloaded()
        {
            LoggerSingleton<AppLogger>.Debug("All assetbundles has been downloaded.");

            mLoadingStepQueue.ProgressDuringCurrentStep = 1;

            CheckListMgr.Instance.SaveCheckListBaseInfoToPersistentDataCheckList();

            uiSplash.ShowVersionText();

            AssetBundleMgr.Instance.LoadManifestAssetBundle();
        }

        private string GetWebExceptionDescription(System.Net.WebException webEx)
        {
            string description;

            if (webEx.Status == System.Net.WebExceptionStatus.ProtocolError)
            {
                System.Net.HttpWebResponse webResponse = webEx.Response as System.Net.HttpWebResponse;
                string statusDes = webResponse.StatusDescription;
                description = string.Format(MyLocalization.GetString("text_download_assets_web_exception_protocol_error_template", true), webEx.Message, statusDes);
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.Timeout)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_timeout", true);
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.ConnectFailure || webEx.Status == System.Net.WebExceptionStatus.ConnectionClosed)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_connection_failure", true);
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_name_resolution_failure", true);
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.ProxyNameResolutionFailure)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_proxy_name_resolution_failure", true); ;
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.ReceiveFailure || webEx.Status == System.Net.WebExceptionStatus.RequestCanceled)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_receive_failure", true); ;
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.RequestProhibitedByProxy)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_prohibited_by_proxy", true);
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.SendFailure)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_send_failure", true); ;
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.TrustFailure)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_trust_failure", true);
            }
            else if (webEx.Status == System.Net.WebExceptionStatus.SecureChannelFailure)
            {
                description = MyLocalization.GetString("text_download_assets_web_exception_secure_channel_failure", true);
            }
            else
            {
                description = string.Format(MyLocalization.GetString("text_download_assets_web_exception_other_template", true), webEx.Message);
            }

            return description;
        }

        #endregion -- Assets


        #region -- Preload --

        /// <summary>
        /// Loads five bundles one after another through the asset bundle manager, on both launch
        /// paths. The step starts at 0.1 and each callback adds 0.1, so with every callback counted
        /// the step reaches 0.6 before it is forced to 1.
        /// </summary>
        IEnumerator PreloadAssetBundlesForHometownAndBattle()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            mLoadingStepQueue.ProgressDuringCurrentStep = 0.1f;

            yield return StartCoroutine(AssetBundleMgr.Instance.GetAssetBundleAsync("default.assetbundle", (asset) =>
            {
                mLoadingStepQueue.ProgressDuringCurrentStep += 0.1f;

                // Runs only after default.assetbundle has been delivered, so the spawn pool is
                // initialised before the remaining bundles load.
                VO<ChessboardSpawnPool>.It.Init();
            }));

            yield return StartCoroutine(AssetBundleMgr.Instance.GetAssetBundleAsync("particle.assetbundle", (asset) =>
            {
                mLoadingStepQueue.ProgressDuringCurrentStep += 0.1f;
            }));

            yield return StartCoroutine(AssetBundleMgr.Instance.GetAssetBundleAsync("shipicons.assetbundle", (asset) =>
            {
                mLoadingStepQueue.ProgressDuringCurrentStep += 0.1f;
            }));

            yield return StartCoroutine(AssetBundleMgr.Instance.GetAssetBundleAsync("skillicons.assetbundle", (asset) =>
            {
                mLoadingStepQueue.ProgressDuringCurrentStep += 0.1f;
            }));

            // This callback adds progress only when it receives a non-null value.
            yield return StartCoroutine(AssetBundleMgr.Instance.GetAssetBundleAsync("battledefault.assetbundle", (isSuccess) =>
            {
                if (isSuccess != null)
                    mLoadingStepQueue.ProgressDuringCurrentStep += 0.1f;
            }));

            // Fills the step regardless of how much the callbacks added.
            mLoadingStepQueue.ProgressDuringCurrentStep = 1f;

            stopwatch.Stop();
            // Skipped while IsFirstTimeOpen is true, which is the case on the first-launch path,
            // so this event can only be sent on a later run.
            if (!SettingsData.Instance.IsFirstTimeOpen && !SettingsData.Instance.HasFirstLoadCommonResource)
            {
                SettingsData.Instance.HasFirstLoadCommonResource = true;
                SDKBridge.Instance.OnEventFirstLoadCommonResourceSuccess(stopwatch.ElapsedMilliseconds);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemLoadingCommonResourcesAfterLoginSuccess);
            }
        }

        /// <summary>
        /// Preloads the hometown sea surface prefab from its bundle and reports the first success.
        /// The step is filled only at the end because the surface load gives no progress.
        /// </summary>
        IEnumerator PreloadHomeTownSurface()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            yield return StartCoroutine(SeaSurfaceManager.Instance.PreLoadSurfaceFromAssetBundle("prefab_zion", "zion.assetbundle"));

            stopwatch.Stop();
            if (!SettingsData.Instance.HasFirstLoadSeaSurfaceInHometown)
            {
                SettingsData.Instance.HasFirstLoadSeaSurfaceInHometown = true;
                SDKBridge.Instance.OnEventFirstLoadSeaSurfaceInHometownSuccess(stopwatch.ElapsedMilliseconds);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemLoadSeaSurfaceInHometownAfterLoginSuccess);
            }

            mLoadingStepQueue.ProgressDuringCurrentStep = 1f;
        }

        // Local Data Base loading
        // 1. Load local data base assetbundle "staticdata.assetbundle"
        // 2. Prepare data in memory for further use soon when enter game
        IEnumerator PrepareData()
        {
            uiSplash.ShowTitle(MyLocalization.GetString("text_loading_assets", true));
            mLoadingStepQueue.ProgressDuringCurrentStep = 0.1f;

            // Step progress goes to 0.1 at the start, 0.3 after the sensitive words, 0.8 after all
            // static data, 0.9 after the configs, and 1 after the spawn pool.
            yield return StartCoroutine(SensitiveWordMgr.Instance.LoadSensitiveWordLibrary());

            mLoadingStepQueue.ProgressDuringCurrentStep = 0.3f;

            yield return StartCoroutine(DataBase.Instance.LoadAllStaticData());

            mLoadingStepQueue.ProgressDuringCurrentStep = 0.8f;

            SpellSkillUpgradeConfigUtils.Instance.LoadConfig();
            SailCraftGlobalConfig.Instance.LoadConfig();
            mLoadingStepQueue.ProgressDuringCurrentStep = 0.9f;
            // The static data bundle is unloaded right after the configs are read, so anything
            // that reads from it must run before this line.
            AssetBundleMgr.Instance.UnloadBundle("staticdata.assetbundle", true);

            // The ship pool is created on both launch paths because PrepareData runs in each.
            CreateShipSpawnPool();

            mLoadingStepQueue.ProgressDuringCurrentStep = 1f;
        }

        /// <summary>
        /// Generates the fleet's function ships, passing their own 0–1 progress straight through as
        /// this step's progress, and reports the first success with the elapsed time.
        /// </summary>
        IEnumerator GenerateFunctionShips()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            yield return StartCoroutine(ShareData.Instance.LocalFleetView.AsyncGenerateFleetFunctionShips(
                    () =>
                    {
                        mLoadingStepQueue.ProgressDuringCurrentStep = 1f;
                    },
                    (float progress) =>
                    {
                        mLoadingStepQueue.ProgressDuringCurrentStep = progress;
                    }));

            stopwatch.Stop();
            if (!SettingsData.Instance.HasFirstLoadFunctionShips)
            {
                SettingsData.Instance.HasFirstLoadFunctionShips = true;
                SDKBridge.Instance.OnEventFirstLoadFunctionShipsSuccess(stopwatch.ElapsedMilliseconds);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemLoadHomeFriendShipsAfterLoginSuccess);
            }
        }

        /// <summary>
        /// Creates the pool named "Ship" and keeps it across scene loads, so ships spawned from it
        /// outlive the boot scene.
        /// </summary>
        void CreateShipSpawnPool()
        {
            PathologicalGames.SpawnPool shipPool = SpawnPoolUtils.CreateSpawnPool("Ship");
            shipPool.dontDestroyOnLoad = true;
        }

        /// <summary>
        /// Same pattern as GenerateFunctionShips, for the ships placed in the battle formation.
        /// </summary>
        IEnumerator GenerateInFormationBattleShips()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            yield return StartCoroutine(ShareData.Instance.LocalFleetView.AsyncGenerateInFormationBattleShips(
                    () =>
                    {
                        mLoadingStepQueue.ProgressDuringCurrentStep = 1f;
                    },
                    (float progress) =>
                    {
                        mLoadingStepQueue.ProgressDuringCurrentStep = progress;
                    }));

            stopwatch.Stop();
            if (!SettingsData.Instance.HasFirstLoadBattleShipsInFormation)
            {
                SettingsData.Instance.HasFirstLoadBattleShipsInFormation = true;
                SDKBridge.Instance.OnEventFirstLoadBattleShipsInFormationSuccess(stopwatch.ElapsedMilliseconds);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemLoadFormationShipsAfterLoginSuccess);
            }
        }

        /// <summary>
        /// Loads the battle settlement UI synchronously for the first-launch splash battle, then
        /// waits a frame before filling the step.
        /// </summary>
        IEnumerator PreloadUIBattleSettlementForSplashBattle()
        {
            UIMgr.Instance.LoadUISync("UIBattleSettlement");
            yield return null;
            mLoadingStepQueue.ProgressDuringCurrentStep = 1f;
        }

        /// <summary>
        /// Loads the town HUD synchronously between two one-frame waits, so the bar can be drawn
        /// before and after the blocking load.
        /// </summary>
        IEnumerator PreloadUITownhud()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            yield return null;
            UIMgr.Instance.LoadUISync("UITownHud");
            yield return null;

            stopwatch.Stop();
            if (!SettingsData.Instance.HasFirstLoadUITownhud)
            {
                SettingsData.Instance.HasFirstLoadUITownhud = true;
                SDKBridge.Instance.OnEventFirstLoadUITownhudSuccess(stopwatch.ElapsedMilliseconds);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.SystemLoadHometownMainUiAfterLoginSuccess);
            }
        }
        #endregion -- Preload --


        #region -- Login --

        /// <summary>
        /// Waits while isLogout is set, then asks the network manager to connect and polls a local
        /// flag each frame until the success callback sets it. On failure a dialog offers reboot or
        /// quit, and this loop keeps polling until one of those happens.
        /// </summary>
        IEnumerator BeginConnect(Action onCompleted)
        {
            // Polled each frame; the flag is static and is changed outside this class.
            while (isLogout)
                yield return null;
            // Connect to the server
            bool connectSucceeded = false;
            // The success lambda captures connectSucceeded, which is how the polling loop below
            // learns that the connection succeeded.
            NetonMgr.Instance.StartConnection(() => { connectSucceeded = true; }, OnConnectToServerFailed);

            while (!connectSucceeded)
            {
                yield return null;
            }

            if (!SettingsData.Instance.HasFirstConnectToGameServer)
            {
                SettingsData.Instance.HasFirstConnectToGameServer = true;
                SDKBridge.Instance.OnEventFirstConnectGameServerSuccess();
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.GuestLoginRequestServerConnectSuccessOnLoginPage);
            }

            SDKBridge.Instance.OnEventConnectGameServerSuccess();

            if (onCompleted != null)
            {
                onCompleted();
            }
        }

        /// <summary>
        /// Reports the failed connection and shows the network error dialog. Reconnect reboots the
        /// game rather than retrying here, and Cancel quits.
        /// </summary>
        private void OnConnectToServerFailed()
        {
            if (!SettingsData.Instance.HasFirstConnectToGameServer)
            {
                SDKBridge.Instance.OnEventFirstConnectGameServerFailed("Failed to connect to game server.");
            }

            SDKBridge.Instance.OnEventConnectGameServerFailed("Failed to connect to game server.");

            LoggerSingleton<AppLogger>.Warn("OnConnectToServerFailed in Boot, ShowNetworkDisconnect");

            // alert to the user 
            UINetworkError.ShowNetworkDisconnect(OnConnectToServerFailedBtnReconnectClick, OnConnectToServerFailedBtnCancelClick, false);
        }

        private void OnConnectToServerFailedBtnReconnectClick()
        {
            Reboot.RebootGame();
        }

        private void OnConnectToServerFailedBtnCancelClick()
        {
            Application.Quit();
        }

        /// <summary>
        /// Uses the same waiting pattern for game server login. No failure callback is given, so
        /// the coroutine waits until success. With SDK login, the third-party binding runs before
        /// onCompleted.
        /// </summary>
        IEnumerator BeginLogin(Action onCompleted)
        {
            while (isLogout) yield return null;

            bool loginSucceeded = false;
            NetonMgr.Instance.Login(
                () =>
                {
                    loginSucceeded = true;
                });

            while (!loginSucceeded)
            {
                // Yielding any value that is not a special instruction makes the coroutine wait
                // one frame, just as null does.
                yield return loginSucceeded;
            }

            if (LocalConfiguration.Instance.LoginType == LocalConfiguration.EnumLoginType.BySDK)
            {
                yield return LoginThirdParty();
            }

            if (onCompleted != null)
            {
                onCompleted();
            }
        }

        /// <summary>
        /// Binds the SDK account and waits until some outcome allows entering the hometown. Every
        /// path sets shouldEnterHometown except one: accepting the dialog and having
        /// ReplaceDeviceToken take its first callback, which reboots instead.
        /// </summary>
        IEnumerator LoginThirdParty()
        {
            // Captured by every callback below and read by the loop at the end.
            bool shouldEnterHometown = false;

            SDKBridge.Instance.BindThirParty(
                (LoginResult result) =>
            {
                Stopwatch queryUserInfoStopwatch = new Stopwatch();
                queryUserInfoStopwatch.Start();

                // Looks up the game character linked to the SDK account; the elapsed time is
                // reported on the first success or the first failure.
                UQData.Instance.QueryUserInfoByUqUser(result,
                (int uin, int level, string userName) =>
                {
                    queryUserInfoStopwatch.Stop();
                    if (!SettingsData.Instance.HasFirstQueryThirdPartyUserInfo)
                    {
                        SettingsData.Instance.HasFirstQueryThirdPartyUserInfo = true;
                        SDKBridge.Instance.OnEventFirstQueryThirdPartyUserInfoSuccess(queryUserInfoStopwatch.ElapsedMilliseconds);
                        TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)TuitionMgr.TuitionStep.GuestLoginRequestServerQueryLocalAccountInfoSuccessOnLoginPage);
                    }

                    // already log in, should go hometown
                    if (uin == ShareData.Instance.LocalPlayer.Uin)
                    {
                        shouldEnterHometown = true;
                    }
                    // this account was created by guest login, alert to user
                    else
                    {
                        // Offers to load the other character, naming it with its level; the second
                        // dialog callback simply continues with the current character.
                        string title = UIMessageBox.Title_Google_Account;
                        string content = string.Format(MyLocalization.GetString("text_load_old_character", true), userName, string.Format(MyLocalization.GetString("text_level_format", true), level));

                        UIMessageBox.Instance.Show(title,
                            content,
                            UIMessageBox.Btn_Sure,
                            () =>
                            {
                                // The first callback reboots the game; the second continues into
                                // the hometown with the current character.
                                SDKBridge.Instance.ReplaceDeviceToken(
                                    () =>
                                    {
                                        Reboot.RebootGame();
                                    },
                                    () =>
                                    {
                                        shouldEnterHometown = true;
                                    });
                            },
                            () =>
                            {
                                shouldEnterHometown = true;
                            },
                            null);
                    }

                }, () =>
                    {
                        // A failed lookup still lets startup continue.
                        shouldEnterHometown = true;

                        if (!SettingsData.Instance.HasFirstQueryThirdPartyUserInfo)
                        {
                            SDKBridge.Instance.OnEventFirstQueryThirdPartyUserInfoFailed(queryUserInfoStopwatch.ElapsedMilliseconds);
                        }
                    });
            },
            () =>
            {
                // A failed bind also lets startup continue.
                shouldEnterHometown = true;
            });

            // This loop is the only way out, so if no callback ever fires, loading stays on this
            // step.
            while (!shouldEnterHometown)
            {
                yield return null;
            }
        }
        #endregion -- Login --
    }
}
