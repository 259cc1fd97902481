namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// The first three words of each name give the alarm family: pre-trip, custom, dip/swell or
	/// hardware.
	/// </summary>
	public enum AlarmSettingValueEnum
	{
		PreTripAlarmPickupThreshold,
		PreTripAlarmPickupTimedelay,
		PreTripAlarm2PickupThreshold,
		PreTripAlarm2PickupTimedelay,
		CustomAlarmType,
		CustomAlarmOption1,
		CustomAlarmOption2,
		CustomAlarmPickupValue,
		CustomAlarmPickupDelay,
		CustomAlarmDropoutDelay,
		CustomAlarmDropoutValue,
		DipFactor,
		SwellFactor,
		HardwareMode
	}
}
