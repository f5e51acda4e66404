/*
 * The constructor sets the name "Neton" on this `LoggerSingleton` logger.
 */
namespace MELVITIA.Neton
{
    public sealed class NetonLogger : LoggerSingleton<NetonLogger>
    {
        public NetonLogger()
        {
            SetLoggerName("Neton");
        }
    }
}
