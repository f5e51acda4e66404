/*
 * Data holder for one grid square: its owner, column, row, status and chessboard cell, all set
 * from outside.
 */
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Logic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.View
{
    public class GridUnit : MonoBehaviour
    {
        public PlayerModel owner;
        public int col;
        public int row;
        public EGridStatus status;
        public ChessboardCell chessboardCell;
    }
}
