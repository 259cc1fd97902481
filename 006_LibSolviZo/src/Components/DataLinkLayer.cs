/*
 * Frames payloads for a point-to-point link: each frame is a header byte holding a command and a
 * frame ID, then the payload, then a big-endian CRC16, and the whole frame is COBS-encoded so the
 * delimiter byte only marks frame ends. Init must run first; it fixes the field layout, stores the
 * physical send callback and creates the CRC engine. Send encodes a data frame, passes it to the
 * callback and then blocks further sends until Receive sees an ACK with the same frame ID or
 * Timeout clears the wait. Receive decodes incoming frames and answers valid data frames with an
 * ACK through the same callback. Byte buffers pass between these steps as strings of two
 * characters per byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LibSolviZo.Helpers;
using LibSolviZo.Models;

namespace LibSolviZo.Components
{
    internal class DataLinkLayer
    {
        #region "Privates"

					/// <summary>
					/// _DH_size and _DT_size are the header and trailer byte counts; they set the
					/// usable payload size and the minimum decoded length a frame needs to be
					/// checked.
					/// </summary>
					private int _DH_size;
		private int _DT_size;
		/// <summary>
		/// Frame ID of the data frame awaiting an ACK; Receive only accepts an ACK whose ID matches
		/// it. The initial 4 lies outside the 0 to 3 IDs that Send produces.
		/// </summary>
		private int _waiting_for = 4;
		/// <summary>
		/// _CMD_Mask and _ID_Mask split the header byte: with the Init values 0xE0 and 0x1F, the
		/// top three bits are the command and the low five bits are the frame ID.
		/// </summary>
		private int _CMD_Mask;
		private int _ID_Mask;
		/// <summary>
		/// Counts acknowledged data frames. Only a matching ACK increments it, so after a Timeout
		/// the next Send reuses the same frame ID.
		/// </summary>
		private int _frame_cnt = 0;
		private byte _COBS_Delimiter;
		/// <summary>
		/// True from a successful Send until a matching ACK or a Timeout. While it is set, Send
		/// throws and incoming data frames are decoded but not acknowledged.
		/// </summary>
		private bool _waiting_ack = false;

		private BCLLogger _Logger;
		private Nito.HashAlgorithms.CRC16 _crc16;
		private Action<byte[]> _phy_send;
		/// <summary>
		/// Payload bytes that fit in one frame: the frame size given to Init minus the header and
		/// trailer sizes.
		/// </summary>
		private int _max_data_size;

		#endregion

        /// <summary>
        /// Command Frame identifiers
        /// </summary>
        public int CMD_Data { get; private set; }
        public int CMD_ACK { get; private set; }

        public DataLinkLayer()
        {
         

        }

				/// <summary>
		/// Initialise the class, must be called before anything else
		/// </summary>
        public BCLResponse Init(int dl_frame_size, Action<byte[]> phy_send, BCLLogger pLogger = null)
        {
            try
            {

                _Logger = pLogger;

                // Init overwrites the command codes, sizes, masks and delimiter, so values set
                // through Configure only last when Configure runs after Init.
                CMD_Data = 32;
                CMD_ACK = 128;

                _DH_size = 1;
                _DT_size = 2;

                _CMD_Mask = 224;
                _ID_Mask = 31;
                _COBS_Delimiter = 0;

                // Without a callback, Init returns an error response before the CRC engine is
                // created, so Send and Receive need a successful Init.
                if (phy_send != null)
                {
                    _phy_send = phy_send;
                }
                else
                {
                    return new BCLResponse(ErrorCode.USE_ERROR, "No PhysicalLink supplied");
                }

                // For example, a frame size of 20 leaves 20 - 1 - 2 = 17 payload bytes. Send's
                // size check adds the same header and trailer sizes back.
                _max_data_size = dl_frame_size - _DH_size - _DT_size;

                Log(LocalLogLevel.Level2, "Init", $"Datalink successfully initialized with Frame_Size={dl_frame_size}");
                _crc16 = new Nito.HashAlgorithms.CRC16();
				return new BCLResponse();

            }
            catch (Exception ex) { throw ex; }


        }

        /// <summary>
		/// Modifies the internal parameters of the class in set
		/// </summary>
		/// <param name="pParams"></param>
		/// <returns></returns>
    
		public bool Configure(IEnumerable<KeyValuePair<string, object>> pParams)
        {
            try
            {
                // Unknown keys are ignored, and a value that Convert cannot handle throws.
                // _max_data_size keeps the value Init computed even if DH_size or DT_size change
                // here.
                foreach (var pair in pParams)
                {
                    switch (pair.Key)
                    {
                        case "DH_size":
                            _DH_size = Convert.ToInt32(pair.Value);
                            break;
                        case "DT_size":
                            _DT_size = Convert.ToInt32(pair.Value);
                            break;
                        case "CMD_Mask":
                            _CMD_Mask = Convert.ToInt32(pair.Value);
                            break;
                        case "ID_Mask":
                            _ID_Mask = Convert.ToInt32(pair.Value);
                            break;
                        case "COBS_Delimiter":
                            _COBS_Delimiter = Convert.ToByte(pair.Value);
                            break;
                        case "CMD_Data":
                            CMD_Data = Convert.ToInt32(pair.Value);
                            break;
                        case "CMD_ACK":
                            CMD_ACK = Convert.ToInt32(pair.Value);
                            break;
                    }
                }
                return true;
            }
            catch (Exception ex) { throw ex; }

        }

        /// <summary>
		/// Processes a receiving buffer, creates the rx response and acknowledges the received message if needed
		/// </summary>
		/// <param name="pBuffer">Buffer to process</param>
		/// <returns></returns>
        public DatalinkInfo Receive(IEnumerable<byte> pBuffer)
        {
                        try
            {
                // The cast needs the argument to be a byte array; any other IEnumerable<byte>
                // throws InvalidCastException.
                byte[] _buffer = (byte[])pBuffer;
                string cleanbuffer = _buffer.ByteArrayToString();
                Log(LocalLogLevel.Level2, "Receive", $"Rx Initial buffer {cleanbuffer.SprintBuffer()}");
               

                DatalinkInfo DLInfo = new DatalinkInfo(cleanbuffer, false, 0, 4);
                // While an ACK is awaited, only a valid ACK carrying the awaited frame ID ends the
                // wait. Any other frame is decoded and returned without an ACK being sent.
                if (_waiting_ack)
                {
                    DLInfo = internalDecode(DLInfo);
                    if (DLInfo.valid && DLInfo.command == CMD_ACK && _waiting_for == DLInfo.frame_id)
                    {
                        _waiting_ack = false;
                        // The low two bits of the counter give the next frame ID, so IDs cycle 0,
                        // 1, 2, 3, 0.
                        _frame_cnt++;
                    }
                }
                else
                {
                    DLInfo = internalDecode(DLInfo);

                    // A valid data frame is answered at once: an ACK with the same frame ID is
                    // encoded and passed to the physical callback. The encoded ACK is also kept in
                    // DLInfo.ack for the caller.
                    if (DLInfo.valid && DLInfo.command == CMD_Data)
                    {
                        Log(LocalLogLevel.Level2, "Receive", "Acknowledging received Data");
                        DLInfo.ack = new DatalinkInfo("", true, CMD_ACK, DLInfo.frame_id);
                        DatalinkInfo info = (DatalinkInfo)DLInfo.ack;
                        DLInfo.ack = internalEncode(info);
                        _phy_send(DLInfo.ack.enc_buf.getBytesFromString());
                    }
                }

                return DLInfo;
}
            catch (Exception ex) { throw ex; }

                    }

        /// <summary>
		/// Processes the sending buffer
		/// </summary>
		/// <param name="pBuffer">Buffer to process</param>
		/// <returns></returns>
        public DatalinkInfo Send(IEnumerable<byte> pBuffer)
        {
            try
            {
                byte[] _buffer = (byte[])pBuffer;
                // The frame ID is the low two bits of the acknowledged-frame counter; for example,
                // a counter of 5 gives ID 1.
                DatalinkInfo DLInfo = new DatalinkInfo(_buffer.ByteArrayToString(), true, CMD_Data, _frame_cnt & 0b11);

                if (!_waiting_ack)
                {
                    DLInfo = internalEncode(DLInfo);

                    // The encoded frame holds the header, payload and CRC, plus one leading COBS
                    // code byte and one closing delimiter. The payload plus 5 bytes must therefore
                    // fit in the Init frame size: with a size of 20, payloads of up to 15 bytes
                    // pass and longer ones throw PHY_WRITE_FAIL.
                    if ((DLInfo != null) && (DLInfo.enc_buf.Length / 2 <= _max_data_size + _DH_size + _DT_size))
                    {
                        Log(LocalLogLevel.Level2, "Send", $"Tx Final buffer {DLInfo.enc_buf.SprintBuffer()}");
                        // From here on, Send is blocked until Receive sees an ACK with this frame
                        // ID or Timeout is called.
                        _waiting_ack = true;
                        _waiting_for = _frame_cnt & 0b11;
                        _phy_send(DLInfo.enc_buf.getBytesFromString());
                    }
                    else
                    {
                        Log(LocalLogLevel.Level0, "Send", $"Failed to send buffer ");
                        throw new BCLException(ErrorCode.CRITIC_ERROR, "PHY_WRITE_FAIL");

                    }
                    return DLInfo;
                }
                else
                {
                    Log(LocalLogLevel.Level0, "Send", "Tx Layer is in Wait for ACK mode, send command ignored ");
                    // Sending while an ACK is awaited throws instead of queuing the data; the
                    // caller must wait for the ACK or call Timeout first.
                    throw new BCLException(ErrorCode.TECH_DLK_ERROR, "DL_WAIT_ACK_DELAY");

                }
            }
            catch (Exception ex) { throw ex; }

        }

        /// <summary>
		/// Resets the Channel Access Flag, allowing the next packet to be transmitted
		/// </summary>
            public void Timeout()
        {
            try
            {
                // Only the wait flag changes and _frame_cnt is not advanced, so a retry after a
                // timeout sends the same frame ID.
                _waiting_ack = false;
            }
            catch (Exception ex) { throw ex; }



                    }

        /// <summary>
        /// Preparation of Offset COBS-Encoded Buffer 
        /// </summary>
        /// <param name="dl"></param>
        /// <returns></returns>
        private DatalinkInfo internalEncode(DatalinkInfo dl)
        {
            try
            {
                // Layout before stuffing: one header byte, then the payload, then two CRC bytes.
                List<byte> _buffer = new List<byte>();

                // The header ORs the command and the ID. For example, CMD_Data 32 with ID 2 gives
                // 0x22. The ID must stay within the ID mask bits to decode back unchanged.
                _buffer.Add(Convert.ToByte(dl.command | dl.frame_id));


                _buffer.AddRange(Convertor.getBytesFromString(dl.dec_buf));
                Log(LocalLogLevel.Level1, "internalEncode", $"Tx DH={Utils.RenderHexFormat(_buffer[0])}");
               

                // The CRC covers the header and payload. The hash bytes are read as a host-order
                // ushort and repacked big-endian, so the wire carries the numeric CRC high byte
                // first.
                byte[] checksum = _crc16.ComputeHash(_buffer.ToArray());
                int nchecksum = BitConverter.ToUInt16(checksum, 0);

                dl.crc = checksum;
                dl.frame_crc = dl.crc;

                List<object> q = new List<object>(); q.Add(nchecksum);
                byte[] packed_crc = StructConverter.Pack(">H", q.ToArray()); //checksum in big-endian
                Log(LocalLogLevel.Level1, "internalEncode", $"Tx DT={Utils.RenderHexFormat(packed_crc[0])} {Utils.RenderHexFormat(packed_crc[1])}");
                _buffer.AddRange(packed_crc);

                // The output has one extra leading code byte and one trailing byte left at zero as
                // the frame delimiter, hence Count + 2.
                int _zeros = _buffer.Count + 2;
                List<byte> _tbuffer = new List<byte>();

                for (int i = 0; i < _zeros; i++) _tbuffer.Add(0);

                byte[] retour = _tbuffer.ToArray();

                // nbctr is the next output position, szctr is the position of the pending code
                // byte, and code is the distance from that code byte to the next delimiter in the
                // source.
                int nbctr = 1; 
                int sidx = 0; 
                int szctr = 0; 
                int code = 1;
                
                while (sidx < _buffer.Count && nbctr <= _zeros)
                {
                    // A delimiter is not copied: its slot becomes the next code byte, and the
                    // previous code byte receives the run length. For example, source 20 00 12 34
                    // encodes to 02 20 03 12 34 00.
                    if (_buffer[sidx] == _COBS_Delimiter)
                    {
                        Log(LocalLogLevel.Level3, "internalEncode", $"COBS delimiter found at position {nbctr}");
                        retour[szctr] = Convert.ToByte(code);

                        Log(LocalLogLevel.Level3, "internalEncode", $"Wrote offset 0x{code.ToString("X")} at position {szctr}");
                        code = 1;
                        szctr = nbctr;
                    }
                    else
                    {
                        retour[nbctr] = Convert.ToByte(_buffer[sidx]);
                        code++;
                    }

                    nbctr++;
                    sidx++;
                }

                // Writes the length of the last run; the final output byte stays zero.
                retour[szctr] = Convert.ToByte(code);


                dl.enc_buf = retour.ByteArrayToString();

                return dl;
            }
            catch (Exception ex) { throw ex; }

        }

				/// <summary>
		/// Decodes received COBS-encoded buffer and validates the received frame 
		/// </summary>
		/// <param name="dl">Data representing the received message</param>
		/// <returns></returns>
        private DatalinkInfo internalDecode(DatalinkInfo dl)
        {
            try
            {
                //Check CRC and extract CRC
                int index = 0;
                byte[] decode;
                dl.dec_buf = "";
                string buffer_tbd = dl.enc_buf;
                // One leading and one trailing zero byte are stripped as frame delimiters; each
                // takes two characters in the string form.
                if (buffer_tbd.StartsWith("00"))
                    buffer_tbd = buffer_tbd.Substring(2);

                if (buffer_tbd.EndsWith("00"))
                    buffer_tbd = buffer_tbd.Remove(buffer_tbd.Length - 2, 2);


                List<byte> buffer = Convertor.getListBytesFromString(buffer_tbd);

                List<byte> retour = new List<byte>();

                bool checkdone = true;
                // Each code byte val is followed by val - 1 data bytes, and a delimiter is
                // restored after every block, including the last. For example, 02 20 03 12 34
                // decodes to 20 00 12 34 00.
                while (index < buffer.Count)
                {
                    int val = Convert.ToInt32(buffer[index]);
                    // A code byte must not be zero or point past the end of the buffer. Otherwise
                    // the frame is rejected and index records where decoding stopped.
                    if ((val > 0) && (((index + val) <= buffer.Count) || (val == 1)))
                    {
                        int valsize = val - 1;
                        index++;
                        decode = new byte[valsize];
                        buffer.CopyTo(index, decode, 0, valsize);
                        retour.AddRange(decode);
                        index += (val - 1);
                        retour.Add(Convert.ToByte(_COBS_Delimiter));
                    }
                    else
                    {
                        dl.dec_buf = null;
                        checkdone = false;
                        break;
                    }

                }

                if (checkdone)
                    dl.dec_buf = Convertor.ByteArrayToString(retour.ToArray());

                // At least a header and a CRC must remain, besides the extra delimiter, for the
                // frame to be checked. Anything shorter is marked invalid.
                if ((dl.dec_buf != null) && (dl.dec_buf.Length / 2 > _DH_size + _DT_size))
                {
                    byte[] tbuffer = Convertor.getBytesFromString(dl.dec_buf);
                    // Drops the delimiter that was added after the final block.
                    tbuffer = Utils.GetSubArray(tbuffer, 0, tbuffer.Length - 1);
                    dl.dec_buf = Convertor.ByteArrayToString(tbuffer);
                    Log(LocalLogLevel.Level2, "internalDecode", $"Rx COBS decoded buffer {dl.dec_buf.SprintBuffer()}");

                    // The last two bytes are the big-endian CRC. Both the received value and the
                    // recomputed value are turned into bytes with BitConverter, so the comparison
                    // is between numeric values.
                    object[] obj = StructConverter.Unpack(">H", tbuffer, (tbuffer.Length - 2));
                    ushort checksum = Convert.ToUInt16(obj[0]);
                    dl.frame_crc = BitConverter.GetBytes(checksum);
                    

                    byte[] shortbuffer = Utils.GetSubArray(tbuffer, 0, tbuffer.Length - 2);
                    byte[] t_checksum = _crc16.ComputeHash(shortbuffer);
                    ushort nchecksum = BitConverter.ToUInt16(t_checksum, 0);
                    dl.crc = BitConverter.GetBytes(nchecksum);


                    

                    // A CRC mismatch only clears valid. The header fields are still decoded below,
                    // so callers must check valid.
                    if (!Utils.CompareByteArray(dl.crc, dl.frame_crc))
                    {
                        dl.valid = false;
                        Log(LocalLogLevel.Level0, "internalDecode", $"CRC mismatch Rx:{dl.frame_crc} Computed:{dl.crc}");
                    }

                    Log(LocalLogLevel.Level1, "internalDecode", $"Rx DT={Utils.RenderHexFormat(BitConverter.ToUInt16(dl.frame_crc) >> 8)} {Utils.RenderHexFormat(dl.frame_crc.ByteArrayToInt() & 0xFF)}");


                    int nFID = Convert.ToInt32(tbuffer[0]);
                    Log(LocalLogLevel.Level1, "internalDecode", $"Rx DH {Utils.RenderHexFormat(nFID)}");

                    // For example, header 0x82 yields frame ID 2 and command 128, which is CMD_ACK
                    // with the Init values.
                    dl.frame_id = nFID & _ID_Mask;
                    Log(LocalLogLevel.Level3, "internalDecode", $"Frame ID {dl.frame_id}");

                    dl.command = nFID & _CMD_Mask;
                    Log(LocalLogLevel.Level3, "internalDecode", $"Cmd ID {dl.command}");
                    dl.command_name = DatalinkInfo.CmdName(dl.command & _CMD_Mask);

                    //delete leading command byte
                    tbuffer = Utils.GetSubArray(tbuffer, 1, tbuffer.Length - 1);
                    //delete checkum
                    tbuffer = Utils.GetSubArrayFromEnd(tbuffer, 2);
                    //re-create string
                    dl.dec_buf = Convertor.ByteArrayToString(tbuffer);

                    // IDs of 4 and above fit the ID mask but are rejected, matching the 0 to 3
                    // range that Send produces.
                    if (dl.frame_id >= 4)
                    {
                        Log(LocalLogLevel.Level0, "internalDecode", $"Invalid Frame ID ({dl.frame_id})");
                        dl.valid = false;
                    }
                }
                else
                {
                    dl.valid = false;
                    // cobs_invalid records where decoding stopped: the position of the bad code
                    // byte after a COBS failure, or the buffer length when decoding succeeded but
                    // the frame was too short.
                    dl.cobs_invalid = index;
                    dl.dec_buf = null;
                }


                return dl;
            }
            catch (Exception ex) { throw ex; }

        }

        #region "Internal Functions"

        /// <summary>
        /// Logging is skipped when Init received no logger; every entry uses the PTP tag.
        /// </summary>
        private void Log(LocalLogLevel level, string sOperation, string sTrace)
        {
            if (_Logger != null)
                _Logger.Log(level, "PTP", sOperation, sTrace);
        }
        #endregion

    }
}    
