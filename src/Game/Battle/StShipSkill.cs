/*
 * Holds one skill owned by a ship or placed object, with its remaining uses and energy cost; the
 * skill prototype is fetched from the skill table on each access.
 */
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Structs;


namespace Telnenex.SailCraft.Game.Battle
{
    public class StShipSkill
    {
        public int skillId;
        public int holdByShipId;
        public int castTimesRemain;
        public int castCostEnergy;
        public bool holderHasBeenDestroyed;
        public string holdBySetInstallation;

        public StShipSkill()
        {
        }

        /// <summary>
        /// Looked up again on every read; the result is not cached.
        /// </summary>
        public SkillProtype SkillProtype
        {
            get
            {
                return DataBase.Instance.GetSkillProtype(skillId);
            }
        }

        public static StShipSkill CreateStShipSkill(int skillId, int shipId)
        {
            StShipSkill skill = new StShipSkill();
            skill.skillId = skillId;
            skill.holdByShipId = shipId;
            // With a prototype, the uses and energy cost come from it. Without one, the skill gets
            // one use and an energy cost of 0. holdBySetInstallation stays null either way.
            SkillProtype protoTye = Skill.Skill.GetProtype(skillId);
            if (protoTye != null)
            {
                skill.castTimesRemain = protoTye._amount;
                skill.castCostEnergy = protoTye._energy_cost;
            }
            else
            {
                skill.castTimesRemain = 1;
            }
            return skill;
        }
    }
}
