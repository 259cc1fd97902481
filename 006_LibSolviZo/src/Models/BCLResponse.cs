/*
 * Carries the outcome of each API call: the parameterless constructor means success, and the other
 * sets Success to false with a code and a message.
 */
namespace LibSolviZo.Models
{
    public class BCLResponse
    {
        public bool Success { get; set; }
        public BCLError Error { get; set; }
        public object Value { get; set; }

        public BCLResponse()
        {
            // Error is allocated even on success, so callers must test Success rather than
            // checking Error for null.
            Error = new BCLError();
            Success = true;
        }

        public BCLResponse(ErrorCode iCode, string sMessage)
        {
            Error = new BCLError();
            Success = false;
            Error.Code = iCode;
            Error.Message = sMessage;
        }
    }
}
