/*
 * Carries the state of one alarm for display: which alarm it is, whether it is active, its unit,
 * timestamp, notification strings and details, and an optional custom index that stays null when
 * unused.
 */
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.Common.DTOs
{
    public class ActiveAlarm
    {
        public AlarmEnum Alarm { get; set; }
        public bool IsActive { get; set; }
        public bool ShouldDisplayNotificationdata1 { get; set; }
        
        public string Unit { get; set; }
        public string Timestamp { get; set; }
        public string NotificationData1 { get; set; }
        public string NotificationData2 { get; set; }
        public string Details { get; set; }
        public int? CustomAlarmIndex { get; set; }
    }
}
