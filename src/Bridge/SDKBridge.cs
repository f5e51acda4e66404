#define FACEBOOK
#define UQPAY
#define SDKBRIDGE_EVENT_SENDER

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Achieve;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.UQPayUtils;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Bridge
{
    public class SDKBridge : MonoBehaviour
    {
        #region MISC
        public const string GAMEOBJECT_NAME = "SDKBridge";
        public const string LOADING_WAIT_FOR_PAY_RESULT = "loading_wait_for_pay_result";

        private static SDKBridge mInstance;
        public static SDKBridge Instance { get { return mInstance; } }

        private string mUserId;
        public string UserId { get { return mUserId; } }

        private string mAccessToken;
        public string AccessToken { get { return mAccessToken; } }

        private string mRegion;
        public string Region { get { return mRegion; } }

        private string mExtInfo;
        public string ExtInfo { get { return mExtInfo; } }

        private string mChannelId;
        public string ChannelId { get { return mChannelId; } }

        private string mChannelAction;
        public string ChannelAction { get { return mChannelAction; } }

        private string mNoticeUrl;
        public string NoticeUrl
        {
            get
            {
                return mNoticeUrl;
            }
            set
            {
                mNoticeUrl = value;
                UQPay.Instance.SetNotifyUrl(mNoticeUrl);
            }
        }

        public Dictionary<string, QueryPrice> PriceDictionary
        {
            get
            {
                return UQPay.Instance.priceDict;
            }
        }

        public bool IsSDKLogin
        {
            get { return UQPay.Instance.IsLogin; }
        }

        public delegate void VoidDelegate();
        public delegate void IntDelegate(int arg);

        private VoidDelegate mOnInitFailed;
        private VoidDelegate mOnInitSuccess;
        private IntDelegate mOnLoginFailed;
        private VoidDelegate mOnLoginSuccess;
        private VoidDelegate mOnLogoutFailed;
        private VoidDelegate mOnLogoutSuccess;
        private VoidDelegate mOnQueryPriceSuccess;
        private VoidDelegate mOnQueryPriceFailed;
        private VoidDelegate mOnPaySuccess;
        private VoidDelegate mOnPayFailed;
        private VoidDelegate mOnPayCanceled;
        private bool mSeventSenderHasInit;

        void Awake()
        {
            if (mInstance != null && mInstance != this)
            {
                DestroyImmediate(gameObject);
                return;
            }

            mInstance = this;
            DontDestroyOnLoad(gameObject);

#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.InitEventSender();
#endif
            InitFacebook();
        }
        void OnApplicationFocus(bool focus)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.InitEventSender();
            SDKBridgeEventSenderUtils.OnApplicationFocus(focus);
#endif
        }

        void OnApplicationQuit()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.InitEventSender();
            SDKBridgeEventSenderUtils.OnApplicationQuit();
#endif
        }

        void OnApplicationPause(bool pause)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.InitEventSender();
            SDKBridgeEventSenderUtils.OnApplicationPause(pause);
#endif
        }

        void OnDestroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
#if SDKBRIDGE_EVENT_SENDER
                SDKBridgeEventSenderUtils.ClearEventSender();
