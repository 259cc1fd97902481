/*
 * Exposes one entry point that forwards connection, configuration, echo, data read/write and
 * command requests to a single Communicator created with the object, and turns each result into a
 * BCLResponse. Init must be called first: it builds the logger, checks the physical link and
 * dictionary path, and hands them to the Communicator. Every other method delegates one call. A
 * BCLException from the Communicator becomes a failed response carrying its error code and
 * message, while any other exception is rethrown to the caller. A null result from a data or
 * command call is reported as a failed response rather than as an exception.
 */
using LibSolviZo.Components;
using LibSolviZo.Interfaces;
using LibSolviZo.Models;
using Newtonsoft.Json;

namespace LibSolviZo
{
    /// <summary>
    /// Main BCL API
    /// 
    /// The API provides a simple set of functions.
    /// * PATH : 
    /// GetIndexedData
    /// GetData
    /// SetData
    /// 
    /// * COMMAND :
    /// SendCommand
    /// 
    /// * FINAL APPLICATION COMMAND (as a shortcut):
    /// Echo
    /// 
    /// * CONNECTION :
    /// Connect
    /// Disconnect
    /// </summary>
    /// Include all communication features and architecture in order to use the physical link
    public class BCL_API
    {
        /// <summary>
        /// Created once in the constructor and shared by every call, so all requests go through the
        /// link and logger that Init handed to it.
        /// </summary>
        private readonly Communicator _Communicator;

        public BCL_API()
        {
            _Communicator = new Communicator();
        }

        public BCLResponse Init(IPhysicalLink pLink, ILogger pLogger, LogLevel? logLevel, string pDictionaryPath, string pRefinementPath)
        {
            // Without a caller-supplied level, the logger runs at INFORMATION.
            LogLevel lLevel = LogLevel.INFORMATION;
            if (logLevel != null)
                lLevel = (LogLevel)logLevel;

            // The logger is built before any argument check so that the validation failures below
            // can be logged; with no caller logger, a DefaultLogger receives the messages.
            BCLLogger lBclLogger;
            if (pLogger != null)
                lBclLogger = new BCLLogger(pLogger, lLevel);
            else
                lBclLogger = new BCLLogger(new DefaultLogger(), lLevel);

            // A missing link is rejected with USE_ERROR before the Communicator is touched; the
            // refinement path is not checked and may reach the Communicator as null or empty.
            if (pLink == null)
            {
                lBclLogger.Log(LocalLogLevel.Level0, "BCL", "Init", "Physical Link cannot be null");
                return new BCLResponse(ErrorCode.USE_ERROR, "Physical Link cannot be null");
            }

            // A zero-length path fails here just as a null one does.
            if (pDictionaryPath == null || pDictionaryPath.Length == 0)
            {
                lBclLogger.Log(LocalLogLevel.Level0, "BCL", "Init", "Dictionary file cannot be null or empty");
                return new BCLResponse(ErrorCode.USE_ERROR, "Dictionary file cannot be null or empty");
            }

            return _Communicator.Init(pLink, lBclLogger, pDictionaryPath, pRefinementPath);
        }

        public BCLResponse Connect()
        {
            try
            {
                // The Communicator's boolean becomes Success directly; a thrown BCLException
                // instead yields a failed response with its own code.
                return new BCLResponse() { Success = _Communicator.Connect() };
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        public BCLResponse Disconnect()
        {
            try
            {
                return new BCLResponse() { Success = _Communicator.Disconnect() };
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        public BCLResponse IsConnected()
        {
            try
            {
                // Success stays true even when not connected, because the connection state is
                // carried in Value as a boolean; callers must read Value, not Success.
                if (_Communicator.IsConnected()) return new BCLResponse() { Value = true };
                return new BCLResponse() { Value = false };
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        public BCLResponse Configure(Dictionary<string, object> pParams)
        {
            try
            {
                // A false result yields Success false with an Error that has no message and the
                // default code.
                if (_Communicator.Configure(pParams)) return new BCLResponse();
                return new BCLResponse() { Success = false };

            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        public BCLResponse Echo()
        {
            try
            {
                return new BCLResponse() { Success = _Communicator.Echo() };
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        public BCLResponse GetIndexedData(List<string> pData, IEnumerable<KeyValuePair<string, object>> pIds)
        {
            try
            {
                // Only a null name list is rejected; a null pIds is passed on to the Communicator
                // unchanged.
                if (pData == null)
                    return new BCLResponse(ErrorCode.USE_ERROR, "pData cannot be null");

                var lResult = _Communicator.GetIndexedData(pData, pIds);
                if (lResult != null)
                    return new BCLResponse() { Value = lResult };

                return new BCLResponse() { Success = false };
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        public BCLResponse GetData(IEnumerable<string> pData_list)
        {
            try
            {
                if (pData_list == null)
                    return new BCLResponse(ErrorCode.USE_ERROR, "pData_list cannot be null");

                var lResult = _Communicator.GetData(pData_list);
                if (lResult != null)
                    return new BCLResponse() { Value = lResult };

                // Unlike the other data calls, a null result here is reported with
                // TECH_BPIP_FRAMER_ERROR and a message, not with a bare Success false.
                return new BCLResponse(ErrorCode.TECH_BPIP_FRAMER_ERROR, "Data(s) not found");
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        public BCLResponse SetData(IEnumerable<KeyValuePair<string, object>> pListData)
        {
            try
            {
                if (pListData == null)
                    return new BCLResponse(ErrorCode.USE_ERROR, "pListData cannot be null");

                // Whatever object the Communicator returns goes into Value; only a null result
                // counts as failure.
                var lResult = _Communicator.SetData(pListData);
                if (lResult != null)
                {
                    
                    return new BCLResponse() { Value = lResult };
                }

                return new BCLResponse() { Success = false };
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// idx defaults to null, so a command can be sent without index values.
        /// </summary>
        public BCLResponse SendCommand(string command, IEnumerable<KeyValuePair<string, object>> idx = null)
        {
            try
            {
                object lResult = null;

                if (command == null)
                    return new BCLResponse(ErrorCode.USE_ERROR, "command cannot be null");

                lResult = _Communicator.SendCommand(command, idx);
                if (lResult != null)
                    return new BCLResponse() { Value = lResult };

                return new BCLResponse() { Success = false };
            }
            catch (BCLException ex) { return new BCLResponse(ex.Error, ex.Message); }
            catch (Exception) { throw; }
        }

    }
}
