/*
 * Plain holder for one entry of ProductDto.OacSettings: an enum type, an alarm-setting source and
 * two text settings.
 */
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.Common.DTOs
{
    public class OacSetting
    {
        public OacEnum OacType { get; set; }

        public GroupAlarmSettingEnum SignalSource { get; set; }

        public string ContactBehaviour { get; set; }

        public string PulseDuration { get; set; }
    }
}
