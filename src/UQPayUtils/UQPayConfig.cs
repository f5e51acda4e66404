/*
 * Loads the UQPay settings once from the JSON resource Conf/UQPayConfig and exposes them as
 * properties for the platform adapters. The decoded table holds a usdk_enviroment section keyed by
 * environment name. ConfigTable picks the sub-table named by the current client configuration's
 * upaySDKEnviroment, and the string properties read their keys from it on every access. AppName
 * and NoticeUrl come from localization and SDKBridge rather than from the JSON.
 */
using System.Collections;
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Bridge;

namespace Telnenex.SailCraft.UQPayUtils
{
    public class UQPayConfig
    {
        /// <summary>
        /// Created on the first access of Instance and then reused for the rest of the run.
        /// </summary>
        private static UQPayConfig mInstance = null;
        /// <summary>
        /// Starts as OverseasFormal and keeps the last matched value, which the USDKEnviroment
        /// property returns when the environment string matches none of its four names.
        /// </summary>
        private USDKEnviroment mLoginEnviroment = USDKEnviroment.OverseasFormal;

        private Hashtable mConfigTable = null;
        
        private UQPayConfig()
        {
            TextAsset ta = Resources.Load<TextAsset>("Conf/UQPayConfig");
            // If the decoded JSON root is not an object, the as cast leaves mConfigTable null.
            mConfigTable = UtilsJson.JsonDecode(ta.text) as Hashtable;
        }

        public static UQPayConfig Instance
        {
            get
            {
                if(mInstance == null)
                {
                    mInstance = new UQPayConfig ();
                }
                return mInstance;
            }
        }

        private Utils.LocalConfiguration.ClientConfig ClientConfig
        {
            get
            {
                return Utils.LocalConfiguration.Instance.CurrentClientConfig;
            }
        }

        //info of login enviroment
        public Hashtable ConfigTable
        {
            get
            {
                // Two-level lookup: for example usdk_enviroment, then overseas_release, yields the
                // table whose keys such as app_id and cp_name the properties below read.
                Hashtable enviromentTable = Utils.Utils.LoadHashtable(mConfigTable, "usdk_enviroment");
                if (ClientConfig == null)
                {
                    LoggerSingleton<AppLogger>.Info("Client Configuration is null.");
                }

                return Utils.Utils.LoadHashtable(enviromentTable, ClientConfig.upaySDKEnviroment);
            }
        }

        public USDKEnviroment USDKEnviroment
        {
            // Maps the four known environment strings to enum values by exact, case-sensitive
            // comparison; the result is also stored back into mLoginEnviroment.
            get
            {
                //中国区测试环境
                if (ClientConfig.upaySDKEnviroment == "china_debug")
                {
                    mLoginEnviroment = USDKEnviroment.CNTest;
                }
                else if (ClientConfig.upaySDKEnviroment == "china_release")
                {
                    mLoginEnviroment = USDKEnviroment.CNFormal;
                }
                else if (ClientConfig.upaySDKEnviroment == "overseas_debug")
                {
                    mLoginEnviroment = USDKEnviroment.OverseasTest;
                }
                else if (ClientConfig.upaySDKEnviroment == "overseas_release")
                {
                    mLoginEnviroment = USDKEnviroment.OverseasFormal;
                }

                return mLoginEnviroment;
            }
        }
        
        // Appname
        public string AppName
        {
            get
            {
                // The localized game name, so the value changes with the current language.
                return MyLocalization.GetString("text_game_name", true);
            }
        }

        public string CPName
        {
            get
            {
                return Utils.Utils.LoadString(ConfigTable, "cp_name");
            }
        }

        public string AppId
        {
            get
            {
                return Utils.Utils.LoadString(ConfigTable, "app_id");
            }
        }

        public string CPId
        {
            get
            {
                return Utils.Utils.LoadString(ConfigTable, "cp_id");
            }
        }

        // noticeUrl
        public string NoticeUrl
        {
            get
            {
                return SDKBridge.Instance.NoticeUrl;
            }
        }

        // 客户端私钥
        public string PrivateKey
        {
            get
            {
                return Utils.Utils.LoadString(ConfigTable, "rsa_private_key");
            }
        }

        // Upay公钥
        public string UPayPublicKey
        {
            get
            {
                return Utils.Utils.LoadString(ConfigTable, "rsa_upay_public_key");
            }
        }
    
        public static void PrintCurrentConfiguration()
        {
            // Outside play mode it logs a hint and returns without reading any property.
            if (!UnityEngine.Application.isPlaying)
            {
                LoggerSingleton<AppLogger>.Info("Please start play the game.");
                return;
            }
            // The private key is reduced to <empty> or <hidden>, like MaskSecret in the Android
            // adapter.
            string privateKeyState = string.IsNullOrEmpty(Instance.PrivateKey) ? "<empty>" : "<hidden>";
            string conf = string.Format("========== UQPayConfig ==========\n appId: {0}\n appName: {1}\n cpId: {2}\n cpName: {3}\n privateKey: {4}\n UPayPublicKey: {5}\n noticeUrl: {6}", Instance.AppId, Instance.AppName, Instance.CPId, Instance.CPName, privateKeyState, Instance.UPayPublicKey, Instance.NoticeUrl);
            LoggerSingleton<AppLogger>.Info(conf);
        }
        
    }
}
