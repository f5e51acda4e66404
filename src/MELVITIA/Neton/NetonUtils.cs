using System;
using UnityEngine;
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Localization;
using JetBrains.Annotations;

namespace MELVITIA.Neton
{
    public class NetonUtils
    {
        /// <summary>
        /// 7200 seconds is 2 hours.
        /// </summary>
        private const float RETRIEVE_OUTER_IP_ADDRESS_INTERVAL = 7200.0f; // 2 hours
        private static float mLastRetrieveOuterIPAddressTimeSinceStartup;
        private static string mLastRetrievedOuterIPAddress;
        public const string DEVICE_ID_PREFS_KEY = "device_id_prefs_key";

        /// <summary>
        /// 发送心跳包
        /// </summary>
        /// <returns></returns>
        [CanBeNull]
        public static NetonTalk SendHeartBeat()
        {
            // heartbeat
            var payload = new Hashtable();
            var hbMsg = new NetonMsgHeartBeat(payload); 
            return SendNetonMsg(hbMsg, null);
        }

        /// <summary>
        /// 重连请求
        /// </summary>
        public static void SendReconnectRequest()
        {
            if (GameStateMachine.Instance.InGuide)
                return;

            // The session id is cleared first so that requests timing out during the reconnect are
            // queued rather than resent with the old session.
            NetonConfig.SaveSessionId(null);
            // reconnect
            Hashtable payload = CreatePayloadWithCommonParams();
            var reconnectMsg = new NetonMsgReconnect(payload);
            SendNetonMsg(reconnectMsg, OnReconnectResponse, 10.0f, OnReconnectTimeout);
        }
 
        private static void OnReconnectTimeout(NetonTalk talk)
        {
            if (TuitionMgr.Instance.IsInTuition)
            {
                LoggerSingleton<NetonLogger>.Debug("[NetonUtils] OnReconnectTimeout in NetonUtils when in tuition: {0}", 
                    TuitionMgr.Instance.CurrentTuition != null ? TuitionMgr.Instance.CurrentTuition.key : string.Empty);
                // During tuition the reconnect is retried without a dialog; outside tuition the
                // player sees the disconnect error.
                NetonMgr.Instance.ManualReconnect();
            }
            else
            {
                LoggerSingleton<NetonLogger>.Debug("[NetonUtils] OnReconnectTimeout in NetonUtils");
                NetonMgr.Instance.Disconnect();
                UINetworkError.ShowNetworkDisconnect();
            }
        }

        private static void OnReconnectResponse(NetonTalk talk)
        {
            if (GameStateMachine.Instance.InGuide)
                return;

            // Any nonzero ret means the session could not be restored, so the game is rebooted
            // rather than continuing with stale state.
            int ret = UIUtils.CheckResponseSucc(talk);
            if (ret != 0)
            {
                // force dismiss the UINetworkError which uninterrupted the UI interaction
                UINetworkError.ForceDismiss();

                const string message = "Failed to reconnect to the game server.";

                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, message, UIMessageBox.Btn_Sure, () =>
                {
                    Reboot.RebootGame();
                });
                return;
            }

            HandleReconnectResponse(talk);
        }

        /// <summary>
        /// Order matters: the new session id is saved and player state is refreshed before pending
        /// talks are resent, so the resent requests carry the new session id.
        /// </summary>
        private static void HandleReconnectResponse(NetonTalk talk)
        {
            LoggerSingleton<NetonLogger>.Debug("HandleReconnectResponse {0}", talk.Transaction);
            // Assumes the response is a NetonMsgReconnect with data and ships nodes; the
            // dereferences below throw otherwise.
            NetonMsgReconnect msgResponse = talk.GetResponseMsg() as NetonMsgReconnect;
            Hashtable ht = msgResponse.GetPayloadHashtable();
            Hashtable data = ht.LoadHashtable("data");

            string sessionId = data.LoadString("sessionid");
            NetonConfig.SaveSessionId(sessionId);

            // update the core source
            ShareData.Instance.LocalPlayer.UpdateUserInfo(data);

            // update functional ships
            var ships = data.LoadHashtable("ships");
            ShareData.Instance.LocalPlayer.FleetModel.UpdateFunctionShips(ships);

            // update battle ships
            var shipIds = ships.LoadArrayList("ship_battle");
            ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(shipIds);

            // Since the entire game state is NOW available again, then let us check whether the game is off sync from the server
            // and if so, then re-login
            if (ShareData.Instance.LocalPlayer.OnReconnect != null)
            {
                ShareData.Instance.LocalPlayer.OnReconnect();
            }

            // retrieve giftsPackageData
            RetrieveGiftPackageDataOnReconnected();

            // The copy constructor sets the session id that was just saved on each pending
            // request.
            Neton.Instance.ResendPendingTalksAfterReconnect();
        }

        private static void RetrieveMissionDataOnReconnected()
        {
            LoggerSingleton<NetonLogger>.Debug("RetrieveMissionDataOnReconnected, BattleType: {0}", BattleProcess.Instance.BattleType);
            if (BattleProcess.Instance.BattleType == Telnenex.SailCraft.Structs.BattleType.NONE
                && !UIDialogManager.Instance.IsDialogOpen("UIAchieve"))
            {
                MissionData.Instance.RequestMissionData(null);
            }
        }

