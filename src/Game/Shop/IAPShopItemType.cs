/*
 * Three shop item kinds numbered 0 to 2; Gem is the default.
 */
namespace Telnenex.SailCraft.Game.Shop
{
    public enum IAPShopItemType
    {
        Gem,
        GiftsPackage,
        SuperGiftPackage
    }
}
