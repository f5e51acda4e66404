/*
 * Base for quest rewards that carry an amount and an icon name, both set by subclasses.
 */
namespace Telnenex.SailCraft.Structs
{
	public abstract class MainQuestRewardResource : MainQuestRewardBase
	{
		protected MainQuestRewardResource()
		{
		}

		public int Count { get; protected set; }

		public override string IconName { get; protected set; }
	}
}
