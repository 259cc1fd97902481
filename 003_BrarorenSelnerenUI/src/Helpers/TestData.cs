/*
 * Holds one test target with a duration and an integer progress value. Both start at zero and all
 * three can be set freely.
 */
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.UI.Helpers
{
    public class TestData
    {
        public TestTargetEnum TestTarget { get; set; }
        public double Duration { get; set; }
        public int ProgressValue { get; set; }

        public TestData(TestTargetEnum testTarget)
        {
            TestTarget = testTarget;
            Duration = 0;
            ProgressValue = 0;
        }
    }
}
