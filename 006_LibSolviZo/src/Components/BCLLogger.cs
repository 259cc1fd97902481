/*
 * Builds one log line from the local time, module, operation, numeric level and message, and
 * passes it to the injected ILogger; with no logger the call does nothing.
 */
using LibSolviZo.Interfaces;
using LibSolviZo.Models;
using System;
using System.Globalization;

namespace LibSolviZo.Components
{
    public class BCLLogger
    {
        private readonly ILogger _Logger;
        private readonly LogLevel _logLevel;

        public BCLLogger(ILogger logger, LogLevel logLevel)
        {
            _Logger = logger;
            _logLevel = logLevel;
        }

        public void Log(LocalLogLevel iLogLevel ,string sModule, string sOperation, string message)
        {
            // Day-first timestamp with milliseconds, formatted with the invariant culture so
            // separators are the same on every machine.
            string l_Now = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if(_Logger != null)
                _Logger.Log($"{l_Now}-{sModule}|{sOperation}|{(int)iLogLevel}|{message}");
        }
    }
}
