/*
 * Describes one ranking-list entry by its row kind: a ranked player, a player not in today's
 * ranking, or the line. The kind is kept in the enum field and, as an integer, in the inherited
 * DataType.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class LeagueRankItemBase : InfiniteListDataBase
    {
        public enum LeagueRankType
        {
            /// <summary>
            /// 有排名排名
            /// </summary>
            LeagueRankPlayerInfo = 1,

            /// <summary>
            /// 没有进入今日排名
            /// </summary>
            LegendLeagueRankNonePlayer = 2,

            /// <summary>
            /// 线
            /// </summary>
            LegendLeagueRankLine = 3,
        }
            
        /// <summary>
        /// 排名类型
        /// </summary>
        public LeagueRankType mLeagueRankType;

        /// <summary>
        /// 设置列表查询数据类型
        /// </summary>
        /// <param name="dataType"></param>
        public override void SetDataType(int dataType)
        {
            DataType = dataType;
        }

        void Start()
        {
            mLeagueRankType = LeagueRankType.LeagueRankPlayerInfo;

            // The cast stores 1 here, which keeps DataType in step with mLeagueRankType.
            SetDataType((int)mLeagueRankType);
        }

        void Update()
        {

        }
    }
}
