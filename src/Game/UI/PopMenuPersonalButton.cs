namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Bit mask of the buttons UIPopMenu_Personal shows. The twelve menu buttons take bits 0 to 11
    /// in the grid's order from the top; Look, ApplyFriend, Delete and Invite name the menu's info,
    /// add-friend, delete-friend and guild-invite buttons. The flags from bit 12 up have no button
    /// in the menu.
    /// </summary>
    [System.Flags]
    public enum PopMenuPersonalButton
    {
        Info = 1 << 0,
        DeleteFriend = 1 << 1,
        Visit = 1 << 2,
        AddFriend = 1 << 3,
        InviteGuild = 1 << 4,
        Promote = 1 << 5,
        Demote = 1 << 6,
        Kick = 1 << 7,
        Member = 1 << 8,
        Set = 1 << 9,
        Search = 1 << 10,
        Exit = 1 << 11,

        Look = Info,
        ApplyFriend = AddFriend,
        Delete = DeleteFriend,
        Invite = InviteGuild,

        Challenge = 1 << 12,
        Chat = 1 << 13,
        Friend_Chat = 1 << 14,
        IM = 1 << 15,
        Vest = Promote | Demote,
        AcceptApply = 1 << 17,
        RejectApply = 1 << 18,
        byAccpet = 1 << 19,
    }
}
