namespace Telnenex.SailCraft.Game.MainQuest
{
    /// <summary>
    /// Kind of a main quest condition, as the MainMissionCondition table gives it ("type"). The
    /// counting kinds have no name here; a cool-down is a wait whose progress is elapsed seconds.
    /// </summary>
    public enum MainQuestConditionType
    {
        CoolDown = 1
    }
}
