/*
 * Classifies skills by reading their database protype and the string sections it carries: class0,
 * class1 (chiefly its attr key), class2 flags and the installation section. Most queries fetch the
 * protype, parse one section with ConvertStringToHashtable and read one key. GetSkillAttr, which
 * maps the class1 attr string onto SkillAttr, feeds most of the Is checks. Skill id 1 is the
 * default skill and short-circuits several lookups. Other helpers spawn installation, decoy and
 * burst marker objects through Playground, and SkillBeTriggeredByOtherSkill finds which chain step
 * of a cast set a skill off.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill
{
	public class Skill
	{
		public const int DEFAULT_SKILL_ID = 1;
		/// <summary>
		/// True for id 1 and also for 0 or any negative id, such as -5.
		/// </summary>
		public static bool IsDefaultSkill(int skillId)
		{
			return skillId == DEFAULT_SKILL_ID || skillId <= 0;
		}
        /// <summary>
        /// False when the id has no protype in the database, otherwise the protype's own flag.
        /// </summary>
        public static bool IsActiveSkill(int skillId)
        {
            SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
            if (skillInfo == null) return false;
            return skillInfo.IsActiveSkill;
        }

        /// <summary>
        /// Same lookup as IsActiveSkill, reading the passive flag; a missing protype gives false.
        /// </summary>
        public static bool IsPassiveSkill(int skillId)
        {
            SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
            if (skillInfo == null) return false;
            return skillInfo.IsPassiveSkill;
        }

        /// <summary>
        /// Covers both the attack and the defense form of anti-air.
        /// </summary>
        public static bool IsAntiair(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.AntiAir || attr == SkillAttr.AntiAirDefense;
        }
        /// <summary>
        /// DefSystem counts as a shield alongside the three shield attrs.
        /// </summary>
        public static bool IsShield(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.DefSystem
                || attr == SkillAttr.Shield
                || attr == SkillAttr.ShieldDefense
                || attr == SkillAttr.GiftShield;
        }
        /// <summary>
        /// True only when the class1 attr is exactly burst; id 1 and a missing protype give
        /// NormalBomb and so false.
        /// </summary>
        public static bool IsBurst(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.Burst;
        }
        /// <summary>
        /// Installation skills are the ones that place an object on the board; the other
        /// installation helpers below all start from this check.
        /// </summary>
        public static bool IsSetInstallation(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.Installation;
        }
        /// <summary>
        /// 安装类型技能所对应的技能ID
        /// 如"救生艇"的种类是投掷类型，这里返回的值是"救生艇"的ID
        /// </summary>
        public static int GetSetInstallationObjectOwnSkillId(int skillId)
        {
            // Returns 0 unless the skill is an installation whose installation section has a
            // non-zero skillid. An Installation attr can only come from an existing protype with a
            // class1 section, so skillProtype is set here.
            if (IsSetInstallation(skillId))
            {
                SkillProtype skillProtype = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (!string.IsNullOrEmpty(skillProtype._installation))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillProtype._installation);
                    int objectSkillId = Utils.Utils.LoadInt(hash, "skillid");
                    if (objectSkillId != 0)
                    {
                        return objectSkillId;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// 技能是否是救生艇
        /// </summary>
        /// <returns><c>true</c>, if lifeboat was issed, <c>false</c> otherwise.</returns>
        public static bool IsLifeboat(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.Lifeboat;
        }
        /// <summary>
        /// 判断安装的技能是否是救生艇
        /// </summary>
        public static bool IsSetLifeboat(int skillId)
        {
            // Two lookups: the installed skill id is read from the installation section, and that
            // second skill's attr decides. Installation 500 with skillid 501 counts when 501 has
            // attr lifeboat; a skillid of 0 checks id 0, whose attr is NormalBomb, so the result
            // is false.
            if (IsSetInstallation(skillId))
            {
                int skillObjectId = GetSetInstallationObjectOwnSkillId(skillId);
                return IsLifeboat(skillObjectId);
            }
            return false;
        }
        /// <summary>
        /// 安装的技能是否是诱饵
        /// </summary>
        /// <returns><c>true</c>, if decoy was ised, <c>false</c> otherwise.</returns>
        public static bool IsDecoy(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.Decoy;
        }
        /// <summary>
        /// Same two-step lookup as IsSetLifeboat, checking the installed skill for the decoy attr.
        /// </summary>
        public static bool IsSetDecoyShip(int skillId)
        {
            if (IsSetInstallation(skillId))
            {
                int skillObjectId = GetSetInstallationObjectOwnSkillId(skillId);
                return IsDecoy(skillObjectId);
            }
            return false;
        }
        /// <summary>
        /// 安装的诱饵占用的格子数
        /// </summary>
        /// <returns>The set decoy ship taken grids count.</returns>
        public static int GetSetDecoyShipTakenCellsCount(int skillId)
        {
            // The cell count comes from the installation obj name: the 4-, 3- and 2-grid decoy
            // names give 4, 3 and 2. Any other name, a missing protype or an empty or unparsable
            // installation section gives 0.
            if (!IsSetDecoyShip(skillId))
            {
                return 0;
            }
            else
            {
                SkillProtype skillProtype = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (skillProtype == null)
                {
                    return 0;
                }
                if (!string.IsNullOrEmpty(skillProtype._installation))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillProtype._installation);
                    if (hash != null)
                    {
                        string obj = Utils.Utils.LoadString(hash, "obj");
                        if ("4gridsdecoy".Equals(obj))
                        {
                            return 4;
                        }
                        else if ("3gridsdecoy".Equals(obj))
                        {
                            return 3;
                        }
                        else if ("2gridsdecoy".Equals(obj))
                        {
                            return 2;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 布置的技能是否是fence技能的诱饵陷阱(10%)
        /// </summary>
        /// <param name="skillId">Skill identifier.</param>
        public static bool IsPitfallDecoy(int skillId)
        {
            // True only for an installation whose obj is exactly decoydefense; unlike the decoy
            // checks, it does not look at the installed skill's attr.
            if (IsSetInstallation(skillId))
            {
                SkillProtype skillProtype = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (skillProtype == null) return false;
                if (!string.IsNullOrEmpty(skillProtype._installation))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillProtype._installation);
                    if (hash != null)
                    {
                        string obj = Utils.Utils.LoadString(hash, "obj");
                        if ("decoydefense".Equals(obj))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 根据技能，创建待安装物体
        /// 诱饵技能使用其种类来区分对应的实体物体
        /// </summary>
        /// <returns>The decoy set installation object.</returns>
        /// <param name="skillId">Skill identifier.</param>
        public static GameObject SpawnDecoySetInstallationObject(int skillId)
        {
            // Picks a decoy prefab from the obj name and returns the spawned object inactive; null
            // when the installation section is empty or does not parse.
            SkillProtype skillProtype = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
            if (!string.IsNullOrEmpty(skillProtype._installation))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillProtype._installation);
                if (hash != null)
                {
                    string obj = Utils.Utils.LoadString(hash, "obj");
                    // Unknown obj names keep this 2-grid prefab, so every parsed section spawns
                    // some decoy.
                    string prefabName = "prefab_ew2aasa_decoy";
                    if ("2gridsdecoy".Equals(obj))
                    {
                        prefabName = "prefab_ew2aasa_decoy";
                    }
                    else if ("3gridsdecoy".Equals(obj))
                    {
                        prefabName = "prefab_eg3aasa_decoy";
                    }
                    else if ("4gridsdecoy".Equals(obj))
                    {
                        prefabName = "prefab_ev4aasa_decoy";
                    }
                    GameObject tmpObj = Playground.Instance.SpawnSetInstallationGameObject(prefabName);
                    tmpObj.SetActive(false);
                    return tmpObj;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null unless the skill is a burst with a class1 section; the prefab name comes
        /// from the class1 marker key.
        /// </summary>
        public static GameObject CreateBurstMarkerObject(int skillId)
        {
            if (Skill.IsBurst(skillId))
            {
                SkillProtype skillProtype = Skill.GetProtype(skillId);
                string section_class1 = skillProtype._section_class1;
                if (!string.IsNullOrEmpty(section_class1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(section_class1);
                    string markerName = Utils.Utils.LoadString(hash, "marker");
                    // Unlike the installation and decoy objects, the marker is returned without
                    // being deactivated.
                    GameObject burstMarkerObj = Playground.Instance.SpawnSetInstallationGameObject(markerName);
                    return burstMarkerObj;
                }
            }
            return null;
        }
        /// <summary>
        /// 根据技能的不同，创建不同的安装实体
        /// </summary>
        public static GameObject CreateSetInstallationObject(int skillId)
        {
            // Falls back to a primitive cube when there is no installation section or the obj
            // prefab cannot be spawned, so callers get an object in every case, and it is returned
            // inactive.
            GameObject retObj = null;
            SkillProtype skillProtype = Skill.GetProtype(skillId);
            string section_installation = skillProtype._installation;

            if (!string.IsNullOrEmpty(section_installation))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(section_installation);
                string objName = Utils.Utils.LoadString(hash, "obj");

                retObj = Playground.Instance.SpawnSetInstallationGameObject(objName);
                if (retObj == null)
                {
                    retObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                }
            }
            else
            {
                retObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            if(retObj != null)
                retObj.SetActive(false);
            return retObj;
        }
		/// <summary>
		/// Id 1, a missing protype and any cast_target other than caster give
		/// SkillCastTargetOpponent; only caster gives SkillCastTargetSelf.
		/// </summary>
		private static int GetSkillCastToTarget(int skillId)
		{
			if(skillId == DEFAULT_SKILL_ID) return SkillCastTargetOpponent;
			SkillProtype skillProtype = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
			if(skillProtype == null) return SkillCastTargetOpponent;
			int retValue = SkillCastTargetOpponent;
			if("caster".Equals(skillProtype._cast_target))
			{
				retValue = SkillCastTargetSelf;
			}
			else if("opponent".Equals(skillProtype._cast_target))
			{
				retValue = SkillCastTargetOpponent;
			}
			return retValue;
		}
		/// <summary>
		/// True only when the protype's cast_target is exactly caster.
		/// </summary>
		public static bool CastToSelf(int skillId)
		{
			return GetSkillCastToTarget(skillId) == SkillCastTargetSelf;
		}
		/// <summary>
		/// Return values of GetSkillCastToTarget.
		/// </summary>
		public const int SkillCastTargetOpponent = 1;
		public const int SkillCastTargetSelf = 2;
		
		/// <summary>
		/// Thin wrapper over the database lookup; most helpers here go through it.
		/// </summary>
		public static SkillProtype GetProtype(int skillId)
		{
			return Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
		}
		/// <summary>
		/// str must be non-null; an empty string gives false. The class1 attr must equal value
		/// exactly.
		/// </summary>
		public static bool ContainsAttrValue(string str, string value)
		{
			if(str.Length > 0)
			{
				Hashtable hash = Utils.Utils.ConvertStringToHashtable(str);
				string attr = Utils.Utils.LoadString(hash, "attr");
				if(attr == value)
				{
					return true;
				}
			}
			return false;
		}
        /// <summary>
        /// True when the section parses and contains the key, whatever its value; null or empty
        /// text gives false.
        /// </summary>
        public static bool ContainsKey(string str, string key)
        {
            if (!string.IsNullOrEmpty(str))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(str);
                if (hash != null && hash.ContainsKey(key))
                {
                    return true;
                }
            }
            return false;
        }
        private static Dictionary<string, int> adm = null;
        /// <summary>
        /// A NormalBomb attr returns at once, so class2 flags are never checked for it. For class0
        /// cannonball the attr picks the bomb type, then class2 flags override it with priority
        /// burning, critical, shield-penetrate; a frag with both burning and critical set yields
        /// eFireBomb. Class0 torpedo yields eTorpedo or ePenetrateTorpedo. Any other class0 maps
        /// the detection attrs and leaves everything else as eNormalBomb.
        /// </summary>
        public static ESkillHitType GetSkillHitType(int skillId)
		{
			SkillAttr attr = GetSkillAttr(skillId);
			if(attr == SkillAttr.NormalBomb)
			{
				return ESkillHitType.eNormalBomb;
			}
			ESkillHitType hitType = ESkillHitType.eNormalBomb;
			// An attr other than NormalBomb can only come from an existing protype, so skillInfo
			// is set here.
			SkillProtype skillInfo = GetProtype(skillId);
			string skillClass0 = skillInfo._section_class0;
			
			// An attr not listed below, such as AdvMortar, keeps eNormalBomb unless a class2 flag
			// overrides it.
			if("cannonball".Equals(skillClass0))
			{
				hitType = ESkillHitType.eNormalBomb;
				if(attr == SkillAttr.Frag)
				{
					hitType = ESkillHitType.eFragmentBomb;
				}
                else if (attr == SkillAttr.AdvFrag)
                {
                    hitType = ESkillHitType.eAdvFragmentBomb;
                }
                else if(attr == SkillAttr.Mortar)
				{
					hitType = ESkillHitType.eMortar;
				}
				else if(attr == SkillAttr.Bomber)
				{
					hitType = ESkillHitType.eBomber;
				}
				else if(attr == SkillAttr.Salvo
                     || attr == SkillAttr.XSalvo
                     || attr == SkillAttr.CrossSalvo)
				{
					hitType = ESkillHitType.eSalvo;
				}
				else if(attr == SkillAttr.MissileDefense
				     || attr == SkillAttr.Missile)
				{
					hitType = ESkillHitType.eMissile;
				}
				else if(attr == SkillAttr.Flare)
				{
					hitType = ESkillHitType.eFlare;
				}
				else if(attr == SkillAttr.Burst
				     || attr == SkillAttr.FocusAttack)
				{
					hitType = ESkillHitType.eNormalBomb;
				}
				
				//check 炽热
				if(IsBurningSkill(skillId))
				{
					hitType = ESkillHitType.eFireBomb;
				}
				//check 暴击
				else if(IsCriticalSkill(skillId))
				{
					hitType = ESkillHitType.eCritBomb;
				}
				else if(IsShieldPenetrateSkill(skillId))
				{
					hitType = ESkillHitType.eSunderArmor;
				}
			}
			else if("torpedo".Equals(skillClass0))
			{
				// The penetrate flag comes from class1 and applies only when the attr is Torpedo;
				// class2 flags are not consulted on this branch.
				hitType = ESkillHitType.eTorpedo;
				if(IsPenetrateTorpedo(skillId))
				{
					hitType = ESkillHitType.ePenetrateTorpedo;
				}
			}
			else
			{
				string skillClass1 = skillInfo._section_class1;
				if(attr == SkillAttr.Visual)
				{
					hitType = ESkillHitType.eVisual;
				}
				else if(attr == SkillAttr.Feeling)
				{
					hitType = ESkillHitType.eFeeling;
				}
				else if(attr == SkillAttr.Exclude)
				{
					hitType = ESkillHitType.eExclude;
				}
				else if(attr == SkillAttr.Perception)
				{
					hitType = ESkillHitType.ePerception;
				}
				else if(attr == SkillAttr.Prediction)
				{
					hitType = ESkillHitType.ePrediction;
				}
				else if(attr == SkillAttr.SuperPrediction)
				{
					hitType = ESkillHitType.eSuperPrediction;
				}
				else if(attr == SkillAttr.FocusMark)
				{
					hitType = ESkillHitType.eFocusMark;
				}
			}
			return hitType;
		}

		/// <summary>
		/// Maps continue_mode hit, end and continue; a missing protype or any other string gives
		/// eNone.
		/// </summary>
		public static ESkillContinueMode GetContinueMode(int skillId)
		{
			SkillProtype skill = GetProtype(skillId);
			if(skill == null)
			{
				return ESkillContinueMode.eNone;
			}
			switch(skill._continue_mode)
			{
				case "hit":
				{
					return ESkillContinueMode.eHit;
				}
				case "end":
				{
					return ESkillContinueMode.eEnd;
				}
				case "continue":
				{
					return ESkillContinueMode.eContinue;
				}
			}
			return ESkillContinueMode.eNone;
		}

        /// <summary>
        /// Returns -1 when parsing yields null, whatever defaultValue was given; a missing key in a
        /// parsed section gives defaultValue.
        /// </summary>
        private static int LoadIntValueFromSectionClass(string sectionClass, string attrKey, int defaultValue = -1)
        {
            Hashtable hash = Utils.Utils.ConvertStringToHashtable(sectionClass);
            if (hash != null)
                return Utils.Utils.LoadInt(hash, attrKey, defaultValue);
            return -1;
        }

        /// <summary>
        /// True only for a fightback-triggered skill whose class1 attr is switchround. A fightback
        /// trigger implies the protype exists, so skillInfo is set when it is used.
        /// </summary>
        public static bool TriggerSkillSwitchRound(int skillId)
		{
			ESkillTriggerType triggerType = GetSkillTriggerType(skillId);
			if(triggerType == ESkillTriggerType.eFightBack)
			{
				SkillProtype skillInfo = GetProtype(skillId);
				if(ContainsAttrValue(skillInfo._section_class1, "switchround"))
				{
					return true;
				}			
			}
			return false;
		}

		/// <summary>
		/// Id 1, a missing protype and any trigger string other than the five below give eNone.
		/// </summary>
		public static ESkillTriggerType GetSkillTriggerType(int skillId)
		{
			if(skillId == DEFAULT_SKILL_ID) return ESkillTriggerType.eNone;
			SkillProtype skill = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
			if(skill == null) return ESkillTriggerType.eNone;

			switch(skill._trigger)
			{
				case "fightback":
				{
					return ESkillTriggerType.eFightBack;
				}
				case "deathwhisper":
				{
					return ESkillTriggerType.eDeathWhisper;
				}
				case "safetydevice":
				{
					return ESkillTriggerType.eSafetyDevice;
				}
				case "lasthonour":
				{
					return ESkillTriggerType.eLastHonour;
				}
				case "marking":
				{
					return ESkillTriggerType.eMarking;
				}
			}
			return ESkillTriggerType.eNone;
		}
		/// <summary>
		/// True only for the Feeling attr; GetSkillHitType maps the same attr to eFeeling.
		/// </summary>
		public static bool IsFeelingSkill(int skillId)
		{
			SkillAttr attr = Skill.GetSkillAttr(skillId);
			return attr == SkillAttr.Feeling;
		}
        /// <summary>
        /// Produced by GetSkillAttr from the class1 attr string. NormalBomb (0) is also the result
        /// for id 1, a missing attr and an unknown string, so a zero value does not prove the skill
        /// is a plain bomb.
        /// </summary>
        public enum SkillAttr
        {
            NormalBomb = 0,
            Installation = 1,
            Burst = 2,
            Salvo = 3,
            CrossSalvo = 4,
            XSalvo = 5,
            Bomber = 6,
            Torpedo = 7,
            Mortar = 8,
            AdvMortar = 9,
            Missile = 10,
            Frag = 11,
            AdvFrag = 12,
            Flare = 13,
            Visual = 14,
            Prediction = 15,
            SuperPrediction = 16,
            Feeling = 17,
            FocusMark = 18,
            TorpedoPrediction = 19,
            Perception = 20,
            Exclude = 21,
            DefSystem = 22,
            Shield = 23,
            GiftShield = 24,
            Fence = 25,
            AdvFence = 26,
            AntiAir = 27,
            Decoy = 28,
            EnGain = 29,
            EnergyMage = 30,
            EnCharge = 31,
            EnLimit = 32,
            EnergyBottle = 33,
            SwitchRound = 34,
            AreaExtend = 35, //延伸航迹/隔岸观火
			FocusAttack = 36, //聚焦打击
			Sink = 37, //自爆类技能

            Lifeboat = 38, //救生艇
            ShieldDefense = 39, //护盾防御
            CannonDefense = 40, //炮击防御
            MissileDefense = 41, //导弹防御
            AntiAirDefense = 42, //防空防御
            TorpedoDefense = 43, //鱼雷防御
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so an attr written as Burst gives NormalBomb.
        /// </summary>
        public static SkillAttr GetSkillAttr(int skillId)
        {
            if (skillId == DEFAULT_SKILL_ID)
            {
                return SkillAttr.NormalBomb;
            }
            string attrString = GetSkillClass1AttrString(skillId);
            if (string.IsNullOrEmpty(attrString)) return SkillAttr.NormalBomb;
            switch (attrString)
            {
                case "installation":
                    return SkillAttr.Installation;
                case "burst":
                    return SkillAttr.Burst;
                case "salvo":
                    return SkillAttr.Salvo;
                case "crosssalvo":
                    return SkillAttr.CrossSalvo;
                case "xsalvo":
                    return SkillAttr.XSalvo;
                case "bomber":
                    return SkillAttr.Bomber;
                case "torpedo":
                    return SkillAttr.Torpedo;
                case "mortar":
                    return SkillAttr.Mortar;
                case "advmortar":
                    return SkillAttr.AdvMortar;
                case "missile":
                    return SkillAttr.Missile;
                case "frag":
                    return SkillAttr.Frag;
                case "advfrag":
                    return SkillAttr.AdvFrag;
                case "flare":
                    return SkillAttr.Flare;
                case "visual":
                    return SkillAttr.Visual;
                case "prediction":
                    return SkillAttr.Prediction;
                case "superprediction":
                    return SkillAttr.SuperPrediction;
                case "feeling":
                    return SkillAttr.Feeling;
                case "focusmark":
                    return SkillAttr.FocusMark;
                case "torpedoprediction":
                    return SkillAttr.TorpedoPrediction;
                case "perception":
                    return SkillAttr.Perception;
                case "exclude":
                    return SkillAttr.Exclude;
                case "defsystem":
                    return SkillAttr.DefSystem;
                case "shield":
                    return SkillAttr.Shield;
                case "giftshield":
                    return SkillAttr.GiftShield;
                case "fence":
                    return SkillAttr.Fence;
                case "advfence":
                    return SkillAttr.AdvFence;
                case "antiair":
                    return SkillAttr.AntiAir;
                case "decoy":
                    return SkillAttr.Decoy;
                case "engain":
                    return SkillAttr.EnGain;
                case "energymage":
                    return SkillAttr.EnergyMage;
                case "encharge":
                    return SkillAttr.EnCharge;
                case "enlimit":
                    return SkillAttr.EnLimit;
                case "energybottle":
                    return SkillAttr.EnergyBottle;
                case "switchround":
                    return SkillAttr.SwitchRound;
                case "areaextend":
                    return SkillAttr.AreaExtend;
                case "focusattack":
                    return SkillAttr.FocusAttack;
				case "sink":
					return SkillAttr.Sink;
                case "lifeboat":
                    return SkillAttr.Lifeboat;
                case "shielddefense":
                    return SkillAttr.ShieldDefense;
                case "cannondefense":
                    return SkillAttr.CannonDefense;
                case "missiledefense":
                    return SkillAttr.MissileDefense;
                case "antiairdefense":
                    return SkillAttr.AntiAirDefense;
                case "torpedodefense":
                    return SkillAttr.TorpedoDefense;
                default:
                    break;
            }
            return SkillAttr.NormalBomb;
        }

		/// <summary>
		/// Null for id 1, a missing protype or an empty class1; otherwise the parsed section.
		/// </summary>
		public static Hashtable GetSkillClass1SectionHashtable(int skillId)
		{
			if(skillId == DEFAULT_SKILL_ID) return null;
			SkillProtype skillInfo = GetProtype(skillId);
			if(skillInfo == null) return null;
			string skillClass1 = skillInfo._section_class1;
			if(!string.IsNullOrEmpty(skillClass1))
			{
				return Utils.Utils.ConvertStringToHashtable(skillClass1);
			}
			return null;
		}

		/// <summary>
		/// Empty in the same cases where GetSkillClass1SectionHashtable returns null, which
		/// GetSkillAttr then reads as NormalBomb.
		/// </summary>
		private static string GetSkillClass1AttrString(int skillId)
		{
			if(skillId == DEFAULT_SKILL_ID) return string.Empty;
			SkillProtype skillInfo = GetProtype(skillId);
			if(skillInfo == null) return string.Empty;
			string skillClass1 = skillInfo._section_class1;
			if(!string.IsNullOrEmpty(skillClass1))
			{
				Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillClass1);
				string attrString = Utils.Utils.LoadString(hash, "attr");
				return attrString;
			}
			return string.Empty;
		}


        /// <summary>
        /// An EnLimit attr implies a non-empty class1, so for such skills this returns true with
        /// class1 num as the amount; every other skill gives false and 0.
        /// </summary>
        public static bool IsIncreaseEnergyLimit(int skillId, out int addEnergyLimit)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            if (attr == SkillAttr.EnLimit)
            {
                SkillProtype skillInfo = GetProtype(skillId);
                if (skillInfo == null)
                {
                    addEnergyLimit = 0;
                    return false;
                }
                string skillClass1 = skillInfo._section_class1;
                if (!string.IsNullOrEmpty(skillClass1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillClass1);
                    addEnergyLimit = Utils.Utils.LoadInt(hash, "num");
                    return true;
                }
            }
            addEnergyLimit = 0;
            return false;
        }

        /// <summary>
        /// EnCharge, EnGain and EnergyMage are treated alike as energy charge.
        /// </summary>
        public static bool IsEnergyCharge(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.EnCharge || attr == SkillAttr.EnGain || attr == SkillAttr.EnergyMage;
        }
        /// <summary>
        /// Returns class1 num for the three energy-charge attrs, else 0.
        /// </summary>
        public static int GetSkillEnergyChargePoints(int skillId)
        {
            if (IsEnergyCharge(skillId))
            {
                SkillProtype skillInfo = GetProtype(skillId);
                if (skillInfo == null)
                {
                    return 0;
                }
                string skillClass1 = skillInfo._section_class1;
                if (!string.IsNullOrEmpty(skillClass1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillClass1);
                    return Utils.Utils.LoadInt(hash, "num");
                }
            }
            return 0;
        }
        /// <summary>
        /// Works like IsIncreaseEnergyLimit, but for the EnergyBottle attr.
        /// </summary>
        public static bool IsIncreaseEnergyInit(int skillId, out int addEnergyInit)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            if (attr == SkillAttr.EnergyBottle)
            {
                SkillProtype skillInfo = GetProtype(skillId);
                if (skillInfo == null)
                {
                    addEnergyInit = 0;
                    return false;
                }
                string skillClass1 = skillInfo._section_class1;
                if (!string.IsNullOrEmpty(skillClass1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillClass1);
                    addEnergyInit = Utils.Utils.LoadInt(hash, "num");
                    return true;
                }
            }
            addEnergyInit = 0;
            return false;
        }
        public static bool IsIncreaseSeaArea(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.AreaExtend;
        }
        /// <summary>
        /// Scales class1 num by a ship count. With num 2 and five ships, three of them human, the
        /// humanships condition gives 6, ownships gives 10, and any other condition keeps 2. Skills
        /// without the AreaExtend attr give 0.
        /// </summary>
        public static int GetIncreaseSeaArea(int skillId, List<BattleShipModel> battleShipList)
        {
            int incSeaArea = 0;
            if (!IsIncreaseSeaArea(skillId)) return incSeaArea;
            SkillProtype skillInfo = GetProtype(skillId);
            string skillClass1 = skillInfo._section_class1;
            if (!string.IsNullOrEmpty(skillClass1))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillClass1);
                string condition = Utils.Utils.LoadString(hash, "condition");
                incSeaArea = Utils.Utils.LoadInt(hash, "num");
                // battleShipList is only read in the two counted conditions, where it must be
                // non-null.
                if (string.Equals("humanships", condition))
                {
                    ////人类船个数
                    int humanShipCount = 0;
                    for (int i = 0; i < battleShipList.Count; i++)
                    {
                        BattleShipModel shipModel = battleShipList[i];
                        if (shipModel.Protype.Race == EnumBattleShipRace.Human)
                            humanShipCount++;
                    }
                    incSeaArea *= humanShipCount;
                }
                else if (string.Equals("ownships", condition))
                {
                    ////出战船个数
                    incSeaArea *= battleShipList.Count;
                }
            }

            return incSeaArea;
        }

        /// <summary>
        /// True when class2 sp is greater than 0; id 1, a missing protype or an empty class2 give
        /// false.
        /// </summary>
        public static bool IsShieldPenetrateSkill(int skillId)
        {
            if (skillId == DEFAULT_SKILL_ID) return false;
            SkillProtype skillInfo = GetProtype(skillId);
            if (skillInfo == null) return false;

            string extraAttr = skillInfo._section_class2;
            if (!string.IsNullOrEmpty(extraAttr))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(extraAttr);
                if (hash != null)
                {
                    return Utils.Utils.LoadInt(hash, "sp", 0) > 0;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Same rule as the shield-penetrate check, using the burning key.
        /// </summary>
        public static bool IsBurningSkill(int skillId)
        {
            if (skillId == DEFAULT_SKILL_ID) return false;
            SkillProtype skillInfo = GetProtype(skillId);
            if (skillInfo == null) return false;

            string extraAttr = skillInfo._section_class2;
            if (!string.IsNullOrEmpty(extraAttr))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(extraAttr);
                if (hash != null)
                {
                    return Utils.Utils.LoadInt(hash, "burning", 0) > 0;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Same rule, using the critical key.
        /// </summary>
        public static bool IsCriticalSkill(int skillId)
        {
            if (skillId == DEFAULT_SKILL_ID) return false;
            SkillProtype skillInfo = GetProtype(skillId);
            if (skillInfo == null) return false;

            string extraAttr = skillInfo._section_class2;
            if (!string.IsNullOrEmpty(extraAttr))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(extraAttr);
                if (hash != null)
                {
                    return Utils.Utils.LoadInt(hash, "critical", 0) > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs airstrike to be exactly 1, so a value of 2 gives false; id 1 gets no special case
        /// here.
        /// </summary>
        public static bool IsAirstrikeSkill(int skillId)
        {
            ////技能表中是否配有"空击技能"字段
            SkillProtype skillInfo = DataBase.Instance.GetSkillProtype(skillId);
            if (skillInfo == null) return false;

            string extraAttr = skillInfo._section_class2;
            if (!string.IsNullOrEmpty(extraAttr))
            {
                Hashtable hash = Utils.Utils.ConvertStringToHashtable(extraAttr);
                if (hash != null)
                {
                    return Utils.Utils.LoadInt(hash, "airstrike") == 1;
                }
            }
            return false;
        }
        /// <summary>
        /// True only for the Torpedo attr; TorpedoPrediction and TorpedoDefense do not count.
        /// </summary>
        public static bool IsTorpedo(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.Torpedo;
        }
        /// <summary>
        /// Only Torpedo attrs are checked; a class1 penetrate above 0 marks a penetrating torpedo.
        /// </summary>
        public static bool IsPenetrateTorpedo(int skillId)
        {
            if (IsTorpedo(skillId))
            {
                SkillProtype skillProtype = GetProtype(skillId);
                if (skillProtype == null)
                    return false;
                string section_class1 = skillProtype._section_class1;
                if (!string.IsNullOrEmpty(section_class1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(section_class1);
                    if (hash != null)
                    {
                        return Utils.Utils.LoadInt(hash, "penetrate", 0) > 0;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// AdvFrag is grouped here with Fence and TorpedoDefense.
        /// </summary>
        public static bool IsTorpedoFence(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            return attr == SkillAttr.AdvFrag
                || attr == SkillAttr.Fence
                || attr == SkillAttr.TorpedoDefense;
        }
        /// <summary>
        /// True when the effect record has a buff FX or a field FX; a missing record gives false.
        /// </summary>
        public static bool IsFieldOrBuff(int skillId)
        {
            SkillEffectInfo skillEffect = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillEffect(skillId);
            if (skillEffect != null)
            {
                if (skillEffect.buffFX != null)
                    return true;

                if (skillEffect.fieldFX != null)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 判断技能是否对玩家
        /// </summary>
        public static bool IsCastToPlayer(int skillId)
        {
            // Width and height must both be explicitly 0. A missing key reads as -1, so width 0
            // with no height key gives false.
            SkillProtype skillProtype = GetProtype(skillId);
            if (skillProtype != null)
            {
                Hashtable attackBattleArea = Utils.Utils.ConvertStringToHashtable(skillProtype._section_class1);
                int width = Utils.Utils.LoadInt(attackBattleArea, "width", -1);
                int height = Utils.Utils.LoadInt(attackBattleArea, "height", -1);
                if (width == 0 && height == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Class1 height is the salvo height; other attrs give false with an out value of 0.
        /// </summary>
        public static bool IsSalvo(int skillId, out int salvoHeight)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            if (attr == SkillAttr.Salvo)
            {
                SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (skillInfo != null && !string.IsNullOrEmpty(skillInfo._section_class1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillInfo._section_class1);
                    salvoHeight = Utils.Utils.LoadInt(hash, "height");
                    return true;
                }
            }
            salvoHeight = 0;
            return false;
        }
        /// <summary>
        /// Class1 num is the hit count; other attrs give false and 0.
        /// </summary>
        public static bool IsMissile(int skillId, out int hitCount)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            if (attr == SkillAttr.Missile)
            {
                SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (skillInfo != null && !string.IsNullOrEmpty(skillInfo._section_class1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillInfo._section_class1);
                    hitCount = Utils.Utils.LoadInt(hash, "num");
                    return true;
                }
            }
            hitCount = 0;
            return false;
        }
        /// <summary>
        /// Both outs stay 0 unless the skill is a missile with a class1 section.
        /// </summary>
        public static void GetMissileAttackRange(int skillId, out int width, out int height)
        {
            width = 0; height = 0;
            SkillAttr attr = GetSkillAttr(skillId);
            if (attr == SkillAttr.Missile)
            {
                SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (skillInfo != null && !string.IsNullOrEmpty(skillInfo._section_class1))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillInfo._section_class1);
                    width = Utils.Utils.LoadInt(hash, "width");
                    height = Utils.Utils.LoadInt(hash, "height");
                }
            }
        }
        /// <summary>
        /// Installation obj name, or an empty string for other attrs or an empty installation
        /// section.
        /// </summary>
        public static string GetSkillSetInstallationPrefabName(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            if (attr == SkillAttr.Installation)
            {
                SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (skillInfo != null && !string.IsNullOrEmpty(skillInfo._installation))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillInfo._installation);
                    string obj = Utils.Utils.LoadString(hash, "obj");
                    return obj;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Installation num, or 0 for other attrs or an empty installation section.
        /// </summary>
        public static int GetSetInstallationTakenCellsCount(int skillId)
        {
            SkillAttr attr = GetSkillAttr(skillId);
            if (attr == SkillAttr.Installation)
            {
                SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
                if (skillInfo != null && !string.IsNullOrEmpty(skillInfo._installation))
                {
                    Hashtable hash = Utils.Utils.ConvertStringToHashtable(skillInfo._installation);
                    int num = Utils.Utils.LoadInt(hash, "num");
                    return num;
                }
            }
            return 0;
        }
        /// <summary>
        /// An installed lifeboat or decoy counts as a ship.
        /// </summary>
        public static bool SetInstallationObjectIsShip(int setInstallationSkillId)
        {
            return IsSetLifeboat(setInstallationSkillId) ||
                IsSetDecoyShip(setInstallationSkillId);
        }
        /// <summary>
        /// Localized protype name, or empty when the id has no protype.
        /// </summary>
        public static string GetSkillName(int skillId)
        {
            SkillProtype skillInfo = Telnenex.SailCraft.Game.Db.DataBase.Instance.GetSkillProtype(skillId);
            if (skillInfo != null)
            {
                return MyLocalization.GetString(skillInfo._name, true);
            }
            return string.Empty;
        }
        /// <summary>
        /// Scans skillChainList front to back and returns the first chain whose triggerSkillList
        /// holds this skill id, setting triggeredBy to that chain. Failing that, a skill with its
        /// own trigger type still returns true, but triggeredBy stays null; for example, a
        /// deathwhisper skill that no chain lists.
        /// </summary>
        public static bool SkillBeTriggeredByOtherSkill(SkillChainInfo skillChainInfo, CastingParams cp, out SkillChainInfo triggeredBy)
        {
            triggeredBy = null;
            for (int i = 0; i < cp.skillChainList.Count; ++i)
            {
                SkillChainInfo skillChain = cp.skillChainList[i];
                if (skillChain.triggerSkillList != null && skillChain.triggerSkillList.Count > 0)
                {
                    for (int h = 0; h < skillChain.triggerSkillList.Count; ++h)
                    {
                        TriggerSkill ts = skillChain.triggerSkillList[h];
                        // Matching is by skill id alone, so the first chain listing that id wins
                        // even if later chains list it too.
                        if (ts.skillId == skillChainInfo.skillId)
                        {
                            triggeredBy = skillChain;
                            return true;
                        }
                    }
                }
            }
            ESkillTriggerType triggerType = GetSkillTriggerType(skillChainInfo.skillId);
            //被自身属性触发
            if (triggerType != ESkillTriggerType.eNone)
            {
                return true;
            }
            return false;
        }
    }
}
