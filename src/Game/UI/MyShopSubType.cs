namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Tab of the shop dialog.
    /// </summary>
    public enum MyShopSubType
    {
        TYPE_COIN,
        TYPE_GEM,
        TYPE_TREASURECHEST,
        TYPE_BATTLESHIP
    }
}
