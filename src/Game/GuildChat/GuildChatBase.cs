/*
 * Holds the sender fields shared by guild chat entries and builds entries from server hashtables.
 * Parse reads "subtype" through ParseChatType, creates the matching subclass and calls its Load.
 * Load reads the common keys and sets the list data type, and subclasses extend Load with their
 * own fields. All four donation subtypes map to the single Donation type.
 */
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.GuildChat
{ 
    public class GuildChatBase:InfiniteListDataBase
    {
        /// <summary>
        /// Defaults to Chat. Load keeps the current value when the subtype matches none of its
        /// strings.
        /// </summary>
        public GuildChatType mGuildChatType = GuildChatType.Chat;
        public int uin ; //发送者uin
        public string userName = ""; //发送者名字
        public int userLevel; //发送者等级
        public int medalNum; //抽取的medal数
        public int guildType ;  //战盟类型
        public int guildPositionType; //公会内发送者身份
        public long timestamp; //时间戳

        /// <summary>
        /// Maps subtype strings to integers. The four donation labels all share 4.
        /// </summary>
        private static Dictionary<string, int> s_MapStrToGuildChatType = new Dictionary<string, int>()
        {
            { "chat", 1},                   // 玩家聊天消息
            { "notify",2 },                // 通知类消息：踢人，升官等
            { "apply", 3},                 // 入会申请
            // old后台 是只有一个donation类型 通过label来区分 所以触发消息时候需要两次发送
            {"request_donation",4},         // 捐赠请求
            {"complete_donation",4},        // 捐赠收到
            {"update_donation",4},          // 捐赠建议
            {"donation_notify",4},          // 请求捐赠
        };
        public GuildChatBase() { }

        public virtual void Load(Hashtable tb)
        {
            // The subtype is read again here, so an entry created directly, without Parse, still
            // gets its type.
            string subType = Utils.Utils.LoadString(tb,"subtype");
            if (string.Equals("chat", subType))
            {
                mGuildChatType = GuildChatType.Chat;
            }
            else if (string.Equals("notify", subType))
            {
                mGuildChatType = GuildChatType.Notification;
            }
            else if (string.Equals("apply", subType))
            {
                mGuildChatType = GuildChatType.RequestJoin;
            }
            else if(string.Equals("request_donation", subType)
                || string.Equals("complete_donation", subType)
                || string.Equals("update_donation", subType)
                ||string.Equals("donation_notify", subType))
            {
                mGuildChatType = GuildChatType.Donation;
            }
            // The type is stored as the list data type, so the infinite list can tell entry kinds
            // apart.
            SetDataType((int)mGuildChatType);

            uin = Utils.Utils.LoadInt(tb, "uin");
            userName = Utils.Utils.LoadString(tb, "user_name");

            userLevel = Utils.Utils.LoadInt(tb, "user_level");
            medalNum = Utils.Utils.LoadInt(tb, "medal");
            guildType = Utils.Utils.LoadInt(tb, "guild_type");
            guildPositionType = Utils.Utils.LoadInt(tb, "guild_member_type");

            timestamp = Utils.Utils.LoadInt(tb, "ts");
        }


        /// <summary>
        /// Any subtype outside the listed strings falls to the default and is treated as Chat, so
        /// unrecognised messages are built as GuildChatContent.
        /// </summary>
        public static GuildChatType ParseChatType(Hashtable tb)
        {
            string subType = Utils.Utils.LoadString(tb, "subtype");

            switch(subType)
            {
                case "chat":
                    return GuildChatType.Chat;
                case "notify":
                    return GuildChatType.Notification;
                case "apply":
                    return GuildChatType.RequestJoin;
                case "request_donation":
                    return GuildChatType.Donation;
                case "complete_donation":
                    return GuildChatType.Donation;
                case "update_donation":
                    return GuildChatType.Donation;
                case "donation_notify":
                    return GuildChatType.Donation;
                default:
                    return GuildChatType.Chat;
            }
        }

        /// <summary>
        /// Each case creates the subclass and loads it from the same table. The default case leaves
        /// the result null.
        /// </summary>
        public static GuildChatBase Parse(Hashtable tb)
        {
            GuildChatBase chat = null;

            GuildChatType chatType = ParseChatType(tb);

            switch (chatType)
            {
                case GuildChatType.Chat:
                    chat = new GuildChatContent();
                    chat.Load(tb);
                    break;
                case GuildChatType.Notification:
                    chat = new GuildChatNotification();
                    chat.Load(tb);
                    break;
                case GuildChatType.Donation:
                    chat = new GuildChatDonation();
                    chat.Load(tb);
                    break;
                case GuildChatType.FriendshipWar:
                    chat = new GuildChatFriendshipWar();
                    chat.Load(tb);
                    break;
                case GuildChatType.RequestJoin:
                    chat = new GuildChatRequestJoin();
                    chat.Load(tb);
                    break;
                default:
                    break;
            }

            return chat;
        }

        /// <summary>
        /// Stores the value in the base DataType.
        /// </summary>
        public override void SetDataType(int dataType) { DataType = dataType; }
    }
}
