/*
 * Keeps the guild chat feed for one player: requests the history from the server, rebuilds the
 * list from several server lists sorted by timestamp, and then merges live pushes into it. Pushes
 * are routed by subtype and by chat type. Each route adds, updates or removes entries, mirrors the
 * change by index into UIGuild when that window is active, and otherwise lights the "guild.notify"
 * message dot. Some pushes also update the player's guild state and fire player callbacks.
 * WorldChatContent is a separate record filled from a world chat Hashtable.
 */
namespace Telnenex.SailCraft.Game.Logic {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Game.Common;
    using ShipModels;
    using UI.Dialog;
    using UI;
    using UICommon;
    using Utils;

    using Telnenex.SailCraft.Game.GuildChat;
    
    using MELVITIA.Neton;
    
    using UnityEngine;
    
#region WorldChat
    public class WorldChatContent {
        public string word;
        public int uin;
        public string name;
        public int level;
        public string guildName;
        public string guildId;
        public GuildSymbol guildSymbol;
        public int medal;
        public int isChairman;

        /// <summary>
        /// Every field except guildSymbol passes its current value as the default, so a key missing
        /// from tb leaves that field unchanged. guildSymbol is always re-parsed.
        /// </summary>
        public void Load(Hashtable tb) {
            this.word = Utils.LoadString(tb, "word", this.word);
            this.uin = Utils.LoadInt(tb, "uin", this.uin);
            this.name = Utils.LoadString(tb, "name", this.name);
            this.level = Utils.LoadInt(tb, "level", this.level);

            this.guildName = Utils.LoadString(tb, "guild", this.guildName);
            this.guildId = Utils.LoadString(tb, "guild_id", this.guildId);
            this.guildSymbol = GuildSymbol.Parse(Utils.LoadString(tb, "guild_symbol"));
            this.medal = Utils.LoadInt(tb, "medal", this.medal);
            this.isChairman = Utils.LoadInt(tb, "ischairman", this.isChairman);
        }
    }
#endregion

    /// <summary>
    /// GuildChatItemList is the shared feed. When UIGuild is active, the code removes and updates
    /// UIGuild rows by their list index, so the UI rows must stay in the same order as this list.
    /// </summary>
    public class ChatModule {
        
        /// <summary>
        /// Set from the push's guild_reputation field on the local player's chat module. A push
        /// replaces this value; it does not add to it.
        /// </summary>
        public int guildMedal;
        
        private ShipModels.PlayerModel mPlayer;
        private bool mHasLoadGuildChatHistory = false;
        /// <summary>
        /// Compared with differences of TimeUtils.GetTimeStamp values, so it is in that function's
        /// units.
        /// </summary>
        private const int GUILD_CHAT_HISTORY_TIMEDOUT = 10;

        public delegate void OnRequestGuildChatHistorySucceedDelegate();

        /// <summary>
        /// Holds the callback from the most recent accepted history request; a push that finds
        /// history unloaded reuses it.
        /// </summary>
        private OnRequestGuildChatHistorySucceedDelegate mOnRequestGuildChatHistorySucceed;

        public List<GuildChatBase> GuildChatItemList = new List<GuildChatBase>();
        public delegate void OnReceiveGuildChat(GuildChatBase content);
        public OnReceiveGuildChat onReceiveGuildChat;
        /// <summary>
        /// Starts at -1, so GuildChatHistoryTimedout is true before the first successful load.
        /// </summary>
        private long mLastLoadGuildChatHistoryTimestamp = -1;
        public ChatModule ( PlayerModel player ) {
            this.mPlayer = player;
        }

        public bool HasLoadGuildChatHistory {
            get {
                return this.mHasLoadGuildChatHistory;
            }
        }

