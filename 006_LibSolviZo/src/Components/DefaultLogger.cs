/*
 * Logger that discards every message and always reports success.
 */
using LibSolviZo.Interfaces;

namespace LibSolviZo.Components
{
    public class DefaultLogger:ILogger
    {
        bool ILogger.Log(string data)
        {
            return true;
        }
    }
}
