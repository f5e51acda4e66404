/// <summary>
/// The game's general logger: AppLogger.Info(...) and LoggerSingleton&lt;AppLogger&gt;.Info(...) are
/// the same thing.
/// </summary>
public sealed class AppLogger : LoggerSingleton<AppLogger>
{
    public AppLogger()
    {
        SetLoggerName("App");
    }
}
