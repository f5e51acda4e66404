/*
 * Builds the torpedo fence's skill indicator as a single column, with its row count taken from the
 * skill table's "height" entry and its kind from the "attr" entry.
 */
using Telnenex.SailCraft.Utils;
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class TorpedoFenceEffect : IndicatorEffect
    {
        public TorpedoFenceEffect() : base()
        {
        }
        /// <summary>
        /// Returns the shared SkillIndicator instance, or null when the skill has no section table.
        /// </summary>
        public override SkillIndicator LoadSkillIndicator(int castToTargetPlayerUin, int skillId)
        {
            Hashtable tb = Skill.GetSkillClass1SectionHashtable(skillId);
            if (null != tb)
            {
                string attr = Utils.Utils.LoadString(tb, "attr");
                int col = 1;
                int row = Utils.Utils.LoadInt(tb, "height");
                GameObject fxPrefab = SkillIndicator.Instance.GetIndicator(attr, col, row);
                return SkillIndicator.Instance;
            }
            return null;
        }
    }
}
