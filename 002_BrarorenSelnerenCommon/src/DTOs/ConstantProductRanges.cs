namespace Braroren.Selneren.Common.DTOs
{
    /// <summary>
    /// Product range names are compared as exact strings, so the spacing and the plus sign matter.
    /// </summary>
    public static class ConstantProductRanges
    {
        /// <summary>
        /// MCCB H3+ product ranges constant value
        /// </summary>
        public const string ConstantProductRangeMccbH3 = "MCCB H3+";

        /// <summary>
        /// HW+ product ranges constant value
        /// </summary>
        public const string ConstantProductRangeHw = "HW+";
    }
}
