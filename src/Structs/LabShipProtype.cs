/*
 * Holds the level data of a lab ship: the shared function ship columns plus one sea area number.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class LabShipProtype:FunctionShipBaseProtype
    {
        public LabShipProtype()
        {
        }

        #region Properties
        /// <summary>
        /// // 可研究的海域区域
        /// </summary>
        public int SeaArea
        {
            private set;
            get;
        }
        #endregion Properties

        public override void Load(Hashtable tb)
        {
            base.Load(tb);
            // The column is "sea_area", unlike the battle ship's "seaarea".
            SeaArea = Utils.Utils.LoadInt(tb, "sea_area");
        }
    }
}
