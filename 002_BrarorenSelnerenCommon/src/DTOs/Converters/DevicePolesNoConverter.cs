/*
 * Converts a device pole count between the texts "3" and "4" and DevicePolesNoEnum, with both
 * directions reading the same two fields.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class DevicePolesNoConverter
    {
        private static string DevicePolesNoEnum_ThreePoles = "3";

        private static string DevicePolesNoEnum_FourPoles = "4";

        /// <summary>
        /// Matching uses ToString, so the string "3", an int 3 or a double 3.0 (which prints as
        /// "3") all map to ThreePoles. A decimal 3.0m prints as "3.0" and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DevicePolesNoEnum ConvertToEnum(object powerFactorSign)
        {
            if (powerFactorSign.ToString() == DevicePolesNoEnum_ThreePoles)
            {
                return DevicePolesNoEnum.ThreePoles;
            }
            else if (powerFactorSign.ToString() == DevicePolesNoEnum_FourPoles)
            {
                return DevicePolesNoEnum.FourPoles;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(powerFactorSign));
            }
        }

        public static string ConvertToString(DevicePolesNoEnum powerFactorSign)
        {
            switch (powerFactorSign)
            {
                case DevicePolesNoEnum.ThreePoles:
                    return DevicePolesNoEnum_ThreePoles;
                case DevicePolesNoEnum.FourPoles:
                    return DevicePolesNoEnum_FourPoles;
                // Any value other than the two listed members throws, with the value attached.
                default:
                    throw new ArgumentOutOfRangeException(nameof(powerFactorSign),
                        powerFactorSign, null);
            }
        }
    }
}
