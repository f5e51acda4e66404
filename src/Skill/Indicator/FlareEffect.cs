/*
 * Subclass of IndicatorEffect that overrides nothing and keeps its defaults.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Skill.Indicator{

	public class FlareEffect : IndicatorEffect
	{
		public FlareEffect():base()
		{
		}
	}
}
