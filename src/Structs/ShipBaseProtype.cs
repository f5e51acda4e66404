/*
 * Declares the ship enums and the abstract base that every ship row extends. The base reads the
 * columns that all ship tables share, and each subclass calls its Load first and then reads its
 * own columns. Moving between levels is left to the two abstract methods, which each subclass
 * answers with its own DataBase lookup.
 */
using System.Collections;
using System;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// SizeNone is 0 and the others count up from it, so Size1X1 is 1 and Size4X4 is 6.
    /// </summary>
    public enum EnumShipSize
    {
        SizeNone = 0,
        Size1X1,//  不可旋转
        Size2X2,
        Size2X3,
        Size3X3,
        Size3X4,
        Size4X4,
    }
    /// <summary>
    /// These numbers are compared against the integer "type" column; Ship is written last but its
    /// value is 0.
    /// </summary>
    public enum EnumShipType
    {
        MotherShip = 1,
        GuildShip = 2,
        EnergyShip = 3,
        LabShip = 4,
        MerchantShip = 5,
        BattleShip = 6,
        ExplorationShip = 7,
        MineralShip = 8,
        SupplyShip = 9,
        Ship = 0,
    }

    /// <summary>
    /// Human is 1, so Dwarf is 2 and Elf is 3; None is 0.
    /// </summary>
    public enum EnumBattleShipRace
    {
        None = 0,
        Human = 1,
        Dwarf,
        Elf,
    }

    /// <summary>
    /// IntegratedRepairEngineer starts at 1, so the others are 2 through 5 in the order listed.
    /// </summary>
    public enum EnumEngineerType
    {
        IntegratedRepairEngineer = 1,
        FunctionShipRepairEngineer,
        ShipUpgradeEngineer,
        BattleShipUpgradeEngineer,
        CraftEngineer,
    }

    [Serializable]
    public abstract class ShipBaseProtype : Protype
    {
        #region Properties
        public int Id
        {
            get;
            private set;
        }
        public string NameKey
        {
            get;
            private set;
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string Desc
        {
            get;
            private set;
        }
        public int Level
        {
            private set;
            get;
        }
        public int Type
        {
            private set;
            get;
        }
        public string Appearance
        {
            private set;
            get;
        }
        
        #endregion Properties

        #region Abstract Methods
        public abstract ShipBaseProtype GetNextLevelProtype();

        public abstract ShipBaseProtype GetPreLevelProtype();
        #endregion   Abstract Methods

        #region Methods

        /// <summary>
        /// Reads only the shared columns; Level and Type must be set here before any level lookup
        /// runs.
        /// </summary>
        public override void Load(Hashtable tb)
        {
            this.Id = Utils.Utils.LoadInt(tb, "id");
            this.NameKey = Utils.Utils.LoadString(tb, "name_key");
            this.Level = Utils.Utils.LoadInt(tb, "level");
            this.Type = Utils.Utils.LoadInt(tb, "type");
            this.Appearance = Utils.Utils.LoadString(tb, "appearance");
            // Desc is filled from the "desc_key" column.
            this.Desc = Utils.Utils.LoadString(tb, "desc_key");
        }
        #endregion Methods

    }
}
