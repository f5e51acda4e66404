/*
 * Holds the current league leaderboard. RankPlayer maps one player table to fields.
 * LeagueRankInfo.LoadInfo is a coroutine that parses "top_players", spreading the work across
 * frames. It then builds the ordered rows for the infinite list: header, legend players, a divider
 * or no-legend placeholder, then the other players.
 */
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Rank
{
    public class RankPlayer
    {
        public int _uin;
        public string _userName;
        public int _level;
        public int _matchLevel;
        public string _guildID;
        public int _medalNum;
        public int _seasonMatchWinTimes;
        public int _rank;
        public int _winpvptimes;
        public int _winplundertimes;

        public RankPlayer()
        {
        }

        /// <summary>
        /// Some keys differ from the field names: "league_level" fills _matchLevel and "medal"
        /// fills _medalNum.
        /// </summary>
        public void Load(Hashtable info)
        {
            _uin = info.LoadInt("uin");
            _userName = info.LoadString("user_name");
            _level = info.LoadInt("level");
            _matchLevel = info.LoadInt("league_level");
            _guildID = info.LoadString("guild_id");
            _medalNum = info.LoadInt("medal");
            _rank = info.LoadInt("rank");
            _winpvptimes = info.LoadInt("winpvptimes");
            _winplundertimes = info.LoadInt("winplundertimes");
        }
    }

    public class LeagueRankInfo
    {
        //当前排名
        public int rank = 0;
        
        /// <summary>
        /// Static, so every instance shares it and the last load sets it.
        /// </summary>
        public static int legendTime = 0;
        public int currentMatch = 0;

        /// <summary>
        /// Players split by the medal threshold. LoadInfo only appends to these lists and to
        /// LeagueRankPlayerList and never clears them.
        /// </summary>
        public List<LeagueRankPlayerInfo> LeagueRankLegendPlayerList = new List<LeagueRankPlayerInfo>();
        public List<LeagueRankPlayerInfo> LeagueRankNormalPlayerList = new List<LeagueRankPlayerInfo>();
        //龙列表
        public List<LeagueRankPlayerInfo> LeagueRankPlayerList = new List<LeagueRankPlayerInfo>();
        public List<InfiniteListDataBase> InfiniteListDataBases = new List<InfiniteListDataBase>();

        public LeagueRankInfo()
        {
            
        }
        //生成龙列表需要的数据
        public IEnumerator LoadInfo(Hashtable dataHashtable)
        {
            // Only the row list is reset here; the player lists keep anything from an earlier call
            // on the same instance.
            InfiniteListDataBases.Clear();
            // With null data the row list stays empty, and rank and legendTime keep their values.
            if (dataHashtable != null)
            {
                LeagueRankHeadItemInfo headItemInfo = new LeagueRankHeadItemInfo();
                headItemInfo.LoadInfo(dataHashtable);
                InfiniteListDataBases.Add(headItemInfo);

                rank = dataHashtable.LoadInt("rank");
                legendTime = dataHashtable.LoadInt("league_season_left_time");
                ArrayList leagueRankArrayList = dataHashtable.LoadArrayList("top_players");
                if (leagueRankArrayList != null)
                {
                    for (int i = 0; i < leagueRankArrayList.Count; i++)
                    {
                        Hashtable rankLeagueItem = leagueRankArrayList[i] as Hashtable;
                        LeagueRankPlayerInfo leagueRankPlayer = new LeagueRankPlayerInfo();
                        leagueRankPlayer.LoadInfo(rankLeagueItem);
                        LeagueRankPlayerList.Add(leagueRankPlayer);
                        // Yields one frame at i = 0, 10, 20 and so on, so 25 players take three
                        // yields and a long list does not stall a single frame.
                        if (i % 10 == 0)
                        {
                            yield return null;
                        }
                    }
                    //进行数据处理
                    if (LeagueRankPlayerList.Count > 0)
                    {
                        for (int i = 0; i < LeagueRankPlayerList.Count; i++)
                        {
                            // The comparison is inclusive. With a threshold of 3000, medals 3200
                            // and 3000 become legend rows and 2800 a normal row, giving header,
                            // 3200, 3000, divider, 2800.
                            if (LeagueRankPlayerList[i].playerMedal >= SailCraftGlobalConfig.Instance.settlementLeagueMedal)
                            {
                                LeagueRankLegendPlayerInfo legendPlayer = new LeagueRankLegendPlayerInfo(LeagueRankPlayerList[i]);
                                InfiniteListDataBases.Add(legendPlayer);
                                LeagueRankLegendPlayerList.Add(LeagueRankPlayerList[i]);
                            }
                            else
                            {
                                LeagueRankNormalPlayerList.Add(LeagueRankPlayerList[i]);
                            }
                        }
                        //如果无龙
                        if (LeagueRankLegendPlayerList.Count==0)
                        {
                            LeagueRankLegendNonePlayer legendNonPlayer = new LeagueRankLegendNonePlayer();
                            InfiniteListDataBases.Add(legendNonPlayer);
                        }
                        else
                        {
                            //添加分割线
                            LeagueRankLegendLine lineLegend = new LeagueRankLegendLine();
                            InfiniteListDataBases.Add(lineLegend);
                        }
                        //普通玩家
                        if (LeagueRankNormalPlayerList.Count>0)
                        {
                            for (int i = 0; i < LeagueRankNormalPlayerList.Count; i++)
                            {
                                LeagueRankNormalPlayerInfo leagueRankNormalPlayer = new LeagueRankNormalPlayerInfo(LeagueRankNormalPlayerList[i]);
                                InfiniteListDataBases.Add(leagueRankNormalPlayer);
                            }
                        }
                    }
                }
                else
                {
                    // When "top_players" is missing, the rows are the header and the no-legend
                    // placeholder. An empty array yields the header alone, because the branch
                    // above adds nothing for zero players.
                    LeagueRankLegendNonePlayer legendNonPlayer = new LeagueRankLegendNonePlayer();
                    InfiniteListDataBases.Add(legendNonPlayer);
                }
                
                  
            }
        }
    }
}
