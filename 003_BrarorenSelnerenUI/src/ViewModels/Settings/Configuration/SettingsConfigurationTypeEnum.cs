/*
 * Settings configuration categories, from Measurement at 0 to Oac at 5.
 */
namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration
{
    public enum SettingsConfigurationTypeEnum
    {
        Measurement,
        Network,
        Modbus,
        Communication,
        DigitalInput,
        Oac
    }
}
