/*
 * Owns the game-server connection as a persistent Unity singleton: it opens the connection on a
 * background thread, runs the login handshake, and decides between automatic reconnect, a
 * disconnect dialog or a reboot when the link drops. Login is a chain of callbacks. The login
 * response builds the local player, then the battle ship list, lineup and guild donation requests
 * run one after another, and only the last success invokes the caller's login callback; a failure
 * along the way shows an alert whose OK reboots the game. Reconnect state lives in mBeReconnecting
 * and mAutoReconnectTimes. These are shared by the disconnect handler, the reconnect callback and
 * Update, which drives Neton each frame and shows or hides the reconnecting overlay.
 * StartConnection registers this object's log, disconnect and exception handlers with Neton and
 * starts the first connect.
 */
using UnityEngine;
using System;
using System.Collections;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.ConfigData;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.UQPayUtils;
using Telnenex.SailCraft.Localization;
using System.Threading;
using System.Text;
using System.Diagnostics;

namespace MELVITIA.Neton
{
    public class NetonMgr : MonoBehaviour
    {
        /// <summary>
        /// Upper bound on automatic reconnect attempts in one streak. OnNetonReconnect and
        /// OnDisconnected compare mAutoReconnectTimes against it before falling back to
        /// HandleNetworkDisconnected.
        /// </summary>
        private const int AUTO_RECONNECT_TIMES_MAX = 3;
        
        /// <summary>
        /// Seconds passed to SendNetonMsg for the login request; when it elapses without a
        /// response, OnLoginTimeout runs instead of HandleLoginResponse.
        /// </summary>
        private const float LOGIN_TIMEOUT = 15.0f;

        /// <summary>
        /// True from Reconnect until OnNetonReconnect runs. It routes a ConnectFailed disconnect to
        /// the reconnect handler and drives the overlay in Update.
        /// </summary>
        private bool mBeReconnecting = false;
        private bool mServerInMaintaining = false;
        /// <summary>
        /// Counts automatic attempts in the current streak. AutoReconnect increments it; a
        /// successful connect, a successful reconnect, a manual reconnect or a tuition reconnect
        /// sets it back to zero.
        /// </summary>
        private int mAutoReconnectTimes = 0;
        /// <summary>
        /// Start times in milliseconds, one per step, each subtracted from the time of that step's
        /// success callback to log or report how long it took.
        /// </summary>
        private long mConnectStartTimeStamp;
        private long mLoginStartTimeStamp;
        private long mRequestBattleShipListStartTimeStamp;
        private long mRequestLineUpStartTimeStamp;
        private long mRequestDonationInfoStartTimeStamp;

        /// <summary>
        /// Filled by the first instance to wake; later instances destroy themselves in Awake.
        /// </summary>
        private static NetonMgr mInstance = null;

        public static NetonMgr Instance { get { return mInstance; } } 

        public delegate void OnConnectCallback();
        public delegate void OnLoginSuccessCallBack();

        /// <summary>
        /// Stored by StartConnection and Login and invoked later from the asynchronous connect and
        /// login chain.
        /// </summary>
        private OnConnectCallback mConnectSucceedCallback = null;
        private OnConnectCallback mConnectFailedCallback = null;
        private OnLoginSuccessCallBack mOnLoginSuccessCallBack = null;

        public bool BeReconnecting { get { return mBeReconnecting; } }
        public NetonClient.ClientState NetonClientState { get { return NetonClient.Instance.CurrentClientState; } }

        /// <summary>
        /// The delegate is assigned before the thread starts so it is in place before NetonClient's
        /// Connect can run, and that Connect runs on a new thread rather than the caller's. The
        /// start time feeds the duration log in OnNetonConnect.
        /// </summary>
        public void Connect(NetonClient.OnConnectedDelegate onConnectedDelegate)
        {
            NetonClient.Instance.OnConnected = onConnectedDelegate;
            Thread connectThread = new Thread(NetonClient.Instance.Connect);
            connectThread.Start();

            mConnectStartTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
        }

