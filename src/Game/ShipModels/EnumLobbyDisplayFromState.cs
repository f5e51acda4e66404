namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// Passed to LobbyState as its flags; NORMAL opens the town HUD (LobbyState.Flags.eFlagTownHud).
    /// </summary>
    public enum EnumLobbyDisplayFromState
    {
        NORMAL = 1
    }
}
