/*
 * Holds a single member, EBlackBg, which is 0 and so also the default.
 */
namespace Telnenex.SailCraft.Game.Loading
{
	public enum ELoadingState
	{
		EBlackBg
	}
}
