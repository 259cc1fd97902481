namespace LibSolviZo.Models
{
    internal static class PtpConfig
    {
        /// <summary>
        /// Each wait timing is used only when its matching flag is true.
        /// </summary>
        public const bool TWRD_en = true;
        public const bool NWRD_en = true;
        public const bool DWAD_en = true;
        /// <summary>
        /// Transport wait exceeds network wait, which exceeds the acknowledgement delay.
        /// </summary>
        public const int TWRD = 200; // transport wait for response
        public const int NWRD = 20; // network wait for response
        public const int DWAD = 10; // Data Waiting for ACK Delay
    }
}
