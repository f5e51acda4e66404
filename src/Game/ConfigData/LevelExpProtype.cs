using System;
using System.Collections;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.ConfigData
{
	/// <summary>
	/// One row of the Level_Exp table: a player level and the total experience needed to reach it.
	/// </summary>
	[Serializable]
	public class LevelExpProtype : Protype
	{
		public int _level;
		public int _sum;

		public LevelExpProtype()
		{
		}

		public override void Load(Hashtable tb)
		{
			_level = Utils.Utils.LoadInt(tb, "level");
			_sum = Utils.Utils.LoadInt(tb, "sum");
		}
	}
}