#endif
            }

            mOnInitFailed = null;
            mOnInitSuccess = null;
            mOnLoginFailed = null;
            mOnLoginSuccess = null;
            mOnPaySuccess = null;
            mOnPayFailed = null;
            mOnPayCanceled = null;
        }

        private void InitFacebook()
        {
#if FACEBOOK
            FaceBookBinding.Init();
#endif
        }

        public void BindFacebook(Action onSuccess, Action onFailed)
        {
            FaceBookBinding.BindFacebook(onSuccess, onFailed);
        }

        public void UnbindFacebook(Action onSuccess, Action onFailed)
        {
            FaceBookBinding.UnBindFacebook(onSuccess, onFailed);
        }

        public void RefreshFacebookFriendList()
        {
            FaceBookBinding.RefreshFacebookFriendList();
        }
        #endregion MISC

        #region INIT SDK
        public void Init(VoidDelegate onInitFailed, VoidDelegate onInitSuccess)
        {
            LogInfo("Begin Init");
            mOnInitFailed = onInitFailed;
            mOnInitSuccess = onInitSuccess;

            UQPay.Instance.Init(OnInitFailed, OnInitSuccess);
        }

        private void OnInitSuccess()
        {
            LogInfo("Init Success.");

            if (mOnInitSuccess != null)
            {
                mOnInitSuccess();
            }
        }

        private void OnInitFailed()
        {
            LogWarning("Init Failed.");

            if (mOnInitFailed != null)
            {
                mOnInitFailed();
            }
        }
        #endregion INIT SDK

        #region Login SDK
        public void LoginSDK(IntDelegate onLoginFailed, VoidDelegate onLoginSuccess)
        {
            LogInfo("Begin Login");
            // If alreay login client side. return
            if (IsSDKLogin)
            {
                if (onLoginSuccess != null)
                {
                    onLoginSuccess();
                }
                return;
            }

            OnEventLoginSDKBegin();

            mOnLoginFailed = onLoginFailed;
            mOnLoginSuccess = onLoginSuccess;

            UQPay.Instance.LoginByDeviceToken(OnLoginSDKSuccess, OnLoginSDKFailed);
        }

        private void OnLoginSDKSuccess()
        {
            LogInfo("Login SDK Success.");
            mUserId = UQPay.Instance.userId;
            mRegion = UQPay.Instance.region;
            mExtInfo = UQPay.Instance.extInfo;
            mChannelId = UQPay.Instance.channelId;
            mAccessToken = UQPay.Instance.accessToken;
            mChannelAction = UQPay.Instance.channelAction;

            if (mOnLoginSuccess != null)
            {
                mOnLoginSuccess();
            }

            OnEventLoginSDKSuccess();

            QueryProductPrice(null, null);
        }

        private void OnLoginSDKFailed(int errorCode)
        {
            LogInfo("Login SDK Failed.");

            if (mOnLoginFailed != null)
            {
                mOnLoginFailed(errorCode);
            }

            string description = string.Format("errorCode:{0}", errorCode);
            OnEventLoginSDKFailed(description);
        }

        public void OnSDKSideLogin()
        {
            LogInfo("SDK side Login.");
            // If SDK side login
            Boot.isLogout = false;
        }

        public void BindThirParty(Action<LoginResult> onSuccess, Action onFailed)
        {
            LogInfo("Bind Third Party");
            if (!IsSDKLogin)
            {
                if (onFailed != null)
                {
                    onFailed();
                }
                return;
            }

            Stopwatch stop = new Stopwatch();
            stop.Start();

            UQPay.Instance.BindThirdParty(
                    delegate(LoginResult result)
                    {
                        LogInfo("Login Third Party Success.");
                        stop.Stop();

                        if (!SettingsData.Instance.HasFirstBindThirdPartyAccount)
                        {
                            SettingsData.Instance.HasFirstBindThirdPartyAccount = true;
                            Instance.OnEventFirstBindThirdPartyAccountSuccess(stop.ElapsedMilliseconds);
                            TelnenexAnalysticsEventSender.Instance.SendTuitionStepReportEvent((int)Game.Tuition.TuitionMgr.TuitionStep.BindThirdPartyAccount);
                        }

                        if (onSuccess != null)
                        {
                            onSuccess(result);
                        }
                    },

                    delegate()
                    {
                        LogInfo("Login Third Party Failed.");
                        stop.Stop();
                        
                        if (!SettingsData.Instance.HasFirstBindThirdPartyAccount)
                        {
                            Instance.OnEventFirstBindThirdPartyAccountFailed(stop.ElapsedMilliseconds);
                        }

                        if (onFailed != null)
                        {
                            onFailed();
                        }
                    }
            );
        }

        public void ReplaceDeviceToken(Action onSuccess, Action onFailed = null)
        {
            LogInfo("ReplaceDeviceToken");
            UQPay.Instance.ReplaceDeviceToken(onSuccess, onFailed);
        }

        public void LoginGooglePlus(Action<LoginResult> onSuccess, Action onFailed)
        {
            UQPay.Instance.LoginGooglePlus(
                delegate(LoginResult result)
                {
                    if (onSuccess != null)
                    {
                        onSuccess(result);
                    }
                },
                    
                    delegate()
                    {
                        if (onFailed != null)
                        {
                            onFailed();
                        }
                    }
            );
        }

        public void ReplaceGP2GS(Action<LoginResult> onSuccess, Action onFailed)
        {
            UQPay.Instance.ReplaceGPUqUserId2GSUqUserId(
                delegate(LoginResult result)
                {
                    if (onSuccess != null)
                    {
                        onSuccess(result);
                    }
                },

                    delegate()
                    {
                        if (onFailed != null)
                        {
                            onFailed();
                        }
                    }
            );
        }
        #endregion Login SDK

        #region Logout SDK
        public void Logout(VoidDelegate onSuccess, VoidDelegate onFailed)
        {
            mOnLogoutFailed = onFailed;
            mOnLogoutSuccess = onSuccess;

            UQPay.SubmitchannelData(SubmitTag.Logout);
            UQPay.Instance.Logout(OnLogoutSuccess, OnLogoutFailed);
        }

        public void OnLogoutSuccess()
        {
            LogInfo("Logout success");
            if (mOnLogoutSuccess != null)
            {
                mOnLogoutSuccess();
            }
        }

        public void OnLogoutFailed()
        {
            LogInfo("Logout failed");
            if (mOnLogoutFailed != null)
            {
                mOnLogoutFailed();
            }
        }

        public void OnSDKLogout()
        {
            LogInfo("SDK side Logout.");
            // If SDK side Login, reboot game.
            Boot.isLogout = true;
            if (UQPay.Instance.IsLogin)
            {
                Reboot.RebootGame();
            }
        }
        #endregion Logout SDK

        #region Query Product Price
        public void QueryProductPrice(VoidDelegate onSuccess, VoidDelegate onFailed)
        {
            mOnQueryPriceSuccess = onSuccess;
            mOnQueryPriceFailed = onFailed;

            if (LocalConfiguration.Instance.LoginType == LocalConfiguration.EnumLoginType.BySDK)
            {
                UQPay.Instance.QueryProductsPrice(OnQueryPriceFailed, OnQueryPriceSuccess, ShopData.Instance.ProductIds.ToArray());
            }
            else
            {
                if (mOnQueryPriceFailed != null)
                {
                    mOnQueryPriceFailed();
                }
            }
        }

        private void OnQueryPriceSuccess()
        {
            if (mOnQueryPriceSuccess != null)
            {
                mOnQueryPriceSuccess();
            }
        }

        private void OnQueryPriceFailed()
        {
            if (mOnQueryPriceFailed != null)
            {
                mOnQueryPriceFailed();
            }
        }
        #endregion Query Product Price

        #region Pay For Cash
        private string mCurrentTransId;
        private string mCurrentIAPId;
        private string mCurrentOrderId;

        public string CurrentTransId { get { return mCurrentTransId; } }
        public void Pay(string iapId, string orderId, VoidDelegate onPayFailed, VoidDelegate onPaySuccess, VoidDelegate onPayCanceled)
        {
            IAPShopItem item = ShopData.Instance.GetIAPShopItem(iapId);
            Pay(orderId, item, onPayFailed, onPaySuccess, onPayCanceled);
        }
        public void Pay(string orderId, IAPShopItem item, VoidDelegate onPayFailed, VoidDelegate onPaySuccess, VoidDelegate onPayCanceled)
        {
            LogInfo("Begin Pay");
            if (LocalConfiguration.Instance.LoginType == Utils.LocalConfiguration.EnumLoginType.ByDeviceId)
            {
                if (onPayFailed != null)
                {
                    onPayFailed();
                }
                return;
            }

            mOnPaySuccess = onPaySuccess;
            mOnPayFailed = onPayFailed;
            mOnPayCanceled = onPayCanceled;
            mCurrentIAPId = item.ProductId;
            mCurrentOrderId = orderId;

            Hashtable table = new Hashtable();
            table["product_id"] = item.Id;
            table["product_type"] = (int)item.ItemType;
            table["order_id"] = orderId;

            string dataContent = UtilsJson.JsonEncode(table);
            UQPay.SubmitchannelData(SubmitTag.Pay);
            UILoading.Instance.Show(LOADING_WAIT_FOR_PAY_RESULT, 0f, 30f);
            UQPay.Instance.Pay(
                            ShareData.Instance.LocalPlayer.UqUserId,
                            item.ProductId,
                            string.Empty,
                            MyLocalization.GetString(item.NameKey),
                            dataContent,
                            Convert.ToDouble(item.Cost.RealDollar),
                            OnSDKPaySuccess,
                            OnSDKPayFailed,
                            OnSDKPayCanceled
            );
        }

        private void OnSDKPaySuccess(string msg)
        {
            LogInfo("Pay Succeeded.------> transId ------> " + msg);
            UILoading.Instance.Hide(LOADING_WAIT_FOR_PAY_RESULT);
            mCurrentTransId = msg;
            IAPShopItem item = ShopData.Instance.GetIAPShopItem(mCurrentIAPId);
            UQPay.Instance.TraceEvent(TraceEventTag.PaySuccess, item.ProductId, Convert.ToDouble(item.Cost.RealDollar), "USD", MyLocalization.GetString(item.NameKey), 1);

            if (mOnPaySuccess != null)
            {
                mOnPaySuccess();
            }

            PayData.Instance.QueryOrderInfo(item, Instance.CurrentTransId, mCurrentOrderId, delegate(bool result)
                {
                    if (result)
                    {
                        UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_tips_pay_into_account"), 
                            UnityEngine.Vector3.zero, 
                            UnityEngine.Color.white,
                            true,
                            50,
                            UILabel.Effect.Shadow,
                            0.5f,
                            3f,
                            1f, 300f);
                    }
                }
            );
        }

        private void OnSDKPayFailed()
        {
            LogInfo("Pay Failed.");
            UILoading.Instance.Hide(LOADING_WAIT_FOR_PAY_RESULT);
            IAPShopItem item = ShopData.Instance.GetIAPShopItem(mCurrentIAPId);

            if (mOnPayFailed != null)
            {
                mOnPayFailed();
            }
        }

        private void OnSDKPayCanceled()
        {
            LogInfo("Pay Canceled.");
            UILoading.Instance.Hide(LOADING_WAIT_FOR_PAY_RESULT);
            IAPShopItem item = ShopData.Instance.GetIAPShopItem(mCurrentIAPId);

            if (mOnPayCanceled != null)
            {
                mOnPayCanceled();
            }
        }

        public void OnPayReceived(string transId)
        {
            LogInfo("Pay Received");
            PayData.Instance.StopQueryOrderInfo(CurrentTransId, true);
        }
        #endregion Pay For Cash

        #region EVENT SENDER ONLY---登录流程中的登录按钮、连接游戏服务器、登录游戏服务器事件
        // 用于计算各步骤用时
        private long mBeginLoginTimeStamp;
        private long mBeginLoginSDKTimeStamp;
        private long mBeginLoginGameServerTimeStamp;

        /// <summary>
        /// 点击登录按钮后---事件统计用
        /// </summary>
        public void OnEventLoginBegin()
        {
            mBeginLoginTimeStamp = TimeUtils.GetTimeStamp();
        }

        /// <summary>
        /// 登录游戏SDK成功---事件统计用
        /// </summary>
        public void OnEventLoginSuccess()
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLogin("success", costTimeInMilliseconds);
#endif
            // 发送在线角色事件
            if (ShareData.Instance.LocalPlayer.IsNewUser)
            {
                LoggerSingleton<AppLogger>.Info("====== Is A New User ======");
                UQPay.SubmitchannelData(SubmitTag.CreateRole);
                UQPay.Instance.TraceEvent(TraceEventTag.CreateRoleSuccess);
            }

            UQPay.SubmitchannelData(SubmitTag.Login);
            UQPay.Instance.TraceEvent(TraceEventTag.LoginSuccess);
        }

        /// <summary>
        /// 登录游戏SDK失败---事件统计用
        /// </summary>
        public void OnEventLoginFailed()
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLogin("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 请求登录SDK API后---事件统计用
        /// </summary>
        public void OnEventLoginSDKBegin()
        {
            mBeginLoginSDKTimeStamp = TimeUtils.GetTimeStamp();
        }

        /// <summary>
        /// 请求登录SDK API成功后---事件统计用
        /// </summary>
        public void OnEventLoginSDKSuccess()
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginSDKTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLoginSDK("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 请求登录SDK API失败后---事件统计用
        /// </summary>
        public void OnEventLoginSDKFailed(string failedDescription)
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginSDKTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLoginSDK("failed", costTimeInMilliseconds, failedDescription);
#endif
        }

        /// <summary>
        /// 请求登录SDK API取消后---事件统计用
        /// </summary>
        public void OnEventLoginSDKCanceled()
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginSDKTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLoginSDK("canceled", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 验证登录成功---事件统计用
        /// </summary>
        public void OnEventCheckLoginSuccess()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnCheckLogin("success");
#endif
        }

        /// <summary>
        /// 验证登录失败---事件统计用
        /// </summary>
        public void OnEventCheckLoginFailed(string failedDescription)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnCheckLogin("failed", failedDescription);
#endif
        }

        /// <summary>
        /// 连接登录服务器---事件统计用
        /// </summary>
        public void OnEventConnectGameServerSuccess()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnConnectGameServer("success");
