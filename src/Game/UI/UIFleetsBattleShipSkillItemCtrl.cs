/*
 * Shows one battle ship skill as an icon with its energy cost and amount, and opens a skill info
 * popup when clicked. SetData stores the skill, and Refresh fills the widgets from the skill's
 * database prototype.
 */
using UnityEngine;

using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Structs;


namespace Telnenex.SailCraft.Game.UI 
{
    public class UIFleetsBattleShipSkillItemCtrl : MonoBehaviour
    {
        public UISprite textureSkill;

        public UILabel labelReleaseNum;

        public UILabel labelCostEnergy;

		public StShipSkill mShipSkill;

		private Vector3 mShipSkillOffsetui = new Vector3 (582, 0, 0);

        public void SetData(StShipSkill shipSkill)
        {
            this.mShipSkill = shipSkill;
            Refresh();
        }

        public void Refresh()
        {
            NGUIEx.SetSelfAndChildrenNormal(this.gameObject);

            SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(mShipSkill.skillId);

            // Loads the atlas prefab from the skill icon bundle on every refresh and draws the
            // prototype's _icon sprite from it. Requires the bundle to be loaded and the skill id
            // to exist in the database.
            textureSkill.atlas = AssetBundleMgr.Instance.
                   GetAssetBundle("skillicons.assetbundle").
                   LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();

            textureSkill.spriteName = skillProtype._icon;

            // 消耗的能量
            labelCostEnergy.text = skillProtype._energy_cost.ToString();

            labelReleaseNum.text = skillProtype._amount.ToString();

        }

        //Event

        public void OnSkillItemPress()
        {
           
        }


        public void OnSkillItemClick()
        {
            // Finds the ship holding this skill in the local player's fleet by holdByShipId. The
            // popup is anchored to this widget's top right and shifted by mShipSkillOffsetui.
            UIShipSkill.Instance.ShowSkillInfo(ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModel(mShipSkill.holdByShipId), mShipSkill, GetComponent<UIWidget>(),
                RelativePivot.TopRight, mShipSkillOffsetui);
        }
        
        public void OnSkillItemRelease()
        {

        }
    }
}
