namespace Telnenex.SailCraft.Game.UI.Dialog
{
    /// <summary>
    /// Value of a message dot as MessageDot.GetDotStatus returns it.
    /// </summary>
    public enum DotStatus
    {
        DOT_SHOW = 1
    }
}
