/*
 * Holds one changed setting: its type, the setting object, its actual value and a
 * display-converter flag.
 */
namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration
{
    public class SettingsConfigurationChangedEntry
    {
        public SettingsConfigurationTypeEnum SettingType { get; set; }
        public object Setting { get; set; }
        public object ActualValue { get; set; }
        public bool UseConverterToDisplay { get; set; }
    }
}
