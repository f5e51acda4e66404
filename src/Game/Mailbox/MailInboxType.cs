namespace Telnenex.SailCraft.Game.Mailbox
{
	/// <summary>
	/// Kind of inbox mail, as the server sends it (feed_type).
	/// </summary>
	public enum MailInboxType
	{
		Notification = 1,
		GuildInvitation = 2,
		Reward = 3
	}
}
