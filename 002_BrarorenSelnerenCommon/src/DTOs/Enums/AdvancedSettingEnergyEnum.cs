namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Values follow declaration order from zero, so inserting or reordering members shifts every
	/// later value.
	/// </summary>
	public enum AdvancedSettingEnergyEnum
	{
		CONFIG,
		INHIBIT,
		VOLTAGE,
		PICKUP,
		DELAY
	}
}
