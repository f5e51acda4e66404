namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// The "error_type" of an error reply; 74 is what NetonTalk fakes for a request with
    /// invalid parameters.
    /// </summary>
    public enum EnumNetonErrorType
    {
        INVALID_PARAMETERS = 74
    }
}
