namespace Braroren.Selneren.Common
{
    /// <summary>
    /// Region name constants
    /// </summary>
    public static class RegionNames
    {
        /// <summary>
        /// Each value must match the region name the views register under, so renaming one here
        /// breaks navigation into that region.
        /// </summary>
        public const string ShellRegion = "ShellRegion";
        public const string MainViewRegion = "MainViewRegion";
    }
}
