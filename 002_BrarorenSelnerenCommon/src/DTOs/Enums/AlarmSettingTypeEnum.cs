namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Values follow declaration order from zero, so reordering changes the numbers.
	/// </summary>
	public enum AlarmSettingTypeEnum
	{
		Prealarms,
		DipAndSwell,
		Hardware,
		CustomAlarmSetting,
		GroupAlarm
	}
}
