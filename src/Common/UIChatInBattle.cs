/*
 * Shows one in-battle chat entry. SetData stores the entry and its manager, then Refresh sets the
 * label to the localized text of the entry's key. A click hands the same entry back to that
 * manager.
 */
using System.Text;
using Telnenex.SailCraft.UICommon;
using UnityEngine;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Skill;

namespace Telnenex.SailCraft.Common
{
    public class UIChatInBattle : MonoBehaviour
    {
        public UILabel labelContent;

        private ChatInBattleData mChatData;
        private UIChatInBattleMgr mChatDataMgr;
        public void SetData(ChatInBattleData chatData, UIChatInBattleMgr chatDataMgr)
        {
            this.mChatData = chatData;
            this.mChatDataMgr = chatDataMgr;
            Refresh();
        }

        public void Refresh()
        {
            this.labelContent.text = MyLocalization.GetString(this.mChatData.TextKey);
        }

        public void OnItemClick()
        {
            mChatDataMgr.OnItemClick(mChatData);
        }


    }
}
