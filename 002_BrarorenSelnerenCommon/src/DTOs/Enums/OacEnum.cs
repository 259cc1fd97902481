/*
 * Oac1 to Oac5 alias DO1 to DO5, which take values 0 to 4.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum OacEnum
	{
		DO1,
		DO2,
		DO3,
		DO4,
		DO5,
		Oac1 = DO1,
		Oac2 = DO2,
		Oac3 = DO3,
		Oac4 = DO4,
		Oac5 = DO5
	}
}
