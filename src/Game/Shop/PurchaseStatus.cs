namespace Telnenex.SailCraft.Game.Shop
{
    /// <summary>
    /// State of a gift pack's purchase; GiftPack maps its numeric status onto it.
    /// </summary>
    public enum PurchaseStatus
    {
        Unkown,
        PendingPayment,
        Paid,
        Arrival,
        Received,
        DisPlay,
        Quantity0
    }
}
