namespace Telnenex.SailCraft.Game.UI.Dialog
{
    /// <summary>
    /// Results of a friend request: Succeed is the reply's data.flag, the others its "ret" (the
    /// two limits are MYSELF_FRIENDS_LIMIT and OTHERS_FRIENDS_LIMIT of NetonServerStatusCode).
    /// </summary>
    public enum FriendStatusType
    {
        Succeed = 0,
        FriendNoExist = -504,
        RequestExist = -505,
        SelfFriendsLimit = -506,
        FriendOthersLimit = -507
    }
}
