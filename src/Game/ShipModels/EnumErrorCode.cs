namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// Server result codes (the reply's "ret").
    /// </summary>
    public enum EnumErrorCode
    {
        EC_ERR_OVERFLOW = -705
    }
}
