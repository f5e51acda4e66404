namespace Telnenex.SailCraft.Game.Common
{
    /// <summary>
    /// Values of the "op" field of a guild request. The other ops are written as numbers at
    /// their senders (1 create, 2 settings, 11, 16-18, 23-26).
    /// </summary>
    public enum OperationGuilds
    {
        OP_GUILD_EXIT = 3,
        OP_GUILD_SEARCH_BY_ID = 4,
        OP_GUILD_INFO = 5,
        OP_GUILD_INVITE = 7,
        OP_GUILD_GET_INVITE = 8,
        OP_GUILD_REJECT_INVITE = 9,
        OP_GUILD_APPLY_LIST = 12,
        OP_GUILD_APPROVE_APPLY = 13,
        OP_GUILD_REJECT_APPLY = 14
    }
}
