namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// How UITreasureChestInfo lays out the chest's league and contents.
    /// </summary>
    public enum TreasureChestShowType
    {
        OnlyLeagueInLeft,
        OnlyLeagueInCenter,
        LeagueAndInfoInFirstPromotion,
        LeagueAndInfoSettlement
    }
}
