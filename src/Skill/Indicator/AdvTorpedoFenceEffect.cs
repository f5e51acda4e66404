/*
 * Loads an indicator one cell wide and as tall as the class1 height, returning the shared
 * SkillIndicator or null without a class1 section.
 */
using Telnenex.SailCraft.Utils;
using System.Collections;

namespace Telnenex.SailCraft.Skill.Indicator{

	public class AdvTorpedoFenceEffect : IndicatorEffect
	{
		public AdvTorpedoFenceEffect():base()
		{
		}

        public override SkillIndicator LoadSkillIndicator(int castToTargetPlayerUin, int skillId)
		{
			Hashtable class1Hashtable = Skill.GetSkillClass1SectionHashtable(skillId);
			if(class1Hashtable != null)
			{
				string attr = Utils.Utils.LoadString(class1Hashtable, "attr");
				// Width is pinned to 1, and unlike the base class a height of 0 is not replaced by
				// the formation row count.
				int wsize = 1;
				int hsize = Utils.Utils.LoadInt(class1Hashtable, "height");
				global::UnityEngine.GameObject newObj = SkillIndicator.Instance.GetIndicator(attr, wsize, hsize);
				return SkillIndicator.Instance;
			}
			return null;
		}
	}
}
