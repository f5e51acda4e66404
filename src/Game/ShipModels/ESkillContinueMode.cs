namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// Whether the turn goes on after a skill, from its continue_mode.
    /// </summary>
    public enum ESkillContinueMode
    {
        eNone,
        eHit,
        eEnd,
        eContinue
    }
}
