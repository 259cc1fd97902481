/*
 * Runs a two-layer point-to-point protocol over an IPhysicalLink. Connect, Disconnect, Echo and
 * Send each build a network-layer frame, pass its encoded bytes to the datalink layer (which got
 * comsend as its output at Init), then poll the link for replies. Incoming bytes are split at zero
 * bytes, decoded by the datalink layer, and any payload is passed up to the network layer; a
 * datalink ack and a network answer come back as two flags that decide between success, a recorded
 * timeout and an exception. Sent and received frames are collected in _Frames, drawn as a PlantUML
 * sequence diagram through the optional callback, and then cleared. Init must run before any
 * operation, and the size and id settings reach the layers only through Init.
 */
namespace LibSolviZo.Components
{
    using LibSolviZo.Helpers;
    using LibSolviZo.Interfaces;
    using LibSolviZo.Models;

    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// All operations read and replace the same _Frames list, _Rx_frame and timing fields without
    /// locking.
    /// </summary>
    public class Ptp
    {
        /// <summary>
        /// Both layers are created in the constructor but only become usable once Init passes them
        /// sizes, ids, delays and the logger.
        /// </summary>
        private readonly NetworkLayer _NetworkLayer;
        private readonly DataLinkLayer _DataLinkLayer;
        private IPhysicalLink _PLink;
        public BCLLogger _Logger;
        /// <summary>
        /// Network, datalink and timeout records for the current operation, in send/receive order;
        /// each operation first draws leftovers as an "Async" diagram and replaces the list after
        /// drawing its own.
        /// </summary>
        private List<BasePtpInfo> _Frames;
        /// <summary>
        /// Timestamp of the last frame drawn; it persists across diagrams, so the first gap in a
        /// diagram is measured from the last frame of the previous one.
        /// </summary>
        private DateTime _Prev_timestamp;
        /// <summary>
        /// Optional sink receiving (title, PlantUML text); while it is null no diagram is built and
        /// _Frames is only reset by Init.
        /// </summary>
        private Action<string, string> _Gen_diagram;
        /// <summary>
        /// Decoded payload string of the most recent network frame received by any poll; Send
        /// converts it back to bytes as its result.
        /// </summary>
        private string _Rx_frame;
        /// <summary>
        /// Timing values passed to NetworkLayer.Connect when their _en flag is set; ConfigurePTP
        /// sets them and rx_poll overwrites the enabled ones from each Echo_Ans frame.
        /// </summary>
        private int _TWRD = 200;
        private double _NWRD = 20;
        private double _DWAD = 10;
        /// <summary>
        /// Cleared by ConfigurePTP when the matching value is zero or negative, which makes Connect
        /// pass 0 and stops Echo answers from changing that value.
        /// </summary>
        private bool _DWAD_en = true;
        private bool _NWRD_en = true;
        private bool _TWRD_en = true;
        /// <summary>
        /// Sizes, id and delays handed to the layers' Init; values set by Configure reach Init only
        /// when Init is called after Configure.
        /// </summary>
        private int _DL_FrameSize = 100;
        private int _NL_PacketSize = 95;
        private int _NL_Pid = 2;
        private int _NL_Wait_Rsp_Delay = 0;
        private int _NL_Inter_Packet_Delay = 0;

        /// <summary>
        /// Creates the layers but no link; _PLink and _Frames stay null until Init, so every other
        /// operation needs Init first.
        /// </summary>
        public Ptp()
        {
            this._DataLinkLayer = new DataLinkLayer();
            this._NetworkLayer = new NetworkLayer();
        }

