/*
 * Wraps a payment and account layer (reached through IUQPay.Instance) behind one persistent Unity
 * component, and turns its replies into the caller's callbacks. Each public request first checks
 * the IsInit/IsLogin flags where it requires them, stores the caller's success and failure
 * delegates in fields, and then forwards the request to IUQPay. Replies come back through the
 * private handlers, either directly or through TaiqiCallback, which decodes an "act"-coded JSON
 * message and dispatches it. Those handlers update mIsInit, mIsLogin, mIsQueried, the login fields
 * and priceDict, then invoke whichever delegates are stored. Init must succeed before login, and
 * login must succeed before price queries and logout.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

namespace Telnenex.SailCraft.UQPayUtils
{
    using Telnenex.SailCraft.Utils;

    /// <summary>
    /// Only one live instance is kept in the static mInstance. Each kind of request keeps one
    /// pending set of callbacks, so a second call of the same kind before its reply replaces the
    /// first caller's delegates.
    /// </summary>
    public class UQPay : MonoBehaviour
    {
        #region Singleton

        private static UQPay mInstance = null;

        /// <summary>
        /// Lazily resolves the component. It reuses a GameObject named "SDKBridge" if one exists;
        /// otherwise it creates an unnamed GameObject and marks it DontDestroyOnLoad. A GameObject
        /// found by name is not marked by this getter. AddComponent runs Awake at once, which sets
        /// mInstance to the new component while it is still null here.
        /// </summary>
        public static UQPay Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject obj = GameObject.Find("SDKBridge");
                    if (obj == null)
                    {
                        obj = new GameObject();
                        DontDestroyOnLoad(obj);
                    }

                    mInstance = obj.GetComponent<UQPay>();
                    if (mInstance == null)
                    {
                        mInstance = obj.AddComponent<UQPay>();
                    }
                }
                return mInstance;
            }
        }

        #endregion Singleton

        #region Field

        /// <summary>
        /// userId and the five fields below are overwritten only by a successful OnLogin. Each key
        /// missing from the reply keeps the field's previous value, so channelAction stays "UQ"
        /// until a reply supplies one.
        /// </summary>
        [HideInInspector]
        public string userId;

        [HideInInspector]
        public string accessToken;

        [HideInInspector]
        public string channelId = string.Empty;

        [HideInInspector]
        public string channelAction = "UQ";

        [HideInInspector]
        public string region;

        [HideInInspector]
        public string extInfo;

        /// <summary>
        /// Set only by the reply handlers. mIsInit gates most requests, and mIsLogin gates Logout
        /// and QueryProductsPrice.
        /// </summary>
        private bool mIsInit;
        private bool mIsLogin;
        private bool mIsQueried;

        /// <summary>
        /// Callers of each request fill these pending-callback slots, and the matching handler
        /// invokes them. Each slot is null-checked before use.
        /// </summary>
        private StringDelegate mOnReceiveException;
        private TwoStringDelegate mOnReceiveChannelInfo;

        private VoidDelegate mOnLogoutFailed;
        private VoidDelegate mOnLogoutSuccess;

        private StringDelegate mOnPaySuccess;
        private VoidDelegate mOnPayFailed;
        private VoidDelegate mOnPayCancel;

        private VoidDelegate mOnLoginSuccess;
        private IntDelegate mOnLoginFailed;

        // UI回调管理
        private VoidDelegate mOnInitFailed;

        private VoidDelegate mOnInitSuccess;
        private VoidDelegate mOnQueryFailed;
        private VoidDelegate mOnQuerySuccess;
        private LoginResultDelegate mOnBindThirdPartySuccess;
        private VoidDelegate mOnBindThirdPartyFailed;
        private LoginResultDelegate mOnLoginGooglePlusSuccess;
        private VoidDelegate mOnLoginGooglePlusFailed;
        private LoginResultDelegate mOnReplaceGP2GSSuccess;
        private VoidDelegate mOnReplaceGP2GSFailed;
        private System.Action mOnReplaceTokenSuccess;
        private System.Action mOnReplaceTokenFailed;

        /// <summary>
        /// Cached prices keyed by product id. OnGetPriceResponse clears and refills it, while
        /// TaiqiCallback act 6 only adds to it.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Bridge.QueryPrice> priceDict = new System.Collections.Generic.Dictionary<string, Bridge.QueryPrice>();

        public bool IsInit { get { return mIsInit; } }
        public bool IsLogin { get { return mIsLogin; } }
        public bool IsQueried { get { return mIsQueried; } }

        #endregion Field

        #region Unity

        /// <summary>
        /// A second UQPay added while another is registered removes only that component, not its
        /// GameObject, so the registered instance stays the singleton.
        /// </summary>
        private void Awake()
        {
            if (mInstance != null && mInstance != this)
            {
                Destroy(this);
            }
            else
            {
                mInstance = this;
            }
        }

        /// <summary>
        /// Clearing the static lets the next Instance access find or create a fresh component
        /// instead of returning a destroyed one.
        /// </summary>
        private void OnDestroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        #endregion Unity

        #region Public

        /// <summary>
        /// Because of Conditional("UQPAY"), calls to this and the other marked methods are removed
        /// from callers compiled without that symbol, and then no callback of theirs ever fires.
        /// </summary>
        [Conditional("UQPAY")]
        public void Init(VoidDelegate onInitFailed, VoidDelegate onInitSuccess)
        {
            // When already initialised, the success callback fires immediately and nothing is
            // re-registered or re-sent.
            if (IsInit)
            {
                LogInfo("UQPay is already initialized.");
                if (onInitSuccess != null)
                {
                    onInitSuccess();
                }
                return;
            }

            UQPayConfig.PrintCurrentConfiguration();
            mOnInitFailed = onInitFailed;
            mOnInitSuccess = onInitSuccess;
            // The result can arrive through the "OnUQPayInit" notification, and TaiqiCallback act
            // 1 also calls the same handler directly.
            global::Telnenex.SailCraft.Notification.NotificationCenter.GetInstance().AddObsever("OnUQPayInit", OnUQPayInit);

            bool isOverseas = false;
            if (UQPayConfig.Instance.USDKEnviroment == USDKEnviroment.CNFormal ||
                UQPayConfig.Instance.USDKEnviroment == USDKEnviroment.OverseasFormal)
            {
                isOverseas = false;
            }

            // The SDK logging flag comes from the client configuration, and the product id list
            // from the shop data, converted to an array.
            IUQPay.Instance.Init(
           isOverseas,
           global::Telnenex.SailCraft.Utils.LocalConfiguration.Instance.CurrentClientConfig.sdkLogEnabled,
           global::Telnenex.SailCraft.Game.Shop.ShopData.Instance.ProductIds.ToArray()
            );
        }

        [Conditional("UQPAY")]
        public void Login(VoidDelegate onLoginSuccess, IntDelegate onLoginFailed)
        {
            // Without initialisation the failure callback receives code 0, the same value OnLogin
            // uses when a failure reply carries no "code".
            if (!IsInit)
            {
                LogInfo("You should initialize UQPay first.");
                if (onLoginFailed != null)
                {
                    onLoginFailed(0);
                }
                return;
            }
            // The reply is expected through OnLogin, which reads these two slots. LoginGooglePlus
            // below fills different slots, even though it calls the same IUQPay method.
            mOnLoginSuccess = onLoginSuccess;
            mOnLoginFailed = onLoginFailed;

            IUQPay.Instance.LoginGooglePlus();
        }

        [Conditional("UQPAY")]
        public void LoginByDeviceToken(VoidDelegate onLoginSuccess, IntDelegate onLoginFailed)
        {
            if (!IsInit)
            {
                LogInfo("You should initialize UQPay first.");
                if (onLoginFailed != null)
                {
                    onLoginFailed(0);
                }
                return;
            }
            mOnLoginSuccess = onLoginSuccess;
            mOnLoginFailed = onLoginFailed;

            IUQPay.Instance.LoginByDeviceToken();
        }

        [Conditional("UQPAY")]
        public void BindThirdParty(LoginResultDelegate onSuccess, VoidDelegate onFailed)
        {
            // Unlike Login, this and the next three requests do not check IsInit. The result
            // reaches the caller only through the handler that reads these slots,
            // OnThirdPartyLogin for this one.
            mOnBindThirdPartySuccess = onSuccess;
            mOnBindThirdPartyFailed = onFailed;

            IUQPay.Instance.BindThirdParty();
        }

        [Conditional("UQPAY")]
        public void ReplaceDeviceToken(System.Action onSuccess, System.Action onFailed)
        {
            // Plain System.Action callbacks, invoked by OnReplaceDeviceToken according to its
            // "ret" value.
            mOnReplaceTokenSuccess = onSuccess;
            mOnReplaceTokenFailed = onFailed;

            IUQPay.Instance.ReplaceDeviceToken();
        }

        [Conditional("UQPAY")]
        public void LoginGooglePlus(LoginResultDelegate onSuccess, VoidDelegate onFailed)
        {
            // Filled for OnLoginGooglePlus, which passes a LoginResult without changing the stored
            // login fields.
            mOnLoginGooglePlusSuccess = onSuccess;
            mOnLoginGooglePlusFailed = onFailed;

            IUQPay.Instance.LoginGooglePlus();
        }

        [Conditional("UQPAY")]
        public void ReplaceGPUqUserId2GSUqUserId(LoginResultDelegate onSuccess, VoidDelegate onFailed)
        {
            mOnReplaceGP2GSSuccess = onSuccess;
            mOnReplaceGP2GSFailed = onFailed;

            IUQPay.Instance.ReplaceGPUqUserId2GSUqUserId();
        }

        [Conditional("UQPAY")]
        public void Logout(VoidDelegate onLogoutSuccess, VoidDelegate onLogoutFailed)
        {
            // Both checks report failure through the same callback, so the caller cannot tell a
            // missing init from a missing login.
            if (!IsInit)
            {
                LogInfo("You should initialize UQPay first.");
                if (onLogoutFailed != null)
                {
                    onLogoutFailed();
                }
                return;
            }

            if (!IsLogin)
            {
                LogInfo("You should login first.");
                if (onLogoutFailed != null)
                {
                    onLogoutFailed();
                }
                return;
            }

            // OnLogOut clears mIsLogin only when the reply is "0".
            mOnLogoutSuccess = onLogoutSuccess;
            mOnLogoutFailed = onLogoutFailed;

            IUQPay.Instance.Logout();
        }

        [Conditional("UQPAY")]
        public void SetNotifyUrl(string notifyUrl)
        {
            // Before initialisation the URL is dropped, and only a log line records it.
            if (!IsInit)
            {
                LogInfo("You should initialize UQPay first.");
                return;
            }

            IUQPay.Instance.SetNotifyUrl(notifyUrl);
        }


        [Conditional("UQPAY")]
        public void Pay(string userId, string productId, string priceDesc, string productName, string markMsg, double amount, StringDelegate onPaySuccess, VoidDelegate onPayFailed, VoidDelegate onPayCancel)
        {
            if (!IsInit)
            {
                LogInfo("You should initialize UQPay first.");
                if (onPayFailed != null)
                {
                    onPayFailed();
                }
                return;
            }
            LogInfo("UQPay");
            // OnPaySuccess passes the reply text through to mOnPaySuccess, while the failure and
            // cancel callbacks take no arguments.
            mOnPaySuccess = onPaySuccess;
            mOnPayFailed = onPayFailed;
            mOnPayCancel = onPayCancel;

            IUQPay.Instance.Pay(userId, productId, priceDesc, productName, markMsg, amount);
        }

        [Conditional("UQPAY")]
        public void SubmitChannelData(SubmitTag tag, string roleId, string roleName, string roleLevel, string zoneId, string zoneName, string balance, string partyName, string vipLevel, string roleCreateTime)
        {
            if (!IsInit)
            {
                LogInfo("You should initialize UQPay first.");
                return;
            }
            LogInfo(string.Format("SubmitChannelData----tag:{0}---roleId:{1}---roleName:{2}---roleLevel:{3}", tag, roleId, roleName, roleLevel));
            // The enum tag is passed on as its integer value. All other values are passed as
            // strings.
            IUQPay.Instance.SubmitChannelData((int)tag, roleId, roleName, roleLevel, zoneId, zoneName, balance, partyName, vipLevel, roleCreateTime);
        }

        [Conditional("UQPAY")]
        public void TraceEvent(TraceEventTag tag, string productId = "", double price = 0, string currency = "", string itemName = "", int itemNum = 0)
        {
            if (!IsInit)
            {
                LogInfo("You should initialize UQPay first.");
                return;
            }
            // LevelUp events are forwarded only at these player levels. For example, level 4
            // returns here, while level 5 continues to the Facebook call and TrackEvent.
            if (tag == TraceEventTag.LevelUp) {
                switch (global::Telnenex.SailCraft.Game.Common.ShareData.Instance.LocalPlayer.Level)
                {
                    case 3:
                    case 5:
                    case 8:
                    case 10:
                    case 12:
                    case 15:
                    case 20:
                        break;
                    default:
                        return;
                }
            }
            // PaySuccess goes only to Facebook and returns before TrackEvent. The other four
            // listed tags go to both, and any tag not listed is dropped here with nothing sent.
            switch (tag) {
                case TraceEventTag.PaySuccess:
                    {
                        // The double price is narrowed to float for the Facebook purchase call.
                        global::Telnenex.SailCraft.Bridge.FacebookUtils.Instance.OnPurchased(itemName, Convert.ToSingle(price), currency);
                    } return;
                case TraceEventTag.CreateRoleSuccess:
                    {
                        global::Telnenex.SailCraft.Bridge.FacebookUtils.Instance.OnCreateRole();
                    } break;
                case TraceEventTag.GuildFinished:
                    {
                        global::Telnenex.SailCraft.Bridge.FacebookUtils.Instance.OnGuildFinished();
                    } break;
                case TraceEventTag.LevelUp:
                    {
                        global::Telnenex.SailCraft.Bridge.FacebookUtils.Instance.OnPlayerLevelUp();
                    } break;
                case TraceEventTag.LoginSuccess:
                    {
                        global::Telnenex.SailCraft.Bridge.FacebookUtils.Instance.OnLogin();
                    } break;
                default:
                    return;
            }
            LogInfo(string.Format("TraceEvent----tag:{0}", tag));
            IUQPay.Instance.TrackEvent((int)tag, productId, price, currency, itemName, itemNum);
        }

        [Conditional("UQPAY")]
        public void QueryProductsPrice(VoidDelegate onQueryFailed, VoidDelegate onQuerySuccess, params string[] productIds)
        {
            // Failures are reported before the callbacks are stored, so they leave any earlier
            // pending query callbacks in place.
            if (!IsInit)
            {
                LogWarning("You should initialize UQPay first.");
                if (onQueryFailed != null)
                {
                    onQueryFailed();
                }
                return;
            }

            if (!IsLogin)
            {
                LogWarning("You should login first.");
                if (onQueryFailed != null)
                {
                    onQueryFailed();
                }
                return;
            }

            LogInfo("QueryProductsPrice.");
            // The callbacks are stored before the cache check, so the already-queried path also
            // leaves these as the pending query callbacks.
            mOnQueryFailed = onQueryFailed;
            mOnQuerySuccess = onQuerySuccess;

            // Once a query has succeeded, later calls answer from priceDict without contacting
            // IUQPay. Any productIds passed in are ignored then, even ids that are not cached.
            if (IsQueried)
            {
                LogInfo("Query has already been done.");
                if (mOnQuerySuccess != null)
                {
                    mOnQuerySuccess();
                }
            }
            else
            {
                // The reply handled by OnGetPriceResponse fires the stored query callbacks and
                // sets mIsQueried.
                IUQPay.Instance.GetGooglePrice(productIds);
            }
        }

        [Conditional("UQPAY")]
        public void OpenCS()
        {
            // These three forwarders perform no init or login check.
            IUQPay.Instance.OpenCS();
        }

        [Conditional("UQPAY")]
        public void OpenFAQs()
        {
            IUQPay.Instance.OpenFAQs();
        }

        [Conditional("UQPAY")]
        public void OpenArtificialCS()
        {
            IUQPay.Instance.OpenArtificialCS();
        }

        /// <summary>
        /// 提交渠道数据
        /// </summary>
        [Conditional("UQPAY")]
        public static void SubmitchannelData(SubmitTag tag)
        {
            // With no local player, nothing is submitted.
            var local = Game.Common.ShareData.Instance.LocalPlayer;
            if (local == null)
            {
                return;
            }

            string partyName = string.Empty;
            if (local.MyGuild != null && !string.IsNullOrEmpty(local.MyGuild.guildName))
            {
                partyName = local.MyGuild.guildName;
            }
            
            // The zone id and zone name are fixed, the balance sent is the player's gem count, and
            // the VIP level is always empty. The call goes through Instance, so it is still
            // dropped when UQPay is not initialised.
            string zoneId = "1";
            UQPay.Instance.SubmitChannelData(tag, local.UqUserId, local.Name, local.Level.ToString(), zoneId, "OnlyOne", local.Gem.ToString(), partyName, string.Empty, local.RegisterTime.ToString());
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Decodes a JSON object whose "act" integer selects the event, "re" carries the result and
        /// "ext" the payload. A message that does not decode to a Hashtable, or an act code other
        /// than 1, 2, 3, 4, 6 or 7, is ignored.
        /// </summary>
        private void TaiqiCallback(string msg)
        {
            LogInfo("TaiqiCallback");
            Hashtable table = UtilsJson.JsonDecode(msg) as Hashtable;
            if (table != null)
            {
                int code = Utils.LoadInt(table, "act");
                switch (code)
                {
                    case 1:
                        {
                            bool result = Utils.LoadBool(table, "re");
                            if (result)
                            {
                                // Passes a bool first argument, which is the only element
                                // OnUQPayInit reads.
                                OnUQPayInit(true, string.Empty);
                            }
                            else
                            {
                                OnUQPayInit(false, string.Empty);   
                            }
                        } break;
                    // Act 2 is a login result. It is rewritten into the {"ret", "data"} shape that
                    // OnLogin parses. "uid", "utk", "cei", "cid" and "cat" become userId, token,
                    // extInfo, channelId and channelAction, and region is always empty.
                    case 2:
                        {
                            bool result = Utils.LoadBool(table, "re");
                            if (result){
                                Hashtable extTable = Utils.LoadHashtable(table, "ext");
                                string catName = Utils.LoadString(extTable, "cat");
                                string userID = Utils.LoadString(extTable, "uid");
                                string token = Utils.LoadString(extTable, "utk");
                                string timeStr = Utils.LoadString(extTable, "cei");
                                string channelId = Utils.LoadString(extTable, "cid");
                                var loginMsg = string.Format("{{\"ret\":0,\"data\":{{\"userId\":\"{0}\",\"token\":\"{1}\",\"region\":\"{2}\",\"extInfo\":\"{3}\",\"channelId\":\"{4}\",\"channelAction\":\"{5}\"}}}}", userID, token, string.Empty, timeStr, channelId, catName); 
                                OnLogin(loginMsg);
                            }else{
                                // On failure the error code is passed through. For example, ext
                                // {"code":5} becomes {"ret":-1, "code":5, ...}, so OnLogin takes
                                // its failure branch and calls mOnLoginFailed(5).
                                Hashtable extTable = Utils.LoadHashtable(table, "ext");
                                var errorCode = Utils.LoadInt(extTable, "code");
                                var errorMsg = Utils.LoadString(extTable, "msg");
                                var loginMsg = string.Format("{{\"ret\":-1, \"code\":{0}, \"msg\":\"{1}\"}}", errorCode, errorMsg);
                                OnLogin(loginMsg);
                            }
                        }break;
                    case 3:
                        {
                            bool result = Utils.LoadBool(table, "re");
                            // A false result maps to "-1", which OnLogOut treats through its
                            // default branch as a failure.
                            OnLogOut(result?"0":"-1");
                        } break;
                    case 4:
                        {
                            // The pay state is read as an integer: 0 means failed (the ext text is
                            // not forwarded), 1 means success and 2 means cancel. Any other value
                            // fires no callback.
                            var payState = Utils.LoadInt(table, "re");
                            var param = Utils.LoadString(table, "ext");
                            switch (payState) {
                                case 0:
                                    OnPayFailed(string.Empty);
                                break;
                                case 1:
                                    OnPaySuccess(param);
                                break;
                                case 2:
                                    OnPayCancel(param);
                                break;
                            }
                        } break;
                    case 6:
                        {
                            // Act 6 carries prices. A "re" value of 1 marks the query done and
                            // fills priceDict; any other value changes nothing.
                            var re = Utils.LoadInt(table, "re");
                            if (re == 1)
                            {
                                mIsQueried = true;
                                ArrayList list = Utils.LoadArrayList(table, "ext");
                                // priceDict is not cleared first, so a product id already present
                                // makes Dictionary.Add throw. No handler here catches it, so the
                                // exception leaves TaiqiCallback. The query callbacks are not
                                // invoked on this path.
                                foreach (Hashtable item in list)
                                {
                                    Bridge.QueryPrice price = new Bridge.QueryPrice();
                                    price.Parse(item);
                                    priceDict.Add(price.productId, price);
                                }
                            }
                        }break;
                    // Act 7 builds the same two message shapes as act 2, but routes them to
                    // OnThirdPartyLogin, so the bind callbacks fire and the stored login fields
                    // stay unchanged.
                    case 7:
                        {
                            bool result = Utils.LoadBool(table, "re");
                            if (result)
                            {
                                Hashtable extTable = Utils.LoadHashtable(table, "ext");
                                string catName = Utils.LoadString(extTable, "cat");
                                string userID = Utils.LoadString(extTable, "uid");
                                string token = Utils.LoadString(extTable, "utk");
                                string timeStr = Utils.LoadString(extTable, "cei");
                                string channelId = Utils.LoadString(extTable, "cid");
                                var loginMsg = string.Format("{{\"ret\":0,\"data\":{{\"userId\":\"{0}\",\"token\":\"{1}\",\"region\":\"{2}\",\"extInfo\":\"{3}\",\"channelId\":\"{4}\",\"channelAction\":\"{5}\"}}}}", userID, token, string.Empty, timeStr, channelId, catName); 
                                OnThirdPartyLogin(loginMsg);
                            }else{
                                Hashtable extTable = Utils.LoadHashtable(table, "ext");
                                var errorCode = Utils.LoadInt(extTable, "code");
                                var errorMsg = Utils.LoadString(extTable, "msg");
                                var loginMsg = string.Format("{{\"ret\":-1, \"code\":{0}, \"msg\":\"{1}\"}}", errorCode, errorMsg);
                                OnThirdPartyLogin(loginMsg);
                            }
                        }break;
                    default:
                        break;
                }
            }
        }

        #endregion Private

        #region Callback

        /// <summary>
        /// Unlike OnUQPayInit, these two handlers invoke the init callbacks without changing
        /// mIsInit.
        /// </summary>
        private void OnInitFailed(string msg)
        {
            LogInfo("OnInitFailed     " + msg);
            if (mOnInitFailed != null)
            {
                mOnInitFailed();
            }
        }

        private void OnInitSuccess(string msg)
        {
            LogInfo("OnInitSuccess     " + msg);
            if (mOnInitSuccess != null)
            {
                mOnInitSuccess();
            }
        }

        /// <summary>
        /// mIsInit is reset to false first, so a failed or empty reply leaves UQPay uninitialised.
        /// With no arguments, no callback fires at all. The first argument must be a bool, or the
        /// cast throws.
        /// </summary>
        private void OnUQPayInit(params object[] args)
        {
            mIsInit = false;
            if (args.Length > 0)
            {
                bool state = (bool)args[0];
                if (state)
                {
                    mIsInit = true;
                    LogInfo("Is Init : " + mIsInit);
                    if (mOnInitSuccess != null)
                    {
                        mOnInitSuccess();
                    }
                }
                else
                {
                    if (mOnInitFailed != null)
                    {
                        mOnInitFailed();
                    }
                }
            }
        }

        /// <summary>
        /// Logs the text as a warning and forwards it to mOnReceiveException when that delegate is
        /// set.
        /// </summary>
        private void CommonLog(string msg)
        {
            LogWarning(msg);
            if (mOnReceiveException != null)
            {
                mOnReceiveException(msg);
            }
        }

        private void OnInitChannelInfo(string msg)
        {
            LogInfo("OnInitChannelInfo     " + msg);
            try
            {
                // The first two ';'-separated parts are passed on, so "a;b;c" gives ("a", "b"). A
                // message with no ';' throws an index exception only when a callback is set, and
                // the catch logs it without notifying anyone.
                string[] items = msg.Split(';');
                if (mOnReceiveChannelInfo != null)
                {
                    mOnReceiveChannelInfo(items[0], items[1]);
                }
            }
            catch (Exception e)
            {
                LogWarning(e.Message);
            }
        }

        private void OnLogOut(string msg)
        {
            LogInfo("OnLogOut     " + msg);
            // Only "0" counts as success and clears mIsLogin. "1" or any other text fires the
            // failure callback and leaves the login state as it was.
            switch (msg)
            {
                case "0":
                    mIsLogin = false;
                    if (mOnLogoutSuccess != null)
                    {
                        mOnLogoutSuccess();
                    }
                    break;

                case "1":
                default:
                    if (mOnLogoutFailed != null)
                    {
                        mOnLogoutFailed();
                    }
                    break;
            }
        }

        private void OnPaySuccess(string msg)
        {
            LogInfo("OnPaySuccess     " + msg);
            if (mOnPaySuccess != null)
            {
                mOnPaySuccess.Invoke(msg);
            }
        }

        private void OnPayFailed(string msg)
        {
            LogInfo("OnPayFailed     " + msg);
            if (mOnPayFailed != null)
            {
                mOnPayFailed.Invoke();
            }
        }

        private void OnPayCancel(string msg)
        {
            LogInfo("OnPayCancel     " + msg);
            if (mOnPayCancel != null)
            {
                mOnPayCancel.Invoke();
            }
        }

        /// <summary>
        /// A null or empty message is ignored without any callback. A missing "ret" defaults to -1,
        /// which takes the failure branch.
        /// </summary>
        private void OnLogin(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            LogInfo("OnLogin");
            try
            {
                Hashtable table = UtilsJson.JsonDecode(msg) as Hashtable;
                int ret = Utils.LoadInt(table, "ret", -1);
                switch (ret)
                {
                    case 0:
                        // The flag is set before the data is read. If reading then throws, the
                        // catch resets it to false, and neither login callback fires.
                        mIsLogin = true;
                        Hashtable data = Utils.LoadHashtable(table, "data");
                        userId = Utils.LoadString(data, "userId", userId);
                        accessToken = Utils.LoadString(data, "token", accessToken);
                        region = Utils.LoadString(data, "region", region);
                        extInfo = Utils.LoadString(data, "extInfo", extInfo);
                        channelId = Utils.LoadString(data, "channelId", channelId);
                        channelAction = Utils.LoadString(data, "channelAction", channelAction);
                        if (mOnLoginSuccess != null)
                        {
                            mOnLoginSuccess();
                        }
                        break;

                    case 1:
                    default:
                        // A failure reply without "code" reports 0 to the caller.
                        int code = Utils.LoadInt(table, "code", 0);
                        mIsLogin = false;
                        if (mOnLoginFailed != null)
                        {
                            mOnLoginFailed(code);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                mIsLogin = false;
                LogWarning(e.Message);
            }
        }

        /// <summary>
        /// Parses the same message shape as OnLogin, but builds a separate LoginResult. The current
        /// fields are defaults only for missing keys; the instance fields and mIsLogin are not
        /// changed.
        /// </summary>
        private void OnThirdPartyLogin(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            LogInfo("OnThirdPartyLogin");
            try
            {
                Hashtable table = UtilsJson.JsonDecode(msg) as Hashtable;
                int ret = Utils.LoadInt(table, "ret", -1);
                switch (ret)
                {
                    case 0:
                        Hashtable data = Utils.LoadHashtable(table, "data");
                        LoginResult result = new LoginResult();
                        result.userId = Utils.LoadString(data, "userId", userId);
                        result.accessToken = Utils.LoadString(data, "token", accessToken);
                        result.region = Utils.LoadString(data, "region", region);
                        result.extInfo = Utils.LoadString(data, "extInfo", extInfo);
                        result.channelId = Utils.LoadString(data, "channelId", channelId);
                        result.channelAction = Utils.LoadString(data, "channelAction", channelAction);
                        if (mOnBindThirdPartySuccess != null)
                        {
                            mOnBindThirdPartySuccess(result);
                        }
                        break;

                    case 1:
                    default:
                        // The failure delegate takes no arguments, so the code read here does not
                        // reach the caller.
                        int code = Utils.LoadInt(table, "code", 0);
                        if (mOnBindThirdPartyFailed != null)
                        {
                            mOnBindThirdPartyFailed();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                LogWarning(e.Message);
            }
        }

        private void OnReplaceDeviceToken(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            // The raw reply is logged. "ret" 0 means success, and any other value, including a
            // missing "ret" (defaulted to -1), means failure.
            LogInfo(msg);
            try
            {
                Hashtable table = UtilsJson.JsonDecode(msg) as Hashtable;
                int ret = Utils.LoadInt(table, "ret", -1);
                switch (ret)
                {
                    case 0:
                        if (mOnReplaceTokenSuccess != null)
                        {
                            mOnReplaceTokenSuccess();
                        }
                        break;

                    default:
                        if (mOnReplaceTokenFailed != null)
                        {
                            mOnReplaceTokenFailed();
                        }
                        return;
                }
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
        }

        /// <summary>
        /// Success hands the caller a LoginResult without setting mIsLogin or the stored fields,
        /// but failure clears mIsLogin.
        /// </summary>
        private void OnLoginGooglePlus(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            LogInfo("OnLoginGooglePlus");
            try
            {
                Hashtable table = UtilsJson.JsonDecode(msg) as Hashtable;
                int ret = Utils.LoadInt(table, "ret", -1);
                switch (ret)
                {
                    case 0:
                        Hashtable data = Utils.LoadHashtable(table, "data");
                        LoginResult result = new LoginResult();
                        result.userId = Utils.LoadString(data, "userId", userId);
                        result.accessToken = Utils.LoadString(data, "token", accessToken);
                        result.region = Utils.LoadString(data, "region", region);
                        result.extInfo = Utils.LoadString(data, "extInfo", extInfo);
                        result.channelId = Utils.LoadString(data, "channelId", channelId);
                        result.channelAction = Utils.LoadString(data, "channelAction", channelAction);
                        if (mOnLoginGooglePlusSuccess != null)
                        {
                            mOnLoginGooglePlusSuccess(result);
                        }
                        break;

                    case 1:
                    default:
                        int code = Utils.LoadInt(table, "code", 0);
                        mIsLogin = false;
                        if (mOnLoginGooglePlusFailed != null)
                        {
                            mOnLoginGooglePlusFailed();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                LogWarning(e.Message);
            }
        }

        /// <summary>
        /// Has the same success and failure handling as OnLoginGooglePlus, with failure also
        /// clearing mIsLogin, but uses the GP-to-GS replacement callbacks.
        /// </summary>
        private void OnReplaceGP2GS(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            LogInfo("OnReplaceGP2GS");
            try
            {
                Hashtable table = UtilsJson.JsonDecode(msg) as Hashtable;
                int ret = Utils.LoadInt(table, "ret", -1);
                switch (ret)
                {
                    case 0:
                        Hashtable data = Utils.LoadHashtable(table, "data");
                        LoginResult result = new LoginResult();
                        result.userId = Utils.LoadString(data, "userId", userId);
                        result.accessToken = Utils.LoadString(data, "token", accessToken);
                        result.region = Utils.LoadString(data, "region", region);
                        result.extInfo = Utils.LoadString(data, "extInfo", extInfo);
                        result.channelId = Utils.LoadString(data, "channelId", channelId);
                        result.channelAction = Utils.LoadString(data, "channelAction", channelAction);
                        if (mOnReplaceGP2GSSuccess != null)
                        {
                            mOnReplaceGP2GSSuccess(result);
                        }
                        break;

                    case 1:
                    default:
                        int code = Utils.LoadInt(table, "code", 0);
                        mIsLogin = false;
                        if (mOnReplaceGP2GSFailed != null)
                        {
                            mOnReplaceGP2GSFailed();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                LogWarning(e.Message);
            }
        }

        /// <summary>
        /// Only logs. Every listed value and the default branch do nothing further.
        /// </summary>
        private void OnAntiAddictionMinors(string msg)
        {
            LogInfo("OnAntiAddictionMinors     " + msg);
            switch (msg)
            {
                case "1":
                    break;
                case "0":
                    break;
                case "-1":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Expects a JSON array of objects, each parsed into a QueryPrice keyed by its productId.
        /// The cache is cleared first, so a failed reply leaves it empty or partly filled.
        /// </summary>
        private void OnGetPriceResponse(string msg)
        {
            LogInfo(msg);
            try
            {
                priceDict.Clear();
                ArrayList table = UtilsJson.JsonDecode(msg) as ArrayList;
                if (table != null)
                {
                    // An element that is not a Hashtable, or a repeated product id, throws. The
                    // catch then marks the query as not done and fires the failure callback.
                    foreach (Hashtable item in table)
                    {
                        Bridge.QueryPrice price = new Bridge.QueryPrice();
                        price.Parse(item);
                        priceDict.Add(price.productId, price);
                    }
                    mIsQueried = true;
                    if (mOnQuerySuccess != null)
                    {
                        mOnQuerySuccess();
                    }
                }
                else
                {
                    mIsQueried = false;
                    LogError("Can not decode message.");
                    if (mOnQueryFailed != null)
                    {
                        mOnQueryFailed();
                    }
                }
            }
            catch (Exception e)
            {
                mIsQueried = false;
                LogError(e.Message);
                if (mOnQueryFailed != null)
                {
                    mOnQueryFailed();
                }
            }
        }

        /// <summary>
        /// The message text is ignored. Both handlers only forward a logout or login signal to
        /// SDKBridge.
        /// </summary>
        private void OnSetLogout(string msg)
        {
            LogInfo("Set Logout");
            global::Telnenex.SailCraft.Bridge.SDKBridge.Instance.OnSDKLogout();
        }

        private void OnSetLogin(string msg)
        {
            LogInfo("Set Login");
            global::Telnenex.SailCraft.Bridge.SDKBridge.Instance.OnSDKSideLogin();
        }

        #endregion Callback

        #region Log

        /// <summary>
        /// Every entry is prefixed with "#UQPay#". Warning and info logging also write a second
        /// Info entry with the stack trace captured at the call, while error logging does not.
        /// </summary>
        internal void LogError(string msg)
        {
            LoggerSingleton<AppLogger>.Error("#UQPay#" + msg);
        }

        internal void LogWarning(string msg)
        {
            LoggerSingleton<AppLogger>.Warn("#UQPay#" + msg);
            LoggerSingleton<AppLogger>.Info("#UQPay#" + UnityEngine.StackTraceUtility.ExtractStackTrace());
        }

        internal void LogInfo(string msg)
        {
            LoggerSingleton<AppLogger>.Info("#UQPay#" + msg);
            LoggerSingleton<AppLogger>.Info("#UQPay#" + UnityEngine.StackTraceUtility.ExtractStackTrace());
        }

        #endregion Log

        #region Delegate

        /// <summary>
        /// Callback signatures used for the pending slots: LoginResultDelegate receives the result
        /// built by the third-party, Google Plus and GP-to-GS handlers, and IntDelegate receives a
        /// login failure code.
        /// </summary>
        public delegate void VoidDelegate();

        public delegate void StringDelegate(string arg);

        public delegate void TwoStringDelegate(string arg0, string arg1);

        public delegate void IntDelegate(int arg);

        public delegate void LoginResultDelegate(LoginResult result);

        #endregion Delegate
    }
}
