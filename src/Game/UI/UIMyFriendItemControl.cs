/*
 * Fills one row of the friend list from a Friend record and passes the row's button clicks to the
 * owning UIFriend. SetItemData stores the record and the parent, then calls Refresh. Refresh shows
 * either the online label or a capped "last online" text, greys or enables the battle button, and
 * fills the portrait, name, level, trophy and guild emblem. The battle button's grey flag also
 * stands for the online state: the battle click handler reads it back. Because of this, Refresh
 * must run before any click is handled.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Social;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIMyFriendItemControl : MonoBehaviour
    {
        /// <summary>
        /// The cap, in days, on the "last online" text.
        /// </summary>
        private const int MAX_OFFLINE_DAYS = 7; 
        public UILabel friendName;
        public UILabel friendLevel;
        public UILabel onLineTime;
        public UILabel outLineTime;
        public UISprite buttonBattle;
        public UITrophyCtrl uiTrophy;
        public UISprite guildBackgrolund;
        public UISprite guildShade;
        public UISprite guildPatternl;
        public UILabel labelGuildName;
        public UITextureOnline portrait;
        public UISprite spriteType;

        /// <summary>
        /// Set only by SetItemData, and every handler reads it, so SetItemData has to be called
        /// before the row is shown or clicked.
        /// </summary>
        private Friend myFriendData;
        private UIFriend parentUIFriend;

        public void SetItemData(UIFriend uiFriend, Friend myFriend)
        {
            myFriendData = myFriend;
            parentUIFriend = uiFriend;

            Refresh();
        }

        private void Refresh()
        {
            if (myFriendData.online == 0)
            {
                outLineTime.gameObject.SetActive(true);
                onLineTime.gameObject.SetActive(false);
                // timeType is compared with the integer value of the Day member, so this relies on
                // the enum being ordered from smaller to larger units. Any unit above days always
                // shows the cap of 7 days, whatever the count. Units below days show the raw count
                // in their own unit.
                if (myFriendData.timeType > (int)TimeUtils.EnumTimeType.Day)
                {
                    outLineTime.text = MyLocalization.GetString("text_zuijinshangxian_des") +
                        TimeUtils.GetTimeBeforeString(MAX_OFFLINE_DAYS, TimeUtils.EnumTimeType.Day);
                }
                else if (myFriendData.timeType < (int)TimeUtils.EnumTimeType.Day)
                {
                    outLineTime.text = MyLocalization.GetString("text_zuijinshangxian_des") +
                       TimeUtils.GetTimeBeforeString(myFriendData.user_offline_time, (TimeUtils.EnumTimeType)myFriendData.timeType);
                }
                else
                {
                    // In days the count is clamped: 3 stays 3 days, while 12 becomes 7 days.
                    if (myFriendData.user_offline_time > MAX_OFFLINE_DAYS)
                    {
                        outLineTime.text = MyLocalization.GetString("text_zuijinshangxian_des") +
                            TimeUtils.GetTimeBeforeString(MAX_OFFLINE_DAYS, (TimeUtils.EnumTimeType)myFriendData.timeType);
                    }
                    else
                    {
                        outLineTime.text = MyLocalization.GetString("text_zuijinshangxian_des") +
                            TimeUtils.GetTimeBeforeString(myFriendData.user_offline_time, (TimeUtils.EnumTimeType)myFriendData.timeType);
                    }
                }

                // Offline friends get a grey battle button, and OnButtonFriendBattleClick reads
                // this flag back to decide what a tap does.
                SetBattleButtonGrey();
            }
            else
            {
                outLineTime.gameObject.SetActive(false);
                onLineTime.gameObject.SetActive(true);

                SetBattleButtonActive();
            }

            InitPortrait();
            friendName.text = myFriendData.name;
            friendLevel.text = string.Format(MyLocalization.GetString("text_level_format"), myFriendData.level);
            uiTrophy.SetData(myFriendData.leaguelevel, myFriendData.trophy, false);
            // A non-empty guild_id selects the three-layer emblem. Otherwise the background is
            // swapped for a placeholder and the other two layers are hidden. Both branches set the
            // active state, so a row that is refilled for a different friend shows correctly.
            if (!string.IsNullOrEmpty(myFriendData.guild_id))
            {
                guildShade.gameObject.SetActive(true);
                guildPatternl.gameObject.SetActive(true);
                guildBackgrolund.spriteName = myFriendData.guildIcon.background;
                guildShade.spriteName = myFriendData.guildIcon.shade;
                guildPatternl.spriteName = myFriendData.guildIcon.pattern;
                labelGuildName.text = myFriendData.guild_name;
            }
            else
            {
                guildBackgrolund.spriteName = "background_none_guild";
                guildShade.gameObject.SetActive(false);
                guildPatternl.gameObject.SetActive(false);
                labelGuildName.text = MyLocalization.GetString("text_no_guild");
            }
        }

        private void InitPortrait()
        {
            // Only the "facebook" bind type loads a remote portrait by bindId and shows the badge.
            // Any other value, null included, clears the texture and hides the badge.
            switch (myFriendData.bindType)
            {
                case "facebook":
                    portrait.SetTexture(UITextureOnline.TextureType.Facebook, myFriendData.bindId);
                    spriteType.gameObject.SetActive(true);
                    spriteType.spriteName = "img_FB";
                    break;
                default:
                    portrait.SetTexture(UITextureOnline.TextureType.None, string.Empty);
                    spriteType.gameObject.SetActive(false);
                    break;
            }
        }

        private void SetBattleButtonGrey()
        {
            buttonBattle.grey = true;
        }

        private void SetBattleButtonActive()
        {
            buttonBattle.grey = false;
        }

        public void OnButtonDeleteFriendClick()
        {
            parentUIFriend.RemoveMyFriend(myFriendData);
        }

        public void OnButtonFriendInfoClick()
        {
            parentUIFriend.EnterMyFriendHownHud(myFriendData);
        }

        public void OnButtonFriendBattleClick()
        {
            // Grey means the friend was offline at the last Refresh, so a not-online hint is shown
            // and no battle request is sent.
            if (buttonBattle.grey)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_uifriend_notonline"),
                    Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            }
            else
            {
                parentUIFriend.RequestToBattleWith(myFriendData);
            }
        }

        private void OnClick()
        {
            // Relays the click as a "Click" message to the components on this GameObject.
            SendMessage("Click");
        }
    }
}
