/*
 * Option keys for the prealarm settings, and the maintenance trip choices Disable and
 * ShortCircuitTripping.
 */
namespace Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings
{
    public enum PrealarmOptionEnum
    {
        Enable,
        Trigger1,
        Trigger2,
        Trigger3

    }
    public enum MaintenanceTripEnum
    {
        Disable,
        ShortCircuitTripping
    }
}
