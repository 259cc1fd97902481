/*
 * Maps a calculation convention between its text form and CalculationConventionEnum in both
 * directions. Both methods read one shared pair of static strings, so each text converts back to
 * the member that produced it. ConvertToEnum compares the ToString result of any object against
 * those strings, and ConvertToString is the reverse lookup. Both throw ArgumentOutOfRangeException
 * for anything outside the two known values.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class CalculationConventionConverter
    {
        private static string CalculationConvention_Vector = "Vector";

        private static string CalculationConvention_Arithmetic = "Arithmetic";

        /// <summary>
        /// The comparison is exact and case-sensitive, so "vector" or " Vector" throws. A null
        /// argument fails with NullReferenceException on ToString before any check.
        /// </summary>
        public static CalculationConventionEnum ConvertToEnum(object calculationConvention)
        {
            if (calculationConvention.ToString() == CalculationConvention_Arithmetic)
            {
                return CalculationConventionEnum.Arithmetic;
            }
            else if (calculationConvention.ToString() == CalculationConvention_Vector)
            {
                return CalculationConventionEnum.Vector;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(calculationConvention));
            }
        }

        public static string ConvertToString(CalculationConventionEnum calculationConvention)
        {
            switch (calculationConvention)
            {
                case CalculationConventionEnum.Arithmetic:
                    return CalculationConvention_Arithmetic;
                case CalculationConventionEnum.Vector:
                    return CalculationConvention_Vector;
                default:
                    throw new ArgumentOutOfRangeException(nameof(calculationConvention),
                        calculationConvention, null);
            }
        }
    }
}
