/*
 * Appends text lines to a .log file in the shared logs folder. The constructor only builds the
 * path and creates the folder if needed; Log writes nothing and returns false until Open is
 * called.
 */
using LibSolviZo.Interfaces;

using System;
using System.IO;

namespace Braroren.Selneren.Product
{
    public class Logger : ILogger, IDisposable
    {
        readonly private string _sLogFile;

        StreamWriter _sw;

        public Logger(string sFileName)
        {
            string sLogsFolder = Common.Utils.LogsFolder;
            if (!Directory.Exists(sLogsFolder))
            {
                Directory.CreateDirectory(sLogsFolder);
            }
            // For example, "app" becomes "app.log" inside the logs folder.
            _sLogFile = Path.Join(sLogsFolder, sFileName + ".log");
        }

        #region ILogger Members

        public bool Open()
        {
            // Appending keeps what earlier runs wrote to the file.
            _sw = new StreamWriter(_sLogFile, append: true);
            return true;
        }

        public bool Close()
        {
            if (_sw != null) _sw.Close();
            return true;
        }

        public bool Log(string data)
        {
            try
            {
                if (_sw != null)
                {
                    _sw.WriteLine(data);
                    // Flushing each line puts it in the file even if Close is never called.
                    _sw.Flush();
                    return true;
                }
                return false;
            }
            catch
            {
                // Any write failure is reported as false instead of being thrown.
                return false;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _sw?.Dispose();
        }

        #endregion
    }
}
