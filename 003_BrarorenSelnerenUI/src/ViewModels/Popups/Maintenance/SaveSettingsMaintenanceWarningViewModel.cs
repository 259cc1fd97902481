/*
 * Warning popup for the maintenance settings page. It binds the generic warning to
 * SettingsMaintenanceEnergyViewModel's changed entries and shows
 * SettingMaintenanceChangedViewModel while the save runs. The constructor only forwards the
 * window, page, save action and cancel action.
 */
using Braroren.Selneren.UI.ViewModels.Maintenance;
using System;

namespace Braroren.Selneren.UI.ViewModels.Popups.Maintenance
{
    public class SaveSettingsMaintenanceWarningViewModel:GenericWarningViewModel<SettingsMaintenanceEnergyViewModel, SettingsMaintenanceChangedEntry, SettingMaintenanceChangedViewModel>
    {
        public SaveSettingsMaintenanceWarningViewModel(MainWindowViewModel mainWindowViewModel, SettingsMaintenanceEnergyViewModel settingsConfigurationViewModel, Action saveDeviceSettings, Action cancelAction) : 
            base(mainWindowViewModel,settingsConfigurationViewModel, saveDeviceSettings, cancelAction)
        {

        }

        /// <summary>
        /// Overrides the base names, which would otherwise be the type parameter's name.
        /// </summary>
        public override string Name => nameof(SaveSettingsMaintenanceWarningViewModel);
        public override string Title => nameof(SaveSettingsMaintenanceWarningViewModel);
    }
}
