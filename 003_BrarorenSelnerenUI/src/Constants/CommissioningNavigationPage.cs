/*
 * Holds the string keys for the commissioning wizard's pages and view models, plus a group of trip
 * step keys for MCCB devices. Callers match views by these strings, so a key's value, not its
 * field name, is what has to agree.
 */
namespace Braroren.Selneren.UI.Constants
{
    public static class CommissioningNavigationPage
    {
        /// <summary>
        /// Each const value is copied into every assembly that reads it at compile time, so
        /// changing a value means rebuilding those assemblies.
        /// </summary>
        public const string CommissioningFirstPage = "CommissioningFirstPage";
        public const string CommissioningProjectLocationPage = "CommissioningProjectLocationPage";
        public const string CommissioningEnclosurePage = "CommissioningEnclosurePage";
        public const string CommissioningDeviceSettingsPage = "CommissioningDeviceSettingsPage";
        public const string CommissioningNoConnectionDeviceSettingsPage = "CommissioningNoConnectionDeviceSettingsPage";
        public const string CommissioningTestViewModel = "CommissioningTestViewModel";
        public const string CommissioningTestSecondPage = "CommissioningTestSecondPage";
        public const string CommissioningTripPage = "CommissioningTripPage";
        public const string CommissioningTripSecondPage = "CommissioningTripSecondPage";
        public const string CommissioningTripCmdAbortedPage = "CommissioningTripCmdAbortedPage";
        /// <summary>
        /// These two values drop the Commissioning prefix and are identical to
        /// TestingNavigationPage.TripCmdFailedPage and TripCmdSuccessPage, so both flows share one
        /// key string for each trip result.
        /// </summary>
        public const string CommissioningTripCmdFailedPage = "TripCmdFailedPage";
        public const string CommissioningTripCmdSuccessPage = "TripCmdSuccessPage";
        public const string CommissioningTripCircuitBreakerOnPage = "CommissioningTripCircuitBreakerOnPage";
        public const string CommissioningCompletedPage = "CommissioningCompletedPage";
        public const string CommissioningCompletedWithoutElectronicCheckPage = "CommissioningCompletedWithoutElectronicCheckPage";
        public const string CommissioningTripCountdownViewModel = "CommissioningTripCountdownViewModel";
        public const string TripCloseOcrAcknowledgePopupViewModel = "TripCloseOcrAcknowledgePopupViewModel";
        public const string TripResetOcrCircuitBreakerViewModel = "TripResetOcrCircuitBreakerViewModel";
        public const string CommissioningTestIntegrityViewModel = "CommissioningTestIntegrityViewModel";

        //MCCB
        public const string TestingIntegrityViewModel = "TestingIntegrityViewModel";
        /// <summary>
        /// These MCCB keys are also the values of the matching page constants in
        /// TestingNavigationPage.
        /// </summary>
        public const string TripSwitchBreakerViewModel = "TripSwitchBreakerViewModel";
        public const string TripMiddlePositionMccbViewModel = "TripMiddlePositionMccbViewModel";
        public const string TripSwitchOffMccbViewModel = "TripSwitchOffMccbViewModel";
        public const string TripResetMccbViewModel = "TripResetMccbViewModel";
    }
}
