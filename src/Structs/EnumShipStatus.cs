namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// What a function ship is busy with, for its push notification.
    /// </summary>
    public enum EnumShipStatus
    {
        eBuilding,
        eRepairing,
        eUpgrading
    }
}
