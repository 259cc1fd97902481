/*
 * Turns a numeric BPIP error code into a label for messages.
 */
namespace LibSolviZo.Models
{
    internal static class ErrorManager
    {
        public static string Bpip_Error(long iError)
        {
            try
            {
                // The five known codes map to their names, and any other value gives "Error "
                // followed by the number; the catch returns "Invalid Error Code" only if the cast
                // itself throws.
                switch ((BPIP_Error)iError)
                {
                    case BPIP_Error.OK:
                        return "OK";
                    case BPIP_Error.INVALID:
                        return "INVALID";
                    case BPIP_Error.UNAVAILABLE:
                        return "UNAVAILABLE";
                    case BPIP_Error.PARAMETER:
                        return "PARAMETER";
                    case BPIP_Error.UNSUPPORTED:
                        return "UNSUPPORTED";
                    default:
                        return $"Error {iError}";
                }
            }
            catch { return "Invalid Error Code"; }
        }
    }
}
