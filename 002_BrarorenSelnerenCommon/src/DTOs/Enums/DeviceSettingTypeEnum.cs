namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// LTD is 0 and is the default value.
	/// </summary>
	public enum DeviceSettingTypeEnum
	{
		LTD,
		STD,
		INST,
		GF,
		N
	}
}
