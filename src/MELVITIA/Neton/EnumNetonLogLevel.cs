/*
 * Declares four log levels, implicitly numbered 0 through 3 in declaration order.
 */
namespace MELVITIA.Neton
{
	public enum EnumNetonLogLevel
	{
		LOG_LEVEL_ALL,
		LOG_LEVEL_INFO,
		LOG_LEVEL_WARN,
		LOG_LEVEL_ERROR
	}
}
