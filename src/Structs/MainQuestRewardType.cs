namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// Kind of a main quest reward.
    /// </summary>
    public enum MainQuestRewardType
    {
        Gold,
        Gem,
        Chest,
        BattleShip
    }
}
