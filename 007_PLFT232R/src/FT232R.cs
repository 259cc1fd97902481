/*
 * Drives an FTDI FT232R serial link through the FTD2XX_NET driver as an IPhysicalLink. The
 * constructor turns the requested baud rate, data bits, stop bits and timeouts into driver values
 * and then opens the device itself. A caller therefore gets either an open link or one whose Read
 * and Write skip all device I/O. Open finds the device by the hex location string that
 * GetDeviceList stores in Device.serial, then applies the line settings and timeouts. Read, Write,
 * Open and Close share the _bIsOpen flag, take _device_lock around driver calls, and log outcomes
 * through Trace when a logger is given.
 */
using System;
using System.Collections.Generic;
using FTD2XX_NET;
using LibSolviZo.Helpers;
using LibSolviZo.Interfaces;
using PLFT232R.Constants;
using PLFT232R.Models;
using static FTD2XX_NET.FTDI;

namespace PLFT232R
{
    public class FT232R : IPhysicalLink
    {
        #region CONSTANT FIELDS
        /// <summary>
        /// _verbose is compared against these values to decide whether diagnostic traces are
        /// written.
        /// </summary>
        private const int FT232R_VERBOSE_DISABLED = 0;
        private const int FT232R_VERBOSE_ENABLED = 1;
        #endregion CONSTANT FIELDS

        #region FIELDS
        private FTDI _FtdiDevice;

        private readonly uint _baudrate;
        private readonly uint _writetimeout;
        private readonly uint _readtimeout;
        private readonly byte _bytesize;
        private readonly byte _parity;
        private readonly byte _stopbits;
        private readonly ushort _flowcontrol;
        /// <summary>
        /// The field is readonly and fixed at enabled, so every trace gated on it below does run.
        /// </summary>
        private readonly int _verbose = FT232R_VERBOSE_ENABLED;
        /// <summary>
        /// Open sets this only after the device opens and is configured; Close and a failed
        /// configuration clear it. Read and Write skip the driver while it is false.
        /// </summary>
        private bool _bIsOpen;
        /// <summary>
        /// Serializes driver calls from Read, Write, Close and the open step, so concurrent callers
        /// do not interleave on the device.
        /// </summary>
        private readonly object _device_lock;
        /// <summary>
        /// Holds a hex location id in the form GetDeviceList puts in Device.serial; Open parses it
        /// back in base 16.
        /// </summary>
        private readonly string _serial;
        private ILogger _logger;
       
        #endregion FIELDS
        /// <summary>
        /// Builds the driver settings and opens the device at once; a failed open is only traced,
        /// so callers see it through Read and Write results. A bytesize or stopbits value that is
        /// not recognised falls back to 8 data bits or one stop bit, while parity goes to the
        /// driver unchanged.
        /// </summary>
        public FT232R(ILogger logger,  string serial = null, uint baudrate = 9600, int bytesize = Config.EIGHTBITS,
            byte parity = Config.PARITY_NONE, byte stopbits = Config.STOPBITS_ONE, double? timeout = null,
            double? writetimeout = null)
        {
            _logger = logger;
            _FtdiDevice = new FTDI();
            _bIsOpen = false;
            _serial = serial;        

            _baudrate = baudrate;

            if (bytesize == Config.SEVENBITS)
            {
                _bytesize = FTDI.FT_DATA_BITS.FT_BITS_7;
            }
            else if (bytesize == Config.EIGHTBITS)
            {
                _bytesize = FTDI.FT_DATA_BITS.FT_BITS_8;
            }
            else
            {
                // default to 8
                _bytesize = FTDI.FT_DATA_BITS.FT_BITS_8;
            }

            //Parity
            _parity = parity;
        
            //Stopbits
            if (stopbits == Config.STOPBITS_ONE)
            {
                _stopbits = FTDI.FT_STOP_BITS.FT_STOP_BITS_1;
            }
            else if (stopbits == Config.STOPBITS_TWO)
            {
                _stopbits = FTDI.FT_STOP_BITS.FT_STOP_BITS_2;
            }
            else
            {
                // default to 1
                _stopbits = FTDI.FT_STOP_BITS.FT_STOP_BITS_1;
            }

            //Set FlowControl to NULL for MIP OSAL protocol
            _flowcontrol = (ushort)FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE;

            // A null write timeout makes computeTimeout return UInt32.MaxValue. An omitted read
            // timeout instead falls back to DEFAULT_READ_TIMEOUT, 0.18 s, which gives 180 ms.
            _writetimeout = computeTimeout(writetimeout);

            //Default read timeout to SOLVIZO_READ_TIMEOUT if no timeout set in the .ini
            _readtimeout = computeTimeout(timeout ?? Config.DEFAULT_READ_TIMEOUT);

            // The lock must exist before the Open call below, because Open locks on it.
            _device_lock = new object();

            Open();
        }


