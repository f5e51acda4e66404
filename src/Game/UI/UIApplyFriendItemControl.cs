/*
 * Shows one incoming friend request as a row: the sender's name, level, guild badge or a no-guild
 * placeholder, and trophy standing. SetFriendData stores the parent UIFriend and the request and
 * then fills the widgets. The accept and reject buttons hand the stored request back to the parent
 * to act on.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Social;



namespace Telnenex.SailCraft.Game.UI
{
    public class UIApplyFriendItemControl : MonoBehaviour
    {
        public UILabel friendName;
        public UILabel friendLevel;
        public UITrophyCtrl uiTrophy;
        public UISprite guildBackgrolund;
        public UISprite guildShade;
        public UISprite guildPatternl;
        public UILabel labelGuildName;

        UIFriend parentUIFriend;
        FriendApplyData friendApply;

        public void SetFriendData(UIFriend uifriend, FriendApplyData myfriend)
        {
            parentUIFriend = uifriend;
            friendApply = myfriend;
            Refresh();
        }

        void Refresh()
        {
            friendName.text = friendApply.name;
            // The level number is inserted into a localized format string.
            friendLevel.text = string.Format(MyLocalization.GetString("text_level_format", true), friendApply.level);
            // A non-empty guild id shows the three-layer badge built from the request's icon
            // parts. Shade and pattern are switched on here because the other branch hides them,
            // leaving only a fixed background sprite.
            if (!string.IsNullOrEmpty(friendApply.guild_id))
            {
                guildShade.gameObject.SetActive(true);
                guildPatternl.gameObject.SetActive(true);

                guildBackgrolund.spriteName = friendApply.guildIcon.background;
                guildShade.spriteName = friendApply.guildIcon.shade;
                guildPatternl.spriteName = friendApply.guildIcon.pattern;
                labelGuildName.text = friendApply.guild_name;
            }
            else
            {
                guildBackgrolund.spriteName = "background_none_guild";
                guildShade.gameObject.SetActive(false);
                guildPatternl.gameObject.SetActive(false);

                labelGuildName.text = MyLocalization.GetString("text_no_guild", true);
            }


            uiTrophy.SetData(friendApply.leagueLevel, friendApply.trophyNum, false);
        }

        public void OnButtonCancelRequeseClick()
        {
            // The parent receives the same request object given to SetFriendData.
            parentUIFriend.RejectFriendRequest(friendApply);
        }

        public void OnButtonAcceptFriendClick()
        {

            parentUIFriend.AcceptFriendRequest(friendApply);
        }
    }
}
