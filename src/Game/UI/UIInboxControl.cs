using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Mailbox;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// The inbox list of the mailbox dialog: one row per mail in a table, made from the row prefab
    /// of the mail's kind.
    /// </summary>
    public class UIInboxControl : MonoBehaviour
    {
        public UITable table;
        public GameObject notificationItemPrefab;
        public GameObject guildInvitationItemPrefab;
        public GameObject rewardItemPrefab;

        /// <summary>
        /// Replaces every row with one per mail, in list order. A mail whose row prefab is missing
        /// gets no row.
        /// </summary>
        public void Refresh(List<Mail> mailList)
        {
            table.transform.DestroyChildren();
            for (int i = 0; i < mailList.Count; i++)
            {
                Mail mail = mailList[i];
                if (mail is MailReward && rewardItemPrefab != null)
                {
                    GameObject go = NGUITools.AddChild(table.gameObject, rewardItemPrefab);
                    go.GetComponent<UIInboxRewardItemControl>().SetData((MailReward)mail);
                }
                else if (mail is MailGuildInvitation && guildInvitationItemPrefab != null)
                {
                    GameObject go = NGUITools.AddChild(table.gameObject, guildInvitationItemPrefab);
                    go.GetComponent<UIInboxGuildInvitationItemControl>().SetData((MailGuildInvitation)mail);
                }
                else if (mail is MailNotification && notificationItemPrefab != null)
                {
                    GameObject go = NGUITools.AddChild(table.gameObject, notificationItemPrefab);
                    go.GetComponent<UIInboxNotificationItemControl>().SetData((MailNotification)mail);
                }
            }
            TableReposition();
        }

        public void TableReposition()
        {
            table.Reposition();
        }
    }
}
