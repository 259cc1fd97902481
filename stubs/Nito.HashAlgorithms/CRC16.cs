// Stands for the Nito.HashAlgorithms package's CRC16 (not served by NuGet): its default
// CRC-16 (polynomial 0x8005 reflected = 0xA001, initial value 0, no final xor), hash as
// two bytes, least significant first.
using System.Security.Cryptography;

namespace Nito.HashAlgorithms
{
    public sealed class CRC16 : HashAlgorithm
    {
        private ushort _crc;

        public CRC16()
        {
            HashSizeValue = 16;
        }

        public override void Initialize()
        {
            _crc = 0;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                _crc ^= array[i];
                for (int bit = 0; bit < 8; bit++)
                    _crc = (ushort)((_crc & 1) != 0 ? (_crc >> 1) ^ 0xA001 : _crc >> 1);
            }
        }

        protected override byte[] HashFinal()
        {
            byte[] hash = { (byte)_crc, (byte)(_crc >> 8) };
            _crc = 0;
            return hash;
        }
    }
}