        /// <summary>
        /// Example: loaded at 1000, then at 1011 the difference is 11 &gt; 10, so true; at 1010 the
        /// difference is exactly 10, so false.
        /// </summary>
        public bool GuildChatHistoryTimedout {
            get {
                return (TimeUtils.GetTimeStamp() - this.mLastLoadGuildChatHistoryTimestamp) > GUILD_CHAT_HISTORY_TIMEDOUT;
            }
        }


        /// <summary>
        /// Resetting the loaded flag lets the next push trigger a fresh history request.
        /// </summary>
        public void ClearGuildChat () {
            if (this.GuildChatItemList != null) {
                this.GuildChatItemList.Clear();
            }
            this.mHasLoadGuildChatHistory = false;
        }

        /// <summary>
        /// Does nothing, and keeps the previous callback, when the player has no guild id.
        /// Otherwise the new callback replaces any earlier one.
        /// </summary>
        public void RequestGuildChatHistory (OnRequestGuildChatHistorySucceedDelegate onRequestGuildChatHistorySucceed) {
            if (!string.IsNullOrEmpty(this.mPlayer.MyGuild.GuildId)) {
                this.mOnRequestGuildChatHistorySucceed = onRequestGuildChatHistorySucceed;
                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("op", 23);
                payload.Add("subcmd", "msg_list");
                payload.Add("guild_id", this.mPlayer.MyGuild.GuildId);
                NetonMsgGuild msg = new NetonMsgGuild(payload);
                NetonUtils.SendNetonMsg(msg, OnRequestGuildChatHistoryResponse);
            }
        }

        /// <summary>
        /// On a failed response it returns before touching any state, so mHasLoadGuildChatHistory
        /// stays false and a later push will request the history again.
        /// </summary>
        private void OnRequestGuildChatHistoryResponse(NetonTalk talk) {
            int errorCode = Game.UI.UIUtils.CheckResponseSucc(talk);
            if (errorCode < 0) {
                return;
            }
            this.mHasLoadGuildChatHistory = true;
            // The list is cleared here, so any pushes merged before the response arrived are
            // dropped and replaced by the server's lists.
            this.GuildChatItemList.Clear();
            this.mLastLoadGuildChatHistoryTimestamp = TimeUtils.GetTimeStamp();
            NetonMsg resMsg = talk.GetResponseMsg();
            Hashtable payload = resMsg.GetPayloadHashtable();
            Hashtable dataTable = Utils.LoadHashtable(payload, "data");

            // The four lists below are appended in the order apply, chat, notify, donation; the
            // final sort decides the display order.
            if (dataTable.ContainsKey("apply_list")) {
                ArrayList arrayList = Utils.LoadArrayList(dataTable, "apply_list");
                if (arrayList != null) {
                    for (int i = 0; i < arrayList.Count; i++) {
                        Hashtable applyTable = arrayList[i] as Hashtable;
                        GuildChatBase guildChatBaseItem = GuildChatBase.Parse(applyTable);
                        this.GuildChatItemList.Add(guildChatBaseItem);
                    }
                }
            }

            if (dataTable.ContainsKey("chat_list")) {
                ArrayList arrayList = Utils.LoadArrayList(dataTable, "chat_list");
                if (arrayList != null) {
                    for (int i = 0; i < arrayList.Count; i++) {
                        Hashtable applyTable = arrayList[i] as Hashtable;
                        GuildChatBase guildChatBaseItem = GuildChatBase.Parse(applyTable);
                        this.GuildChatItemList.Add(guildChatBaseItem);
                    }
                }
            }

            if (dataTable.ContainsKey("notify_list")) {
                ArrayList arrayList = Utils.LoadArrayList(dataTable, "notify_list");
                if (arrayList != null) {
                    for (int i = 0; i < arrayList.Count; i++) {
                        Hashtable applyTable = arrayList[i] as Hashtable;
                        GuildChatBase guildChatBaseItem = GuildChatBase.Parse(applyTable);
                        this.GuildChatItemList.Add(guildChatBaseItem);
                    }
                }
            }

            if (dataTable.ContainsKey("donation_list")) {
                ArrayList arrayList = Utils.LoadArrayList(dataTable, "donation_list");
                if (arrayList != null) {
                    for (int i = 0; i < arrayList.Count; i++) {
                        Hashtable applyTable = arrayList[i] as Hashtable;
                        GuildChatBase guildChatBaseItem = GuildChatBase.Parse(applyTable);
                        this.GuildChatItemList.Add(guildChatBaseItem);
                    }
                }
            }

            // Any of the three timer keys missing from the block resets that guild timer to 0. If
            // the whole block is missing, the timers are left unchanged.
            if (dataTable.ContainsKey("donation_time_info")) {
                Hashtable donationTab = Utils.LoadHashtable(dataTable, "donation_time_info");
                if (donationTab.ContainsKey("donation_cd_remain_time")) {
                    this.mPlayer.MyGuild.DonationRestTime = Utils.LoadLong(donationTab, "donation_cd_remain_time");    
                } else {
                    this.mPlayer.MyGuild.DonationRestTime = 0;
                }
                if (donationTab.ContainsKey("request_donation_remain_time")) {
                    this.mPlayer.MyGuild.RequestDonationShipRestTime = Utils.LoadLong(donationTab, "request_donation_remain_time");    
                } else {
                    this.mPlayer.MyGuild.RequestDonationShipRestTime = 0;
                }
                if (donationTab.ContainsKey("daily_donation_left_time")) {
                    this.mPlayer.MyGuild.EveryDayRestDonationTime = Utils.LoadLong(donationTab, "daily_donation_left_time");
                } else {
                    this.mPlayer.MyGuild.EveryDayRestDonationTime = 0;
                }
            }
            
            if (dataTable.ContainsKey("donation_limit_info")) {
                Hashtable limitTab = Utils.LoadHashtable(dataTable, "donation_limit_info");
                this.mPlayer.MyGuild.donationRemainExpPerDay = Utils.LoadInt(limitTab, "remain_exp_per_day");
            }

            // Sorts ascending by timestamp. List.Sort is not stable, so entries with equal
            // timestamps may change order.
            this.GuildChatItemList.Sort(SortGuildHistoryChat);

            if (this.mOnRequestGuildChatHistorySucceed != null) {
                this.mOnRequestGuildChatHistorySucceed();
            }
        }

