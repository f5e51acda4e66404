/*
 * Holds one owned spell skill as parsed from a server hashtable, and resolves its static skill
 * data and upgrade config by its prototype id. Upgrade and next-level data are reached by going
 * through the upgrade config first and then the skill database.
 */
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using MELVITIA.Neton;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Common;
using System.Collections;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Skill
{
    /// <summary>
    /// 技能(已拥有)
    /// </summary>
    public class SpellSkillItem {
        /// <summary>
        /// Instance id sent as "id" in requests, separate from skillProtypeId, which selects the
        /// static skill data.
        /// </summary>
        public int id;
        public int skillProtypeId; //关联技能的ProtypeId
        public int level;
        public bool inUse;
        public bool isLocked;
        public bool isDetail;
        /// <summary>
        /// 当前是否被装备
        /// </summary>
        public bool IsInUse
        {
            get
            {
                return inUse;
            }
        }

        /// <summary>
        /// A null table leaves every field unchanged; isDetail is not read from the table.
        /// </summary>
        public void LoadInfo(System.Collections.Hashtable hashtable){
            if(hashtable == null){
                return;
            }

            id = Utils.Utils.LoadInt(hashtable,"id");
            skillProtypeId = Utils.Utils.LoadInt(hashtable,"skill_protype_id");
            level = Utils.Utils.LoadInt(hashtable,"level");
            inUse = Utils.Utils.LoadBool(hashtable,"using");
            isLocked = Utils.Utils.LoadBool(hashtable,"islock");
        }

        public SkillProtype GetSkillProtype(){
            return DataBase.Instance.GetSkillProtype(skillProtypeId);
        }


        /// <summary>
        /// Null when the upgrade config has no entry for this prototype id.
        /// </summary>
        public SpellSkillUpgradeProtype GetUpgradeProtype()
        {
            return SpellSkillUpgradeConfigUtils.Instance.GetSpellSkillUpgradeProtype(skillProtypeId);
        }

        /// <summary>
        /// 获取下一个等级的配置信息
        /// </summary>
        /// <returns>The next level skill protype.</returns>
        public SkillProtype GetNextLevelSkillProtype(){
            // Two lookups: the upgrade config gives nextLevelSkillId, which is then resolved in
            // the skill database.
            SpellSkillUpgradeProtype spellSkillProtype = GetUpgradeProtype();
            return DataBase.Instance.GetSkillProtype(spellSkillProtype.nextLevelSkillId);
        }
    }
}
