/*
 * Holds the widgets of one top-guild row, which UIRanking fills per index; on Start the rank medal
 * sprite is resized to its sprite's native pixel size.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using Telnenex.SailCraft.Game;
    using UnityEngine;

    public class UIRankingGuildItem : MonoBehaviour
    {
        public UILabel rankLevel;
        public UISprite rankLevelBG;

        public UILabel guildName;
        public UILabel medalCount;
        public UILabel memberCount;

        public UISprite spriteGuildIconBg;
        public UISprite spriteGuildIconShade;
        public UISprite spriteGuildIconPattern;

        void Start()
        {
            this.rankLevelBG.MakePixelPerfect();
        }

        void Update()
        {
        }
    }
}
