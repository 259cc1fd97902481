namespace Braroren.Selneren.Common.DTOs.Enums
{
    /// <summary>
    /// Defines the possible values for user rights.
    /// </summary>
    public enum UserRightsEnum
    {
        /// <summary>
        /// Regular user with standard rights.
        /// </summary>
        User,

        /// <summary>
        /// Installer with installation-related rights.
        /// </summary>
        Installer,

        /// <summary>
        /// Expert with advanced rights.
        /// </summary>
        Expert,

        /// <summary>
        /// Champion with advanced rights.
        /// </summary>
        Champion
    }
}
