/*
 * Declares a delegate that takes a string and returns nothing, in the Bridge namespace.
 */
namespace Telnenex.SailCraft.Bridge
{
    public delegate void VoidDelegateString(string s);
}
