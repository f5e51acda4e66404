/*
 * Fills one row of the guild member list from a GuildMemberData: name, level, position, donation
 * exp, trophy and rank. Ranks 1 to 3 get a gold, silver or copper badge behind the rank number,
 * and other ranks hide the badge. The local player's own row gets a green name and no detail-info
 * sprite.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIGuildMemberItemControl : MonoBehaviour
    {
        public UILabel labelRank;
        public UISprite spriteRankBg;
        public UILabel labelLevel;
        public UILabel labelName;
        public UILabel labelPosition;
        public UISprite spriteDetailInfo;
        public UISprite spriteBackground;
        public UITrophyCtrl trophyCtrl;
        public UILabel labelDonationCount;

        /// <summary>
        /// Last data passed to Refresh, exposed read-only through GuildMemberData; null until
        /// Refresh first runs.
        /// </summary>
        private GuildMemberData mGuildMemberData;
        public GuildMemberData GuildMemberData{ get { return mGuildMemberData; } }
        /// <summary>
        /// Safe to call again on a recycled row: every branch sets each widget it touches, so
        /// nothing from the previous member stays visible.
        /// </summary>
        public void Refresh(GuildMemberData guildMemberData)
        {
            this.mGuildMemberData = guildMemberData;
            labelName.text = guildMemberData.userName;
            labelLevel.text = string.Format(MyLocalization.GetString("text_shipLevel_des"), guildMemberData.level);
            labelPosition.text = GuildUtils.GetGuildMemberStrPosition(guildMemberData.guildMembersType);
            // The donation column shows the exp gained from donated ships, not a count of ships.
            labelDonationCount.text = guildMemberData.donationShipGainExp.ToString();
            trophyCtrl.SetData(guildMemberData.leagueLevel, guildMemberData.medal);

            labelRank.text = guildMemberData.rankInGuild.ToString();
            
            // Only ranks 1, 2 and 3 choose a badge sprite; any other value, including 0 or
            // negatives, hides the badge.
            if (guildMemberData.rankInGuild == 1)
            {
                spriteRankBg.spriteName = "img_gold";
                spriteRankBg.gameObject.SetActive(true);
                labelLevel.gameObject.SetActive(true);
            }
            else if (guildMemberData.rankInGuild == 2)
            {
                spriteRankBg.spriteName = "img_silver";
                spriteRankBg.gameObject.SetActive(true);
                labelLevel.gameObject.SetActive(true);
            }
            else if (guildMemberData.rankInGuild == 3)
            {
                spriteRankBg.spriteName = "img_copper";
                spriteRankBg.gameObject.SetActive(true);
                labelLevel.gameObject.SetActive(true);
            }
            else
            {
                spriteRankBg.gameObject.SetActive(false);
                labelLevel.gameObject.SetActive(true);
            }

            
            if(ShareData.Instance.LocalPlayer.Uin == guildMemberData.uin)
            {
                spriteDetailInfo.gameObject.SetActive(false);
                labelName.color = ColorUtils.green;
            }
            else
            {
                spriteDetailInfo.gameObject.SetActive(true);
                labelName.color = Color.white;
            }

            // Resizes the badge to the native size of whichever sprite was just assigned.
            spriteRankBg.MakePixelPerfect();
        }
    }
}
