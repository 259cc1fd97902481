/*
 * Derives a code of up to four digits from a serial number. Each character is XORed into a running
 * value, which is then multiplied by a fixed constant and cut to its low 32 bits. The final value
 * modulo 10000 is returned as text without leading zeros. Blank or whitespace-only input gives an
 * empty string.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Interfaces.Helpers;

namespace Braroren.Selneren.Common.Helpers
{
    public sealed class MasterHashGeneratorHelper : IMasterHashGeneratorHelper
    {
        private const ulong Polynomial = 0x104C11DB5;

        private const ulong Initial = 0x4B1D4B1D;

        private const ulong Multiplier = 10000;

        public string GenerateMasterHash(string serialNumber)
        {
            string hashCrc = string.Empty;
            if (!string.IsNullOrWhiteSpace(serialNumber))
            {
                ulong crcTable = Initial;

                for (int i = 0; i < serialNumber.Length; ++i)
                {
                    var caractere = serialNumber[i];
                    crcTable ^= caractere;
                    // The mask keeps the result within 32 bits, so the next step starts from a
                    // value below 2^32.
                    crcTable = (crcTable * Polynomial) & 0xFFFFFFFF;
                }

                // Example: a final value of 1234567 gives "4567", and 1000003 gives "3", with no
                // zero padding.
                hashCrc = (crcTable % Multiplier).ToString();
            }

            return hashCrc;
        }
    }
}
