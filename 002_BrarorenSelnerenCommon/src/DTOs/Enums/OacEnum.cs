namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// DO1 is 0, so each member's value is its output number minus one.
	/// </summary>
	public enum OacEnum
	{
		DO1,
		DO2,
		DO3,
		DO4,
		DO5,
		Oac1 = 0,
		Oac2 = 1,
		Oac3 = 2,
		Oac4 = 3,
		Oac5 = 4
	}
}
