/*
 * Defines five frame-size strings; P4Lite holds "P4 lite", so a prefix test for "P4" matches both
 * P4 values.
 */
namespace Braroren.Selneren.Common.DTOs
{
    /// <summary>
    /// Frame sizes
    /// </summary>
    public static class ConstantFrameSize
    {
        public const string P1 = "P1";
        public const string P2 = "P2";
        public const string P3 = "P3";
        public const string P4 = "P4";
        public const string P4Lite = "P4 lite";
    }
}
