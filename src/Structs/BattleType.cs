namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// Kind of battle, as the server sends it (battle_type); None, also written NONE, is no
    /// battle.
    /// </summary>
    public enum BattleType
    {
        None = 0,
        NONE = None,
        PVP = 1,
        Friend = 2
    }
}
