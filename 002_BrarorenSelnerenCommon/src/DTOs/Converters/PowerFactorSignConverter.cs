/*
 * Converts the power factor sign convention between the texts "IEC" and "IEEE" and
 * PowerFactorSignEnum, with both methods sharing the same two fields.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class PowerFactorSignConverter
    {
        private static string PowerFactorSign_IEC = "IEC";

        private static string PowerFactorSign_IEEE = "IEEE";

        /// <summary>
        /// Matching is ordinal and case-sensitive, so "iec" or "IEC " throws
        /// ArgumentOutOfRangeException. A null object throws NullReferenceException on ToString.
        /// </summary>
        public static PowerFactorSignEnum ConvertToEnum(object powerFactorSign)
        {
            if (powerFactorSign.ToString() == PowerFactorSign_IEC)
            {
                return PowerFactorSignEnum.IEC;
            }
            else if (powerFactorSign.ToString() == PowerFactorSign_IEEE)
            {
                return PowerFactorSignEnum.IEEE;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(powerFactorSign));
            }
        }

        public static string ConvertToString(PowerFactorSignEnum powerFactorSign)
        {
            // The case order differs from ConvertToEnum but does not change results; members other
            // than the two listed throw.
            switch (powerFactorSign)
            {
                case PowerFactorSignEnum.IEEE:
                    return PowerFactorSign_IEEE;
                case PowerFactorSignEnum.IEC:
                    return PowerFactorSign_IEC;
                default:
                    throw new ArgumentOutOfRangeException(nameof(powerFactorSign),
                        powerFactorSign, null);
            }
        }
    }
}
