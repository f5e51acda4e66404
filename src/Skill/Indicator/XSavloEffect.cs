/*
 * Declares an indicator effect that adds nothing beyond its base class.
 */
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class XSavloEffect : IndicatorEffect
    {
        public XSavloEffect() : base()
        {
        }
    }
}
