/*
 * Keeps the client's mission list in a lazily created singleton and syncs it with the server
 * through Neton messages. RequestMissionData replaces the whole list from a mission-list reply.
 * RequestMissionPrize claims one mission's prize and merges the changed missions returned with it.
 * Each request stores its callbacks in public fields, overwriting earlier ones, and the reply
 * handlers invoke them after the list is updated. The prize path also records the claimed id so
 * the reply can be matched to an existing item, and it keeps the returned chest result and league
 * level for later reads.
 */
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Mission
{
    public class MissionData
    {
        private static MissionData _instance;
        /// <summary>
        /// GetMissionList hands out this same object, and LoadData clears and refills it rather
        /// than replacing it, so callers holding a reference see every reload.
        /// </summary>
        private List<MissionItem> _listMissionData = new List<MissionItem>();

        public delegate void DelegateRequestMisssionData();

        public DelegateRequestMisssionData _requestMissionData_cb;

        public delegate void DelegateRequestMisssionPrizeData();

        public DelegateRequestMisssionPrizeData _requestMissionPrizeDataSucceeded_cb;
        public DelegateRequestMisssionPrizeData _requestMissionPrizeDataFailed_cb;

        /// <summary>
        /// Id of the mission whose prize was last requested. It is set before the message is sent
        /// and read by LoadMissionDataChanged when the reply arrives, so overlapping prize requests
        /// leave only the later id.
        /// </summary>
        private int mCurrentRequestPrizeItemId;

        public MissionData()
        {
        }

        public static MissionData Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MissionData();

                return _instance;
            }
        }

        /// <summary>
        /// Replaces the list with the entries under "missionlist"; if that key is absent or is not
        /// an ArrayList, the list is left empty. The foreach casts each element to Hashtable, so a
        /// non-table element throws.
        /// </summary>
        private void LoadData(Hashtable data)
        {
            _listMissionData.Clear();
            ArrayList missionlist = data["missionlist"] as ArrayList;
            if (missionlist != null)
            {
                foreach (Hashtable ht in missionlist)
                {
                    MissionItem mitem = new MissionItem();
                    mitem.Load(ht);

                    _listMissionData.Add(mitem);
                }
            }
        }

        /// <summary>
        /// Merges a prize reply: the first entry reloads the mission that was claimed, and every
        /// other entry is appended as a new item. For example, with missions 3, 5 and 7 cached and
        /// a claim for 5, a reply list [X, Y] reloads item 5 from X and adds Y, giving four items.
        /// If the claimed id is not in the list, all entries are appended. Null entries are skipped
        /// but still count toward the index, so a null first entry means the claimed item is not
        /// reloaded.
        /// </summary>
        private void LoadMissionDataChanged(Hashtable data)
        {
            Dictionary<int, Hashtable> htDict = new Dictionary<int, Hashtable>();
            ArrayList missionlist = data["missionlist"] as ArrayList;
            if (missionlist == null)
                return;

            MissionItem curItem = null;
            for (int i = 0; i < _listMissionData.Count; ++i)
            {
                if (_listMissionData[i].id == mCurrentRequestPrizeItemId)
                {
                    curItem = _listMissionData[i];
                    break;
                }
            }

            for (int i = 0; i < missionlist.Count; ++i)
            {
                Hashtable ht = missionlist[i] as Hashtable;
                if (ht == null)
                    continue;

                if (i == 0 && curItem != null)
                {
                    curItem.Load(ht);
                }
                else
                {
                    MissionItem mitem = new MissionItem();
                    mitem.Load(ht);

                    _listMissionData.Add(mitem);
                }
            }
        }

        public void Clear()
        {
            _listMissionData.Clear();
        }

        public List<MissionItem> GetMissionList()
        {
            return _listMissionData;
        }

        public MissionItem GetMissionItem(int missionId)
        {
            for (int i = 0; i < _listMissionData.Count; ++i)
            {
                if (_listMissionData[i].id == missionId)
                {
                    return _listMissionData[i];
                }
            }

            return null;
        }

        public bool AnyMissionCompleted()
        {
            for (int i = 0; i < _listMissionData.Count; ++i)
            {
                if (_listMissionData[i].Completed)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Get the first new mission to complete, if any.
        /// </summary>
        public MissionItem GetFirstNewMissionToComplete()
        {
            // Scans in list order, so when several missions qualify the earliest one is returned.
            for (int i = 0; i < _listMissionData.Count; ++i)
            {
                MissionItem missionItem = _listMissionData[i];
                // If the mission is not completed and has been counted down period ago.
                if (!missionItem.Completed && missionItem.HasBeenCountedDown)
                {
                    return missionItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Only one callback is kept, so a second call before the reply arrives replaces it; the
        /// callback runs only on a successful response.
        /// </summary>
        public void RequestMissionData(DelegateRequestMisssionData cb)
        {
            _requestMissionData_cb = cb;
            RequestMissionDataFromServer();
        }

        private void RequestMissionDataFromServer()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            NetonMsgMissionList msg = new NetonMsgMissionList(payload);
            NetonUtils.SendNetonMsg(msg, MissionDataFromServerResponse);
        }

        private void MissionDataFromServerResponse(NetonTalk talk)
        {
            // A nonzero status means failure, and the handler returns without calling the
            // callback, leaving the previous list untouched.
            int status = UIUtils.CheckResponseSucc(talk);
            if (status != 0)
                return;
            NetonMsg responseMsg = talk.GetResponseMsg();
            Hashtable payload = responseMsg.GetPayloadHashtable();
            Hashtable data = payload["data"] as Hashtable;
            LoadData(data);

            if (_requestMissionData_cb != null)
                _requestMissionData_cb();
        }

        public int chestResultLeagueLevel { get; private set; }

        /// <summary>
        /// Chest from the last successful prize claim, or null when that reply had no
        /// "chest_result".
        /// </summary>
        private ChestResult mChestResult;
        public ChestResult ChestResult
        {
            get { return mChestResult; }
        }

        /// <summary>
        /// 请求领取任务奖品 Request prize.
        /// </summary>
        public void RequestMissionPrize(MissionItem item, DelegateRequestMisssionPrizeData onSucceeded, DelegateRequestMisssionPrizeData onFailed)
        {
            // Both callbacks replace any stored by an earlier claim, so replies to earlier claims
            // also invoke the latest pair.
            _requestMissionPrizeDataSucceeded_cb = onSucceeded;
            _requestMissionPrizeDataFailed_cb = onFailed;
            RequestMissionPrizeDataFromServer(item.id);
        }

        private void RequestMissionPrizeDataFromServer(int id)
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("dtid", id);
            mCurrentRequestPrizeItemId = id;
            NetonMsgGetMissionPrize msg = new NetonMsgGetMissionPrize(payload);
            NetonUtils.SendNetonMsg(msg, MissionPrizeDataFromServerResponse);
        }

        private void MissionPrizeDataFromServerResponse(NetonTalk talk)
        {
            int status = UIUtils.CheckResponseSucc(talk);
            if (status != 0)
            {
                if (_requestMissionPrizeDataFailed_cb != null)
                    _requestMissionPrizeDataFailed_cb();
                return;
            }

            // The claimed id is read back from the request payload ("dtid"). The lookup runs
            // before the merge below, so the SDK event receives the item before the reply reloads
            // it.
            Hashtable requestData = talk.GetRequestMsg().GetPayloadHashtable();
            int id = requestData.LoadInt("dtid");
            MissionItem missionItem = GetMissionItem(id);
            SDKBridge.Instance.OnEventDailyTaskAwardReceived(missionItem);

            NetonMsg responseMsg = talk.GetResponseMsg();
            Hashtable payload = responseMsg.GetPayloadHashtable();
            Hashtable data = payload["data"] as Hashtable;

            // The merge runs first so that AnyMissionCompleted below checks the updated list.
            LoadMissionDataChanged(data);
            chestResultLeagueLevel = data.LoadInt("chest_league_level");
            if (data.ContainsKey("chest_result"))
            {
                Hashtable chestResultHT = data.LoadHashtable("chest_result");
                mChestResult = new ChestResult();
                mChestResult.Load(chestResultHT);

                // Ships in the chest result's "ship_battle" list are pushed into the local
                // player's fleet model.
                ArrayList shipDatas = chestResultHT.LoadArrayList("ship_battle");
                ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(shipDatas);
            }
            else
                mChestResult = null;

            // Unset message dot status if no mission completed.
            if (!AnyMissionCompleted())
                ShareData.Instance.LocalPlayer.MyMessageDot.DisableDotStatus("task.mission");

            if (_requestMissionPrizeDataSucceeded_cb != null)
                _requestMissionPrizeDataSucceeded_cb();
        }
    }
}
