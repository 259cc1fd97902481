/*
 * Network settings; NominalVoltage is pinned to 0 and the rest follow as 1 to 3.
 */
namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.Network
{
    public enum NetworkSettingEnum
    {
        NominalVoltage = 0,
        NominalFrequency,
        PnSetting,
        PowerSignConvention
    }
}
