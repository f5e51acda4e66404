/*
 * Holds what a gift pack contains: a chest, gem and gold resources, and a list of battle ships.
 * The getters create empty items on first access, so callers always get a non-null object. Load
 * fills each item from its sub-table, and a missing sub-table leaves that item marked invalid,
 * since PackageItem.Load sets Valid from whether it received a table.
 */
using System.Collections;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Game.Shop
{
    public class GiftPackContent
    {
        private PackageChestItem mChestItem;
        private PackageResourcesItem mGem;
        private PackageResourcesItem mGold;
        private List<PackageBattleShipItem> mBattleShips;

        public GiftPackContent()
        {
        }

        /// <summary>
        /// 见PackageChestItem。

        /// </summary>
        public PackageChestItem ChestItem {
            get
            {
                if (this.mChestItem == null) {
                    this.mChestItem = new PackageChestItem();
                }

                return this.mChestItem;
            }
        }

        /// <summary>
        /// 见PackageResourcesItem。

        /// </summary>
        public PackageResourcesItem Gem {
            get
            {
                if (this.mGem == null) {
                    this.mGem = new PackageResourcesItem();
                }

                return this.mGem;
            }
        }

        /// <summary>
        /// 见PackageResourcesItem。

        /// </summary>
        public PackageResourcesItem Gold {
            get
            {
                if (this.mGold == null) {
                    this.mGold = new PackageResourcesItem();
                }

                return this.mGold;
            }
        }

        /// <summary>
        /// 见PackageBattleShipItem。

        /// </summary>
        public List<PackageBattleShipItem> BattleShips {
            get
            {
                if (this.mBattleShips == null) {
                    this.mBattleShips = new List<PackageBattleShipItem>();
                }

                return this.mBattleShips;
            }
        }

        /// <summary>
        /// Each item's Load is called even when its sub-table lookup gives null; in that case the
        /// item reports Valid as false.
        /// </summary>
        public void Load(Hashtable tb) {
            Hashtable chestItemTb = Utils.Utils.LoadHashtable(tb, "chest");
            this.ChestItem.Load(chestItemTb);

            Hashtable gemTb = Utils.Utils.LoadHashtable(tb, "gem");
            this.Gem.Load(gemTb);

            Hashtable goldTb = Utils.Utils.LoadHashtable(tb, "gold");
            this.Gold.Load(goldTb);

            ArrayList battleShips = Utils.Utils.LoadArrayList(tb, "ships");
            // The list is cleared before filling, so calling Load again replaces the ships instead
            // of appending to them.
            this.BattleShips.Clear();
            if (battleShips != null) {
                // Every element of "ships" is cast to Hashtable, and each one becomes a new
                // PackageBattleShipItem.
                foreach (Hashtable item in battleShips) {
                    PackageBattleShipItem batteShipItem = new PackageBattleShipItem();
                    batteShipItem.Load(item);
                    this.BattleShips.Add(batteShipItem);
                }
            }
        }
    }
}
