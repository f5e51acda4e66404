namespace Telnenex.SailCraft.Game.GuildChat
{
	/// <summary>
	/// Kind of guild membership notice, read from the notifytype string.
	/// </summary>
	public enum NotifyType
	{
		Remove,
		Join,
		Promotion,
		Demotion,
		Quit,
		AgreeApply,
		RefuseApply
	}
}
