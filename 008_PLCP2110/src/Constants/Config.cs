namespace PLCP2110.Constants
{
    public static class Config
    {
        /// <summary>
        /// Seconds. Used when the constructor gets no read timeout, as in PLFT232R.
        /// </summary>
        public const double DEFAULT_READ_TIMEOUT = 0.18;

        //USB ids of the CP2110 HID-to-UART bridge
        public const int VENDOR_ID = 0x10C4;
        public const int PRODUCT_ID = 0xEA80;

        public const int EIGHTBITS = 8;
        public const int SEVENBITS = 7;

        //Parity
        public const byte PARITY_NONE = 0;

        //Stopbits
        public const byte STOPBITS_ONE = 0;
        public const byte STOPBITS_TWO = 2;

        //Feature reports. Interrupt reports 0x01..0x3F carry that many UART data bytes.
        public const byte REPORT_UART_ENABLE = 0x41;
        public const byte REPORT_PURGE_FIFOS = 0x43;
        public const byte REPORT_UART_CONFIG = 0x50;
        public const int MAX_DATA_PER_REPORT = 0x3F;

        //Purge FIFOs payload: transmit (0x01) and receive (0x02)
        public const byte PURGE_TX_RX = 0x03;
    }
}
