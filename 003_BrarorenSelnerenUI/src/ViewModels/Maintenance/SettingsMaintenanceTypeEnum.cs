/*
 * Maintenance settings categories; Prealarm is the only one, at value 0.
 */
namespace Braroren.Selneren.UI.ViewModels.Maintenance
{
    public enum SettingsMaintenanceTypeEnum
    {
        Prealarm
    }
}
