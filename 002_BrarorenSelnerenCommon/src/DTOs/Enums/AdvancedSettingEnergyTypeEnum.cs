/*
 * Advanced energy protection kinds: seven implicit members take 0–6, then explicit values 7–16
 * follow, so short names such as UV are separate values, not aliases.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum AdvancedSettingEnergyTypeEnum
	{
		UNDERVOLTAGE,
		OVERVOLTAGE,
		UNDERFREQUENCY,
		OVERFREQUENCY,
		IUNBALANCE,
		UUNBALANCE,
		REVERSEPOWER,
		UV = 7,
		IUNBA = 8,
		OF = 9,
		OV = 10,
		RP = 11,
		UF = 12,
		UNBA = 13,
		MediumDelay = 14,
		LongDelay = 15,
		LowDelay = 16
	}
}
