/*
 * Runs the connection state machine of the PTP network layer and builds and parses its packets.
 * Each packet starts with a command byte and a byte holding pid in the low nibble and tid in the
 * high nibble. Init sets the local ID, the payload size and the packed version, so it must follow
 * any Configure call that changes the version or the header size. Connect, Disconnect, Echo and
 * Send only build encoded NetworkInfo objects for the caller to transmit. Receive decodes incoming
 * packets, filters them by tid and moves the state between idle, connection request and connected.
 * Malformed ACK, NACK or connection packets make the decoder throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibSolviZo.Helpers;
using LibSolviZo.Models;

namespace LibSolviZo.Components
{
	/// <summary>
	/// Implements the internal class for PTP Network Layer
	/// </summary>
	internal class NetworkLayer
	{
		#region Privates
		/// <summary>
		/// These command byte values are compared with the decoded command in Receive,
		/// internalEncode and internalDecode to choose each packet's layout.
		/// </summary>
		private const int CMD_CONNECT = 192;
		private const int CMD_CONN_REP = 193;
		private const int CMD_DATA = 196;
		private const int CMD_DISCONNECT = 197;
		private const int CMD_ACK = 208;
		private const int CMD_NACK = 223;

		private readonly NetworkLayerConfig _NetworkLayerConfig;
		/// <summary>
		/// Receive and IsConnected rely on the enum's numeric order: every state at or above
		/// STATE_CONNECTED counts as connected.
		/// </summary>
		private NetworkLayerState _State;
		/// <summary>
		/// Init replaces this with the response delay divided by 1000 when that delay is positive.
		/// Because of integer division, 5000 gives 5 and 999 gives 0.
		/// </summary>
		private int _NL_DWORD = 31536000;
		private BCLLogger _Logger;

		/// <summary>
		/// The version packed by Init, big-endian, with major in bits 11 to 15, minor in bits 6 to
		/// 10 and micro in bits 0 to 5. Major 1, minor 2, micro 3 gives 0x0883, sent as 08 83.
		/// </summary>
		private byte[] _Version;
		/// <summary>
		/// Payload bytes per packet. It starts as the Init packet size minus the header size and is
		/// replaced by the peer's advertised size minus the header size when a CONN_REP arrives.
		/// </summary>
		private int _Max_data_size;
		private int _Pid;
		/// <summary>
		/// The peer's ID, placed as tid in outgoing packets; it stays 0 until a CONN_REP supplies
		/// the peer's pid.
		/// </summary>
		private int _TargetID;
		#endregion

		#region Constructor
		/// <summary>
		/// Public constructor
		/// </summary>
		public NetworkLayer()
		{
			_NetworkLayerConfig = new NetworkLayerConfig();
		}
		#endregion

		#region Public Functions

		/// <summary>
		/// Initialises internal parameters, must be called before anything else
		/// </summary>
		/// <param name="nw_packet_size">Maximum packet size</param>
		/// <param name="nw_Pid">The local ID</param>
		/// <param name="nw_wait_rsp_delay">The delay for the connect rep in microseconds</param>
		/// <param name="nw_inter_packet_delay">The inter-packet delay in microseconds</param>
		/// <param name="pLogger">An instance of a Logger</param>

		public BCLResponse Init(int nw_packet_size, int nw_Pid = 2, int nw_wait_rsp_delay = 0, int nw_inter_packet_delay = 0, BCLLogger pLogger = null)
		{
			try
			{
				_Logger = pLogger;
				_Pid = nw_Pid;

				if (nw_wait_rsp_delay > 0)
				{
					_NL_DWORD = nw_wait_rsp_delay / 1000;
				}

				int nw_idt = nw_inter_packet_delay / 1000;

				_State = NetworkLayerState.STATE_IDLE;
				_Max_data_size = nw_packet_size - _NetworkLayerConfig.NH_size;
				List<object> q = new List<object>(); q.Add(((_NetworkLayerConfig.major) << 11 | (_NetworkLayerConfig.minor) << 6 | (_NetworkLayerConfig.micro)));
				_Version = StructConverter.Pack(">H", q.ToArray());
				_TargetID = 0;
				Log(LocalLogLevel.Level2, "Init", $"Network successfully initialized with Frame_Size={nw_packet_size} , NWRD={_NL_DWORD * 1000} ms and NIPD={nw_idt * 1000} ms");
				return new BCLResponse();
			}
			catch (Exception ex) { throw ex; }

		}

		/// <summary>
		/// Modifies the internal parameters of the class
		/// </summary>
		/// <param name="pParams"></param>
		/// <returns></returns>
		public bool Configure(IEnumerable<KeyValuePair<string, object>> pParams)
		{
			try
			{
				// Unknown keys are ignored. Version and NH_size changes only reach _Version and
				// _Max_data_size through a later Init, while CONNECT packets copy the version
				// fields at encode time.
				foreach (var pair in pParams)
				{
					switch (pair.Key)
					{
						case "NL_major":
							_NetworkLayerConfig.major = Convert.ToByte(pair.Value);
							break;
						case "NL_minor":
							_NetworkLayerConfig.minor = Convert.ToByte(pair.Value);
							break;
						case "NL_micro":
							_NetworkLayerConfig.micro = Convert.ToByte(pair.Value);
							break;
						case "NL_NH_size":
							_NetworkLayerConfig.NH_size = Convert.ToByte(pair.Value);
							break;
					}
				}
				return true;
			}
			catch (Exception ex) { throw ex; }

		}

		/// <summary>
		/// Verifies if the state machine is connected to the remote port
		/// </summary>
		/// <returns></returns>
		public bool IsConnected()
		{
			return ((int)_State >= (int)NetworkLayerState.STATE_CONNECTED);
		}

		/// <summary>
		/// Sends the Connect Request
		/// </summary>
		/// <returns></returns>
		public NetworkInfo Connect(double dwad = 0, double nwrd = 0, int twrd = 0)
		{
			try
			{
				if (!IsConnected())
				{
					// Connect is allowed in any state below STATE_CONNECTED. The packet goes to
					// tid 0 and advertises the full packet size, meaning _Max_data_size plus the
					// header size, along with the three timing values.
					NetworkInfo retour = new NetworkInfo("", true, _Pid, PtpCommand.CMD_CONNECT, 0, _Max_data_size + _NetworkLayerConfig.NH_size, dwad, nwrd, twrd);
					retour = internalEncode(retour);
					if (retour != null)
					{
						// The state changes when the packet is built, not when it is sent. Only a
						// CONN_REP or a NACK in Receive leaves STATE_CONN_REQ.
						_State = NetworkLayerState.STATE_CONN_REQ;
					}
					return retour;
				}
				else
				{
					Log(LocalLogLevel.Level0, "Connect", "Connect failed : Already connected");
					throw new BCLException(ErrorCode.TECH_NWK_ERROR, "ALREADY_CONNECTED");
				}
			}
			catch (Exception ex) { throw ex; }

		}

		/// <summary>
		/// Sends the Disconnect request
		/// </summary>
		/// <returns></returns>
		public NetworkInfo Disconnect()
		{
			try
			{
				if (IsConnected())
				{
					NetworkInfo retour = new NetworkInfo("", true, _Pid, PtpCommand.CMD_DISCONNECT, _TargetID, 0, 0, 0, 0);
					retour = internalEncode(retour);
					if (retour != null)
					{
						// The layer returns to idle as soon as the DISCONNECT packet is built,
						// without waiting for a reply.
						_State = NetworkLayerState.STATE_IDLE;
					}
					return retour;
				}
				else
				{
					Log(LocalLogLevel.Level0, "Disconnect", "Disconnect failed : Already disconnected");
					throw new BCLException(ErrorCode.TECH_NWK_ERROR, "ALREADY_DISCONNECTED");
				}
			}
			catch (Exception ex) { throw ex; }

		}

		/// <summary>
		/// Sends an ECHO message
		/// </summary>
		/// <returns></returns>
		public NetworkInfo Echo()
		{
			try
			{
				if (IsConnected())
				{
					NetworkInfo retour = new NetworkInfo("", true, _Pid, PtpCommand.CMD_ECHO, _TargetID, 0, 0, 0, 0);
					retour = internalEncode(retour);
					return retour;
				}
				else
				{
					Log(LocalLogLevel.Level0, "Echo", "Echo failed : Not connected");
					// Echo and Send return null when not connected, whereas Connect and Disconnect
					// throw.
					return null;
				}
			}
			catch (Exception ex) { throw ex; }

		}

		/// <summary>
		/// Processes a receiving buffer, creates the rx response and acknowledges the received message if needed
		/// </summary>
		/// <param name="pBuffer">Buffer to process</param>
		/// <returns></returns>
		public NetworkInfo Receive(IEnumerable<byte> pBuffer)
		{
			try
			{
				byte[] _buffer = (byte[])pBuffer;
				// The argument must be a byte array for the cast to succeed. Decoding errors
				// propagate as BCLException.
				NetworkInfo retour = new NetworkInfo(_buffer.ByteArrayToString(), false, 0, PtpCommand.CMD_TIMEOUT, 0, 0, 0, 0, 0);
				retour = internalDecode(retour);

				// Packets whose tid is not the local ID are dropped. NACKs are the exception and
				// are passed on whatever their tid.
				if ((retour.command != CMD_NACK) && (retour.tid != _Pid))
				{
					Log(LocalLogLevel.Level0, "Receive", "Incorrect address received");
					return null;
				}

				// This layer only initiates connections, so an incoming CONNECT is dropped.
				if (retour.command == CMD_CONNECT)
				{
					Log(LocalLogLevel.Level0, "Receive", "Unsupported CONNECT frame received");
					return null;
				}

				if (_State == NetworkLayerState.STATE_CONN_REQ)
				{
					// A CONN_REP completes the handshake. The peer's pid becomes the target, and
					// its advertised packet size sets the payload limit; for example, 64 with
					// NH_size 2 gives 62. An ACK for the caller to send is stored in retour.ack.
					if (retour.command == CMD_CONN_REP)
					{
						_TargetID = retour.pid;
						_Max_data_size = retour.PacketMaxSize - _NetworkLayerConfig.NH_size;
						retour.ack = internalEncode(new NetworkInfo("", true, _Pid, PtpCommand.CMD_ACK, _TargetID, 0, 0, 0, 0));
						_State = NetworkLayerState.STATE_CONNECTED;
						return retour;
					}
					else if (retour.command == CMD_NACK)
					{
						// A NACK during the request drops back to idle and is returned so the
						// caller can read its error code.
						_State = NetworkLayerState.STATE_IDLE;
						return retour;
					}
					else
					{
						// Any other packet during the request is logged and dropped.
						Log(LocalLogLevel.Level0, "Receive", $"Received Unexpected frame : {PtpLabels.CmdName(retour.command)} instead of {PtpLabels.CmdName(CMD_CONN_REP)}");
						return null;
					}
				}

				// A DISCONNECT from the peer returns the layer to idle, and the packet is still
				// returned to the caller.
				if ((_State >= NetworkLayerState.STATE_CONNECTED) && (retour.command == CMD_DISCONNECT))
				{
					_State = NetworkLayerState.STATE_IDLE;
				}
				return retour;
			}
			catch (Exception ex) { throw ex; }

		}

		/// <summary>
		/// Processes the sending buffer
		/// </summary>
		/// <param name="pBuffer">Buffer to process</param>
		/// <returns></returns>
		public NetworkInfo Send(IEnumerable<byte> pBuffer)
		{
			try
			{
				byte[] _buffer = (byte[])pBuffer;
				if (IsConnected())
				{
					// The payload follows the two header bytes unchanged and is addressed to the
					// connected peer.
					NetworkInfo retour = new NetworkInfo(_buffer.ByteArrayToString(), true, _Pid, PtpCommand.CMD_DATA, _TargetID, 0, 0, 0, 0);
					retour = internalEncode(retour);
					return retour;
				}
				else
				{
					Log(LocalLogLevel.Level0, "Receive", "Send failed : Not connected");
					return null;
				}

			}
			catch (Exception ex) { throw ex; }

		}

		#endregion

		#region "Private Functions"
		/// <summary>
		/// NetworkInfo class encoder
		/// </summary>
		/// <param name="nw">Buffer and command to prepare</param>
		/// <returns></returns>
		private NetworkInfo internalEncode(NetworkInfo nw)
		{
			try
			{
				List<byte> buffer = new List<byte>();
				buffer.Add(Convert.ToByte(nw.command));
				// pid fills the low nibble and tid the high nibble; for example, pid 2 and tid 5
				// give 0x52. Both must stay within 0 to 15: a larger pid spills into the tid bits,
				// and a tid of 16 or more makes Convert.ToByte throw OverflowException.
				buffer.Add(Convert.ToByte(nw.pid | (nw.tid << 4)));
				Log(LocalLogLevel.Level1, "internalEncode", $"Tx NH={Utils.RenderHexFormat(buffer[0])} {Utils.RenderHexFormat(buffer[1])}");
				if (nw.command == CMD_DATA)
				{
					buffer.AddRange(Convertor.getBytesFromString(nw.dec_buf));
				}
				if (nw.command == CMD_ACK)
				{
					// An ACK carries a single status byte of 0, which internalDecode requires
					// exactly.
					buffer.Add(Convert.ToByte(0));
					nw.err_name = "OK";
				}
				if (nw.command == CMD_NACK)
				{
					// A NACK carries one error-code byte, and its name is resolved for the caller.
					buffer.Add(Convert.ToByte(nw.err_code));
					nw.err_name = PtpLabels.ErrorName((int)nw.err_code);
				}
				if (nw.command == CMD_CONNECT)
				{
					buffer.AddRange(_Version);
					nw.stack_version_major = _NetworkLayerConfig.major;
					nw.stack_version_minor = _NetworkLayerConfig.minor;
					nw.stack_version_micro = _NetworkLayerConfig.micro;
				}
				if (nw.command == CMD_CONN_REP || nw.command == CMD_CONNECT)
				{
					// Attribute byte: bit 0 is auth_enable, bit 2 arq_enable, bit 4 topology and
					// bit 5 traffic_shaping. For example, auth and arq on with topology 1 gives 1
					// + 4 + 16 = 0x15. The size and the three timing values follow as single
					// bytes, so each must lie in 0 to 255 or Convert.ToByte throws.
					int att = Convert.ToInt32(nw.auth_enable);
					att += Convert.ToInt32(nw.arq_enable) << 2;
					att += Convert.ToInt32(nw.traffic_shaping) << 5;
					att += nw.topology << 4;
					buffer.Add(Convert.ToByte(att));
					buffer.Add(Convert.ToByte(nw.PacketMaxSize));
					buffer.Add(Convert.ToByte(nw.DWAD));
					buffer.Add(Convert.ToByte(nw.NWRD));
					buffer.Add(Convert.ToByte(nw.TWRD));
				}
				nw.enc_buf = buffer.ToArray().ByteArrayToString();
				return nw;
			}
			catch (Exception ex) { throw ex; }

		}

		/// <summary>
		/// NetworkInfo class decoder
		/// </summary>
		/// <param name="nw">NetworkInfo to decode</param>
		/// <returns></returns>
		private NetworkInfo internalDecode(NetworkInfo nw)
		{
			try
			{
				byte[] buffer = Convertor.getBytesFromString(nw.enc_buf);
				// A buffer shorter than the configured header size throws INCOMPATIBLE_BUF_SIZE.
				if (buffer.Length >= _NetworkLayerConfig.NH_size)
				{
					nw.command = Convert.ToInt32(buffer[0]);
					nw.command_name = PtpLabels.CmdName(nw.command);
					int nipid = buffer[1];
					nw.pid = nipid & 0x0F;
					nw.tid = nipid >> 4;
					// mbuffer holds everything after the two header bytes; the command-specific
					// checks below validate its length.
					byte[] mbuffer = Utils.GetSubArray(buffer, 2, buffer.Length - 2);
					nw.dec_buf = mbuffer.ByteArrayToString();

					if (nw.command == CMD_ACK)
					{
						// An ACK is only accepted with exactly one zero byte after the header;
						// anything else throws.
						if ((mbuffer.Length == 1) && (mbuffer[0] == 0))
						{
							nw.err_code = PtpError.PTP_ERROR_NONE;
							nw.err_name = "OK";
							nw.dec_buf = "";
						}
						else
						{
							Log(LocalLogLevel.Level0, "internalDecode", "Illegal ACK encoding received");
							throw new BCLException(ErrorCode.TECH_NWK_ERROR, "ALREADY_CONNECTED");
						}
					}
					if (nw.command == CMD_NACK)
					{
						// A NACK must carry exactly one byte that PtpLabels.CheckErrorCode
						// accepts.
						if ((mbuffer.Length == 1) && PtpLabels.CheckErrorCode(mbuffer[0]))
						{
							nw.err_code = (PtpError)mbuffer[0];
							nw.err_name = PtpLabels.ErrorName((int)nw.err_code);
							nw.dec_buf = "";
						}
						else
						{
							Log(LocalLogLevel.Level0, "internalDecode", "Illegal NACK encoding received");
							throw new BCLException(ErrorCode.TECH_NWK_ERROR, "ILLEGAL_NACK");
						}
					}
					if (nw.command == CMD_CONNECT)
					{
						if (mbuffer.Length >= 7)
						{
							// The first two payload bytes are the big-endian version, split with
							// the same bit layout as _Version.
							byte[] version = Utils.GetSubArray(mbuffer, 0, 2);
							object[] v = StructConverter.Unpack(">H", version);
							int dversion = Convert.ToUInt16(v[0]);
							nw.stack_version_major = dversion >> 11;
							nw.stack_version_minor = (dversion >> 6) & 0x1F;
							nw.stack_version_micro = dversion & 0x3F;
							byte[] sbuffer = Utils.GetSubArray(mbuffer, 2, mbuffer.Length - 2);
							nw.dec_buf = sbuffer.ByteArrayToString();
						}
						else
						{
							Log(LocalLogLevel.Level0, "internalDecode", "Illegal CONNECT encoding received");
							throw new BCLException(ErrorCode.TECH_NWK_ERROR, "ILLEGAL_CONNECT");
						}
					}
					if (nw.command == CMD_CONN_REP || nw.command == CMD_CONNECT)
					{
						// For a CONN_REP, these are the five bytes that internalEncode writes:
						// attributes, PacketMaxSize, DWAD, NWRD and TWRD. A shorter payload
						// throws.
						if (mbuffer.Length >= 5)
						{
							int att = mbuffer[0];
							nw.auth_enable = (att & 0b0001) != 0;
							nw.arq_enable = (att & 0b0100) != 0;
							// topology keeps only bit 4, so it decodes as 0 or 1.
							nw.topology = (att >> 4) & 0b0001;
							nw.traffic_shaping = (att & 0b100000) != 0;
							nw.PacketMaxSize = mbuffer[1];
							nw.DWAD = mbuffer[2];
							nw.NWRD = mbuffer[3];
							nw.TWRD = mbuffer[4];
							nw.dec_buf = "";
						}
						else
						{
							Log(LocalLogLevel.Level0, "internalDecode", "Illegal ANSWER_TO_CONNECT encoding received");
							throw new BCLException(ErrorCode.TECH_ERROR, "ILLEGAL_ANSWER");
						}
					}

					return nw;
				}
				else
				{
					Log(LocalLogLevel.Level0, "internalDecode", "Incorrect buffer size, Network layer requires at least 2 bytes");
					throw new BCLException(ErrorCode.TECH_ERROR, "INCOMPATIBLE_BUF_SIZE");
				}
			}
			catch (Exception ex) { throw ex; }

		}

		#endregion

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
