/*
 * Hosts a set of child page view models resolved from the service provider, shows one at a time
 * through SelectedViewModel, and polls the device connection once a second. Each child gets
 * NavigateEvent as its navigation callback and moves the display by passing a page key string.
 * NavigateEvent first exits certain previous pages, then selects the child that matches the key
 * and calls its Awake and/or Initialize. On each timer tick, CheckConnectionStatus compares the
 * polled state with IsDeviceConnected; on a change it marshals to the UI dispatcher and either
 * re-runs InternalAwake with a connect popup or runs InternalOnExit with a disconnect popup. Awake
 * or Initialize start the polling, OnExit stops it, and Dispose releases the timer.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.ViewModels.Popups;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TestingMainPageViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Last connection state seen. It is written only through IsDeviceConnected so that both
        /// change notifications are raised together.
        /// </summary>
        private bool _isDeviceConnected;
        private BaseViewModel _selectedViewModel;
        /// <summary>
        /// Polling timer. Elapsed runs on a thread-pool thread, which is why the UI work in
        /// CheckConnectionStatus goes through CallWithUIDispatcher.
        /// </summary>
        private readonly System.Timers.Timer _connectionCheckTimer;
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Used only to swap in and show the connect and disconnect popups.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Computed with no field of its own, so it depends on the IsDeviceConnected setter to
        /// raise its change notification.
        /// </summary>
        public bool IsDeviceNotConnected => !IsDeviceConnected;
        
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Skipping equal values means a repeated poll result raises no PropertyChanged
                // events.
                if (value == _isDeviceConnected) { return; }
                _isDeviceConnected = value;
                
                OnPropertyChanged(nameof(IsDeviceConnected));
                // Without this line, bindings to the computed inverse property would keep showing
                // the old state.
                OnPropertyChanged(nameof(IsDeviceNotConnected));
            }
        }

        /// <summary>
        /// Runs from Awake, on reconnection, and again when the connect popup is hidden. It rewires
        /// every child's callback and returns the display to the starting page.
        /// </summary>
        private void InternalAwake()
        {
            SetNavigationEvents();
            // Selection comes before the starting page's Initialize and Awake, the same order the
            // NavigateEvent cases use.
            SelectedViewModel = TestingStartingPageViewModel;

            TestingStartingPageViewModel.Initialize();
            TestingStartingPageViewModel.Awake();
            TestingCurveChoicesViewModel.Initialize();
        }

        public override void Awake()
        {
            InternalAwake();
            _connectionCheckTimer.Enabled = true;
        }

        /// <summary>
        /// Seeds the state with a direct query, so the first tick only reacts to a change that
        /// happens after this point.
        /// </summary>
        public override void Initialize()
        {
            IsDeviceConnected = _deviceHandler.IsConnected();
            _connectionCheckTimer.Enabled = true;

        }

        /// <summary>
        /// Child pages, all resolved in the constructor. Each one is a target of NavigateEvent and
        /// receives the same callback.
        /// </summary>
        public TestingStartingPageViewModel TestingStartingPageViewModel { get; set; }
        public TestingIntegrityViewModel TestingIntegrityViewModel { get; set; }
        public TripSwitchBreakerViewModel TripSwitchBreakerViewModel { get; set; }
        public TripMiddlePositionMccbViewModel TripMiddlePositionMccbViewModel { get; set; }
        public TripSwitchOffMccbViewModel TripSwitchOffMccbViewModel { get; set; }
        public TripResetMccbViewModel TripResetMccbViewModel { get; set; }
        public TestingCurveChoicesViewModel TestingCurveChoicesViewModel { get; set; }
        /// <summary>
        /// The property name differs from its type; NavigateEvent reaches it with the key
        /// "TestingPage".
        /// </summary>
        public CommissioningTestSecondScreenViewModel TestScreenViewModel { get; set; }
        public CommissioningTripSecondScreenViewModel CommissioningTripSecondScreenViewModel { get; set; }
        public CommissioningTripCmdAbortedViewModel CommissioningTripCmdAbortedViewModel { get; set; }
        public CommissioningTripCircuitBreakerOnViewModel CommissioningTripCircuitBreakerOnViewModel { get; set; }
        public CommissioningTripCountdownViewModel CommissioningTripCountdownViewModel { get; set; }

        public TripCloseOcrAcknowledgePopupViewModel TripCloseOcrAcknowledgePopupViewModel { get; set; }
        public TripResetOcrCircuitBreakerViewModel TripResetOcrCircuitBreakerViewModel { get; set; }
        public CommissioningTripCmdFailedViewModel TripCmdFailedViewModel { get; set; }
        public CommissioningTripCmdSuccessViewModel TripCmdSuccessViewModel { get; set; }
        public OacTestViewModel OacTestViewModel { get; set; }
        public ZsiTestViewModel ZsiTestViewModel { get; set; }
        public PtaTestViewModel PtaTestViewModel { get; set; }

        /// <summary>
        /// Compared by reference, so only selecting a different instance notifies the view;
        /// CheckConnectionStatus also compares against it by reference.
        /// </summary>
        public BaseViewModel SelectedViewModel
        {
            get => _selectedViewModel;
            set
            {
                if (value == _selectedViewModel) { return; }
                _selectedViewModel = value;
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }
        public override string Name => nameof(TestingMainPageViewModel);
        public override string Title => nameof(TestingMainPageViewModel);


        /// <summary>
        /// GetRequiredService throws if a type is not registered, so any missing registration makes
        /// the construction fail.
        /// </summary>
        public TestingMainPageViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            TestingStartingPageViewModel = serviceProvider.GetRequiredService<TestingStartingPageViewModel>();
            TestingIntegrityViewModel = serviceProvider.GetRequiredService<TestingIntegrityViewModel>();
            TripSwitchBreakerViewModel = serviceProvider.GetRequiredService<TripSwitchBreakerViewModel>();
            TripMiddlePositionMccbViewModel = serviceProvider.GetRequiredService<TripMiddlePositionMccbViewModel>();
            TripSwitchOffMccbViewModel = serviceProvider.GetRequiredService<TripSwitchOffMccbViewModel>();
            TripResetMccbViewModel = serviceProvider.GetRequiredService<TripResetMccbViewModel>();
            TestingCurveChoicesViewModel = serviceProvider.GetRequiredService<TestingCurveChoicesViewModel>();
            TestScreenViewModel = serviceProvider.GetRequiredService<CommissioningTestSecondScreenViewModel>();
            CommissioningTripSecondScreenViewModel = serviceProvider.GetRequiredService<CommissioningTripSecondScreenViewModel>();
            CommissioningTripCmdAbortedViewModel = serviceProvider.GetRequiredService<CommissioningTripCmdAbortedViewModel>();
            CommissioningTripCircuitBreakerOnViewModel = serviceProvider.GetRequiredService<CommissioningTripCircuitBreakerOnViewModel>();
            CommissioningTripCountdownViewModel = serviceProvider.GetRequiredService<CommissioningTripCountdownViewModel>();
            TripCloseOcrAcknowledgePopupViewModel = serviceProvider.GetRequiredService<TripCloseOcrAcknowledgePopupViewModel>();
            TripResetOcrCircuitBreakerViewModel = serviceProvider.GetRequiredService<TripResetOcrCircuitBreakerViewModel>();
            TripCmdFailedViewModel = serviceProvider.GetRequiredService<CommissioningTripCmdFailedViewModel>();
            TripCmdSuccessViewModel = serviceProvider.GetRequiredService<CommissioningTripCmdSuccessViewModel>();
            OacTestViewModel = serviceProvider.GetRequiredService<OacTestViewModel>();
            ZsiTestViewModel = serviceProvider.GetRequiredService<ZsiTestViewModel>();
            PtaTestViewModel = serviceProvider.GetRequiredService<PtaTestViewModel>();

            // Interval of 1000 ms. The timer starts disabled, so no polling happens until Awake or
            // Initialize sets Enabled.
            _connectionCheckTimer = new(1000);
            _connectionCheckTimer.Elapsed += (_, _) => CheckConnectionStatus();
            // AutoReset keeps the timer firing every second rather than once.
            _connectionCheckTimer.AutoReset = true;
        }

        /// <summary>
        /// Releases the timer for good, whereas OnExit only disables it.
        /// </summary>
        public void Dispose()
        {
            _connectionCheckTimer.Dispose();
        }

        /// <summary>
        /// Gives all 19 children the same callback, so every page's navigation request lands in
        /// NavigateEvent.
        /// </summary>
        private void SetNavigationEvents()
        {
            TestingStartingPageViewModel.SetNavigateEvent(NavigateEvent);
            TestingIntegrityViewModel.SetNavigateEvent(NavigateEvent);
            TripSwitchBreakerViewModel.SetNavigateEvent(NavigateEvent);
            TripMiddlePositionMccbViewModel.SetNavigateEvent(NavigateEvent);
            TripSwitchOffMccbViewModel.SetNavigateEvent(NavigateEvent);
            TripResetMccbViewModel.SetNavigateEvent(NavigateEvent);
            TestingCurveChoicesViewModel.SetNavigateEvent(NavigateEvent);
            TestScreenViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripSecondScreenViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCmdAbortedViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCircuitBreakerOnViewModel.SetNavigateEvent(NavigateEvent);
            CommissioningTripCountdownViewModel.SetNavigateEvent(NavigateEvent);
            TripCloseOcrAcknowledgePopupViewModel.SetNavigateEvent(NavigateEvent);
            TripResetOcrCircuitBreakerViewModel.SetNavigateEvent(NavigateEvent);
            TripCmdFailedViewModel.SetNavigateEvent(NavigateEvent);
            TripCmdSuccessViewModel.SetNavigateEvent(NavigateEvent);
            OacTestViewModel.SetNavigateEvent(NavigateEvent);
            ZsiTestViewModel.SetNavigateEvent(NavigateEvent);
            PtaTestViewModel.SetNavigateEvent(NavigateEvent);
        }

        /// <summary>
        /// obj is turned into the page key by ToString, so a null argument throws here. A key that
        /// matches no case still runs the exit checks below but leaves the selection unchanged.
        /// </summary>
        private void NavigateEvent(object obj)
        {
            var view = obj.ToString();
            var previousViewModel = SelectedViewModel;

            // The check relies on each child's Name returning the same text as the property name
            // given to nameof.
            if (previousViewModel?.Name == nameof(CommissioningTripSecondScreenViewModel))
            {
                previousViewModel.OnExit();
            }

            // Leaving the circuit-breaker-on page exits both it and the countdown, except when the
            // target is the countdown. For example, the key "TestingTripCountdownViewModel" exits
            // neither, while "TripCmdFailedPage" exits both.
            if (previousViewModel?.Name == nameof(CommissioningTripCircuitBreakerOnViewModel) && view != "TestingTripCountdownViewModel")
            {
                CommissioningTripCircuitBreakerOnViewModel.OnExit();
                CommissioningTripCountdownViewModel.OnExit();
            }

            // Leaving the countdown exits the pair whatever the target is.
            if (previousViewModel?.Name == nameof(CommissioningTripCountdownViewModel))
            {
                CommissioningTripCircuitBreakerOnViewModel.OnExit();
                CommissioningTripCountdownViewModel.OnExit();
            }

            switch (view)
            {
                // This key calls both Awake and Initialize, while
                // "TestingTripCircuitBreakerOnPage" below selects the same page and calls only
                // Initialize.
                case "CommissioningTripCircuitBreakerOnPage":
                    SelectedViewModel = CommissioningTripCircuitBreakerOnViewModel;
                    
                    CommissioningTripCircuitBreakerOnViewModel.Awake();
                    CommissioningTripCircuitBreakerOnViewModel.Initialize();
                    break;
                case "TestingIntegrityPage":
                    SelectedViewModel = TestingIntegrityViewModel;

                    TestingIntegrityViewModel.Awake();
                    TestingIntegrityViewModel.Initialize();
                    break;
                case "TripSwitchBreakerPage":
                    SelectedViewModel = TripSwitchBreakerViewModel;

                    TripSwitchBreakerViewModel.Awake();
                    TripSwitchBreakerViewModel.Initialize();
                    break;
                case "TripMiddlePositionMccbViewModel":
                    SelectedViewModel = TripMiddlePositionMccbViewModel;
                    
                    TripMiddlePositionMccbViewModel.Awake();
                    TripMiddlePositionMccbViewModel.Initialize();
                    break;
                case "TripSwitchOffMccbViewModel":
                    SelectedViewModel = TripSwitchOffMccbViewModel;
                    
                    TripSwitchOffMccbViewModel.Awake();
                    TripSwitchOffMccbViewModel.Initialize();
                    break;
                case "TripResetMccbViewModel":
                    SelectedViewModel = TripResetMccbViewModel;
                    
                    TripResetMccbViewModel.Awake();
                    TripResetMccbViewModel.Initialize();
                    break;
                case "TestingStartingPage":
                    SelectedViewModel = TestingStartingPageViewModel;

                    TestingStartingPageViewModel.Awake();
                    TestingStartingPageViewModel.Initialize();
                    break;
                case "TestingCurveChoicesPage":
                    SelectedViewModel = TestingCurveChoicesViewModel;

                    TestingStartingPageViewModel.Awake();
                    TestingCurveChoicesViewModel.Initialize();
                    break;
                // The starting page is exited before the test screen takes over.
                case "TestingPage":
                    TestingStartingPageViewModel.OnExit();
                    SelectedViewModel = TestScreenViewModel;

                    TestScreenViewModel.Initialize();
                    break;
                case "TestingTripSecondPage":
                    SelectedViewModel = CommissioningTripSecondScreenViewModel;
                    CommissioningTripSecondScreenViewModel.Initialize();
                    break;
                // Either key leads to the same aborted page.
                case "TestingTripCmdAbortedPage" or "CommissioningTripCmdAbortedPage":
                    SelectedViewModel = CommissioningTripCmdAbortedViewModel;
                    CommissioningTripCmdAbortedViewModel.Initialize();
                    break;
                case "TestingTripCircuitBreakerOnPage":
                    SelectedViewModel = CommissioningTripCircuitBreakerOnViewModel;
                    CommissioningTripCircuitBreakerOnViewModel.Initialize();
                    break;
                case "TestingTripCountdownViewModel":
                    SelectedViewModel = CommissioningTripCountdownViewModel;
                    CommissioningTripCountdownViewModel.Initialize();
                    break;
                case "TripCloseOcrAcknowledgePopupViewModel":
                    SelectedViewModel = TripCloseOcrAcknowledgePopupViewModel;
                    TripCloseOcrAcknowledgePopupViewModel.Initialize();
                    break;
                case "TripResetOcrCircuitBreakerViewModel":
                    SelectedViewModel = TripResetOcrCircuitBreakerViewModel;
                    TripResetOcrCircuitBreakerViewModel.Initialize();
                    break;
                case "TripCmdFailedPage":
                    SelectedViewModel = TripCmdFailedViewModel;
                    TripCmdFailedViewModel.Initialize();
                    break;
                case "TripCmdSuccessPage":
                    SelectedViewModel = TripCmdSuccessViewModel;
                    TripCmdSuccessViewModel.Initialize();
                    break;
                case "OacTestPage":
                    SelectedViewModel = OacTestViewModel;
                    OacTestViewModel.Initialize();
                    break;
                case "ZsiTestPage":
                    SelectedViewModel = ZsiTestViewModel;
                    ZsiTestViewModel.Initialize();
                    break;
                case "PtaTestPage":
                    SelectedViewModel = PtaTestViewModel;
                    PtaTestViewModel.Initialize();
                    break;
            }
        }

        /// <summary>
        /// Exits the 13 children listed. The curve-choice, aborted, OCR and command-result pages
        /// are not called.
        /// </summary>
        private void InternalOnExit()
        {
            TestingStartingPageViewModel.OnExit();
            TestingIntegrityViewModel.OnExit();
            TripSwitchBreakerViewModel.OnExit();
            TripMiddlePositionMccbViewModel.OnExit();
            TripSwitchOffMccbViewModel.OnExit();
            TripResetMccbViewModel.OnExit();
            CommissioningTripSecondScreenViewModel.OnExit();
            CommissioningTripCircuitBreakerOnViewModel.OnExit();
            CommissioningTripCountdownViewModel.OnExit();
            TestScreenViewModel.OnExit();
            OacTestViewModel.OnExit();
            ZsiTestViewModel.OnExit();
            PtaTestViewModel.OnExit();
        }

        /// <summary>
        /// Polling is disabled before the children are torn down, then the shared IsTriping flag is
        /// cleared.
        /// </summary>
        public override void OnExit()
        {
            _connectionCheckTimer.Enabled = false;
            
            InternalOnExit();
            ConstantsProperties.IsTriping = false;
        }

        /// <summary>
        /// Runs on the timer thread once a second. While one of the five listed pages is selected,
        /// the device is not queried and IsDeviceConnected keeps its last value.
        /// </summary>
        private void CheckConnectionStatus()
        {
            if (SelectedViewModel == CommissioningTripSecondScreenViewModel ||
                SelectedViewModel == CommissioningTripCountdownViewModel ||
                SelectedViewModel == TripMiddlePositionMccbViewModel ||
                SelectedViewModel == TripSwitchOffMccbViewModel ||
                SelectedViewModel == TripResetMccbViewModel)
            {
                return;
            }
            
            var isDeviceConnectedState = _deviceHandler.IsConnected();

            // Only a change of state goes on; a steady connected or disconnected state returns
            // here on every tick.
            if (IsDeviceConnected == isDeviceConnectedState) { return; }

            // The state is stored before the popup is queued, so the next tick sees the new value
            // and does not show the same popup again.
            IsDeviceConnected = isDeviceConnectedState;

            if (isDeviceConnectedState)
            {
                // On reconnection, InternalAwake returns the display to the starting page, and the
                // popup's hide handler runs InternalAwake again.
                CallWithUIDispatcher(() =>
                {
                    InternalAwake();
                    var connectPopupViewModel = new ConnectPopupViewModel()
                    {
                        OnPopupHide = InternalAwake
                    };
                    _mainWindowViewModel.ChangePopUp(connectPopupViewModel, true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                });
            }
            else
            {
                // On disconnection, the children are exited and a popup is shown, but
                // SelectedViewModel is left unchanged.
                CallWithUIDispatcher(() =>
                {
                    InternalOnExit();
                    var disconnectedPopupViewModel = new DisconnectPopupViewModel();
                    _mainWindowViewModel.ChangePopUp(disconnectedPopupViewModel, true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                });
            }
        }
        /// <summary>
        /// Invoke is synchronous, so the timer thread waits until the UI thread has run the action.
        /// If Dispatcher is null, the action is skipped.
        /// </summary>
        private void CallWithUIDispatcher (Action action) { Application.Current.Dispatcher?.Invoke(action); }
    }
}
