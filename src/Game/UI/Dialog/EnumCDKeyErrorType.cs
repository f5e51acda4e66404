namespace Telnenex.SailCraft.Game.UI.Dialog
{
    /// <summary>
    /// Failure codes (the reply's "ret") of a CD-key exchange.
    /// </summary>
    public enum EnumCDKeyErrorType
    {
        NotExist = -1101,
        Overdue = -1102,
        HasReceived = -1103,
        IsAbolish = -1104,
        HasReceivedSameBatchGift = -1105,
        ChannelIsInValid = -1106
    }
}
