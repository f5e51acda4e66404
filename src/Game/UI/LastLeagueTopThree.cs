using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 上赛季排名
    /// </summary>
    public class LastLeagueTopThree : MonoBehaviour
    {
        /// <summary>
        /// 排名
        /// </summary>
        public UILabel rank;

        /// <summary>
        /// 玩家名称
        /// </summary>
        public UILabel playerName;

        /// <summary>
        /// 奖章数
        /// </summary>
        public UILabel medal;

    }
}
