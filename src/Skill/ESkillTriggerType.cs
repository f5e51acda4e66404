namespace Telnenex.SailCraft.Skill
{
    /// <summary>
    /// When a passive skill fires, from the skill's trigger string.
    /// </summary>
    public enum ESkillTriggerType
    {
        eNone,
        eFightBack,
        eDeathWhisper,
        eSafetyDevice,
        eLastHonour,
        eMarking
    }
}
