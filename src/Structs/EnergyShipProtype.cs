/*
 * Holds the level data of an energy function ship: the maximum stored energy, the starting energy
 * and the hourly output, read on top of the shared function ship columns.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class EnergyShipProtype : FunctionShipBaseProtype
    {
        public EnergyShipProtype() { }

        #region Properties
        /// <summary>
        /// 电力值上限
        /// </summary>
        public int EnergyMax
        {
            private set;
            get;
        }
        /// <summary>
        /// 基础电量
        /// </summary>
        public int BaseEnergy
        {
            private set;
            get;
        }

        /// <summary>
        /// 每小时产电量
        /// </summary>
        public int EnergyOutput
        {
            private set;
            get;
        }
        #endregion Properties

        public override void Load(Hashtable tb)
        {
            // Runs the function ship and base loaders first so Id, Level, Type, Cost and the other
            // shared values are set before the energy columns.
            base.Load(tb);
            EnergyMax = Utils.Utils.LoadInt(tb, "energy_max");
            BaseEnergy = Utils.Utils.LoadInt(tb, "base_energy");
            EnergyOutput = Utils.Utils.LoadInt(tb, "energy_output");
        }
    }
}
