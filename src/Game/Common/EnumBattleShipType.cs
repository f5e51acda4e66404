namespace Telnenex.SailCraft.Game.Common
{
    /// <summary>
    /// Compared with the integer type of a ship protype, which numbers the mother ship 1.
    /// </summary>
    public enum EnumBattleShipType
    {
        MotherShip = 1
    }
}
