namespace Braroren.Selneren.UI.DTOs
{
    /// <summary>
    /// Setting types of the maintenance page, by name: an edited maintenance setting carries the
    /// name as its type text, which the save validator switches on.
    /// </summary>
    public enum VMaintenanceSettingType
    {
        Prealarms
    }

    /// <summary>
    /// Pages that open the save-alarm-settings warning, by name: the warning's option text.
    /// </summary>
    public enum VSettingsBasicAlarmType
    {
        Maintenance
    }
}
