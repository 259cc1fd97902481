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
		NOTFINISHED
	}
}
