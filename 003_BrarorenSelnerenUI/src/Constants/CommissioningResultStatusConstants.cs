/*
 * Status strings for commissioning results; each value equals its field name, so a result can be
 * stored or compared as plain text.
 */
namespace Braroren.Selneren.UI.Constants
{
    public static class CommissioningResultStatusConstants
    {
        public const string Compliant = "Compliant";
        public const string ReviseOnSite = "ReviseOnSite";
        public const string Success = "Success";
        public const string Failed = "Failed";
        public const string NotDone = "NotDone";
        public const string Done = "Done";
    }
}
