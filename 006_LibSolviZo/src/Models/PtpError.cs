namespace LibSolviZo.Models;

internal enum PtpError
{
    /// <summary>
    /// Error replies all fall in 0xF1 to 0xFA, above every command value. Zero is a good ACK.
    /// </summary>
    PTP_ERROR_NONE = 0x00,
    ERROR_UNKNOWN_DEST_PID = 0xF1,
    ERROR_UNRECOGNIZED_COMMAND = 0xF2,
    ERROR_BUFFER_OVERFLOW = 0xF3,
    ERROR_INCOHERENT_PID = 0xF4,
    ERROR_INCOMPATIBLE_BUF_SIZE = 0xF5,
    ERROR_VERSION = 0xF6,
    ERROR_LINE_CONGESTED = 0xF7,
    ERROR_AUTH_NOT_SUPPORTED = 0xF8,
    ERROR_CONNECTION_REFUSED = 0xF9,
    ERROR_SEQUENCE = 0xFA
}
