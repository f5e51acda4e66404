/*
 * Builds string keys for skill effects. Buff keys combine caster, ship and skill; field effect
 * names combine a cell with a prefab name.
 */
using Telnenex.SailCraft.Skill;

using UnityEngine;

namespace Telnenex.SailCraft.Game.Battle
{
    public class BuffSkill
    {
        public BuffSkill()
        {
        }

        public static string GetSkillBuffFXKey(SkillChainInfo skillChainInfo)
        {
            int castSkillPlayerUin = skillChainInfo.casterPlayerUin;
            int castSkillShipId = skillChainInfo.releaseByShipId;
            int skillId = skillChainInfo.skillId;
            return GetSkillBuffFXKey(castSkillPlayerUin, castSkillShipId, skillId);
        }

        public static string GetSkillBuffFXKey(int castSkillPlayerUin, int castSkillShipId, int skillId)
        {
            // For example, player 1001, ship 7 and skill 30 give "1001_7_30_buff".
            return string.Format("{0}_{1}_{2}_buff", castSkillPlayerUin, castSkillShipId, skillId);
        }

        public static string GetSkillFieldFXItemName(int cellColIndex, int cellRowIndex, string fieldFXPrefabName)
        {
            // For example, column 2, row 4 and prefab name fx give "2_4_fx".
            return string.Format("{0}_{1}_{2}", cellColIndex, cellRowIndex, fieldFXPrefabName);
        }
    }
}
