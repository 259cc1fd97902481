/*
 * Serial parity choice: None is 0, so a default value means no parity.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum ModbusParityEnum
	{
		None,
		Odd,
		Even
	}
}
