/*
 * Reset and erase actions: the first four take implicit values 0–3, and explicit values 4–7
 * continue without overlap.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum ConfigurationResetAndEraseOption
	{
		ResetOfMinMaxMeters,
		EraseHistory,
		ResetOfCounter,
		FactoryReset,
		EraseEventsHistory = 4,
		EraseAnimation = 5,
		EraseAnimationButton = 6,
		EraseResetCount = 7
	}
}
