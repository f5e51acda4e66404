/*
 * Declares two response statuses: SUCCESS is implicitly 0, FAILURE is explicitly -1.
 */
namespace MELVITIA.Neton
{
	public enum EnumNetonResponseStatus
	{
		SUCCESS,
		FAILURE = -1
	}
}
