/*
 * Four award kinds numbered 0 to 3 in order; inserting a member shifts the later values.
 */
namespace Telnenex.SailCraft.Game.Mission
{
    public enum MissionAwardType
    {
        Gold,
        Gem,
        Mineral,
        Chest
    }
}
