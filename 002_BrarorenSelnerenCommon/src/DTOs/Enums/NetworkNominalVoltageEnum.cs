/*
 * Nominal voltages numbered implicitly 0–21, so the value is an index, not volts: for example,
 * Voltage400 is 7.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum NetworkNominalVoltageEnum
	{
		Voltage208,
		Voltage220,
		Voltage230,
		Voltage240,
		Voltage250,
		Voltage254,
		Voltage380,
		Voltage400,
		Voltage415,
		Voltage440,
		Voltage450,
		Voltage460,
		Voltage480,
		Voltage500,
		Voltage508,
		Voltage525,
		Voltage550,
		Voltage575,
		Voltage600,
		Voltage635,
		Voltage660,
		Voltage690
	}
}
