using System.Collections;
using System.Collections.Generic;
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
#if FACEBOOK
using Facebook.Unity;
#endif

namespace ThirdParty
{
    public class ThirdPartyData
    {
        private static ThirdPartyData mInstance;

        ThirdPartyData()
        {

        }

        public static ThirdPartyData Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ThirdPartyData();
                }

                return mInstance;
            }
        }

        #region 绑定第三方

        Action<EnumBindThirdPartyResult> mOnBindResult;

        /// <summary>
        /// 主动绑定第三方平台
        /// </summary>
        /// <param name="id"></param>
        public void RequestBindThirdParty(string type, string id, string name, Action<EnumBindThirdPartyResult> onResult)
        {
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id))
            {
                if (onResult != null)
                {
                    onResult.Invoke(EnumBindThirdPartyResult.Failed);
                }

                return;
            }

            mOnBindResult = onResult;


            Hashtable payload = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();
            payload["bindtype"] = type;
            payload["id"] = id;
            payload["name"] = name;

            MELVITIA.Neton.NetonMsgBindThirdParty msg = new MELVITIA.Neton.NetonMsgBindThirdParty(payload);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, OnBindThirdPartyResponse);
        }

        void OnBindThirdPartyResponse(MELVITIA.Neton.NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) != 0)
            {
                LoggerSingleton<AppLogger>.Debug("BindThirdParty Failed.");

                MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();
                Hashtable playLoadHash = responseMsg.GetPayloadHashtable();
                if (playLoadHash.ContainsKey("ret"))
                {
                    if (mOnBindResult != null)
                    {
                        mOnBindResult.Invoke(EnumBindThirdPartyResult.Failed);
                    }
                }
                return;
            }

            MELVITIA.Neton.NetonMsg responseMsg1 = talk.GetResponseMsg();
            Hashtable responseHash = UtilsJson.JsonDecode(responseMsg1.payload) as Hashtable;
            Hashtable dataDic = responseHash["data"] as Hashtable;
            Hashtable bindDic = dataDic["bind"] as Hashtable;

            EnumBindThirdPartyResult result = (EnumBindThirdPartyResult)Utils.Utils.LoadInt(bindDic, "result", -1);

            if (result == EnumBindThirdPartyResult.Success)
            {
                MELVITIA.Neton.NetonMsg requestMsg = talk.GetRequestMsg();
                Hashtable requestHash = UtilsJson.JsonDecode(requestMsg.payload) as Hashtable;
                string bindType = Utils.Utils.LoadString(requestHash, "bindtype");
                string bindId = Utils.Utils.LoadString(requestHash, "id");
                string bindName = Utils.Utils.LoadString(requestHash, "name");
                BindedThridParty _bindedThirdParty = new BindedThridParty();
                _bindedThirdParty.bindId = bindId;
                _bindedThirdParty.bindType = bindType;
                _bindedThirdParty.bindName = bindName;
                ShareData.Instance.LocalPlayer.bindedThirdPartyDict[_bindedThirdParty.bindType] = _bindedThirdParty;
            }

            if (mOnBindResult != null)
            {
                mOnBindResult.Invoke(result);
            }
        }

        #endregion

        #region 同步好友关系

        private const int FRIEND_PAGE_MAX_COUNT = 10;
        private bool mWaitingForServerReturn;
        private Coroutine mBindFriendCoroutine = null;
        Action mOnSyncFriendListSuccess;
        Action mOnSyncFriendListFailed;

        public void SyncFriendList(string bindType, List<ThirdPartyFriend> friendList, Action onSuccess, Action onFailed)
        {
            if (friendList == null)
            {
                if (onFailed != null)
                {
                    onFailed.Invoke();
                }
                return;
            }

            mWaitingForServerReturn = false;
            if (mBindFriendCoroutine != null)
            {
                CoroutineUtil.Instance.StopCoroutine(mBindFriendCoroutine);
            }

            mOnSyncFriendListSuccess = onSuccess;
            mOnSyncFriendListFailed = onFailed;
            mBindFriendCoroutine = CoroutineUtil.Instance.StartCoroutine(RequestBindFriendCoroutine(bindType, friendList));
        }

        //Send to server 10 friends per time
        IEnumerator RequestBindFriendCoroutine(string bindType, List<ThirdPartyFriend> friendList)
        {
            if (!ShareData.Instance.LocalPlayer.bindedThirdPartyDict.ContainsKey(bindType))
            {
                mWaitingForServerReturn = false;
                yield break;
            }

            BindedThridParty btp = ShareData.Instance.LocalPlayer.bindedThirdPartyDict[bindType];
            int count = 0;
            var list = new ArrayList();
            for (int i = 0; i < friendList.Count; i++)
            {
                var friend = friendList[i];
                if (count == 0)
                {
                    list.Clear();
                }

                var userItem = new Hashtable();
                userItem["id"] = friend.bindId;
                userItem["name"] = friend.bindName;

                list.Add(userItem);
                count++;

                if (count == FRIEND_PAGE_MAX_COUNT || i == (friendList.Count - 1))
                {
                    int hasNext = i == (friendList.Count - 1) ? 0 : 1;
                    count = 0;
                    RequestBindFriendPage(btp.bindId, bindType, hasNext, list);
                    if (hasNext == 1)
                    {
                        mWaitingForServerReturn = true;
                        while (mWaitingForServerReturn)
                        {
                            yield return null;
                        }
                    }
                }
            }

            mWaitingForServerReturn = false;
            if (mOnSyncFriendListSuccess != null)
            {
                mOnSyncFriendListSuccess.Invoke();
            }
            yield return null;
        }

        void RequestBindFriendPage(string userId, string bindType, int hasNext, ArrayList friendList)
        {
            Hashtable payload = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();
            payload["id"] = userId;
            payload["bindtype"] = bindType;
            payload["hasnext"] = hasNext;
            payload["friends"] = friendList;

            MELVITIA.Neton.NetonMsgBindFriend msg = new MELVITIA.Neton.NetonMsgBindFriend(payload);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, OnRequestBindFriendResponse);
        }

        void OnRequestBindFriendResponse(MELVITIA.Neton.NetonTalk talk)
        {
            mWaitingForServerReturn = false;
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                if (mBindFriendCoroutine != null)
                {
                    CoroutineUtil.Instance.StopCoroutine(mBindFriendCoroutine);
                }

                if (mOnSyncFriendListFailed != null)
                {
                    mOnSyncFriendListFailed.Invoke();
                }
                return;
            }

            MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();
            Hashtable responseHash = UtilsJson.JsonDecode(responseMsg.payload) as Hashtable;
            Hashtable dataDic = responseHash["data"] as Hashtable;
            Hashtable friendDic = dataDic["friend"] as Hashtable;

            int result = Utils.Utils.LoadInt(friendDic, "result");
            if (result == 1)
            {
                if (mBindFriendCoroutine != null)
                {
                    CoroutineUtil.Instance.StopCoroutine(mBindFriendCoroutine);
                }

                if (mOnSyncFriendListFailed != null)
                {
                    mOnSyncFriendListFailed.Invoke();
                }
            }
        }

        #endregion

        #region 解除绑定

        Action<EnumBindThirdPartyResult> mOnUnbindResult;
        /// <summary>
        /// 解除绑定第三方平台的关系
        /// </summary>
        /// <param name="bindType"></param>
        public void RequestUnbindThirdParty(string bindType, Action<EnumBindThirdPartyResult> onResult)
        {
            if (bindType == null)
            {
                if (onResult != null)
                {
                    onResult.Invoke(EnumBindThirdPartyResult.Failed);
                }
                return;
            }

            var _bindedThirdParty = ShareData.Instance.LocalPlayer.bindedThirdPartyDict[bindType];
            if (_bindedThirdParty == null)
            {
                if (onResult != null)
                {
                    onResult.Invoke(EnumBindThirdPartyResult.Failed);
                }
                return;
            }

            mOnUnbindResult = onResult;

            Hashtable payload = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();
            payload["bindtype"] = _bindedThirdParty.bindType;
            payload["id"] = _bindedThirdParty.bindId;

            MELVITIA.Neton.NetonMsgUnBindThirdParty msg = new MELVITIA.Neton.NetonMsgUnBindThirdParty(payload);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, OnUnbindThirdPartyResponse);
        }

        void OnUnbindThirdPartyResponse(MELVITIA.Neton.NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                if (mOnUnbindResult != null)
                {
                    mOnUnbindResult.Invoke(EnumBindThirdPartyResult.Failed);
                }
                return;
            }

            MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();

            Hashtable responseHash = UtilsJson.JsonDecode(responseMsg.payload) as Hashtable;
            Hashtable dataDic = responseHash["data"] as Hashtable;
            Hashtable unbindDic = dataDic["unbind"] as Hashtable;

            EnumBindThirdPartyResult result = (EnumBindThirdPartyResult)Utils.Utils.LoadInt(unbindDic, "result", -1);

            if (result == EnumBindThirdPartyResult.Success)
            {
                MELVITIA.Neton.NetonMsg requestMsg = talk.GetRequestMsg();
                Hashtable requestHash = UtilsJson.JsonDecode(requestMsg.payload) as Hashtable;
                string bindType = Utils.Utils.LoadString(requestHash, "bindtype");
                string bindId = Utils.Utils.LoadString(requestHash, "bindid");
                if (ShareData.Instance.LocalPlayer.bindedThirdPartyDict.ContainsKey(bindType))
                {
                    ShareData.Instance.LocalPlayer.bindedThirdPartyDict.Remove(bindType);
                }

                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                    MyLocalization.GetString("text_unbind_success"),
                    UIMgr.Instance.UIRoot.transform.position,
                    Color.white, true, 50, UILabel.Effect.Shadow);
            }

            if (mOnUnbindResult != null)
            {
                mOnUnbindResult.Invoke(result);
            }
        }

        #endregion

        #region 重新绑定第三方平台的账户

        Action<EnumBindThirdPartyResult> mOnRebindResult;

        /// <summary>
        /// 主动重新绑定第三方平台
        /// </summary>
        /// <param name="bindId">第三方ID</param>
        public void RequestRebindThirdParty(string bindType, string bindId, string bindName, Action<EnumBindThirdPartyResult> onResult)
        {
            if (string.IsNullOrEmpty(bindType) || string.IsNullOrEmpty(bindId))
            {
                if (onResult != null)
                {
                    onResult.Invoke(EnumBindThirdPartyResult.Failed);
                }

                return;
            }

            mOnRebindResult = onResult;

            Hashtable payload = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();
            payload["bindtype"] = bindType;
            payload["id"] = bindId;
            payload["name"] = bindName;

            MELVITIA.Neton.NetonMsgRebindThirdParty msg = new MELVITIA.Neton.NetonMsgRebindThirdParty(payload);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, OnRebindThirdPartyResponse);
        }

        void OnRebindThirdPartyResponse(MELVITIA.Neton.NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                if (mOnRebindResult != null)
                {
                    mOnRebindResult.Invoke(EnumBindThirdPartyResult.Failed);
                }

                return;
            }

            MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();

            Hashtable responseHash = UtilsJson.JsonDecode(responseMsg.payload) as Hashtable;
            Hashtable dataDic = responseHash["data"] as Hashtable;
            Hashtable friendDic = dataDic["friend"] as Hashtable;

            EnumBindThirdPartyResult result = (EnumBindThirdPartyResult)Utils.Utils.LoadInt(friendDic, "result");

            if (result == EnumBindThirdPartyResult.Success)
            {
                MELVITIA.Neton.NetonMsg requestMsg = talk.GetRequestMsg();
                Hashtable requestHash = UtilsJson.JsonDecode(requestMsg.payload) as Hashtable;
                string bindType = Utils.Utils.LoadString(requestHash, "bindtype");
                string bindId = Utils.Utils.LoadString(requestHash, "id");
                string bindName = Utils.Utils.LoadString(requestHash, "name");
                BindedThridParty _bindedThirdParty = new BindedThridParty();
                _bindedThirdParty.bindId = bindId;
                _bindedThirdParty.bindType = bindType;
                _bindedThirdParty.bindName = bindName;
                ShareData.Instance.LocalPlayer.bindedThirdPartyDict[_bindedThirdParty.bindType] = _bindedThirdParty;
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                    MyLocalization.GetString("text_bind_success"),
                    UIMgr.Instance.UIRoot.transform.position,
                    Color.white, true, 50, UILabel.Effect.Shadow);
            }


            if (mOnRebindResult != null)
            {
                mOnRebindResult.Invoke(result);
            }
        }

        #endregion

        #region Refresh 同步

        Action<EnumBindThirdPartyResult> mOnRefreshResult;

        public void RequestRefreshThirdParty(Action<EnumBindThirdPartyResult> onResult)
        {
            mOnRefreshResult = onResult;

            Hashtable payload = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();

            MELVITIA.Neton.NetonMsgRefreshThirdParty msg = new MELVITIA.Neton.NetonMsgRefreshThirdParty(payload);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, OnRefreshThirdPartyResponse);
        }

        void OnRefreshThirdPartyResponse(MELVITIA.Neton.NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                if (mOnRefreshResult != null)
                {
                    mOnRefreshResult.Invoke(EnumBindThirdPartyResult.Failed);
                }

                return;
            }

            MELVITIA.Neton.NetonMsg responseMsg = talk.GetResponseMsg();

            Hashtable responseHash = UtilsJson.JsonDecode(responseMsg.payload) as Hashtable;
            Hashtable dataDic = Utils.Utils.LoadHashtable(responseHash, "data");
            Hashtable bindDic = Utils.Utils.LoadHashtable(dataDic, "bind");

            var list = Utils.Utils.LoadArrayList(bindDic, "result");

            ShareData.Instance.LocalPlayer.bindedThirdPartyDict.Clear();
            if (list != null)
            {
                foreach (Hashtable ht in list)
                {
                    BindedThridParty btp = new BindedThridParty();
                    btp.Parse(ht);
                    ShareData.Instance.LocalPlayer.bindedThirdPartyDict[btp.bindType] = btp;
                }
            }

            if (mOnRefreshResult != null)
            {
                mOnRefreshResult.Invoke(EnumBindThirdPartyResult.Success);
            }
        }


        #endregion
    }
}
