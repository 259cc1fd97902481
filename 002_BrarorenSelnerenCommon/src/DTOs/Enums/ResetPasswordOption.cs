/*
 * Password reset targets and their outcome codes: the first ten members take implicit values 0–9,
 * and explicit values from 10 continue that sequence.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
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
		TCPHttpsWebserverPasswordFailed,
		CommunicationLevel1Password = 10,
		CommunicationLevel2Password = 11,
		DisplayPassword = 12,
		SuccesfullyPassword = 13,
		SuccesfullyCode = 14,
		ErrorCode = 15,
		ErrorPassword = 16,
		Error = 17,
		CommLevel1Password = 18,
		CommLevel2Password = 19,
		SystemLevel1Code = 20,
		SystemLevel2Code = 21,
		/// <summary>
		/// Values jump from 21 to 23 here; no member has value 22, so casting 22 gives an unnamed
		/// value.
		/// </summary>
		FactoryDefaultError = 23,
		FactoryDefaultPanelDisplayPasswordError = 24,
		FactoryDefaultWebserverPasswordError = 25
	}
}
