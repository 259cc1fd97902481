/*
 * Maps PTP command and error codes to display labels and checks whether an error code is defined.
 * Both lookup tables are rebuilt on every call and read with the indexer, so an unlisted code
 * throws KeyNotFoundException instead of returning a default label.
 */
namespace LibSolviZo.Models
{
    internal static class PtpLabels
    {
        public static bool CheckErrorCode(int iErrorCode)
        {
            try
            {
                // Enum.IsDefined throws when the int does not match the enum's underlying type;
                // the catch turns that case into false.
                return Enum.IsDefined(typeof(PtpError), iErrorCode);
            }
            catch { return false; }
        }

        public static string CmdName(int iCommand)
        {
            // The indexer-style initializer overwrites rather than throws if two enum members
            // share a value, so the later label wins.
            Dictionary<int, string> labels = new Dictionary<int, string>()
            {
                [((int)PtpCommand.CMD_CONNECT)]             =   "Connect",
                [((int)PtpCommand.CMD_ANSWER_TO_CONNECT)]   =   "Answer To Connect",
                [((int)PtpCommand.CMD_ECHO)]                =   "Echo",
                [((int)PtpCommand.CMD_ANSWER_TO_ECHO)]      =   "Answer To Echo",
                [((int)PtpCommand.CMD_DATA)]                =   "Data",
                [((int)PtpCommand.CMD_DISCONNECT)]          =   "Disconnect",
                [((int)PtpCommand.CMD_ACK)]                 =   "Network Ack",
                [((int)PtpCommand.CMD_NACK)]                =   "Network Nack",
                [((int)PtpCommand.CMD_TIMEOUT)]             =   "Timeout",
            };

            // NetworkInfo relies on this lookup for every nonzero command code; for example,
            // CMD_DATA returns "Data".
            return labels[iCommand];
        }

        public static string ErrorName(int iError)
        {
            // Built the same way as the command table, so a PtpError value not listed here throws
            // even if CheckErrorCode accepts it.
            Dictionary<int, string> labels = new Dictionary<int, string>()
            {
                [((int)PtpError.ERROR_UNKNOWN_DEST_PID)]        =   "Unknown Dest Pid",
                [((int)PtpError.ERROR_UNRECOGNIZED_COMMAND)]    =   "Unrecognized Command",
                [((int)PtpError.ERROR_BUFFER_OVERFLOW)]         =   "Buffer Overflow",
                [((int)PtpError.ERROR_INCOHERENT_PID)]          =   "Incoherent Pid",
                [((int)PtpError.ERROR_INCOMPATIBLE_BUF_SIZE)]   =   "Incompatible Buf Size",
                [((int)PtpError.ERROR_VERSION)]                 =   "Version Error",
                [((int)PtpError.ERROR_LINE_CONGESTED)]          =   "Line Congested",
                [((int)PtpError.ERROR_AUTH_NOT_SUPPORTED)]      =   "Auth Not Supported",
                [((int)PtpError.ERROR_CONNECTION_REFUSED)]      =   "Connection Refused",
                [((int)PtpError.ERROR_SEQUENCE)]                =   "Sequence Error"
            };

            return labels[iError];
        }
    }
}
