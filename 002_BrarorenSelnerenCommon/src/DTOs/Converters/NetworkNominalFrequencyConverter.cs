/*
 * Maps nominal network frequencies between the texts "50" and "60" and
 * NetworkNominalFrequencyEnum. One field per value is used in both directions, so a round trip
 * returns the same member.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class NetworkNominalFrequencyConverter
    {
        private static string NetworkNominalFrequency_50 = "50";

        private static string NetworkNominalFrequency_60 = "60";

        /// <summary>
        /// Input is compared through ToString, so an int 50 or the string "50" gives Frec_50. A
        /// decimal 50.0m prints as "50.0" and throws, as does "50 Hz". A null object throws
        /// NullReferenceException.
        /// </summary>
        public static NetworkNominalFrequencyEnum ConvertToEnum(object networkNominalFrequency)
        {
            if (networkNominalFrequency.ToString() == NetworkNominalFrequency_50)
            {
                return NetworkNominalFrequencyEnum.Frec_50;
            }
            else if (networkNominalFrequency.ToString() == NetworkNominalFrequency_60)
            {
                return NetworkNominalFrequencyEnum.Frec_60;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(networkNominalFrequency));
            }
        }

        public static string ConvertToString(NetworkNominalFrequencyEnum networkNominalFrequency)
        {
            switch (networkNominalFrequency)
            {
                case NetworkNominalFrequencyEnum.Frec_50:
                    return NetworkNominalFrequency_50;
                case NetworkNominalFrequencyEnum.Frec_60:
                    return NetworkNominalFrequency_60;
                // Any other value, such as an integer cast to the enum, throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(networkNominalFrequency),
                        networkNominalFrequency, null);
            }
        }
    }
}
