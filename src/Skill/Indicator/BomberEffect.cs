/*
 * Plays the skill FX through the base path, then sets the returned transform's local rotation to
 * 180 degrees about Y.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Skill.Indicator{

	public class BomberEffect : IndicatorEffect
	{
		public BomberEffect():base()
		{
		}

		public override Transform PlayFX(SkillFXParams fxParams)
		{
			Transform tf = base.PlayFX(fxParams);
			tf.localEulerAngles = new Vector3(0, 180, 0);
			return tf;
		}
	}
}
