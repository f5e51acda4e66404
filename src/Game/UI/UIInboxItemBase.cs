/*
 * Title, unread marker and send-time labels shared by inbox row controls.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIInboxItemBase : MonoBehaviour
    {
        public UILabel labelTitle;
        public UISprite spriteUnread;
        public UILabel labelSendTime;

    }
}
