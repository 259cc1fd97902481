namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Other is fixed at 4, so Commands is 5 and 3 has no member.
	/// </summary>
	public enum GroupAlarmTypeEnum
	{
		Trip,
		Custom,
		Advanced,
		Other = 4,
		Commands,
		AlarmsGeneral = 6,
		AlarmsClient = 7,
		AlarmsPowerIn = 8,
		AlarmsHeating = 9,
		AlarmsHeatingManitu = 10
	}
}
