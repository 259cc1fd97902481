namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Values follow declaration order from zero, so ResetOfMinMaxMeters is the default.
	/// </summary>
	public enum ConfigurationResetAndEraseOption
	{
		ResetOfMinMaxMeters,
		EraseHistory,
		ResetOfCounter,
		FactoryReset,
		EraseEventsHistory = 4,
		EventsRestored = 5,
		Reset = 6,
		CountersReset = 7,
		Erase = 8,
		ResetMinMaxMeters = 9,
		ResetCommand = 10,
		EraseAnimation = 11,
		EraseAnimationButton = 12,
		EraseResetCount = 13
	}
}
