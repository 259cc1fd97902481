namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Declaration order differs from numeric order, so go by the explicit values. Autotestalarm is
	/// 0 and is therefore the default.
	/// </summary>
	public enum GroupAlarmSettingEnum
	{
		Longtimedelaytrip = 16,
		Shorttimedelaytrip = 15,
		Instantaneoustrip = 14,
		Groundfaulttrip = 11,
		Instantaneousoverridetrip = 13,
		Makingcurrentreleasetrip = 12,
		Undervoltagetrip = 10,
		Overvoltagetrip = 9,
		Underfrequencytrip = 8,
		Overfrequencyprotectiontrip = 7,
		Reversepowerprotectiontrip = 6,
		Phasebalancevoltagetrip = 4,
		Phasebalancecurrenttrip = 5,
		Overheatingtrip = 3,
		Testtrip = 2,
		Autotesttrip = 1,
		/// <summary>
		/// Custom alarms count down, from Customalarm1 = 40 to Customalarm12 = 29.
		/// </summary>
		Customalarm1 = 40,
		Customalarm2 = 39,
		Customalarm3 = 38,
		Customalarm4 = 37,
		Customalarm5 = 36,
		Customalarm6 = 35,
		Customalarm7 = 34,
		Customalarm8 = 33,
		Customalarm9 = 32,
		Customalarm10 = 31,
		Customalarm11 = 30,
		Customalarm12 = 29,
		Undervoltagealarm = 48,
		Overvoltagealarm = 47,
		Underfrequencyalarm = 46,
		Overfrequencyalarm = 45,
		Reversepoweralarm = 44,
		Phasebalancecurrentalarm = 43,
		Phasebalancevoltagealarm = 42,
		Overheatingalarm = 41,
		Autotestalarm = 0,
		Prealarmformaintenance = 25,
		Lowbatteryalarm = 27,
		Overtemperaturealarm = 24,
		ExternalINconductorerror = 23,
		Bprotectionsettingoperation = 20,
		Advancedprotectioninhiedoperation = 19,
		ACBclosedoperation = 17,
		ACBopenedoperation = 18,
		Pretripalarm1 = 22,
		Pretripalarm2 = 21,
		Overloadalarm = 26,
		Nosourceselected = 49,
		Generalhighalarm = 28
	}
}
