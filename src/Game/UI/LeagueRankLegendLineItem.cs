/*
 * List row for the legend-league line; it ignores the entry passed in and shows the medal
 * threshold from the global config as plain text.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 达到传说联赛最后一排名的线
    /// </summary>
    public class LeagueRankLegendLineItem : UIInfiniteListItemPrefabBaseCtrl
    {
        /// <summary>
        /// 排名
        /// </summary>
        public UILabel labelLegendMedal;

        public override void SetData(InfiniteListDataBase guildChatBase)
        {
            labelLegendMedal.text = SailCraftGlobalConfig.Instance.settlementLeagueMedal.ToString();
        }
    }
}
