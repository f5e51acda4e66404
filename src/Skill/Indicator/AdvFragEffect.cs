/*
 * Indicator effect that keeps every behavior of IndicatorEffect unchanged.
 */
namespace Telnenex.SailCraft.Skill.Indicator{

	public class AdvFragEffect : IndicatorEffect
	{
		public AdvFragEffect():base()
		{
		}
	}
}
