/*
 * Two enums, each with Ir as its only member, at value 0.
 */
namespace Braroren.Selneren.UI.DTOs
{
    public enum TestingChoiceEnum
    {
        Ir
    }

    public enum TestingChoiceOptionEnum
    {
        Ir
    }
}
