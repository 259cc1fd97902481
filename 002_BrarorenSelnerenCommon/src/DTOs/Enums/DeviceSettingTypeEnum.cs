/*
 * Protection setting kinds: LTD through N take implicit values 0–4, and explicit numbering 5–31
 * continues, so each name has its own value.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum DeviceSettingTypeEnum
	{
		LTD,
		STD,
		INST,
		GF,
		N,
		/// <summary>
		/// LongDelay (5), Long_Time_Delay (15), Long (20) and LongTimeDelay (22) are distinct
		/// values, so comparisons match only the exact member used.
		/// </summary>
		LongDelay = 5,
		ShortDelay = 6,
		Instantaneous = 7,
		Ground = 8,
		Other = 9,
		Lr_Protection = 10,
		Ls_protection = 11,
		Li_protection = 12,
		Gf_protection = 13,
		Product_Inst = 14,
		Long_Time_Delay = 15,
		Short_Time_Delay = 16,
		Instaneous = 17,
		Ground_Fault = 18,
		Neutral = 19,
		Long = 20,
		Short = 21,
		LongTimeDelay = 22,
		ShortTimeDelay = 23,
		Neutral_Protection = 24,
		LongProtectionSettings = 25,
		ShortCircuitProtectionSettings = 26,
		InstantaneousProtectionSettings = 27,
		GroundFaultModSettings = 28,
		NeutralFaultModSettings = 29,
		Process = 30,
		LongConnect = 31
	}
}
