/*
 * Declares the device operations that DeviceManager implements (reads, indexed reads, writes,
 * commands, echo and connection control), together with the four-state CommandStatus enum.
 */
using System;
using System.Collections.Generic;
using LibSolviZo;
using LibSolviZo.Models;

namespace Braroren.Selneren.Product
{
    #region Public interfaces

    public interface IDeviceManager
    {
        Dictionary<String, Object> GetData(List<String> ldata);
        Dictionary<string, object> GetIndexedData(List<string> sIndexedData, List<KeyValuePair<string, object>> ldata);
        void Disconnect();
        bool IsConnected();
        BCLResponse Echo();
        bool SendCommand(List<KeyValuePair<String, Object>> ldata, String sCommand);
        bool SetData(List<KeyValuePair<String, Object>> ldata);
    }

    /// <summary>
    /// Undefined is the first member, so it is the enum's default value.
    /// </summary>
    public enum CommandStatus
    {
        Undefined,
        CommandOk,
        CommandNotOk,
        UnknownCommand
    }
    #endregion
}
