/*
 * ChestResult reads a table holding "gold" and a "cards" array, builds a ChestCard from each
 * entry, and writes the same keys back in ToJsonString. Sort hands the cards to an insertion sort
 * that relies on ChestCard.CompareTo, which ranks cards by the priority of their ship's shape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Db;

namespace Telnenex.SailCraft.Game.Chest
{
    public class ChestCard : System.IComparable<ChestCard>
    {

        public int protypeId;
        public int count;

        /// <summary>
        /// Uses the same keys that ToHashtable writes, so a card survives a round trip through
        /// ToJsonString and Load.
        /// </summary>
        public void Load(Hashtable tb)
        {
            protypeId = Utils.Utils.LoadInt(tb, "protype_id");
            count = Utils.Utils.LoadInt(tb, "card_number");
        }

        public Hashtable ToHashtable()
        {
            Hashtable tb = new Hashtable();
            tb["protype_id"] = protypeId;
            tb["card_number"] = count;
            return tb;
        }

        /// <summary>
        /// Goes from the card to its battle ship protype, then to that ship's shape protype. The
        /// comparison is reversed: with priorities 5 for this card and 3 for the other, it returns
        /// 3.CompareTo(5) = -1, so the higher priority compares as smaller.
        /// </summary>
        public int CompareTo(ChestCard other)
        {
            BattleShipProtype shipProtype = DataBase.Instance.GetBattleShipProtype(protypeId);
            BattleShipProtype otherShipProtype = DataBase.Instance.GetBattleShipProtype(other.protypeId);
            ShipShapeProtype shapeProtype = DataBase.Instance.GetShipShapeProtype(shipProtype.Shape);
            ShipShapeProtype otherShapeProtype = DataBase.Instance.GetShipShapeProtype(otherShipProtype.Shape);
            return otherShapeProtype.priority.CompareTo(shapeProtype.priority);
        }
    }

    public class ChestResult
    {
        public int gold;
        public List<ChestCard> cardList = new List<ChestCard>();

        public void Load(Hashtable tb)
        {
            // The old cards are replaced only when a "cards" array is present; otherwise the
            // previous list is kept. Every entry must be a Hashtable.
            ArrayList arrCard = Utils.Utils.LoadArrayList(tb, "cards");
            if (arrCard != null)
            {
                cardList.Clear();
                foreach (Hashtable item in arrCard)
                {
                    ChestCard card = new ChestCard();
                    card.Load(item);
                    cardList.Add(card);
                }
            }
            gold = Utils.Utils.LoadInt(tb, "gold");
        }

        public void Sort()
        {
            SortFunction.InsertionSortDescending<ChestCard>(cardList);
        }

        public string ToJsonString()
        {
            Hashtable tb = new Hashtable();
            tb["gold"] = gold;
            ArrayList arrCards = new ArrayList();
            for (int i = 0; i < cardList.Count; i++)
            {
                var card = cardList[i];
                arrCards.Add(card.ToHashtable());
            }
            tb["cards"] = arrCards;
            return UtilsJson.JsonEncode(tb);
        }
    }
}
