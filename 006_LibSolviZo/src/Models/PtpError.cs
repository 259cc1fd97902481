namespace LibSolviZo.Models;

internal enum PtpError
{
    /// <summary>
    /// Error replies all fall in 0xF1 to 0xFA, above every command value.
    /// </summary>
    ERR_UNKNOWN_DEST_PID = 0xF1,
    ERR_UNRECOGNIZED_COMMAND = 0xF2,
    ERR_BUFFER_OVERFLOW = 0xF3,
    ERR_INCOHERENT_PID = 0xF4,
    ERR_INCOMPATIBLE_BUF_SIZE = 0xF5,
    ERR_VERSION_ERROR = 0xF6,
    ERR_LINE_CONGESTED = 0xF7,
    ERR_AUTH_NOT_SUPPORTED = 0xF8,
    ERR_CONNECTION_REFUSED = 0xF9,
    ERR_SEQUENCE_ERROR = 0xFA
}
