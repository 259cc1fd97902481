/*
 * Plain holder pairing an alarm setting and an alarm type with two flags; ProductDto keeps these
 * in GroupAlarms.
 */
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.Common.DTOs
{
    public class GroupAlarm
    {
        public GroupAlarmSettingEnum Alarm { get; set; }
        public GroupAlarmTypeEnum Type { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsSelectedOcrValue { get; set; }
    }
}
