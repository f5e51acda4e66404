/*
 * Parses the last season's "top_players" array into player infos and wraps each one as a
 * normal-player row for the infinite list, keeping both lists in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Rank
{
    public class LastLeagueRankInfo
    {
        public List<LeagueRankPlayerInfo> LastRankLeaguesList = new List<LeagueRankPlayerInfo>();
        public List<InfiniteListDataBase> InfiniteListDataBases = new List<InfiniteListDataBase>();
        public LastLeagueRankInfo()
        {
            
        }
        /// <summary>
        /// Appends without clearing, so calling it twice on one instance duplicates rows;
        /// TopRankData creates a fresh instance for each request. The foreach casts each element to
        /// Hashtable.
        /// </summary>
        public void LoadInfo(Hashtable tb)
        {
            ArrayList lastRankLeagueArrayList = tb.LoadArrayList("top_players");
            if (lastRankLeagueArrayList != null)
            {
                foreach (Hashtable rankLeagueItem in lastRankLeagueArrayList)
                {
                    LeagueRankPlayerInfo leagueRankPlayer = new LeagueRankPlayerInfo();
                    leagueRankPlayer.LoadInfo(rankLeagueItem);
                    LastRankLeaguesList.Add(leagueRankPlayer);
                }
            }
            //个人信息list
            if (LastRankLeaguesList.Count > 0)
            {
                for (int i = 0; i < LastRankLeaguesList.Count; i++)
                {
                    LeagueRankNormalPlayerInfo leagueRankNormalPlayer = new LeagueRankNormalPlayerInfo(LastRankLeaguesList[i]);
                    InfiniteListDataBases.Add(leagueRankNormalPlayer);
                }
            }
        }
    }
}
