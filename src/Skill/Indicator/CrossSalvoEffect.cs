/*
 * Indicator effect that uses the base IndicatorEffect behavior without overrides.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Skill.Indicator{

	public class CrossSalvoEffect : IndicatorEffect
	{
		public CrossSalvoEffect():base()
		{
		}
	}
}
