namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Result of binding, unbinding or rebinding a third-party account, as the server sends it
    /// ("result"); the friend-sync reply uses 1 for a failure too.
    /// </summary>
    public enum EnumBindThirdPartyResult
    {
        Success = 0,
        Failed = 1
    }
}
