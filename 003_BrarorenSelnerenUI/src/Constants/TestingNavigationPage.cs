/*
 * String keys for the testing flow's pages, including the trip, OAC, ZSI and PTA test steps;
 * several values are shared with the commissioning keys.
 */
namespace Braroren.Selneren.UI.Constants
{
    public static class TestingNavigationPage
    {
        public const string TestingStartingPage = "TestingStartingPage";

        public const string TestingIntegrityPage = "TestingIntegrityPage";
        public const string TripSwitchBreakerPage = "TripSwitchBreakerPage";

        /// <summary>
        /// These three page keys hold strings that end in ViewModel and are identical to the MCCB
        /// constants in CommissioningNavigationPage, so the same key reaches the same view from
        /// either flow.
        /// </summary>
        public const string TripMiddlePositionMccbPage = "TripMiddlePositionMccbViewModel";
        public const string TripSwitchOffMccbPage = "TripSwitchOffMccbViewModel";
        public const string TripResetMccbPage = "TripResetMccbViewModel";

        public const string TestingCurveChoicesPage = "TestingCurveChoicesPage";
        public const string TestingPage = "TestingPage";
        public const string TripCloseOcrAcknowledgePopupViewModel = "TripCloseOcrAcknowledgePopupViewModel";
        public const string TripResetOcrCircuitBreakerViewModel = "TripResetOcrCircuitBreakerViewModel";
        public const string TripCmdSuccessPage = "TripCmdSuccessPage";
        public const string TripCmdFailedPage = "TripCmdFailedPage";
        /// <summary>
        /// The value is CompletedPage, not TripCompletedPage, so lookups must use this constant
        /// rather than the field name.
        /// </summary>
        public const string TripCompletedPage = "CompletedPage";

        public const string OacTestPage = "OacTestPage";
        public const string ZsiTestPage = "ZsiTestPage";
        public const string PtaTestPage = "PtaTestPage";
        public const string TestingTripCircuitBreakerOnPage = "TestingTripCircuitBreakerOnPage";
        public const string TestingTripCmdAbortedPage = "TestingTripCmdAbortedPage";

        public const string TestingTripCountdownViewModel = "TestingTripCountdownViewModel";
        public const string TestingTripSecondPage = "TestingTripSecondPage";
    }
}
