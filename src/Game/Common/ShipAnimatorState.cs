/*
 * Four states numbered 0 to 3 in order; Idle is 0, an unset field's value.
 */
namespace Telnenex.SailCraft.Game.Common
{
    public enum ShipAnimatorState
    {
        Idle,
        Move,
        Hit,
        Dead
    }
}