        private void Awake()
        {
            // A second instance, for example one placed in a scene that is loaded again, removes
            // its own GameObject; its OnDestroy then sees mInstance != this and leaves the live
            // connection alone.
            if (mInstance != null)
            {
                LoggerSingleton<NetonLogger>.Warn("[NetonMgr] Another NetonMgr has already been created previously. " + gameObject.name + " is goning to be destroyed.");
                Destroy(gameObject);
                return;
            }

            // DontDestroyOnLoad keeps this instance, and with it the connection handlers, across
            // scene loads.
            mInstance = this;
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Result handler for the first connect started by StartConnection, also reached through
        /// OnDisconnected on ConnectFailed when no reconnect is pending. Success logs the time
        /// since Connect, clears the retry counter and calls the success callback. Failure only
        /// calls the failure callback and makes no retry here.
        /// </summary>
        private void OnNetonConnect(bool connected)
        {
            if (connected)
            {
                long connectedTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
                long connectedDuration = connectedTimeStamp - mConnectStartTimeStamp;
                LoggerSingleton<NetonLogger>.Info("Connect to server cost time in milliseconds {0}", connectedDuration);
                
                LoggerSingleton<NetonLogger>.Info("[NetonMgr] Connect succeed!");
                // Resetting here means a later drop starts a fresh streak of automatic attempts.
                mAutoReconnectTimes = 0;
                if (mConnectSucceedCallback != null)
                    mConnectSucceedCallback.Invoke();
            }
            else
            {
                LoggerSingleton<NetonLogger>.Info("[NetonMgr] Connect failed!");
                if (mConnectFailedCallback != null)
                    mConnectFailedCallback.Invoke();
            }
        }

        /// <summary>
        /// Result handler for connects started by Reconnect. The flag is cleared first so Update
        /// hides the overlay and a later ConnectFailed goes to OnNetonConnect unless another
        /// Reconnect sets the flag again.
        /// </summary>
        private void OnNetonReconnect(bool reconnected)
        {
            mBeReconnecting = false;

            if (reconnected)
            {
                LoggerSingleton<NetonLogger>.Debug("[NetonMgr] {0} auto reconnect times, reconnect succeed", mAutoReconnectTimes);
                mAutoReconnectTimes = 0;
                // With a player already logged in, the session is resumed through a reconnect
                // request. Without one, the user gets an alert and the game reboots on OK.
                if (ShareData.Instance.LocalPlayer != null)
                {
                    NetonUtils.SendReconnectRequest();
                }
                else
                {
                    UINetworkError.ForceDismiss();
                    string content = "Failed to reconnect to the game server.";
                    UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure, () => { Reboot.RebootGame(); });
                }
            }
            else
            {
                // Failure ladder: during login (Boot active) alert and reboot; with no network at
                // all, or once the limit is reached, hand off to HandleNetworkDisconnected;
                // otherwise retry. Example: the first AutoReconnect from OnDisconnected sets the
                // counter to 1, failures then raise it to 2 and 3, and the failure seen at 3 stops
                // retrying, so one streak makes three automatic attempts.
                SDKBridge.Instance.OnNetonConnectFailed();
                LoggerSingleton<NetonLogger>.Debug("[NetonMgr] {0} times reconnect failed", mAutoReconnectTimes);

                if (Boot.Instance != null && Boot.Instance.gameObject.activeInHierarchy)//In login.
                {
                    UINetworkError.ForceDismiss();
                    string content = "Disconnect to the game server in login.";
                    UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure, () => { Reboot.RebootGame(); });
                }
                else if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    LoggerSingleton<NetonLogger>.Debug("[NetonMgr] HandleNetworkDisconnected when NetworkReachability is NotReachable");
                    HandleNetworkDisconnected();
                }
                else if (mAutoReconnectTimes >= AUTO_RECONNECT_TIMES_MAX)
                {
                    LoggerSingleton<NetonLogger>.Debug("[NetonMgr] HandleNetworkDisconnected after auto reconnect {0} times", mAutoReconnectTimes);
                    HandleNetworkDisconnected();
                }
                else
                {
                    AutoReconnect();
                }
            }
        }

        /// <summary>
        /// Stores both callbacks and registers this object's log, disconnect and exception handlers
        /// with Neton. It then starts the connect whose result goes to OnNetonConnect.
        /// </summary>
        public void StartConnection(OnConnectCallback onConnectSucceed, OnConnectCallback onConnectFailed)
        {

            mConnectSucceedCallback = onConnectSucceed;
            mConnectFailedCallback = onConnectFailed;

            Neton.Instance.InitNeton(this.OnMessageLoged, this.OnDisconnected, this.OnException);
            this.Connect(this.OnNetonConnect);
        }

        /// <summary>
        /// Records the start time for the login duration log, reports the start to the SDK bridge,
        /// and picks the payload builder from the configured login type. Any value other than BySDK
        /// logs in by device id.
        /// </summary>
        public void Login(OnLoginSuccessCallBack onLoginSucceed)
        {
            mLoginStartTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            SDKBridge.Instance.OnEventLoginBegin();
            switch (LocalConfiguration.Instance.LoginType)
            {
                case LocalConfiguration.EnumLoginType.BySDK:
                    LoginByUSDK(onLoginSucceed);
                   break;
                case LocalConfiguration.EnumLoginType.ByDeviceId:
                default:
                    LoginByDeviceId(onLoginSucceed);
                   break;
            }   
        }

        /// <summary>
        /// Builds the device-id payload from the saved device token, platform, device id (sent as
        /// both device_id and platform_id), outer IP, language, country and bundle version. It then
        /// sends the payload with the shared response and timeout handlers.
        /// </summary>
        private void LoginByDeviceId(OnLoginSuccessCallBack onLoginSucceed)
        {
			SDKBridge.Instance.OnEventLoginGameServerBegin();
            LoggerSingleton<NetonLogger>.Info("====== Begin Login GameServer (DeviceId) ======");
            Hashtable payload = new Hashtable();
            payload.Add(Mstring.device_token, PlayerPrefs.GetString(Mstring.device_token));
            payload.Add(Mstring.platform, AssetConfig.Platform);
            payload.Add(Mstring.device_id, NetonUtils.GetDeviceId());
            payload.Add(Mstring.platform_id, NetonUtils.GetDeviceId());
            payload.Add(Mstring.client_ip, NetonUtils.GetOutterIPAddress());
            payload.Add(Mstring.lang, MyLocalization.Language);
            payload.Add("country", MyLocalization.GetSystemCountry());
            payload.Add(Mstring.version, BundleVersionChecker.BundleVersion);
            var netonMsgLogin = new NetonMsgLogin(payload);
            // The callback is stored after the send. It is read only when the donation request
            // finally succeeds, and by the timeout retry.
            NetonUtils.SendNetonMsg(netonMsgLogin, this.HandleLoginResponse<NetonMsgLogin>, LOGIN_TIMEOUT, this.OnLoginTimeout);

            mOnLoginSuccessCallBack = onLoginSucceed;
        }

        /// <summary>
        /// Builds the SDK payload from the SDK bridge's account fields and UQPayConfig's CP id, app
        /// id and environment (as an int), plus the same device, language, country and version
        /// fields as the device-id path. It sends the payload with the same handlers.
        /// </summary>
        private void LoginByUSDK(OnLoginSuccessCallBack onLoginSucceed)
        {
            mOnLoginSuccessCallBack = onLoginSucceed;
            LoggerSingleton<NetonLogger>.Info("====== Begin Login GameServer (SDK) ======");
            Hashtable payload = new Hashtable();
            if (SDKBridge.Instance == null)
            {
                LoggerSingleton<AppLogger>.Error("[NetonMgr] SDKBridge.Instance is null.");
            }
            
            payload.Add(Mstring.user_id, SDKBridge.Instance.UserId);
            payload.Add(Mstring.token, SDKBridge.Instance.AccessToken);
            payload.Add(Mstring.ext_info, SDKBridge.Instance.ExtInfo);
            payload.Add(Mstring.channel_id, SDKBridge.Instance.ChannelId);
            payload.Add(Mstring.channel_action, SDKBridge.Instance.ChannelAction);
            payload.Add(Mstring.region, SDKBridge.Instance.Region);

            payload.Add(Mstring.cp_id, UQPayConfig.Instance.CPId);
            payload.Add(Mstring.app_id, UQPayConfig.Instance.AppId);
            payload.Add("env", (int)UQPayConfig.Instance.USDKEnviroment);
            payload.Add(Mstring.op, "ckecklogin");
            payload.Add(Mstring.platform, AssetConfig.Platform);
            payload.Add(Mstring.device_id, NetonUtils.GetDeviceId());
            payload.Add(Mstring.client_ip, NetonUtils.GetOutterIPAddress());
            payload.Add(Mstring.lang, MyLocalization.Language);
            payload.Add("country", MyLocalization.GetSystemCountry());
            payload.Add(Mstring.version, BundleVersionChecker.BundleVersion);
            var netonMsgLoginByUSDK = new NetonMsgLoginByUSDK(payload);
            NetonUtils.SendNetonMsg(netonMsgLoginByUSDK, HandleLoginResponse<NetonMsgLoginByUSDK>, LOGIN_TIMEOUT, OnLoginTimeout);
        }

        /// <summary>
        /// Shared response handler for both login messages; T is the type of the message that was
        /// sent and is used to cast the response.
        /// </summary>
        private void HandleLoginResponse<T>(NetonTalk talk) where T : NetonMsg
        {
            // A negative result means the login was rejected. The server's msg text is reported,
            // also as a first-login failure when no login has succeeded on this device yet, and
            // shown under the localized failure text; OK reboots the game.
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                string failedDescription =
                    talk.GetResponseMsg().GetPayloadHashtable().LoadString(Mstring.msg);
                if (!SettingsData.Instance.HasFirstLoginGame)
                {
                    SDKBridge.Instance.OnEventFirstLoginGameServerFailed(failedDescription);
                }
                SDKBridge.Instance.OnEventLoginGameServerFailed(failedDescription);
                SDKBridge.Instance.OnEventLoginFailed();

                string content = string.Format("{0}\nError:{1}",
                    MyLocalization.GetString("text_loginfailure_des"),
                    failedDescription);
                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure, () => { Reboot.RebootGame(); });
                return;
            }

            long loginSucceedTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            long loginSucceedDuration = loginSucceedTimeStamp - mLoginStartTimeStamp;
            LoggerSingleton<NetonLogger>.Info("Login cost time in milliseconds {0}", loginSucceedDuration);


            // All player state below is read from the data table inside the response payload.
            var netonMsgLogin = talk.GetResponseMsg() as T;
            var loginResponsepayload = netonMsgLogin.GetPayloadHashtable();
            var loginResponsedata = loginResponsepayload[Mstring.data] as Hashtable;

            SDKBridge.Instance.NoticeUrl = loginResponsedata.LoadString(Mstring.notifyurl);

            //Order CDKey Alert
            var cdkeyOnOff = loginResponsedata.LoadHashtable(Mstring.cdkey_on_off);
            // Order CDKey visibility comes only from the android entry: 1 shows it, any other
            // value hides it.
            int orderCDKeyVisible = cdkeyOnOff.LoadInt(Mstring.android);
            SettingsData.Instance.IsCDKeyVisible = (orderCDKeyVisible == 1);

            string sessionId = loginResponsedata.LoadString(Mstring.sessionid);
            NetonConfig.SaveSessionId(sessionId);
            
            // Registered as the local player here; later steps in this method and in the request
            // chain read it through ShareData.Instance.LocalPlayer.
            var playerModel = new PlayerModel(loginResponsedata);
            ShareData.Instance.InitLocalPlayer(playerModel);
            SettingsData.Instance.LoadSettingsForPlayer(playerModel);

            //Init tuition state
            if (loginResponsedata.ContainsKey(Mstring.info))
            {
                // The info section is optional; when present, its newbie_guide value sets the
                // tuition state.
                var info = loginResponsedata[Mstring.info] as Hashtable;
                TuitionMgr.Instance.SetTuitionState(info.LoadUint(Mstring.newbie_guide));
            }

            //Init local battle data
            if (loginResponsedata.ContainsKey(Mstring.lastbattle))
            {
                // Likewise optional: an ongoing battle is restored only when lastbattle is sent,
                // and config only when config is sent.
                var lastbattle = loginResponsedata[Mstring.lastbattle] as Hashtable;
                BattleProcess.Instance.StatusMgr.LoadLastOngoingBattleData(lastbattle);
            }

            if (loginResponsedata.ContainsKey(Mstring.config))
            {
                var configData = loginResponsedata[Mstring.config] as Hashtable;
                ConfigData.Instance.LoadConfig(configData);
            }

            // The saved uin defaults to 0, so on a device with no saved uin any nonzero uin takes
            // this branch. Logging in as a different account also saves that player's uin and
            // level and resets LastTipIndex.
            int lastLoginPlayerUin = PlayerPrefs.GetInt(Mstring.key_last_login_player_uin_int, 0);
            if (lastLoginPlayerUin != ShareData.Instance.LocalPlayer.Uin)
            {
                PlayerPrefs.SetInt(Mstring.key_last_login_player_uin_int, ShareData.Instance.LocalPlayer.Uin);
                PlayerPrefs.SetInt(Mstring.key_last_login_player_level_int, ShareData.Instance.LocalPlayer.Level);
                PlayerPrefs.Save();
                SettingsData.Instance.LastTipIndex = 0;
            }

            mRequestBattleShipListStartTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            // Starts the post-login chain: ship list, then lineup, then donation list, each
            // started in the previous step's success handler. A failure at any step goes to
            // OnLoginFailed.
            ShareData.Instance.LocalPlayer.FleetModel.RequestBattleShipList(OnRequestBattleShipListSucceed, OnLoginFailed);

            // The first-login flag and its analytics fire once per device setting. They and the
            // success events below are sent here, before the chained requests have finished.
            if (!SettingsData.Instance.HasFirstLoginGame)
            {
                SettingsData.Instance.HasFirstLoginGame = true;
                SDKBridge.Instance.OnEventFirstLoginGameServerSuccess();
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(TuitionType.Tuition35);
            }
            SDKBridge.Instance.OnEventLoginGameServerSuccess();
            SDKBridge.Instance.OnEventLoginSuccess();
        }

        /// <summary>
        /// Reports the timeout, plus a first-login failure when none has succeeded yet. It then
        /// shows a timeout dialog whose button retries through OnLoginTimeoutRetryButtonClick.
        /// </summary>
        private void OnLoginTimeout(NetonTalk talk)
        {
            LoggerSingleton<NetonLogger>.Debug("[NetonMgr] OnLoginTimeout");
            if (!SettingsData.Instance.HasFirstLoginGame)
            {
                SDKBridge.Instance.OnEventFirstLoginGameServerFailed("Login to game server timeout");
            }
            SDKBridge.Instance.OnEventLoginGameServerFailed("Login to game server timeout");
            UINetworkError.ShowMsgTimeoutOnlyOK(talk, OnLoginTimeoutRetryButtonClick);
        }

        /// <summary>
        /// Failure path shared by the three chained requests. Unlike a rejected login, it does not
        /// send OnEventLoginFailed; OK reboots the game.
        /// </summary>
        private void OnLoginFailed(string failedDescription)
        {
            if (!SettingsData.Instance.HasFirstLoginGame)
            {
                SDKBridge.Instance.OnEventFirstLoginGameServerFailed(failedDescription);
            }
            SDKBridge.Instance.OnEventLoginGameServerFailed(failedDescription);
            string content = string.Format("{0}\nError:{1}",
                MyLocalization.GetString("text_loginfailure_des"),
                failedDescription);
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure, () => { Reboot.RebootGame(); });
        }

        /// <summary>
        /// Restarts the whole login with the stored callback, so the start time, payload and events
        /// are produced again.
        /// </summary>
        private void OnLoginTimeoutRetryButtonClick(NetonTalk talk)
        {
            this.Login(this.mOnLoginSuccessCallBack);
        }

        /// <summary>
        /// Builds the ship views and the not-available ship models from the fetched list. It logs
        /// the duration, reports it only the first time on this device, then requests lineup info.
        /// </summary>
        private void OnRequestBattleShipListSucceed()
        {
            ShareData.Instance.LocalFleetView.InitBattleShipViews();
            ShareData.Instance.LocalPlayer.InitNotAvailableBattleShipModel();
            long battleShipListSucceedTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            long battleShipListSucceedDuration = battleShipListSucceedTimeStamp - mRequestBattleShipListStartTimeStamp;
            LoggerSingleton<NetonLogger>.Debug("RequestBattleShipList cost time in milliseconds {0}", battleShipListSucceedDuration);

            if (!SettingsData.Instance.HasFirstQueryBattleShipList)
            {
                SettingsData.Instance.HasFirstQueryBattleShipList = true;
                SDKBridge.Instance.OnEventFirstQueryBattleShipListSuccess(battleShipListSucceedDuration);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(TuitionType.Tuition36);
            }
            mRequestLineUpStartTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            ShareData.Instance.LocalPlayer.FleetModel.RequestLineupInfo(OnRequestLineUpInfoSucceed, OnLoginFailed);
        }

        /// <summary>
        /// Logs the lineup duration, reports it the first time, then requests the guild donation
        /// notify list.
        /// </summary>
        private void OnRequestLineUpInfoSucceed()
        {
            long lineUpSucceedTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            long lineUpSucceedDuration = lineUpSucceedTimeStamp - mRequestLineUpStartTimeStamp;
            LoggerSingleton<NetonLogger>.Debug("Request LineUp cost time in milliseconds {0}", lineUpSucceedDuration);
            if (!SettingsData.Instance.HasFirstQueryLineupInfo)
            {
                SettingsData.Instance.HasFirstQueryLineupInfo = true;
                SDKBridge.Instance.OnEventFirstQueryLineupInfoSuccess(lineUpSucceedDuration);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(TuitionType.Tuition37);
            }
            mRequestDonationInfoStartTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            ShareData.Instance.LocalPlayer.MyGuild.RequestDonationNotifyList(OnRequestDonationNotifyListSucceed, OnLoginFailed);
        }

        /// <summary>
        /// Last link of the login chain. It reports the donation duration the first time only (this
        /// one is not logged), then hands control back through the caller's login callback.
        /// </summary>
        private void OnRequestDonationNotifyListSucceed()
        {
            long donationSucceedTimeStamp = TimeUtils.GetTimeStampInMilliseconds();
            long donationSucceedDuration = donationSucceedTimeStamp - mRequestDonationInfoStartTimeStamp;
            if (!SettingsData.Instance.HasFirstQueryDonationInfo)
            {
                SettingsData.Instance.HasFirstQueryDonationInfo = true;
                SDKBridge.Instance.OnEventFirstQueryDonationInfoSuccess(donationSucceedDuration);
                TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent(TuitionType.Tuition38);
            }

            if (mOnLoginSuccessCallBack != null)
                mOnLoginSuccessCallBack.Invoke();
        }

        /// <summary>
        /// Drives Neton once per frame from Unity's main loop. The overlay calls are skipped until
        /// UIMgr exists.
        /// </summary>
        void Update()
        {
            Neton.Instance.Think();

            // While reconnecting, the overlay is shown every frame; once the flag clears, it is
            // hidden only if still active.
            if(UIMgr.Instance != null)
            {
                if (mBeReconnecting)
                {
                    UIReconnecting.Instance.Show();
                }
                else if (UIReconnecting.IsActive)
                {
                    UIReconnecting.Instance.Hide();
                }
            }
        }

        /// <summary>
        /// Maps Neton levels onto the numbers given to NetonLogger: ALL 10, INFO 20, WARN 30, ERROR
        /// 40. Any other level falls back to 20.
        /// </summary>
        void OnMessageLoged(string messageText, EnumNetonLogLevel logLevel, int systemId)
        {
            int logLevelAppLogger = 20;
            if (logLevel == EnumNetonLogLevel.LOG_LEVEL_ALL)
            {
                logLevelAppLogger = 10;
            }
            else if (logLevel == EnumNetonLogLevel.LOG_LEVEL_INFO)
            {
                logLevelAppLogger = 20;
            }
            else if (logLevel == EnumNetonLogLevel.LOG_LEVEL_WARN)
            {
                logLevelAppLogger = 30;
            }
            else if (logLevel == EnumNetonLogLevel.LOG_LEVEL_ERROR)
            {
                logLevelAppLogger = 40;
            }

            LoggerSingleton<NetonLogger>.Log(logLevelAppLogger, messageText);
        }

        /// <summary>
        /// Formats the exception type, message and source, an optional Details string from ex.Data,
        /// the stack trace, and each supplied frame's method and file into one warning.
        /// </summary>
        void OnException(Exception ex, System.Collections.Generic.List<StackFrame> stackFrames)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();
            sbuilder.AppendLine("[NetonMgr] Exception type: " + ex.GetType());
            sbuilder.AppendLine("Details: " + ex.Message);
            sbuilder.AppendLine("Source: " + ex.Source);

            if (!string.IsNullOrEmpty((string)ex.Data["Details"]))
                sbuilder.AppendLine((string)ex.Data["Details"]);

            sbuilder.AppendLine("Exception stack trace: \n" + ex.StackTrace);

            foreach (StackFrame stackFrame in stackFrames)
            {
                sbuilder.AppendLine("Method: " + stackFrame.GetMethod() + "in " + stackFrame.GetFileName());
            }

            LoggerSingleton<NetonLogger>.Warn(sbuilder.ToString());
        }

        /// <summary>
        /// Disconnect handler registered with Neton; every reason is logged and reported to the SDK
        /// bridge first. NetworkError, Timeout and ServerDisconnected go through a ladder like the
        /// one in OnNetonReconnect. Example: after a successful connect the counter is 0, so a drop
        /// outside login with the network reachable starts AutoReconnect.
        /// </summary>
        void OnDisconnected(NetonConfig.DisconnectReason disconnectReason)
        {
            LoggerSingleton<NetonLogger>.Debug("[NetonMgr] OnDisconnectedDelegate for reason: {0}", disconnectReason);
            SDKBridge.Instance.OnNetonDisconnect(disconnectReason);
            if (disconnectReason == NetonConfig.DisconnectReason.NetworkError || 
                disconnectReason == NetonConfig.DisconnectReason.Timeout ||
                disconnectReason == NetonConfig.DisconnectReason.ServerDisconnected)
            {
                if (Boot.Instance != null && Boot.Instance.gameObject.activeInHierarchy)//In login.
                {
                    UINetworkError.ForceDismiss();
                    string content = "Game server disconnect in login.";
                    UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, content, UIMessageBox.Btn_Sure, () => { Reboot.RebootGame(); });
                }
                else if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    LoggerSingleton<NetonLogger>.Debug("[NetonMgr] HandleNetworkDisconnected when NetworkReachability is NotReachable");
                    HandleNetworkDisconnected();
                }
                else if (mAutoReconnectTimes > AUTO_RECONNECT_TIMES_MAX)
                {
                    LoggerSingleton<NetonLogger>.Debug("[NetonMgr] ShowNetworkDisconnectError after auto reconnect {0} times", mAutoReconnectTimes);
                    HandleNetworkDisconnected();
                }
                else
                {
                    this.AutoReconnect();
                }
            }
            else if (disconnectReason == NetonConfig.DisconnectReason.ConnectFailed)
            {
                if (mBeReconnecting)
                    OnNetonReconnect(false);
                else
                    OnNetonConnect(false);
            }
        }

        /// <summary>
        /// Closes any open message box and network error dialog and moves timed-out talks back to
        /// the pending queue. It then counts and reports the attempt and reconnects.
        /// </summary>
        void AutoReconnect()
        {
            //Reset uimanagers
            UIMessageBox.ForceDismiss();
            UINetworkError.ForceDismiss();

            LoggerSingleton<NetonLogger>.Debug("[NetonMgr] Dump all timedout talk to the pending queue.");
            Neton.Instance.DumpTimedoutTalkQueueToPendingQueue();

            // The counter is raised before Reconnect, so the value reported and later compared
            // already includes this attempt.
            mAutoReconnectTimes++;
            SDKBridge.Instance.OnNetonAutoReconnect(mAutoReconnectTimes);
            LoggerSingleton<NetonLogger>.Debug(string.Format("[NetonMgr] Auto Reconnect Times: {0} at {1}", mAutoReconnectTimes, System.DateTime.Now.ToLongDateString()));
            Reconnect();
        }

        /// <summary>
        /// Common entry for every reconnect. The flag is set before Connect so a ConnectFailed
        /// during the attempt reaches OnNetonReconnect, and the overlay is shown at once instead of
        /// on the next Update.
        /// </summary>
        void Reconnect()
        {
            mBeReconnecting = true;
            UIReconnecting.Instance.Show();
            Connect(OnNetonReconnect);
        }

        /// <summary>
        /// Outside tuition, the user gets the network-disconnect dialog. During tuition, the same
        /// reset and reconnect as ManualReconnect run at once, with the counter back at zero.
        /// </summary>
        void HandleNetworkDisconnected()
        {
            if (TuitionMgr.Instance.IsInTuition)
            {
                LoggerSingleton<NetonLogger>.Debug("[NetonMgr] ShowNetworkDisconnect in NetonMgr when in tuition: {0}", (TuitionMgr.Instance.CurrentTuition != null ? TuitionMgr.Instance.CurrentTuition.key : string.Empty));
                //Reset uimanagers
                UIMessageBox.ForceDismiss();
                UINetworkError.ForceDismiss();

                LoggerSingleton<NetonLogger>.Debug("[NetonMgr] Dump all timedout talk to the pending queue.");
                Neton.Instance.DumpTimedoutTalkQueueToPendingQueue();

                SDKBridge.Instance.OnNetonManualReconnect();
                mAutoReconnectTimes = 0;
                Reconnect();
            }
            else
            {
                LoggerSingleton<NetonLogger>.Debug("[NetonMgr] ShowNetworkDisconnect in NetonMgr");
                UINetworkError.ShowNetworkDisconnect(null, null, true);
            }
        }

        /// <summary>
        /// Public retry: closes dialogs, requeues timed-out talks and reports a manual reconnect.
        /// It starts a fresh streak by zeroing the counter before Reconnect.
        /// </summary>
        public void ManualReconnect()
        {
            //Reset uimanagers
            UIMessageBox.ForceDismiss();
            UINetworkError.ForceDismiss();

            LoggerSingleton<NetonLogger>.Debug("[NetonMgr] Dump all timedout talk to the pending queue.");
            Neton.Instance.DumpTimedoutTalkQueueToPendingQueue();

            SDKBridge.Instance.OnNetonManualReconnect();
            LoggerSingleton<NetonLogger>.Info("[NetonMgr] Manual Retry Connection");
            mAutoReconnectTimes = 0;
            Reconnect();
        }

        /// <summary>
        /// Only the registered instance closes the client; a duplicate destroyed in Awake passes
        /// through here without touching the live connection.
        /// </summary>
        void OnDestroy()
        {
            LoggerSingleton<NetonLogger>.Debug("NetonMgr.OnDestroy");
            if (mInstance != this)
                return;

            NetonClient.Instance.Disconnect();
        }

        /// <summary>
        /// Closes the client only when it reports being connected.
        /// </summary>
        public void Disconnect()
        {
            if (NetonClient.Instance.IsConnected)
            {
                NetonClient.Instance.Disconnect();
            }
        }
    }
}
