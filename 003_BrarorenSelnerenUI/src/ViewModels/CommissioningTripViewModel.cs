/*
 * Asks whether to trip the breaker and routes the answer by device family. Yes on a connected
 * device goes to the trip-switch page for MCCB devices, or through a breaker-state check for ACB
 * devices; No goes to the commissioning-completed page. Yes without a connection starts a
 * two-second poll and shows a disconnected pop-up. When the poll finds the device while a pop-up
 * is visible, it stops the timer and swaps in a connecting pop-up; closing that pop-up runs the
 * breaker check. The static IsBreakerOpen is shared with the second trip screen.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTripViewModel : BaseViewModel, IDisposable
    {
        private readonly DispatcherTimer _dispatcherTimer;
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private readonly IServiceProvider _serviceProvider;
        private bool _isDeviceConnected;
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Both flags are set by Initialize from the product's DeviceType and choose the branches
        /// in OnNextClicked and OnNavigateBack. For a device in neither group, a confirmed Next on
        /// a connected device does nothing.
        /// </summary>
        private bool _isMCCBDevice;
        private bool _isACBDevice;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeveloperHelper _developerHelper;

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        public ICommand NextClickedEvent { get; set; }

        public ICommand NavigateBack { get; set; }

        public override string Name => "CommissioningTripViewModel";

        public override string Title => "CommissioningTripViewModel";
        
        private bool _yesResult;
        public bool RadioButtonYesResult
        {
            get => _yesResult;

            set
            {
                _yesResult = value;
                OnPropertyChanged("RadioButtonYesResult");
            }
        }

        private bool _noResult;
        public bool RadioButtonNoResult
        {
            get => _noResult;

            set
            {
                _noResult = value;
                OnPropertyChanged("RadioButtonNoResult");
            }
        }


        public CommissioningTripViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextClickedEvent = new RelayCommand(x => { OnNextClicked(); });
            RadioButtonYesResult = false;
            RadioButtonNoResult = false;


            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider?.GetRequiredService<IDeviceHandler>();
            ConstantsProperties.IsIsConnectedRunning = true;
            _isDeviceConnected = false;
            _worker.DoWork += ReloadData;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);

            _developerHelper = _serviceProvider.GetRequiredService<IDeveloperHelper>();

            _mainWindowViewModel = _serviceProvider?.GetRequiredService<MainWindowViewModel>();
        }

        public override void Awake()
        {
            ConstantsProperties.IsIsConnectedRunning = true;
        }

        /// <summary>
        /// Clears both answers each time the page is entered. Unlike the second screen, it does not
        /// start polling; the timer is started only from OnNextClicked.
        /// </summary>
        public override void Initialize()
        {
            RadioButtonYesResult = false;
            RadioButtonNoResult = false;
            var _product = ConstantsProperties.GetProduct();
            _isMCCBDevice = ProductService.IsProductMCCBElectronics(_product.DeviceType) || ProductService.IsProductMCCBSmart(_product.DeviceType);

            _isACBDevice = ProductService.IsProductACBBasic(_product.DeviceType) || ProductService.IsProductACBEnergy(_product.DeviceType);
        }


        public override void OnExit()
        {
            ConstantsProperties.IsIsConnectedRunning = false;
        }

        public void Dispose()
        {
            _worker.Dispose();
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Uses the same guard as the second screen: a change to true is dropped while
                // DeviceType is empty, there is one pole and Rating is empty. A stored change to
                // true while a pop-up is visible stops polling and swaps in the connecting pop-up.
                // Because of the as cast, the close callback is registered only when ChangePopUp
                // returns that view model. A change to false has no pop-up effect here.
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

                    if (_mainWindowViewModel != null && _mainWindowViewModel.PopUpVisibility && _isDeviceConnected)
                    {
                        StopDeviceDataDispatcher();
                        (_mainWindowViewModel?.ChangePopUp(new CommissioningTripDeviceConnectingViewModel(), true, true)
                            as CommissioningTripDeviceConnectingViewModel)
                            ?.SetNotifyOnClosePopup(OnPopupCommissioningTripDeviceConnectingClosed);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns true only when a handler exists and a product can be read. bIsOpen is set to
        /// false first, so a failed call still yields a definite value. ReadBreakerStatus is called
        /// before GetProduct, and the product's BreakerStatus is inverted: true gives bIsOpen false
        /// (closed), and false gives open.
        /// </summary>
        public static bool IsBreakerOpen(IDeviceHandler _deviceHandler, out bool bIsOpen)
        {
            bool result = false;
            bIsOpen = false;
            if(_deviceHandler != null)
            {
                _deviceHandler.ReadBreakerStatus();
                ProductDto productDto = ConstantsProperties.GetProduct();
                if (productDto != null)
                {
                    bIsOpen = !productDto.BreakerStatus; // inverse it...                                
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// A failed read navigates nowhere. An open breaker leads to the second trip page
        /// (commissioning or testing variant) unless DevelopmentWorkaroundEnabled is set. A closed
        /// breaker, or an open one with the workaround on, leads to the circuit-breaker-on page.
        /// Example: BreakerStatus false gives ampOpen true, so with the workaround off and
        /// commissioning selected, the commissioning second page is shown.
        /// </summary>
        public void CheckIfBreakerIsOpen()
        {
            bool ampOpen;
            if (IsBreakerOpen(_deviceHandler, out ampOpen))
            {
                if (ampOpen && !_developerHelper.DevelopmentWorkaroundEnabled)
                {                    
                    if (IsCommissioningSelected)
                    {
                        NavigateEvent?.Invoke(MainViewSectionType.CommissioningTripSecondPage);
                    }
                    else
                    {
                        NavigateEvent?.Invoke(MainViewSectionType.TestingTripSecondPage);
                    }
                }
                else
                {
                    NavigateEvent?.Invoke(MainViewSectionType.CommissioningTripCircuitBreakerOnPage);
                }
            }
        }
        
        #region HomePageViewModel Implementation

        /// <summary>
        /// Goes through the setter, unlike the second screen. A change to false shows no pop-up in
        /// this class, so this only resets the state so that the next connected poll counts as a
        /// change.
        /// </summary>
        protected void StartDeviceDataDispatcher()
        {
            if (_dispatcherTimer != null)
            {
                IsDeviceConnected = false; // reset status to trigger event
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

        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
                _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Only updates the connection state. Any navigation that follows happens through the
        /// pop-up close callbacks.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            IsDeviceConnected = _deviceHandler?.IsConnected() ?? false;
        }

        #endregion

        /// <summary>
        /// The yes and no answers are checked separately. With yes and a connected device, the page
        /// moves on at once. A missing handler, or false from IsConnected, takes the pop-up path.
        /// </summary>
        private void OnNextClicked()
        {
            if (RadioButtonYesResult)
            {
                if (_deviceHandler != null && _deviceHandler.IsConnected())
                {
                    if (_isMCCBDevice)
                    {
                        NavigateEvent?.Invoke(MainViewSectionType.TripSwitchBreakerViewModel);
                    }
                    else if (_isACBDevice)
                    {
                        CheckIfBreakerIsOpen();
                    }
                }
                else
                {
                    // The timer polls while the popup is shown and is stopped when it closes, so
                    // polling does not keep running afterwards.
                    StartDeviceDataDispatcher();
                    ((CommissioningTripDeviceDisconnectedViewModel)_mainWindowViewModel?.ChangePopUp(new CommissioningTripDeviceDisconnectedViewModel(), true, true))?.SetNotifyOnClosePopup(x => StopDeviceDataDispatcher());
                    // The IsDeviceConnected setter swaps pop-ups only while PopUpVisibility is
                    // true, so this call is what lets a later connection be noticed.
                    _mainWindowViewModel?.ChangePopUpVisibility(true);
                }
            }

            if (RadioButtonNoResult)
            {
                NavigateEvent?.Invoke(MainViewSectionType.CommissioningCompletedPage);
            }
        }

        /// <summary>
        /// MCCB devices return to the integrity test page, and all other devices to the plain test
        /// page.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            if (_isMCCBDevice)
            {
                NavigateEvent.Invoke(MainViewSectionType.CommissioningTestIntegrityViewModel);
            }
            else
            {
                //ACB Basic , ACB Energy or MCCB Manual
                NavigateEvent.Invoke(MainViewSectionType.CommissioningTestViewModel);
            }
        }

        /// <summary>
        /// Runs when the connecting pop-up closes. Polling was already stopped when that pop-up
        /// opened.
        /// </summary>
        private void OnPopupCommissioningTripDeviceConnectingClosed(object obj)
        {
            CheckIfBreakerIsOpen();
        }
    }
}
