/*
 * Button name strings for the main menu; each value equals its field name.
 */
namespace Braroren.Selneren.UI.ViewModels
{
    public static class MainMenuButtonNames
    {
        public const string Commands = "Commands";
        public const string Testing = "Testing";
        public const string Change = "Change";
        public const string Help = "Help";
        public const string User = "User";
        public const string Settings = "Settings";
        public const string Maintenance = "Maintenance";
        public const string Analysis = "Analysis";
        /// <summary>
        /// Both the field and the value read Commision, so any string compared against it must use
        /// that exact form.
        /// </summary>
        public const string Commision = "Commision";
        public const string DevicePreview = "DevicePreview";
    }
}
