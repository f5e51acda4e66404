/*
 * Holds the local player's friend list and checks add requests against it. RequestFriendsList
 * sends a "list" request with the keys of the player's bound third-party accounts. A successful
 * response sets AlreadyRequestFriendsList and hands the payload to LoadFriendList. LoadFriendList
 * rebuilds mFriendList and the player's FriendUinHashSet together, then sorts the list.
 * IsMyFriend, GetFriend and Remove check that set first, so the list and the set must stay in
 * step.
 */
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Common;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.Social
{
    public class FriendModule
    {
        /// <summary>
        /// Set only by a successful list response, and never set back to false in this class.
        /// </summary>
        public bool AlreadyRequestFriendsList { get; private set; }
        public delegate void RequestFriendListCallback();

        /// <summary>
        /// Owns FriendUinHashSet, the uin index that this class keeps matched with mFriendList.
        /// </summary>
        private PlayerModel mPlayer;
        private List<Friend> mFriendList = new List<Friend>();
        private RequestFriendListCallback mOnRequestFriendListCallback;

        public List<Friend> Friends { get { return mFriendList; } }

        public FriendModule(PlayerModel player)
        {
            this.mPlayer = player;
            AlreadyRequestFriendsList = false;
        }

        public bool IsMyFriend(int playerUin)
        {
            if (mPlayer.FriendUinHashSet.Contains(playerUin))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs three checks in order: adding yourself, an existing friend, and a full list. The
        /// first check that fails shows an alert and returns false; true means all three passed.
        /// The limit is compared with mFriendList.Count, which is 0 before any list is loaded. For
        /// example, with a limit of 50, holding 50 friends returns false.
        /// </summary>
        public bool AddFriendsPre(int friendUin)
        {
            // 加自己
            if(mPlayer.Uin == friendUin)
            {
                string text = MyLocalization.GetString("text_cannotaddyourselfbefriend_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, text, UIMessageBox.Btn_Sure);
                return false;
            }
            // 已经有这个朋友
            if(IsMyFriend(friendUin))
            {
                string text = MyLocalization.GetString("text_youarefriend_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, text, UIMessageBox.Btn_Sure);
                return false;
            }
            // 超过上线
            if (mFriendList != null && mFriendList.Count >= SailCraftGlobalConfig.Instance.friendsCountLimit)
            {
                string text = MyLocalization.GetString("text_friendnum_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, text, UIMessageBox.Btn_Sure);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Without a "data" key, the list and set keep their contents and are only re-sorted. With
        /// "data" but no "friend_list", both are cleared and stay empty. A repeated uin is skipped,
        /// so the first entry for it wins.
        /// </summary>
        public void LoadFriendList(Hashtable payloadHashtable)
        {
            if(payloadHashtable.Contains("data"))
            {
                var data = payloadHashtable["data"] as Hashtable;
                ArrayList tempList = Utils.Utils.LoadArrayList(data, "friend_list");
                mFriendList.Clear();
                // Cleared together with the list so the two never disagree after a reload.
                mPlayer.FriendUinHashSet.Clear();
                if(tempList != null)
                {
                    foreach(Hashtable hab in tempList)
                    {
                        var f = new Friend();
                        f.LoadTable(hab);
                        if (!mPlayer.FriendUinHashSet.Contains(f.uin))
                        {
                            mFriendList.Add(f);
                            mPlayer.FriendUinHashSet.Add(f.uin);
                        }
                    }
                }
            }

            // Runs on every call, including when no "data" table was present.
            mFriendList.Sort(FriendItemComparison);
        }

        public void RequestFriendsList(RequestFriendListCallback callback)
        {
            AppLogger.Info("RequestFriendsList");
            mOnRequestFriendListCallback = callback;

            // Sends only the dictionary's keys; an empty dictionary sends an empty "bindinfo"
            // array.
            ArrayList keys = new ArrayList();
            foreach (var kvp in Common.ShareData.Instance.LocalPlayer.bindedThirdPartyDict)
            {
                keys.Add(kvp.Key);
            }

            Hashtable payloadHashtable = NetonUtils.CreatePayloadWithCommonParams();
            payloadHashtable.Add("type", "list");
            payloadHashtable.Add("bindinfo", keys);

            NetonMsgFriend msg = new NetonMsgFriend(payloadHashtable);
            NetonUtils.SendNetonMsg(msg, OnRequestFriendListResponse);
        }

        /// <summary>
        /// On failure the list and AlreadyRequestFriendsList stay as they were; the callback runs
        /// either way.
        /// </summary>
        private void OnRequestFriendListResponse(NetonTalk talk)
        {
            int result = UIUtils.CheckResponseSucc(talk);
            if (result == 0)
            {
                AlreadyRequestFriendsList = true;
                NetonMsg respMsg = talk.GetResponseMsg();
                var payload = respMsg.GetPayloadHashtable();
                LoadFriendList(payload);
            }

            if (mOnRequestFriendListCallback != null)
            {
                mOnRequestFriendListCallback();
            }
        }

        /// <summary>
        /// Sorts by online descending, then trophy descending, then level descending, with nulls
        /// first. For example, two friends with equal online values and 500 and 300 trophies put
        /// the 500 one first.
        /// </summary>
        int FriendItemComparison(Friend fr1, Friend fr2)
        {
            if (fr1 == null && fr2 == null)
            {
                return 0;
            }
            else if (fr1 != null && fr2 == null)
            {
                return 1;
            }
            else if (fr1 == null && fr2 != null)
            {
                return -1;
            }
            else
            {
                if(fr1.online < fr2.online)
                {
                    return 1;
                }
                else if(fr1.online > fr2.online)
                {
                    return -1;
                }
                else
                {
                    if(fr1.trophy > fr2.trophy)
                    {
                        return -1;
                    }
                    else if (fr1.trophy < fr2.trophy)
                    {
                        return 1;
                    }
                    else
                    {
                        if(fr1.level > fr2.level)
                        {
                            return -1;
                        }
                        else if(fr1.level < fr2.level)
                        {
                            return 1;
                        }
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the set before scanning the list. Returns null for a uin missing from the set,
        /// and also when the set holds a uin the list lacks.
        /// </summary>
        public Friend GetFriend(int uin)
        {
            if (mPlayer.FriendUinHashSet.Contains(uin))
            {
                foreach (var f in mFriendList)
                {
                    if(f.uin == uin)
                    {
                        return f;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the first list entry with this uin and then the uin from the set, keeping both
        /// in step. A uin not in the set changes nothing.
        /// </summary>
        public void Remove(int uin)
        {
            if (mPlayer.FriendUinHashSet.Contains(uin))
            {
                for(int index = 0; index < mFriendList.Count; index ++)
                {
                    if(mFriendList[index].uin == uin)
                    {
                        mFriendList.RemoveAt(index);
                        break;
                    }
                }
                mPlayer.FriendUinHashSet.Remove(uin);
            }
        }
    }
}
