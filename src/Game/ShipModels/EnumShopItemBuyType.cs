namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// Values of a chest shop item's integer Type (the "type" the shop sends); 2 is a chest with a
    /// daily buy limit.
    /// </summary>
    public static class EnumShopItemBuyType
    {
        public const int Time = 2;
    }
}
