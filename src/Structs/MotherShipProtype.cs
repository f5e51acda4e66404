/*
 * Holds the level data of a mother ship: the shared function ship columns plus the fleet's hp.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Db;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class MotherShipProtype:FunctionShipBaseProtype
    {
        
        public MotherShipProtype()
        {
        }

        #region Properties
        public int FleetHp
        {
            private set;
            get;
        }
        #endregion Properties

        public override void Load(Hashtable tb)
        {
            base.Load(tb);
            FleetHp = Utils.Utils.LoadInt(tb, "fleet_hp");
        }
    }
}
