/*
 * Holds the data for one skill entry: the skill prototype, the level that unlocks it compared with
 * the ship's current level, and two display flags read by UIBattleShipSkillItemControl.Refresh.
 */
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIBattleShipSkillItemInfo
	{
		public SkillProtype shipSkill;
		public int unlockAtShipLevel;
		public int holdShipLevel;
		public bool forUpgradeShow;
		public bool forNextHaveSkill;

		public UIBattleShipSkillItemInfo(SkillProtype shipSkill, int unlockAtShipLevel, int holdShipLevel, bool forUpgradeShow = false, bool forNextHaveSkill = false)
		{
			this.shipSkill = shipSkill;
			this.unlockAtShipLevel = unlockAtShipLevel;
			this.holdShipLevel = holdShipLevel;
			this.forUpgradeShow = forUpgradeShow;
			this.forNextHaveSkill = forNextHaveSkill;
		}
	}
}
