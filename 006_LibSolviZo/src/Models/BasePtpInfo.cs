/*
 * Holds the fields shared by the datalink, network and timeout packet records: buffers, direction,
 * command, layer and time.
 */
using LibSolviZo.Helpers;

namespace LibSolviZo.Models
{
    internal class BasePtpInfo
    {
        public string dec_buf;
        public string enc_buf;
        public string command_name;
        public bool isTx;
        public BasePtpInfo ack;
        public int layer;
        public DateTime timestamp;
        public int command;
    }
}