#endif
        }

        /// <summary>
        /// 连接登录服务器失败---事件统计用
        /// </summary>
        public void OnEventConnectGameServerFailed(string failedDescription)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnConnectGameServer("failed", failedDescription);
#endif
        }

        /// <summary>
        /// 登录游戏服务器后---事件统计用
        /// </summary>
        public void OnEventLoginGameServerBegin()
        {
            mBeginLoginGameServerTimeStamp = TimeUtils.GetTimeStamp();
        }

        /// <summary>
        /// 登录游戏服务器成功---事件统计用
        /// </summary>
        public void OnEventLoginGameServerSuccess()
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginGameServerTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLoginGameServer("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 登录游戏服务器失败---事件统计用
        /// </summary>
        public void OnEventLoginGameServerFailed(string failedDescription)
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginGameServerTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLoginGameServer("failed", costTimeInMilliseconds, failedDescription);
#endif
        }
        /// <summary>
        /// 加载小人资源成功---事件统计用
        /// </summary>
        public void OnEventLoadResourceSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLoadResource("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载小人资源失败---事件统计用
        /// </summary>
        public void OnEventLoadResourceFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLoadResource("failed", costTimeInMilliseconds);
#endif
        }
        #endregion EVENT SENDER ONLY---登录流程中的登录按钮、连接游戏服务器、登录游戏服务器事件

        #region EVENT SENDER ONLY---判断是否为新用户
        /// <summary>
        ///  事件统计用，记录新用户加载checklist成功
        /// </summary>
        /// <param name="description">描述，如新用户检测或回归用户更新检测等如何拉取资源checklist，</param>
        /// <param name="costTimeInMilliseconds">耗时--->精确到毫秒</param>
        /// <param name="loadTimes">加载checklist的次数</param>
        public void OnEventFirstChecklistDownloadSuccess(string description, long costTimeInMilliseconds, int loadTimes)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstChecklistDownload("success", description, costTimeInMilliseconds, loadTimes);
