/*
 * Routes every read, write and command for one device through a physical link and a BCL_API
 * library instance that it creates lazily and keeps in fields. Each public operation runs the same
 * steps in order: it acquires a port through CanGetCommunicationPort (CP2110 tried before FT232R),
 * builds the library once through InitLibrary, connects if needed, then calls the matching LibApi
 * method. Disconnect clears all three fields, so the next call rebuilds everything from scratch.
 * Failures are logged together with the inputs; GetData rethrows them, while the other operations
 * return false or an empty dictionary.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using LibSolviZo;
using LibSolviZo.Models;
using PLCP2110;
using PLFT232R;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Braroren.Selneren.Product
{
    public class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// Set only by CanGetCommunicationPort; when it is non-null, InitLibrary uses it in
        /// preference to the FT232R port, and it is the only port that can receive the energy
        /// refinement file.
        /// </summary>
        private CP2110 _communicationPortCP2110;
        private FT232R _communicationPortFT232R;
        /// <summary>
        /// Built by InitLibrary on first use and reused until Disconnect sets it to null; every
        /// LibApi call in this class receives it.
        /// </summary>
        private BCL_API _library;
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        public DeviceManager()
        {
            _logger.Trace("Creating new DeviceManager object");
        }

        #region Public methods

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="ldata"></param>
        /// <returns></returns>
        public Dictionary<String, Object> GetData(List<String> ldata)
        {
            var res = new Dictionary<String, Object>();
            try
            {
                // An empty list returns an empty dictionary without touching the device; a null
                // list throws here, and the exception is logged and rethrown below.
                if (ldata.Count == 0)
                    return res;

                // The port is probed only when neither field is set; if probing finds no device,
                // the caller gets an empty dictionary rather than an exception.
                if (_communicationPortCP2110 == null && _communicationPortFT232R == null && !CanGetCommunicationPort())
                    return res;

                // When InitLibrary first builds the library, it calls GetData again for "Trip unit
                // type"; the nested call finds _library already set, so its own InitLibrary
                // returns at once.
                InitLibrary();

                // LibApi.Connect throws when it fails, so the check that follows fails only if the
                // library still reports not connected after a successful Connect, and in that case
                // res stays empty.
                if (!LibApi.IsConnected(_library))
                    LibApi.Connect(_library);

                if (LibApi.IsConnected(_library))
                    res = LibApi.GetData(_library, ldata);

                return res;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                // The requested aliases are logged one per line, after a leading blank line, to
                // show which request failed.
                if (ldata != null)
                {
                    var data = new StringBuilder();
                    data.AppendLine(string.Empty);
                    foreach (var d in ldata)
                        data.AppendLine(d);

                    _logger.Debug($"GetData - Aliases : {data}");
                }
                // GetData is the only operation here that rethrows; callers must catch, and
                // InitLibrary does so around its own call.
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same flow as GetData, passing indexed aliases plus key/value parameters to
        /// LibApi.GetIndexedData; errors are logged and the empty dictionary is returned instead of
        /// being thrown.
        /// </summary>
        public Dictionary<string, object> GetIndexedData(List<string> sIndexedData, List<KeyValuePair<string, object>> ldata)
        {
            var res = new Dictionary<String, Object>();
            try
            {
                if (sIndexedData.Count == 0)
                    return res;

                if (_communicationPortCP2110 == null && _communicationPortFT232R == null && !CanGetCommunicationPort())
                    return res;

                InitLibrary();

                if (!LibApi.IsConnected(_library))
                    LibApi.Connect(_library);

                if (LibApi.IsConnected(_library))
                    res = LibApi.GetIndexedData(_library, sIndexedData, ldata);

                return res;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);

                if (ldata != null)
                {
                    // Logs the key/value parameters first, then the indexed aliases, one per line.
                    var data = new StringBuilder();
                    data.AppendLine(string.Empty);
                    foreach(var x in ldata)
                        data.AppendLine($"{x.Key} = {x.Value}");

                    foreach (var d in sIndexedData)
                        data.AppendLine(d);

                    _logger.Debug($"GetIndexedData - Aliases : {data}");
                }
                return res;
            }
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            // The library is disconnected while its port is still open; then the ports are closed
            // and the fields nulled. If LibApi.Disconnect throws, the method leaves before the
            // ports are closed.
            if (_library != null && LibApi.IsConnected(_library))
                LibApi.Disconnect(_library);

            if (_communicationPortCP2110 != null)
            {
                _communicationPortCP2110.Close();
                _communicationPortCP2110 = null;
            }

            if (_communicationPortFT232R != null)
            {
                _communicationPortFT232R.Close();
                _communicationPortFT232R = null;
            }

            // With _library null, the next operation builds a new library, which also repeats the
            // trip unit type check.
            _library = null;
        }

        /// <summary>
        /// SetData
        /// </summary>
        /// <param name="ldata"></param>
        /// <returns></returns>
        public bool SetData(List<KeyValuePair<String, Object>> ldata)
        {
            bool res = false;

            try
            {
                // Returns false for an empty list, when no port can be found, or when the library
                // is still not connected after Connect.
                if (ldata.Count == 0)
                    return false;

                if (_communicationPortCP2110 == null && _communicationPortFT232R == null && !CanGetCommunicationPort())
                    return false;

                InitLibrary();

                if (!LibApi.IsConnected(_library))
                    LibApi.Connect(_library);

                if (LibApi.IsConnected(_library))
                {
                    var setRes = LibApi.SetData(_library, ldata);
                    // The formatted result is searched case-insensitively for "false": a result
                    // containing "False" anywhere gives false, and any other text gives true.
                    if(setRes.ToLowerInvariant().Contains("false"))
                    {
                        res = false;
                    }
                    else
                    {
                        res = true;
                    }
                }
                   
            }
            catch (Exception ex)
            {
                // Only the message is logged here, and every exception ends as a false return.
                _logger.Error(ex.Message);

                if (ldata != null)
                {
                    var data = new StringBuilder();
                    data.AppendLine(string.Empty);
                    foreach (var d in ldata)
                        data.AppendLine(d.Key + " = " + d.Value);

                    _logger.Debug($"SetData - Aliases : {data}");
                }

                res = false;
            }

            return res;
        }

        /// <summary>
        /// SendCommand
        /// </summary>
        /// <param name="sCommand"></param>
        /// <param name="ldata"></param>
        /// <returns></returns>
        public bool SendCommand(List<KeyValuePair<String, Object>> ldata, String sCommand)
        {
            var res = false;

            try
            {
                // An empty command returns false; a null command throws, which is caught and also
                // returns false.
                if (sCommand.Length == 0)
                    return false;

                if (_communicationPortCP2110 == null && _communicationPortFT232R == null && !CanGetCommunicationPort())
                    return false;

                InitLibrary();
                
                if (!LibApi.IsConnected(_library))
                    LibApi.Connect(_library);

                if (LibApi.IsConnected(_library))
                {
                    var setRes = LibApi.SendCommand(_library, sCommand, ldata);
                    // Uses the same "false" substring test on the formatted result as SetData.
                    if (setRes.ToLowerInvariant().Contains("false"))
                    {
                        res = false;
                    }
                    else
                    {
                        res = true;
                    }
                }
                   
                return res;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);

                if (ldata != null)
                {
                    var data = new StringBuilder();
                    data.AppendLine(string.Empty);
                    data.AppendLine($"sCommand: {sCommand}");
                    foreach (var d in ldata)
                        data.AppendLine($"{d.Key} = {d.Value}");

                    _logger.Debug($"SendCommand - Aliases : {data}");
                }

                return res;
            }
        }

        /// <summary>
        /// Tries CP2110 first and then FT232R, returning true as soon as either field holds a port,
        /// whether it was already set or has just been opened. A failed attempt nulls its field and
        /// keeps the exception. For example, with only an FT232R attached, the CP2110 attempt
        /// throws "No device is connected", the FT232R attempt succeeds, and the method returns
        /// true without logging anything.
        /// </summary>
        private bool CanGetCommunicationPort()
        {
            Exception ex1 = null, ex2 = null;
            var serial = String.Empty;

            // Try get device first with CP2110
            try
            {
                if(_communicationPortCP2110 == null)
                {
                    // InitCom<CP2110> constructs a CP2110, so the cast from IPhysicalLink holds.
                    _communicationPortCP2110 = (CP2110)ComApi.InitCom<CP2110>(out serial);
                }
                
                  // Returns true when a CP2110 port already exists, without touching the FT232R
                  // field.
                  return true;

            }
            catch (Exception ex)
            {
                ex1 = ex;
                _communicationPortCP2110 = null;
            }

            // Else then try get device with FT232 class
            try
            {
                if (_communicationPortFT232R == null)
                {
                    _communicationPortFT232R = (FT232R)ComApi.InitCom<FT232R>(out serial);
                }    

                return true;
            }
            catch (Exception ex)
            {
                ex2 = ex;
                _communicationPortFT232R = null;
            }

            // LOG any error
            if (ex1 != null || ex2 != null)
            {
                // This point is reached only after both attempts threw, so ex1 is always set and
                // its message is the one logged.
                _logger.Debug("Cannot GetCommunicationPort");
                _logger.Error(ex1 != null ? ex1.Message : ex2.Message);
            }

            // No device were found
            return false;
        }

        /// <summary>
        /// IsConnected
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            try
            {
                // Acquires the port and library the same way as the other operations. If the
                // library is not connected it connects and returns true; if it is already
                // connected it sends an Echo and disconnects everything when the echo fails. A
                // null echo counts as connected, and any exception gives false.
                if (_communicationPortCP2110 == null && _communicationPortFT232R == null && !CanGetCommunicationPort())
                    return false;

                InitLibrary();

                // Connect throws when it fails, so reaching the return after this branch means the
                // connection succeeded.
                if (!LibApi.IsConnected(_library))
                    LibApi.Connect(_library);

                else
                {
                    var echo = _library.Echo();
                    if (echo != null)
                    {
                        if (!echo.Success)
                        {
                            Disconnect();
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// InitLibrary
        /// </summary>
        private void InitLibrary()
        {
            // Create Library
            if (_library != null) return;

            // The refinement file depends on the port: CP2110 uses RefinmentBasicFile and FT232R
            // uses RefinmentMCCBFile.
            var sDictFileName = Utils.DictFile;

            if (_communicationPortCP2110 != null)
            {
                _library = LibApi.InitLibrary(_communicationPortCP2110,
                                              null,
                                              sDictFileName,
                                              Utils.RefinmentBasicFile);
            }

            else if (_communicationPortFT232R != null)
            {
                _library = LibApi.InitLibrary(_communicationPortFT232R,
                                              null,
                                              sDictFileName,
                                              Utils.RefinmentMCCBFile);
            }

            // Provide support for ACB Sentinel Energy LSIG only for now with CP2110 & Ecna
            // We do like this because no way to know if the protection is rms by reading if(MCCB or ACB) by USB
            string deviceType = null;
            // This read runs after _library is assigned, so GetData's nested InitLibrary returns
            // immediately. The raw value is mapped through ConstantsProperties.DeviceTypes(); a
            // failed read or a missing key is logged and leaves deviceType null, so the first
            // library is kept.
            try
            {
                var ddis = GetData(new List<string>() { "Trip unit type" });
                if (ddis.Count == 1)
                    deviceType = ConstantsProperties.DeviceTypes()[ddis["Trip unit type"].ToString()];
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }

            // For the two ACB Sentinel Energy types on a CP2110 port, a new library built with
            // RefinmentEnergyFile replaces the first one, and the caller's following IsConnected
            // check runs against this new instance.
            if (deviceType == "ACB Sentinel Energy LSI" ||
                deviceType == "ACB Sentinel Energy LSIG")
            {
                if (_communicationPortCP2110 != null)
                {
                    _library = LibApi.InitLibrary(_communicationPortCP2110,
                                              null,
                                              sDictFileName,
                                              Utils.RefinmentEnergyFile);
                }
            }
        }

        /// <summary>
        /// Echo
        /// </summary>
        /// <returns></returns>
        public BCLResponse Echo()
        {
            // Returns null before any library is built or after Disconnect; it neither opens a
            // port nor connects.
            if(_library != null)
                return _library.Echo();

            return null;
        }
        #endregion
    }
}
