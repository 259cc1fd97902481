/*
 * Alarm setting groups: five implicit members take 0–4, then explicit values 5–11 follow, so each
 * member has a distinct value.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum AlarmSettingTypeEnum
	{
		Prealarms,
		DipAndSwell,
		Hardware,
		CustomAlarmSetting,
		GroupAlarm,
		Static = 5,
		CustomAlarm = 6,
		Alert = 7,
		GeneralHighAlarmSettings = 8,
		CustomAlarmSettings = 9,
		DipSwell = 10,
		General = 11
	}
}
