namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Entries ending in Failed sit after the reset options. Adding an option in the middle
	/// renumbers those entries.
	/// </summary>
	public enum ResetPasswordOption
	{
		TripUnitPassword,
		PanelDisplayPassword,
		CommModuleTCPLevel1Password,
		CommModuleTCPLevel2Password,
		TCPHttpsWebserverPassword,
		PasswordSystemLevel1,
		PasswordSystemLevel2,
		TripUnitPasswordFailed,
		PanelDisplayPasswordFailed,
		TCPHttpsWebserverPasswordFailed
	}
}
