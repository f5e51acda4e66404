/*
 * Inherits every IndicatorEffect behavior as is, declaring only a constructor.
 */
using UnityEngine;
namespace Telnenex.SailCraft.Skill.Indicator{

	public class FragEffect : IndicatorEffect
	{
		public FragEffect():base()
		{
		}
	}
}
