/*
 * Navigation keys for the commands screen: the starting page, the profile switch, the open/close
 * sequence with its countdown and its success or failure pages, and an inhibit command page.
 */
namespace Braroren.Selneren.UI.ViewModels.Commands
{
    public static class  CommandsNavigationPage
    {
        public const string CommandsStartingPage = "CommandsStartingPage";
        public const string CommandsSwitchProfilePage = "CommandsSwitchProfilePage";
        public const string CommandsOpenClosePage = "CommandsOpenClosePage";
        /// <summary>
        /// This key uses Command rather than the plural Commands prefix of the others, so it must
        /// be referenced through the constant.
        /// </summary>
        public const string CommandOpenCloseStartCountdownPage = "CommandOpenCloseStartCountdownPage";
        public const string CommandsOpenCloseCountdownPage = "CommandsOpenCloseCountdownPage";
        public const string CommandsOpenCloseSuccessfulPage = "CommandsOpenCloseSuccessfulPage";
        public const string CommandsOpenCloseFailedPage = "CommandsOpenCloseFailedPage";
        public const string TestingInhibitCommandPage = "TestingInhibitCommandPage";
    }
}
