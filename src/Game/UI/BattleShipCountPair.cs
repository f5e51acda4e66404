/*
 * Pairs a BattleShipProtype with a count; both values are set once in the constructor and can only
 * be read afterwards.
 */
using UnityEngine;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI
{
    //构成战船数量的键值对
    public class BattleShipCountPair
    {
        public BattleShipCountPair(BattleShipProtype battleShipProtype, int count)
        {
            BattleShipProtype = battleShipProtype;
            Count = count;
        }
        public BattleShipProtype BattleShipProtype { get; private set; }
        public int Count { get; private set;}
    }
}
