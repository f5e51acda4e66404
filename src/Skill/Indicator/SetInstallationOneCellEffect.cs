/*
 * Builds a one-cell indicator for installation skills, taking the indicator prototype name from
 * JSON stored on the skill prototype.
 */
using System.Collections;
using UnityEngine;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class SetInstallationOneCellEffect : IndicatorEffect
    {
        public SetInstallationOneCellEffect()
            : base()
        {
        }

        /// <summary>
        /// Reads the "obj" key of the prototype's _installation string and requests a 1 by 1
        /// indicator with that name. A null or empty string yields null, so the factory caller gets
        /// no indicator.
        /// </summary>
        public override SkillIndicator LoadSkillIndicator(int castToTargetPlayerUin, int skillId)
        {
            SkillProtype sp = Skill.GetProtype(skillId);
            string jsonString = sp._installation;
            if (string.IsNullOrEmpty(jsonString) == false)
            {
                Hashtable ht = Utils.Utils.ConvertStringToHashtable(jsonString);
                string indicatorName = Utils.Utils.LoadString(ht, "obj");
                int colSize = 1;
                int rowSize = 1;
                GameObject go = SkillIndicator.Instance.GetIndicator(indicatorName, colSize, rowSize);
                return SkillIndicator.Instance;
            }

            return null;
        }
    }
}
