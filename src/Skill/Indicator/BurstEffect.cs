/*
 * Loads the class1 attr indicator at a fixed 1 by 1 size, returning the shared SkillIndicator or
 * null without a class1 section.
 */
using Telnenex.SailCraft.Utils;
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Skill.Indicator{

	public class BurstEffect : IndicatorEffect
	{
		public BurstEffect():base()
		{
		}

		public override SkillIndicator LoadSkillIndicator(int castToTargetPlayerUin, int skillId)
		{
			Hashtable class1Hashtable = Skill.GetSkillClass1SectionHashtable(skillId);
			if(class1Hashtable != null)
			{
				string attr = Utils.Utils.LoadString(class1Hashtable, "attr");
				// Any width or height keys in class1 are ignored here.
				int wsize = 1;
				int hsize = 1;
				GameObject newObj = SkillIndicator.Instance.GetIndicator(attr, wsize, hsize);
				return SkillIndicator.Instance;
			}
			return null;
		}
	}
}
