/*
 * Holds the state of one chessboard grid cell: which player uin owns it, its taken status, its
 * GameObject, what occupies it and its board index.
 */
namespace Telnenex.SailCraft.Game.Logic {
    using GameState;
    using Common;

    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Game.Common;
    using ShipModels;
    using UI.Dialog;
    using UI;
    using UICommon;
    using Utils;

    using MELVITIA.Neton;
    using Ships;

    using DG.Tweening;

    using UnityEngine;

	#region ChessCellDefine
	//每个Grid上可能有的状态
	public class ChessboardCell {
		public int ownerPlayerUin;
		public ChessboardCellTakenStatus takenStatus;
		public GameObject cellGO;
		/// <summary>
		/// Refers to the object occupying the cell.
		/// </summary>
		public GameObject takenBy;
		public CellInChessBoardIndex cellInChessBoardIndex;
		/// <summary>
		/// Sets only the owner and the status; cellGO, takenBy and cellInChessBoardIndex stay at
		/// their defaults until the caller assigns them.
		/// </summary>
		public ChessboardCell (int ownerPlayerUin, ChessboardCellTakenStatus takenStatus) {
			this.ownerPlayerUin = ownerPlayerUin;
			this.takenStatus = takenStatus;
		}
	}
	#endregion
}
