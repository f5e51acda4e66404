/*
 * Declares a delegate that takes one float and returns nothing.
 */
namespace Telnenex.SailCraft.Game.Ships
{
	public delegate void VoidDelegateFloat(float f);
}
