/*
 * Each value equals its constant's name. Singular and plural forms such as Day and Days, or Year
 * and Years, are separate keys, and FindResource throws when no resource carries the key.
 */
namespace Braroren.Selneren.UI.Helpers
{
    /// <summary>
    /// Keys of language resource strings looked up with FindResource.
    /// </summary>
    public static class LocalizableStringKeys
    {
        public const string Day = "Day";
        public const string Days = "Days";
        public const string Month = "Month";
        public const string Months = "Months";
        public const string Year = "Year";
        public const string Years = "Years";
        public const string InShort = "InShort";
        public const string Or = "Or";
        public const string NotSpecified = "NotSpecified";
        public const string OperationCycles = "OperationCycles";
        public const string MaintenanceTypeOther = "MaintenanceTypeOther";
    }
}
