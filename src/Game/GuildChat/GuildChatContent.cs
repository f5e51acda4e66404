/*
 * Represents a guild chat message with text: Load adds the "content" key after the common sender
 * fields. Two factories build Chat entries locally, one from the current player with the current
 * timestamp, the other copying sender and timestamp from an existing entry with new text. Both set
 * the data type, as Load does.
 */
using System.Collections;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;


namespace Telnenex.SailCraft.Game.GuildChat
{
    public class GuildChatContent : GuildChatBase
    {
        public string content = "";
        public GuildChatContent() { }

        public override void Load(Hashtable hashtable)
        {
            base.Load(hashtable);

            // The base fields are loaded first, so the type and sender are set before the text.
            content = Utils.Utils.LoadString(hashtable, "content");
        }

        /// <summary>
        /// Reads player.MyGuild for the guild fields, so the player must belong to a guild. The
        /// timestamp is taken at creation.
        /// </summary>
        public static GuildChatContent CreateGuildChatContent(PlayerModel player,string content)
        {
            GuildChatContent newGuildChat = new GuildChatContent();

            newGuildChat.uin = player.Uin;
            newGuildChat.userName = player.Name;
            newGuildChat.userLevel = player.Level;
            newGuildChat.medalNum = player.MedalNum;
            newGuildChat.guildType = player.MyGuild.guildType;
            newGuildChat.guildPositionType = player.MyGuild.guildPositionType;
            newGuildChat.timestamp = TimeUtils.GetTimeStamp();
            newGuildChat.content = content;
            newGuildChat.mGuildChatType = GuildChatType.Chat;
            newGuildChat.SetDataType((int)newGuildChat.mGuildChatType);
            return newGuildChat;
        }

        /// <summary>
        /// Copies the sender fields and the timestamp from the given entry but uses the new text.
        /// The result is always of type Chat, whatever the source entry's type.
        /// </summary>
        public static GuildChatContent CreateGuildChatContent(GuildChatBase guildChatBase, string content)
        {
            GuildChatContent newGuildChat = new GuildChatContent();
            newGuildChat.uin = guildChatBase.uin;
            newGuildChat.userName = guildChatBase.userName;
            newGuildChat.userLevel = guildChatBase.userLevel;
            newGuildChat.medalNum = guildChatBase.medalNum;
            newGuildChat.guildType = guildChatBase.guildType;
            newGuildChat.guildPositionType = guildChatBase.guildPositionType;
            newGuildChat.timestamp = guildChatBase.timestamp;
            newGuildChat.content = content;
            newGuildChat.mGuildChatType = GuildChatType.Chat;
            newGuildChat.SetDataType((int)newGuildChat.mGuildChatType);
            return newGuildChat;
        }
    }
}
