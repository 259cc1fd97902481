/*
 * Drives the diagnose screen: it picks which of three child diagnose view models (basic, energy,
 * MCCB) to show from the device type the device handler reports, and keeps that choice in step
 * with the connection state. Awake does a first check and starts a three-second DispatcherTimer,
 * and each tick runs ReloadData on a BackgroundWorker unless an earlier run is still going.
 * ReloadData acts only when the connection state changes, and it shows a connect or disconnect
 * popup through the main window view model. Product data comes through the shared
 * ConstantsProperties, and OnExit stops the timer and calls OnExit on all three children.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Windows.Threading;
using IServiceProvider = System.IServiceProvider;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DiagnoseViewModel : BaseViewModel, IDisposable
    {
        #region BacgroundWorker Variable Diclaring
        /// <summary>
        /// Runs ReloadData off the UI thread; checking its IsBusy is what keeps timer ticks from
        /// starting a second run.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Created in InitDispatcher but started only by Awake and stopped by OnExit, so polling
        /// runs only while this screen is active.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Page index from the view; the value 1 makes the energy and MCCB children open with
        /// history selected.
        /// </summary>
        private int _selectedPage;
        #endregion

        #region  variable Diclaring
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private bool _isDeviceConnected;
        /// <summary>
        /// Child currently shown; ReloadData compares its runtime type to decide whether a connect
        /// needs a swap or only a re-initialize.
        /// </summary>
        private DiagnoseBaseViewModel selectedViewModel;
        #endregion

        #region Properties

        public DiagnoseBasicViewModel BasicViewModel { get; set; }
        public DiagnoseEnergyViewModel EnergyViewModel { get; set; }
        public DiagnoseMccbViewModel MccbViewModel { get; set; }

        public DiagnoseBaseViewModel SelectedViewModel
        {
            get => selectedViewModel; set
            {
                selectedViewModel = value;
                OnPropertyChanged(nameof(SelectedViewModel));

            }
        }
        public bool IsDeviceNotConnected => !IsDeviceConnected;

        /// <summary>
        /// Changes only on a real transition, so setting the same value again raises no events and
        /// leaves the children alone. A change raises both this and the inverted property and
        /// copies the value into all three children, which the constructor has already resolved.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                    OnPropertyChanged(nameof(IsDeviceNotConnected));
                    EnergyViewModel.IsDeviceConnected = _isDeviceConnected;
                    BasicViewModel.IsDeviceConnected = _isDeviceConnected;
                    MccbViewModel.IsDeviceConnected = _isDeviceConnected;
                }
            }
        }
        #endregion

        #region Constructor
        public DiagnoseViewModel(IDeviceHandler deviceHandler)
        {

            _deviceHandler = deviceHandler;

            // Every dependency except the device handler comes from the static provider rather
            // than the constructor.
            var ServiceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = ServiceProvider.GetRequiredService<MainWindowViewModel>();

            #region Device ViewModels
            //Init All Devices View Models
            BasicViewModel = ServiceProvider.GetRequiredService<DiagnoseBasicViewModel>();
            EnergyViewModel = ServiceProvider.GetRequiredService<DiagnoseEnergyViewModel>();
            MccbViewModel = ServiceProvider.GetRequiredService<DiagnoseMccbViewModel>();
            #endregion

            _worker.DoWork += ReloadData;
            _worker.RunWorkerCompleted += ReloadDataCompleted;

            // The timer is only configured here; nothing polls until Awake.
            InitDispatcher();

        }
        /// <summary>
        /// Only the worker is disposed; the timer is stopped in OnExit.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }

        #endregion

        #region Init
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
        }

        /// <summary>
        /// Tick handler: if a reload from an earlier tick is still running, this tick is skipped
        /// rather than queued.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }
        #endregion

        #region BackgroundWorker
        /// <summary>
        /// Runs on the worker thread. It skips the tick when the shown child reports it is still
        /// loading. Otherwise it does work only when the device's connection differs from
        /// IsDeviceConnected, so a steady state costs one IsConnected call per tick.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            if (SelectedViewModel?.IsBusyLoadingData() ?? false)
            {
                return;
            }

            var isConnected = _deviceHandler.IsConnected();

            if (IsDeviceConnected != isConnected)
            {

                if (isConnected)
                { 
					//Read Device Type
                    _deviceHandler.ReadDeviceType();
                    // ReadDeviceType fills the shared product record that GetProduct returns, so
                    // this call must follow it.
                    var product = ConstantsProperties.GetProduct();
                    // The code aborts only when both conditions hold: an empty type with poles
                    // other than N still goes on to the basic view. Returning here leaves
                    // IsDeviceConnected unchanged, so the next tick three seconds later sees the
                    // same mismatch and reads the type again.
                    if (string.IsNullOrEmpty(product.DeviceType) && product.Poles == DevicePolesNoEnum.N)
                    {
						//if the device type is not received then abort showing the specific view model
                        return;
                    }
                    _mainWindowViewModel.ChangePopUp(new ConnectPopupViewModel());
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                    // Device type strings pick the child: the two energy variants here, four MCCB
                    // variants below, and anything else, including an empty type, falls to the
                    // basic view.
                    if (product.DeviceType == "ACB Sentinel Energy LSI" || product.DeviceType == "ACB Sentinel Energy LSIG")
                    {
                        // When the same child is already on screen, it is re-initialized and
                        // awoken in place, and IsDeviceConnected is left to the update after the
                        // branches.
                        if (SelectedViewModel != null && SelectedViewModel.GetType() == typeof(DiagnoseEnergyViewModel))
                        {
                            EnergyViewModel.Initialize();
                            EnergyViewModel.Awake();
                            // On page 1 the history tab is selected again after Awake.
                            if (SelectedPage == 1)
                         {
                          EnergyViewModel.IsHistorySelected = true;
                         }

                        }
                        else
                        {

                            // Clearing first means the view gets a null selection while the new
                            // child initializes, and gets the new child once it is ready.
                            SelectedViewModel = null;

                            EnergyViewModel.Initialize();
                            EnergyViewModel.Awake();
                            SelectedViewModel = EnergyViewModel;
                            // Setting here pushes the connected flag into the children before
                            // history is applied; the assignment after the branches then changes
                            // nothing.
                            IsDeviceConnected = isConnected;
                            if (SelectedPage == 1)
                            {
                                EnergyViewModel.IsHistorySelected = true;

                            }
                        }

                    }
                    else if (product.DeviceType == "MCCB LSnI" || product.DeviceType == "MCCB LSI" ||
                             product.DeviceType == "MCCB LSIG" || product.DeviceType == "MCCB Energy")
                    {
                        if (SelectedViewModel != null && SelectedViewModel.GetType() == typeof(DiagnoseMccbViewModel))
                        {
                            MccbViewModel.Initialize();
                            MccbViewModel.Awake();
                            if (SelectedPage == 1)
                        {
                                MccbViewModel.IsHistorySelected = true;
                        }


                }
                        else
                        {
                            SelectedViewModel = null;

                            MccbViewModel.Initialize();
                            MccbViewModel.Awake();
                            SelectedViewModel = MccbViewModel;
                            IsDeviceConnected = isConnected;
                            if (SelectedPage == 1)
                            {
                                MccbViewModel.IsHistorySelected = true;

                            }
                        }

                    }
                    else
                    {
                        if (SelectedViewModel != null && SelectedViewModel.GetType() == typeof(DiagnoseBasicViewModel))
                        {
                            BasicViewModel.Initialize();
                            BasicViewModel.Awake();
                        }
                        else
                        {
                            SelectedViewModel = null;

                            BasicViewModel.Initialize();
                            BasicViewModel.Awake();
                            SelectedViewModel = BasicViewModel;
                            IsDeviceConnected = isConnected;
                        }

                    }
                    
                }
                else
                {
                    // On disconnect only the energy child gets OnExit; the MCCB and basic children
                    // are left as they are.
                    if (selectedViewModel != null && SelectedViewModel.GetType() == typeof(DiagnoseEnergyViewModel))
                    {
                        EnergyViewModel.OnExit();
                    }

                    _mainWindowViewModel.ChangePopUp(new DisconnectPopupViewModel());
                    _mainWindowViewModel.ChangePopUpVisibility(true);


                }
                // Recording the new state here is what stops the next tick from repeating this
                // work; HasConnected mirrors it into the shared constants.
                IsDeviceConnected = isConnected;
                ConstantsProperties.HasConnected = isConnected;
            }
        }

        public string SelectedTab { get; set; }

        /// <summary>
        /// Within this class it is read only at the moment a child is chosen, so changing it later
        /// does not re-apply the history selection.
        /// </summary>
        public int SelectedPage
        {
            get => _selectedPage;
            set
            {
                _selectedPage = value;
                OnPropertyChanged(nameof(SelectedPage));

            }
        }

        private void ReloadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        #region UI MVVM
        public override string Name => "DiagnoseViewModel";

        public override string Title => "DiagnoseViewModel";

        /// <summary>
        /// Runs on entry to the screen. It sets the shared running flag, chooses a child at once if
        /// the device is connected, then starts polling. Because IsDeviceConnected is set here, the
        /// first tick sees no change and stays idle until the connection drops or returns.
        /// </summary>
        public override void Awake()
        {
            ConstantsProperties.IsIsConnectedRunning = true;
            bool isConnected = _deviceHandler.IsConnected();
            if (isConnected)
            {
                InitViewModelsBasedOnDeviceType();

            }

            IsDeviceConnected = isConnected;
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Unlike ReloadData, this selects the child before initializing it and has no abort on an
        /// empty device type, so a device that reports no type gets the basic view. Example: a type
        /// of "MCCB LSIG" selects the MCCB child and, on page 1, its history.
        /// </summary>
        private void InitViewModelsBasedOnDeviceType()
        {  
			// Read the product type
            _deviceHandler.ReadDeviceType();
            var product = ConstantsProperties.GetProduct();

            if (product.DeviceType == "ACB Sentinel Energy LSI" || product.DeviceType == "ACB Sentinel Energy LSIG")
            {
                SelectedViewModel = EnergyViewModel;
                EnergyViewModel.Initialize();
                EnergyViewModel.Awake();
                if (SelectedPage == 1)              
                EnergyViewModel.IsHistorySelected = true;
            }
            else if (product.DeviceType == "MCCB LSnI" || product.DeviceType == "MCCB LSI" ||
                     product.DeviceType == "MCCB LSIG" || product.DeviceType == "MCCB Energy")
            {
                SelectedViewModel = MccbViewModel;
                MccbViewModel.Initialize();
                MccbViewModel.Awake();
                if (SelectedPage == 1)
                    MccbViewModel.IsHistorySelected = true;
            }
            else
            {
                 
                SelectedViewModel = BasicViewModel;
                BasicViewModel.Initialize();
                BasicViewModel.Awake();
            }
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Stops the timer before calling OnExit on every child, so no further tick starts a
        /// reload.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsIsConnectedRunning = false;
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbViewModel.OnExit();
        }
        #endregion
    }
}
