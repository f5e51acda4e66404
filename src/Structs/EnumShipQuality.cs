namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// Rarity of a ship card, in rising order so that qualities compare by rarity; the tables
    /// name it by colour (white, blue, violet, orange).
    /// </summary>
    public enum EnumShipQuality
    {
        None = 0,
        Common = 1,
        Rare = 2,
        Epic = 3,
        Legendary = 4
    }
}
