/*
 * Pairs a frame id, name and alias with its ConfigFrame definition.
 */
namespace LibSolviZo.Models
{
    internal class BpipFrame
    {
        public int frame_id { get; set; }
        public string name { get; set; }
        public string alias { get; set; }
        public ConfigFrame data { get; set; }
    }
}
