/*
 * Client-side model of the player's achievements as the server returns them. Each achievement item
 * holds an overall amount and an ordered list of sections (SubAchievement), each with completed
 * and award-received flags. The current section is the first one that is not both completed and
 * rewarded, or else the last section. The AchievementData singleton requests the list, rebuilds
 * its list and its id lookup from the response, answers queries, and sends award claims, marking
 * the section rewarded once a claim succeeds. Display order comes from AchievementItem.CompareTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.Game.Achieve
{
    /// <summary>
    /// One section of an achievement; the integer flags status and awardReceived use 1 for true.
    /// </summary>
    public class SubAchievement
    {
        public int sectionId;
        public int status;
        public int awardReceived;

        /// <summary>
        /// target_amount和subAchievement的amount是同一个意思。starvation_arrived服务器不返回amount。
        /// </summary>
        public int targetAmount;

        public bool Completed
        {
            get {
                return status == 1;
            }
        }

        public bool AwardReceived
        {
            get {
                return awardReceived == 1;
            }
        }

        public bool WaitForReceivedAward
        {
            get {
                return Completed && !AwardReceived;
            }
        }

        public bool IsAchieved
        {
            get {
                return Completed && AwardReceived;
            }
        }

        /// <summary>
        /// Reads the keys id, status, get and target_amount from one server entry.
        /// </summary>
        public void Load(Hashtable tb)
        {
            sectionId = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "id");
            status = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "status");
            awardReceived = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "get");
            targetAmount = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "target_amount");
        }
    }

    /// <summary>
    /// One achievement, identified by a prototype id in the local database, holding the player's
    /// current amount and its sections in server order.
    /// </summary>
    public class AchievementItem: IComparable<AchievementItem>
    {
        public int achievementProtypeId;
        public int amount;
        public List<SubAchievement> subAchievementList = new List<SubAchievement>();

        public void Load(Hashtable tb)
        {
            achievementProtypeId = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "id");
            amount = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "amount");
            // Expects "subachievementlist" to be an ArrayList of Hashtables.
            ArrayList subAchievements = tb["subachievementlist"] as ArrayList;
            foreach (Hashtable itemHash in subAchievements)
            {
                SubAchievement subAchievement = new SubAchievement();
                subAchievement.Load(itemHash);
                subAchievementList.Add(subAchievement);
            }
        }

        /// <summary>
        /// Looked up from DataBase on every access; AchievementData drops items whose prototype is
        /// not found.
        /// </summary>
        public AchieveProtype Protype
        {
            get { return DataBase.Instance.GetAchieveProtype(achievementProtypeId); }
        }

        /// <summary>
        /// Walks the sections in order. Any section before the last that is not both completed and
        /// rewarded is returned at once; otherwise the last section is returned. Example:
        /// [completed and rewarded, completed only, not completed] returns the second. An empty
        /// list returns null.
        /// </summary>
        public SubAchievement CurrentSubAchievement
        {
            get {
                SubAchievement curSubAchievement = null;

                for (int i = 0; i < subAchievementList.Count; i++)
                {
                    SubAchievement subAchievement = subAchievementList[i];
                    if (i < subAchievementList.Count - 1)
                    {
                        if (subAchievement.Completed == false || subAchievement.AwardReceived == false)
                        {
                            curSubAchievement = subAchievement;
                            break;
                        }
                    }
                    else
                    {
                        curSubAchievement = subAchievement;
                    }
                }

                return curSubAchievement;
            }
        }

        /// <summary>
        /// Applies the same rule as CurrentSubAchievement but returns the index, or -1 when there
        /// are no sections. The two must stay in step, because Progress uses this index on the
        /// prototype's section list.
        /// </summary>
        public int CurrentIndex
        {
            get {
                int curSubAchievementIndex = -1;
                for (int i = 0; i < subAchievementList.Count; i++)
                {
                    SubAchievement subAchievement = subAchievementList[i];
                    if (i < subAchievementList.Count - 1)
                    {
                        if (subAchievement.Completed == false || subAchievement.AwardReceived == false)
                        {
                            curSubAchievementIndex = i;
                            break;
                        }
                    }
                    else
                    {
                        curSubAchievementIndex = i;
                    }
                }

                return curSubAchievementIndex;
            }
        }

        /// <summary>
        /// 和this.CurrentSubAchievement.IsAchieved是同一个意思（是否完成了全部成就）
        /// 这个字段暂时没使用，为了不改code，保留。
        /// </summary>
        /// <value><c>true</c> if this instance is achieved; otherwise, <c>false</c>.</value>
        public bool IsAchieved
        {
            get {
                return CurrentSubAchievement.IsAchieved;
            }
        }

        /// <summary>
        /// Divides the overall amount by the current section's required amount from the prototype;
        /// for example, 30 of 50 gives 0.6. Prototype sections are taken to line up by index with
        /// the server's sections.
        /// </summary>
        public float Progress
        {
            get {
                int needAmount = Protype._listSections[CurrentIndex]._amount;
                int curAmount = amount;
                return (float)curAmount / (float)needAmount;
            }
        }

        /// <summary>
        /// 通过sectionId找到该成就条目;默认返回值为null
        /// </summary>
        public SubAchievement GetSubAchievement(int sectionId)
        {
            // Linear search where the first matching section id wins.
            foreach (SubAchievement subAchievement in subAchievementList)
            {
                if (subAchievement.sectionId == sectionId)
                {
                    return subAchievement;
                }
            }

            return null;
        }

        /// <summary>
        /// 排序算法-返回一个int值,用于确定排序结果。
        /// </summary>
        public int CompareTo(AchievementItem other)
        {
            // Order: items with an award waiting come first; then items with every section
            // achieved; then higher current index; then higher Progress. Each step yields -1 when
            // this item goes first, 1 when the other does, and 0 on a full tie.
            SubAchievement mySubAchievement = CurrentSubAchievement;
            SubAchievement otherSubAchievement = other.CurrentSubAchievement;

            //0.将awardReceived = 0的条目 放在awardRecevied=1的条目之前
            if (mySubAchievement.WaitForReceivedAward)
            {
                if (otherSubAchievement.WaitForReceivedAward)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (otherSubAchievement.WaitForReceivedAward)
                {
                    return 1;
                }
                else
                {
                    //1.比较最后一个已完成了的条目顺序,已完成条目之后的(未完成的条目)数据都不用参考，因为当前条目已所有的子条目都完成了。
                    if (mySubAchievement.IsAchieved)
                    {
                        if (otherSubAchievement.IsAchieved)
                        {
                            return 0;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        if (otherSubAchievement.IsAchieved)
                        {
                            return 1;
                        }
                        else
                        {
                    //2.Index大的排在前面。
                            if (CurrentIndex > other.CurrentIndex)
                            {
                                return -1;
                            }
                            if (CurrentIndex < other.CurrentIndex)
                            {
                                return 1;
                            }
                    //3.如果Current index相等，则比较Progress；Progress大的排在前面。
                            if (Progress > other.Progress)
                            {
                                return -1;
                            }
                            if (Progress < other.Progress)
                            {
                                return 1;
                            }
                            return 0;
                        }
                    }
                }
            }
        }
    }

    public class AchievementData
    {
        private static AchievementData mInstance;

        /// <summary>
        /// A process-wide instance, created on first access.
        /// </summary>
        public static AchievementData Instance
        {
            get {
                if (mInstance == null)
                {
                    mInstance = new AchievementData();
                }
                return mInstance;
            }
        }

        private List<AchievementItem> mAchievementItemList = new List<AchievementItem>();

        public List<AchievementItem> AchievementList
        {
            get {
                return mAchievementItemList;
            }
        }

        /// <summary>
        /// Maps prototype id to the same item objects held in mAchievementItemList; the two
        /// collections are rebuilt together.
        /// </summary>
        Dictionary<int,AchievementItem> mAchievementDict = new Dictionary<int, AchievementItem>();
        private Action mRequestAchievementDataCallback;

        /// <summary>
        /// Stores the callback, replacing any earlier one, clears the list immediately, and sends
        /// the list request. The callback runs only if the response succeeds.
        /// </summary>
        public void RequestAchievementData(Action requestAchievementDataCallback)
        {
            mRequestAchievementDataCallback = requestAchievementDataCallback;
            mAchievementItemList.Clear();
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            NetonMsg req = new NetonMsgAchieveList(payload);
            NetonUtils.SendNetonMsg(req, OnAchievementListMsgResponse);
        }

        void OnAchievementListMsgResponse(NetonTalk talk)
        {
            int status = UIUtils.CheckResponseSucc(talk);
            if (status != 0)
            {
                return;
            }

            // Both collections are rebuilt from scratch. Prototype ids must be unique within a
            // response, because Dictionary.Add throws on a repeated key.
            mAchievementItemList.Clear();
            mAchievementDict.Clear();
            NetonMsg resq = talk.GetResponseMsg();
            Hashtable dic = resq.GetPayloadHashtable();
            Hashtable dataTable = dic["data"] as Hashtable;
            if (dataTable != null)
            {
                ArrayList list = dataTable["achievementlist"] as ArrayList;
                if (list != null)
                {
                    foreach (Hashtable item in list)
                    {
                        AchievementItem achievementItem = new AchievementItem();
                        achievementItem.Load(item);
                        if (achievementItem.Protype == null)
                        {
                            continue;
                        }
                        mAchievementItemList.Add(achievementItem);

                        mAchievementDict.Add(achievementItem.achievementProtypeId,achievementItem);
                    }
                }
            }

            if (mRequestAchievementDataCallback != null)
            {
                mRequestAchievementDataCallback();
            }
        }

        /// <summary>
        /// Returns the index of the first item whose current section awaits its award, or 0 when
        /// none does, which is the same result as a match on the first item.
        /// </summary>
        public int GetFirstAccomplishedAchievementIndex()
        {
            for (int i = 0; i < mAchievementItemList.Count; i++)
            {
                AchievementItem item = mAchievementItemList[i];
                if (item != null && item.CurrentSubAchievement.WaitForReceivedAward)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Counts completed sections among the first three; items with fewer than three sections
        /// give 0. For example, statuses 1, 1, 0 give 2.
        /// </summary>
        public int GetAchieveItemStatus(AchievementItem itemData)
        {
            List<SubAchievement> listSubAchievments = itemData.subAchievementList;
            int confidence = 0;
            if (listSubAchievments.Count >= 3)
            {
                if (listSubAchievments[0].status == 1)//已经达成
                {
                    confidence++;
                }
                if (listSubAchievments[1].status == 1)//已经达成
                {
                    confidence++;
                }
                if (listSubAchievments[2].status == 1)//已经达成
                {
                    confidence++;
                }
            }

            return confidence;
        }

        /// <summary>
        /// Finds a prototype section by its id and returns null when none matches.
        /// </summary>
        public AchieveProtype.Section GetSection(int protypeid, int subid)
        {
            AchieveProtype protype = DataBase.Instance.GetAchieveProtype(protypeid);

            for (int i = 0; i < protype._listSections.Count; i++)
            {
                if (protype._listSections[i]._id == subid)
                {
                    return protype._listSections[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike CurrentSubAchievement, this picks the first section whose award has not been
        /// received, whatever its completion state, and falls back to the last section.
        /// </summary>
        public SubAchievement GetCurSubAchieve(AchievementItem itemData)
        {
            List<SubAchievement> listSubAchievments = itemData.subAchievementList;

            for (int i = 0; i < listSubAchievments.Count; i++)
            {
                if (listSubAchievments[i].awardReceived == 0)
                {
                    return listSubAchievments[i];
                }
            }

            return listSubAchievments[listSubAchievments.Count - 1];
        }

        public AchievementItem GetAchievementItem(int protypeid)
        {
            for (int i = 0; i < mAchievementItemList.Count; i++)
            {
                if (mAchievementItemList[i].achievementProtypeId == protypeid)
                {
                    return mAchievementItemList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// True when any item's current section is completed but not yet rewarded.
        /// </summary>
        public bool AnyArchieveWaitForReceiveAward()
        {
            for (int i = 0; i < mAchievementItemList.Count; i++)
            {
                AchievementItem item = mAchievementItemList[i];
                if (item != null && item.CurrentSubAchievement.WaitForReceivedAward)
                {
                    return true;
                }
            }
            
            return false;
        }

        Action<AchievementItem, SubAchievement> mOnRequestAchievementAwardResponse;
        /// <summary>
        /// A claim is sent only when the current section is completed and not yet rewarded;
        /// otherwise nothing is sent and the callback is neither stored nor called. Only one
        /// callback is held, so a later claim replaces an earlier one.
        /// </summary>
        public void RequestAchievementAward(AchievementItem achievementItem, Action<AchievementItem, SubAchievement> requestAchievementAwardCallback)
        {
            SubAchievement subAchievement = achievementItem.CurrentSubAchievement;
            
            if (subAchievement.Completed == true && subAchievement.AwardReceived == false)
            {
                mOnRequestAchievementAwardResponse = requestAchievementAwardCallback;

                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("id", achievementItem.achievementProtypeId);
                payload.Add("sectionid", subAchievement.sectionId);
                NetonMsg req = new NetonMsgGetAchievePrize(payload);
                NetonUtils.SendNetonMsg(req, OnRequestAchievementAwardResponse);
            }
        }

        /// <summary>
        /// On success, the ids for the SDK event are read back from the request payload. The local
        /// update and the callback happen only if the response carries data.award_data with a known
        /// achievement_id.
        /// </summary>
        void OnRequestAchievementAwardResponse(NetonTalk talk)
        {
            int status = UIUtils.CheckResponseSucc(talk);
            if (status != 0)
            {
                return;
            }

            //成功领取成就奖励
            Hashtable payload = talk.GetRequestMsg().GetPayloadHashtable();
            int achievementId = Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "id");
            int sectionId = Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "sectionid");
            Bridge.SDKBridge.Instance.OnEventAchievementAwardReceived(GetAchievementItem(achievementId), sectionId);
            
            NetonMsg resq = talk.GetResponseMsg();
            string transaction = talk.Transaction;
            Hashtable dic = resq.GetPayloadHashtable();
            if (dic.ContainsKey("data"))
            {
                Hashtable dataTable = dic["data"] as Hashtable;
                if (dataTable.ContainsKey("award_data"))
                {
                    Hashtable baseTable = dataTable["award_data"] as Hashtable;
                    int aId = Telnenex.SailCraft.Utils.Utils.LoadInt(baseTable, "achievement_id");
                    
                    if (baseTable.ContainsKey("award"))
                    {
                        Hashtable awardTable = baseTable["award"] as Hashtable;
                        int gem = Telnenex.SailCraft.Utils.Utils.LoadInt(awardTable, "gem");
                    
                        LoggerSingleton<AppLogger>.Info("Received achievement: {0}, section: {1}, award: {2}", aId, sectionId, gem);
                    }
                    
                    if (mAchievementDict.ContainsKey(aId))
                    {
                        var itemData = mAchievementDict[aId];
                        var subAchievement = itemData.GetSubAchievement(sectionId);
                        if (subAchievement != null)
                        {
                            // Marking the section locally lets CurrentSubAchievement advance
                            // without fetching the list again.
                            subAchievement.awardReceived = 1;
                        }
                        
                        // Clears the achievement message dot once nothing is left to claim.
                        if (AnyArchieveWaitForReceiveAward() == false)
                        {
                            ShareData.Instance.LocalPlayer.MyMessageDot.DisableDotStatus("task.achievement");
                        }

                        // subAchievement can be null here if no section matched the id.
                        if (mOnRequestAchievementAwardResponse != null)
                        {
                            mOnRequestAchievementAwardResponse(itemData, subAchievement);
                        }
                    }
                }
            }
        }
    }

}