        /// <summary>
        /// Binds the link, logger and diagram callback, resets the frame history and the last
        /// received payload, initializes both layers with the current configuration, then writes
        /// one buffer built from "00" to the link. The logger is stored before the null-link check,
        /// so it is kept even when Init throws USE_ERROR.
        /// </summary>
        public BCLResponse Init(IPhysicalLink pLink, BCLLogger pLogger, Action<string, string> diagram_cb = null)
        {
            try
            {
                this._Logger = pLogger;

                if (pLink == null)
                    throw new BCLException(ErrorCode.USE_ERROR, "No PhysicalLink supplied");

                this._PLink = pLink;
                this._Gen_diagram = diagram_cb;

                this._Frames = new List<BasePtpInfo>();
                this._Rx_frame = null;
                this._Prev_timestamp = new DateTime();

                // The datalink layer gets comsend as its output, so what it emits goes to _PLink.
                this._DataLinkLayer.Init(this._DL_FrameSize, this.comsend, this._Logger);
                this._NetworkLayer.Init(this._NL_PacketSize, this._NL_Pid, this._NL_Wait_Rsp_Delay, this._NL_Inter_Packet_Delay, this._Logger);

                // This write goes straight to the link without passing through either layer or
                // being recorded in _Frames.
                if (this._PLink != null)
                { this.comsend(Convertor.getBytesFromString("00")); }

                // A default response is the only success result; failures surface as exceptions.
                BCLResponse response = new BCLResponse();

                return response;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same parameter list to Ptp itself, then the datalink layer, then the network
        /// layer. Any failure is rethrown as a BCLException carrying only the original message, so
        /// the original exception type is lost.
        /// </summary>
        public bool Configure(IEnumerable<KeyValuePair<string, object?>> pParams)
        {
            try
            {
                this.ConfigurePTP(pParams);
                this._DataLinkLayer.Configure(pParams);
                this._NetworkLayer.Configure(pParams);
                
                return true;
            }
            catch (Exception EXP)
            {
                throw new BCLException(EXP.Message);
            }
        }

        /// <summary>
        /// Runs the connection handshake: sends the network Connect frame, waits for its datalink
        /// ack and the network answer, then waits again for a datalink ack, the one for the network
        /// ack rx_poll sends back. Returns the network layer's connected state, or throws when the
        /// second wait sees no datalink ack.
        /// </summary>
        public bool Connect()
        {
            bool retVal = false;

            try
            {
                // Frames left from an earlier operation, such as those recorded before an
                // exception, are drawn under "Async" so this diagram holds only Connect's frames.
                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Async", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }
                // Counts datalink acks received and picks the failure text: on failure step is 1
                // when the Connect frame itself was not acked, 2 when only the second ack was
                // missing.
                int step = 1;
                // Disabled timings are sent as zero; after PTP_NWRD = 0, for example, nwrd is 0.0
                // while dwad keeps its default of 10.
                double dwad = 0.0;
                if (this._DWAD_en) dwad = this._DWAD;
                double nwrd = 0.0;
                if (this._NWRD_en) nwrd = this._NWRD;
                int twrd = 0;
                if (this._TWRD_en) twrd = this._TWRD;

                // May return null, in which case nothing is sent but both waits still run.
                BasePtpInfo nw = this._NetworkLayer.Connect(dwad, nwrd, twrd);

                if (nw != null)
                {
                    this.internalNwSend(nw);
                }
                bool bIsNetworkAck;
                bool bIsDatalinkAck;
                // The first wait ends on a datalink ack plus a network frame, or on the 100 ms and
                // 1100 ms limits inside rx_poll.
                WaitResponse(false, out bIsNetworkAck, out bIsDatalinkAck);
                bool tmp = bIsDatalinkAck;
                // A missed ack is reported to the datalink layer and recorded as TimeoutInfo(0); a
                // missed answer after an ack is recorded as TimeoutInfo(1). Neither stops the
                // sequence.
                if (!tmp)
                {
                    this._DataLinkLayer.Timeout();
                    this._Frames.Add(new TimeoutInfo(0));
                }
                if (tmp)
                {
                    ++step;
                    tmp = bIsNetworkAck;
                    if (!tmp)
                    {
                        this._Frames.Add(new TimeoutInfo(1));
                    }
                }
                bIsNetworkAck = false;
                bIsDatalinkAck = false;
                // The second wait stops as soon as a datalink ack arrives, and only its result
                // decides success or failure.
                WaitResponse(true, out bIsNetworkAck, out bIsDatalinkAck);
                tmp = bIsDatalinkAck;
                if (!tmp)
                {
                    this._DataLinkLayer.Timeout();
                    this._Frames.Add(new TimeoutInfo(0));
                }
                if (tmp)
                {
                    ++step;
                }
                // Read before the failure check but returned only on the success path.
                retVal = this._NetworkLayer.IsConnected();
                if (tmp)
                {
                    this.Log(LocalLogLevel.Level1, "Connect", "Successfully completed Connection sequence");
                }
                else
                {
                    // The message depends on the layer of the last recorded frame, which here is
                    // the TimeoutInfo(0) just added.
                    if (this._Frames[this._Frames.Count - 1].layer == 0)
                    {
                        this.Log(LocalLogLevel.Level1, "Connect", $"Successfully initialized Connection sequence, was not acknowledged at DataLink level at {((step == 1) ? "Connect" : "Network Ack")} emission");
                        throw new BCLException(ErrorCode.TECH_DLK_ERROR, "CONNECTION_REFUSED");
                    }
                    this.Log(LocalLogLevel.Level1, "Connect", "Successfully initialized Connection sequence, acknowledged, timeout waiting for Answer To Connect");
                    throw new BCLException(ErrorCode.TECH_DLK_ERROR, "DL_WAIT_ACK_DELAY");
                }


                // The diagram is drawn only on success; on the throwing paths the frames stay in
                // _Frames and show up in the next operation's "Async" diagram.
                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Connect", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }

                return retVal;
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Sends the network layer's Disconnect frame when it returns one and waits only for its
        /// datalink ack. Always returns true: a missing ack is recorded and logged as an assumed
        /// disconnect, and a null frame means the layer had nothing to send.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                BasePtpInfo nw;
                bool retVal = false;

                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Async", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }

                nw = this._NetworkLayer.Disconnect();

                if (nw != null)
                {
                    this.internalNwSend(nw);
                }

                // Runs even when nothing was sent; with no ack arriving it polls until about 100
                // ms have passed.
                WaitResponse(true, out bool bIsNetworkAck, out bool bIsDatalinkAck);
                if (nw != null)
                {
                    retVal = bIsDatalinkAck;
                    if (!retVal)
                    {
                        this._DataLinkLayer.Timeout();
                        this._Frames.Add(new TimeoutInfo(0));
                    }
                }

                // Unlike Connect, the diagram is drawn on every path, and before logging.
                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Disconnect", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }

                if (nw != null)
                {
                    if (retVal)
                    {
                        this.Log(LocalLogLevel.Level1, "Disconnect", "Successfully disconnected sending Disconnect frame");
                        return true;
                    }

                    this.Log(LocalLogLevel.Level1, "Disconnect", "Assuming to be disconnected due to timeout on Disconnect frame Datalink Ack");
                    return true;
                }

                this.Log(LocalLogLevel.Level1, "Disconnect", "Successfully disconnected without sending frame (already disconnected)");

                return true;
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Sends a network Echo and waits for its datalink ack and a network answer. Returns true
        /// when both arrive; otherwise throws TECH_NWK_ERROR with DL_NOT_ACK or NW_WAIT_ACK_DELAY
        /// depending on which one was missing. An Echo_Ans answer also updates the enabled timing
        /// values inside rx_poll.
        /// </summary>
        public bool Echo()
        {
            try
            {
                bool retVal = false;

                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Async", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }

                // Passed on without a null check; internalNwSend ignores a null frame.
                this.internalNwSend(this._NetworkLayer.Echo());

                WaitResponse(false, out bool bIsNetworkAck, out bool bIsDatalinkAck);

                retVal = bIsDatalinkAck;
                if (!retVal)
                {
                    this._DataLinkLayer.Timeout();
                    this._Frames.Add(new TimeoutInfo(0));
                }
                // The answer is only checked after a datalink ack, so TimeoutInfo(1) is recorded
                // only when the ack did arrive.
                if (retVal)
                {
                    retVal = bIsNetworkAck;
                    if (!retVal)
                    {
                        this._Frames.Add(new TimeoutInfo(1));
                    }
                }

                if (retVal)
                {
                    this.Log(LocalLogLevel.Level1, "Echo", "Successfully sent Echo, acknowledged and received answer");
                }
                else if (this._Frames.Count > 0)
                {
                    // The last record is TimeoutInfo(0) for a missed ack or TimeoutInfo(1) for a
                    // missed answer; its layer picks the error text.
                    if (this._Frames[this._Frames.Count - 1].layer == 0)
                    {
                        this.Log(LocalLogLevel.Level1, "Echo", "Successfully sent Echo, was not acknowledged at DataLink level");
                        throw new BCLException(ErrorCode.TECH_NWK_ERROR, "DL_NOT_ACK");
                    }
                    this.Log(LocalLogLevel.Level1, "Echo", "Successfully sent Echo, acknowledged, timeout on Network answer");
                    throw new BCLException(ErrorCode.TECH_NWK_ERROR, "NW_WAIT_ACK_DELAY");
                }

                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Echo", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }

                return retVal;
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Reports the network layer's state; it sends nothing and leaves _Frames alone.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                return this._NetworkLayer.IsConnected();
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Wraps pBuffer in a network data frame, sends it, and waits for the datalink ack and a
        /// network answer. Returns the answer payload as bytes; a missing ack or answer throws
        /// TECH_NWK_ERROR.
        /// </summary>
        public IEnumerable<byte> Send(IEnumerable<byte> pBuffer)
        {
            // An array copy is kept only for the log lines; a byte[] argument is used as is, and a
            // null pBuffer still goes to the network layer unchanged.
            byte[]? frame = pBuffer as byte[] ?? pBuffer?.ToArray();
            try
            {
                bool retVal = false;

                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Async", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }

                NetworkInfo nw = this._NetworkLayer.Send(pBuffer);

                internalNwSend(nw);

                WaitResponse(false, out bool bIsNetworkAck, out bool bIsDatalinkAck);
                retVal = bIsDatalinkAck;
                if (!retVal)
                {
                    this._DataLinkLayer.Timeout();
                    this._Frames.Add(new TimeoutInfo(0));
                }
                if (retVal)
                {
                    retVal = bIsNetworkAck;
                    if (!retVal)
                    {
                        // Send records its missing network answer as TimeoutInfo(2), where Connect
                        // and Echo use 1.
                        this._Frames.Add(new TimeoutInfo(2));
                    }
                }
                if (retVal)
                {
                    this.Log(LocalLogLevel.Level1, "Send", $"Successfully sent Data ({Utils.SprintBuffer(Convertor.ByteArrayToString(frame))}), acknowledged and received answer ({Utils.SprintBuffer(this._Rx_frame)})");
                }
                else if (this._Frames.Count > 0)
                {
                    if (this._Frames[this._Frames.Count - 1].layer == 0)
                    {
                        this.Log(LocalLogLevel.Level1, "Send", $"Successfully sent Data ({Utils.SprintBuffer(Convertor.ByteArrayToString(frame))}), was not acknowledged at DataLink level");
                        throw new BCLException(ErrorCode.TECH_NWK_ERROR, "DL_NOT_ACK");
                    }
                    this.Log(LocalLogLevel.Level1, "Send", $"Successfully sent Data ({Utils.SprintBuffer(Convertor.ByteArrayToString(frame))}), acknowledged, timeout on answer");
                    throw new BCLException(ErrorCode.TECH_NWK_ERROR, "NW_WAIT_ACK_DELAY");
                }

                if (this._Gen_diagram != null)
                {
                    this.gen_plantuml("Send", this._Frames);
                    this._Frames = new List<BasePtpInfo>();
                }
                
                

                // _Rx_frame holds the latest network frame decoded during this call's wait.
                return retVal ? Convertor.getBytesFromString(this._Rx_frame) : Convertor.getBytesFromString("");
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Reads only the PTP_ keys below, matched exactly, and ignores all others. A null value
        /// converts to 0; a value Convert cannot parse throws and is rewrapped as a BCLException
        /// with its message alone. Example: PTP_TWRD = 0 sets _TWRD to 0 and clears _TWRD_en, so
        /// Connect passes twrd 0; PTP_DWAD = 0.5 keeps the flag set and Connect passes 0.5.
        /// </summary>
        private bool ConfigurePTP(IEnumerable<KeyValuePair<string, object?>> pParams)
        {
            try
            {
                foreach (KeyValuePair<string, object?> kvp in pParams)
                {
                    switch (kvp.Key)
                    {
                        case "PTP_DL_FrameSize":
                            this._DL_FrameSize = Convert.ToInt32(kvp.Value);
                            break;

                        case "PTP_NL_PacketSize":
                            this._NL_PacketSize = Convert.ToInt32(kvp.Value);
                            break;

                        case "PTP_NL_Pid":
                            this._NL_Pid = Convert.ToInt32(kvp.Value);
                            break;

                        case "PTP_NL_Wait_Rsp_Delay":
                            this._NL_Wait_Rsp_Delay = Convert.ToInt32(kvp.Value);
                            break;

                        case "PTP_NL_Inter_Packet_Delay":
                            this._NL_Inter_Packet_Delay = Convert.ToInt32(kvp.Value);
                            break;

                        case "PTP_TWRD":
                            this._TWRD = Convert.ToInt32(kvp.Value);
                            _TWRD_en = _TWRD > 0;
                            break;

                        case "PTP_DWAD":
                            this._DWAD = Convert.ToDouble(kvp.Value);
                            _DWAD_en = _DWAD > 0;
                            break;

                        case "PTP_NWRD":
                            this._NWRD = Convert.ToDouble(kvp.Value);
                            _NWRD_en = _NWRD > 0;
                            break;
                    }
                }
                return true;
            }
            catch (Exception EXP)
            {
                throw new BCLException(EXP.Message);
            }
        }

        /// <summary>
        /// Tags entries written through here with the "PTP" source; with a null logger nothing is
        /// written.
        /// </summary>
        public void Log(LocalLogLevel level, string sOperation, string sTrace)
        {
            if (_Logger != null)
            {
                this._Logger.Log(level, "PTP", sOperation, sTrace);
            }
        }

        /// <summary>
        /// Output callback given to the datalink layer; the bool returned by Write is ignored and
        /// exceptions reach the caller.
        /// </summary>
        private void comsend(byte[] buf)
        {
            try
            { this._PLink.Write(buf); }
            catch (Exception EXP)
            { throw EXP; }
        }

        /// <summary>
        /// Blocks the calling thread while rx_poll reads from the link; both flags start false on
        /// every call.
        /// </summary>
        private void WaitResponse(bool isOnlyDatalinkAckNeeded,out bool isNetworkAck,out bool isDatalinkAck)
        {
            rx_poll(isOnlyDatalinkAckNeeded, out isNetworkAck,out isDatalinkAck);
        }

        /// <summary>
        /// Reads chunks from the link, splits them into zero-terminated frames and decodes each
        /// through the datalink and then the network layer. Sets isDatalinkAck when a valid
        /// datalink Ack arrives and isNetworkAck when any network frame is decoded, and sends
        /// received network acks back from inside the loop. Any exception while reading or decoding
        /// becomes CRITIC_ERROR PHY_READ_FAIL.
        /// </summary>
        private void rx_poll(bool isOnlyDatalinkAckNeeded, out bool isNetworkAck, out bool isDatalinkAck)
        {
            isNetworkAck = false;
            isDatalinkAck = false;
            try
            {
                // Local reassembly buffer; bytes after the last zero delimiter are dropped when
                // the method returns.
                List<byte> m_buf = new List<byte>();
                Stopwatch sw = new Stopwatch();
                sw.Start(); //starts the stopwatch
                long elapsedMilliseconds = sw.ElapsedMilliseconds;


                // With no datalink ack the loop runs until 100 ms. Once acked it stops at once if
                // only the ack was needed; otherwise it stops when a network frame arrives or 1100
                // ms after the wait began. Example: ack at 40 ms and no answer, so the loop ends
                // at the first check at or after 1100 ms. Time is checked only between reads, so a
                // blocking Read can run past these limits.
                while ((elapsedMilliseconds < 1100 || !isDatalinkAck)
                    && !(elapsedMilliseconds >= 100 && !isDatalinkAck) && !(isNetworkAck && isDatalinkAck) && !(isDatalinkAck && isOnlyDatalinkAckNeeded))
                {

                    try
                    {
                        byte[] buf = BitConverter.GetBytes(1);
                        // Read replaces buf; an empty chunk just leads to another pass.
                        _PLink.Read(out buf);

                        elapsedMilliseconds = sw.ElapsedMilliseconds;

                        this._Logger?.Log(LocalLogLevel.Level1, "WaitResponse", "Data_Lue : ", $"{Utils.SprintBuffer(Convertor.ByteArrayToString(buf))} + TimeSpan in ms : {elapsedMilliseconds} + isNetworkAck : {isNetworkAck} + isDatalinkAck : {isDatalinkAck}");
                        if (buf.Length > 0)
                        {
                            m_buf.AddRange(buf);

                            // Frames are split whenever a chunk contains a zero byte; bytes after
                            // the last delimiter stay buffered for a later chunk.
                            if (Array.IndexOf(buf, (byte)0x00) >= 0)
                            {
                                while (m_buf.Count > 0)
                                {
                                    BasePtpInfo net_frame = null;
                                    // Example: m_buf [0x11, 0x22, 0x00, 0x33] yields the frame
                                    // [0x11, 0x22, 0x00] with its delimiter, and [0x33] stays
                                    // buffered for a later chunk.
                                    int index = m_buf.IndexOf(0x00);
                                    if (index < 0) break;
                                    int max_i = m_buf.Count;
                                    byte[] array = new byte[index + 1];

                                    m_buf.CopyTo(0, array, 0, index + 1);
                                    // The frame goes to a string and back to bytes before the
                                    // datalink layer sees it.
                                    string rx_frame_pkt = Convertor.ByteArrayToString(array);
                                    array = new byte[max_i - index - 1];
                                    m_buf.CopyTo(index + 1, array, 0, max_i - index - 1);

                                    m_buf = new List<byte>(array.ToArray());

                                    BasePtpInfo dtk_frame = _DataLinkLayer.Receive(Convertor.getBytesFromString(rx_frame_pkt));
                                    if (dtk_frame != null)
                                    {
                                        _Frames.Add(dtk_frame);
                                        Log(LocalLogLevel.Level3, "rx_poll", $"--- Datalink ---\n{dtk_frame.ToString()}----------------");

                                        // Only an exact DatalinkInfo is inspected; other types
                                        // returned by Receive are recorded but set no flag.
                                        if (dtk_frame.GetType() == typeof(DatalinkInfo))
                                        {
                                            DatalinkInfo dtk_frame_ = (DatalinkInfo)dtk_frame;
                                            // A frame can both be an Ack and carry a payload; the
                                            // two checks are independent.
                                            if (dtk_frame_.valid && dtk_frame_.command == (byte)DatalinkCommands.Ack)
                                            {
                                                isDatalinkAck = true;
                                            }
                                            if (dtk_frame_.valid && dtk_frame_.dec_buf.Length > 0)
                                            {
                                                net_frame = _NetworkLayer.Receive(Convertor.getBytesFromString(dtk_frame.dec_buf));
                                            }
                                        }
                                    }

                                    if (net_frame != null)
                                    {
                                        _Frames.Add(net_frame);
                                        Log(LocalLogLevel.Level3, "rx_poll", $"+++ Network  +++\n{net_frame.ToString()}++++++++++++++++");

                                        // The ack goes out at once; append false keeps it out of
                                        // _Frames as its own network record, since the diagram
                                        // draws it through net_frame.ack, though its datalink
                                        // frame is still recorded.
                                        if (net_frame.ack != null)
                                        {
                                            internalNwSend(net_frame.ack, false);
                                        }

                                        // Echo answers overwrite only the timings whose flag is
                                        // set, so disabled ones keep their configured value.
                                        if (net_frame.command == (byte)NetworkCommands.Echo_Ans)
                                        {
                                            NetworkInfo nw_info = (NetworkInfo)net_frame;

                                            if (_DWAD_en) _DWAD = nw_info.DWAD;
                                            if (_NWRD_en) _NWRD = nw_info.NWRD;
                                            if (_TWRD_en) _TWRD = nw_info.TWRD;

                                        }

                                        // Any decoded network frame counts as the answer, whatever
                                        // command it carries.
                                        _Rx_frame = net_frame.dec_buf;
                                        isNetworkAck = true;
                                    }
                                }
                            }
                        }

                        elapsedMilliseconds = sw.ElapsedMilliseconds;

                    }
                    catch (Exception)
                    {
                        this.Log(LocalLogLevel.Level0, "rx_poll", "rx_poll ended with exception");
                        throw new BCLException(ErrorCode.CRITIC_ERROR, "PHY_READ_FAIL");
                    }
                }

                sw.Stop();
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Renders frame_list as a PlantUML sequence diagram and passes it with the title to the
        /// callback; nothing is built when the callback is null or the list is empty. Layer-1
        /// records are drawn between User, Network and Datalink, layer-2 records as a lost message
        /// to User, and all others as blue datalink arrows to Phy. app_only merges the stack into
        /// one PTP participant and drops datalink detail.
        /// </summary>
        private void gen_plantuml(string title, List<BasePtpInfo> frame_list, bool all_times = false, bool app_only = false)
        {
            try
            {
                Action<string, string> gen_dia_cb = this._Gen_diagram;
                if (gen_dia_cb != null && frame_list.Count > 0)
                {
                    StringBuilder sb = new StringBuilder($"@startuml\ntitle {title}\n\n");

                    sb.AppendLine("skinparam sequenceReferenceFontName Consolas");
                    sb.AppendLine("participant User");
                    if (app_only)
                    {
                        sb.AppendLine("participant Network as \"PTP\"");
                    }
                    else
                    {
                        sb.AppendLine("box \"PTP\" #LightBlue\n    participant Network\n    participant Datalink\nend box");
                        sb.AppendLine("participant Phy");
                    }

                    foreach (BasePtpInfo obj in frame_list)
                    {
                        // A null entry, such as a null datalink frame recorded by internalNwSend,
                        // becomes a divider line.
                        if (obj == null)
                        {
                            sb.Append("== Decoding failed ==");
                        }
                        else
                        {
                            string sTime = formatTime(obj.timestamp - this._Prev_timestamp, all_times);

                            // Updated for each drawn frame, so the next diagram continues the
                            // timeline from here.
                            this._Prev_timestamp = obj.timestamp;

                            sb.Append(sTime);

                            if (obj.layer == 2)
                            {
                                if (app_only)
                                {
                                    sb.Append($"\nNetwork ->x User: {obj.command_name}");
                                }
                                else
                                {
                                    sb.Append($"\nPhy ->x User: {obj.command_name}");
                                }
                            }
                            else if (obj.layer == 1)
                            {
                                // Arrow style comes from the command name: names ending in "ack"
                                // are dashed, "nack" adds an open head, command 0 adds a cross.
                                // Example: "Nack" gives "-->o", and a non-ack command 0 gives
                                // "->x".
                                string type = obj.command_name.ToLower().EndsWith("ack") ? "-" : "";
                                type += "->";
                                type += obj.command_name.ToLower().EndsWith("nack") ? "o" : "";
                                type += obj.command == 0 ? "x" : "";

                                // Outgoing network frames: the User request arrow is skipped for
                                // acks, and the Network to Datalink arrow appears only when the
                                // frame has decoded content.
                                if (obj.isTx)
                                {
                                    if (!obj.command_name.ToLower().EndsWith("ack"))
                                    {
                                        sb.Append($"\nUser -> Network: {obj.command_name}");
                                    }
                                    if (obj.dec_buf.Length > 0)
                                    {
                                        sb.Append("\nref over User,Network\n" + Utils.SprintBuffer(obj.dec_buf) + "\nend ref");
                                        if (!app_only)
                                        {
                                            sb.Append($"\nNetwork {type} Datalink: {formatFrame(obj, true)}");
                                        }
                                    }
                                    if (obj.enc_buf.Length > 0 && !app_only)
                                        sb.Append("\nref over Network,Datalink\n" + Utils.SprintBuffer(obj.enc_buf) + "\nend ref");
                                }
                                else
                                {
                                    // Incoming network frames: decoded content is shown as the
                                    // answer to User, and any ack sent back is drawn as Network to
                                    // Datalink.
                                    if (!app_only)
                                    {
                                        sb.Append($"\nDatalink {type} Network: {formatFrame(obj, true)}");
                                    }
                                    if (obj.enc_buf.Length > 0 && !app_only)
                                        sb.Append("\nref over Network,Datalink\n" + Utils.SprintBuffer(obj.enc_buf) + "\nend ref");
                                    if (obj.dec_buf.Length > 0)
                                    {
                                        sb.Append($"\nNetwork -> User: {obj.command_name} answer");
                                        sb.Append("\nref over User,Network\n" + Utils.SprintBuffer(obj.dec_buf) + "\nend ref");
                                    }
                                    if (obj.ack != null && !app_only)
                                    {
                                        string stype = obj.ack.command_name.ToLower().EndsWith("ack") ? "-" : "";
                                        stype += "->";
                                        sb.Append($"\nNetwork {stype} Datalink: {formatFrame(obj.ack, true)}");
                                        sb.Append("\nref over Network,Datalink:" + Utils.SprintBuffer(obj.ack.enc_buf));
                                    }

                                }

                            }
                            else
                            {
                                if (!app_only)
                                {
                                    // These records are cast to DatalinkInfo without a check, so
                                    // every record whose layer is neither 1 nor 2 must be one.
                                    string type = "-[#blue]";
                                    type += obj.command_name == "Ack" ? "-" : "";
                                    type += ">";
                                    type += obj.command == 0 ? "x" : "";

                                    DatalinkInfo dtk = (DatalinkInfo)obj;
                                    if (obj.isTx)
                                    {
                                        sb.Append($"\nDatalink {type} Phy: {formatFrame(obj, false)}");
                                        if (obj.enc_buf.Length > 0)
                                        {
                                            sb.Append("\nref over Datalink,Phy\n" + Utils.SprintBuffer(obj.enc_buf, dtk.cobs_invalid) + "\nend ref");
                                        }
                                    }
                                    else
                                    {
                                        sb.Append($"\nPhy {type} Datalink : {formatFrame(obj, false)}");
                                        if (obj.enc_buf.Length > 0)
                                        {
                                            sb.Append("\nref over Datalink,Phy\n" + Utils.SprintBuffer(obj.enc_buf, dtk.cobs_invalid) + "\nend ref");
                                        }
                                        if (obj.ack != null)
                                        {
                                            type = "-[#blue]->";
                                            sb.Append($"\nDatalink {type} Phy: {formatFrame(obj.ack, false)}");

                                            DatalinkInfo dtk_ack = (dtk.ack != null) ? ((DatalinkInfo)(dtk.ack)) : null;
                                            sb.Append("\nref over Datalink,Phy\n" + Utils.SprintBuffer(obj.ack.enc_buf, dtk_ack.cobs_invalid) + "\nend ref");
                                        }
                                    }
                                }
                            }
                            sb.AppendLine();
                        }
                    }
                    sb.AppendLine("@enduml\n");
                    gen_dia_cb(title, sb.ToString());
                }
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Builds an arrow label from the command name, with ids in parentheses and, for network
        /// Handshake or Echo_Ans, a note block of decoded settings. Command 0 gives the bare name.
        /// Example: a network frame with pid 2 and tid 5 gives "&lt;name&gt; (e-id: 2, r-id: 5)".
        /// </summary>
        private string formatFrame(BasePtpInfo obj, bool bIsNetwork = false)
        {
            try
            {
                string sc = obj.command_name;
                List<string> sc_p = new List<string>();
                List<string> sc_dec_p = new List<string>();

                if (obj.command != 0)
                {
                    if (bIsNetwork)
                    {
                        NetworkInfo nw = (NetworkInfo)obj;

                        sc_p.Add($"e-id: {nw.pid}");
                        sc_p.Add($"r-id: {nw.tid}");

                        if (obj.command == (byte)NetworkCommands.Handshake) sc_dec_p.Add($"Stack v {nw.stack_version_major}.{nw.stack_version_minor}.{nw.stack_version_micro}");
                        if (obj.command == (byte)NetworkCommands.Handshake || obj.command == (byte)NetworkCommands.Echo_Ans)
                        {
                            sc_dec_p.Add($"Auth: {(nw.auth_enable ? "ON" : "OFF")}");
                            sc_dec_p.Add($"ARQ: {(nw.arq_enable ? "ON" : "OFF")}");
                            sc_dec_p.Add($"TShp: {(nw.traffic_shaping ? "ON" : "OFF")}");
                            sc_dec_p.Add($"Topo: {((nw.topology == 0) ? "Point -To-Point" : "Star")}");
                            sc_dec_p.Add($"Size: {(nw.PacketMaxSize)}");
                            // Timings are multiplied by 1000 and labelled ms, so a DWAD of 0.5
                            // shows as 500 ms.
                            sc_dec_p.Add($"DWAD: {nw.DWAD*1000} ms");
                            sc_dec_p.Add($"NWRD: {nw.NWRD*1000} ms");
                            sc_dec_p.Add($"TWRD: {nw.TWRD*1000} ms");

                        }
                        if (obj.command == (byte)NetworkCommands.User_Ctr) sc_p.Add($"Err: {nw.err_name}");

                        if (sc_dec_p.Count > 0)
                        {
                            sc_dec_p.Insert(0, "note over Network,Datalink");
                            sc_dec_p.Add("endnote");
                        }
                    }
                    else
                    {
                        DatalinkInfo dtk = (DatalinkInfo)obj;

                        // Ids below 4 print plainly; 4 or higher is shown in bold red.
                        if (dtk.frame_id < 4)
                            sc_p.Add($"id: {dtk.frame_id}");
                        else
                            sc_p.Add($"id: **<color red>{dtk.frame_id}</color>**");

                        // When crc and frame_crc compare unequal, frame_crc is shown struck
                        // through in red, followed by crc.
                        if (dtk.crc != dtk.frame_crc)
                            sc_p.Add($"crc: <color red>--{Convertor.ByteArrayToString(dtk.frame_crc)}--</color> => {Convertor.ByteArrayToString(dtk.crc)}");
                        else
                            sc_p.Add($"crc: {Convertor.ByteArrayToString(dtk.crc)}");
                    }
                }

                if (sc_p.Count > 0) sc += $" ({string.Join(", ", sc_p)})";

                // Note lines start on a new line after a two-space indent, one setting per line.
                if (sc_dec_p.Count > 0) sc += $"\n  {string.Join("\n", sc_dec_p)}";

                return sc;
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Returns a spacer line for the gap, or "" for gaps of 0.01 s or less, negative ones
        /// included, unless all_times is set. Examples: 0.25 s gives "...250 ms...", and 90 s gives
        /// "...1.5 min 30 s..." because minutes are not rounded down.
        /// </summary>
        private string formatTime(TimeSpan delta, bool all_times = false)
        {
            try
            {
                double deltas = delta.TotalSeconds;
                string sTime = "";
                if (all_times || deltas > 0.01)
                {
                    if (deltas < 1)
                    {
                        sTime = $"\n...{deltas * 1000} ms...";
                    }
                    else if (deltas < 60)
                    {
                        sTime = $"\n...{deltas} s...";
                    }
                    else
                    {
                        sTime = $"\n...{deltas / 60} min {deltas % 60} s...";
                    }
                }

                return sTime;
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }

        /// <summary>
        /// Records the network frame when append is true, passes its encoded bytes to
        /// DataLinkLayer.Send and records the datalink frame that comes back. A null nw does
        /// nothing.
        /// </summary>
        private void internalNwSend(BasePtpInfo nw, bool append = true)
        {
            try
            {
                if (nw != null)
                {
                    if (append)
                    {
                        _Frames.Add(nw);
                    }
                    Log(LocalLogLevel.Level3, "internalNwSend", $"+++ Network  +++\n{nw.ToString()}++++++++++++++++");
                    DatalinkInfo dtk_frame = _DataLinkLayer.Send(Convertor.getBytesFromString(nw.enc_buf));
                    // Added even when null, which gen_plantuml draws as a decoding-failed divider.
                    _Frames.Add(dtk_frame);
                    if (dtk_frame != null)
                    {
                        Log(LocalLogLevel.Level3, "internalNwSend", $"--- Datalink ---\n{dtk_frame.ToString()}----------------");
                    }
                }
            }
            catch (Exception EXP)
            {
                throw EXP;
            }
        }
    }
}
