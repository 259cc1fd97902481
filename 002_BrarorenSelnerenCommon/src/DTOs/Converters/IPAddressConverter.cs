/*
 * Turns an IPv4 address string into its 32-bit value as a decimal, and back.
 */
using System;
using System.Linq;
using System.Net;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class IPAddressConverter
    {
        public static decimal ConvertToNumberRepresentation(string ipAddress)
        {
            if (String.IsNullOrEmpty(ipAddress))
            {
                throw new ArgumentNullException(nameof(ipAddress));
            }

            var encodedAddress = IPAddress.Parse(ipAddress).GetAddressBytes();

            // Address bytes arrive in network order. Reversing them on little-endian machines
            // makes ToUInt32 read the first byte as the highest, so bytes 1,2,3,4 give 16909060.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(encodedAddress);
            }

            return Convert.ToDecimal(BitConverter.ToUInt32(encodedAddress, 0));
        }

        public static string ConvertFromNumberRepresentation(decimal decimalIpAddress)
        {
            // A negative value, or one above 4294967295, throws OverflowException.
            return new IPAddress(BitConverter
                                    .GetBytes(Convert.ToUInt32(decimalIpAddress))
                                    .Reverse()
                                    .ToArray())
                                        .ToString();
        }
    }
}
