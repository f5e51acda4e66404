/*
 * Represents one friend entry filled from a hashtable. LoadTable reads four nested sub-tables,
 * bindinfo, info, guild_info and leagueinfo, and copies their values into the public fields, so a
 * newly constructed Friend holds only default values until LoadTable is called.
 */
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Logic;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Social
{
    public class Friend  
    {
        public enum OnlineType
        {
            Online = 1,
        }

        public int uin;
        public string name;
        public int online;
        public int trophy;
        public int leaguelevel;
        public int level;
        public int user_offline_time;
        public int timeType;

        public string bindId;
        public string bindName;
        public string bindType;

        public string guild_id;
        public string guild_name;
        public GuildSymbol guildIcon;

        public Friend()
        {

        }


        /// <summary>
        /// Each field comes from a fixed key inside a named sub-table, and some fields differ from
        /// their keys: for example, trophy reads medal and timeType reads time_flag.
        /// </summary>
        public void LoadTable(Hashtable tb)
        {
            Hashtable bindInfoTable = Utils.Utils.LoadHashtable(tb, "bindinfo");

            bindId = Utils.Utils.LoadString(bindInfoTable, "bindid");
            bindName = Utils.Utils.LoadString(bindInfoTable, "bindname");
            bindType = Utils.Utils.LoadString(bindInfoTable, "bindtype");

            Hashtable infoTable = Utils.Utils.LoadHashtable(tb, "info");

            uin = Utils.Utils.LoadInt(infoTable, "uin");
            name = Utils.Utils.LoadString(infoTable, "user_name");
            online = Utils.Utils.LoadInt(infoTable, "online");
            trophy = Utils.Utils.LoadInt(infoTable, "medal");
            level = Utils.Utils.LoadInt(infoTable, "level");
            timeType = Utils.Utils.LoadInt(infoTable, "time_flag");
            user_offline_time = Utils.Utils.LoadInt(infoTable, "user_offline_time");

            Hashtable guildInfoTable = Utils.Utils.LoadHashtable(tb, "guild_info");
            guild_id = Utils.Utils.LoadString(guildInfoTable, "guild_id");
            guild_name = Utils.Utils.LoadString(guildInfoTable, "guild_name");
            // The guild symbol arrives as a string and is turned into a GuildSymbol by its Parse
            // method.
            guildIcon = GuildSymbol.Parse(Utils.Utils.LoadString(guildInfoTable, "guild_symbol"));

            // Only current_league_level is taken from the league sub-table.
            Hashtable leagueTable = Utils.Utils.LoadHashtable(tb, "leagueinfo");
            leaguelevel = Utils.Utils.LoadInt(leagueTable, "current_league_level");
        }
    }

}