        /// <summary>
        /// Returns -1, 0 or 1 by plain comparison, which gives ascending timestamp order: item1 at
        /// 5 and item2 at 9 returns -1, so item1 comes first.
        /// </summary>
        public int SortGuildHistoryChat (GuildChatBase item1, GuildChatBase item2) {
            if (item1.timestamp > item2.timestamp) {
                return 1;
            }else if (item1.timestamp < item2.timestamp) {
                return -1;
            }
            return 0;
        }

        public void GuildChatPushCallback(object message) {
            // A direct cast, so a message of any other type throws InvalidCastException.
            NetonMsgGuildChatPush msg = (NetonMsgGuildChatPush)message;
            Hashtable payload = msg.GetPayloadHashtable();
            Hashtable chatParsedData = Utils.LoadHashtable(payload, "data");
            GuildChatType chatType = GuildChatBase.ParseChatType(chatParsedData);

            string subType = Utils.LoadString(chatParsedData, "subtype");
            //推送数据需要保存当前军团的增加或减少战术积分
            int changeMedal = Utils.LoadInt(chatParsedData, "guild_reputation");

            if (ShareData.Instance.LocalPlayer != null) {
                // Zero is treated as no change and is not stored, so a value can never be reset to
                // 0 by a push.
                if (changeMedal != 0) {
                    ShareData.Instance.LocalPlayer.MyChat.guildMedal = changeMedal;
                    if (UIGuild.IsActive()) {
                        UIGuild.Instance.RefreshGuildMdedalCount();
                    }
                }
            }
            //点击查看信息或者直接点击同意或者拒绝按钮
            if (string.Equals(subType, "process_apply")) {
                string messageId = Utils.LoadString(chatParsedData, "msgid");
                string isValid = Utils.LoadString(chatParsedData, "prosscmd");
                Hashtable applyData = Utils.LoadHashtable(chatParsedData, "applyuser");
                string applyUserName = Utils.LoadString(applyData, "user_name");
                Hashtable checkData = Utils.LoadHashtable(chatParsedData, "prossuser");
                string processerUserName = Utils.LoadString(checkData, "user_name");

                //删除入队申请的信息
                for (int i = 0; i < this.GuildChatItemList.Count; i++) {
                    GuildChatBase item = this.GuildChatItemList[i];
                    if (item.mGuildChatType.Equals(GuildChatType.RequestJoin)) {
                        GuildChatRequestJoin requestJoinItem = item as GuildChatRequestJoin;
                        if (string.Equals(requestJoinItem.messageId, messageId)) {
                            this.GuildChatItemList.Remove(item);
                            if (UIGuild.IsActive()) {
                                UIGuild.Instance.RemoveGuildChatItem(i);
                            }
                            return;
                        }
                    }
                }
            }else{
                // Everything except process_apply goes through this branch and is parsed into a
                // typed entry first.
                GuildChatBase chatBase = GuildChatBase.Parse (chatParsedData);
                if (chatType == GuildChatType.Chat) { //只有工会聊天消息才有可视化聊天内容
                    // Pushes that echo the local player's own chat are logged and dropped, before
                    // anything is added to the list.
                    if (chatBase.uin == ShareData.Instance.LocalPlayer.Uin) {
                        LoggerSingleton<AppLogger>.Info("Receive GuildChatContent Push send by Local Player {0}",chatBase.uin);
                        return;
                    }
                    ArrayList contentList = Utils.LoadArrayList(chatParsedData, "content_list");
                    if (contentList != null && contentList.Count > 0) {
                        for (int i = 0; i < contentList.Count; i++) {
                            string content = contentList[i].ToString();
                            GuildChatContent guildChatContent = GuildChatContent.CreateGuildChatContent(chatBase,content);
                            // Each content string becomes its own entry at base timestamp plus its
                            // index, so pieces keep their order after sorting. Example: base 500
                            // with three strings gives 500, 501 and 502.
                            guildChatContent.timestamp = chatBase.timestamp + i;
    
                            this.GuildChatItemList.Add(guildChatContent);

                            if (UIGuild.IsActive()) {
                                this.onReceiveGuildChat(guildChatContent);
                            }
                        }
                        // The dot is set once per push, after all content pieces are added, and
                        // only when the guild window is closed.
                        if (!UIGuild.IsActive()) {
                            this.mPlayer.MyMessageDot.EnableDotStatus("guild.notify");
                        }
                    }
                }else if (chatBase is GuildChatNotification) {
                    // Notifications are added to the list before any side effects, whatever their
                    // type.
                    this.GuildChatItemList.Add(chatBase);
                    GuildChatNotification notifyPush = chatBase as GuildChatNotification;
                    if (notifyPush.notifyType == NotifyType.Quit) {
                        //清除离开者的捐赠信息
                        this.RemoveGuildDonationMessage(notifyPush.uin);
                        if (this.mPlayer.OnGuildMemberEnterOrExitGuildChange != null) {
                            this.mPlayer.OnGuildMemberEnterOrExitGuildChange();
                        }
                    }else if (notifyPush.notifyType == NotifyType.AgreeApply 
                     || notifyPush.notifyType == NotifyType.Join) {
                        if (this.mPlayer.OnGuildMemberEnterOrExitGuildChange != null) {
                            this.mPlayer.OnGuildMemberEnterOrExitGuildChange();
                        }
                    }
                    if (notifyPush.notifyType == NotifyType.Remove) {
                        //被踢，需要显示简易提醒对话框并刷新界面，还有通知UIGuildInfo刷新界面
                        if (notifyPush.uin == this.mPlayer.Uin) {
                            string content = notifyPush.notifyContent;
                            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(content,Vector3.zero,ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1.0f, 300f);     
                            //刷新界面
                            if(UIGuild.IsActive()) {
                                UIGuild.Instance.OnCloseButtonClick();
                            }
                            this.mPlayer.MyGuild.Clear();
                            this.ClearGuildChat();
                        }
                        if (this.mPlayer.OnGuildMemberEnterOrExitGuildChange != null) {
                            LoggerSingleton<AppLogger>.Info("公会剔除人了，收到了Push，执行注册过了的通知！");
                            this.mPlayer.OnGuildMemberEnterOrExitGuildChange();
                        }
                    }else if (notifyPush.notifyType == NotifyType.Promotion 
                            || notifyPush.notifyType == NotifyType.Demotion) {
                        // When the local player's rank changes, the stored position is updated and
                        // the guild info is refreshed before the member-type callback runs.
                        if (notifyPush.uin == this.mPlayer.Uin) {
                            this.mPlayer.MyGuild.UpgradeGuildPositionType(notifyPush.guildPositionType);
                            UIGuild.Instance.RefreshGuildInfo();
                        }
                        if (this.mPlayer.OnGuildMemberTypeChanged != null) {
                            this.mPlayer.OnGuildMemberTypeChanged(notifyPush);
                        }
                    }

                    if (this.onReceiveGuildChat != null && UIGuild.IsActive()) {
                        this.onReceiveGuildChat(chatBase);
                    }

                    if (!UIGuild.IsActive()) {
                        this.mPlayer.MyMessageDot.EnableDotStatus("guild.notify");
                    }
                }else if (chatBase is GuildChatDonation) {
                    GuildChatDonation chatDonation = chatBase as GuildChatDonation;
                    // A completed donation closes the donation popup if it is showing this uin,
                    // then removes that uin's first donation entry.
                    if (chatDonation.mDonationStatus == GuildChatDonation.DonationStatus.CompleteDonation) {
                        LoggerSingleton<AppLogger>.Info("完成捐赠移除掉!!!");
                        //是否存在Uin == chatBase.Uin
                        if (UIPopDonationShipItemInfo.IsActive() && UIPopDonationShipItemInfo.Instance.guildChatDonation.uin == chatBase.uin) {
                            UIPopDonationShipItemInfo.Instance.gameObject.SetActive(false);
                        }
                        this.RemoveGuildDonationMessage(chatBase.uin);
                    }else if (chatDonation.mDonationStatus == GuildChatDonation.DonationStatus.UpdateDonation) {
                        // An update changes the existing entry in place and adds nothing; if no
                        // entry matches, the push is dropped.
                        this.UpdateGuildChatDonationData(chatBase);
                    }else if (chatDonation.mDonationStatus == GuildChatDonation.DonationStatus.RequestDonation) {
                        //特俗处理多次捐赠得需求
                        this.RemoveGuildDonationMessage(chatDonation.uin);
                        // The old entry is removed before the new one is added, so this path keeps
                        // at most one request entry per uin.
                        this.GuildChatItemList.Add(chatBase);
                        if (this.onReceiveGuildChat != null && UIGuild.IsActive()) {
                            this.onReceiveGuildChat(chatBase);
                        }

                        if (!UIGuild.IsActive()) {
                            this.mPlayer.MyMessageDot.EnableDotStatus("guild.notify");
                        }
                    }else if (chatDonation.mDonationStatus == GuildChatDonation.DonationStatus.DonationNotify) {
                        // Every donation notice is queued on the guild. The popup is shown right
                        // away only when no battle, matchmaking, splash, transition, chest effect,
                        // donation popup or league chest dialog is in the way.
                        this.mPlayer.MyGuild.DonationNotifyList.Add(chatDonation);
                        if (!(GameState.GameStateMachine.Instance.Current is GameState.BattleState 
                        || UI.UIFindingEnemy.IsActive
                        || UI.UISplash.IsActive 
                        || UI.UIPopDonationInfo.IsActive()
                        || UI.UIBattleTransition.IsActive
                        || Game.Common.UIChestEffect.IsActive
                        || UIDialogManager.Instance.IsDialogOpen("UILeagueChestReward"))) {
                            Game.UI.UIPopDonationInfo.Instance.SetData(chatDonation);
                        }
                    }

                }else{
                    this.GuildChatItemList.Add(chatBase);
                    if (this.onReceiveGuildChat != null && UIGuild.IsActive()) {
                        this.onReceiveGuildChat(chatBase);
                    }

                    if (!UIGuild.IsActive()) {
                        this.mPlayer.MyMessageDot.EnableDotStatus("guild.notify");
                    }
                }

                // Any push that gets this far while the player is in a guild with unloaded history
                // starts a history request, reusing the last stored callback.
                if (!string.IsNullOrEmpty(this.mPlayer.MyGuild.guildId) 
                && !this.mHasLoadGuildChatHistory) {
                    this.RequestGuildChatHistory(this.mOnRequestGuildChatHistorySucceed);
                }

                // Refreshes the guild ship status icon only while the town HUD is active in the
                // hierarchy.
                if (UI.UITownHud.Instance != null && UI.UITownHud.Instance.gameObject.activeInHierarchy) {
                    Game.Common.ShareData.Instance.LocalFleetView.GuildShipView.ShowGuildShipStatusIcon();
                }
            }
        }

