namespace Telnenex.SailCraft.Game.GuildChat
{
	/// <summary>
	/// The value is also the item's DataType, which picks the list prefab: chat 1, notification
	/// 2, request to join 5 (the controls' own SetDataType values); donation 4 as in the subtype map.
	/// </summary>
	public enum GuildChatType
	{
		Chat = 1,
		Notification = 2,
		FriendshipWar = 3,
		Donation = 4,
		RequestJoin = 5
	}
}
