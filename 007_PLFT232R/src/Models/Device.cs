/*
 * Holds one enumerated device, with the ID halves and location id as hex strings.
 */
namespace PLFT232R.Models
{
    public class Device
    {
        public string manufacturer { get; set; }
        public string product { get; set; }
        public string serial { get; set; }

    }
}
