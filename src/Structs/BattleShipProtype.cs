/*
 * Holds one battle ship row read from a hashtable. Load first lets the shared base fill id, name,
 * level and type, then reads combat stats and skill ids, and turns the color and race strings into
 * enums with the static parsers. LevelLimit and the next and previous level lookups are not
 * stored; each call asks DataBase.Instance again, so they depend on Quality and on the database
 * being loaded. The league unlock level is worked out once at load time by searching every
 * league's unlock list for this ship's code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{

    [Serializable]
    public class BattleShipProtype:ShipBaseProtype
    {
        public BattleShipProtype()
        {
        }

        #region Properties

        public string ShipCode
        {
            private set;

            get;
        }

        /// <summary>
        /// Recomputed from DataBase on every read, keyed by Quality, so it stays at the lookup for
        /// Common until Load has parsed the color column.
        /// </summary>
        public int LevelLimit
        {
            get
            {
                return DataBase.Instance.GetBattleShipUpgradeLevelLimit(this.Quality);
            }
        }

        public int Shape
        {
            private set;
            get;
        }
        // 生命值最大值
        public int Hp
        {
            private set;
            get;
        }
        // 索敌范围
        public int Seaarea
        {
            private set;
            get;
        }
        // 天赋技能编号
        public int Pskill1
        {
            private set;
            get;
        }

        // 天赋技能编号
        public int Pskill2
        {
            private set;
            get;
        }
        // 负面技能1
        public int Nskill1
        {
            private set;
            get;
        }
        // 负面技能2
        public int Nskill2
        {
            private set;
            get;
        }
        // 品质
        public EnumShipQuality Quality
        {
            private set;
            get;
        }
        // 种族,阵营
        public EnumBattleShipRace Race
        {
            private set;
            get;
        }
        // 升级
        public int UpgradeId
        {
            private set;
            get;
        }
        // 幸运值
        public int Lucky
        {
            private set;
            get;
        }
        // 开放的联盟等级
        public int LeagueUnlockLevel
        {
            private set;
            get;
        }
        #endregion Properties

        #region Method
        /// <summary>
        /// Delegates to DataBase with this whole object rather than a level number, so the database
        /// decides how the next level is matched.
        /// </summary>
        public override ShipBaseProtype GetNextLevelProtype()
        {
            return DataBase.Instance.GetNextLevelBattleShipProtype(this);
        }

        public override ShipBaseProtype GetPreLevelProtype()
        {
            return DataBase.Instance.GetPreLevelBattleShipProtype(this);
        }

        /// <summary>
        /// base.Load must run first because it sets Level and Type, which the level lookups rely
        /// on.
        /// </summary>
        public override void Load(Hashtable tb)
        {
            base.Load(tb);
            this.ShipCode = Utils.Utils.LoadString(tb, "ship_code");
            this.Shape = Utils.Utils.LoadInt(tb, "shape");
            this.Hp = Utils.Utils.LoadInt(tb, "hp");
            this.Seaarea = Utils.Utils.LoadInt(tb, "seaarea");
            this.Pskill1 = Utils.Utils.LoadInt(tb, "pSkill1");
            this.Pskill2 = Utils.Utils.LoadInt(tb, "pSkill2");
            this.Nskill1 = Utils.Utils.LoadInt(tb, "nSkill1");
            this.Nskill2 = Utils.Utils.LoadInt(tb, "nSkill2");
            this.Quality = ParseShipQuality(Utils.Utils.LoadString(tb, "color"));
            this.Race = ParseBattleShipRace(Utils.Utils.LoadString(tb, "race"));
            this.UpgradeId = Utils.Utils.LoadInt(tb, "upgrade_id");
            this.Lucky = Utils.Utils.LoadInt(tb, "lucky");
            // Must stay after the ShipCode assignment, because the search compares against
            // ShipCode.
            this.LeagueUnlockLevel = GetLeagueUnlocklevel();
        }

        /// <summary>
        /// Walks each league and each of its UnlockShips codes, returning the key of the first
        /// league whose list holds this ShipCode, or 0 when none does. Dictionary enumeration order
        /// is not defined, so if a code appears in two leagues the one returned is not fixed. The
        /// static string.Equals also matches when both sides are null.
        /// </summary>
        private int GetLeagueUnlocklevel()
        {
            Dictionary<int, LeagueData> datas = DataBase.Instance.GetLeagueDataDict();
            foreach (var data in datas)
            {
                for (int i = 0, len = data.Value.UnlockShips.Length; i < len; i++)
                {
                    if (string.Equals(this.ShipCode, data.Value.UnlockShips[i]))
                    {
                        return data.Key;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Any value other than the four listed colors, including null or an empty string, falls
        /// back to Common; for example "orange" gives Legendary and "red" gives Common.
        /// </summary>
        public static EnumShipQuality ParseShipQuality(string colorStr)
        {
            switch (colorStr)
            {
                case "white":
                    return EnumShipQuality.Common;
                case "blue":
                    return EnumShipQuality.Rare;
                case "violet":
                    return EnumShipQuality.Epic;
                case "orange":
                    return EnumShipQuality.Legendary;
            }
            return EnumShipQuality.Common;
        }

        /// <summary>
        /// Unknown, null or empty race strings fall back to Human, so this method never returns
        /// EnumBattleShipRace.None.
        /// </summary>
        public static EnumBattleShipRace ParseBattleShipRace(string raceStr)
        {
            switch (raceStr)
            {
                case "human":
                    return EnumBattleShipRace.Human;
                case "dwarf":
                    return EnumBattleShipRace.Dwarf;
                case "elf":
                    return EnumBattleShipRace.Elf;
            }
            return EnumBattleShipRace.Human;
        }
        #endregion Method
    }
}
