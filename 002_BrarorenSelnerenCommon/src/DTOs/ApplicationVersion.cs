namespace Braroren.Selneren.Common.DTOs
{
    /// <summary>
    /// The software version and its date as ApplicationSettings.json gives them.
    /// </summary>
    public class ApplicationVersion
    {
        public string Version { get; set; }

        public string Date { get; set; }
    }
}
