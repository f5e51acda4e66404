namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// Side of a target at which a popup, arrow or tip is placed.
    /// </summary>
    public enum RelativePivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }
}
