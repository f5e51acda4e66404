/*
 * Four steps numbered 0 to 3; Idle is 0, the value of an unset field.
 */
namespace Telnenex.SailCraft.Game.SetInstallation
{
    public enum BattleStep
    {
        Idle,
        Battling,
        Surrendering,
        Result
    }
}
