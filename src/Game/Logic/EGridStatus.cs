namespace Telnenex.SailCraft.Game.Logic
{
    /// <summary>
    /// State of a chessboard cell; the server sends it as a number ("hit") and the board
    /// checksum uses the number. EIdle is the same value as ENone: an untouched cell.
    /// </summary>
    public enum EGridStatus
    {
        ENone = 0,
        EIdle = ENone,
        EHit = 1,
        EMiss = 2,
        EInvestigate = 3,
        EPerception = 4,
        EExclude = 5
    }
}
