/*
 * Name strings for the view models in the commissioning trip sequence and for the alarms and
 * commissioning screens.
 */
namespace Braroren.Selneren.UI.Constants
{
    public static class ViewModelConstants
    {
        /// <summary>
        /// The first five fields end in Name but their values do not; each value is the bare view
        /// model name.
        /// </summary>
        public const string CommissioningTripSecondScreenViewModelName = "CommissioningTripSecondScreenViewModel";
        public const string CommissioningTripDeviceDisconnectedViewModelName = "CommissioningTripDeviceDisconnectedViewModel";
        public const string CommissioningTripDeviceConnectingViewModelName = "CommissioningTripDeviceConnectingViewModel";
        public const string CommissioningTripCmdAbortedViewModelName = "CommissioningTripCmdAbortedViewModel";
        public const string CommissioningTripCircuitBreakerOnViewModelName = "CommissioningTripCircuitBreakerOnViewModel";
        /// <summary>
        /// This is the same string as
        /// CommissioningNavigationPage.CommissioningTripCountdownViewModel, so either constant
        /// matches the countdown view.
        /// </summary>
        public const string CommissioningTripCountdownViewModel = "CommissioningTripCountdownViewModel";
        public const string CommissioningTripCmdFailedViewModel = "CommissioningTripCmdFailedViewModel";
        public const string CommissioningTripCmdSuccessViewModel = "CommissioningTripCmdSuccessViewModel";
        public const string AlarmsViewModel = "AlarmsViewModel";
        public const string CommissioningViewModel = "CommissioningViewModel";
    }
}
