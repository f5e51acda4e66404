namespace Telnenex.SailCraft.Game.SetInstallation
{
    /// <summary>
    /// Battle result as the server sends it (1 the local player won, 0 a draw, -1 the rival).
    /// </summary>
    public enum BattleResultSide
    {
        BattleResultWin = 1
    }
}
