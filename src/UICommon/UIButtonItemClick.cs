/*
 * Forwards a click to UIChangeBattleShipCtrl, passing this item's button and its hit-point type.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game;
using UnityEngine;

namespace Telnenex.SailCraft.UICommon
{
    public class UIButtonItemClick : MonoBehaviour
    {
        public UIButton buttonHp;

        public UIChangeBattleShipCtrl changeBattleShipChtr;

        public EnumBattleShipHp battleShipHpType;

        public void OnButtonItemClick()
        {
            changeBattleShipChtr.OnButtonItemClick(buttonHp, battleShipHpType);
        }
    }
}
