namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// Why a ship operation or purchase could not be done; None is success.
    /// </summary>
    public enum EnumFaildType
    {
        None,
        GoldNotEnough,
        GemNotEnough,
        MineralNotEnough,
        HonorNotEnough,
        CardNumNotEnough,
        CardNumNotSyncWithServer,
        PlayerLevelNotEnough,
        LeagueLevelNotEnough,
        AlreadyTopLevel,
        ServerError
    }
}
