/*
 * Carries one setting identifier and its type, with target and actual values as strings. Its
 * properties are plain auto-properties, so assigning them raises no change notification.
 */
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.DTOs
{
    public class MissmatchedSetting: NotifyPropertyChanged
    {
        public DeviceSettingEnum? Setting { get; set; }
        public DeviceSettingTypeEnum? SettingType { get; set; }

        public string TargetValue { get; set; }

        public string ActualValue { get; set; }

    }
}
