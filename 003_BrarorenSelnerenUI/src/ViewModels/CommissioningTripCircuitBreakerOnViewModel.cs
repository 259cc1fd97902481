/*
 * Watches the circuit breaker while this page waits before a trip, for both the commissioning and
 * the testing flow. Initialize starts a two-second DispatcherTimer unless the product is an MCCB
 * Electronics or MCCB Smart device. Each tick starts a BackgroundWorker that checks the connection
 * and the breaker state. An open breaker moves on to the trip second page; a lost connection stops
 * the polling and returns to the enclosure or starting page. OnExit stops the timer and clears the
 * IsIsConnectedRunning flag that the constructor sets. The command handlers only pick the target
 * page from the current mode.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.Constants;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTripCircuitBreakerOnViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Runs on the UI thread; its ticks only start the worker, so the device reads run off the
        /// UI thread.
        /// </summary>
        readonly DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Because of the IsBusy check in CronJob, at most one ReloadData runs at a time; a tick
        /// that arrives during a run is skipped.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        public ICommand SendTripCmdCommand { get; set; }
        public ICommand NavigateBack { get; set; }
        public ICommand CancelBrakerTripCommand { get; set; }

        private readonly IServiceProvider _serviceProvider;
        private readonly IDeviceHandler _deviceHandler;
        private readonly IDeveloperHelper _developerHelper;

        /// <summary>
        /// Read from the shared static on each access, so it always follows the current global
        /// mode.
        /// </summary>
        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;
        public CommissioningTripCircuitBreakerOnViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            SendTripCmdCommand = new RelayCommand((x) => OnSendTripCommand());
            CancelBrakerTripCommand = new RelayCommand(OnCancelBrakerTrip);
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider?.GetRequiredService<IDeviceHandler>() ?? null;
            _developerHelper = _serviceProvider.GetRequiredService<IDeveloperHelper>();

            // Set here and cleared only in OnExit.
            ConstantsProperties.IsIsConnectedRunning = true;
            _worker.DoWork += ReloadData;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            // Two seconds between ticks; if one read takes three seconds, the tick that falls
            // during it is skipped and the next run starts on the following tick.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
        }

        /// <summary>
        /// Releases only the worker; the timer is stopped through OnExit or
        /// StopDeviceDataDispatcher.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }

        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs on a worker thread; both branches marshal navigation to the UI dispatcher.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            // When connected, a failed read or a closed breaker does nothing, and the next tick
            // tries again.
            if (_deviceHandler.IsConnected())
            {
                // Navigation needs all three conditions: the read succeeded, it reported the
                // breaker open, and the development workaround is off.
                if (CommissioningTripViewModel.IsBreakerOpen(_deviceHandler, out var isBreakerOpen) && isBreakerOpen && !_developerHelper.DevelopmentWorkaroundEnabled)
                {
                    // Invoke blocks the worker until the navigation has run on the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (IsCommissioningSelected)
                        {
                            NavigateEvent?.Invoke(CommissioningNavigationPage.CommissioningTripSecondPage);
                            return;
                        }
                        NavigateEvent?.Invoke(TestingNavigationPage.TestingTripSecondPage);
                    });
                }
            }
            else
            {
                // Polling is stopped before navigating away, so no further ticks start the worker.
                StopDeviceDataDispatcher();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (IsCommissioningSelected)
                    {
                        NavigateEvent?.Invoke(CommissioningNavigationPage.CommissioningEnclosurePage);
                        return;
                    }
                    NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
                });
            }
        }
        /// <summary>
        /// Goes to the countdown page of the flow that is currently selected.
        /// </summary>
        private void OnSendTripCommand()
        {
            if (IsCommissioningSelected)
            {
                NavigateEvent(CommissioningNavigationPage.CommissioningTripCountdownViewModel);
                return;
            }
            NavigateEvent?.Invoke(TestingNavigationPage.TestingTripCountdownViewModel);
        }
        private void OnNavigateBack(object obj)
        {
            if (IsCommissioningSelected)
            {
                NavigateEvent(CommissioningNavigationPage.CommissioningTripPage);
                return;
            }
            NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
        }
        /// <summary>
        /// Same targets as Back: the trip page in commissioning mode, the starting page otherwise.
        /// </summary>
        private void OnCancelBrakerTrip(object obj)
        {
            if (IsCommissioningSelected)
            {
                NavigateEvent(CommissioningNavigationPage.CommissioningTripPage);
                return;
            }
            NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
        }

        public override string Name => "CommissioningTripCircuitBreakerOnViewModel";

        public override string Title => "CommissioningTripCircuitBreakerOnViewModel";

        public override void Awake()
        {
        }
        /// <summary>
        /// The device type is read before the product is examined. MCCB products never start
        /// polling, so for them this page changes only through its commands.
        /// </summary>
        public override void Initialize()
        {
            _deviceHandler.ReadDeviceType();
            var product = ConstantsProperties.GetProduct();
            if (!ProductService.IsProductMCCBElectronics(product.DeviceType) &&
                !ProductService.IsProductMCCBSmart(product.DeviceType))
            {
                StartDeviceDataDispatcher();
            }
        }
        /// <summary>
        /// Stops the timer before clearing the flag.
        /// </summary>
        public override void OnExit()
        {
            StopDeviceDataDispatcher();
            ConstantsProperties.IsIsConnectedRunning = false;
        }

        protected void StartDeviceDataDispatcher()
        {
            _dispatcherTimer?.Start();
        }

        public void StopDeviceDataDispatcher()
        {
            _dispatcherTimer?.Stop();
        }
    }
}
