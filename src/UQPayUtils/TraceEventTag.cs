namespace Telnenex.SailCraft.UQPayUtils
{
    /// <summary>
    /// Event traced through UQPay.TraceEvent.
    /// </summary>
    public enum TraceEventTag
    {
        LoginSuccess,
        CreateRoleSuccess,
        LevelUp,
        PaySuccess,
        GuildFinished
    }
}
