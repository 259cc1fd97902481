/*
 * Test step names, numbered 0 to 7 in declaration order.
 */
namespace Braroren.Selneren.UI.DTOs
{
    public enum TestStepNameEnum
    {
        L1,
        L2,
        L3,
        GF,
        N,
        RtP,
        PF,
        EH
    }
}
