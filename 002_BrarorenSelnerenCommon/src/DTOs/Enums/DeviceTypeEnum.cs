/*
 * Device kinds, numbered implicitly from 0 to 9 in declaration order.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum DeviceTypeEnum
	{
		LS0I,
        LSI,
		LSIG,
		SMART,
		BASIC_LI,
		BASIC_LSI,
		BASIC_LSIG,
        LSIR,
        ENERGY_LSI,
        ENERGY_LSIG
	}
}
