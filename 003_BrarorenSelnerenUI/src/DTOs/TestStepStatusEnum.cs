/*
 * Test step states; NotStarted is 0, the default for a new step.
 */
namespace Braroren.Selneren.UI.DTOs
{
    public enum TestStepStatusEnum
    {
        NotStarted,
        InProgress,
        Success,
        Error
    }
}
