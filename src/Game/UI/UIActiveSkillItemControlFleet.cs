/*
 * Shows one ship skill's icon, energy cost and remaining casts outside battle. SetData stores the
 * skill and an optional UIFleet, looks up the skill's prototype and refreshes. Presses and
 * releases open and close the fleet's skill info panel when a UIFleet was given; otherwise they go
 * to the press and release delegates.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIActiveSkillItemControlFleet : MonoBehaviour
    {

        public static UIActiveSkillItemControl HighlightActiveSkillControl;
        public UISprite textureSkillIcon;
        public UILabel labelSkillCastCostEnergy;
        public UILabel labelSkillReleaseAmount;

        public delegate void ItemDelegate(UIActiveSkillItemControlFleet item);
        public StShipSkill mShipSkill;
         SkillProtype mSkillProtype;
        UIFleet mUIFleet;

        /// <summary>
        /// Used only when no UIFleet was passed to SetData; if the matching delegate is also null,
        /// the event does nothing.
        /// </summary>
        public ItemDelegate onItemPressed;
        public ItemDelegate onItemReleased;

        

        public void SetData(StShipSkill shipSkill, UIFleet uiFleet)
        {
            mShipSkill = shipSkill;
            mUIFleet = uiFleet;
            // The lookup reads shipSkill.skillId, so the skill passed in must not be null.
            mSkillProtype = DataBase.Instance.GetSkillProtype(mShipSkill.skillId);
            Refresh();
        }

        public void Refresh()
        {
            // The skill-icon atlas is loaded again from its bundle on every refresh before the
            // sprite name is set.
            UnityEngine.AssetBundle skillIconAssetBundle = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle");
            GameObject goOb = skillIconAssetBundle.LoadAsset<GameObject>("SkillIconAtlas");
            textureSkillIcon.atlas = goOb.GetComponent<UIAtlas>();

            textureSkillIcon.spriteName = mSkillProtype._icon;

            labelSkillCastCostEnergy.text = mShipSkill.castCostEnergy.ToString();

            labelSkillReleaseAmount.text = mShipSkill.castTimesRemain.ToString();
        }

        public void OnSkillItemPress()
        {
            if (mUIFleet != null)
            {
                mUIFleet.ShowBattleShipSkillInfo(this);
            }
            else if (onItemPressed != null)
            {
                onItemPressed(this);
            }
        }

        public void OnSkillItemRelease()
        {
            if (mUIFleet != null)
            {
                mUIFleet.HideBattleShipSkillInfo();
            }
            else if (onItemReleased != null)
            {
                onItemReleased(this);
            }
        }

        public void OnClcikIcon()
        {
        }
    }

}
