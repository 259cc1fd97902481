/*
 * Modbus addressing mode: Static is 0, DHCP 1, and Allocation explicitly 2.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum ModbusAddressModeEnum
	{
		Static,
		DHCP,
		Allocation = 2
	}
}
