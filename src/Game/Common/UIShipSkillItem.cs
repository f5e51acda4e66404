/*
 * Fills one skill panel from a SkillProtype: Show activates the object, loads the skill icon atlas
 * from an asset bundle, and sets the sprite, localized name, type label and description. Active
 * skills also reveal the energy cost and use count widgets with their raw numbers, while passive
 * skills hide both. Show then calls OnEnable itself, so the description's height comes from the
 * widget states it has just set rather than those left from the previous skill.
 */
using Telnenex.SailCraft.Utils;
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.Common
{
    public class UIShipSkillItem : MonoBehaviour
    {
        [SerializeField]
        private UISprite textureSkillIcon;
        [SerializeField]
        private UILabel labelSkillName;
        [SerializeField]
        private UILabel labelSkillTypeActive;
        [SerializeField]
        private UILabel labelSkillTypePassive;
        [SerializeField]
        private UILabel labelSkillDescription;
        [Space(10)]
        [SerializeField]
        private UIWidget widgetEnergy;
        [SerializeField]
        private UILabel labelEnergyCost;
        [Space(10)]
        [SerializeField]
        private UIWidget widgetSkillCount;
        [SerializeField]
        private UILabel labelUseTimes;

        private SkillProtype mSkillProtype;

        /// <summary>
        /// Description y used when both the energy and use count widgets are hidden, which Show
        /// produces for every passive skill.
        /// </summary>
        private int mUpSkillDescriptY = 197;
        /// <summary>
        /// Description y used when either widget is visible; Show turns both on together for active
        /// skills, so those always land here.
        /// </summary>
        private int mDownskillDescriptY = 100;

        /// <summary>
        /// Places the description from whichever widgets are active; Show calls it again after
        /// toggling them for the current skill.
        /// </summary>
        public void OnEnable()
        {
            if(!widgetSkillCount.gameObject.activeSelf && !widgetEnergy.gameObject.activeSelf)
            {
                labelSkillDescription.transform.localPosition = new Vector2(labelSkillDescription.transform.localPosition.x, mUpSkillDescriptY);   
            }
            else
            {
                labelSkillDescription.transform.localPosition = new Vector2(labelSkillDescription.transform.localPosition.x, mDownskillDescriptY);
            }
        }

        public void Show(SkillProtype protype)
        {
            // If the object was inactive, activating it runs OnEnable before the widgets below are
            // toggled, so the description is first placed by the previous skill's widget state.
            gameObject.SetActive(true);

            mSkillProtype = protype;

            // to set atlas for skill icon
            textureSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            // The name is looked up in the atlas assigned on the line above.
            textureSkillIcon.spriteName = protype._icon;

            labelSkillName.text = MyLocalization.GetString(protype._name, true);

            if (protype.IsActiveSkill)
            {
                labelSkillTypeActive.text = MyLocalization.GetString("text_battleshipactiveskill_des", true);
                labelSkillTypeActive.gameObject.SetActive(true);
                labelSkillTypePassive.gameObject.SetActive(false);

                widgetEnergy.gameObject.SetActive(true);
                labelEnergyCost.text = protype._energy_cost.ToString();

                widgetSkillCount.gameObject.SetActive(true);
                labelUseTimes.text = protype._amount.ToString();
            }
            else
            {
                labelSkillTypePassive.text = MyLocalization.GetString("text_battleshippassiveskill_des", true);
                labelSkillTypeActive.gameObject.SetActive(false);
                labelSkillTypePassive.gameObject.SetActive(true);

                widgetEnergy.gameObject.SetActive(false);
                widgetSkillCount.gameObject.SetActive(false);
            }
            
            labelSkillDescription.text = MyLocalization.GetString(mSkillProtype._desc_id, true);

            OnEnable();
        }
    }
}
