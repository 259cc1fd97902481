namespace LibSolviZo.Models
{
    /// <summary>
    /// Log levels for filtering messages
    /// </summary>
    public enum LocalLogLevel
    {
        /// <summary>
        /// Numeric values are explicit so levels can be compared as numbers.
        /// </summary>
        Level0=0,
        Level1=1,
        Level2=2,
        Level3=3
    }
}
