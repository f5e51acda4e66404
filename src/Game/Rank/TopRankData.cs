/*
 * Lazily created singleton that fetches three leaderboards through Neton messages: the current
 * league ranking, last season's ranking and the top guilds. Each request stores a single callback,
 * resets its data and sends a message. The reply handler parses the data, then sets a finished
 * flag and invokes the callback; the league and guild lists are parsed in coroutines run on
 * CoroutineUtil that yield every ten entries. The league and guild requests are coroutines that
 * the caller must run, and they end once that flag is set. The getters hand out the lists of the
 * most recently created info objects.
 */
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Rank
{
    public class TopRankData
    {
        private static TopRankData mInstance = null;

        // 龙榜数据
        public delegate void RequestLeagueRankInfoResponseDelegate();
        RequestLeagueRankInfoResponseDelegate mOnRequestLeagueRankInfoResponse = null;
        LeagueRankInfo mLeagueRankInfo;
        /// <summary>
        /// Set false when a league request starts and true only after parsing finishes; the public
        /// RequestLeagueRankInfo coroutine waits on it.
        /// </summary>
        bool mRequestLeagueRankInfoFinished = false;

        // 上期龙榜
        public delegate void RequestLastLeagueRankInfoResponseDelegate();
        RequestLastLeagueRankInfoResponseDelegate mRequestLastLeagueRankInfoResponse = null;
        LastLeagueRankInfo mLastLeagueRankInfo;

        // 工会榜
        public delegate void OnRequestTopGuildsResponseDelegate();
        OnRequestTopGuildsResponseDelegate mOnRequestTopGuildsResponse = null;
        bool mRequestTopGuildsFinished = false;

        //我的List
        private List<LeagueRankPlayerInfo> mLeagueRankPlayerList = new List<LeagueRankPlayerInfo>();

        //实例化排行榜列表
        private List<InfiniteListDataBase> mInsLeagueRankListg = new List<InfiniteListDataBase>();

        //上期龙榜List
        private List<LeagueRankPlayerInfo> mLastLeagueTopThreePlayerList = new List<LeagueRankPlayerInfo>();
        //实例化上期排行最后List
        private List<InfiniteListDataBase> mLastLeagueRankPlayerList = new List<InfiniteListDataBase>();
        //工会榜
        private List<TopGuild> mTopGuildList = new List<TopGuild>();

        private TopRankData()
        {
        }

        public static TopRankData Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new TopRankData();

                return mInstance;
            }
        }
        /// <summary>
        /// Does nothing until a league request has created mLeagueRankInfo; once it exists, the
        /// guild list is cleared along with the league lists.
        /// </summary>
        public void ClearData()
        {
            if (mLeagueRankInfo != null)
            {
                mLeagueRankInfo.LeagueRankPlayerList.Clear();
                mLeagueRankPlayerList.Clear();
                mTopGuildList.Clear();
            }
        }

        public IEnumerator RequestLeagueRankInfo(RequestLeagueRankInfoResponseDelegate onRequestLeagueRankInfoResponse)
        {
            mOnRequestLeagueRankInfoResponse = onRequestLeagueRankInfoResponse;
            mLeagueRankInfo = new LeagueRankInfo();
            // The getters point these fields at the info objects' own lists, so these Clear calls
            // can empty the previous league info's player list and the last-season row list.
            mLeagueRankPlayerList.Clear();
            mLastLeagueRankPlayerList.Clear();
            mRequestLeagueRankInfoFinished = false;
            RequestLeagueRankInfo();

            // Polls once per frame. Failed replies also set the flag, so the loop ends after any
            // reply, but it keeps waiting if no reply arrives.
            while (!mRequestLeagueRankInfoFinished)
            {
                yield return null;
            }
        }

        private void RequestLeagueRankInfo()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            NetonMsgLeagueFormation msg = new NetonMsgLeagueFormation(payload);
            NetonUtils.SendNetonMsg(msg, OnRequestLeagueRankInfoResponse);
        }

        private void OnRequestLeagueRankInfoResponse(NetonTalk talk)
        {
            int status = UIUtils.CheckResponseSucc(talk);

            // On failure data stays null, and LoadInfo with null leaves the rows empty, so the
            // callback still runs with empty lists.
            Hashtable data = null;

            if (status == 0)
            {
                NetonMsg responseMsg = talk.GetResponseMsg();
                Hashtable payload = responseMsg.GetPayloadHashtable();
                data = payload["data"] as Hashtable;
            }
            CoroutineUtil.Instance.StartCoroutine(LoadLeagueRankInfo(data));
        }

        //加载龙榜数据
        private IEnumerator LoadLeagueRankInfo(Hashtable dataHashtable)
        {
            // Waiting on the nested coroutine means the flag and callback come only after every
            // player is parsed.
            yield return CoroutineUtil.Instance.StartCoroutine(mLeagueRankInfo.LoadInfo(dataHashtable));
            mRequestLeagueRankInfoFinished = true;
            if (mOnRequestLeagueRankInfoResponse != null)
            {
                mOnRequestLeagueRankInfoResponse();
            }
        }

        /// <summary>
        /// Before any request this returns the private empty list. After a request the field is
        /// pointed at the info's own list, and that list is returned rather than a copy.
        /// </summary>
        public List<LeagueRankPlayerInfo> GetLeagueRankPlayerList()
        {
            if (mLeagueRankInfo != null)
            {
                mLeagueRankPlayerList = mLeagueRankInfo.LeagueRankPlayerList;
            }
            return mLeagueRankPlayerList;
        }

        public List<InfiniteListDataBase> GetInsLeagueRankItemInfo()
        {
            if (mLeagueRankInfo != null)
            {
                mInsLeagueRankListg = mLeagueRankInfo.InfiniteListDataBases;
            }
            return mInsLeagueRankListg;
        }

        ////up龙榜榜单 Request LastLeagueRank Data From Server
        public void RequestLastLeagueRankInfo(RequestLastLeagueRankInfoResponseDelegate onRequestLastLeagueRankInfoResponse)
        {
            // This request has no finished flag or coroutine; the callback alone signals
            // completion. It also runs on failure, leaving the new info's lists empty.
            mRequestLastLeagueRankInfoResponse = onRequestLastLeagueRankInfoResponse;
            mLastLeagueRankInfo = new LastLeagueRankInfo();
            mLastLeagueRankPlayerList.Clear();
            
            RequestLastLeagueRankInfo();
        }

        private void RequestLastLeagueRankInfo()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            NetonMsgLastLeagueRank msg = new NetonMsgLastLeagueRank(payload);
            NetonUtils.SendNetonMsg(msg, OnRequestLastRankInfoResponse);
        }

        private void OnRequestLastRankInfoResponse(NetonTalk talk)
        {
            int status = UIUtils.CheckResponseSucc(talk);
            if (status == 0)
            {
                NetonMsg responseMsg = talk.GetResponseMsg();
                Hashtable payload = responseMsg.GetPayloadHashtable();
                Hashtable data = payload["data"] as Hashtable;
                mLastLeagueRankInfo.LoadInfo(data);
            }
            if (mRequestLastLeagueRankInfoResponse != null)
                mRequestLastLeagueRankInfoResponse();

        }

        /// <summary>
        /// Returns the rows of the most recent last-season info, or the private list before any
        /// request.
        /// </summary>
        public List<InfiniteListDataBase> GetLastLeagueRankPlayerList()
        {
            if (mLastLeagueRankInfo != null)
            {
                mLastLeagueRankPlayerList = mLastLeagueRankInfo.InfiniteListDataBases;
            }
            return mLastLeagueRankPlayerList;
        }

        public List<TopGuild> GetTopGuildList()
        {
            return mTopGuildList;
        }

        ///////////////////
        //------------------工会排名-------------------------
        /// 请求公会列表
        public IEnumerator RequestTopGuildList(OnRequestTopGuildsResponseDelegate onRequestTopGuildsResponse)
        {
            mOnRequestTopGuildsResponse = onRequestTopGuildsResponse;
            // The guild list is cleared before sending, so GetTopGuildList returns an empty list
            // until the reply is parsed.
            mTopGuildList.Clear();
            mRequestTopGuildsFinished = false;
            RequestTopGuilds();
            while (!mRequestTopGuildsFinished)
            {
                yield return null;
            }
        }

        private void RequestTopGuilds()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            NetonMsgTopGuild msg = new NetonMsgTopGuild(payload);
            NetonUtils.SendNetonMsg(msg, OnRequestTopGuildResponse);
        }

        private void OnRequestTopGuildResponse(NetonTalk talk)
        {
            int status = UIUtils.CheckResponseSucc(talk);
            Hashtable data = null;

            if (status == 0)
            {
                NetonMsg responseMsg = talk.GetResponseMsg();
                Hashtable payload = responseMsg.GetPayloadHashtable();
                // data is null if the reply failed; LoadTopGuilds then adds nothing but still sets
                // the flag and fires the callback.
                data = payload.LoadHashtable("data");
            }

            CoroutineUtil.Instance.StartCoroutine(LoadTopGuilds(data));
        }

        private IEnumerator LoadTopGuilds(Hashtable dataHashtable)
        {

            if (dataHashtable != null)
            {
                ArrayList topGuildArrayList = dataHashtable.LoadArrayList("guild_top");
                if (topGuildArrayList != null)
                {
                    for (int i = 0; i < topGuildArrayList.Count; i++)
                    {
                        Hashtable topGuildItem = topGuildArrayList[i] as Hashtable;
                        TopGuild topGuildInfo = new TopGuild();
                        topGuildInfo.Load(topGuildItem);
                        // Entries with an empty id are dropped, but the yield below still counts
                        // them because it uses the array index.
                        if (!string.IsNullOrEmpty(topGuildInfo.guildId))
                            mTopGuildList.Add(topGuildInfo);
                        if (i % 10 == 0)
                        {
                            yield return null;
                        }
                    }
                }
            }

            mRequestTopGuildsFinished = true;

            if (mOnRequestTopGuildsResponse != null)
                mOnRequestTopGuildsResponse();
        }
    }
}
