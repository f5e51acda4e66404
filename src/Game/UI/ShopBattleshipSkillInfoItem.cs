/*
 * Makes a shop entry for one battleship skill open that skill's info popup, anchored to this
 * entry's widget, when it is clicked.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Sound;

namespace Telnenex.SailCraft.Game.UI
{
    public class ShopBattleshipSkillInfoItem : UnityEngine.MonoBehaviour
    {
        private int mShipId;
        private UIBattleShipSkillItemInfo mSkillItem;
        private BattleShipModel mBattleShipModel;
        private StShipSkill stShipSkill;
        private UIWidget mTransformWidget;

        /// <summary>
        /// Fixed position handed to every popup opened from this shop entry, shared by all
        /// instances.
        /// </summary>
        private static Vector3 ShopSkillItemPosition = new Vector3(565,734,0);

        void Awake()
        {
             mTransformWidget = transform.GetComponent<UIWidget>();
        }

        public void SetData(UIBattleShipSkillItemInfo skillItem,BattleShipModel batleshipoModel,int shipId)
        {
            mBattleShipModel = batleshipoModel;
            mSkillItem = skillItem;
            mShipId = shipId;
        }

        /// <summary>
        /// Invoked by the UI click message. The skill is built for the model's Id when SetData
        /// supplied a model, and for the plain shipId otherwise. The widget fetched in Awake
        /// anchors the popup at the BottomRight pivot.
        /// </summary>
        private void OnClick()
        {
            if (mBattleShipModel != null)
            {
                stShipSkill = StShipSkill.CreateStShipSkill(mSkillItem.shipSkill._id, mBattleShipModel.Id);
            }
            else
            {
                stShipSkill = StShipSkill.CreateStShipSkill(mSkillItem.shipSkill._id, mShipId);
            }
            UIShipSkill.Instance.ShowSkillInfo(mBattleShipModel, stShipSkill, mTransformWidget, RelativePivot.BottomRight, ShopSkillItemPosition, false, false, true,true);
        }
    }
}
