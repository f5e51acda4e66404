namespace Telnenex.SailCraft.Game.Common
{
    /// <summary>
    /// Rank in a guild as the server sends it (guild_member_type); a lower number is a higher
    /// rank.
    /// </summary>
    public enum GuildMemberType
    {
        BOSS = 1,
        VICE_BOSS = 2,
        SENIOR_MENBER = 3,
        MEMBER = 4
    }
}