#endif
        }

        /// <summary>
        ///  事件统计用，记录新用户加载checklist失败
        /// </summary>
        /// <param name="description">描述，如新用户检测或回归用户更新检测等如何拉取资源checklist，</param>
        /// <param name="costTimeInMilliseconds">耗时--->精确到毫秒</param>
        /// <param name="loadTimes">加载checklist的次数</param>
        public void OnEventFirstChecklistDownloadFailed(string description, long costTimeInMilliseconds, int loadTimes)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstChecklistDownload("failed", description, costTimeInMilliseconds, loadTimes);
#endif
        }

        /// <summary>
        ///  事件统计用，记录新用户加载AssetBundle成功
        /// </summary>
        /// <param name="bundleName">AssetBundle的名字</param>
        /// <param name="description">描述，如新用户检测或回归用户更新检测等如何拉取资源checklist，</param>
        /// <param name="costTimeInMilliseconds">耗时--->精确到毫秒</param>
        public void OnEventFirstAssetBundleDownloadSuccess(string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList = 0, int downloadTimes = 0)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstAssetbundleDownload("success", bundleName, description, costTimeInMilliseconds, assetBundleIndexInDownloadList, downloadTimes);
#endif
        }

        /// <summary>
        ///  事件统计用，记录新用户加载AssetBundle失败
        /// </summary>
        /// <param name="bundleName">AssetBundle的名字</param>
        /// <param name="description">描述，如新用户检测或回归用户更新检测等如何拉取资源checklist，</param>
        /// <param name="costTimeInMilliseconds">耗时--->精确到毫秒</param>
        public void OnEventFirstAssetBundleDownloadFailed(string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList, int downloadTimes)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstAssetbundleDownload("failed", bundleName, description, costTimeInMilliseconds, assetBundleIndexInDownloadList, downloadTimes);
#endif
        }

        /// <summary>
        /// 登录游戏SDK成功---事件统计用
        /// </summary>
        public void OnEventFirstLoginSDKSuccess()
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginSDKTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoginSDK("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 请求登录SDK API失败后---事件统计用
        /// </summary>
        public void OnEventFirstLoginSDKFailed(string failedDescription)
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginSDKTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoginSDK("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 验证登录成功---事件统计用
        /// </summary>
        public void OnEventFirstCheckLoginSuccess()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstCheckLogin("success");
#endif
        }

        /// <summary>
        /// 验证登录失败---事件统计用
        /// </summary>
        public void OnEventFirstCheckLoginFailed(string failedDescription)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstCheckLogin("failed", failedDescription);
#endif
        }

        /// <summary>
        /// 连接登录服务器---事件统计用
        /// </summary>
        public void OnEventFirstConnectGameServerSuccess()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstConnectGameServer("success");
#endif
        }

        /// <summary>
        /// 连接登录服务器失败---事件统计用
        /// </summary>
        public void OnEventFirstConnectGameServerFailed(string failedDescription)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstConnectGameServer("failed", failedDescription);
