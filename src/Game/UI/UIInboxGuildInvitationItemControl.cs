/*
 * Fills one inbox row for a guild invitation (inviter, guild name, guild symbol and age) and
 * handles its three buttons. Viewing fetches the guild by id and opens UIPersonGuildInfo, while
 * rejecting and joining send requests keyed by the inviter's id. After a reject, which also shows
 * a red hint, or a join, RefreshInBox drops the mail from the mailbox list, destroys this row and
 * repositions the inbox table.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Mailbox;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using MELVITIA.Neton;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 消息邀请团队。
    /// </summary>
    public class UIInboxGuildInvitationItemControl : UIInboxItemBase
    {
        public UISprite guildIconBackground;
        public UISprite guildIconShade;
        public UISprite guildIconPattern;
        public UILabel labelGuildName;
        public UISimpleButton buttonViewGuild;
        public UISimpleButton buttonRejectInvitiation;
        public UISimpleButton buttonJoinGuild;
        private MailGuildInvitation mMailGuildInvitation;

        private Guild MyGuild
        {
            get
            {
                return ShareData.Instance.LocalPlayer.MyGuild;
            }
        }

        /// <summary>
        /// Stores the mail and redraws at once; Refresh does nothing until this has been called.
        /// </summary>
        public void SetData(MailGuildInvitation mailGuildInvitation)
        {
            mMailGuildInvitation = mailGuildInvitation;
            Refresh();
        }

        public void Refresh()
        {
            if (mMailGuildInvitation == null)
            {
                return;
            }

            spriteUnread.gameObject.SetActive(!mMailGuildInvitation.isReaded);
            labelTitle.text = string.Format(MyLocalization.GetString("text_mail_guild_invitation_title_template"), mMailGuildInvitation.inviterName);
            labelGuildName.text = mMailGuildInvitation.guildName;
            guildIconBackground.spriteName = mMailGuildInvitation.guildSymbol.background;
            guildIconShade.spriteName = mMailGuildInvitation.guildSymbol.shade;
            guildIconPattern.spriteName = mMailGuildInvitation.guildSymbol.pattern;

            // Age is the current timestamp minus the send timestamp, cast to Int32 and turned into
            // a relative-time string.
            Int32 deltaTime = (Int32)(TimeUtils.GetTimeStamp() - mMailGuildInvitation.sendTimeStamp);
            labelSendTime.text = TimeUtils.GetTimeBeforeString(deltaTime);
        }

        //查看公会
        public void OnButtonViewGuildClick()
        {
            GuildUtils.RequestGuild(mMailGuildInvitation.guildId, OnRequestGuildResponse);
        }

        //拒绝邀请
        public void OnButtonRejectInvitationClick()
        {
            LoggerSingleton<AppLogger>.Info("UIInboxGuildInvitationItemControl.OnButtonRejectInvitationClick");
            // Refuse and join requests use the inviter's id, while viewing uses the guild id.
            GuildUtils.RequestRefuseJoinGuild(mMailGuildInvitation.inviterId, CallbackRejectInvitation);
        }

        //接受邀请
        public void OnButtonJoinGuildClick()
        {
            LoggerSingleton<AppLogger>.Info("UIInboxGuildInvitationItemControl.OnButtonJoinGuildClick");
            // RefreshInBox is the callback itself, so a join removes the row without a hint of its
            // own.
            GuildUtils.RequestJoinGuild(mMailGuildInvitation.inviterId, RefreshInBox);
        }

        void CallbackRejectInvitation()
        {
            //刷新收件箱
            var dialogPoss = Vector3.zero;
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_mailbox_guildjoin_cancle"), mMailGuildInvitation.inviterName), dialogPoss, ColorUtils.red, true, 50);
            RefreshInBox();
        }

        private void RefreshInBox()
        {
            // The list check skips a mail that is already gone; the row is destroyed either way.
            if (mMailGuildInvitation != null && UIMailbox.Instance.MailList().Contains(mMailGuildInvitation))
            {
                UIMailbox.Instance.MailList().Remove(mMailGuildInvitation);
            }
       
            NGUITools.Destroy(gameObject);
            UIMailbox.Instance.inboxControl.TableReposition();
       
        }

        private void OnRequestGuildResponse(Guild guildData)
        {
            // A null guild opens nothing.
            if (guildData != null)
            {
                UIDialogManager.Instance.OpenDialog("UIPersonGuildInfo", true, null, guildData);
            }
        }
    }
}