        /// <summary>
        /// Sends op 11 with the content strings. The payload carries no guild id beyond the common
        /// parameters.
        /// </summary>
        public void SendGuildChat (ArrayList contentArrayList) {

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", 11);
            payload.Add("content_list", contentArrayList);
            NetonMsgGuild msg = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(msg, SendGuildChatResponse);
        }

        /// <summary>
        /// Success needs no handling here, and the push handler drops echoes of the local player's
        /// own messages, so this method does not add the sent text to the feed.
        /// </summary>
        private void SendGuildChatResponse (NetonTalk talk) {
            int errorCode = Game.UI.UIUtils.CheckResponseSucc(talk);
            if (errorCode < 0) {
                LoggerSingleton<AppLogger>.Debug("Send guild chat failed.");
                return;
            }
        }
        
        //将已经捐赠的和正在捐赠的相关信息删除掉
        private void RemoveGuildDonationMessage (int uin) {
            // Removes only the first donation entry with this uin, then returns. The UI row at the
            // same index i is removed, which relies on the list order and the UI order being the
            // same.
            for (int i = 0; i < this.GuildChatItemList.Count; i++) {
                GuildChatBase item = this.GuildChatItemList[i];
                if (item is GuildChatDonation) {
                    if (item.uin == uin) {
                        this.GuildChatItemList.Remove(item);
                        if (UIGuild.IsActive()) {
                            UIGuild.Instance.RemoveGuildChatItem(i);
                        }
                        return;
                    }
                }
            }
        }

        //用最新的捐赠数据替换掉原来捐赠数据
        private void UpdateGuildChatDonationData(GuildChatBase chatBase) {
            for (int i = 0; i < this.GuildChatItemList.Count; i++) {
                GuildChatBase item = this.GuildChatItemList[i];
                if (item is GuildChatDonation) {
                    GuildChatDonation donationChat = item as GuildChatDonation;
                    // Updates the first donation entry for this uin in place. The UI row at index
                    // i is redrawn from the pushed object, not from the merged entry.
                    if (item.uin == chatBase.uin) {
                        donationChat.UpdateDonationShipData(chatBase as GuildChatDonation);
                        if (UIGuild.IsActive()) {
                            UIGuild.Instance.UpdateGuildChatItem(i, chatBase);
                        }
                        return;
                    }
                }
            }
        }

    }
}
