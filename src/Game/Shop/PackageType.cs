namespace Telnenex.SailCraft.Game.Shop
{
    /// <summary>
    /// Which gift pack UIGiftsPackage shows. FirstIAPGifts is the same value as FirstIAP.
    /// </summary>
    public enum PackageType
    {
        FirstIAP,
        FirstIAPGifts = FirstIAP,
        OnSaleGifts
    }
}
