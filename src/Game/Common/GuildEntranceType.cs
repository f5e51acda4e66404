namespace Telnenex.SailCraft.Game.Common
{
    /// <summary>
    /// Who may join a guild, as the server sends it (guild_type).
    /// </summary>
    public enum GuildEntranceType
    {
        AUTO = 1,
        APPLY = 2,
        DISABLE = 3
    }
}
