/*
 * Holds process-wide mutable selection state as static properties, so every reader and writer
 * shares one copy with no locking; each flag starts false.
 */
namespace Braroren.Selneren.Common.ConstantsProperties
{
    public static class TestingCurveChoices
    {
        public static bool GfSelected { get; set; }
        public static bool L1IsSelected { get; set; }
        public static bool L2IsSelected { get; set; }
        public static bool L3IsSelected { get; set; }
        public static bool NIsSelected { get; set; }
        public static bool StdSelected { get; set; }
        public static bool LtdSelected { get; set; }
        public static bool InstSelected { get; set; }
        public static bool ReadyToProtectSelected { get; set; }
        public static bool ProtectionFunctionSelected { get; set; }
        public static bool ElectronicHardwareSelected { get; set; }
        /// <summary>
        /// Starts at 6.0 as a decimal literal, unlike the flags.
        /// </summary>
        public static decimal Ir { get; set; } = 6.0m;
    }
}
