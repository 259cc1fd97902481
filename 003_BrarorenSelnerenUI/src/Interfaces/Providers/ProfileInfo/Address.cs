namespace Braroren.Selneren.UI.Interfaces.Providers.ProfileInfo
{
    /// <summary>
    /// The profile's personal address; the sign-in reads the professional address only, so no
    /// field of this one is read.
    /// </summary>
    public class Address
    {
    }
}
