/*
 * Represents a timeout at one protocol layer as a received packet record.
 */
namespace LibSolviZo.Models
{
    internal class TimeoutInfo : BasePtpInfo
    {
        public TimeoutInfo(int layer_level = 0)
        {
            command = (int)PtpCommand.CMD_TIMEOUT;
            // Layer 0 is labelled Datalink, 1 is labelled Network, and any other value is labelled
            // Transport, so 2 gives "Timeout (Transport)"; both buffers are empty strings rather
            // than null.
            command_name = string.Format("Timeout ({0})", layer_level == 0
                ? "Datalink"
                : layer_level == 1
                    ? "Network"
                    : "Transport");
            isTx = false;
            ack = null;
            dec_buf = "";
            enc_buf = "";
            layer = layer_level;
            timestamp = DateTime.Now;
        }
    }
}
