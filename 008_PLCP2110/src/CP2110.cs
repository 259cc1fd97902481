using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HidSharp;
using LibSolviZo.Helpers;
using LibSolviZo.Interfaces;
using PLCP2110.Constants;
using Device = PLCP2110.Models.Device;

namespace PLCP2110
{
    /// <summary>
    /// Serial link over one CP2110 USB HID-to-UART bridge. The constructor opens the bridge at
    /// once, so a new instance is either open or closed, and a closed one makes Read return an
    /// empty buffer and Write return false.
    /// </summary>
    public class CP2110 : IPhysicalLink
    {
        #region FIELDS
        private HidStream _stream;

        private readonly uint _baudrate;
        private readonly int _writetimeout;
        private readonly int _readtimeout;
        private readonly byte _bytesize;
        private readonly byte _parity;
        private readonly byte _stopbits;
        private bool _bIsOpen;
        /// <summary>
        /// Serializes HID calls on _stream across Clear, Read, Write, Open and Close.
        /// </summary>
        private readonly object _device_lock = new object();
        /// <summary>
        /// Bytes of the last input report not yet handed out by Read.
        /// </summary>
        private readonly Queue<byte> _rx_bytes = new Queue<byte>();
        private readonly string _serial;
        private readonly ILogger _logger;
        #endregion FIELDS

        /// <summary>
        /// serial is the device path that GetDeviceList puts in Device.serial. Timeouts are in
        /// seconds, and a null write timeout means no write timeout.
        /// </summary>
        public CP2110(string serial = null, uint baudrate = 9600, int bytesize = Config.EIGHTBITS,
            byte parity = Config.PARITY_NONE, byte stopbits = Config.STOPBITS_ONE, double? timeout = null,
            double? writetimeout = null, ILogger logger = null)
        {
            _logger = logger;
            _serial = serial;
            _baudrate = baudrate;

            // Data bits are coded 0..3 for 5..8. Only 7 and 8 are mapped; any other value means 8.
            _bytesize = (byte)(bytesize == Config.SEVENBITS ? 0x02 : 0x03);

            // Parity is coded as in PLFT232R: 0 none, 1 odd, 2 even, 3 mark, 4 space.
            _parity = parity;

            // 0x00 is one stop bit, 0x01 two. Any other value falls back to one stop bit.
            _stopbits = (byte)(stopbits == Config.STOPBITS_TWO ? 0x01 : 0x00);

            _writetimeout = computeTimeout(writetimeout);
            _readtimeout = computeTimeout(timeout ?? Config.DEFAULT_READ_TIMEOUT);

            Open();
        }

        #region INTERFACES METHODS
        /// <summary>
        /// Purges the bridge's transmit and receive FIFOs and drops the bytes not yet read.
        /// </summary>
        bool IPhysicalLink.Clear()
        {
            if (!_bIsOpen)
            {
                return false;
            }

            try
            {
                lock (_device_lock)
                {
                    _rx_bytes.Clear();
                    SetFeature(Config.REPORT_PURGE_FIFOS, Config.PURGE_TX_RX);
                }
                return true;
            }
            catch (Exception e)
            {
                Trace($"Purge failed : {e.Message}");
                return false;
            }
        }

        bool IPhysicalLink.Read(out byte[] buffer)
        {
            // Each call hands over at most one byte, as PLFT232R does, so callers loop to collect
            // a frame. An input report holding several bytes is kept in _rx_bytes for later calls.
            buffer = new byte[0];

            if (_bIsOpen)
            {
                lock (_device_lock)
                {
                    if (_rx_bytes.Count == 0)
                    {
                        byte[] report = new byte[_stream.Device.GetMaxInputReportLength()];
                        try
                        {
                            // Blocks up to the read timeout; the report id is the byte count.
                            int length = _stream.Read(report, 0, report.Length);
                            int count = Math.Min((int)report[0], length - 1);
                            for (int i = 1; i <= count; i++)
                            {
                                _rx_bytes.Enqueue(report[i]);
                            }
                        }
                        catch (TimeoutException)
                        {
                            // Nothing arrived before the timeout: an empty buffer, as PLFT232R.
                        }
                        catch (Exception e)
                        {
                            Trace($"Read failed : {e.Message}");
                        }
                    }

                    if (_rx_bytes.Count > 0)
                    {
                        buffer = new byte[] { _rx_bytes.Dequeue() };
                    }
                }
            }

            // Only data is logged, so timeouts are not.
            if (buffer.Length > 0)
            {
                Trace($"Read data: {Utils.SprintBuffer(buffer)}");
            }

            return true;
        }

