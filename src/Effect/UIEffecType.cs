/*
 * Six effect kinds numbered 0 to 5 in declaration order; None is 0, the default.
 */
namespace Telnenex.SailCraft.Effect
{
    public enum UIEffecType
    {
        None,
        Coin,
        Gem,
        Mineral,
        Coin_BattleEnd,
        Mineral_BattleEnd
    }
}
