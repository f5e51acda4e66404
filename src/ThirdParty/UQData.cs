/*
 * Asks the game server to check a UQ login and passes the player data from the reply to callbacks.
 * QueryUserInfoByUqUser stores the callbacks in the singleton's fields, rejects unusable login
 * results, and sends a message. The reply is handled in OnQueryUserInfoByUqUserResponse, which
 * reads the same fields. A second query made before the first reply arrives replaces both
 * callbacks, so the earlier reply reaches the later caller.
 */
using System.Collections;
using UnityEngine;
using System;
using Telnenex.SailCraft;
using Telnenex.SailCraft.Utils;
using Utils = Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Rank;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UQPayUtils;

namespace ThirdParty
{
    public class UQData
    {
        /// <summary>
        /// Instance creates this lazily. Because the constructor is public, other code can also
        /// create separate instances, each holding its own callbacks.
        /// </summary>
        private static UQData mInstance = null;
        Action mOnFailed;
        Action<int, int, string> mOnSuccess;

        public UQData()
        {

        }

        public static UQData Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new UQData();
                }

                return mInstance;
            }
        }

        /// <summary>
        /// 请求UQ的用户信息
        /// </summary>
        public void QueryUserInfoByUqUser(LoginResult result, Action<int, int, string> onSuccess, Action onFailed)
        {
            // The callbacks are stored before validation, so the rejection path below reports
            // through mOnFailed as well.
            mOnSuccess = onSuccess;
            mOnFailed = onFailed;

            LoggerSingleton<AppLogger>.Info("QueryUserInfoByUqUser");
            // 如果账号密码为空，直接返回调用失败
            if (string.IsNullOrEmpty(result.userId) || 
                string.IsNullOrEmpty(result.accessToken) ||
                "null".Equals(result.accessToken.ToLower()) || result.userId.ToLower().Contains("null"))
            {
                // Rejected inputs are an empty or null userId or token, a token equal to "null" in
                // any letter case, or a userId containing "null" anywhere. For example,
                // "NullUser7" is rejected.
                LoggerSingleton<AppLogger>.Debug("QueryUserInfoByUqUser Failed with result.userId: {0}", result.userId);
                // 失败回调
                if (mOnFailed != null)
                {
                    mOnFailed.Invoke();
                }
                return;
            }

            // Add throws if the common payload already holds that key. The lang, country and
            // version lines use the indexer, which overwrites instead.
            Hashtable payload = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("user_id", result.userId);
            payload.Add("token", result.accessToken);
            payload.Add("ext_info", result.extInfo);
            payload.Add("channel_id", result.channelId);
            payload.Add("channel_action", result.channelAction);
            payload.Add("region", result.region);
            payload.Add("cp_id", UQPayConfig.Instance.CPId);
            payload.Add("app_id", UQPayConfig.Instance.AppId);
            // The enum is cast so the payload carries its numeric value.
            payload.Add("env", (int)UQPayConfig.Instance.USDKEnviroment);
            payload.Add("op", "ckecklogin");
            payload["lang"] = MyLocalization.Language;
            payload["country"] = MyLocalization.GetSystemCountry();
            payload["version"] = Telnenex.SailCraft.Utils.BundleVersionChecker.BundleVersion;

            MELVITIA.Neton.NetonMsgQueryUserInfo msg = new MELVITIA.Neton.NetonMsgQueryUserInfo(payload);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, OnQueryUserInfoByUqUserResponse);
        }

        void OnQueryUserInfoByUqUserResponse(MELVITIA.Neton.NetonTalk talk)
        {
            // Any non-zero check result counts as failure. mOnFailed fires only when the reply
            // payload has a "ret" key; otherwise neither callback is called.
            if (UIUtils.CheckResponseSucc(talk) != 0)
            {
                LoggerSingleton<AppLogger>.Debug("QueryUserInfoByUqUser Failed.");

                MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();
                Hashtable playLoadHash = responseMsg.GetPayloadHashtable();
                if (playLoadHash.ContainsKey("ret"))
                {
                    // 失败回调
                    if (mOnFailed != null)
                    {
                        mOnFailed.Invoke();
                    }
                }
                return;
            }

            Hashtable responeDic = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable dataDic = Utils.Utils.LoadHashtable(responeDic, "data");

            // 解析数据
            int i_uin = Utils.Utils.LoadInt(dataDic, "uin");
            string str_uq_user_id = Utils.Utils.LoadString(dataDic, "uq_user_id");
            string str_user_name = Utils.Utils.LoadString(dataDic, "user_name");
            int i_level = Utils.Utils.LoadInt(dataDic, "level");

            LoggerSingleton<AppLogger>.Info("QueryUserInfoByUqUser Success.");

            if (mOnSuccess != null)
            {
                // The values are passed in the order uin, level, name.
                mOnSuccess.Invoke(i_uin, i_level, str_user_name);
            }
        }
    }
}
