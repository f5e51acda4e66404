/*
 * Base-only indicator effect, registered for Visual skills.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class SpyPlaneEffect : IndicatorEffect
    {
        public SpyPlaneEffect()
            : base()
        {
        }
    }
}
