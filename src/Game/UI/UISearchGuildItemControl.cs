/*
 * Fills one guild row from a Guild object: name, medal count, member count against maximum,
 * limit-type text, and the three-layer guild symbol. The two refresh methods differ in which field
 * stores the guild and where the member count comes from, so callers must read the guild back
 * through the property that matches the method they used.
 */
using UnityEngine;

using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.UI
{
    public class UISearchGuildItemControl : MonoBehaviour
    {

        public UISprite spriteGuildIconBg;
        
        public UISprite spriteGuildIconShade;
        
        public UISprite spriteGuildIconPattern;

        public UILabel labelGuildName;

        public UILabel labelGuildType;

        public UILabel labelGuildMemberNum;

        public UILabel labelGuildCup;

        private Telnenex.SailCraft.Game.Logic.Guild mGuildModule;
        private Telnenex.SailCraft.Game.Logic.Guild mGuildRecomendData;

        public Telnenex.SailCraft.Game.Logic.Guild SearchGuildData
        {
            get
            {
                return mGuildModule;
            }
        }

        public Telnenex.SailCraft.Game.Logic.Guild GuildRecomendData
        {
            get
            {
                return mGuildRecomendData;
            }
        }

        /// <summary>
        /// Takes the member count from GetGuildMemberCount(); 12 of 30 shows "12/30". Only
        /// SearchGuildData is updated, so GuildRecomendData keeps any earlier value.
        /// </summary>
        public void Refresh(Telnenex.SailCraft.Game.Logic.Guild dataItem)
        {
            mGuildModule = dataItem;

            labelGuildName.text = dataItem.guildName;
            labelGuildCup.text = dataItem.guildMedalNum.ToString() ;
            labelGuildMemberNum.text = string.Format("{0}/{1}", dataItem.GetGuildMemberCount(), dataItem.maxMemebersCount);
            labelGuildType.text = GuildUtils.GetGuildLimitTypeStr(dataItem.guildType);

            // The symbol is drawn as three stacked sprites, background, shade and pattern, each
            // named by the guild's symbol data.
            spriteGuildIconBg.spriteName = dataItem.guildSymbol.background;
            spriteGuildIconShade.spriteName = dataItem.guildSymbol.shade;
            spriteGuildIconPattern.spriteName = dataItem.guildSymbol.pattern;
        }

        /// <summary>
        /// Takes the member count from the members field rather than GetGuildMemberCount(); only
        /// GuildRecomendData is updated.
        /// </summary>
        public void RefreshGuildRecommondData(Telnenex.SailCraft.Game.Logic.Guild dataItem)
        {
            mGuildRecomendData = dataItem;

            labelGuildName.text = dataItem.guildName;
            labelGuildCup.text = "" + dataItem.guildMedalNum;
            
            labelGuildMemberNum.text = dataItem.members + "/" + dataItem.maxMemebersCount;
            labelGuildType.text = GuildUtils.GetGuildLimitTypeStr(dataItem.guildType);

            spriteGuildIconBg.spriteName = dataItem.guildSymbol.background;
            spriteGuildIconShade.spriteName = dataItem.guildSymbol.shade;
            spriteGuildIconPattern.spriteName = dataItem.guildSymbol.pattern;
        }
        
    }
}
