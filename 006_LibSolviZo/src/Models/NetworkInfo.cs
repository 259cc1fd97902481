/*
 * Records one network-layer packet and its connection parameters, and renders it as text for
 * logging; NetworkLayerConfig holds a fixed header size and stack version. The constructor fills
 * the buffer for the given direction and sets the connection options to defaults that can be
 * overwritten afterwards: authentication, ARQ and traffic shaping on, point-to-point topology, and
 * a zero stack version. ToString prints the header and delegates the command-specific lines to
 * printCmd.
 */
using LibSolviZo.Helpers;

namespace LibSolviZo.Models
{
    /// @class NetworkInfo
    /// @brief Implementation of NetworkInfo packet object
    internal class NetworkInfo : BasePtpInfo
    {
        public int pid;
        public int tid;
        public int stack_version_major;
        public int stack_version_micro;
        public int stack_version_minor;
        public bool arq_enable;
        public bool auth_enable;
        public double NWRD;
        public int TWRD;
        public double DWAD;
        public int topology;
        public int PacketMaxSize;
        public bool traffic_shaping;
        public PtpError err_code;
        public string err_name;


        /// <summary>
        /// As with the datalink record, a sent packet keeps buf as decoded data and a received one
        /// keeps it as encoded data; layer is fixed at 1.
        /// </summary>
        public NetworkInfo(string buf, bool isTxArg = false, int pidArg = 0, PtpCommand commandArg = PtpCommand.CMD_TIMEOUT, int tidArg = 0, int PacketMaxSizeArg = 0, double dwad = 0, double nwrd = 0, int twrd = 0)
        {
            enc_buf = isTxArg ? null : buf;
            dec_buf = isTxArg ? buf : null;
            command = (int)commandArg;
            // A command code of 0 gets an empty name; any other code must appear in
            // PtpLabels.CmdName's table, or that call throws KeyNotFoundException.
            command_name = command == 0 ? "" : PtpLabels.CmdName((int)commandArg);
            pid = pidArg;
            tid = tidArg;
            isTx = isTxArg;
            stack_version_major = 0;
            stack_version_minor = 0;
            stack_version_micro = 0;
            auth_enable = true;
            arq_enable = true;
            topology = 0;
            traffic_shaping = true;
            PacketMaxSize = PacketMaxSizeArg;
            DWAD = dwad;
            NWRD = nwrd;
            TWRD = twrd;
            err_code = 0;
            err_name = "";
            ack = null;
            layer = 1;
            timestamp = DateTime.Now;
        }

        public override string ToString()
        {
            string packetRepr = "Network frame ";
            if (isTx)
            {
                packetRepr += "(out)\n";
                packetRepr += " - Packet to send\n";
                packetRepr += $"   {Utils.SprintBuffer(dec_buf)}\n";
                packetRepr += $" - Command : {PtpLabels.CmdName(command)}\n";
                packetRepr += $" - Product ID : {pid}\n";
                packetRepr += $" - Target ID : {tid}\n";
                // The second header byte packs pid in the low bits and tid shifted left by 4, so
                // pid 2 and tid 1 give 0x12.
                packetRepr += $" => NH : {Utils.RenderHexFormat(command)} {Utils.RenderHexFormat(pid | (tid << 4))}\n";
                packetRepr += printCmd();
                packetRepr += " Output packet : \n";
                packetRepr += $"   {Utils.SprintBuffer(enc_buf)}\n";
            }
            else
            {
                packetRepr += "(in)\n";
                packetRepr += " - Received Packet\n";
                packetRepr += $"   {Utils.SprintBuffer(enc_buf)}\n";
                packetRepr += $" - NH : {Utils.RenderHexFormat(command)} {Utils.RenderHexFormat(pid | (tid << 4))}\n";
                packetRepr += $" => Command : {PtpLabels.CmdName(command)}\n";
                packetRepr += $" => Product ID : {pid}\n";
                packetRepr += $" => Target ID : {tid}\n";
                packetRepr += printCmd();
                packetRepr += " Decoded packet : \n";
                packetRepr += $"   {Utils.SprintBuffer(dec_buf)}\n";
            }
            return packetRepr;
        }

        /// <summary>
        /// Builds the optional detail lines: Connect adds the stack version, Connect and Answer To
        /// Connect add the eight link settings, and Nack adds the error name; any other command
        /// produces an empty string.
        /// </summary>
        private string printCmd()
        {
            List<string> lLines = new List<string>();
            string prefix = isTx ? " - " : " => ";

            if (this.command == (int)PtpCommand.CMD_CONNECT)
            {
                lLines.Add($"Stack version {this.stack_version_major}.{this.stack_version_minor}.{this.stack_version_micro}");
            }

            if (this.command == (int)PtpCommand.CMD_CONNECT || this.command == (int)PtpCommand.CMD_ANSWER_TO_CONNECT)
            {
                lLines.Add($"Authentication : {(this.auth_enable ? "ON" : "OFF")}");
                lLines.Add($"ARQ : {(this.arq_enable ? "ON" : "OFF")}");
                lLines.Add($"Traffic Shaping : {(this.traffic_shaping ? "ON" : "OFF")}");
                lLines.Add($"Topology : {(this.topology == 0 ? "Point-To-Point" : "Star")}");
                lLines.Add($"Packet Max Size : {this.PacketMaxSize}");
                // DWAD, NWRD and TWRD are multiplied by 1000 for display in ms, so DWAD 0.05
                // prints as 50 ms and TWRD 2 prints as 2000 ms.
                lLines.Add($"DWAD : {this.DWAD * 1000} ms");
                lLines.Add($"NWRD : {this.NWRD * 1000} ms");
                lLines.Add($"TWRD : {this.TWRD * 1000} ms");
            }

            if (this.command == (int)PtpCommand.CMD_NACK)
            {
                lLines.Add($"Error : {this.err_name}");
            }

            if (lLines.Count > 0)
            {
                // The join puts the direction prefix in front of every line, and the block ends
                // with a newline.
                return (prefix + string.Join("\n" + prefix, lLines) + "\n");
            }
            else
                return "";
        }
    }

    internal class NetworkLayerConfig
    {
        public int NH_size;

        public byte major;
        public byte minor;
        public byte micro;

        /// <summary>
        /// Fixes the header size at 2 and the stack version at 0.1.8.
        /// </summary>
        public NetworkLayerConfig()
        {
            NH_size = 2;

            major = 0;
            minor = 1;
            micro = 8;
        }
    }
}
