/*
 * Three lock states numbered 0 to 2; UnLocked is 0 and the default.
 */
namespace Telnenex.SailCraft.Game.ShipModels
{
    public enum ExplorationShipLockStatus
    {
        UnLocked,
        WaitingForUnLock,
        CanNotUnLock
    }
}
