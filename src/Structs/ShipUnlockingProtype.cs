/*
 * Reads how many ships of each quality a row requires for unlocking. Load checks "whiteShip",
 * "blueShip", "violetShip" and "orangeShip" in that order and maps them to Common, Rare, Epic and
 * Legendary. Only counts above zero are kept, so the list follows that order and may be empty.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class ShipUnlockingProtype : Protype
    {
        public List<ShipUnlockingItem> unlockingItems;
        public ShipUnlockingProtype() { }

        public override void Load(Hashtable hashtable)
        {
            List<ShipUnlockingItem> resultUnlockingList = new List<ShipUnlockingItem>();

            if (hashtable.ContainsKey("whiteShip"))
            {
                int whiteShipCount = Utils.Utils.LoadInt(hashtable, "whiteShip");
                // Example: whiteShip 2, blueShip 0 and orangeShip 1 give two items, Common with 2
                // and Legendary with 1, because the zero count is dropped.
                if (whiteShipCount > 0)
                {
                    resultUnlockingList.Add(new ShipUnlockingItem(EnumShipQuality.Common, whiteShipCount));
                }
            }

            if (hashtable.ContainsKey("blueShip"))
            {
                int blueShipCount = Utils.Utils.LoadInt(hashtable, "blueShip");
                if (blueShipCount > 0)
                {
                    resultUnlockingList.Add(new ShipUnlockingItem(EnumShipQuality.Rare, blueShipCount));
                }
            }

            if (hashtable.ContainsKey("violetShip"))
            {
                int violetShipCount = Utils.Utils.LoadInt(hashtable, "violetShip");
                if (violetShipCount > 0)
                {
                    resultUnlockingList.Add(new ShipUnlockingItem(EnumShipQuality.Epic, violetShipCount));
                }
            }

            if (hashtable.ContainsKey("orangeShip"))
            {
                int orangeShipCount = Utils.Utils.LoadInt(hashtable, "orangeShip");
                if (orangeShipCount > 0)
                {
                    resultUnlockingList.Add(new ShipUnlockingItem(EnumShipQuality.Legendary, orangeShipCount));
                }
            }

            // The list is built locally and assigned at the end, replacing any list from an
            // earlier Load.
            unlockingItems = resultUnlockingList;
        }
    }

    [Serializable]
    public class ShipUnlockingItem : Protype
    {
        public EnumShipQuality shipColor;
        public int unlockingCount;

        public ShipUnlockingItem(EnumShipQuality shipColor, int unlockingCount)
        {
            this.shipColor = shipColor;
            this.unlockingCount = unlockingCount;
        }

        /// <summary>
        /// Items get their values only through the constructor; Load leaves them unchanged.
        /// </summary>
        public override void Load(Hashtable tb)
        {
        }
    }
}