#endif
        }

        /// <summary>
        /// 登录游戏服务器成功---事件统计用
        /// </summary>
        public void OnEventFirstLoginGameServerSuccess()
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginGameServerTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoginGameServer("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 登录游戏服务器失败---事件统计用
        /// </summary>
        public void OnEventFirstLoginGameServerFailed(string failedDescription)
        {
            int costTimeInMilliseconds = Convert.ToInt32(TimeUtils.GetTimeStamp() - mBeginLoginGameServerTimeStamp);
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoginGameServer("failed", costTimeInMilliseconds, failedDescription);
#endif
        }

        /// <summary>
        /// 加载小人资源成功---事件统计用
        /// </summary>
        public void OnEventFirstLoadResourceSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadResource("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 拉取敌人舰队展示列表成功---事件统计
        /// </summary>
        public void OnEventFirstQueryBattleShipListSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryBattleShipList("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 拉取敌人舰队展示列表失败---事件统计
        /// </summary>
        public void OnEventFirstQueryBattleShipListFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryBattleShipList("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 拉取敌人阵型成功---事件统计
        /// </summary>
        public void OnEventFirstQueryLineupInfoSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryLineupInfo("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 拉取敌人阵型失败---事件统计
        /// </summary>
        public void OnEventFirstQueryLineupInfoFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryLineupInfo("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 拉取捐文件成功---事件统计
        /// </summary>
        public void OnEventFirstQueryDonationInfoSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryDonationInfo("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 拉取捐文件失败---事件统计
        /// </summary>
        public void OnEventFirstQueryDonationInfoFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryDonationInfo("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 绑定第三方账号---事件统计
        /// </summary>
        public void OnEventFirstBindThirdPartyAccountSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstBindThirdPartyAccount("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 绑定第三方账号---事件统计
        /// </summary>
        public void OnEventFirstBindThirdPartyAccountFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstBindThirdPartyAccount("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 查询第三方账号绑定情况---事件统计
        /// </summary>
        public void OnEventFirstQueryThirdPartyUserInfoSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryThirdPartyUserInfo("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 查询第三方账号绑定情况---事件统计
        /// </summary>
        public void OnEventFirstQueryThirdPartyUserInfoFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstQueryThirdPartyUserInfo("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载公共资源成功
        /// </summary>
        public void OnEventFirstLoadCommonResourceSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadCommonResource("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载公共资源失败
        /// </summary>
        public void OnEventFirstLoadCommonResourceFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadCommonResource("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载海水成功
        /// </summary>
        public void OnEventFirstLoadSeaSurfaceInHometownSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadSeaSurfaceInHometown("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载海水失败
        /// </summary>
        public void OnEventFirstLoadSeaSurfaceInHometownFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadSeaSurfaceInHometown("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载功能领航船成功
        /// </summary>
        public void OnEventFirstLoadFunctionShipsSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadFunctionShips("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载功能领航船失败
        /// </summary>
        public void OnEventFirstLoadFunctionShipsFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadFunctionShips("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载战斗船成功
        /// </summary>
        public void OnEventFirstLoadBattleShipsInFormationSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadBattleShipsInFormation("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载战斗船失败
        /// </summary>
        public void OnEventFirstLoadBattleShipsInFormationFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadBattleShipsInFormation("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载主界面UI成功
        /// </summary>
        public void OnEventFirstLoadUITownhudSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadUITownhud("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 加载主界面UI失败
        /// </summary>
        public void OnEventFirstLoadUITownhudFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstLoadUITownhud("failed", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 进入主场景成功
        /// </summary>
        public void OnEventFirstEnterHometownSuccess(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstEnterHometown("success", costTimeInMilliseconds);
#endif
        }

        /// <summary>
        /// 进入主场景失败
        /// </summary>
        public void OnEventFirstEnterHometownFailed(long costTimeInMilliseconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFirstEnterHometown("failed", costTimeInMilliseconds);
#endif
        }
        #endregion EVENT SENDER ONLY---判断是否为新用户

        #region EVENT SENDER ONLY---商店相关
        /// <summary>
        /// 抽奖---事件统计
        /// </summary>
        public void OnEventShopBuyChest(ChestShopItem item, Game.Chest.ChestResult chestResult)
        {
            if (item == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnShopBuyChest(item, chestResult);
#endif
        }
        public void OnEventShopBuyCoin(GoldShopItem item)
        {
            if (item == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnShopBuyCoin(item);
#endif
        }
        public void OnShopBuyBattleShip(BattleShipShopItem item)
        {
            if (item == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnShopBuyBattleShip(item);
#endif
        }
        public void OnEventShopBuyGemBegin(IAPShopItem item, string orderId)
        {
            if (item == null || string.IsNullOrEmpty(orderId))
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnShopBuyGemBegin(item, orderId);
#endif
        }
        /// <summary>
        /// 购买神石---事件统计
        /// </summary>
        public void OnEventShopBuyGemSuccess(IAPShopItem item, string orderId)
        {
            if (string.IsNullOrEmpty(orderId) || item == null)
            {
                return;
            }

#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnShopBuyGemResult("success", item, orderId);
#endif
        }
        public void OnEventShopBuyGemFailed(IAPShopItem item, string orderId)
        {
            if (string.IsNullOrEmpty(orderId) || item == null)
            {
                return;
            }

#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnShopBuyGemResult("failed", item, orderId);
#endif
        }
        public void OnEventShopBuyGemCanceled(IAPShopItem item, string orderId)
        {
            if (string.IsNullOrEmpty(orderId) || item == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnShopBuyGemResult("canceled", item, orderId);
#endif
        }
        /// <summary>
        /// 商店窗口打开---事件统计
        /// </summary>
        public void OnUIMyShopOpen()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnUIMyShopOpenned();
#endif
        }
        /// <summary>
        /// 商店窗口中点击抽奖按钮---事件统计
        /// </summary>
        public void OnUIMyShopChestItemClick(ChestShopItem item)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnUIMyShopChestItemClick(item);
#endif
        }
        /// <summary>
        /// 商店窗口中点击购买金币按钮---事件统计
        /// </summary>
        public void OnUIMyShopGoldItemClick(GoldShopItem item)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnUIMyShopGoldItemClick(item);
#endif
        }
        public void OnUIMyShopIAPItemClick(IAPShopItem item)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnUIMyShopIAPItemClick(item);
#endif
        }
        #endregion EVENT SENDER ONLY---商店相关

        #region EVENT SENDER ONLY---公会相关
        /// <summary>
        /// 加入公会---事件统计
        /// </summary>
        public void OnEventGuildJoin(string guildId)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnGuildOperation("join", guildId);
#endif
        }
        /// <summary>
        /// 退回公会---事件统计
        /// </summary>
        public void OnEventGuildExit(string guildId)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnGuildOperation("exit", guildId);
#endif
        }
        /// <summary>
        /// 创建工会---事件统计
        /// </summary>
        public void OnEventGuildCreate(string guildName, Structs.CostStruct cost)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnGuildOperation("create", null, guildName, cost);
#endif
        }
        /// <summary>
        /// 通过ID搜索公会---事件统计
        /// </summary>
        public void OnEventGuildSearchById(string guildId)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnGuildOperation("search", guildId);
#endif
        }
        #endregion EVENT SENDER ONLY---公会相关

        #region EVENT SENDER ONLY---船只相关
        /// <summary>
        /// 升级母舰---事件统计
        /// </summary>
        public void OnEventMotherShipUpgrade(Game.ShipModels.MotherShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnMotherShipOperation("upgrade", shipModel, cost);
#endif
        }
        /// <summary>
        /// 升级科研船---事件统计
        /// </summary>
        public void OnEventLabShipUpgrade(Game.ShipModels.LabShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLabShipOperation("upgrade", shipModel, cost);
#endif
        }
        /// <summary>
        /// 解锁探索船---事件统计
        /// </summary>
        public void OnEventExplorationShipUnlock(Game.ShipModels.ExplorationShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnExplorationShipOperation("unlock", shipModel, cost);
#endif
        }
        /// <summary>
        /// 制造探索船---事件统计
        /// </summary>
        public void OnEventExplorationShipHire(Game.ShipModels.ExplorationShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnExplorationShipOperation("hire", shipModel, cost);
#endif
        }
        /// <summary>
        /// 探索---事件统计
        /// </summary>
        public void OnEventExplorationShipExplorate(Game.ShipModels.ExplorationShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnExplorationShipOperation("explorate", shipModel, cost);
#endif
        }
        /// <summary>
        /// 探索时加速---事件统计
        /// </summary>
        public void OnEventExplorationShipExplorationSpeedUp(Game.ShipModels.ExplorationShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnExplorationShipOperation("speedup", shipModel, cost);
#endif
        }
        /// <summary>
        /// 从探索船获得抽奖机会---事件统计
        /// </summary>
        public void OnEventExplorationShipOpenBox(Game.ShipModels.ExplorationShipModel shipModel, Game.Chest.ChestResult chestResult)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnExplorationShipOperation("openbox", shipModel, null, chestResult);
#endif
        }
        /// <summary>
        /// 商船收取金币---事件统计
        /// </summary>
        public void OnEventMerchantShipCollected(Game.ShipModels.MerchantShipModel shipModel, int collectCount)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnMerchantShipOperation("collect", shipModel, null, collectCount);
#endif
        }
        /// <summary>
        /// 商船升级---事件统计
        /// </summary>
        public void OnEventMerchantShipUpgrade(Game.ShipModels.MerchantShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnMerchantShipOperation("upgrade", shipModel, cost);
#endif
        }
        /// <summary>
        /// 解锁公会船---事件统计
        /// </summary>
        public void OnEventGuildShipUnlock(Game.ShipModels.GuildShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnGuildShipOperation("unlock", shipModel, cost);
#endif
        }
        /// <summary>
        /// 升级能源船---事件统计
        /// </summary>
        public void OnEventEnergyShipUpgrade(Game.ShipModels.EnergyShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnEnergyShipOperation("upgrade", shipModel, cost);
#endif
        }
        /// <summary>
        /// 升级战船---事件统计
        /// </summary>
        public void OnEventBattleShipUpgrade(Game.ShipModels.BattleShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnBattleShipOperation("upgrade", shipModel, cost);
#endif
        }
        /// <summary>
        /// 战船置换---事件统计
        /// </summary>
        public void OnEventBattleShipExchange(Game.ShipModels.BattleShipModel shipModel, Structs.CostStruct cost)
        {
            if (shipModel == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnBattleShipOperation("exchange", shipModel, cost);
#endif
        }
        #endregion EVENT SENDER ONLY---船只相关

        #region EVENT SENDER ONLY---阵型相关
        /// <summary>
        /// 阵型随机更新---事件统计
        /// </summary>
        public void OnEventLineUpRandom()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLinUpOperation("random");
#endif
        }
        /// <summary>
        /// 阵型保存---事件统计
        /// </summary>
        public void OnEventLineUpSave()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLinUpOperation("save");
#endif
        }
        #endregion EVENT SENDER ONLY---阵型相关

        #region EVENT SENDER ONLY---日常任务相关
        /// <summary>
        /// 领取日常任务奖励---事件统计
        /// </summary>
        public void OnEventDailyTaskAwardReceived(MissionItem item)
        {
            if (item == null)
            {
                return;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnDailyTaskOperation("receive", item);
#endif
        }
        #endregion EVENT SENDER ONLY---日常任务相关

        #region EVENT SENDER ONLY---成就表相关
        /// <summary>
        /// 领取成就奖励---事件统计
        /// </summary>
        public void OnEventAchievementAwardReceived(AchievementItem item, int sectionId)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnAchievementOperation("receive", item, sectionId);
#endif
        }
        #endregion EVENT SENDER ONLY---成就表相关

        #region EVENT SENDER ONLY---好友相关
        /// <summary>
        /// 接受好友申请---事件统计
        /// </summary>
        public void OnEventFriendApplyAccept(int friendUin)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFriendOperation("accept", friendUin);
#endif
        }
        /// <summary>
        /// 拒绝好友申请---事件统计
        /// </summary>
        public void OnEventFriendApplyRefused(int friendUin)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFriendOperation("refuse", friendUin);
#endif
        }
        /// <summary>
        /// 申请成为好友---事件统计
        /// </summary>
        public void OnEventFriendApply(int friendUin)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFriendOperation("apply", friendUin);
#endif
        }
        /// <summary>
        /// 解除好友关系---事件统计
        /// </summary>
        public void OnEventFriendDelete(int friendUin)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnFriendOperation("delete", friendUin);
#endif
        }
        #endregion EVENT SENDER ONLY---好友相关

        #region EVENT SENDER ONLY---播放相关
        /// <summary>
        /// 录像播放---事件统计
        /// </summary>
        public void OnEventPlaybackPlay(string battleId, int viewUin)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnPlaybackOperation("play", battleId, viewUin);
#endif
        }
        /// <summary>
        /// 录像重播---事件统计
        /// </summary>
        public void OnEventPlaybackReplay(string battleId, int viewUin)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnPlaybackOperation("replay", battleId, viewUin);
#endif
        }
        #endregion EVENT SENDER ONLY---播放相关

        #region EVENT SENDER ONLY---特技相关
        /// <summary>
        /// 特技解开---事件统计
        /// </summary>
        public void OnEventSpellSkillUnlcok(Structs.SkillProtype protype, Structs.CostStruct cost)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnSpellSkillOpeartion("unlock", protype, cost);
#endif
        }
        /// <summary>
        /// 特技升级---事件统计
        /// </summary>
        public void OnEventSpellSkillUpgrade(Structs.SkillProtype protype, Structs.CostStruct cost)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnSpellSkillOpeartion("upgrade", protype, cost);
#endif
        }
        #endregion EVENT SENDER ONLY---特技相关

        #region EVENT SENDER ONLY---玩家操作相关
        /// <summary>
        /// 玩家修改名字---事件统计
        /// </summary>
        public void OnEventChangePlayerName(string nameBefore, string nameAfter, Structs.CostStruct cost)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnChangePlayerName(nameBefore, nameAfter, cost);
#endif
        }
        #endregion EVENT SENDER ONLY---玩家操作相关

        #region EVENT SENDER ONLY---战斗类相关
        /// <summary>
        /// PVP与好友切磋战斗---开始---事件统计
        /// </summary>
        public void OnEventBattleBegin(Structs.BattleType type, int rivalUin)
        {
            string typeStr = string.Empty;
            switch (type)
            {
                case Structs.BattleType.Friend:
                    typeStr = "friend";
                    break;
                case Structs.BattleType.PVP:
                    typeStr = "pvp";
                    break;
                default:
                    break;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnBattleBegin(typeStr, rivalUin);
#endif
        }
        /// <summary>
        /// PVP与好友切磋战斗---胜利---事件统计
        /// </summary>
        public void OnEventBattleSuccess(Structs.BattleType type, int winnerUin, int timeCost)
        {
            string typeStr = string.Empty;
            switch (type)
            {
                case Structs.BattleType.Friend:
                    typeStr = "friend";
                    break;
                case Structs.BattleType.PVP:
                    typeStr = "pvp";
                    break;
                default:
                    break;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnBattleEnd(typeStr, "success", winnerUin, timeCost);
#endif
        }
        public void OnEventBattleFailed(Structs.BattleType type, int winnerUin, int timeCost)
        {
            string typeStr = string.Empty;
            switch (type)
            {
                case Structs.BattleType.Friend:
                    typeStr = "friend";
                    break;
                case Structs.BattleType.PVP:
                    typeStr = "pvp";
                    break;
                default:
                    break;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnBattleEnd(typeStr, "failed", winnerUin, timeCost);
#endif
        }
        public void OnEventBattleTied(Structs.BattleType type, int timeCost)
        {
            string typeStr = string.Empty;
            switch (type)
            {
                case Structs.BattleType.Friend:
                    typeStr = "friend";
                    break;
                case Structs.BattleType.PVP:
                    typeStr = "pvp";
                    break;
                default:
                    break;
            }
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnBattleEnd(typeStr, "tied", 0, timeCost);
#endif
        }
        #endregion EVENT SENDER ONLY---战斗类相关

        #region EVENT SENDER ONLY---新手引导相关
        /// <summary>
        /// 新手引导---全部完成---事件统计
        /// </summary>
        public void OnEventAllTuitionDone()
        {
            UQPay.Instance.TraceEvent(TraceEventTag.GuildFinished);
        }
        /// <summary>
        /// 某个新手引导环节---完成---事件统计
        /// </summary>
        public void OnEventTuitionDone(string tuitionKey, long tuitionCostTimeInSeconds)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionDone(tuitionKey, tuitionCostTimeInSeconds);
#endif
        }
        public void OnEventTuitionSplashBattleBehavior(int step, string stepName)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionSplashBattleBehavior(step, stepName);
#endif
        }
        public void OnEventTuitionSecondBattleBehavior(int step, string stepName)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionSecondBattleBehavior(step, stepName);
#endif
        }
        public void OnEventTuitionSecondBattleWin(int roundCount, float timeCost)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionSecondBattleWin(roundCount, timeCost);
#endif
        }
        public void OnEventTuitionLeagueUpgradeBehavior(int step, string stepName)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionLeagueUpgradeBehavior(step, stepName);
#endif
        }
        public void OnEventTuitionOpenBoxBehavior(int step, string stepName)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionOpenBoxBehavior(step, stepName);
#endif
        }
        public void OnEventTuitionBattleShipTakeupBehavior(int step, string stepName)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionBattleShipTakeupBehavior(step, stepName);
#endif
        }
        public void OnEventTuitionThirdBattleBehavior(int step, string stepName)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionThirdBattleBehavior(step, stepName);
#endif
        }
        public void OnEventTuitionMainQuestBehavior(int step, string stepName)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnTuitionMainQuestBehavior(step, stepName);
#endif
        }
        #endregion EVENT SENDER ONLY---新手引导相关

        #region EVENT SENDER ONLY---联盟等级相关
        /// <summary>
        /// 联盟等级上升---事件统计
        /// </summary>
        public void OnEventLeagueLevelUp(int levelBefore, int levelAfter)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLeagueOperation("up", levelBefore, levelAfter);
