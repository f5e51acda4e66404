/*
 * Indicator effect for Salvo skills; it overrides nothing and relies entirely on IndicatorEffect.
 */
using UnityEngine;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class SalvoEffect : IndicatorEffect
    {
        public SalvoEffect()
            : base()
        {
        }
    }
}
