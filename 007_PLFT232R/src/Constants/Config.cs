/*
 * Holds the serial defaults and constant codes that FT232R uses for timeouts, data bits, parity,
 * stop bits and device matching.
 */
namespace PLFT232R.Constants
{
    public static class Config
    {
        /// <summary>
        /// Given in seconds and used when the read timeout is null, so it becomes 180 ms once
        /// converted by computeTimeout.
        /// </summary>
        public const double DEFAULT_READ_TIMEOUT = 0.18;

        //Read
        public const double TIMEOUT = 0.5; // 0.5
        public const double WRITE_TIMEOUT = 0.5; // 0.5
        //Default Baudrate = 115200
        public const uint DEFAULT_BAUDRATE = 115200; // FLEX: default to 115200. 
        /// <summary>
        /// These are the only bytesize values FT232R recognises; it maps any other value to eight
        /// bits.
        /// </summary>
        public const int EIGHTBITS = 8;
        public const int SEVENBITS = 7;

        //Parity
        public const byte PARITY_NONE = 0;

        //Stopbits
        public const byte STOPBITS_ONE = 0;
        public const byte STOPBITS_TWO = 2;

        //Device description
        public const string DEVICE_DESCRIPTION = "H3+ MIP to USB cable adaptor";




    }
}
