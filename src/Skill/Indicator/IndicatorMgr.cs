/*
 * Gets the indicator for a skill through IndicatorEffectFactory and later hides the shared
 * SkillIndicator object again; the only state it keeps is its lazily created singleton.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class IndicatorMgr
    {
        private static IndicatorMgr mInstance;

        private IndicatorMgr()
        {
        }

        public static IndicatorMgr Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new IndicatorMgr();
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Returns null when the factory yields no indicator. Otherwise it renames the container's
        /// object after the skill id, for example SkillIndicator_12 for id 12, and activates it.
        /// </summary>
        public SkillIndicator GetIndicator(int skillCastToTargetPlayerUin, int skillId)
        {
            SkillIndicator skillIndicatorContainer = IndicatorEffectFactory.Instance.LoadSkillIndicator(skillCastToTargetPlayerUin, skillId);
            if (skillIndicatorContainer == null)
            {
                return null;
            }
            GameObject go = skillIndicatorContainer.gameObject;
            go.name = string.Format("SkillIndicator_{0}", skillId);
            go.SetActive(true);
            return skillIndicatorContainer;
        }

        /// <summary>
        /// Only deactivates the shared object; it is not despawned, so the next GetIndicator call
        /// can reuse it.
        /// </summary>
        public void DismissIndicator()
        {
            if (SkillIndicator.Instance != null && SkillIndicator.Instance.gameObject != null)
            {
                SkillIndicator.Instance.gameObject.SetActive(false);
            }
        }
    }
}
