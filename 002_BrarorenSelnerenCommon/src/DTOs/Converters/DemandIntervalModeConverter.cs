/*
 * Translates demand interval modes between three fixed texts and DemandIntervalModeEnum.
 * ConvertToEnum matches the ToString result of an object against the fields in turn, and
 * ConvertToString switches on the member. Both read the same fields, so a round trip returns the
 * starting value. Unknown input in either direction throws ArgumentOutOfRangeException.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class DemandIntervalModeConverter
    {
        /// <summary>
        /// The text includes the word "screen", so a bare "Fixed window" does not match and throws.
        /// </summary>
        private static string DemandIntervalMode_FixWindow = "Fixed window screen";

        private static string DemandIntervalMode_SlidingWindow = "Sliding window";

        private static string DemandIntervalMode_BusSynchronisation = "Bus";

        /// <summary>
        /// Each branch calls ToString again and compares ordinally. A null object throws
        /// NullReferenceException on the first comparison.
        /// </summary>
        public static DemandIntervalModeEnum ConvertToEnum(object demandIntervalMode)
        {
            if (demandIntervalMode.ToString() == DemandIntervalMode_FixWindow)
            {
                return DemandIntervalModeEnum.FixWindow;
            }
            else if (demandIntervalMode.ToString() == DemandIntervalMode_SlidingWindow)
            {
                return DemandIntervalModeEnum.SlidingWindow;
            }
            else if (demandIntervalMode.ToString() == DemandIntervalMode_BusSynchronisation)
            {
                return DemandIntervalModeEnum.BusSynchronisation;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(demandIntervalMode));
            }
        }

        public static string ConvertToString(DemandIntervalModeEnum demandIntervalMode)
        {
            switch (demandIntervalMode)
            {
                case DemandIntervalModeEnum.FixWindow:
                    return DemandIntervalMode_FixWindow;
                case DemandIntervalModeEnum.SlidingWindow:
                    return DemandIntervalMode_SlidingWindow;
                case DemandIntervalModeEnum.BusSynchronisation:
                    return DemandIntervalMode_BusSynchronisation;
                // Reached by integers cast to the enum that name no member; the value is included
                // in the exception.
                default:
                    throw new ArgumentOutOfRangeException(nameof(demandIntervalMode),
                        demandIntervalMode, null);
            }
        }
    }
}
