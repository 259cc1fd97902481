namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Values follow declaration order from zero, so PTA1 is the default value.
	/// </summary>
	public enum AlarmSettingEnum
	{
		PTA1,
		PTA2,
		DIP,
		SWELL,
		Hardware,
		Custom
	}
}
