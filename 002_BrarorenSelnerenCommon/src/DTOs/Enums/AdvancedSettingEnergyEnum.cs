/*
 * Advanced energy setting fields: five implicit members take 0–4, then explicit values 5–13
 * follow, so every name has its own value.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum AdvancedSettingEnergyEnum
	{
		CONFIG,
		INHIBIT,
		VOLTAGE,
		PICKUP,
		DELAY,
		UOVMonitoredVoltage = 5,
		Enable = 6,
		Inhibitable = 7,
		RMSPickup = 8,
		TimeDelay = 9,
		HzPickup = 10,
		PercentPickup = 11,
		Factor = 12,
		LS2 = 13
	}
}
