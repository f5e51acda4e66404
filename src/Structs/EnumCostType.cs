/*
 * Lists the kinds of currency a cost can be paid in.
 */
namespace Telnenex.SailCraft.Structs
{
    public enum EnumCostType
    {
        Gold,
        Gem,
        Mineral,
        Honor
    }
}
