/*
 * Four resource kinds numbered 0 to 3, with Honor last.
 */
namespace Telnenex.SailCraft.Game.ShipModels
{
    public enum ResourceProgressType
    {
        Gold,
        Gem,
        Mineral,
        Honor
    }
}