#endif
        }
        /// <summary>
        /// 联盟等级下降---事件统计
        /// </summary>
        public void OnEventLeagueLeveDown(int levelBefore, int levelAfter)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnLeagueOperation("down", levelBefore, levelAfter);
#endif
        }
        #endregion EVENT SENDER ONLY---联盟等级相关

        #region EVENT SENDER ONLY---聊天相关
        /// <summary>
        /// 进入世界聊天窗口---事件统计
        /// </summary>
        public void OnEventEnterChatWorldChannel()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnEnterChat("world");
#endif
        }
        /// <summary>
        /// 进入公会聊天窗口---事件统计
        /// </summary>
        public void OnEventEnterChatGuildChannel()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnEnterChat("guild");
#endif
        }
        #endregion EVENT SENDER ONLY---聊天相关

        #region EVENT SENDER ONLY---玩家升级
        /// <summary>
        /// 玩家等级上升---事件统计
        /// </summary>
        public void OnEventPlayerLevelUp(int levelBefore)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnPlayerLevelUp(ShareData.Instance.LocalPlayer, levelBefore);
#endif
            UQPay.Instance.TraceEvent(TraceEventTag.LevelUp);
            UQPay.SubmitchannelData(SubmitTag.LevelUp);
        }
        #endregion EVENT SENDER ONLY---玩家升级

        #region EVNET SENDER ONLY---网络相关
        /// <summary>
        /// 网络超时---事件统计
        /// </summary>
        public void OnNetonTimeout(NetonTalk talk)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnNetworkOperation("timeout");
