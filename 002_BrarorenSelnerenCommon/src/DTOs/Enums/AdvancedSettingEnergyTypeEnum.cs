namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Values follow declaration order from zero, so reordering changes the stored numbers.
	/// </summary>
	public enum AdvancedSettingEnergyTypeEnum
	{
		UNDERVOLTAGE,
		OVERVOLTAGE,
		UNDERFREQUENCY,
		OVERFREQUENCY,
		IUNBALANCE,
		UUNBALANCE,
		REVERSEPOWER
	}
}