        //Writes are made in one go, as output reports of at most 63 data bytes each
        bool IPhysicalLink.Write(byte[] buffer)
        {
            int written_bytes = 0;

            if (_bIsOpen)
            {
                lock (_device_lock)
                {
                    try
                    {
                        while (written_bytes < buffer.Length)
                        {
                            int count = Math.Min(buffer.Length - written_bytes, Config.MAX_DATA_PER_REPORT);
                            byte[] report = new byte[_stream.Device.GetMaxOutputReportLength()];
                            report[0] = (byte)count;
                            Array.Copy(buffer, written_bytes, report, 1, count);
                            _stream.Write(report);
                            written_bytes += count;
                        }
                    }
                    catch (Exception e)
                    {
                        Trace($"Write failed : {e.Message}");
                        written_bytes = 0;
                    }
                }
            }

            Trace($"Write performed ({written_bytes} bytes)");
            Trace($"Written data: {Utils.SprintBuffer(buffer)}");

            // False for an empty buffer, a closed link or a failure.
            return (written_bytes != 0);
        }
        #endregion INTERFACES METHODS

        /// <summary>
        /// Lists the attached bridges by their USB ids. It returns an empty list when enumeration
        /// fails or finds nothing.
        /// </summary>
        public static List<Device> GetDeviceList()
        {
            List<Device> devicesList = new List<Device>();

            try
            {
                foreach (HidDevice hidDevice in DeviceList.Local.GetHidDevices(Config.VENDOR_ID, Config.PRODUCT_ID))
                {
                    devicesList.Add(new Device { serial = hidDevice.DevicePath });
                }
            }
            catch (Exception)
            {
                devicesList.Clear();
            }

            return devicesList;
        }

        /// <summary>
        /// The flag is cleared even when closing throws, so later calls stop using the stream.
        /// </summary>
        public void Close()
        {
            if (_bIsOpen == true)
            {
                try
                {
                    lock (_device_lock)
                    {
                        try
                        {
                            // Disables the UART before the stream is released.
                            SetFeature(Config.REPORT_UART_ENABLE, 0x00);
                        }
                        finally
                        {
                            _stream.Close();
                        }
                    }
                    Trace("UART line successfully closed");
                }
                catch (Exception e)
                {
                    Trace($"Error in closing : {e.Message}");
                }

                _bIsOpen = false;
            }
            else
            {
                Trace("No Uart line to close");
            }
        }

        /// <summary>
        /// Opens the bridge by device path, then writes the UART configuration and enables the
        /// UART. Any failed step closes the stream and leaves _bIsOpen false.
        /// </summary>
        void Open()
        {
            HidDevice hidDevice = DeviceList.Local.GetHidDevices(Config.VENDOR_ID, Config.PRODUCT_ID)
                .FirstOrDefault(d => d.DevicePath == _serial);

            if (hidDevice == null || !hidDevice.TryOpen(out _stream))
            {
                Trace("Device not found with serial: " + _serial);
                return;
            }

            try
            {
                lock (_device_lock)
                {
                    _stream.ReadTimeout = _readtimeout;
                    _stream.WriteTimeout = _writetimeout;

                    // Baud rate (4 bytes, big-endian), parity, flow control (none), data bits,
                    // stop bits.
                    SetFeature(Config.REPORT_UART_CONFIG, (byte)(_baudrate >> 24), (byte)(_baudrate >> 16),
                        (byte)(_baudrate >> 8), (byte)_baudrate, _parity, 0x00, _bytesize, _stopbits);
                    SetFeature(Config.REPORT_UART_ENABLE, 0x01);

                    byte[] enable = new byte[_stream.Device.GetMaxFeatureReportLength()];
                    enable[0] = Config.REPORT_UART_ENABLE;
                    _stream.GetFeature(enable);
                    _bIsOpen = (enable[1] == 0x01);
                }
            }
            catch (Exception e)
            {
                Trace($"UART configuration not applied : {e.Message}");
            }

            if (_bIsOpen)
            {
                Trace("CP2110 opened");
            }
            else
            {
                Trace("UART not enabled, closing");
                _stream.Close();
            }
        }

        /// <summary>
        /// Sends one feature report, padded to the device's feature report length.
        /// </summary>
        private void SetFeature(byte reportId, params byte[] payload)
        {
            byte[] report = new byte[_stream.Device.GetMaxFeatureReportLength()];
            report[0] = reportId;
            Array.Copy(payload, 0, report, 1, payload.Length);
            _stream.SetFeature(report);
        }

        /// <summary>
        /// Converts seconds to milliseconds; the cast truncates, so 0.5 becomes 500. Null, or
        /// anything past int.MaxValue ms, means an infinite timeout.
        /// </summary>
        private int computeTimeout(double? timeout)
        {
            if (!timeout.HasValue || timeout * 1000 >= int.MaxValue)
            {
                return Timeout.Infinite;
            }

            return (int)(timeout * 1000);
        }

        /// <summary>
        /// Does nothing without a logger. The invariant culture keeps the timestamp format the same
        /// on every locale.
        /// </summary>
        private void Trace(string sMessage)
        {
            if (_logger != null)
            {
                var currentTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                _logger.Log(currentTime + " - Trace_PLCP2110 : " + sMessage);
            }
        }
    }
}
