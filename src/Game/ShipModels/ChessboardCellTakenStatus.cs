namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// Occupation of a chessboard cell. Cells start Idle; Idle and None are the same value, a
    /// free cell.
    /// </summary>
    public enum ChessboardCellTakenStatus
    {
        None = 0,
        Idle = None,
        Taken,
        Filled
    }
}
