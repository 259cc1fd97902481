/*
 * Runs a step-by-step commissioning wizard: it keeps one page view model as the current page,
 * switches pages when a child page raises a navigation key, and checks the device connection while
 * certain pages are showing. The constructor gets every page from the dependency-injection
 * container, but pages can only navigate after Awake has given each of them the NavigateEvent
 * callback. A three-second DispatcherTimer starts a BackgroundWorker, and the worker runs
 * CheckConnection. If a device that needs a plug is no longer connected, the wizard exits its
 * pages, goes back to the enclosure page and shows a lost-connection popup through the main window
 * view model.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Each page view model is held in a property and is exposed as SelectedViewModel for binding.
    /// Each navigation stops the timer, and only the pages that restart it have their connection
    /// watched.
    /// </summary>
    public class CommissioningMainPageViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Checked by CheckConnection on the worker thread to see whether the device is still
        /// reachable.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Runs CheckConnection off the UI thread. Its IsBusy flag stops two checks from running at
        /// the same time.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Created in InitDispatcher but not started there. NavigateEvent stops it on every page
        /// change and starts it again only for pages that need connection watching.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Backing field for IsDeviceConnected, so the property can leave out notifications when
        /// the value has not changed.
        /// </summary>
        private bool _isDeviceConnected;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public override string Name => "CommissioningMainPageViewModel";
        public override string Title => "CommissioningMainPageViewModel";

        /// <summary>
        /// Must run before any child page navigates, because SetNavigationEvents is what gives each
        /// page the NavigateEvent callback. It then shows the first page again and initializes it,
        /// so each time this runs the wizard starts again from its first page.
        /// </summary>
        public override void Awake()
        {
            SetNavigationEvents();
            SelectedViewModel = CommisioningViewModel;
            CommisioningViewModel.Initialize();
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; setting true twice notifies
        /// once.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                if (value == _isDeviceConnected) return;
                _isDeviceConnected = value;
                OnPropertyChanged(nameof(IsDeviceConnected));
            }
        }

        /// <summary>
        /// Releases only the BackgroundWorker. The DispatcherTimer is not stopped here, so OnExit
        /// is what stops the polling.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Resolves the device handler, hooks the worker to CheckConnection, builds the timer and
        /// then resolves each page view model. The order of these steps has to hold because later
        /// methods use these fields without checking them for null.
        /// </summary>
        public CommissioningMainPageViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            // CheckConnection is attached once here, so each RunWorkerAsync call in CronJob runs
            // exactly one connection check.
            _worker.DoWork += CheckConnection;

            // The DispatcherTimer joins the dispatcher of the thread that builds this view model,
            // so its Tick, and with it CronJob, runs on that thread.
            InitDispatcher();

            var serviceProvider = DependencyInjection.ServiceProvider;

            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            CommisioningViewModel = serviceProvider.GetRequiredService<CommissioningViewModel>();
            CommisioningProjectViewModel = serviceProvider.GetRequiredService<CommisioningProjectViewModel>();
            CommissioningEnclosureViewModel = serviceProvider.GetRequiredService<CommissioningEnclosureViewModel>();
            CommissioningDeviceSettingsBasicViewModel = serviceProvider.GetRequiredService<CommissioningDeviceSettingsViewModel>();
            CommissioningDeviceSettingsEnergyViewModel = serviceProvider.GetRequiredService<CommissioningDeviceSettingsEnergyViewModel>();
            CommissioningNoConnectionDeviceSettingsViewModel = serviceProvider.GetRequiredService<CommissioningNoConnectionDeviceSettingsViewModel>();
            CommissioningNoConnectionEnergyDeviceSettingsViewModel = serviceProvider.GetRequiredService<CommissioningNoConnectionEnergyDeviceSettingsViewModel>();
            CommissioningNoConnectionMccbTmDeviceSettingsViewModel = serviceProvider.GetRequiredService<CommissioningNoConnectionMccbTmDeviceSettingsViewModel>();
            CommissioningTestViewModel = serviceProvider.GetRequiredService<CommissioningTestViewModel>();
            CommissioningTestSecondScreenViewModel = serviceProvider.GetRequiredService<CommissioningTestSecondScreenViewModel>();
            CommissioningTripViewModel = serviceProvider.GetRequiredService<CommissioningTripViewModel>();
            CommissioningTripSecondScreenViewModel = serviceProvider.GetRequiredService<CommissioningTripSecondScreenViewModel>();
            CommissioningTripCmdAbortedViewModel = serviceProvider.GetRequiredService<CommissioningTripCmdAbortedViewModel>();
            CommissioningTripCircuitBreakerOnViewModel = serviceProvider.GetRequiredService<CommissioningTripCircuitBreakerOnViewModel>();
            CommissioningCompletedViewModel = serviceProvider.GetRequiredService<CommissioningCompletedViewModel>();
            CommissioningTripCountdownViewModel = serviceProvider.GetRequiredService<CommissioningTripCountdownViewModel>();
            AcknowledgeTripClosePopupScreenViewModel = serviceProvider.GetRequiredService<TripCloseOcrAcknowledgePopupViewModel>();
            AcknowledgeTripCircuitResetScreenViewModel = serviceProvider.GetRequiredService<TripResetOcrCircuitBreakerViewModel>();
            CommissioningTripCmdFailedViewModel = serviceProvider.GetRequiredService<CommissioningTripCmdFailedViewModel>();
            CommissioningTripCmdSuccessViewModel = serviceProvider.GetRequiredService<CommissioningTripCmdSuccessViewModel>();

            TestingIntegrityViewModel = serviceProvider.GetRequiredService<TestingIntegrityViewModel>();

            TripSwitchBreakerViewModel = serviceProvider.GetRequiredService<TripSwitchBreakerViewModel>();
            TripMiddlePositionMccbViewModel = serviceProvider.GetRequiredService<TripMiddlePositionMccbViewModel>();
            TripSwitchOffMccbViewModel = serviceProvider.GetRequiredService<TripSwitchOffMccbViewModel>();
            TripResetMccbViewModel = serviceProvider.GetRequiredService<TripResetMccbViewModel>();
            CommissioningTestIntegrityViewModel = serviceProvider.GetRequiredService<CommissioningTestIntegrityViewModel>();

            // Makes the first page visible right after construction. Awake selects it again and
            // also initializes it.
            SelectedViewModel = CommisioningViewModel;
        }

        /// <summary>
        /// Gives every page the same NavigateEvent callback, so any page can ask for any other page
        /// by passing a key string. A page added to the wizard must be added here too, or its
        /// navigation calls will not reach this class.
        /// </summary>
        private void SetNavigationEvents()
        {
            CommisioningViewModel.SetNavigateEvent(NavigateEvent);
            CommisioningProjectViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningEnclosureViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningDeviceSettingsBasicViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningDeviceSettingsEnergyViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningNoConnectionDeviceSettingsViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningNoConnectionEnergyDeviceSettingsViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningNoConnectionMccbTmDeviceSettingsViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTestViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTestSecondScreenViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripSecondScreenViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCmdAbortedViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCircuitBreakerOnViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningCompletedViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCountdownViewModel.SetNavigateEvent(NavigateEvent);
            AcknowledgeTripClosePopupScreenViewModel.SetNavigateEvent(NavigateEvent);
            AcknowledgeTripCircuitResetScreenViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCmdFailedViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCmdSuccessViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTestIntegrityViewModel.SetNavigateEvent(NavigateEvent);
            TestingIntegrityViewModel.SetNavigateEvent(NavigateEvent);
            TripSwitchBreakerViewModel.SetNavigateEvent(NavigateEvent);
            TripMiddlePositionMccbViewModel.SetNavigateEvent(NavigateEvent);
            TripSwitchOffMccbViewModel.SetNavigateEvent(NavigateEvent);
            TripResetMccbViewModel.SetNavigateEvent(NavigateEvent);

        }

        #region ViewModels

        public CommissioningViewModel CommisioningViewModel { get; set; }
        public CommisioningProjectViewModel CommisioningProjectViewModel { get; set; }
        public CommissioningEnclosureViewModel CommissioningEnclosureViewModel { get; set; }
        public CommissioningDeviceSettingsEnergyViewModel CommissioningDeviceSettingsEnergyViewModel { get; set; }
        public CommissioningDeviceSettingsViewModel CommissioningDeviceSettingsBasicViewModel { get; set; }
        public CommissioningNoConnectionDeviceSettingsViewModel CommissioningNoConnectionDeviceSettingsViewModel { get; set; }
        public CommissioningNoConnectionEnergyDeviceSettingsViewModel CommissioningNoConnectionEnergyDeviceSettingsViewModel { get; set; }
        public CommissioningNoConnectionMccbTmDeviceSettingsViewModel CommissioningNoConnectionMccbTmDeviceSettingsViewModel { get; set; }
        public CommissioningTestViewModel CommissioningTestViewModel { get; set; }
        public CommissioningTestSecondScreenViewModel CommissioningTestSecondScreenViewModel { get; set; }
        public CommissioningTripViewModel CommissioningTripViewModel { get; set; }
        public CommissioningTripSecondScreenViewModel CommissioningTripSecondScreenViewModel { get; set; }
        public CommissioningTripCmdAbortedViewModel CommissioningTripCmdAbortedViewModel { get; set; }
        public CommissioningTripCircuitBreakerOnViewModel CommissioningTripCircuitBreakerOnViewModel { get; set; }
        public CommissioningCompletedViewModel CommissioningCompletedViewModel { get; set; }
        public CommissioningTripCountdownViewModel CommissioningTripCountdownViewModel { get; set; }
        public TripCloseOcrAcknowledgePopupViewModel AcknowledgeTripClosePopupScreenViewModel { get; set; }
        public TripResetOcrCircuitBreakerViewModel AcknowledgeTripCircuitResetScreenViewModel { get; set; }
        public CommissioningTripCmdFailedViewModel CommissioningTripCmdFailedViewModel { get; set; }
        public CommissioningTripCmdSuccessViewModel CommissioningTripCmdSuccessViewModel { get; set; }
        public CommissioningTestIntegrityViewModel CommissioningTestIntegrityViewModel { get; set; }
        public TestingIntegrityViewModel TestingIntegrityViewModel { get; set; }
        public TripSwitchBreakerViewModel TripSwitchBreakerViewModel { get; set; }
        public TripMiddlePositionMccbViewModel TripMiddlePositionMccbViewModel { get; set; }
        public TripSwitchOffMccbViewModel TripSwitchOffMccbViewModel { get; set; }
        public TripResetMccbViewModel TripResetMccbViewModel { get; set; }



        #endregion


        private object selectedViewModel;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same page is
        /// assigned again, so a bound view refreshes even when the same page is chosen again.
        /// </summary>
        public object SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                selectedViewModel = value;
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }
        /// <summary>
        /// Turns a navigation key into the page to show. First it runs OnExit cleanup for the page
        /// being left, then it stops the timer, then it selects and initializes the target page and
        /// restarts the timer where that page needs it. An unknown key still runs the exit cleanup
        /// and stops the timer, but leaves SelectedViewModel unchanged.
        /// </summary>
        void NavigateEvent(object obj)
        {
            // obj must not be null, since ToString is called on it directly. The result is matched
            // against the case labels below exactly and with case sensitivity.
            var page = obj.ToString();
            // lastPage is the page being left. If the current selection is not a BaseViewModel,
            // each exit check below is skipped.
            var lastPage = SelectedViewModel as BaseViewModel;

            // The Name of the page being left is compared without ignoring case, so a Name that
            // differs only in letter case will not trigger its OnExit.
            if (lastPage != null && string.Compare(lastPage.Name, nameof(CommissioningTripSecondScreenViewModel), false,
                    CultureInfo.CurrentCulture) == 0)
            {
                lastPage.OnExit();
            }
            // Leaving the breaker-on page shuts down both the breaker-on and countdown pages,
            // unless the target is the countdown page. For example, going from breaker-on to
            // "CommissioningTripCountdownViewModel" keeps the breaker-on page alive, while going
            // to "TripCmdFailedPage" exits both pages.
            if (lastPage != null && (string.Compare(lastPage.Name, nameof(CommissioningTripCircuitBreakerOnViewModel), false,
                                         CultureInfo.CurrentCulture) == 0 && page != nameof(CommissioningTripCountdownViewModel)))
            {
                CommissioningTripCircuitBreakerOnViewModel.OnExit();
                CommissioningTripCountdownViewModel.OnExit();
            }
            // The first commissioning page gets its own OnExit when it is left, whatever the
            // target page is.
            if (lastPage != null && string.Compare(lastPage.Name, nameof(CommissioningViewModel), false,
                    CultureInfo.CurrentCulture) == 0)
            {
                lastPage.OnExit();
            }
            // Leaving the countdown page always exits both the countdown and breaker-on pages,
            // because these two pages are shut down as a pair.
            if (lastPage != null && string.Compare(lastPage.Name, nameof(CommissioningTripCountdownViewModel), false,
                    CultureInfo.CurrentCulture) == 0)
            {
                CommissioningTripCircuitBreakerOnViewModel.OnExit();
                CommissioningTripCountdownViewModel.OnExit();
            }
            // Polling is stopped before every switch so that no check runs while a page is
            // changing. Cases that leave out the Start call below therefore keep the timer off,
            // for example the first, project, enclosure and no-connection settings pages.
            _dispatcherTimer.Stop();
            // Keys come in two kinds, literal "...Page" strings and type names taken with nameof.
            // Most cases assign SelectedViewModel before calling Initialize, so a page is already
            // visible when it sets itself up.
            switch (page)
            {
                case "CommissioningFirstPage":
                    SelectedViewModel = CommisioningViewModel;
                    break;
                case "CommissioningProjectLocationPage":
                    SelectedViewModel = CommisioningProjectViewModel;
                    CommisioningProjectViewModel.Initialize();
                    break;
                case "CommissioningEnclosurePage":
                    SelectedViewModel = CommissioningEnclosureViewModel;
                    CommissioningEnclosureViewModel.Initialize();
                    CommissioningEnclosureViewModel.Awake();
                    break;

                // The settings page differs by product, so the helper picks the page and
                // initializes it, and then polling starts.
                case "CommissioningDeviceSettingsPage":
                    SelectCommissionigDeviceSettingsPageBasedOnDeviceType();
                    _dispatcherTimer.Start();
                    break;
                case "CommissioningNoConnectionDeviceSettingsPage":
                    SelectCommissionigNoConnectionDeviceSettingsPageBasedOnDeviceType();
                    break;
                case "CommissioningTestViewModel":
                    SelectedViewModel = CommissioningTestViewModel;
                    CommissioningTestViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case "CommissioningTripPage":
                    SelectedViewModel = CommissioningTripViewModel;
                    CommissioningTripViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                // Before the second test screen appears, the device-settings page chosen by
                // product and the enclosure page are shut down, and polling stays off here.
                case "CommissioningTestSecondPage":
                    ExitCommissioningPage();
                    CommissioningEnclosureViewModel.OnExit();
                    SelectedViewModel = CommissioningTestSecondScreenViewModel;
                    CommissioningTestSecondScreenViewModel.Initialize();
                    break;
                case "CommissioningTripSecondPage":
                    SelectedViewModel = CommissioningTripSecondScreenViewModel;
                    CommissioningTripSecondScreenViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case "CommissioningTripCmdAbortedPage":
                    SelectedViewModel = CommissioningTripCmdAbortedViewModel;
                    CommissioningTripCmdAbortedViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;

                // The timer is not restarted here, so there is no connection polling while the
                // breaker-on page is showing.
                case "CommissioningTripCircuitBreakerOnPage":
                    SelectedViewModel = CommissioningTripCircuitBreakerOnViewModel;
                    CommissioningTripCircuitBreakerOnViewModel.Initialize();
                    break;
                // Both completed keys share one view model. The flag passed to
                // SetCommissioningType is false here and true for the key without the electronic
                // check, and only this first key restarts polling.
                case "CommissioningCompletedPage":
                    SelectedViewModel = CommissioningCompletedViewModel;
                    CommissioningCompletedViewModel.Initialize();
                    CommissioningCompletedViewModel.SetCommissioningType(false);
                    _dispatcherTimer.Start();
                    break;
                case "CommissioningCompletedWithoutElectronicCheckPage":
                    SelectedViewModel = CommissioningCompletedViewModel;
                    CommissioningCompletedViewModel.Initialize();
                    CommissioningCompletedViewModel.SetCommissioningType(true);
                    break;
                // Keyed by a literal that matches the type name. The exit checks above do not exit
                // the breaker-on page when it hands over to this page.
                case "CommissioningTripCountdownViewModel":
                    SelectedViewModel = CommissioningTripCountdownViewModel;
                    CommissioningTripCountdownViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case nameof(TripCloseOcrAcknowledgePopupViewModel):
                    SelectedViewModel = AcknowledgeTripClosePopupScreenViewModel;
                    AcknowledgeTripClosePopupScreenViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case nameof(TripResetOcrCircuitBreakerViewModel):
                    SelectedViewModel = AcknowledgeTripCircuitResetScreenViewModel;
                    AcknowledgeTripCircuitResetScreenViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case "TripCmdFailedPage":
                    SelectedViewModel = CommissioningTripCmdFailedViewModel;
                    CommissioningTripCmdFailedViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case "TripCmdSuccessPage":
                    SelectedViewModel = CommissioningTripCmdSuccessViewModel;
                    CommissioningTripCmdSuccessViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case "CommissioningTestIntegrityViewModel":
                    SelectedViewModel = CommissioningTestIntegrityViewModel;
                    CommissioningTestIntegrityViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                // SetupCommissioningTest is called before Initialize, so the integrity page is
                // prepared for commissioning before it sets itself up.
                case "TestingIntegrityViewModel":
                    SelectedViewModel = TestingIntegrityViewModel;
                    TestingIntegrityViewModel.SetupCommissioningTest();
                    TestingIntegrityViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                // The aborted and failed trip pages send the testing key for this page.
                case nameof(TripSwitchBreakerViewModel) or "TripSwitchBreakerPage":
                    // This case accepts either the type name or the "TripSwitchBreakerPage" key,
                    // and both lead to the same page and the same timer restart.
                    SelectedViewModel = TripSwitchBreakerViewModel;
                    TripSwitchBreakerViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case nameof(TripMiddlePositionMccbViewModel):
                    SelectedViewModel = TripMiddlePositionMccbViewModel;
                    TripMiddlePositionMccbViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case nameof(TripSwitchOffMccbViewModel):
                    SelectedViewModel = TripSwitchOffMccbViewModel;
                    TripSwitchOffMccbViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
                case nameof(TripResetMccbViewModel):
                    SelectedViewModel = TripResetMccbViewModel;
                    TripResetMccbViewModel.Initialize();
                    _dispatcherTimer.Start();
                    break;
            }

        }

        /// <summary>
        /// Chooses between the energy and the basic device-settings page from the current product,
        /// then initializes and wakes whichever one is chosen. ExitCommissioningPage repeats the
        /// same test, so the two conditions must stay the same or OnExit will reach the wrong page.
        /// </summary>
        private void SelectCommissionigDeviceSettingsPageBasedOnDeviceType()
        {
            // The product qualifies for the energy page if its DeviceType equals one of the two
            // ACB literals exactly, or if ProductService.IsProductMCCBSmart returns true for a
            // null argument. Any other device type gets the basic page.
            if (ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSI" ||
                ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSIG" ||
                ProductService.IsProductMCCBSmart(null))
            {
                SelectedViewModel = CommissioningDeviceSettingsEnergyViewModel;
                CommissioningDeviceSettingsEnergyViewModel.Initialize();
                CommissioningDeviceSettingsEnergyViewModel.Awake();
            }
            else
            {
                SelectedViewModel = CommissioningDeviceSettingsBasicViewModel;
                CommissioningDeviceSettingsBasicViewModel.Initialize();
                CommissioningDeviceSettingsBasicViewModel.Awake();
            }
        }

        /// <summary>
        /// Picks the settings page for the no-connection path from the selected device's
        /// ProductType, not from GetProduct. The order of the checks matters, because a type that
        /// matches the first condition never reaches the thermal-magnetic check.
        /// </summary>
        private void SelectCommissionigNoConnectionDeviceSettingsPageBasedOnDeviceType()
        {
            // Energy ACB types, MCCB smart and MCCB electronics types all share the energy
            // no-connection page. DeviceSelected is read directly here, so it must be set before
            // this key is raised.
            if (ConstantsProperties.DeviceSelected.ProductType == "ACB Sentinel Energy LSI" ||
                ConstantsProperties.DeviceSelected.ProductType == "ACB Sentinel Energy LSIG" ||
                ProductService.IsProductMCCBSmart(ConstantsProperties.DeviceSelected.ProductType) ||
                ProductService.IsProductMCCBElectronics(ConstantsProperties.DeviceSelected.ProductType))
            {
                SelectedViewModel = CommissioningNoConnectionEnergyDeviceSettingsViewModel;
                CommissioningNoConnectionEnergyDeviceSettingsViewModel.Initialize();
                CommissioningNoConnectionEnergyDeviceSettingsViewModel.Awake();
            }
            else if (ProductService.IsProductMCCBTm(ConstantsProperties.DeviceSelected?.ProductType))
            {
                // Reached only when the type did not match the energy condition but
                // IsProductMCCBTm is true for it. Every other type falls through to the basic
                // no-connection page.
                SelectedViewModel = CommissioningNoConnectionMccbTmDeviceSettingsViewModel;
                CommissioningNoConnectionMccbTmDeviceSettingsViewModel.Initialize();
                CommissioningNoConnectionMccbTmDeviceSettingsViewModel.Awake();
            }
            else
            {
                SelectedViewModel = CommissioningNoConnectionDeviceSettingsViewModel;
                CommissioningNoConnectionDeviceSettingsViewModel.Initialize();
                CommissioningNoConnectionDeviceSettingsViewModel.Awake();
            }
        }


        /// <summary>
        /// Calls OnExit on the same settings page that
        /// SelectCommissionigDeviceSettingsPageBasedOnDeviceType would have shown, because it uses
        /// the identical product test.
        /// </summary>
        void ExitCommissioningPage()
        {
            if (ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSI" ||
                ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSIG" ||
                ProductService.IsProductMCCBSmart(null))
            {
                CommissioningDeviceSettingsEnergyViewModel.OnExit();
            }
            else
            {
                CommissioningDeviceSettingsBasicViewModel.OnExit();
            }
        }

        /// <summary>
        /// Stops polling, then shuts down the project, settings, enclosure, countdown, breaker-on,
        /// trip second screen, completed and test second screen pages. CheckConnection calls it
        /// from the worker thread, so every OnExit listed here also runs there in that case.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            CommisioningProjectViewModel.OnExit();
            ExitCommissioningPage();
            CommissioningEnclosureViewModel.OnExit();
            CommissioningTripCountdownViewModel.OnExit();
            CommissioningTripCircuitBreakerOnViewModel.OnExit();
            CommissioningTripSecondScreenViewModel.OnExit();
            CommissioningCompletedViewModel.OnExit();
            CommissioningTestSecondScreenViewModel.OnExit();
        }

        /// <summary>
        /// The timer has a three-second period, so while a polling page is showing, CronJob fires
        /// about every three seconds until NavigateEvent or OnExit stops it.
        /// </summary>
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            // TimeSpan(0, 0, 3) means zero hours, zero minutes and three seconds.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
        }

        /// <summary>
        /// Runs on the timer's dispatcher thread. If the last check is still running when a tick
        /// arrives, that tick is skipped, not queued. For example, a check that takes five seconds
        /// causes the tick at six seconds to start the next check, and the tick at three seconds
        /// does nothing.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread. UI work is therefore sent to the application
        /// dispatcher with Invoke, which waits until the UI has finished each step.
        /// </summary>
        private void CheckConnection(object sender, DoWorkEventArgs e)
        {
            // Nothing happens if the selected product does not need a plug or the handler still
            // reports a connection. DeviceSelected must be non-null here, since its ProductType is
            // read without a check.
            if (!ProductService.IsPlugNeeded(ConstantsProperties.DeviceSelected.ProductType) ||
                _deviceHandler.IsConnected()) return;
            // Pages are shut down and the timer is stopped before the UI goes back, so no further
            // ticks start new checks.
            OnExit();
            // Going back to the enclosure page runs NavigateEvent's exit checks for the current
            // page. The enclosure case does not restart the timer, so polling stays off after the
            // connection is lost.
            Application.Current.Dispatcher.Invoke(() =>
            {
                NavigateEvent("CommissioningEnclosurePage");
            });

            // Runs after the navigation has finished. It swaps in a verification popup whose text
            // comes from the "LostConnection" application resource, then makes the popup visible.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var popUpViewModel =
                    (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true,
                        true);
                // FindResource throws if "LostConnection" is not defined in the application
                // resources, so that resource key must exist.
                popUpViewModel.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                _mainWindowViewModel.ChangePopUpVisibility(true);
            });
        }
    }
}
