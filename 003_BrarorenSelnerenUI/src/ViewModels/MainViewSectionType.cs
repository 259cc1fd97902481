namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Pages a commissioning or testing step navigates to. The main page view models switch on the
    /// key's text, so each name is the page key itself.
    /// </summary>
    public enum MainViewSectionType
    {
        CommissioningProjectLocationPage,
        CommissioningTestViewModel,
        CommissioningTestIntegrityViewModel,
        CommissioningTripPage,
        CommissioningTripSecondPage,
        CommissioningTripCmdAbortedPage,
        CommissioningTripCircuitBreakerOnPage,
        CommissioningCompletedPage,
        TripSwitchBreakerViewModel,
        TestingStartingPage,
        TestingTripSecondPage
    }
}
