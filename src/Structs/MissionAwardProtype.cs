/*
 * A mission award entry whose Load reads only the "level" value from the table.
 */
using System;
using UnityEngine;

namespace Telnenex.SailCraft.Structs
{
	[Serializable]
	public class MissionAwardProtype : Protype
	{
		public int _level;
		public int _percent;
		public MissionAwardProtype()
		{
		}

		public override void Load (System.Collections.Hashtable tb)
		{
			_level = Utils.Utils.LoadInt (tb, "level");
		}
	}
}
