/*
 * Static holders for two observable collections of DeviceSettingEnergy items, one per saved
 * profile. Both are null until something assigns them.
 */
using Braroren.Selneren.UI.DTOs;
using System.Collections.ObjectModel;

namespace Braroren.Selneren.UI.Constants
{
    public static class SettingsConstants
    {
        public static ObservableCollection<DeviceSettingEnergy> SavedSettingsProfileA { get; set; }
        public static ObservableCollection<DeviceSettingEnergy> SavedSettingsProfileB { get; set; }
    }
}
