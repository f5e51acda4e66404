/*
 * Describes one reward as an item type, a count and a relative pivot. Parse builds one from a
 * key/value entry, such as a hashtable pair, and GetIconName maps the type to a sprite name. The
 * private fields carry SerializeField so Unity stores and edits them on this serializable class.
 */
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    [System.Serializable]
    public class RewardItemInfo
    {
        /// <summary>
        /// Numbering starts at 1, so default(ItemType), which is 0, is not a named value, and
        /// GetIconName shows it as a coin.
        /// </summary>
        public enum ItemType
        {
            Gem = 1,
            PlunderTicket = 2,
            Honour = 3,
            Coin = 4,
            Mineral = 5,
            Trophy = 6,
        }

        [SerializeField]
        private ItemType type; //物品类型
        [SerializeField]
        private int count; //物品个数

        public RelativePivot mRelativePivot;

        public RewardItemInfo(ItemType type, int count, RelativePivot relativePivot)
        {
            this.type = type;
            this.count = count;
            this.mRelativePivot = relativePivot;
        }


        public int ItemsCount
        {
            get { return count; }
        }

        public ItemType ItemsType
        {
            get { return type; }
        }

        /// <summary>
        /// The key is read as a type name and the value converted to int; a non-numeric value makes
        /// Convert.ToInt32 throw. Parsed rewards always get the TopRight pivot.
        /// </summary>
        public static RewardItemInfo Parse(DictionaryEntry de)
        {
            string typeStr = System.Convert.ToString(de.Key);
            int count = System.Convert.ToInt32(de.Value);
            ItemType type = ParseItemType(typeStr);

            return new RewardItemInfo(type, count, RelativePivot.TopRight);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any unrecognised string, such as "Coin" or
        /// "gold", becomes Coin.
        /// </summary>
        private static ItemType ParseItemType(string itemTypeString)
        {
            switch (itemTypeString)
            {
                case ("coin"):
                    return ItemType.Coin;
                case ("mineral"):
                    return ItemType.Mineral;
                case ("gem"):
                    return ItemType.Gem;
                case ("honour"):
                    return ItemType.Honour;
                case ("plunder_ticket"):
                    return ItemType.PlunderTicket;
                case ("trophy"):
                    return ItemType.Trophy;
                default:
                    return ItemType.Coin;
            }
        }

        public string GetIconName()
        {
            // Starting at the coin icon gives a type outside the switch a sprite too.
            string iconName = "img_coin";
            switch (type)
            {
                case ItemType.Gem:
                    iconName = "img_gem";
                    break;
                case ItemType.PlunderTicket:
                    iconName = "img_plunderTicket";
                    break;
                case ItemType.Honour:
                    iconName = "img_honour";
                    break;
                case ItemType.Coin:
                    iconName = "img_coin";
                    break;
                case ItemType.Mineral:
                    iconName = "img_mineral";
                    break;
                case ItemType.Trophy:
                    iconName = "img_trophy";
                    break;
            }
            return iconName;
        }
    }
}
