/*
 * Tracks one group alarm option against the value saved in the device DTO, and flags an edit when
 * the current selection differs from it.
 */
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.UI.DTOs
{
    public class GroupAlarmSetting : Helpers.NotifyPropertyChanged
    {
        bool isSelectedSavedValue;

        bool isSelected;

        bool isEnabled;
        public GroupAlarmSetting(Common.DTOs.GroupAlarm savedAlarmSetting)
        {
            this.Alarm = savedAlarmSetting.Alarm;
            this.Type = savedAlarmSetting.Type;
            this.IsAvailable = savedAlarmSetting.IsAvailable;
            // Setting the saved value also sets IsSelected, so a new instance starts unedited.
            // IsEnabled is not set here and starts false.
            this.IsSelectedSavedValue = savedAlarmSetting.IsSelectedOcrValue;
        }

        public GroupAlarmSettingEnum Alarm { get; set; }
        public GroupAlarmTypeEnum Type { get; set; }
        public bool IsAvailable { get; set; }

        public bool IsSelectedSavedValue
        {
            get { return isSelectedSavedValue; }
            set { this.isSelectedSavedValue = value; this.IsSelected = value; OnPropertyChanged(nameof(this.IsSelectedSavedValue)); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        /// <summary>
        /// Becomes true once IsSelected moves away from the saved value, and false again when it
        /// returns to it.
        /// </summary>
        public bool IsValueEdited { get { return this.IsSelectedSavedValue != this.IsSelected; } }
    }
}
