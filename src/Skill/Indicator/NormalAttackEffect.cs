/*
 * Sets up the shared SkillIndicator as a single-cell layout from the "salvo" prototype; the
 * factory uses it for NormalBomb skills.
 */
using UnityEngine;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class NormalAttackEffect : IndicatorEffect
    {
        public NormalAttackEffect()
            : base()
        {
        }



        /// <summary>
        /// Neither the target player nor the skill id affects the result: every call requests the
        /// same 1 by 1 "salvo" indicator and returns the shared instance.
        /// </summary>
        public override SkillIndicator LoadSkillIndicator(int castToTargetPlayerUin, int skillId)
        {
            int colSize = 1;
            int rowSize = 1;

            GameObject go = SkillIndicator.Instance.GetIndicator("salvo", colSize, rowSize);
            return SkillIndicator.Instance;
        }
    }
}
