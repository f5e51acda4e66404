/*
 * Holds one skill table row. Load copies each column into a public field, with column names that
 * often differ from the field names. SkillType works out the skill category from the trigger
 * string on first read and caches it, and IsActiveSkill and IsPassiveSkill are both based on it.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [System.Serializable]
    public class SkillProtype : Protype
    {
        /// <summary>
        /// 技能编号
        /// </summary>
        public int _id;

        /// <summary>
        /// 名字
        /// </summary>
        public string _name;

        /// <summary>
        /// cvs 表里备注用
        /// </summary>
        public string _desc_id;

        /// <summary>
        /// 普通，稀有，史诗
        /// </summary>
        public string _rarity;

        /// <summary>
        ///技能图标
        /// </summary>
        public string _icon;

        /// <summary>
        /// 冷却时间
        /// </summary>
        public int _energy_cost;

        /// <summary>
        /// （暂时沿用之前的字段）
        /// 技能等级。由于技能是叠加的，切换时需要知道切换到那一级 
        /// </summary>
        public int _amount;

        /// <summary>
        /// 技能触发条件。
        /// active 主动技能   
        /// passive 被动技能：受到他人攻击时发动技能ResistAttackSkillData
        /// safetydevice 装甲
        /// fightback 反击技能飞机 
        /// magicenergy 魔法能量
        /// lasthonour 拼死一搏
        /// deathwhisper 死亡低语
        /// </summary>
        public string _trigger;

        /// <summary>
        /// 技能攻击目标。
        /// enemy(需指定一个敌舰)
        /// mysubmarine（指定一个己方鱼雷艇）
        /// none(直接发动在大范围中）
        /// </summary>
        public string _cast_target;

        /// <summary>
        /// 冲锋释放，连续释放。
        /// none 表示单发；
        /// charge_attack冲锋释放 (当范围内有敌人时在继续冲锋）；
        /// ntimes 该技能多个技能飞机同时释放;
        /// ntimes_limit 技能飞机多个同时释放totalTime时间内总次数有限，每次投放有随机 目前设定最多5次
        /// </summary>
        public string _release_mode;

        /// <summary>
        /// 连续攻击 指定目标连续多个攻击
        /// none
        /// continue_nattack1   
        /// </summary>
        public string _continue_mode;

        /// <summary>
        /// 是否需要安装技能，多用于舰船技能，直接调整为0， 1 如果不用安装,舰船技能1表示自动生效
        /// </summary>
        public string _installation;

        /// <summary>
        /// 对应战船class0
        /// </summary>
        public string _section_class0;

        /// <summary>
        /// 对应战船class1
        /// </summary>
        public string _section_class1;

        /// <summary>
        /// 对应战船class2
        /// </summary>
        public string _section_class2;

        /// <summary>
        /// 对应战船class3
        /// </summary>
        public string _section_class3;

        /// <summary>
        /// 对应战船class4
        /// </summary>
        public string _section_class4;

        /// <summary>
        /// 对应战船class5
        /// </summary>
        public string _section_class5;

        /// <summary>
        /// None doubles as "not yet computed". A trigger that does not map is recomputed on every
        /// read and stays None, while any other result is kept even if Load later changes _trigger.
        /// </summary>
        private EnumBattleShipSkillType _skillType = EnumBattleShipSkillType.None;
        public bool IsActiveSkill
        {
            get
            {
                return SkillType == EnumBattleShipSkillType.Active;
            }
        }

        /// <summary>
        /// True for every type other than Active, so "fightback", "deathwhisper" and an unknown or
        /// missing trigger all count as passive.
        /// </summary>
        public bool IsPassiveSkill
        {
            get
            {
                return SkillType != EnumBattleShipSkillType.Active;
            }
        }

        public EnumBattleShipSkillType SkillType
        {
            get
            {
                // Reading SkillType before Load sees a null trigger and caches nothing, so a read
                // after Load still gets the right type.
                if (_skillType == EnumBattleShipSkillType.None)
                {
                    // The match is case sensitive: "Active" with a capital letter falls to None
                    // and is treated as passive.
                    switch (_trigger)
                    {
                        case "active":
                            _skillType = EnumBattleShipSkillType.Active;
                            break;
                        case "passive":
                            _skillType = EnumBattleShipSkillType.Passive;
                            break;
                        case "safetydevice":
                            _skillType = EnumBattleShipSkillType.SafetyDevice;
                            break;
                        case "fightback":
                            _skillType = EnumBattleShipSkillType.FightBack;
                            break;
                        case "magicenergy":
                            _skillType = EnumBattleShipSkillType.Magicenerygy;
                            break;
                        case "lasthonour":
                            _skillType = EnumBattleShipSkillType.LastHonour;
                            break;
                        case "deathwhisper":
                            _skillType = EnumBattleShipSkillType.DeathWhisper;
                            break;
                        default:
                            _skillType = EnumBattleShipSkillType.None;
                            break;
                    }
                }
                return _skillType;
            }
        }

        /// <summary>
        /// Does not reset _skillType, so a cached type from an earlier load survives a reload.
        /// </summary>
        public override void Load(Hashtable tb)
        {
            _id = Utils.Utils.LoadInt(tb, "id");
            _name = Utils.Utils.LoadString(tb, "name");
            _icon = Utils.Utils.LoadString(tb, "icon");
            _rarity = Utils.Utils.LoadString(tb, "rarity");
            _desc_id = Utils.Utils.LoadString(tb, "desc_id");
            // Filled from the "energycost" column.
            _energy_cost = Utils.Utils.LoadInt(tb, "energycost");
            _cast_target = Utils.Utils.LoadString(tb, "casttarget");
            // The release and continue mode columns are camel case, unlike the lower case
            // "casttarget".
            _release_mode = Utils.Utils.LoadString(tb, "releaseMode");
            _continue_mode = Utils.Utils.LoadString(tb, "continueMode");
            _trigger = Utils.Utils.LoadString(tb, "trigger");
            _amount = Utils.Utils.LoadInt(tb, "amount");
            _installation = Utils.Utils.LoadString(tb, "installation");
            // The class columns "class0" to "class5" fill the _section_class fields.
            _section_class0 = Utils.Utils.LoadString(tb, "class0");
            _section_class1 = Utils.Utils.LoadString(tb, "class1");
            _section_class2 = Utils.Utils.LoadString(tb, "class2");
            _section_class3 = Utils.Utils.LoadString(tb, "class3");
            _section_class4 = Utils.Utils.LoadString(tb, "class4");
            _section_class5 = Utils.Utils.LoadString(tb, "class5");
        }

        #region 主动技能指示计算
        private static Dictionary<string, int> RANGE_VALUE;

        #endregion 主动技能指示计算
    }
}
