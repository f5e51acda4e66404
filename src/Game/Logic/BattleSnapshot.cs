/*
 * Holds a jagged matrix of cells, each with one EnumCellState, for a battle snapshot.
 */
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Game.Logic
{
	public class MatrixCell{
		public EnumCellState _state;
		public MatrixCell(){

		}
	}

	public class BattleSnapshot
	{
		private MatrixCell[][] _battleMatrix;
		public BattleSnapshot ()
		{

		}
	}
}
