/*
 * Fills one inbox notification row with title, content, age and unread marker, and opens the
 * notification's details link when its button is pressed. SetData stores the mail and calls
 * Refresh, which returns early until a mail is set.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Mailbox;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Utils;
using System;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 消息-通知
    /// </summary>
    public class UIInboxNotificationItemControl : UIInboxItemBase
    {
        public UILabel labelContent;
        public UISimpleButton buttonViewDetails;
        private MailNotification mMailNotification;

        public void SetData(MailNotification mailNotification)
        {
            mMailNotification = mailNotification;
            Refresh();
        }

        public void Refresh()
        {
            if (mMailNotification == null)
            {
                return;
            }
            labelTitle.text = mMailNotification.title;
            labelContent.text = mMailNotification.content;
            Int32 deltaTime = (Int32)(TimeUtils.GetTimeStamp() - mMailNotification.sendTimeStamp);
            labelSendTime.text = TimeUtils.GetTimeBeforeString(deltaTime);

            // The details button is shown only for mails with a details URL, so
            // OnButtonViewDetailsClick is reachable only then.
            if (mMailNotification.HasDetailsUrl)
            {
                buttonViewDetails.gameObject.SetActive(true);
            }
            else
            {
                buttonViewDetails.gameObject.SetActive(false);
            }

            spriteUnread.gameObject.SetActive(!mMailNotification.isReaded);
        }

        //查看详情
        public void OnButtonViewDetailsClick()
        {
            LoggerSingleton<AppLogger>.Info("UIInboxNotificationItemControl.OnButtonViewDetailsClick");
            // Application.OpenURL hands the link to the platform to open outside the game.
            Application.OpenURL(mMailNotification.detailsUrl);
        }
    }
}
