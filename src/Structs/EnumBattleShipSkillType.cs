namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// Kind of a ship skill, from the skill's trigger string.
    /// </summary>
    public enum EnumBattleShipSkillType
    {
        None,
        Active,
        Passive,
        SafetyDevice,
        FightBack,
        Magicenerygy,
        LastHonour,
        DeathWhisper
    }
}
