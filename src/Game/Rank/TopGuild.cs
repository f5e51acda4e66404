/*
 * Record for one guild on the guild leaderboard, filled from a server table by Load. The guild
 * symbol arrives as a string and is parsed with GuildSymbol.Parse.
 */
using System.Collections;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Rank
{
    public class TopGuild
    {
        /// <summary>
        /// The guild identifier.工会ID
        /// </summary>
        public string guildId;
        public int rank;
        /// <summary>
        /// The name of the guild.工会名
        /// </summary>
        public string guildName;
        /// <summary>
        /// Member capacity, from "max_member"; num below holds the current count from "members".
        /// </summary>
        public int totalNum;
        public int num;
        /// <summary>
        /// The guild medal.工会总龙等级
        /// </summary>
        public int guildMedal;
        public GuildSymbol guildSymbol;
        public void Load(Hashtable tb)
        {
            guildName = tb.LoadString("name");
            totalNum = tb.LoadInt("max_member");
            num = tb.LoadInt("members");
            guildMedal = tb.LoadInt("guild_reputation");
            guildId = tb.LoadString("id");
            rank = tb.LoadInt("rank");
            guildSymbol = GuildSymbol.Parse(tb.LoadString("guild_symbol"));
        }
    }
}
