namespace LibSolviZo.Models
{
    /// <summary>
    /// Log levels for filtering messages
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Values follow declaration order, 0 through 3, from most to least severe.
        /// </summary>
        ERROR,
        WARNING,
        INFORMATION,
        Trace
    }
}
