namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// Heading of a ship as stored in its formation (ship_direction), numbered as
    /// BattleFormation.EnumShipHead.
    /// </summary>
    public enum ShipHeadXDir
    {
        South = 1,
        West = 2,
        East = 4
    }
}
