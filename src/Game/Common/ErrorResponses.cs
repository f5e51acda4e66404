namespace Telnenex.SailCraft.Game.Common
{
    /// <summary>
    /// Guild result codes (the reply's "ret"), the same numbers as the guild codes of
    /// MELVITIA.Neton.NetonServerStatusCode.
    /// </summary>
    public enum ErrorResponses
    {
        GUILD_INVITATION_NON_EXISTENT = -601,
        GUILD_INVITATION_SENDER_INVALID = -602,
        GUILD_INVITATION_DENY = -603,
        GUILD_INFO_BLANK_SUCC = -604,
        GUILD_INVITE_FULL = -606,
        GUILD_INVITATION_LOCK = -608,
        GUILD_NO_EXIT = -616,
        GUILD_JOIN_FAIL = -617,
        GUILD_NOT_FIND_SUCC = -618,
        LEAVE_GUILD_FAIL_SUCC = -621,
        I_5_SUCC = -622
    }
}
