/*
 * Holds a player's single spell skill id and its remaining uses.
 */
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;

using System.Collections;

namespace Telnenex.SailCraft.Game.Battle
{
    public class SpellSkill
    {
        public int skillId; //spell技能id
        public int castTimesRemain; //剩余的可发动次数

        public SpellSkill()
        {
        }

        public void LoadInfo(Hashtable tb)
        {
            skillId = Utils.Utils.LoadInt(tb, "skill_id");
            // Uses the amount sent by the server when present. Otherwise it falls back to the
            // skill table's amount, and if the id has no table entry the previous count is kept.
            if (tb.ContainsKey("amount"))
            {
                castTimesRemain = Utils.Utils.LoadInt(tb, "amount");
            }
            else
            {
                SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(this.skillId);
                if (skillProtype != null)
                {
                    castTimesRemain = skillProtype._amount;
                }
            }
        }

        /// <summary>
        /// BattleStatus.LoadInfo calls this before loading, so when no spell data arrives the id
        /// and uses are both 0.
        /// </summary>
        public void Reset()
        {
            skillId = 0;
            castTimesRemain = 0;
        }
    }
}
