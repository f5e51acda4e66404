namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Life-cycle stage of a UI node or dialog, in the order UIMgr and UIDialogManager step
    /// through it.
    /// </summary>
    public enum UICycle
    {
        OnInit,
        OnOpen,
        OnOpenAnimation,
        OnOpenAnimationFinished,
        Openned,
        OnExit,
        OnExitAnimation,
        OnExitAnimationFinished,
        OnClosed
    }
}
