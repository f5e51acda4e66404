/*
 * Keeps the list of pending friend applications and sends accept and reject requests for them.
 * FriendApplyData turns one server entry into fields. FriendApplyDataControl sends an "ApplyList"
 * request, rebuilds its list from the response sorted newest first, and then calls the stored
 * callback. Accept and reject each store a callback and send a message carrying the applicant uin
 * as "src"; the response handlers report the event and show hints. Accept and reject leave the
 * local list unchanged, so entries are dropped only through RemoveFriendApply or the next full
 * reload.
 */
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Logic;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Localization;
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.Social
{
    /// <summary>
    /// One pending application. Every field keeps its default value until LoadData fills it from a
    /// server hashtable.
    /// </summary>
    public class FriendApplyData
    {
        public int uin;
        public string name;
        public int online;
        public int trophyNum;
        public int leagueLevel;
        public int level;
        public int user_offline_time;
        public int time_flag;
        /// <summary>
        /// Read from the top-level "timestamp" key rather than from "info";
        /// FriendApplyDataComparsion orders the list by this value.
        /// </summary>
        public int time;

        public string bindId;
        public string bindName;
        public string bindType;
        public string guild_id;
        public string guild_name;
        /// <summary>
        /// Built by GuildSymbol.Parse from the "guild_symbol" string of the "guild_info" table.
        /// </summary>
        public GuildSymbol guildIcon;

        public FriendApplyData()
        {
            
        }
        /// <summary>
        /// Reads from four sub-tables of tb: "bindinfo", "info", "guild_info" and "leagueinfo".
        /// Only the timestamp comes from tb itself. Some fields are stored under different server
        /// keys: name comes from "user_name" and trophyNum from "medal".
        /// </summary>
        public void LoadData(Hashtable tb)
        {
            Hashtable bindinfo = Utils.Utils.LoadHashtable(tb, "bindinfo");
            bindId = Utils.Utils.LoadString(bindinfo, "bindid");
            bindName = Utils.Utils.LoadString(bindinfo, "bindname");
            bindType = Utils.Utils.LoadString(bindinfo, "bindtype");


            Hashtable info = Utils.Utils.LoadHashtable(tb, "info");
            uin = Utils.Utils.LoadInt(info, "uin");
            name = Utils.Utils.LoadString(info, "user_name");
            online = Utils.Utils.LoadInt(info, "online");
            trophyNum = Utils.Utils.LoadInt(info, "medal");
            level = Utils.Utils.LoadInt(info, "level");
            time_flag = Utils.Utils.LoadInt(info, "time_flag");
            user_offline_time = Utils.Utils.LoadInt(info, "user_offline_time");
            time = Utils.Utils.LoadInt(tb, "timestamp");

            //公会信息
            Hashtable guildInfo = Utils.Utils.LoadHashtable(tb, "guild_info");
            guild_id = Utils.Utils.LoadString(guildInfo, "guild_id");
            guild_name = Utils.Utils.LoadString(guildInfo, "guild_name");
            guildIcon = GuildSymbol.Parse(Utils.Utils.LoadString(guildInfo, "guild_symbol"));

            //段位信息
            Hashtable leagueInfo = Utils.Utils.LoadHashtable(tb, "leagueinfo");
            leagueLevel = Utils.Utils.LoadInt(leagueInfo, "current_league_level");
        }
    }

    public class FriendApplyDataControl
    {
        /// <summary>
        /// Returns the live list rather than a copy, so callers see the Clear, Sort and Remove
        /// calls made here.
        /// </summary>
        public List<FriendApplyData> FriendApplyList { get { return mFriendApplyList; } }
        public delegate void RequestFriendApplyCallback();
        public delegate void AcceptFriendApplyCallback();
        public delegate void RejectFriendApplyCallback();

        /// <summary>
        /// Each request kind has one callback slot. A second request of the same kind replaces the
        /// slot before the first response arrives, so both responses call the newer callback.
        /// </summary>
        private RequestFriendApplyCallback mRequestFriendApplyCallback;
        private AcceptFriendApplyCallback mOnFriendApplyAccepted;
        private RejectFriendApplyCallback mOnFriendApplyRejected;
        /// <summary>
        /// Set by RequestToAcceptFriendApply and read by its response handler, which formats the
        /// applicant's name into the hint text.
        /// </summary>
        private FriendApplyData mSelectedFriendApplyData;

        private List<FriendApplyData> mFriendApplyList = new List<FriendApplyData>();

        public FriendApplyDataControl()
        {
            
        }

        public void RequestFriendsApplyList(RequestFriendApplyCallback cb)
        {
            AppLogger.Info("RequestFriendsApplyList");
            mRequestFriendApplyCallback = cb;
            
            Hashtable payloadHashtable = NetonUtils.CreatePayloadWithCommonParams();
            payloadHashtable.Add("type", "ApplyList");
            
            NetonMsgFriend msg = new NetonMsgFriend(payloadHashtable);
            NetonUtils.SendNetonMsg(msg, OnRequestFriendApplyResponse);
         
        }

        /// <summary>
        /// Reloads the list only when the result is 0 and the payload has a "data" table; on
        /// failure the list keeps its previous contents. The callback runs in every case, so the
        /// caller hears back on failure too.
        /// </summary>
        void OnRequestFriendApplyResponse(NetonTalk talk)
        {
            int result = UIUtils.CheckResponseSucc(talk);
            if (result == 0)
            {
                NetonMsg respMsg = talk.GetResponseMsg();
                var payload = respMsg.GetPayloadHashtable();
                if (payload.Contains("data"))
                {
                    var data = payload["data"] as Hashtable;
                    LoadFriendApplyList(data);
                }
            }

            if (mRequestFriendApplyCallback != null)
            {
                mRequestFriendApplyCallback();
            }
        }

        /// <summary>
        /// A missing "friendapply_list" makes this return before Clear, which keeps the old
        /// entries. An empty array clears the list. Each element is cast to Hashtable by the
        /// foreach, so any other element type throws InvalidCastException.
        /// </summary>
        void LoadFriendApplyList(Hashtable payloadHashtable)
        {
            ArrayList tempList = Utils.Utils.LoadArrayList(payloadHashtable, "friendapply_list");
            if (tempList == null)
            {
                return;
            }

            mFriendApplyList.Clear();
            foreach(Hashtable data  in tempList)
            {
                var friendApplyData = new FriendApplyData();
                friendApplyData.LoadData(data);
                mFriendApplyList.Add(friendApplyData);
            }

            // Newest first: an entry with time 200 is placed before one with time 100.
            mFriendApplyList.Sort(FriendApplyDataComparsion);
        }

        /// <summary>
        /// Stores applyData as the selected record only when it is non-null, then sends an "accept"
        /// message with the applicant uin under "src".
        /// </summary>
        public void RequestToAcceptFriendApply(FriendApplyData applyData, AcceptFriendApplyCallback callback)
        {
            if(applyData != null)
            {
                mSelectedFriendApplyData = applyData;
            }
            mOnFriendApplyAccepted = callback;
            Hashtable payloadHashtable = NetonUtils.CreatePayloadWithCommonParams();
            payloadHashtable.Add("type", "accept");
            payloadHashtable.Add("src", applyData.uin);
            NetonMsgFriend msg = new NetonMsgFriend(payloadHashtable);
            NetonUtils.SendNetonMsg(msg, OnRequestToAcceptFriendApplyResponse);

        }

        void OnRequestToAcceptFriendApplyResponse(NetonTalk talk)
        {
            int result = UIUtils.CheckResponseSucc(talk);
            if (result == 0)
            {
                // The uin is read back from the request message this response belongs to, not from
                // mSelectedFriendApplyData.
                var reqPayload = talk.GetRequestMsg().GetPayloadHashtable();
                int uin = Utils.Utils.LoadInt(reqPayload, "src");
                SDKBridge.Instance.OnEventFriendApplyAccept(uin);
                // Success hint: string.Format puts the applicant's name into the localized text,
                // shown in white.
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_uifriend_friendinvite_clickaccept"), mSelectedFriendApplyData.name), Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            }
            else if(result == -507)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_friendapply_otherfriends_limit"), mSelectedFriendApplyData.name), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            }
            else if (result == -506)
            {
                // This text is not formatted with a name. FriendModule.AddFriendsPre shows the
                // same key when the local list is full.
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_friendnum_des"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            }

            // Runs whatever the result, after any hint has been shown.
            if(mOnFriendApplyAccepted !=null)
            {
                mOnFriendApplyAccepted();
            }
        }

        /// <summary>
        /// Takes a bare uin rather than a FriendApplyData, so the selected record is left
        /// unchanged.
        /// </summary>
        public void RequestToRejectFriendApply(int uin, RejectFriendApplyCallback callback)
        {
            mOnFriendApplyRejected = callback;
            Hashtable payloadHashtable = NetonUtils.CreatePayloadWithCommonParams();
            payloadHashtable.Add("type", "reject");
            payloadHashtable.Add("src", uin);
            NetonMsgFriend msg = new NetonMsgFriend(payloadHashtable);
            NetonUtils.SendNetonMsg(msg, OnRequestToRejectFriendApplyResponse);
        }

        void OnRequestToRejectFriendApplyResponse(NetonTalk talk)
        {
            int result = UIUtils.CheckResponseSucc(talk);
            if (result == 0)
            {
                var reqPayload = talk.GetRequestMsg().GetPayloadHashtable();
                int uin = Utils.Utils.LoadInt(reqPayload, "src");
                // The SDK event fires only on success, using the "src" uin read from the request.
                SDKBridge.Instance.OnEventFriendApplyRefused(uin);
            }

            if(mOnFriendApplyRejected != null)
            {
                mOnFriendApplyRejected();
            }
        }

        /// <summary>
        /// Removes only the first entry with a matching uin; an unknown uin does nothing. The match
        /// is removed after the loop ends, because removing during foreach would make List
        /// enumeration throw InvalidOperationException.
        /// </summary>
        public void RemoveFriendApply(int uin)
        {
            FriendApplyData apply = null;
            foreach(var a in mFriendApplyList)
            {
                if(a.uin == uin)
                {
                    apply = a;
                    break;
                }
            }
            if(apply != null)
            {
                mFriendApplyList.Remove(apply);
            }
        }

        /// <summary>
        /// The sign is reversed from ascending, so larger timestamps sort first. A non-null entry
        /// compares greater than null, so nulls go to the front. List.Sort is unstable, so entries
        /// with equal times may change order between loads.
        /// </summary>
        int FriendApplyDataComparsion(FriendApplyData data1, FriendApplyData data2)
        {
            if(data1 == null && data2 == null)
            {
                return 0;
            }else if(data1 != null && data2 == null)
            {
                return 1;
            }else if(data1 == null && data2 != null)
            {
                return -1;
            }else
            {
                if(data1.time < data2.time)
                {
                    return 1;
                }else if(data1.time > data2.time)
                {
                    return -1;
                }else
                {
                    return 0;
                }
            }
        }
    }
}
