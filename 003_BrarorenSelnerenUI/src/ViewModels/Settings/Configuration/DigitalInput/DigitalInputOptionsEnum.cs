/*
 * Digital input options; Assignment is the only member.
 */
namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.DigitalInput
{
    public enum DigitalInputOptionsEnum
    {
        Assignment
    }
}
