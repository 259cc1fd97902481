namespace LibSolviZo.Models;

internal static class DataLinkLayerConfig
{
    // Data Link Layer Configuration
        public const int DH_size = 1;
        public const int DT_size = 2;
        /// <summary>
        /// CMD_Mask and ID_Mask split one header byte: top three bits are command, low five bits
        /// frame ID, so IDs range 0 to 31.
        /// </summary>
        public const int CMD_Mask = 0xE0; // Command Mask
        public const int ID_Mask = 0x1F; // Frame ID Mask
        /// <summary>
        /// A zero byte marks frame boundaries, so COBS encoding must remove every zero from the
        /// frame body.
        /// </summary>
        public const byte COBS_Delimiter = 0x00; // COBS (Consistent Overhead Byte Stuffing) Delimiter
        public const int frame_cnt = 0x00; // Initial frame count
        // ARQ variable
        /// <summary>
        /// DLK wait for ACK
        /// </summary>
        public const bool waiting_ack = false;
        /// <summary>
        /// Means the DLK waits that ID == ID_Waiting
        /// </summary>
        public const int waiting_for = 0x04;
        /// <summary>
        /// Data frame command
        /// </summary>
        /// <remarks>The base frame command for data transmission and detection of ACK</remarks>
        public const int CMD_Data = 0x20;
        /// <summary>
        /// No-data frame with ACK command
        /// </summary>
        /// <remarks>The base frame command for detection of ACK</remarks>
        public const int CMD_ACK = 0x80;
}
