/*
 * Drives a commissioning step that asks a yes/no question and routes on Next: yes goes to the
 * integrity test when the device handler reports a connection, and no goes to the trip page. When
 * yes is chosen without a connection, a two-second DispatcherTimer starts, and each tick launches
 * the background worker, which re-queries the connection and feeds IsDeviceConnected. The setter
 * accepts a connected state only once the product read back from the device has some identity. It
 * stops the timer when the popup is visible and the device is connected, and closing the
 * disconnected popup also stops it.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTestIntegrityViewModel : BaseViewModel, IDisposable
    {
        private bool _isDeviceConnected;
        private readonly IServiceProvider? _serviceProvider;
        private readonly IDeviceHandler? _deviceHandler;
        private readonly DispatcherTimer _dispatcherTimer;
        private readonly MainWindowViewModel? _mainWindowViewModel;
        /// <summary>
        /// Runs ReloadData off the UI thread, so the connection query does not block the dispatcher
        /// between timer ticks.
        /// </summary>
        private readonly BackgroundWorker _worker = new();
        private bool _yesResult;
        private bool _noResult;
        public ICommand NextClickedEvent { get; set; }

        public ICommand NavigateBack { get; set; }

        public bool RadioButtonYesResult
        {
            get => _yesResult;
            set
            {
                _yesResult = value;
                OnPropertyChanged(nameof(RadioButtonYesResult));
            }
        }

        public bool RadioButtonNoResult
        {
            get => _noResult;
            set
            {
                _noResult = value;
                OnPropertyChanged(nameof(RadioButtonNoResult));
            }
        }

        public CommissioningTestIntegrityViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextClickedEvent = new RelayCommand((x) => OnNextClicked());
            RadioButtonYesResult = false;
            RadioButtonNoResult = false;
            _serviceProvider = DependencyInjection.ServiceProvider;
            // Both services stay null when the static provider is unset, which is why each later
            // use of them is null-guarded.
            _deviceHandler = _serviceProvider?.GetRequiredService<IDeviceHandler>();
            _worker.DoWork += ReloadData;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
            _mainWindowViewModel = _serviceProvider?.GetRequiredService<MainWindowViewModel>();
        }

        public override string Name { get; }

        public override string Title { get; }

        /// <summary>
        /// Clears both choices so the page starts with neither radio button selected.
        /// </summary>
        public override void Initialize()
        {
            RadioButtonYesResult = false;
            RadioButtonNoResult = false;
        }

        public override void Awake()
        {
            ConstantsProperties.IsIsConnectedRunning = true;
        }

        public override void OnExit()
        {
            ConstantsProperties.IsIsConnectedRunning = false;
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Only a real change is processed, so a poll that returns the current value
                // neither re-reads device data nor raises a notification.
                if (value != _isDeviceConnected)
                {
                    if (value)
                    {
                        _deviceHandler?.ReadAllDataForHomePage();
                        var product = ConstantsProperties.GetProduct();
                        // A product with no device type, no poles and no rating counts as not yet
                        // identified. The setter returns with the flag still false, so the timer
                        // keeps polling and the next tick retries the read.
                        if (string.IsNullOrEmpty(product.DeviceType) &&
                            product.Poles == DevicePolesNoEnum.none &&
                            string.IsNullOrEmpty(product.Rating))
                        {
                            return;
                        }
                    }

                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                    // Polling ends once the device is connected while the popup is still showing.
                    if (_mainWindowViewModel != null &&
                        _mainWindowViewModel.PopUpVisibility &&
                        _isDeviceConnected)
                        StopDeviceDataDispatcher();
                }
            }
        }

        public void StopDeviceDataDispatcher()
        {
            _dispatcherTimer?.Stop();
        }

        public void Dispose()
        {
            _worker.Dispose();
        }

        protected void StartDeviceDataDispatcher()
        {
            if (_dispatcherTimer != null)
            {
                // Resetting to false first means the next poll that finds a connection is a
                // change, so it goes through the setter's product check.
                IsDeviceConnected = false;
                _dispatcherTimer.Start();
            }
        }

        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            IsDeviceConnected = _deviceHandler?.IsConnected() ?? false;
        }

        private void CronJob(object sender, EventArgs e)
        {
            // RunWorkerAsync throws on a busy worker, so a tick that arrives while the previous
            // check is still running is skipped rather than queued.
            if (_worker.IsBusy != true)
                _worker.RunWorkerAsync();
        }

        private void OnNavigateBack(object obj)
        {
            NavigateEvent?.Invoke("CommissioningDeviceSettingsPage");
        }
        private void OnNextClicked()
        {
            if (RadioButtonYesResult)
            {
                if (_deviceHandler != null && _deviceHandler.IsConnected())
                {
                    NavigateEvent?.Invoke("TestingIntegrityViewModel");
                }
                else
                {
                    StartDeviceDataDispatcher();
                    ((CommissioningTripDeviceDisconnectedViewModel)_mainWindowViewModel?.ChangePopUp(new CommissioningTripDeviceDisconnectedViewModel(), true, true))?.SetNotifyOnClosePopup(x => StopDeviceDataDispatcher());
                    _mainWindowViewModel?.ChangePopUpVisibility(true);
                }
            }
            if (RadioButtonNoResult)
            {
                NavigateEvent?.Invoke("CommissioningTripPage");
            }
        }

    }
}
