/*
 * Defines the error payload carried in responses and the exception that the API turns into failed
 * responses.
 */
namespace LibSolviZo.Models
{
    public class BCLError
    {
        public string Message { get; set; }
        public ErrorCode Code { get; set; }
    }

    public class BCLException : Exception
    {
        public ErrorCode Error { get; set; }

        /// <summary>
        /// Without an explicit code, the error is USE_ERROR.
        /// </summary>
        public BCLException(string sMessage) : base(sMessage)
        {
            Error = ErrorCode.USE_ERROR;
        }
        public BCLException(ErrorCode error, string sMessage) : base(sMessage)
        {
            Error = error;
        }
    }
}
