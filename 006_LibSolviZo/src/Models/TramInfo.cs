/*
 * Places one field in a frame by id, start bit and register number.
 */
namespace LibSolviZo.Models
{
    internal class TramInfo
    {
        public int id { get; set; }
        public long start_bit { get; set; }
        public int register { get; set; }
    }
}
