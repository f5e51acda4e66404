/*
 * Declares no members, so only unnamed integer values exist, with 0 as the default.
 */
namespace Telnenex.SailCraft.Game.Logic
{
	public enum EnumCellState
	{
	}
}
