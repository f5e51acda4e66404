/*
 * Loads the spell skill upgrade table from a JSON text asset in the static data bundle. Each
 * top-level entry is a chain for one skill type holding an ordered list of level entries, and
 * parsing a chain numbers those levels. Chains are indexed by type, and every level entry by its
 * skillId, in static dictionaries reached through a lazily created singleton. The lookups return
 * null when a key is absent, and LoadConfig must run before they find anything.
 */
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.AssetBundle;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Skill
{
    public class SpellSkillUpgradeProtype
    {
        public CostStruct cost = null;
        /// <summary>
        /// level and type are not read from the JSON; SpellSkillUpgradeChain.Parse fills them in.
        /// </summary>
        public int level;
        public int type;
        public int skillId;
        public int requirePlayerLevel;
        public int nextLevelSkillId;
        public SpellSkillUpgradeProtype()
        {
        }

        public void Parse(System.Collections.Hashtable tb)
        {
            requirePlayerLevel = Utils.Utils.LoadInt(tb, "require_playerlevel");
            nextLevelSkillId = Utils.Utils.LoadInt(tb, "next_level_skill_id");
            skillId = Utils.Utils.LoadInt(tb, "skill_id");
            // cost is decoded from the "cost" sub-table by CostStruct.DecodeCostStruct.
            cost = CostStruct.DecodeCostStruct(Utils.Utils.LoadHashtable(tb, "cost"));
        }
    }

    public class SpellSkillUpgradeChain
    {
        public int spellSkillType;
        public List<SpellSkillUpgradeProtype> spellSkillUpgradeProtypeList = new List<SpellSkillUpgradeProtype>();
        public SpellSkillUpgradeChain()
        {
        }

        public void Parse(System.Collections.Hashtable tb)
        {
            spellSkillType = Utils.Utils.LoadInt(tb, "skill_type");
            System.Collections.ArrayList array = Utils.Utils.LoadArrayList(tb, "skills");
            // Levels are numbered from 1 in array order, so the third entry gets level 3; each
            // entry also copies the chain's skill type.
            int level = 1;
            foreach (System.Collections.Hashtable t in array)
            {
                SpellSkillUpgradeProtype protype = new SpellSkillUpgradeProtype();
                protype.Parse(t);
                protype.type = this.spellSkillType;
                spellSkillUpgradeProtypeList.Add(protype);
                protype.level = level;
                level++;
            }
        }
    }

    public class SpellSkillUpgradeConfigUtils
    {

        /// <summary>
        /// Static, so the contents are shared and outlive the instance; LoadConfig clears only this
        /// dictionary, not the chain dictionary.
        /// </summary>
        static Dictionary<int, SpellSkillUpgradeProtype> mDictSpellSkillUpgradeProtype = new Dictionary<int, SpellSkillUpgradeProtype>();
        static Dictionary<int, SpellSkillUpgradeChain> mDictSpellSkillUpgradeChain = new Dictionary<int, SpellSkillUpgradeChain>();
        static SpellSkillUpgradeConfigUtils mInstance = null;

        private SpellSkillUpgradeConfigUtils()
        {

        }
        public static SpellSkillUpgradeConfigUtils Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new SpellSkillUpgradeConfigUtils();
                }
                return mInstance;
            }
        }

        public void LoadConfig()
        {
            // If the asset is not found, neither dictionary changes.
            TextAsset tb = AssetBundleUtils.Load<TextAsset>("staticdata.assetbundle", "SpellSkillUpgrade");
            if (tb != null)
            {
                string text = tb.text;
                mDictSpellSkillUpgradeProtype.Clear();
                ArrayList array = Utils.UtilsJson.JsonDecode(text) as ArrayList;
                foreach (Hashtable t in array)
                {
                    SpellSkillUpgradeChain chain = new SpellSkillUpgradeChain();
                    chain.Parse(t);
                    // The first chain for a type is kept and later chains with the same type are
                    // not stored.
                    if (!mDictSpellSkillUpgradeChain.ContainsKey(chain.spellSkillType))
                    {
                        mDictSpellSkillUpgradeChain.Add(chain.spellSkillType, chain);
                    }
                    if (!mDictSpellSkillUpgradeProtype.ContainsKey(chain.spellSkillType))
                    {
                        for (int i = 0; i < chain.spellSkillUpgradeProtypeList.Count; ++i)
                        {
                            // Dictionary.Add throws if the same skillId appears twice, so each
                            // skillId must be unique across chains.
                            mDictSpellSkillUpgradeProtype.Add(chain.spellSkillUpgradeProtypeList[i].skillId, chain.spellSkillUpgradeProtypeList[i]);
                        }
                    }

                }
            }
        }

        public SpellSkillUpgradeProtype GetSpellSkillUpgradeProtype(int skillId)
        {
            if (mDictSpellSkillUpgradeProtype.ContainsKey(skillId))
            {
                return mDictSpellSkillUpgradeProtype[skillId];
            }

            return null;
        }

        public SpellSkillUpgradeChain GetSpellSkillUpgradeChain(int type)
        {
            if (mDictSpellSkillUpgradeChain.ContainsKey(type))
            {
                return mDictSpellSkillUpgradeChain[type];
            }

            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without affecting the dictionary; the order
        /// follows dictionary enumeration.
        /// </summary>
        public List<SpellSkillUpgradeChain> GetSpellSkillUpgradeChainList()
        {
            List<SpellSkillUpgradeChain> list = new List<SpellSkillUpgradeChain>();
            foreach (var chain in mDictSpellSkillUpgradeChain)
            {
                list.Add(chain.Value);
            }
            return list;
        }

    }
}
