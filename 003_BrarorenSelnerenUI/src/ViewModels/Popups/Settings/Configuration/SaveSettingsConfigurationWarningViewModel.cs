/*
 * Warning popup for the configuration settings page. It binds the generic warning to
 * SettingsConfigurationEnergyViewModel's changed entries and shows
 * SettingConfigurationChangedViewModel during the five-second save delay. The constructor passes
 * the window, page, save action and cancel action to the base unchanged.
 */
using Braroren.Selneren.UI.ViewModels.Settings.Configuration;
using System;

namespace Braroren.Selneren.UI.ViewModels.Popups.Settings.Configuration
{
    public class SaveSettingsConfigurationWarningViewModel : GenericWarningViewModel<SettingsConfigurationEnergyViewModel, SettingsConfigurationChangedEntry, SettingConfigurationChangedViewModel>
    {
        public SaveSettingsConfigurationWarningViewModel(MainWindowViewModel mainWindowViewModel, SettingsConfigurationEnergyViewModel settingsConfigurationViewModel, Action saveDeviceSettings, Action cancelAction) : base(mainWindowViewModel, settingsConfigurationViewModel, saveDeviceSettings, cancelAction)
        {
        }

        /// <summary>
        /// Replaces the base names, which would otherwise be the type parameter's name.
        /// </summary>
        public override string Name => nameof(SaveSettingsConfigurationWarningViewModel);
        public override string Title => nameof(SaveSettingsConfigurationWarningViewModel);
    }
}