#endif
        }
        /// <summary>
        /// 网络断开---事件统计
        /// </summary>
        public void OnNetonDisconnect(NetonConfig.DisconnectReason disconnectReason)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnNetworkOperation("disconnect");
#endif
        }
        /// <summary>
        /// 网络自动重连---事件统计
        /// </summary>
        public void OnNetonAutoReconnect(int autoReconnectTimes)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnNetworkOperation("auto_reconnect");
#endif
        }
        /// <summary>
        /// 网络手动重连---事件统计
        /// </summary>
        public void OnNetonManualReconnect()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnNetworkOperation("manual_reconnect");
#endif
        }
        /// <summary>
        /// 网络连接不上---事件统计
        /// </summary>
        public void OnNetonConnectFailed()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnNetworkOperation("connect_failed");
#endif
        }
        #endregion EVNET SENDER ONLY---网络相关

        #region EVENT SENDER ONLY---重启游戏
        public void OnEventRebootGame()
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnRebootGame();
#endif
        }
        #endregion EVENT SENDER ONLY---重启游戏

        #region EVENT SENDER ONLY---异常
        /// <summary>
        /// C#端的异常---事件统计
        /// </summary>
        public void OnEventException(string condition, string stackTrace)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnException(condition, stackTrace);
#endif
        }
        #endregion EVENT SENDER ONLY---异常

        #region EVENT SENDER ONLY---ASSETBUNDLE
        /// <summary>
        /// 加载Assetbundle失败后---事件统计用
        /// </summary>
        /// <param name="bundleName">AssetBundle的名字</param>
        /// <param name="description">描述，如新用户检测或回归用户更新检测等如何拉取资源checklist，</param>
        /// <param name="costTimeInMilliseconds">耗时--->精确到毫秒</param>
        public void OnEventAssetBundleDownloadFailed(string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList, int downloadTimes)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnAssetbundleDownload("failed", bundleName, description, costTimeInMilliseconds, assetBundleIndexInDownloadList, downloadTimes);
