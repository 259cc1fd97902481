/*
 * Power factor sign convention: IEEE is 0 and so the default, and IEC is 1.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum PowerFactorSignEnum
	{
		IEEE,
		IEC
	}
}
