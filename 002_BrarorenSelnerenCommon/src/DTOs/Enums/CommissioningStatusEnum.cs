namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// OK is 0, so default(CommissioningStatusEnum) reads as OK, not NOTSTARTED.
	/// </summary>
	public enum CommissioningStatusEnum
	{
		OK,
		KO,
		NOTSTARTED,
		OKWITHOUTCONNECTION,
		NOTFINISHED,
		// The pages name the same five states in their own words: the settings and completed
		// pages write OK, the pages without a connection OKWITHOUTCONNECTION, the failed test and
		// trip pages KO, and the project, enclosure and report count OK and OKWITHOUTCONNECTION
		// as commissioned.
		Partially = OK,
		NotCommissioned = OKWITHOUTCONNECTION,
		Yes = OK,
		YesSameSettings = OKWITHOUTCONNECTION,
		NotLastCommissioned = KO,
		LastCommissionedSuccess = OK,
		Commissioned = OK,
		PartiallyCommissioned = OKWITHOUTCONNECTION,
		Successful = OKWITHOUTCONNECTION,
		NotVerified = KO,
		Finalised = OK,
		Comissioned = OKWITHOUTCONNECTION,
		NoConnectionDevicesSettings = OKWITHOUTCONNECTION,
		Failed = KO,
		Pending = NOTSTARTED
	}
}
