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
		/// <summary>
		/// Section names of the product service: trips, custom alarms, advanced alarms, breaker
		/// operations and the rest.
		/// </summary>
		AlarmsGeneral = Trip,
		AlarmsClient = Custom,
		AlarmsPowerIn = Advanced,
		AlarmsHeating = Commands,
		AlarmsHeatingManitu = Other
	}
}
