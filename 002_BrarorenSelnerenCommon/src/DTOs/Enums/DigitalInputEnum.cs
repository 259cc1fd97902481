namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Invalid is -1, so RemoteReset is 0 and is the default value.
	/// </summary>
	public enum DigitalInputEnum
	{
		Invalid = -1,
		RemoteReset,
		Tariff,
		Inhibit,
		DualSettings,
		NoDigitalInput = Invalid,
		I4_I10_IP67 = 4,
		None = Invalid,
		DualSetting = DualSettings,
		Inhibition = Inhibit,
		GroundFaultReset = 5
	}
}
