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
		None = Invalid,
		/// <summary>
		/// Not an assignment this device offers (the converters have no text for it), so it shares
		/// Invalid and, like None, is never offered as an option.
		/// </summary>
		GroundFaultReset = Invalid
	}
}
