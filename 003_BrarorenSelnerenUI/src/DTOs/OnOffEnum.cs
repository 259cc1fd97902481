namespace Braroren.Selneren.UI.DTOs
{
    /// <summary>
    /// Texts of a protection that can be switched on or off, as the device data holds them.
    /// </summary>
    public enum OnOffEnum
    {
        OFF,
        ON
    }
}
