namespace Telnenex.SailCraft.Game.Battle
{
    /// <summary>
    /// Kind of effect kept on a chessboard cell, so one kind can be cleared on its own.
    /// </summary>
    public enum FXType
    {
        Investigate,
        Perception,
        Buff,
        Shield,
        AirDefense,
        ShipHit
    }
}
