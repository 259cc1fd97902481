/*
 * Wraps each BCL_API call in one static lock, so only one thread at a time uses any library
 * instance, and turns a response with Success false into an Exception that carries the library's
 * error message. Successful reads return dictionaries passed through
 * ConvertAsciiResponsesToStringIfSomeContained. Writes and commands return a string from
 * FormatGetDataRes, which DeviceManager searches for "false". Each method's catch rethrows the
 * same exception object, so callers see the original type and message.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using LibSolviZo;
using LibSolviZo.Interfaces;
using LibSolviZo.Models;
using System;
using System.Collections.Generic;

namespace Braroren.Selneren.Product
{
    /// <summary>
    /// Class LibApi
    /// </summary>
    public static class LibApi
    {
        /// <summary>
        /// <see langword="lockObj"></see>
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// InitLibrary
        /// </summary>
        /// <param name="pLayer"></param>
        /// <param name="pLogger"></param>
        /// <param name="sDictFile"></param>
        /// <param name="sRefinmentFile"></param>
        /// <exception cref="Exception"></exception>
        public static BCL_API InitLibrary
            (IPhysicalLink pLayer,
             ILogger pLogger,
             String sDictFile,
             String sRefinmentFile)
        {
            // The lock is static and shared by every method, so calls on two libraries bound to
            // different ports still run one after another.
            lock (lockObj)
            {
                try
                {
                    var library = new BCL_API();
                    // The log level is fixed at LogLevel.Trace and the logger argument is passed
                    // through as given. A library whose Init fails is never returned, so the
                    // caller never keeps a half-initialized instance.
                    var res = library.Init(pLayer, pLogger, LogLevel.Trace, sDictFile, sRefinmentFile);

                    if (!res.Success)
                        throw new Exception($"Failed to Init Library : {res.Error.Message}");
                    else
                        return library;
                }
                catch(Exception ex) 
                { 
                    throw ex;
                }
            }
        }

        /// <summary>
        /// IsConnected
        /// </summary>
        /// <param name="lib"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool IsConnected(BCL_API lib)
        {
            lock (lockObj)
            {
                try
                {
                    bool res = false;

                    // Value is read as a nullable bool, so a null or non-bool Value yields false
                    // instead of an exception; for example, true gives true, while null or the
                    // string "true" gives false.
                    var isConnected = lib.IsConnected().Value as bool?;
                    if (isConnected == true)
                        res = true;
                    else
                        res = false;

                    return res;
                }
                catch(Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="lib"></param>
        /// <exception cref="Exception"></exception>
        public static void Connect(BCL_API lib)
        {
            lock (lockObj)
            {
                try
                {
                    // Returns normally only on Success, and DeviceManager treats a call that does
                    // not throw as a successful connection.
                    var res = lib.Connect();
                    if (!res.Success)
                        throw new Exception($"Connect Device Failed : {res.Error.Message}");
                    else
                        return;
                }
                catch(Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// GetIndexedData
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="pData"></param>
        /// <param name="pData_List"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static Dictionary<string, object> GetIndexedData(BCL_API lib,
                                                                List<string> pData,
                                                                List<KeyValuePair<string, object>> pData_List)
        {
            lock (lockObj)
            {
                try
                {
                    var res = lib.GetIndexedData(pData, pData_List);
                    // The cast assumes Value is a Dictionary<string, object>, and any other type
                    // throws InvalidCastException; the message reads "GetData Failed" even for
                    // indexed reads.
                    if (!res.Success)
                        throw new Exception($"GetData Failed : {res.Error.Message}");
                    else
                        return Common.Utils.ConvertAsciiResponsesToStringIfSomeContained((Dictionary<string, object>)res.Value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="lib"></param>
        /// <exception cref="Exception"></exception>
        public static void Disconnect(BCL_API lib)
        {
            lock (lockObj)
            {
                try
                {
                    // A failed response throws here, and in DeviceManager.Disconnect that happens
                    // before the ports are closed.
                    var res = lib.Disconnect();
                    if (!res.Success)
                        throw new Exception($"Disconnect Device Failed : {res.Error.Message}");
                    else
                        return;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="ldata"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static Dictionary<String, Object> GetData(BCL_API lib,
                                                         List<string> ldata)
        {
            lock (lockObj)
            {
                try
                {
                    // Uses the same success check, cast and ASCII conversion as GetIndexedData,
                    // but passes only the alias list.
                    var res = lib.GetData(ldata);
                    if (!res.Success)
                        throw new Exception($"GetData Failed : {res.Error.Message}");
                    else
                        return Common.Utils.ConvertAsciiResponsesToStringIfSomeContained((Dictionary<string, object>)res.Value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// SetData
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="pData_List"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static String SetData(BCL_API lib,
                                     List<KeyValuePair<String, Object>> pData_List)
        {
            lock (lockObj)
            {
                try
                {
                    // The returned string is what DeviceManager.SetData searches for "false" to
                    // decide its result.
                    var res = lib.SetData(pData_List);
                    if (!res.Success)
                        throw new Exception($"SetData Failed : {res.Error.Message}");
                    else
                        return Common.Utils.FormatGetDataRes(res.Value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// SendCommand
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="sCommand"></param>
        /// <param name="pData_List"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static String SendCommand(BCL_API lib,
                                         String sCommand,
                                         List<KeyValuePair<String, Object>> pData_List)
        {
            lock (lockObj)
            {
                try
                {
                    // The command name and the key/value pairs go to the library unchanged, and
                    // the formatted result is judged by the same "false" search as SetData.
                    var res = lib.SendCommand(sCommand, pData_List);
                    if (!res.Success)
                        throw new Exception($"SendCommand Failed : {res.Error.Message}");
                    else
                        return Common.Utils.FormatGetDataRes(res.Value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
