/*
 * Alarm subtypes; with no explicit values, NormalAlarm is 0 and TripAlarm is 4.
 */
namespace Braroren.Selneren.UI.DTOs
{
    public enum EventSubTypeEnum
    {
        NormalAlarm,
        LowBatteryAlarm,
        PreTripAlarm,
        MaintenancePreAlarm,
        TripAlarm
    }
}
