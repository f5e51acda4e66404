/*
 * Holds the widgets of one league player row: name, icon, level, rank label with its rank sprite,
 * and a medal object; Start and Update do nothing.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using Telnenex.SailCraft.Game;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Game.Rank;
    using UnityEngine;

    public class UIRankingPlayerItem : MonoBehaviour
    {
        public UILabel playerName;
        public UISprite playerInfoIcon;
        public UILabel playerLevel;
        public UILabel playerRankLevel;
        public UISprite playerRankLevelBG;
        public GameObject medalData;

        void Start()
        {
        }

        void Update()
        {

        }
    }
}
