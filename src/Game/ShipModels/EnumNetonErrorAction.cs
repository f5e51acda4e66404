namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// The "action" of an error reply: the client's own faked replies send 1 for a timeout and
    /// 2 for a request that was never sent.
    /// </summary>
    public enum EnumNetonErrorAction
    {
        HOLD_AND_RESEND = 1,
        FIX_AND_RESEND = 2
    }
}
