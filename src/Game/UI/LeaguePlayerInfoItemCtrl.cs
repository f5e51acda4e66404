/*
 * Two list-row controllers draw one entry of the league ranking each:
 * LeagueRankLegendPlayerInfoItem takes LeagueRankLegendPlayerInfo rows and
 * LeagueRankNormalPlayerInfoItem takes LeagueRankNormalPlayerInfo rows. Their SetData fills the
 * rank frame and number, the level text, the trophy, the guild emblem or a no-guild placeholder,
 * and the player name, which is green for the local player. SetData must receive the matching row
 * type: the as-cast gives null for any other type, and the first field access then throws.
 * OnItemClick relies on the playerUin and name text that SetData stored. From them it opens a
 * personal pop-up menu at MenuPositionTransform, unless the row is the local player's.
 */
using Telnenex.SailCraft.Common;
using System.Text;
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Rank;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Localization;
namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 超越联赛人物信息条目，用于在“联赛排名”中滚动时显示每条信息。
    /// </summary>
    public class LeagueRankLegendPlayerInfoItem : UIInfiniteListItemPrefabBaseCtrl
    {
        /// <summary>
        /// 玩家名称的标签
        /// </summary>
        public UILabel playerName;
        /// <summary>
        /// 公会名称的标签
        /// </summary>
        public UILabel guildName;
        /// <summary>
        /// 玩家等级的标签
        /// </summary>
        public UILabel playerLevel;
        /// <summary>
        /// 排名名次的标签
        /// </summary>
        public UILabel rankLevel;
        /// <summary>
        /// 公会的背景大色块的Sprite
        /// </summary>
        public UISprite guildBackgrolund;
        /// <summary>
        /// 公会的背景裁剪的Sprite
        /// </summary>
        public UISprite guildShade;
        /// <summary>
        /// 公会的阴影个性样式的Sprite
        /// </summary>
        public UISprite guildPatternl;
        /// <summary>
        /// 显示排名名次的Sprite
        /// </summary>
        public UISprite rankIconBackground;
        /// <summary>
        /// 该条信息显示的奖杯
        /// </summary>
        public UITrophyCtrl trophyCtrl;
        /// <summary>
        /// 玩家uin
        /// </summary>
        public int playerUin;
        /// <summary>
        /// 超越联赛中的玩家信息选中发光效果的prefab
        /// </summary>
        public UISprite spriteLegendInfoItemLight;

        /// <summary>
        /// 该条信息所属的父节点（该父节点是为了放置交互菜单，在玩家点击条信息时显示）
        /// </summary>
        public Transform MenuPositionTransform;
        /// <summary>
        /// 排名中一条完整的玩家信息
        /// </summary>
        private LeagueRankLegendPlayerInfo mPlayerInfo = null;

        /// <summary>
        /// 留贴数据到ctrl中
        /// </summary>
        /// <param name="dataBase">信息</param>
        public override void SetData(InfiniteListDataBase dataBase)
        {
            //留贴信息
            this.mPlayerInfo = dataBase as LeagueRankLegendPlayerInfo;

            //修改玩家排名名次的底框
            UIRanking.SetrankSprite(rankIconBackground, this.mPlayerInfo.rankPlayerInfo.rank);
            //刷新rank名次
            this.rankLevel.text = this.mPlayerInfo.rankPlayerInfo.rank.ToString();
            //刷新玩家等级
            this.playerLevel.text = string.Format(MyLocalization.GetString("text_level_format"), this.mPlayerInfo.rankPlayerInfo.playerLevel);
            //玩家uin
            this.playerUin = this.mPlayerInfo.rankPlayerInfo.playerUin;

            // The league level is looked up only to check that a table entry exists; the returned
            // LeagueData is not read further.
            LeagueData leagueData = DataBase.Instance.GetLeagueData(this.mPlayerInfo.rankPlayerInfo.leagueLevel);
            // With no league entry the trophy keeps whatever it showed before this call.
            if (leagueData != null)
            {
                //刷新玩家奖杯
                this.trophyCtrl.SetData(this.mPlayerInfo.rankPlayerInfo.leagueLevel, this.mPlayerInfo.rankPlayerInfo.playerMedal, false);
            }

            // An empty or null guildId means the player has no guild.
            if (!string.IsNullOrEmpty(this.mPlayerInfo.rankPlayerInfo.guildId))
            {
                //刷新公会图标
                this.guildShade.gameObject.SetActive(true);
                // Both sprites are switched back on because an earlier SetData with a guildless
                // row may have hidden them.
                this.guildPatternl.gameObject.SetActive(true);
                // The emblem has three layers: background, shade and pattern, each named by the
                // row's guildIcon.
                this.guildBackgrolund.spriteName = this.mPlayerInfo.rankPlayerInfo.guildIcon.background;
                this.guildShade.spriteName = this.mPlayerInfo.rankPlayerInfo.guildIcon.shade;
                this.guildPatternl.spriteName = this.mPlayerInfo.rankPlayerInfo.guildIcon.pattern;
                //刷新公会名称
                this.guildName.text = this.mPlayerInfo.rankPlayerInfo.guildName;
            }
            else
            {
                // Guildless rows keep only the background, set to a fixed sprite, and show the
                // localized no-guild text as the guild name.
                this.guildBackgrolund.spriteName = "background_none_guild";
                this.guildShade.gameObject.SetActive(false);
                this.guildPatternl.gameObject.SetActive(false);
                this.guildName.text = MyLocalization.GetString("text_no_guild");
            }

            //玩家名称
            this.playerName.text = this.mPlayerInfo.rankPlayerInfo.playerName.ToString();
            // Both branches set a color, so a row that showed the local player earlier does not
            // stay green.
            if (this.mPlayerInfo.rankPlayerInfo.playerUin == ShareData.Instance.LocalPlayer.Uin)
            {
                this.playerName.color = ColorUtils.green;
            }
            else
            {
                this.playerName.color = Color.white;
            }
            // The rank frame is resized to its sprite's native size after every other field is
            // set; the normal item does this right after choosing the sprite.
            this.rankIconBackground.MakePixelPerfect();
        }

        /// <summary>
        /// 点击条信息响应
        /// </summary>
        public void OnItemClick()
        {
            // A zero uin or an empty name label means no usable player, so the click does nothing.
            if (this.playerUin != 0 && !string.IsNullOrEmpty(this.playerName.text))
            {
                // The friend check picks the buttons: strangers get Look plus ApplyFriend, friends
                // get Look plus Chat.
                if (!ShareData.Instance.LocalPlayer.MyFriend.IsMyFriend(this.playerUin))//如果还不是好友
                {
                    // Clicking the local player's own row opens no menu.
                    if (this.playerUin != ShareData.Instance.LocalPlayer.Uin)//不是自己的uin
                    {
                        Vector3 vec = this.MenuPositionTransform.transform.position;
                        // The button set is a flag combination, and the menu is placed to the left
                        // of the stored menu anchor with zero offset.
                        UIPopMenu_Personal.PopMenuHaveTitle(this.playerUin, this.playerName.text, PopMenuPersonalButton.Look | PopMenuPersonalButton.ApplyFriend, vec, Vector3.zero, RelativePivot.Left); //显示查看和添加好友按钮

                    }
                }
                else//如果已经是好友
                {
                    // Same self-check as the stranger branch, so the own row never gets a menu in
                    // either case.
                    if (this.playerUin != ShareData.Instance.LocalPlayer.Uin)
                    {
                        Vector3 vec = this.MenuPositionTransform.transform.position;
                        // Friends get Chat in place of ApplyFriend; everything else matches the
                        // stranger call.
                        UIPopMenu_Personal.PopMenuHaveTitle(this.playerUin, this.playerName.text, PopMenuPersonalButton.Look | PopMenuPersonalButton.Chat, vec, Vector3.zero, RelativePivot.Left); //显示查看和留言按钮

                    }
                }
            }
        }
    }


    /// <summary>
    /// 联赛中的普通玩家信息条目，用于在“联赛排名”中滚动时显示每条信息。
    /// </summary>
    public class LeagueRankNormalPlayerInfoItem : UIInfiniteListItemPrefabBaseCtrl
    {
        /// <summary>
        /// 玩家名称的标签
        /// </summary>
        public UILabel playerName;
        /// <summary>
        /// 公会名称的标签
        /// </summary>
        public UILabel guildName;
        /// <summary>
        /// 玩家等级的标签
        /// </summary>
        public UILabel playerLevel;
        /// <summary>
        /// 排名名次的标签
        /// </summary>
        public UILabel rankLevel;
        /// <summary>
        /// 公会的背景大色块的Sprite
        /// </summary>
        public UISprite guildBackgrolund;
        /// <summary>
        /// 公会的背景裁剪的Sprite
        /// </summary>
        public UISprite guildShade;
        /// <summary>
        /// 公会的阴影个性样式的Sprite
        /// </summary>
        public UISprite guildPatternl;
        /// <summary>
        /// 显示排名名次的Sprite
        /// </summary>
        public UISprite rankIconBackground;
        /// <summary>
        /// 该条信息显示的奖杯
        /// </summary>
        public UITrophyCtrl trophyCtrl;
        /// <summary>
        /// 玩家uin
        /// </summary>
        public int playerUin;


        /// <summary>
        /// 该条信息所属的父节点（该父节点是为了放置交互菜单，在玩家点击条信息时显示）
        /// </summary>
        public Transform MenuPositionTransform;

        /// <summary>
        /// 排名中一条完整的玩家信息
        /// </summary>
        private LeagueRankNormalPlayerInfo mPlayerInfo = null;

        /// <summary>
        /// 留贴数据到ctrl中
        /// </summary>
        /// <param name="dataBase">信息</param>
        public override void SetData(InfiniteListDataBase dataBase)
        {
            //留贴信息
            this.mPlayerInfo = dataBase as LeagueRankNormalPlayerInfo;

            //修改玩家排名名次的底框
            UIRanking.SetrankSprite(rankIconBackground, this.mPlayerInfo.rankPlayerInfo.rank);
            // The rank frame is resized to the chosen sprite straight after it is set, before the
            // labels are filled.
            this.rankIconBackground.MakePixelPerfect();
            //刷新rank名次
            this.rankLevel.text = this.mPlayerInfo.rankPlayerInfo.rank.ToString();
            //刷新玩家等级
            this.playerLevel.text = string.Format(MyLocalization.GetString("text_level_format"), this.mPlayerInfo.rankPlayerInfo.playerLevel);
            //玩家uin
            this.playerUin = this.mPlayerInfo.rankPlayerInfo.playerUin;

            // As in the legend item, this lookup only gates the trophy update, and a missing entry
            // leaves the trophy unchanged.
            LeagueData leagueData = DataBase.Instance.GetLeagueData(this.mPlayerInfo.rankPlayerInfo.leagueLevel);
            if (leagueData != null)
            {
                //刷新玩家奖杯
                this.trophyCtrl.SetData(this.mPlayerInfo.rankPlayerInfo.leagueLevel, this.mPlayerInfo.rankPlayerInfo.playerMedal, false);
            }
            //刷新公会图标
            if (!string.IsNullOrEmpty(this.mPlayerInfo.rankPlayerInfo.guildId))
            {
                // Re-enabled because a previous guildless row bound to this item may have hidden
                // these layers.
                this.guildShade.gameObject.SetActive(true);
                this.guildPatternl.gameObject.SetActive(true);

                // The three emblem layers come straight from the row's guildIcon names.
                this.guildBackgrolund.spriteName = this.mPlayerInfo.rankPlayerInfo.guildIcon.background;
                this.guildShade.spriteName = this.mPlayerInfo.rankPlayerInfo.guildIcon.shade;
                this.guildPatternl.spriteName = this.mPlayerInfo.rankPlayerInfo.guildIcon.pattern;

                //刷新公会名称
                this.guildName.text = this.mPlayerInfo.rankPlayerInfo.guildName;
            }
            else
            {
                // Guildless rows show the fixed background sprite, hide the shade and pattern
                // layers, and use the localized no-guild label.
                this.guildBackgrolund.spriteName = "background_none_guild";
                this.guildShade.gameObject.SetActive(false);
                this.guildPatternl.gameObject.SetActive(false);
                this.guildName.text = MyLocalization.GetString("text_no_guild");
            }

            //玩家名称
            this.playerName.text = this.mPlayerInfo.rankPlayerInfo.playerName.ToString();
            // The local player's row is green; every other row is reset to white.
            if (this.mPlayerInfo.rankPlayerInfo.playerUin == ShareData.Instance.LocalPlayer.Uin)
            {
                this.playerName.color = ColorUtils.green;
            }
            else
            {
                this.playerName.color = Color.white;
            }
        }

        /// <summary>
        /// 点击条信息响应
        /// </summary>
        public void OnItemClick()
        {
            // The click needs a nonzero uin and a non-empty name label, both set by SetData.
            if (this.playerUin != 0 && !string.IsNullOrEmpty(this.playerName.text))
            {
                // Not yet friends: the menu offers Look and ApplyFriend.
                if (!ShareData.Instance.LocalPlayer.MyFriend.IsMyFriend(this.playerUin))//如果还不是好友
                {
                    // The local player's own row never opens a menu.
                    if (this.playerUin != ShareData.Instance.LocalPlayer.Uin)//不是自己的uin
                    {
                        Vector3 vec = this.MenuPositionTransform.transform.position;
                        // The menu is anchored to the left of MenuPositionTransform's world
                        // position with zero offset.
                        UIPopMenu_Personal.PopMenuHaveTitle(this.playerUin, this.playerName.text, PopMenuPersonalButton.Look | PopMenuPersonalButton.ApplyFriend, vec, Vector3.zero, RelativePivot.Left); //显示查看和添加好友按钮
                    }
                }
                else//如果已经是好友
                {
                    // Friends: the own-row check repeats before offering Look and Chat.
                    if (this.playerUin != ShareData.Instance.LocalPlayer.Uin)
                    {
                        Vector3 vec = this.MenuPositionTransform.transform.position;
                        UIPopMenu_Personal.PopMenuHaveTitle(this.playerUin, this.playerName.text, PopMenuPersonalButton.Look | PopMenuPersonalButton.Chat, vec, Vector3.zero, RelativePivot.Left); //显示查看和留言按钮
                    }
                }
            }
        }
    }
}
