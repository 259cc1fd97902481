/*
 * Records one datalink-layer packet, sent or received, and renders it as readable text for
 * logging. The constructor stores the buffer as decoded data when sending and as encoded data when
 * receiving, leaving the other buffer and both CRC fields null to be filled later. ToString prints
 * the fields in the order that fits the packet's direction.
 */
using LibSolviZo.Helpers;
using static LibSolviZo.Models.NetworkInfo;

namespace LibSolviZo.Models
{
    /// @class DatalinkInfo
    /// @brief Implementation of a DatalinkInfo packet object
    internal class DatalinkInfo : BasePtpInfo
    {
        public int frame_id;
        public byte[] crc;
        public byte[] frame_crc;
        public bool valid;
        public int cobs_invalid;


        /// <summary>
        /// frame_idArg defaults to 4, and layer is fixed at 0; valid starts true and cobs_invalid
        /// keeps its default of 0.
        /// </summary>
        public DatalinkInfo(string buf, bool isTxArg = false, int commandArg = 0, int frame_idArg = 4, BasePtpInfo ackArg = null)
        {
            enc_buf = isTxArg ? null : buf;
            dec_buf = isTxArg ? buf : null;
            command = commandArg;
            // Only the top three bits select the name: 0x23 & 0xE0 = 0x20 gives "Data", 0x80 gives
            // "Ack", and any other value gives an empty string.
            command_name = CmdName(commandArg & 0xE0);
            frame_id = frame_idArg;
            crc = null;
            frame_crc = null;
            isTx = isTxArg;
            ack = ackArg;
            layer = 0;
            timestamp = DateTime.Now;
            valid = true;
        }

        public static string CmdName(int iCommand)
        {
            if (iCommand == 0x20) return "Data";
            else if (iCommand == 0x80) return "Ack";
            else return "";
        }

        public override string ToString()
        {
            string packetRepr = "Datalink frame ";
            if (isTx)
            {
                packetRepr += "(out)\n";
                packetRepr += " - Packet to send\n";
                packetRepr += $"   {Utils.SprintBuffer(dec_buf)}\n";
                packetRepr += $" - Command : {CmdName(command & 0xE0)}\n";
                packetRepr += $" - Frame ID : {frame_id}\n";
                // The header is shown as command OR frame_id, so command 0x20 with frame_id 4
                // combines to 0x24.
                packetRepr += $" => DH : {Utils.RenderHexFormat(command | frame_id)}\n";
                if (crc == null)
                {
                    packetRepr += $" => DT : crc is null !\n";
                }
                else
                {
                    // The first two CRC bytes are read as one 16-bit value in the machine's byte
                    // order, then printed as its high byte followed by its low byte.
                    packetRepr += $" => DT : {Utils.RenderHexFormat(BitConverter.ToUInt16(crc) >> 8)} {Utils.RenderHexFormat(BitConverter.ToUInt16(crc) & 0xFF)}\n";
                }
                packetRepr += " Output packet : \n";
                packetRepr += $"   {Utils.SprintBuffer(enc_buf)}\n";
            }
            else
            {
                packetRepr += "(in)\n";
                packetRepr += " - Received Packet\n";
                packetRepr += $"   {Utils.SprintBuffer(enc_buf)}\n";
                packetRepr += $" - DH : {Utils.RenderHexFormat(command | frame_id)}\n";
                if (crc == null)
                {
                    packetRepr += $" => DT : crc is null !\n";
                }
                else
                {
                    packetRepr += $" - DT : {Utils.RenderHexFormat(BitConverter.ToUInt16(crc) >> 8)} {Utils.RenderHexFormat(BitConverter.ToUInt16(crc) & 0xFF)}\n";
                }
                packetRepr += $" => Command : {CmdName(command & 0xE0)}\n";
                packetRepr += $" => Frame ID : {frame_id}\n";
                packetRepr += " Decoded packet : \n";
                packetRepr += $"   {Utils.SprintBuffer(dec_buf)}\n";
            }
            return packetRepr;
        }

    }
}
