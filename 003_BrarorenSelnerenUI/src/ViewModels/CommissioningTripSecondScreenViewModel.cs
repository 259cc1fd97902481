/*
 * Polls the device connection and breaker state while the second commissioning-trip screen is
 * shown, and offers back, cancel and cannot-switch-on navigation. Initialize starts a two-second
 * DispatcherTimer, and each tick starts a BackgroundWorker. The worker checks the connection and,
 * once the device is connected, reads the breaker through
 * CommissioningTripViewModel.IsBreakerOpen; it moves to the circuit-breaker-on page when the
 * breaker reads as closed. Connection changes go through IsDeviceConnected, which shows a
 * disconnected pop-up when the device is lost. The constructor and Awake set the shared
 * IsIsConnectedRunning flag, and OnExit stops the timer and clears that flag.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTripSecondScreenViewModel : BaseViewModel, IDisposable
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Runs ReloadData off the UI thread; CronJob checks IsBusy on it so that polls never
        /// overlap.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        public ICommand NavigateBack { get; set; }

        public ICommand CancelBrakerTripCommand { get; set; }
        public ICommand CannotSwitchBreaketOnCommand { get; set; }

        private readonly IServiceProvider _serviceProvider;
        private bool _isDeviceConnected;
        private readonly IDeviceHandler _deviceHandler;

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;


        /// <summary>
        /// Dependencies come from the static DependencyInjection.ServiceProvider. If that provider
        /// is null, the null-conditional calls leave the handler and the main window model null.
        /// The timer is only configured here and starts in Initialize.
        /// </summary>
        public CommissioningTripSecondScreenViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            CancelBrakerTripCommand = new RelayCommand(x => { OnCancelBreakerTrip(); });
            CannotSwitchBreaketOnCommand = new RelayCommand(x => { OnCannotSwitchBreaketOn(); });

            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider?.GetRequiredService<IDeviceHandler>();
            ConstantsProperties.IsIsConnectedRunning = true;

            _worker.DoWork += ReloadData;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);

            _mainWindowViewModel = _serviceProvider?.GetRequiredService<MainWindowViewModel>();
        }

        public void Dispose()
        {
            _worker.Dispose();
        }

        /// <summary>
        /// A tick that comes while the previous ReloadData is still running is skipped, not queued.
        /// Calling RunWorkerAsync on a busy worker would throw InvalidOperationException.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
                _worker.RunWorkerAsync();
        }

        /// <summary>
        /// IsBreakerOpen reports open as the inverse of the product's BreakerStatus, so ampOpen
        /// false means BreakerStatus is true, and only then is the page left. The screen stays as
        /// it is if the device is disconnected, if the read fails (null handler or null product) or
        /// if the breaker is open; the next tick tries again.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            IsDeviceConnected = _deviceHandler?.IsConnected() ?? false;
            if (IsDeviceConnected)
            {
                if (CommissioningTripViewModel.IsBreakerOpen(_deviceHandler, out var ampOpen))
                {
                    if (ampOpen == false)
                    {
                        NavigateEvent?.Invoke(MainViewSectionType.CommissioningTripCircuitBreakerOnPage);
                    }
                }
            }
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            // Acts only on a real change. On a change to true it first reads the home-page data.
            // If the product then still has an empty DeviceType, one pole and an empty Rating, the
            // method returns without storing true, so a later poll retries. A stored change to
            // false shows the disconnected pop-up, unless a pop-up is already visible.
            set
            {
                if (value != _isDeviceConnected)
                {
                    if (value)
                    {
                        _deviceHandler?.ReadAllDataForHomePage();
                        var _product = ConstantsProperties.GetProduct();

                        if (string.IsNullOrEmpty(_product.DeviceType) && _product.Poles == DevicePolesNoEnum.P1 &&
                            string.IsNullOrEmpty(_product.Rating))
                        {
                            return;
                        }
                    }

                    _isDeviceConnected = value;
                    OnPropertyChanged("IsDeviceConnected");

                    if (!_mainWindowViewModel.PopUpVisibility && !_isDeviceConnected)
                    {
                        _mainWindowViewModel?.ChangePopUp(new CommissioningTripDeviceDisconnectedViewModel(), true, true);
                        _mainWindowViewModel?.ChangePopUpVisibility(true);
                    }
                }
            }
        }

        /// <summary>
        /// Back and cancel lead to the same pages: the trip page in commissioning mode, and the
        /// testing start page otherwise.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke(MainViewSectionType.CommissioningTripPage);
            }
            else
            {
                NavigateEvent?.Invoke(MainViewSectionType.TestingStartingPage);
            }
        }

        private void OnCancelBreakerTrip()
        {
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke(MainViewSectionType.CommissioningTripPage);
            }
            else
            {
                NavigateEvent?.Invoke(MainViewSectionType.TestingStartingPage);
            }
        }

        private void OnCannotSwitchBreaketOn()
        {
            // Goes to the aborted page in both commissioning and testing mode.
            NavigateEvent?.Invoke(MainViewSectionType.CommissioningTripCmdAbortedPage);
        }

        #region BaseViewModel Implementation

        public override string Name => "CommissioningTripSecondScreenViewModel";
        public override string Title => "CommissioningTripSecondScreenViewModel";

        public override void Awake()
        {
            ConstantsProperties.IsIsConnectedRunning = true;
        }

        public override void Initialize()
        {
            StartDeviceDataDispatcher();
        }

        /// <summary>
        /// Stop only prevents further ticks. A poll already running in the worker finishes, and its
        /// result can still navigate.
        /// </summary>
        public override void OnExit()
        {
            StopDeviceDataDispatcher();
            ConstantsProperties.IsIsConnectedRunning = false;
        }

        #endregion
        #region HomePageViewModel Implementation

        /// <summary>
        /// Writes the field instead of the property, so the setter's pop-up logic is skipped here.
        /// The first poll that finds the device connected then counts as a change and runs the
        /// home-page read.
        /// </summary>
        protected void StartDeviceDataDispatcher()
        {
            if (_dispatcherTimer != null)
            {
                _isDeviceConnected = false; // reset status to trigger event
                _dispatcherTimer.Start();
            }
        }

        public void StopDeviceDataDispatcher()
        {
            if (_dispatcherTimer != null)
            {
                _dispatcherTimer.Stop();
            }
        }

        #endregion
    }
}