        #region INTERFACES METHODS
        bool IPhysicalLink.Clear()
        {
            // Clearing the link is not offered; callers get a NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Requests at most max_read_size bytes per call, and with that size fixed at 1 each call
        /// yields zero or one byte. The method always returns true, so an empty buffer, not false,
        /// signals no data, a driver error or a closed link.
        /// </summary>
        bool IPhysicalLink.Read(out byte[] buffer)
        {
            uint max_read_size = 1;
            byte[] p_buffer = new byte[max_read_size];

            uint bytes_read = 0;
            int current_index_p_buffer = 0;
            FT_STATUS ftStatus = FT_STATUS.FT_OK;


            if (_bIsOpen)
            {
                lock (_device_lock)
                {
                    uint remaining_bytes_to_read = max_read_size;

                    // Loops until the requested count has arrived, or until the driver reports an
                    // error or returns no bytes.
                    while (remaining_bytes_to_read > 0)
                    {
                        byte[] p_temp = new byte[remaining_bytes_to_read];

                        ftStatus = _FtdiDevice.Read(p_temp, remaining_bytes_to_read, ref bytes_read);
                        if (ftStatus != FT_STATUS.FT_OK)
                        {
                            break;
                        }

                        if (bytes_read == 0)
                        {
                            break;
                        }

                        remaining_bytes_to_read = Math.Max(remaining_bytes_to_read - bytes_read, 0);

                        // Copies every element of p_temp into p_buffer at the running index; with
                        // one-byte requests p_temp holds exactly the byte just read.
                        foreach (byte c in p_temp)
                        {
                            p_buffer[current_index_p_buffer] = c;
                            current_index_p_buffer++;
                        }
                    }
                }
            }

            // The array is sized to the bytes collected, so the caller receives an empty array
            // when nothing was read.
            buffer = new byte[current_index_p_buffer];

            if (bytes_read == 0)
            {
                return true;
            }

            //Convert byte array to byte buffer
            buffer = new byte[current_index_p_buffer];
            for (int i = 0; i < current_index_p_buffer; i++)
            {
                buffer[i] = p_buffer[i];
            }

            
            if (_verbose == FT232R_VERBOSE_ENABLED)
            {
                Trace($"Read performed ({current_index_p_buffer} bytes) with following return code: {uartErrorCodeToString(ftStatus)}");
                Trace($"Read data: {Utils.SprintBuffer(buffer)}");
            }

            return true;

        }

        //Writes are made in one go (no partial write)
        bool IPhysicalLink.Write(byte[] buffer)
        {
            // Sends the buffer in chunks of at most 256 bytes and advances by the count the driver
            // reports; for example, 600 bytes go out as 256, 256 and 88 when each chunk is fully
            // accepted. Returns true only if the last driver write succeeded with a nonzero count,
            // so an empty buffer or a closed link gives false.
            uint written_bytes = 0;
            int bytes_to_write = buffer.Length;
            FT_STATUS ftStatus = FT_STATUS.FT_OK;

            int current_index_to_write = 0;

            if (_bIsOpen)
            {
                lock (_device_lock)
                {
                    while (bytes_to_write > 0)
                    {
                        uint remaining_bytes_to_write = (uint)Math.Min(bytes_to_write, 256);
                        
                        // Takes everything from the current index onward; the count argument on
                        // the next line limits how much of it the driver sends.
                        byte[] p_tempBuffer = Utils.GetSubArray(buffer, current_index_to_write, buffer.Length - current_index_to_write);
                        ftStatus = _FtdiDevice.Write(p_tempBuffer, remaining_bytes_to_write, ref written_bytes);
                        if (ftStatus != FT_STATUS.FT_OK)
                        {
                            break;
                        }

                        if (written_bytes == 0)
                        {
                            break;
                        }

                        current_index_to_write = current_index_to_write + (int)written_bytes;
                        bytes_to_write = bytes_to_write - (int)written_bytes;
                    }
                }
            }

            // A driver error forces a false result even when earlier chunks were already written.
            if (ftStatus != FT_STATUS.FT_OK)
            {
                written_bytes = 0;
            }

            if (_verbose == FT232R_VERBOSE_ENABLED)
            {
                // The trace reports the count actually sent but prints the whole input buffer.
                Trace($"Write performed ({current_index_to_write} bytes) with following return code: {uartErrorCodeToString(ftStatus)}");
                Trace($"Written data: {Utils.SprintBuffer(buffer)}");
            }

            return (written_bytes != 0);

        }




        #endregion INTERFACES METHODS

        /// <summary>
        /// Enumerates attached FTDI devices with a fresh FTDI instance. It keeps only devices whose
        /// description equals DEVICE_DESCRIPTION and whose two ID halves and location id are all
        /// nonzero. Returns an empty list when enumeration fails or finds no devices.
        /// </summary>
        public static List<Device> GetDeviceList()
        {
            uint numDevices = 0;
            List<Device> devicesList = new List<Device>();

            var _ftdiDevice = new FTDI();

            FT_STATUS ftStatus = _ftdiDevice.GetNumberOfDevices(ref numDevices);

            if(ftStatus == FT_STATUS.FT_OK && numDevices > 0)
            {
                // Allocate storage for device info list
                FT_DEVICE_INFO_NODE[] ftDeviceList = new FT_DEVICE_INFO_NODE[numDevices];

                // Populate our device list
                _ftdiDevice.GetDeviceList(ftDeviceList);

                for (uint i = 0; i < numDevices; i++)
                {

                    // Checks if MIP content serial number valid 
                    uint MIPSerialNumber = 0;
                    uint FT232RSerialNumber = 0;
                    uint serial = 0;
                   

                    if(ftDeviceList[i].Description == Config.DEVICE_DESCRIPTION)
                    {
                        
                        // Splits the 32-bit ID: the high 16 bits go to manufacturer and the low 16
                        // bits to product, both as lowercase hex. For example, ID 0x12345678 gives
                        // "1234" and "5678".
                        FT232RSerialNumber = (ftDeviceList[i].ID & 0xFFFF0000) >> 16;
                        MIPSerialNumber = (ftDeviceList[i].ID & 0x0000FFFF) >> 0;
                        // The location id is stored as hex in serial, the form the constructor's
                        // serial argument and Open expect.
                        serial = ftDeviceList[i].LocId;

                        if (FT232RSerialNumber != 0 && MIPSerialNumber != 0 && serial != 0)
                        {
                            Device dev = new Device();

                            dev.manufacturer = Convert.ToString(FT232RSerialNumber, 16);
                            dev.product = Convert.ToString(MIPSerialNumber, 16);
                            dev.serial = Convert.ToString(serial, 16);

                            devicesList.Add(dev);

                        }
                    }



                }
            }
        
            return devicesList;
                
        }

        /// <summary>
        /// Closes the driver under the lock; an exception from the driver is caught and traced, and
        /// the link is marked closed either way.
        /// </summary>
        public void Close()
        {
            if (_bIsOpen == true)
            {
                FT_STATUS ftStatus = FT_STATUS.FT_OK;

                try
                {
                    lock (_device_lock)
                    {
                        ftStatus = _FtdiDevice.Close();
                    }
                }
                catch (Exception e)
                {
                    Trace($"Error in closing : {e.Message}");
                }

                _bIsOpen = false;

                if (_verbose == FT232R_VERBOSE_ENABLED)
                {
                    if (ftStatus != FT_STATUS.FT_OK)
                    {
                        Trace($"UART line closing failed. Error code : {ftStatus} " + uartErrorCodeToString(ftStatus));
                    }
                    else
                    {
                        Trace("UART line successfully closed");
                    }
                }
            }
            else
            {
                if (_verbose == FT232R_VERBOSE_ENABLED)
                {
                    Trace("No Uart line to close");
                }
            }
        }

        /// <summary>
        /// Opens the device at the location parsed from _serial in base 16, then applies baud rate,
        /// data characteristics and flow control. If any of those three fails, the device is closed
        /// and _bIsOpen is cleared. Calling this while already open only writes a trace.
        /// </summary>
        void Open()
        {
            if (_bIsOpen == false)
            {
                lock (_device_lock)
                {
                    // Open device by location
                    if (_FtdiDevice.OpenByLocation(Convert.ToUInt32(_serial, 16)) == FT_STATUS.FT_OK)
                    {
                        _bIsOpen = true;
                    }

                }

                if (_bIsOpen == true)
                {
                    FT_STATUS ftStatus_baudRate = _FtdiDevice.SetBaudRate(_baudrate);
                    FT_STATUS ftStatus_dataChar = _FtdiDevice.SetDataCharacteristics(_bytesize, _stopbits, _parity);
                    // Flow control is none; 0x11 and 0x13 fill the XON and XOFF character
                    // parameters that this driver call takes.
                    FT_STATUS ftStatus_flow = _FtdiDevice.SetFlowControl(_flowcontrol, 0x11, 0x13);


                    // Starts as FT_OTHER_ERROR, so the combined status becomes FT_OK only when all
                    // three settings succeed.
                    FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
                    if (ftStatus_baudRate == FT_STATUS.FT_OK && ftStatus_dataChar == FT_STATUS.FT_OK && ftStatus_flow == FT_STATUS.FT_OK)
                    {
                        ftStatus = FT_STATUS.FT_OK;
                    }

                    if (ftStatus != FT_STATUS.FT_OK)
                    {
                        if (_verbose == FT232R_VERBOSE_ENABLED)
                        {
                            Trace($"UART configuration not applied. Error code returned is: " + uartErrorCodeToString(ftStatus));
                        }

                        lock (_device_lock)
                        {
                            _FtdiDevice.Close();
                        }

                        _bIsOpen = false;
                    }


                    // Set read and write timeouts
                    FT_STATUS ftStatus_setTimeout = _FtdiDevice.SetTimeouts(_readtimeout, _writetimeout);

                    // The timeouts passed here are in milliseconds, as computed by computeTimeout.
                    // A failure closes the device and returns before the success trace.
                    if (ftStatus_setTimeout != FT_STATUS.FT_OK)
                    {
                        if (_verbose == FT232R_VERBOSE_ENABLED)
                        {
                            Trace($"UART timeouts configuration not applied. Error code returned is: " + uartErrorCodeToString(ftStatus_setTimeout));
                        }
                        _FtdiDevice.Close();
                        _bIsOpen = false;
                        return;
                    }

                    if (_verbose == FT232R_VERBOSE_ENABLED)
                    {
                        Trace("FT232R opened");
                    }


                }
                else
                {
                    if (_verbose == FT232R_VERBOSE_ENABLED)
                    {
                        Trace("Device not found with serial: " + _serial);
                    }
                }
            }
            else
            {
                if (_verbose == FT232R_VERBOSE_ENABLED)
                {
                    Trace("UART line already opened");
                }
            }


        }

        /// <summary>
        /// Converts seconds to driver milliseconds, so 0.5 s gives 500. A null value, or a product
        /// of 4294967 ms or more, yields UInt32.MaxValue. The cast truncates, so 0.0005 s gives 0.
        /// </summary>
        private uint computeTimeout(double? timeout)
        {
            uint uint_timeout;

            //If no timeout is setup, the timeout value is set to infinite
            if (!timeout.HasValue)
            {
                uint_timeout = UInt32.MaxValue;
            }
            else
            {
                // s to ms conversion: only occurs if no overflow
                uint_timeout = ((timeout * 1000) < 4294967) ? (uint)(timeout * 1000) : UInt32.MaxValue;

            }

            return uint_timeout;
        }

        /// <summary>
        /// Prefixes each message with a local timestamp formatted in the invariant culture, and
        /// does nothing when no logger was supplied.
        /// </summary>
        private void Trace(string sMessage)
        {
            if (_logger != null)
            {
                var currentTime = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                _logger.Log(currentTime + " - Trace_PLFT232R : " + sMessage);
            }
        }
    
        /// <summary>
        /// Maps a driver status to readable text for traces; any status without a case gives
        /// "UNKNOWN ERROR CODE".
        /// </summary>
        private string uartErrorCodeToString(FT_STATUS ftStatus)
        {
            switch (ftStatus)
            {
                case FT_STATUS.FT_OK:
                    return "SUCCESS";
                    
                case FT_STATUS.FT_INVALID_HANDLE:
                    return "Invalid handle for FTDI device.";
                   
                case FT_STATUS.FT_DEVICE_NOT_FOUND:
                    return "FTDI device not found.";
                    
                case FT_STATUS.FT_DEVICE_NOT_OPENED:
                    return "FTDI device not opened.";
                    
                case FT_STATUS.FT_IO_ERROR:
                    return "FTDI device IO error.";
                    
                case FT_STATUS.FT_INSUFFICIENT_RESOURCES:
                    return "Insufficient resources.";
                   
                case FT_STATUS.FT_INVALID_PARAMETER:
                    return "Invalid parameter for FTD2XX function call.";
                    
                case FT_STATUS.FT_INVALID_BAUD_RATE:
                    return "Invalid Baud rate for FTDI device.";
                   
                case FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_ERASE:
                    return "FTDI device not opened for erase.";
                    
                case FT_STATUS.FT_DEVICE_NOT_OPENED_FOR_WRITE:
                    return "FTDI device not opened for write.";
                    
                case FT_STATUS.FT_FAILED_TO_WRITE_DEVICE:
                    return "Failed to write to FTDI device.";
                    
                case FT_STATUS.FT_EEPROM_READ_FAILED:
                    return "Failed to read FTDI device EEPROM.";
                   
                case FT_STATUS.FT_EEPROM_WRITE_FAILED:
                    return "Failed to write FTDI device EEPROM.";
                    
                case FT_STATUS.FT_EEPROM_ERASE_FAILED:
                    return "Failed to erase FTDI device EEPROM.";
                    
                case FT_STATUS.FT_EEPROM_NOT_PRESENT:
                    return "No EEPROM fitted to FTDI device.";
                    
                case FT_STATUS.FT_EEPROM_NOT_PROGRAMMED:
                    return "FTDI device EEPROM not programmed.";
                    
                case FT_STATUS.FT_INVALID_ARGS:
                    return "Invalid arguments for FTD2XX function call.";
                    
                case FT_STATUS.FT_OTHER_ERROR:
                    return "An unexpected error has occurred when trying to communicate with the FTDI device.";
                    
                default:
                    return  "UNKNOWN ERROR CODE";
                    
            }
        }

    }
}
