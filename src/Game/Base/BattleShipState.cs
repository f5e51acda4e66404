namespace Telnenex.SailCraft.Game.Base
{
    /// <summary>
    /// Set through ShipComponent.SetShipState.
    /// </summary>
    public enum BattleShipState
    {
        Idle,
        Dead
    }
}
