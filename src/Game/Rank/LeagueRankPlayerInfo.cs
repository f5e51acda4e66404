/*
 * Turns ranked-league server data into list rows. LeagueRankPlayerInfo reads one player's record
 * from nested hashtables. The InfiniteListDataBase subclasses wrap that data, and each one fixes
 * its own DataType value: the header row is 1, LeagueRankLegendPlayerInfo is 2,
 * LeagueRankLegendNonePlayer is 3, LeagueRankLegendLine is 4 and LeagueRankNormalPlayerInfo is 5.
 * The header row also carries the season time left and the previous season's top players.
 * LeagueRankComparer orders player records by rank.
 */
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using ProtocolUtils = Telnenex.SailCraft.Utils.Utils;

namespace Telnenex.SailCraft.Game.Rank
{
    /// <summary>
    /// Holds one ranked player's fields, filled through LoadInfo from three sub-tables of one
    /// server record.
    /// </summary>
    public class LeagueRankPlayerInfo
    {
        public int rank;
        public int playerUin;
        public string playerName;
        public string guildId;
        public string guildName;
        public int playerLevel;
        public int playerMedal;
        public int leagueLevel;
        public GuildSymbol guildIcon;


        /// <summary>
        /// Reads rank, uin, level, medal and name from the record's "info" table, guild name, id
        /// and symbol from "guild_info", and the current league level from "leagueinfo". The guild
        /// symbol string is parsed into a GuildSymbol at load time rather than kept as text.
        /// </summary>
        public void LoadInfo(Hashtable playerInfo)
        {
            Hashtable info = ProtocolUtils.LoadHashtable(playerInfo, "info");
            rank = ProtocolUtils.LoadInt(info, "rank");
            playerUin = ProtocolUtils.LoadInt(info, "uin");
            playerLevel = ProtocolUtils.LoadInt(info, "level");
            playerMedal = ProtocolUtils.LoadInt(info, "medal");
            playerName = ProtocolUtils.LoadString(info, "user_name");
            Hashtable guildInfo = ProtocolUtils.LoadHashtable(playerInfo, "guild_info");
            guildName = ProtocolUtils.LoadString(guildInfo, "guild_name");
            guildId = ProtocolUtils.LoadString(guildInfo, "guild_id");
            guildIcon = GuildSymbol.Parse(ProtocolUtils.LoadString(guildInfo, "guild_symbol"));
            Hashtable leagueInfo = ProtocolUtils.LoadHashtable(playerInfo, "leagueinfo");
            leagueLevel = ProtocolUtils.LoadInt(leagueInfo, "current_league_level");
        }
    }

    /// <summary>
    /// Sorts records by ascending rank: a record with the larger rank compares as greater, so rank
    /// 1 comes before rank 3.
    /// </summary>
    class LeagueRankComparer: IComparer<LeagueRankPlayerInfo>
    {
        public int Compare(LeagueRankPlayerInfo rankLeagueA, LeagueRankPlayerInfo rankLeagueB)
        {
            return rankLeagueA.rank > rankLeagueB.rank ? 1 : -1;
        }
    }

    /// <summary>
    /// Header row (DataType 1) holding the value read from league_season_left_time and the previous
    /// season's top players.
    /// </summary>
    public class LeagueRankHeadItemInfo : InfiniteListDataBase
    {
        public int LegendTime;
        public List<LeagueRankPlayerInfo> LastLeagueTopThreePlayerList = new List<LeagueRankPlayerInfo>();

        public void LoadInfo(Hashtable dataHashtable)
        {
            // Clearing first lets the same object be reloaded without stacking old players. The
            // DataType is set even when the table is null, which leaves an empty list.
            LastLeagueTopThreePlayerList.Clear();
            SetDataType(1);
            if (dataHashtable != null)
            {
                LegendTime = ProtocolUtils.LoadInt(dataHashtable, "league_season_left_time");
                var topList = ProtocolUtils.LoadArrayList(dataHashtable, "last_top_three_players");
                if (topList != null)
                {
                    // The foreach casts each array element to Hashtable, so an element that is not
                    // a table throws InvalidCastException. The list keeps server order, and its
                    // length is whatever the array holds.
                    foreach (Hashtable topPlayerInfo in topList)
                    {
                        LeagueRankPlayerInfo leagueRankPlayerInfo = new LeagueRankPlayerInfo();
                        leagueRankPlayerInfo.LoadInfo(topPlayerInfo);
                        LastLeagueTopThreePlayerList.Add(leagueRankPlayerInfo);
                    }
                }
            }
        }

        public override void SetDataType(int dataType)
        {
            DataType = dataType;
        }
    }

    /// <summary>
    /// A row with no data of its own; only its DataType of 3 marks it.
    /// </summary>
    public class LeagueRankLegendNonePlayer : InfiniteListDataBase
    {
        public LeagueRankLegendNonePlayer()
        {
            SetDataType(3);
        }

        public override void SetDataType(int dataType)
        {
            DataType = dataType;
        }
    }

    /// <summary>
    /// Like the row above, but marked with DataType 4.
    /// </summary>
    public class LeagueRankLegendLine : InfiniteListDataBase
    {
        public LeagueRankLegendLine()
        {
            SetDataType(4);
        }

        public override void SetDataType(int dataType)
        {
            DataType = dataType;
        }
    }

    /// <summary>
    /// Wraps a player record as a type-2 row; the record object is referenced, not copied.
    /// </summary>
    public class LeagueRankLegendPlayerInfo : InfiniteListDataBase
    {
        public LeagueRankPlayerInfo rankPlayerInfo;

        public LeagueRankLegendPlayerInfo(LeagueRankPlayerInfo rankPlayerInfo)
        {
            this.rankPlayerInfo = rankPlayerInfo;
            SetDataType(2);
        }

        public override void SetDataType(int dataType)
        {
            DataType = dataType;
        }
    }

    /// <summary>
    /// Built the same way as the legend player row but with DataType 5, so the two player row kinds
    /// differ only in that value.
    /// </summary>
    public class LeagueRankNormalPlayerInfo : InfiniteListDataBase
    {
        public LeagueRankPlayerInfo rankPlayerInfo;

        public LeagueRankNormalPlayerInfo(LeagueRankPlayerInfo rankPlayerInfo)
        {
            this.rankPlayerInfo = rankPlayerInfo;
            SetDataType(5);
        }

        public override void SetDataType(int dataType)
        {
            DataType = dataType;
        }
    }
}
