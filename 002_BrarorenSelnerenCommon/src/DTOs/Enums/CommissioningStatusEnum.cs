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
		Partially = 5,
		NotCommissioned = 6,
		Yes = 7,
		YesSameSettings = 8,
		NotLastCommissioned = 9,
		LastCommissionedSuccess = 10,
		Commissioned = 11,
		PartiallyCommissioned = 12,
		Successful = 13,
		NotVerified = 14,
		Finalised = 15,
		Comissioned = 16,
		NoConnectionDevicesSettings = 17,
		Failed = 18,
		Pending = 19
	}
}
