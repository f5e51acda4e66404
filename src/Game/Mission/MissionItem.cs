/*
 * Models missions read from server Hashtables. MissionItem holds progress, a countdown, an award
 * and a list of typed conditions. MissionAward describes the reward and maps its type to an icon
 * and a category, and MissionCondition holds one opt/val pair. Load passes the current field
 * values as fallbacks, so a partial update keeps the fields it omits.
 */
using UnityEngine;
using System.Collections;
using System;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Common;
using System.Collections.Generic;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Mission 
{
    public class MissionCondition
    {
        public string type;
        public int opt;
        public int val;

        public MissionCondition()
        {

        }

        /// <summary>
        /// Returns null for a null table. type is not read from the table; the caller sets it after
        /// loading.
        /// </summary>
        public static MissionCondition LoadData(Hashtable tb)
        {
            if (tb != null)
            {
                return new MissionCondition()
                {
                    opt = Utils.Utils.LoadInt(tb, "opt"),
                    val = Utils.Utils.LoadInt(tb, "val")
                };
            }

            return null;
        }

        /// <summary>
        /// A shallow MemberwiseClone is enough here, because every field is an int or an immutable
        /// string.
        /// </summary>
        public MissionCondition Copy()
        {
            return (this.MemberwiseClone() as MissionCondition);
        }
    }

    public class MissionAward
    {        
        public MissionAward()
        {

        }

        public string Type { get; private set; }
        /// <summary>
        /// Any type other than gem, gold or mineral maps to Chest, including honor, even though
        /// IsChest returns false for honor.
        /// </summary>
        public MissionAwardType AwardType
        {
            get
            {
                switch (Type)
                {
                    case "gem":
                        return MissionAwardType.Gem;
                    case "gold":
                        return MissionAwardType.Gold;
                    case "mineral":
                        return MissionAwardType.Mineral;
                    default:
                        return MissionAwardType.Chest;
                }
            }
        }
        public int Count { get; private set; }
        /// <summary>
        /// Four fixed icon names cover gem, gold, mineral and honor. Any other Type is looked up in
        /// DataBase as a chest prototype id, which must exist there.
        /// </summary>
        public string Icon
        {
            get
            {
                switch (Type)
                {
                    case "gem":
                        return "gem_Little";
                    case "gold":
                        return "coin_Little";
                    case "mineral":
                        return "mineral_Little";
                    case "honor":
                        return "img_honor";
                    default:
                        ChestProtype cp = DataBase.Instance.GetChestProtype(Type);
                        return cp.Icon;
                }
            }
        }

        public bool IsChest
        {
            get
            {
                switch (Type)
                {
                    case "gem":
                    case "gold":
                    case "mineral":
                    case "honor":
                        return false;
                    default:
                        return true;
                }
            }
        }

        public int userLeagueLevel { get; private set; }
        
        /// <summary>
        /// The current Type and Count are the fallbacks, so missing keys keep their old values.
        /// user_leaguelv is read without the current value as a fallback.
        /// </summary>
        public void Load(Hashtable awardTable)
        {
            Type = Utils.Utils.LoadString(awardTable, "dt_awardtype", Type);
            Count = Utils.Utils.LoadInt(awardTable, "award", Count);

            userLeagueLevel = Utils.Utils.LoadInt(awardTable, "user_leaguelv");                              
        }

        /// <summary>
        /// Writes only the type and count, under the same keys Load reads, so loading this table
        /// restores those two values. userLeagueLevel is not included.
        /// </summary>
        public Hashtable ToHashtable()
        {
            return new Hashtable()
            {
                { "dt_awardtype",Type},
                { "award",Count},
            };
        }

        public MissionAward Copy()
        {
            return (this.MemberwiseClone() as MissionAward);
        }
    }
     
    public class MissionItem
    {
        /// <summary>
        /// The realtimeSinceStartup value when countdown was last assigned; HasBeenCountedDown
        /// measures elapsed time from it.
        /// </summary>
        private float mCountdownStartRealtime;
        private int mCountdown;
        public int target;
        public int currentpg;
        public int id;
        public int shipNum;
        public int conditionId;
        public int type;//0 - 普通，1 - 高级
        public int abnormal;
        public string conditionName;
        public string conditionRace;
        private MissionAward mAward = new MissionAward(); 

        public List<MissionCondition> conditionList = new List<MissionCondition>(); 

        public MissionItem()
        {

        }

        public MissionAward Award
        {
            get
            {
                return mAward;
            }
        }

        /// <summary>
        /// Every assignment, including the one in Load, restarts the local timer even if the value
        /// is unchanged.
        /// </summary>
        public int countdown
        {
            get
            {
                return mCountdown;
            }
            set
            {
                mCountdown = value;
                mCountdownStartRealtime = Time.realtimeSinceStartup;
            }
        }
        

        /// <summary>
        /// Each key falls back to the field's current value, so a table holding only dt_currentpg
        /// updates progress alone.
        /// </summary>
        public void Load(Hashtable tb)
        {
            id = Utils.Utils.LoadInt(tb, "dt_id", this.id);
            shipNum = Utils.Utils.LoadInt(tb, "dt_condition_ship_num", this.shipNum);
            conditionId = Utils.Utils.LoadInt(tb, "dt_conditionid", this.conditionId);
            target = Utils.Utils.LoadInt(tb, "dt_target", this.target);
            currentpg = Utils.Utils.LoadInt(tb, "dt_currentpg", this.currentpg);
            type = Utils.Utils.LoadInt(tb, "dt_type", this.type);
            countdown = Utils.Utils.LoadInt(tb, "dt_countdown", this.countdown);

            Hashtable awardTable = Utils.Utils.LoadHashtable(tb, "dt_award");
            mAward.Load(awardTable);

            Hashtable conditionTable = Utils.Utils.LoadHashtable(tb, "dt_condition");
            abnormal = Utils.Utils.LoadInt(conditionTable, "abnormal", this.abnormal);
            conditionName = Utils.Utils.LoadString(conditionTable, "name", this.conditionName);
            conditionRace = Utils.Utils.LoadString(conditionTable, "race", this.conditionRace);
            // The condition list is rebuilt only when dt_condition is present; otherwise the
            // previous conditions stay. Entries are appended in the fixed order hp, seaarea,
            // duration, lv, and the seaarea entry is tagged sea_area.
            if (conditionTable != null)
            {
                conditionList.Clear();

                if (conditionTable.ContainsKey("hp"))
                {
                    MissionCondition mc = MissionCondition.LoadData(conditionTable["hp"] as Hashtable);
                    mc.type = "hp";//加上标识
                    conditionList.Add(mc);
                }

                if (conditionTable.ContainsKey("seaarea"))
                {
                    MissionCondition mc = MissionCondition.LoadData(conditionTable["seaarea"] as Hashtable);
                    mc.type = "sea_area";//加上标识
                    conditionList.Add(mc);
                }

                if (conditionTable.ContainsKey("duration"))
                {
                    MissionCondition mc = MissionCondition.LoadData(conditionTable["duration"] as Hashtable);
                    mc.type = "duration";//加上标识
                    conditionList.Add(mc);
                }

                if (conditionTable.ContainsKey("lv"))
                {
                    MissionCondition mc = MissionCondition.LoadData(conditionTable["lv"] as Hashtable);
                    mc.type = "lv";//加上标识
                    conditionList.Add(mc);
                }
            }
        }



        /// <summary>
        /// The award is cloned and the list is new, but the MissionCondition objects in it are the
        /// same instances as the original's. A change to one condition therefore shows in both
        /// items. The countdown start time is copied as well.
        /// </summary>
        public MissionItem Copy()
        {
            MissionItem missionCopy = this.MemberwiseClone() as MissionItem;
            missionCopy.mAward = mAward.Copy();
            missionCopy.conditionList = new List<MissionCondition>();

            foreach (MissionCondition mc in conditionList)
            {
                missionCopy.conditionList.Add(mc);
            }

            return missionCopy;
        }

        public MissionProtype Protype
        {
            get
            {
                return DataBase.Instance.GetMissionProtype(id);
            }
        }

        public string LocalizedTitle
        {
            get
            {
                // The localized name is used as a format string with target as {0}. For example, a
                // name "Win {0} battles" with target 5 becomes "Win 5 battles".
                return string.Format(MyLocalization.GetString(Protype._name), target);

            }
        }

        /// <summary>
        /// Requires progress to have reached target and countdown to be exactly 0. The stored
        /// countdown does not decrease with time, so a positive value keeps this false until a new
        /// value is loaded.
        /// </summary>
        public bool Completed
        {
            get
            {
                return target <= currentpg && countdown == 0;
            }
        }

        /// <summary>
        /// True when countdown is 0 or less, or once more real seconds have passed since it was
        /// assigned than its value. Example: countdown 30 set at realtime 100 becomes true after
        /// 130.
        /// </summary>
        public bool HasBeenCountedDown
        {
            get
            {
                if (countdown <= 0)
                {
                    return true;
                }
                else
                {
                    if ((Time.realtimeSinceStartup - mCountdownStartRealtime) > countdown)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
    }
}
