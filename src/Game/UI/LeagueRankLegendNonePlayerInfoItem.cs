/*
 * List row for a player outside the legend ranking; it ignores the entry passed in and shows the
 * config medal threshold with a plus appended, so a threshold of 5000 shows as 5000+.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 未进入排名
    /// </summary>
    public class LeagueRankLegendNonePlayerInfoItem : UIInfiniteListItemPrefabBaseCtrl
    {
        /// <summary>
        /// 玩家的勋章数量
        /// </summary>
        public UILabel labelLegendMedal;

        public override void SetData(InfiniteListDataBase guildChatBase)
        {
            labelLegendMedal.text = SailCraftGlobalConfig.Instance.settlementLeagueMedal.ToString() + "+";
        }
    }
}