        private static void RetrieveGiftPackageDataOnReconnected()
        {
            LoggerSingleton<NetonLogger>.Debug("RetrieveGiftPackageDataOnReconnected, BattleType: {0}", BattleProcess.Instance.BattleType);
            // Gift data is only requested outside battles.
            if (BattleProcess.Instance.BattleType == Telnenex.SailCraft.Structs.BattleType.NONE)
            {
                PackageData.Instance.RequestGiftPackageData(delegate
                {
                    NotificationCenter.GetInstance().PostNotification("giftspackage.changed");
                });
            }
        }

        /// <summary>
        /// Shared fields for request payloads. Without a local player, uin, uq_user_id and core_src
        /// are left out, and sessionid is left out while no session exists, which makes
        /// IsValidateRequest reject non-login requests.
        /// </summary>
        public static Hashtable CreatePayloadWithCommonParams()
        {
            Hashtable nodeCommonHashtable = new Hashtable();
            PlayerModel playerModel  = ShareData.Instance.LocalPlayer;
            if(playerModel != null) {
                nodeCommonHashtable.Add("uin", playerModel.Uin);
                nodeCommonHashtable.Add("uq_user_id", playerModel.UqUserId);

                // add the client-side core src, updated by the 'hb', 'cv' and all the request that change the core src
                if (TuitionMgr.Instance.GetTuition("TuitionStartPVP").IsDone)
                {
                    var clientCoreSourceHashtable = new Hashtable();
                    clientCoreSourceHashtable.Add("gem", playerModel.Gem);
                    clientCoreSourceHashtable.Add("gold", playerModel.Gold);
                    clientCoreSourceHashtable.Add("mineral", playerModel.Mineral);
                    nodeCommonHashtable.Add("core_src", clientCoreSourceHashtable);
                }
            }
     
            nodeCommonHashtable.Add("version", BundleVersionChecker.BundleVersion);

            // session id
            if(!string.IsNullOrEmpty(NetonConfig.CurrentSessionId)) {
                nodeCommonHashtable.Add("sessionid", NetonConfig.CurrentSessionId);
            }

            nodeCommonHashtable.Add("platform", AssetConfig.Platform);
            nodeCommonHashtable.Add("device_id", NetonUtils.GetDeviceId());
            // Null until SetOutterIPAddress has run.
            nodeCommonHashtable.Add("client_ip", NetonUtils.GetOutterIPAddress());
            return nodeCommonHashtable;
        }

        /// <summary>
        /// Helper method that gets around having to build Neton Messages in several different places if
        /// needed.  New Neton Messages can be sent using this method.  If no action is best performed.
        /// </summary>
        /// <param name="msg">Neton Message we want to send.</param>
        /// <param name="onResponse">
        /// Closure that executes if a message response is wanted. Null if not and then the response
        /// will be ignored.
        /// </param>
        /// <param name="timeoutDuration">How long we will wait until the message request is considered to have timed-out</param>
        /// <param name="onRequestTimeout">Closure that executes if the message request has timed-out</param>
        /// <param name="enableTouch">Can Touch Event</param>
        public static NetonTalk SendNetonMsg(NetonMsg msg, NetonTalk.OnResponseDelegateExternal onResponse, float timeoutDuration,
            NetonTalk.OnRequestTimeoutDelegateExternal onRequestTimeout, bool enableTouch = false)
        {
            var talk = new NetonTalk(msg, enableTouch);
            return Neton.Instance.Send(talk, onResponse, timeoutDuration, onRequestTimeout);
        }

        public static NetonTalk SendNetonMsg(NetonMsg msg, NetonTalk.OnResponseDelegateExternal onResponse = null)
        {
            // Same 10 second default as the NetonTalk constructor, with the shared timeout
            // handling.
            return SendNetonMsg(msg, onResponse, 10.0f, null);
        }

        /// <summary>
        /// On Development and Stage servers the id is stored in PlayerPrefs after first use, so it
        /// persists across runs; on other servers SystemInfo is read every time.
        /// </summary>
        public static string GetDeviceId()
        {
            if (LocalConfiguration.Instance.ServerEnvironment == LocalConfiguration.EnumServerEnviroment.Development ||
                LocalConfiguration.Instance.ServerEnvironment == LocalConfiguration.EnumServerEnviroment.Stage)
            {
                String deviceIdInPrefs = PlayerPrefs.GetString(DEVICE_ID_PREFS_KEY);
                if (String.IsNullOrEmpty(deviceIdInPrefs))
                {
                    deviceIdInPrefs = SystemInfo.deviceUniqueIdentifier;
                    LoggerSingleton<AppLogger>.Debug("Set deviceIdInPrefs with SystemInfo.deviceUniqueIdentifier: {0}",
                        SystemInfo.deviceUniqueIdentifier);
                    PlayerPrefs.SetString(DEVICE_ID_PREFS_KEY, deviceIdInPrefs);
                    PlayerPrefs.Save();
                    return deviceIdInPrefs;
                }
                else
                {
                    LoggerSingleton<AppLogger>.Debug("Get deviceIdInPrefs: {0}", deviceIdInPrefs);
                    return deviceIdInPrefs;
                }
            }
            else
            {
                LoggerSingleton<AppLogger>.Debug(
                    "Get SystemInfo.deviceUniqueIdentifier: {0}", SystemInfo.deviceUniqueIdentifier);
                return SystemInfo.deviceUniqueIdentifier;
            }
        }

        public static void SetOutterIPAddress(string ipAddress)
        {
            mLastRetrievedOuterIPAddress = ipAddress;
            // The time is stored, but only the address is read back here.
            mLastRetrieveOuterIPAddressTimeSinceStartup = Time.realtimeSinceStartup;
        }

        public static string GetOutterIPAddress()
        {
            return mLastRetrievedOuterIPAddress;
        }
    }
}
