/*
 * Groups two BpipFrame lists, read and write, under one id; both start empty, so callers can add
 * to them without null checks.
 */
namespace LibSolviZo.Models
{
    internal class BpipFrameRegister
    {
        public int id { get; set; }
        public List<BpipFrame> read { get; set; }
        public List<BpipFrame> write { get; set; }

        public BpipFrameRegister(int iId)
        {
            id = iId;
            read = new List<BpipFrame>();
            write = new List<BpipFrame>();
        }
    }
}
