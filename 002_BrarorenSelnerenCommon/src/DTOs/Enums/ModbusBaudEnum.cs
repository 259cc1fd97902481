/*
 * Each value equals its baud rate, so casting to int gives the rate.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum ModbusBaudEnum
	{
		Baud4800 = 4800,
		Baud9600 = 9600,
		Baud19200 = 19200,
		Baud38400 = 38400
	}
}
