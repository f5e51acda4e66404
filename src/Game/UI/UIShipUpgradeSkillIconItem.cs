/*
 * Displays one skill icon in the upgrade dialog: SetData stores the skill info, and refreshData
 * loads the icon atlas, resets the particle loop and saturation, then, if the skill is unlocked at
 * the held level, plays a looping particle for upgrade display and a looping saturation pulse for
 * a skill coming next level. OnDisable stops the tween and clears the particles so a reused icon
 * starts clean.
 */
using UnityEngine;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Ships;
using DG.Tweening;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// skill icon item scrible
    /// </summary>
    public class UIShipUpgradeSkillIconItem : MonoBehaviour
    {
        #region 声明

        /// <summary>
        /// 技能icon
        /// </summary>
        public UISprite SkillIcon;

        /// <summary>
        /// 保存当前icon 的技能数据
        /// </summary>
        private UIBattleShipSkillItemInfo mSkillItem;

        public ParticleSystem skillParticleLoop;

        private UIWidget skillIconWidget;

        private Tweener saturationSkillTransformTweener;
        #endregion

        #region 方法

        public void SetData(UIBattleShipSkillItemInfo skillIconItem)
        {
            mSkillItem = skillIconItem;
            refreshData();
        }

        private void refreshData()
        {
            SkillIcon.atlas = AssetBundleMgr.Instance.
                GetAssetBundle("skillicons.assetbundle")
                .LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            SkillIcon.spriteName = mSkillItem.shipSkill._icon;
            skillIconWidget = SkillIcon.GetComponent<UIWidget>();
            // Stops the previous pulse before a new one can be created, so two tweens never drive
            // the same saturation.
            saturationSkillTransformTweener.Kill();
            skillParticleLoop.gameObject.SetActive(false);
            skillParticleLoop.Stop(true);
            skillParticleLoop.Clear();
            skillIconWidget.saturation = 1;

            // A skill unlocked above the held level stays at full saturation with no particle or
            // pulse.
            if (mSkillItem.unlockAtShipLevel > mSkillItem.holdShipLevel)
            {
                return;
            }
            if (mSkillItem.forUpgradeShow)
            {
                skillParticleLoop.gameObject.SetActive(true);
                skillParticleLoop.Play();
            }

            if (mSkillItem.forNextHaveSkill)
            {
                skillIconWidget.saturation = 0;
                PlayNextLevelHaveSkillTransformAnimation(skillIconWidget);
            }
        }

        void OnDisable()
        {
            saturationSkillTransformTweener.Kill();
            skillParticleLoop.gameObject.SetActive(false);
            skillParticleLoop.Stop(true);
            skillParticleLoop.Clear();
        }

        private void PlayNextLevelHaveSkillTransformAnimation(UIWidget changeWidget)
        {
            if (changeWidget != null)
            {
                // Loops forever in yoyo, saturation 0 to 1 over 0.5 s and back, until refreshData
                // or OnDisable kills it.
                saturationSkillTransformTweener = DOTween.To((() => changeWidget.saturation),
                    (x => changeWidget.saturation = x), 1, 0.5f).SetLoops(-1, LoopType.Yoyo);
            }
            else
            {
                return;
            }
        }
        #endregion
    }
}
