/// <summary>
/// Asks the store for its in-app review prompt. No store is present in this build, so the request
/// is only logged.
/// </summary>
public static class RequestReview
{
    public static void Request()
    {
        LoggerSingleton<AppLogger>.Info("[RequestReview] Store review requested.");
    }
}
