namespace Telnenex.SailCraft.UQPayUtils
{
    /// <summary>
    /// Which player event UQPay.SubmitChannelData reports; passed to the SDK as its number.
    /// </summary>
    public enum SubmitTag
    {
        Login = 1,
        CreateRole = 2,
        LevelUp = 3,
        Pay = 4,
        Logout = 5
    }
}
