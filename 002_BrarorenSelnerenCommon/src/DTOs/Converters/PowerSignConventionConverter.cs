/*
 * Maps the network power sign convention between the one-character texts "+" and "-" and
 * NetworkPowerSignConventionEnum, reading the same fields in both directions.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class PowerSignConventionConverter
    {
        /// <summary>
        /// Each field is both the accepted input and the output text for its member.
        /// </summary>
        private static string NetworkPowerSignConvention_Positive = "+";

        private static string NetworkPowerSignConvention_Negative = "-";

        /// <summary>
        /// Only the exact strings match. A number such as +1 or -1 prints as "1" or "-1" and throws
        /// ArgumentOutOfRangeException, as does "+ ". Null input throws NullReferenceException.
        /// </summary>
        public static NetworkPowerSignConventionEnum ConvertToEnum(object networkPowerSignConvention)
        {
            if (networkPowerSignConvention.ToString() == NetworkPowerSignConvention_Positive)
            {
                return NetworkPowerSignConventionEnum.Positive;
            }
            else if (networkPowerSignConvention.ToString() == NetworkPowerSignConvention_Negative)
            {
                return NetworkPowerSignConventionEnum.Negative;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(networkPowerSignConvention));
            }
        }

        public static string ConvertToString(NetworkPowerSignConventionEnum networkPowerSignConvention)
        {
            switch (networkPowerSignConvention)
            {
                case NetworkPowerSignConventionEnum.Positive:
                    return NetworkPowerSignConvention_Positive;
                case NetworkPowerSignConventionEnum.Negative:
                    return NetworkPowerSignConvention_Negative;
                // Enum values other than Positive and Negative, such as a cast integer, throw with
                // the value attached.
                default:
                    throw new ArgumentOutOfRangeException(nameof(networkPowerSignConvention),
                        networkPowerSignConvention, null);
            }
        }
    }
}
