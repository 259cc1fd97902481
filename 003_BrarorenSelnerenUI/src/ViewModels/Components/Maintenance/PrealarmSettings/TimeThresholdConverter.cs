/*
 * Converts a second count to whole years plus leftover whole months, and back, using a 365-day
 * year and a month of one twelfth of that; every division truncates.
 */
namespace Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings
{
    public static class TimeThresholdConverter
    {
        private const int SecondsPerYear = 31536000;
        private const int SecondsPerMonth = 2628000;
        public static readonly int MaxYearsAvailable = 11;

        public static int GetYearsFromSeconds(decimal seconds)
        {
            return (int) (seconds / SecondsPerYear);
        }

        /// <summary>
        /// Example: 40,000,000 s gives 1 year, leaves 8,464,000 s, and yields 3 months;
        /// GetSeconds(1, 3) returns 39,420,000.
        /// </summary>
        public static int GetMonthsFromSeconds(decimal seconds)
        {
            int years = (int) (seconds / SecondsPerYear);
            seconds -= years * SecondsPerYear;

            return (int) (seconds / SecondsPerMonth);
        }

        public static decimal GetSeconds(int years, int months)
        {
            return years * SecondsPerYear + months * SecondsPerMonth;
        }
    }
}
