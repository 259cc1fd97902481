/*
 * Plain holder for one entry of ProductDto.OacSignalSources; CanContactBehaviourBeLatching starts
 * true, and the other two flags start false.
 */
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.Common.DTOs
{
    public class OacSignalSource
    {
        public GroupAlarmSettingEnum Alarm { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsContactBehaviourLatching { get; set; }
        public bool CanContactBehaviourBeLatching { get; set; } = true;
    }
}
