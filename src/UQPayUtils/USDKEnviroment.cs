namespace Telnenex.SailCraft.UQPayUtils
{
    /// <summary>
    /// The UQ SDK's environment, from the client config's upay_sdk_environment; sent to the server
    /// as a number ("env").
    /// </summary>
    public enum USDKEnviroment
    {
        CNFormal = 1,
        CNTest = 2,
        OverseasFormal = 3,
        OverseasTest = 4
    }
}
