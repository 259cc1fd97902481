namespace PLCP2110.Models
{
    public class Device
    {
        /// <summary>
        /// HID device path. Pass it as the CP2110 constructor's serial to open this bridge.
        /// </summary>
        public string serial { get; set; }
    }
}
