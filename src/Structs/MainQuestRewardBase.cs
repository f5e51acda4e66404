namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// Base of the rewards of a main quest. Type tells the kind; the display strings are virtual so
	/// a kind can fix them.
	/// </summary>
	public abstract class MainQuestRewardBase
	{
		protected MainQuestRewardBase()
		{
		}

		public MainQuestRewardType Type { get; protected set; }

		public virtual string Title { get; protected set; }

		public virtual string IconAtlasName { get; protected set; }

		public virtual string IconName { get; protected set; }
	}
}
