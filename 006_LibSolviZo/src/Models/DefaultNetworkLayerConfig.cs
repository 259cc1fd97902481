namespace LibSolviZo.Models;

internal static  class DefaultNetworkLayerConfig
{
    // Network Layer Configuration
        public const int NH_size = 2;
        /// <summary>
        /// Version bytes are ordered major, minor, micro.
        /// </summary>
        public const byte major = 0x00; // Software version UINT8
        public const byte minor = 0x01; // Software version UINT8
        public const byte micro = 0x08; // Software version UINT8
        /// <summary>
        /// Value is 365 * 24 * 3600, the number of seconds in a non-leap year.
        /// </summary>
        public const int NWRD = 31536000; // Network wait for response default
}