#endif
        }

        /// <summary>
        /// 加载Assetbundle成功后---事件统计用
        /// </summary>
        public void OnEventAssetBundleDownloadSuccess(string bundleName, string description, long costTimeInMilliseconds, int assetBundleIndexInDownloadList = 0, int downloadTimes = 0)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnAssetbundleDownload("success", bundleName, description, costTimeInMilliseconds, assetBundleIndexInDownloadList, downloadTimes);
#endif
        }

        /// <summary>
        /// 加载Checklist失败后---事件统计用
        /// </summary>
        /// <param name="description">描述，如新用户检测或回归用户更新检测等如何拉取资源checklist，</param>
        /// <param name="costTimeInMilliseconds">耗时--->精确到毫秒</param>
        /// <param name="loadTimes">加载checklist的次数</param>
        public void OnEventChecklistDownloadFailed(string description, long costTimeInMilliseconds, int loadTimes)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnChecklistDownload("failed", description, costTimeInMilliseconds, loadTimes);
#endif
        }

        /// <summary>
        /// 加载Checklist成功后---事件统计用
        /// </summary>
        /// <param name="description">描述，如新用户检测或回归用户更新检测等如何拉取资源checklist，</param>
        /// <param name="costTimeInMilliseconds">耗时--->精确到毫秒</param>
        /// <param name="loadTimes">加载checklist的次数</param>
        public void OnEventChecklistDownloadSuccess(string description, long costTimeInMilliseconds, int loadTimes)
        {
#if SDKBRIDGE_EVENT_SENDER
            SDKBridgeEventSenderUtils.OnChecklistDownload("success", description, costTimeInMilliseconds, loadTimes);
#endif
        }
        #endregion EVENT SENDER ONLY---ASSETBUNDLE

        #region[Log]
        private void LogInfo(string format, params object[] args)
        {
            string info = string.Format("========== SDKBridge(Info) ==========\n{0}", format);
            LoggerSingleton<AppLogger>.Info(info, args);
        }

        private void LogWarning(string format, params object[] args)
        {
            string warning = string.Format("========== SDKBridge(Warning) ==========\n{0}", format);
            LoggerSingleton<AppLogger>.Warn(warning, args);
        }

        private void LogError(string format, params object[] args)
        {
            string error = string.Format("========== SDKBridge(Error) ==========\n{0}", format);
            LoggerSingleton<AppLogger>.Error(error, args);
        }
        #endregion
    }
}
