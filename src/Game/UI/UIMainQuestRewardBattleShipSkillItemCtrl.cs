/*
 * Shows one skill icon on a reward card and, when tapped, opens the skill info panel for that
 * skill on the given ship.
 */
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIMainQuestRewardBattleShipSkillItemCtrl : MonoBehaviour
    {
        private UIBattleShipSkillItemInfo mBattleShipSkillItemInfo;
        /// <summary>
        /// Offset passed to the skill info panel to place it relative to this widget.
        /// </summary>
        Vector3 mShipSkillOffsetui = new Vector3(-26, 745, 0);
        public UISprite spriteSkillIcon;
        private int mShipID;
        public void SetData(UIBattleShipSkillItemInfo itemInfo, int shipId = 0)
        {
            mShipID = shipId;
            this.mBattleShipSkillItemInfo = itemInfo;

            spriteSkillIcon.atlas = ShipUtils.ShipSkillIconAtlas;
            spriteSkillIcon.spriteName = itemInfo.shipSkill._icon;
        }

        public void OnSkillIconClick()
        {
            // A ship id of 0, the SetData default, makes the tap do nothing, so callers that want
            // the panel must pass a real id.
            if (mShipID != 0)
            {
                StShipSkill shipSkill =
                    StShipSkill.CreateStShipSkill(mBattleShipSkillItemInfo.shipSkill._id, mShipID);
                UIShipSkill.Instance.ShowSkillInfo(null, shipSkill, GetComponent<UIWidget>(), RelativePivot.BottomLeft,
                    mShipSkillOffsetui, false, false, true, true);
            }
        }
    }
}
