namespace Braroren.Selneren.Common.Constants
{
    /// <summary>
    /// I2T setting
    /// </summary>
    public static class I2TSetting
    {
        /// <summary>
        /// On
        /// </summary>
        public const string ON = "ON";
        /// <summary>
        /// Off
        /// </summary>
        public const string OFF = "OFF";
    }
}
