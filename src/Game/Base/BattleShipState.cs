namespace Telnenex.SailCraft.Game.Base
{
    /// <summary>
    /// Set through ShipComponent.SetShipState. The lower-case dead is a value of its own that
    /// nothing sets; Commander compares against it.
    /// </summary>
    public enum BattleShipState
    {
        Idle,
        Dead,
        dead
    }
}
