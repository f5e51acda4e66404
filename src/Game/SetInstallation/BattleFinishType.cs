namespace Telnenex.SailCraft.Game.SetInstallation
{
    /// <summary>
    /// How a battle ended, as the server sends it (battle_finish_type).
    /// </summary>
    public enum BattleFinishType
    {
        GameOverByNone = 0,
        GameOverByRound = 1,
        GameOverByFunction = 2,
        GameOverByForceOver = 3
    }
}
