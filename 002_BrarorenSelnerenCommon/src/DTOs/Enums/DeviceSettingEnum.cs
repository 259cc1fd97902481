namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// NEUTRALPROTECTION is 18, so 19 has no member. IRINFO is fixed at 20, and IRMAX to IRIN take
	/// 21 to 24.
	/// </summary>
	public enum DeviceSettingEnum
	{
		IR,
		IR1,
		IR2,
		TR,
		ISD,
		TSD,
		II,
		IN,
		IG,
		TG,
		ZSISTD,
		ZSIG,
		LCURVE,
		SHORTPROTECTION,
		I2TSHORT,
		INSTANTANEOUSPROTECTION,
		GROUNDPROTECTION,
		I2TGROUND,
		NEUTRALPROTECTION,
		IRINFO = 20,
		IRMAX,
		IGFIXED,
		TGFIXED,
		IRIN
	}
}
