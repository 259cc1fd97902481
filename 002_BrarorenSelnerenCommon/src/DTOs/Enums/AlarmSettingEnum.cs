/*
 * Alarm setting entries: six implicit members take 0–5, then explicit values 6–13 follow, so no
 * member aliases another.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum AlarmSettingEnum
	{
		PTA1,
		PTA2,
		DIP,
		SWELL,
		Hardware,
		Custom,
		PreTripAlarm = 6,
		CustomAlarm_x = 7,
		PreTrip1AlarmSettings = 8,
		PreTrip2AlarmSettings = 9,
		DipSetting = 10,
		SwellSetting = 11,
		AutotestProtection = 12,
		CustomAlarmSetting = 13
	}
}
