namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// The server sends it as a number (ship_status); None is the view's state before any.
    /// </summary>
    public enum ExplorationShipWorkingStatus
    {
        None = 0,
        Idle = 1,
        Busy = 2,
        Finish = 3
    }
}
