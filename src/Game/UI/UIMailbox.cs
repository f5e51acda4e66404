using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Mailbox;
using Telnenex.SailCraft.Game.UI.Dialog;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Mailbox dialog: the inbox (rewards, notices, guild invitations) and the player's attack
    /// battle logs. Each open asks the server for both lists again. Instance is set in Awake and
    /// cleared in OnDestroy.
    /// </summary>
    public class UIMailbox : UIDialog
    {
        private static UIMailbox mInstance;
        public static UIMailbox Instance
        {
            get { return mInstance; }
        }

        public UIInboxControl inboxControl;
        public UITable tableBattleLog;
        public GameObject battleLogItemPrefab;
        /// <summary>
        /// The playback menu a battle log row moves onto itself when its play-back button is
        /// pressed; hidden on open.
        /// </summary>
        public GameObject PlayBackContent;

        private MailboxData mMailboxData = new MailboxData();

        void Awake()
        {
            mInstance = this;
        }

        void OnDestroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            if (PlayBackContent != null)
            {
                PlayBackContent.SetActive(false);
            }
            mMailboxData.RequestInboxInfo(RefreshInBox);
            // On a timeout the logs cached on the device are shown.
            mMailboxData.RequestAttackBattleLogList(RefreshBattleLog, RefreshBattleLog);
        }

        /// <summary>
        /// The live inbox list; rows remove their mail from it when it is used up.
        /// </summary>
        public List<Mail> MailList()
        {
            return mMailboxData.MailList;
        }

        /// <summary>
        /// Rebuilds the inbox rows from the current mail list.
        /// </summary>
        public void RefreshInBox()
        {
            inboxControl.Refresh(MailList());
        }

        private void RefreshBattleLog()
        {
            tableBattleLog.transform.DestroyChildren();
            if (battleLogItemPrefab != null)
            {
                List<BattleLogInfo> logList = mMailboxData.AttackBattleLogList;
                for (int i = 0; i < logList.Count; i++)
                {
                    GameObject go = NGUITools.AddChild(tableBattleLog.gameObject, battleLogItemPrefab);
                    go.GetComponent<UIMailbox_Item>().SetAttackBattleLogData(logList[i]);
                }
            }
            tableBattleLog.Reposition();
        }
    }
}
