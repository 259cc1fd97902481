/*
 * Event categories; Undefined is 0, the default for an unassigned field.
 */
namespace Braroren.Selneren.UI.DTOs
{
    public enum EventType
    {
        Undefined,
        Alarm,
        Trip,
        Error,
        Operation,
        Diagnostic,
        Setting,
        ProductTest
    }
}
