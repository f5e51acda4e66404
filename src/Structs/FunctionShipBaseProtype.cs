/*
 * Shared base for the function ships: it adds upgrade cost, experience gained and the required
 * player level to the common ship columns. The next and previous level lookups cast the numeric
 * Type to EnumShipType and pick the matching concrete class, then ask DataBase for that class at
 * Level plus or minus one. Subclasses call this Load first and then read their own columns.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class FunctionShipBaseProtype : ShipBaseProtype
    {
        public FunctionShipBaseProtype()
        {
        }

        #region Properties
        /// <summary>
        /// 升级消耗
        /// </summary>
        public CostStruct Cost
        {
            private set;
            get;
        }
        /// <summary>
        /// Read from "gain_exp", the same column name the battle ship upgrade rows use.
        /// </summary>
        public int GainExp
        {
            private set;
            get;
        }

        /// <summary>
        /// 升级需要达到的玩家等级
        /// </summary>
        public int RequirePlayerlevel
        {
            private set;
            get;
        }
        #endregion Properties

        /// <summary>
        /// Finds the next level by looking up the same concrete type at Level + 1. Types not listed
        /// here, such as BattleShip or ExplorationShip, return null.
        /// </summary>
        public override ShipBaseProtype GetNextLevelProtype()
        {
            // Type is the raw int from the "type" column, so for example a row with type 3 at
            // level 2 asks for EnergyShipProtype at level 3.
            switch ((EnumShipType)Type)
            {
                case EnumShipType.MotherShip:
                    return DataBase.Instance.GetFunctionShipProtype<MotherShipProtype>(this.Level + 1);
                case EnumShipType.GuildShip:
                    return DataBase.Instance.GetFunctionShipProtype<GuildShipProtype>(this.Level + 1);
                case EnumShipType.EnergyShip:
                    return DataBase.Instance.GetFunctionShipProtype<EnergyShipProtype>(this.Level + 1);
                case EnumShipType.LabShip:
                    return DataBase.Instance.GetFunctionShipProtype<LabShipProtype>(this.Level + 1);
                case EnumShipType.MerchantShip:
                    return DataBase.Instance.GetFunctionShipProtype<MerchantShipProtype>(this.Level + 1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Mirrors GetNextLevelProtype with Level - 1, with the same cases and the same null for
        /// unlisted types; at Level 1 it asks the database for level 0.
        /// </summary>
        public override ShipBaseProtype GetPreLevelProtype()
        {
            switch ((EnumShipType)Type)
            {
                case EnumShipType.MotherShip:
                    return DataBase.Instance.GetFunctionShipProtype<MotherShipProtype>(this.Level - 1);
                case EnumShipType.GuildShip:
                    return DataBase.Instance.GetFunctionShipProtype<GuildShipProtype>(this.Level - 1);
                case EnumShipType.EnergyShip:
                    return DataBase.Instance.GetFunctionShipProtype<EnergyShipProtype>(this.Level - 1);
                case EnumShipType.LabShip:
                    return DataBase.Instance.GetFunctionShipProtype<LabShipProtype>(this.Level - 1);
                case EnumShipType.MerchantShip:
                    return DataBase.Instance.GetFunctionShipProtype<MerchantShipProtype>(this.Level - 1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// base.Load sets Type and Level, which both level lookups read.
        /// </summary>
        public override void Load(Hashtable tb)
        {
            base.Load(tb);
            Cost = CostStruct.DecodeCostStruct(Utils.Utils.LoadHashtable(tb, "cost"));
            GainExp = Utils.Utils.LoadInt(tb, "gain_exp");
            RequirePlayerlevel = Utils.Utils.LoadInt(tb, "require_playerlevel");
        }
    }
}
