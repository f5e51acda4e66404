/*
 * Bridges the game's payment and login interface to a Java activity on Android through raw JNI
 * calls. Init must run first. It caches global references to the current Unity activity and to the
 * UQPayActivity class, which every other method uses to look up and invoke a Java method. It also
 * copies configuration values from UQPayConfig into static Java fields. Most calls that carry data
 * pass no Java arguments: they write each value into a static field of a Java holder class
 * (PayData, ChannelData, TrackEventParams, GlobalParams) and then call a parameterless Java
 * method. Init reports its outcome by posting an OnUQPayInit notification.
 */
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Game.Common;
using System;
using UnityEngine;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.UQPayUtils
{
    public class UQPayAndroid : IUQPay
    {
        /// <summary>
        /// Dot-separated form of the Java package with a {0} slot for a class name, for example
        /// formatted with "PayData".
        /// </summary>
        public const string PACKAGE_NAME_PREFIX = "com.galdavik.sailcraftonline.uqutils.{0}";
        public const string PACKAGE_NAME_PREFIX_SLASH = "com/galdavik/sailcraftonline/uqutils/{0}";
        
        /// <summary>
        /// Global reference to the UQPayActivity Java class, set in Init; every method ID below is
        /// looked up against it, and it stays IntPtr.Zero until Init has run.
        /// </summary>
        private IntPtr mUQPayActivityClsPtr;
        /// <summary>
        /// Global reference to UnityPlayer.currentActivity as read in Init; it is the target of
        /// every CallVoidMethod and CallIntMethod, whose method IDs come from the UQPayActivity
        /// class, so the calls assume that activity is a UQPayActivity instance.
        /// </summary>
        private IntPtr mUQPayActivityObjPtr;

        public UQPayAndroid() : base()
        {
        }

        /// <summary>
        /// Reduces a key to a placeholder so log lines show only whether it is set: null or ""
        /// gives "&lt;empty&gt;", any other value gives "&lt;hidden&gt;".
        /// </summary>
        private static string MaskSecret(string secret)
        {
            return string.IsNullOrEmpty(secret) ? "<empty>" : "<hidden>";
        }

        /// <summary>
        /// The three parameters are not read here; every value written to Java comes from
        /// UQPayConfig.Instance.
        /// </summary>
        public override void Init(bool debug, bool logEnabled, params string[] productIds)
        {
            try
            {
                // AttachCurrentThread returns 0 on success; a non-zero code means JNI calls cannot
                // be made from this thread, so failure is posted and no reference is cached.
                int resultCode = AndroidJNI.AttachCurrentThread();
                if (resultCode != 0)
                {
                    LoggerSingleton<AppLogger>.Info("AttachCurrentThread Failed ! ");
                    NotificationCenter.GetInstance().PostNotification("OnUQPayInit", false);
                    return;
                }
                else
                {
                    // Reads the static field UnityPlayer.currentActivity to get the running
                    // Activity object.
                    IntPtr clazz = AndroidJNI.FindClass("com/unity3d/player/UnityPlayer");
                    IntPtr fid = AndroidJNI.GetStaticFieldID(clazz, "currentActivity", "Landroid/app/Activity;");
                    IntPtr obj = AndroidJNI.GetStaticObjectField(clazz, fid);
                    // The reference from GetStaticObjectField is local and only valid in the
                    // current native frame; a global reference keeps the activity usable by the
                    // later calls made from other methods.
                    mUQPayActivityObjPtr = AndroidJNI.NewGlobalRef(obj);
                    
                    // The slash form of the package name is needed because FindClass takes the JNI
                    // internal class name; for example "UQPayActivity" becomes
                    // "com/galdavik/sailcraftonline/uqutils/UQPayActivity".
                    IntPtr uqPayActivityCls = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH, "UQPayActivity"));
                    // Same for the class: the method ID lookups in every other method need this
                    // reference to outlive Init.
                    mUQPayActivityClsPtr = AndroidJNI.NewGlobalRef(uqPayActivityCls);
                    
                    // Each GlobalParams and PartnerConfig field below follows one pattern: read,
                    // log, overwrite with the local value, read back and log, so the log shows the
                    // Java default next to the applied value.
                    IntPtr globalParamsCls = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH, "GlobalParams"));
                    // // AppName
                    IntPtr appNameID = AndroidJNI.GetStaticFieldID(globalParamsCls, "appName", "Ljava/lang/String;");
                    string appName = AndroidJNI.GetStaticStringField(globalParamsCls, appNameID);
                    LoggerSingleton<AppLogger>.Info("LocalAppName : " + UQPayConfig.Instance.AppName + "AppName : " + appName);
                    // AppName is the localized game name, so the value written depends on the
                    // language active when Init runs.
                    AndroidJNI.SetStaticStringField(globalParamsCls, appNameID, UQPayConfig.Instance.AppName);
                    appName = AndroidJNI.GetStaticStringField(globalParamsCls, appNameID);
                    LoggerSingleton<AppLogger>.Info("LocalAppName : " + UQPayConfig.Instance.AppName + "AppName : " + appName);

                    IntPtr cpNameID = AndroidJNI.GetStaticFieldID(globalParamsCls, "cpName", "Ljava/lang/String;");
                    string cpName = AndroidJNI.GetStaticStringField(globalParamsCls, cpNameID);
                    LoggerSingleton<AppLogger>.Info("cpName : " + cpName);
                    // CPName comes from the cp_name key of the environment-specific section of the
                    // config JSON.
                    AndroidJNI.SetStaticStringField(globalParamsCls, cpNameID, UQPayConfig.Instance.CPName);
                    cpName = AndroidJNI.GetStaticStringField(globalParamsCls, cpNameID);
                    LoggerSingleton<AppLogger>.Info("cpName : " + cpName);

                    // // NoticeUrl
                    IntPtr noticeUrlID = AndroidJNI.GetStaticFieldID(globalParamsCls, "noticeUrl", "Ljava/lang/String;");
                    LoggerSingleton<AppLogger>.Info("Local NoticeUrl : " + UQPayConfig.Instance.NoticeUrl);
                    string noticeUrl = AndroidJNI.GetStaticStringField(globalParamsCls, noticeUrlID);
                    LoggerSingleton<AppLogger>.Info("NoticeUrl : " + noticeUrl);
                    // NoticeUrl comes from SDKBridge; SetNotifyUrl later writes to this same field
                    // and replaces it.
                    AndroidJNI.SetStaticStringField(globalParamsCls, noticeUrlID, UQPayConfig.Instance.NoticeUrl);
                    noticeUrl = AndroidJNI.GetStaticStringField(globalParamsCls, noticeUrlID);
                    LoggerSingleton<AppLogger>.Info("NoticeUrl : " + noticeUrl);

                    // // PrivateKey
                    IntPtr partnerConfigCls = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH, "PartnerConfig"));
                    IntPtr rsaPrivateID = AndroidJNI.GetStaticFieldID(partnerConfigCls, "RSA_PRIVATE", "Ljava/lang/String;");
                    LoggerSingleton<AppLogger>.Info("Local PrivateKey : " + MaskSecret(UQPayConfig.Instance.PrivateKey));
                    string privateKey = AndroidJNI.GetStaticStringField(partnerConfigCls, rsaPrivateID);
                    LoggerSingleton<AppLogger>.Info("PrivateKey : " + MaskSecret(privateKey));
                    // Taken from the rsa_private_key key of the selected environment section.
                    AndroidJNI.SetStaticStringField(partnerConfigCls, rsaPrivateID, UQPayConfig.Instance.PrivateKey);
                    privateKey = AndroidJNI.GetStaticStringField(partnerConfigCls, rsaPrivateID);
                    LoggerSingleton<AppLogger>.Info("PrivateKey : " + MaskSecret(privateKey));

                    // // PublicKey
                    IntPtr rsaUPayPublicID = AndroidJNI.GetStaticFieldID(partnerConfigCls, "RSA_UPAY_PUBLIC", "Ljava/lang/String;");
                    LoggerSingleton<AppLogger>.Info("Local PublicKey : " + UQPayConfig.Instance.UPayPublicKey);
                    string upayPublicKey = AndroidJNI.GetStaticStringField(partnerConfigCls, rsaUPayPublicID);
                    LoggerSingleton<AppLogger>.Info("PublicKey : " + upayPublicKey);
                    // Taken from the rsa_upay_public_key key of the selected environment section.
                    AndroidJNI.SetStaticStringField(partnerConfigCls, rsaUPayPublicID, UQPayConfig.Instance.UPayPublicKey);
                    upayPublicKey = AndroidJNI.GetStaticStringField(partnerConfigCls, rsaUPayPublicID);
                    LoggerSingleton<AppLogger>.Info("PublicKey : " + upayPublicKey);
                }
            }
            catch (Exception ex)
            {
                // On an exception a failure is posted and the success post below is skipped.
                NotificationCenter.GetInstance().PostNotification("OnUQPayInit", false, ex.Message);
                return;
            }
            // Reached only when the thread attached and every field write finished without an
            // exception.
            NotificationCenter.GetInstance().PostNotification("OnUQPayInit",true);
        }
        
        // INIT渠道信息接口
        public override void InitChannelInfo()
        {
            // Like each wrapper below, the method ID is looked up on every call; "()V" means no
            // arguments and a void return, so the empty jvalue array matches.
            IntPtr initChannelInfoID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "initChannelInfo", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, initChannelInfoID, new jvalue[0]);
        }

        public override void Login()
        {
            IntPtr loginID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "login", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, loginID, new jvalue[0]);
        }
        
        // 设备登录
        public override void LoginByDeviceToken()
        {
            // The Java method invoked is loginByDeviceId, whose name differs from this C#
            // method's.
            IntPtr loginID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "loginByDeviceId", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, loginID, new jvalue[0]);
        }
        
        // 绑定第三方
        public override void BindThirdParty()
        {   
            // BindThirdParty invokes the Java method loginByGoogleGameService.
            IntPtr loginID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "loginByGoogleGameService", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, loginID, new jvalue[0]);
        }
        
        public override void LoginGooglePlus()
        {
            IntPtr loginID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "loginByGooglePlus", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, loginID, new jvalue[0]);
        }
        
        public override void GetGooglePrice(string[] goodsIdArray)
        {
            // A null array throws on Length here; an empty array still reaches the Java call as a
            // zero-length String[].
            LoggerSingleton<AppLogger>.Info("商品个数 : " + goodsIdArray.Length);
            for (int i = 0; i < goodsIdArray.Length; i++)
            {
                LoggerSingleton<AppLogger>.Info(goodsIdArray[i]);
            }

            // ConvertToJNIArray builds a Java String[] from the C# array, passed as the single
            // object argument that the signature ([Ljava/lang/String;)V expects.
            IntPtr temp = AndroidJNIHelper.ConvertToJNIArray(goodsIdArray);
            jvalue jv = new jvalue();
            jv.l = temp;
                
            IntPtr getPriceID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "getGooglePrice", "([Ljava/lang/String;)V");
            // A zero method ID means GetMethodID found no getGooglePrice with that signature.
            if (getPriceID.Equals(IntPtr.Zero))
            {
                LoggerSingleton<AppLogger>.Error("Can not found method getGooglePrice.");
            }

            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, getPriceID, new jvalue[] { jv });
        }
        
        public override void Pay(string userId, string productId, string priceDesc, string productName, string markMsg, double amount)
        {
            // Pay hands its data over by writing seven static fields of PayData, then calls the
            // parameterless pay; the fields keep their values between calls, and each Pay
            // overwrites all seven.
            IntPtr payDataClass = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH, "PayData"));

            IntPtr paySeqNoField = AndroidJNI.GetStaticFieldID(payDataClass, "userId", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(payDataClass, paySeqNoField, userId);
            
            IntPtr productIdField = AndroidJNI.GetStaticFieldID(payDataClass, "productId", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(payDataClass, productIdField, productId);

            IntPtr priceDescField = AndroidJNI.GetStaticFieldID(payDataClass, "priceDesc", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(payDataClass, priceDescField, priceDesc);

            IntPtr productNameField = AndroidJNI.GetStaticFieldID(payDataClass, "productName", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(payDataClass, productNameField, productName);

            IntPtr markMsgField = AndroidJNI.GetStaticFieldID(payDataClass, "markMsg", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(payDataClass, markMsgField, markMsg);
            
            IntPtr languageField = AndroidJNI.GetStaticFieldID(payDataClass, "language", "Ljava/lang/String;");
            // language is taken from the current localization setting, not from an argument.
            AndroidJNI.SetStaticStringField(payDataClass, languageField, MyLocalization.Language);

            // amount is a Java double ("D"), so it is written with SetStaticDoubleField rather
            // than the string setter.
            IntPtr amountField = AndroidJNI.GetStaticFieldID(payDataClass, "amount", "D");
            AndroidJNI.SetStaticDoubleField(payDataClass, amountField, amount);

            // Called only after every PayData field is set, since pay() itself takes no arguments.
            IntPtr payID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "pay", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, payID, new jvalue[0]);
        }
        
        public override void Logout()
        {
            IntPtr logoutID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "logout", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, logoutID, new jvalue[0]);
        }

        public override int GetDefaultCurrency()
        {
            // The Java method returns an int "()I", read with CallIntMethod on the Activity object.
            IntPtr getCurrencyID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "getDefaultCurrency", "()I");
            return AndroidJNI.CallIntMethod(mUQPayActivityObjPtr, getCurrencyID, new jvalue[0]);
        }
        
        public override void AntiAddiction(string userId)
        {
            IntPtr antiAddictionID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "antiAddiction", "(Ljava/lang/String;)V");
            jvalue userIdValue = new jvalue();
            // A null userId is passed as a Java null; otherwise a new Java string is created as a
            // local reference.
            userIdValue.l = userId != null ? AndroidJNI.NewStringUTF(userId) : IntPtr.Zero;
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, antiAddictionID, new jvalue[] { userIdValue });
            // The local reference is deleted once the call has returned, so repeated calls do not
            // pile up references while the thread stays attached.
            if (userIdValue.l != IntPtr.Zero)
            {
                AndroidJNI.DeleteLocalRef(userIdValue.l);
            }
        }

        //提交角色数据
        public override void SubmitChannelData(int tag, string roleId, string roleName, string roleLevel, string zoneId, string zoneName, string balance, string partyName, string vipLevel, string roleCreateTime)
        {
            // Same static-field hand-off as Pay: one int tag and nine string fields of ChannelData
            // are written, then submitChannelData is called with no arguments.
            IntPtr channelDataClass = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH, "ChannelData"));

            IntPtr tagValue = AndroidJNI.GetStaticFieldID(channelDataClass, "tag", "I");
            AndroidJNI.SetStaticIntField(channelDataClass, tagValue, tag);

            IntPtr roleIdField = AndroidJNI.GetStaticFieldID(channelDataClass, "roleId", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, roleIdField, roleId);

            IntPtr roleNameField = AndroidJNI.GetStaticFieldID(channelDataClass, "roleName", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, roleNameField, roleName);

            IntPtr roleLevelField = AndroidJNI.GetStaticFieldID(channelDataClass, "roleLevel", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, roleLevelField, roleLevel);

            IntPtr zoneIdField = AndroidJNI.GetStaticFieldID(channelDataClass, "zoneId", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, zoneIdField, zoneId);

            IntPtr zoneNameField = AndroidJNI.GetStaticFieldID(channelDataClass, "zoneName", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, zoneNameField, zoneName);

            IntPtr balanceField = AndroidJNI.GetStaticFieldID(channelDataClass, "balance", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, balanceField, balance);

            IntPtr partyNameField = AndroidJNI.GetStaticFieldID(channelDataClass, "partyName", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, partyNameField, partyName);

            IntPtr vipLevelField = AndroidJNI.GetStaticFieldID(channelDataClass, "vipLevel", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, vipLevelField, vipLevel);

            IntPtr roleCTimeField = AndroidJNI.GetStaticFieldID(channelDataClass, "roleCreateTime", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(channelDataClass, roleCTimeField, roleCreateTime);

            IntPtr submitDoneID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "submitChannelData", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, submitDoneID, new jvalue[0]);
        }

        public override void TrackEvent(int tag, string productId, double price, string currency, string itemName, int itemNum)
        {
            IntPtr trackEventClass = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH,"TrackEventParams"));

            IntPtr tagValue = AndroidJNI.GetStaticFieldID(trackEventClass, "tag", "I");
            AndroidJNI.SetStaticIntField(trackEventClass, tagValue, tag);

            IntPtr priceValue = AndroidJNI.GetStaticFieldID(trackEventClass, "price", "Ljava/lang/String;");
            // price is formatted with two decimals, e.g. 4.5 becomes "4.50" and 1.999 becomes
            // "2.00".
            AndroidJNI.SetStaticStringField(trackEventClass, priceValue, string.Format("{0:0.00}", price));

            IntPtr currencyValue = AndroidJNI.GetStaticFieldID(trackEventClass, "currency", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(trackEventClass, currencyValue, currency);

            IntPtr itemNameValue = AndroidJNI.GetStaticFieldID(trackEventClass, "itemName", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(trackEventClass, itemNameValue, itemName);

            IntPtr itemNumValue = AndroidJNI.GetStaticFieldID(trackEventClass, "itemNum", "Ljava/lang/String;");
            // The Java itemNum field is a String, so the int is stored as text, e.g. 3 becomes
            // "3".
            AndroidJNI.SetStaticStringField(trackEventClass, itemNumValue, itemNum.ToString());

            IntPtr levelValue = AndroidJNI.GetStaticFieldID(trackEventClass, "level", "I"); //set level value for TAG_LEVELUP
            // level is written only when tag is 6 and a local player exists; otherwise the static
            // field keeps whatever a previous call or the Java default left there.
            if (tag == 6 && ShareData.Instance.LocalPlayer != null)
            {
                AndroidJNI.SetStaticIntField(trackEventClass, levelValue, ShareData.Instance.LocalPlayer.Level);
            }

            IntPtr trackEventValue = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "trackEvent", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, trackEventValue, new jvalue[0]);
        }

        public override void SetNotifyUrl(string notifyUrl)
        {
            // Writes the same GlobalParams.noticeUrl that Init filled from SDKBridge, so whichever
            // write came last is what Java holds.
            IntPtr globalParamsCls = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH, "GlobalParams"));
            IntPtr noticeUrlNotify = AndroidJNI.GetStaticFieldID(globalParamsCls, "noticeUrl", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(globalParamsCls, noticeUrlNotify, notifyUrl);
        }
        
        /// <summary>
        /// Writes the current localization language into GlobalParams.language; it runs before each
        /// support screen, so a language change since the last call is picked up.
        /// </summary>
        private void InitCSParams()
        {
            IntPtr globalParamsCls = AndroidJNI.FindClass(string.Format(PACKAGE_NAME_PREFIX_SLASH, "GlobalParams"));
            IntPtr languageNotify = AndroidJNI.GetStaticFieldID(globalParamsCls, "language", "Ljava/lang/String;");
            AndroidJNI.SetStaticStringField(globalParamsCls, languageNotify, MyLocalization.Language);
        }

        public override void OpenCS()
        {
            // On Android this only refreshes the language field; no Java method is called.
            InitCSParams();
        }

        public override void OpenFAQs()
        {
            InitCSParams();
            // The language field must be set before openFAQs runs, which InitCSParams did just
            // above.
            IntPtr setParamVID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "openFAQs", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, setParamVID, new jvalue[0]);
        }

        public override void OpenArtificialCS()
        {
            InitCSParams();
            IntPtr setParamVID = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "openArtificialCS", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, setParamVID, new jvalue[0]);
        }

        public override void ReplaceDeviceToken()
        {
            IntPtr replaceDeviceToken = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "replaceDeviceToken", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, replaceDeviceToken, new jvalue[0]);
        }

        public override void ReplaceGPUqUserId2GSUqUserId()
        {
            IntPtr replaceGPUqUserId2GSUqUserId = AndroidJNI.GetMethodID(mUQPayActivityClsPtr, "replaceGPUqUserId2GSUqUserId", "()V");
            AndroidJNI.CallVoidMethod(mUQPayActivityObjPtr, replaceGPUqUserId2GSUqUserId, new jvalue[0]);
        }
    }
}
