/*
 * Three ranking kinds numbered 0 to 2 in declaration order.
 */
namespace Telnenex.SailCraft.Game.ShipModels
{
    public enum Ranking_Type
    {
        eLeague,
        eGuild,
        ePlayer
    }
}
