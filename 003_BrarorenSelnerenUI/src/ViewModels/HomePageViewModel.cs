/*
 * Hosts the home page and chooses which device-specific page it shows. Every 3 seconds a
 * DispatcherTimer starts a BackgroundWorker poll that asks the device handler for connection
 * state, device type and product range. When the connection state flips, the poll shows a connect
 * or disconnect popup and, on connect, initializes and awakens the Energy, MCCB or Basic page that
 * matches the device type. Otherwise, it marks the device disconnected when the shown page does
 * not fit the device type, so the next poll reloads the right page. Awake checks the connection at
 * once and starts the timer, and OnExit stops it and exits all three pages.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class HomePageViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// The last connection state seen; each poll compares the handler's answer with it.
        /// </summary>
        private bool _isDeviceConnected;
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private DispatcherTimer _dispatcherTimer;
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Set when a poll sees the connection state flip, and cleared when a later poll finds the
        /// shown page matching the device. ReloadDataCompleted reads it to reset the page's values.
        /// </summary>
        private bool _hasConnectionChanged;

        public MainWindowViewModel MainModel
        {
            get { return _mainWindowViewModel; }
            set
            {
                _mainWindowViewModel = value;
                OnPropertyChanged("MainModel");
            }
        }

        /// <summary>
        /// CronJob checks IsBusy, so polls never overlap; a tick that arrives while a poll is
        /// running is skipped.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        public void Dispose()
        {
            _worker.Dispose();
        }

        public bool IsDeviceConnected
        {
            get
            {
                return _isDeviceConnected;
            }

            // Notifications fire only on a real change, and IsDeviceNotConnected is notified with
            // it because it is derived.
            set
            {
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged("IsDeviceConnected");
                    OnPropertyChanged("IsDeviceNotConnected");
                }
            }
        }

        public override string Name
        {
            get
            {
                return "HomePageViewModel";
            }
        }

        public override string Title
        {
            get
            {
                return "HomePageViewModel";
            }
        }

        public HomePageBasicViewModel BasicViewModel { get; set; }
        public HomePageEnergyViewModel EnergyViewModel { get; set; }
        public HomePageMccbViewModel MccbViewModel { get; set; }
        private HomePageBaseViewModel selectedViewModel;
        public HomePageBaseViewModel SelectedViewModel
        {
            get
            {
                return selectedViewModel;
            }
            set
            {
                selectedViewModel = value;
                OnPropertyChanged("SelectedViewModel");
            }
        }

        /// <summary>
        /// The three pages come from the service provider. The timer starts here only on the first
        /// load; otherwise Awake starts it.
        /// </summary>
        public HomePageViewModel(MainWindowViewModel mainWindow, bool isFirstTimeLoadHomePage)
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            MainModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            this._deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _worker.DoWork += ReloadData;
            _worker.RunWorkerCompleted += ReloadDataCompleted;

            BasicViewModel = _serviceProvider.GetRequiredService<HomePageBasicViewModel>();
            EnergyViewModel = _serviceProvider.GetRequiredService<HomePageEnergyViewModel>();
            MccbViewModel = _serviceProvider.GetRequiredService<HomePageMccbViewModel>();

            InitDispatcher();

            if (isFirstTimeLoadHomePage)
            {
                _dispatcherTimer.Start();
            }
        }

        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
        }

        public bool IsDeviceNotConnected
        {
            get
            {
                return !IsDeviceConnected;
            }
        }

        /// <summary>
        /// Runs on each timer tick.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread. Reading the device type and range refreshes the shared
        /// product before it is fetched.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            var isDeviceConnected = _deviceHandler.IsConnected();
            _deviceHandler.ReadDeviceType();
            _deviceHandler.ReadProductRange();

            var product = ConstantsProperties.GetProduct();

            // A flip in connection state is handled here and ends the poll.
            if (IsDeviceConnected != isDeviceConnected)
            {
                _hasConnectionChanged = true;

                if (isDeviceConnected)
                {
                    MainModel.ChangePopUp(new ConnectPopupViewModel(), true, true);
                    MainModel.ChangePopUpVisibility(true);

                    if (ProductService.IsProductACBEnergy(product.DeviceType))
                    {
                        // SelectedViewModel is cleared first and assigned only after Initialize
                        // and Awake, so bound content sees a change even when the same page is
                        // chosen again.
                        SelectedViewModel = null;
                        EnergyViewModel.Initialize();
                        EnergyViewModel.Awake();
                        SelectedViewModel = EnergyViewModel;
                        IsDeviceConnected = isDeviceConnected;
                    }
                    else if (ProductService.IsProductMCCBSmart(product.DeviceType) ||
                             ProductService.IsProductMCCBElectronics(product.DeviceType))
                    {
                        SelectedViewModel = null;
                        MccbViewModel.Initialize();
                        MccbViewModel.Awake();
                        SelectedViewModel = MccbViewModel;
                        IsDeviceConnected = isDeviceConnected;
                    }
                    else
                    {
                        SelectedViewModel = null;
                        BasicViewModel.Initialize();
                        BasicViewModel.Awake();
                        SelectedViewModel = BasicViewModel;
                        IsDeviceConnected = isDeviceConnected;
                    }
                }
                else
                {
                    // On disconnect only the Basic page's OnExit is called here; the page stays
                    // selected.
                    BasicViewModel.OnExit();
                    MainModel.ChangePopUp(new DisconnectPopupViewModel(), true, true);
                    MainModel.ChangePopUpVisibility(true);
                }

                // The global HasConnected follows the new state. The return keeps
                // _hasConnectionChanged true so the completed handler resets the page.
                IsDeviceConnected = isDeviceConnected;
                ConstantsProperties.HasConnected = isDeviceConnected;
                return;
            }

            // Mismatch check. For example, if the device reports "ACB Sentinel Energy LSIG" while
            // the Basic page is shown, IsDeviceConnected becomes false. The next poll then sees
            // connected again as a flip and loads the Energy page.
            if (this.SelectedViewModel != null)
            {
                if (product.DeviceType == "ACB Sentinel Energy LSI" || product.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    if (this.SelectedViewModel?.GetType() != typeof(HomePageEnergyViewModel))
                    {
                        IsDeviceConnected = false;
                        return;
                    }
                }
            }

            if (this.SelectedViewModel != null)
            {
                if (product.DeviceType == "ACB Sentinel LI" || product.DeviceType == "ACB Sentinel LSI" || product.DeviceType == "ACB Sentinel LSIG")
                {
                    if (this.SelectedViewModel?.GetType() != typeof(HomePageBasicViewModel))
                    {
                        IsDeviceConnected = false;
                        return;
                    }
                }
            }

            // This check has no null guard, so with an MCCB type and no selected page the device
            // is also marked disconnected, and the next poll loads the MCCB page.
            if (product.DeviceType == "MCCB LSnI" || product.DeviceType == "MCCB LSI" || product.DeviceType == "MCCB LSIG" || product.DeviceType == "MCCB Energy")
            {
                if (this.SelectedViewModel?.GetType() != typeof(HomePageMccbViewModel))
                {
                    IsDeviceConnected = false;
                    return;
                }
            }

            // This line is reached only when the shown page fits the device type.
            _hasConnectionChanged = false;
        }

        /// <summary>
        /// Runs after the poll finishes, so ResetValues follows any page switch made during it.
        /// </summary>
        private void ReloadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_hasConnectionChanged)
            {
                this.SelectedViewModel?.ResetValues();
            }
        }

        /// <summary>
        /// Sets IsIsConnectedRunning and checks the connection at once. It stores the result before
        /// the timer starts, so the first poll sees no flip unless the state changes.
        /// </summary>
        public override void Awake()
        {
            ConstantsProperties.IsIsConnectedRunning = true;
            var isDeviceConnected = _deviceHandler.IsConnected();

            if (isDeviceConnected)
            {
                InitViewModelsBasedOnDeviceType();
            }

            IsDeviceConnected = isDeviceConnected;
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Unlike the poll, this assigns SelectedViewModel before Initialize and Awake.
        /// </summary>
        private void InitViewModelsBasedOnDeviceType()
        {
            _deviceHandler.ReadDeviceType();

            var product = ConstantsProperties.GetProduct();

            if (ProductService.IsProductACBEnergy(product.DeviceType))
            {
                SelectedViewModel = EnergyViewModel;
                EnergyViewModel.Initialize();
                EnergyViewModel.Awake();
            }
            else if (ProductService.IsProductMCCBSmart(product.DeviceType) ||
                     ProductService.IsProductMCCBElectronics(product.DeviceType))
            {
                SelectedViewModel = MccbViewModel;
                MccbViewModel.Initialize();
                MccbViewModel.Awake();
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
        /// The timer is stopped before the pages exit, so no new poll starts. MccbViewModel.OnExit
        /// stops a running history read.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsIsConnectedRunning = false;
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbViewModel.OnExit();
        }
    }
}
