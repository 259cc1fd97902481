/*
 * Hosts the protection settings page and keeps it matched to whichever trip unit is attached.
 * Awake starts a three-second DispatcherTimer that runs ReloadData on a BackgroundWorker to poll
 * the connection, and ReloadDataCompleted then refreshes the selected child on the dispatcher
 * thread. Four child view models (basic, energy, MCCB smart, MCCB electronics) come from the
 * service provider, and at most one is chosen as SelectedViewModel from the device type and
 * ProductService checks. Connection changes show connect or disconnect popups through
 * MainWindowViewModel and are reported to an optional callback. OnExit stops the polling.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsProtectionViewModel : BaseViewModel, IDisposable
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Runs ReloadData off the UI thread; because RunWorkerAsync is called from a timer tick,
        /// RunWorkerCompleted comes back on the dispatcher thread.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        private bool _isDeviceConnected;
        /// <summary>
        /// False from Awake until the next poll completes, then exposed read-only as
        /// IsPageFullyCharged.
        /// </summary>
        private bool _isPageFullyCharged;

        /// <summary>
        /// Optional listener given a boxed bool (the new connection state) and the device type, or
        /// an empty string on disconnect.
        /// </summary>
        private Action<object, string> DeviceConnectionChanged;
        private readonly IDeviceHandler _deviceHandler;

        private DispatcherTimer _dispatcherTimer;
        private ProtectionBaseViewModel _selectedViewModel;

        /// <summary>
        /// Written by ReloadData on the worker thread and read afterwards by ReloadDataCompleted.
        /// It is true only for a poll that saw the connection state flip, including one that
        /// returned early on an unidentified device.
        /// </summary>
        private bool _hasConnectionChanged;
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Each flag compares by reference against one of the four child instances, so all four are
        /// false while nothing is selected.
        /// </summary>
        public bool IsBasicDeviceConnected => SelectedViewModel == BasicViewModel;
        public bool IsEnergyDeviceConnected => SelectedViewModel == EnergyViewModel;
        public bool IsMccbSmartDeviceConnected => SelectedViewModel == MccbSmartViewModel;
        public bool IsMccbElectronicsDeviceConnected => SelectedViewModel == MCCBElectronicsViewModel;

        public void SetDeviceConnectionChangedAction(Action<object, string> deviceConnectionChanged)
        {
            DeviceConnectionChanged = deviceConnectionChanged;
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Only a real change notifies, so re-assigning the same value does nothing.
                // ReloadData relies on this when it sets the flag twice in one poll.
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                    OnPropertyChanged(nameof(IsDeviceNotConnected));
                    // The device type is read from the shared product at this moment, so
                    // ReadDeviceType must run first, as Awake and ReloadData do.
                    DeviceConnectionChanged?.Invoke(_isDeviceConnected, _isDeviceConnected ? ConstantsProperties.GetProduct().DeviceType : string.Empty);
                    if (_isDeviceConnected)
                    {
                        // Wakes the current child on reconnect; it is null when nothing has been
                        // selected yet.
                        SelectedViewModel?.Awake();
                    }
                }
            }
        }

        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            // The timer is created stopped, and only Awake starts it.
            _dispatcherTimer.Tick += (CronJob);
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
            // This handler is attached to the whole thread's dispatcher, not only to the timer,
            // and it only logs the exception.
            _dispatcherTimer.Dispatcher.UnhandledException += (sender, args) => { _logger.Error(args.Exception); };
        }

        public bool IsDeviceNotConnected => !IsDeviceConnected;

        public bool IsPageFullyCharged => _isPageFullyCharged;

        private void CronJob(object sender, EventArgs e)
        {
            // Skips the tick while the previous poll is still running, so slow device reads never
            // overlap; the next chance comes three seconds later.
            if (!_worker.IsBusy)
                _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Order matters: the device type is read before IsDeviceConnected is set so the change
        /// callback sees it, and Init runs before the timer so the first poll compares against an
        /// already chosen child.
        /// </summary>
        public override void Awake()
        {
            _isPageFullyCharged = false;
            // This shared flag is cleared again in OnExit.
            ConstantsProperties.IsIsConnectedRunning = true;
            var isConnected = _deviceHandler.IsConnected();
            if (isConnected)
            {
                _deviceHandler.ReadDeviceType();
            }

            IsDeviceConnected = isConnected;

            Init();
            _dispatcherTimer.Start();
        }
        public SettingsProtectionBasicViewModel BasicViewModel { get; }
        public SettingsProtectionEnergyViewModel EnergyViewModel { get; }
        public SettingsProtectionMccbSmartViewModel MccbSmartViewModel { get; }
        public SettingsProtectionMccbElectronicsViewModel MCCBElectronicsViewModel { get; }

        /// <summary>
        /// There is no equality check, so every assignment, including null, re-raises all four
        /// device flags.
        /// </summary>
        public ProtectionBaseViewModel SelectedViewModel
        {
            get { return _selectedViewModel; }
            set
            {
                _selectedViewModel = value;
                OnPropertyChanged(nameof(SelectedViewModel));
                OnPropertyChanged(nameof(IsBasicDeviceConnected));
                OnPropertyChanged(nameof(IsEnergyDeviceConnected));
                OnPropertyChanged(nameof(IsMccbSmartDeviceConnected));
                OnPropertyChanged(nameof(IsMccbElectronicsDeviceConnected));
            }
        }

        /// <summary>
        /// Does nothing when disconnected. The energy test compares exact device-type strings and
        /// runs before the ProductService checks, so it wins if both match, and anything unmatched
        /// falls to the basic child. Each branch loads the matching home page data, then selects
        /// the child before initializing and waking it.
        /// </summary>
        private void Init()
        {
            if (IsDeviceConnected)
            {
                _deviceHandler.ReadDeviceType();
                var product = ConstantsProperties.GetProduct();
                if (product.DeviceType == "ACB Sentinel Energy LSI" ||
                    product.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    _deviceHandler.ReadAllDataForHomePageForEnergy();
                    SelectedViewModel = EnergyViewModel;
                    EnergyViewModel.Initialize();
                    EnergyViewModel.Awake();
                }
                else if (ProductService.IsProductMCCBSmart())
                {
                    _deviceHandler.ReadAllDataForHomePageForMccb();
                    SelectedViewModel = MccbSmartViewModel;
                    MccbSmartViewModel.Initialize();
                    MccbSmartViewModel.Awake();
                }
                else if (ProductService.IsProductMCCBElectronics())
                {
                    _deviceHandler.ReadAllDataForHomePageForMccb();
                    SelectedViewModel = MCCBElectronicsViewModel;
                    MCCBElectronicsViewModel.Initialize();
                    MCCBElectronicsViewModel.Awake();
                }
                else
                {
                    _deviceHandler.ReadAllDataForHomePage();
                    SelectedViewModel = BasicViewModel;
                    BasicViewModel.Initialize();
                    BasicViewModel.Awake();
                }
            }
        }

        public SettingsProtectionViewModel()
        {
            // All collaborators come from the global provider. The timer is built last and left
            // stopped.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _worker.DoWork += ReloadData;
            _worker.RunWorkerCompleted += ReloadDataCompleted;
            BasicViewModel = serviceProvider.GetRequiredService<SettingsProtectionBasicViewModel>();
            EnergyViewModel = serviceProvider.GetRequiredService<SettingsProtectionEnergyViewModel>();
            MccbSmartViewModel = serviceProvider.GetRequiredService<SettingsProtectionMccbSmartViewModel>();
            MCCBElectronicsViewModel = serviceProvider.GetRequiredService<SettingsProtectionMccbElectronicsViewModel>();
            InitDispatcher();
        }

        /// <summary>
        /// Releases only the worker; the timer is stopped by OnExit.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }

        /// <summary>
        /// Runs on the worker thread. When the polled state matches IsDeviceConnected, it only
        /// clears _hasConnectionChanged; otherwise it handles a connect or a disconnect and stores
        /// the new state both locally and in ConstantsProperties.HasConnected.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            var isCurrentlyConnected = _deviceHandler.IsConnected();
            if (IsDeviceConnected != isCurrentlyConnected)
            {
                _hasConnectionChanged = true;
                if (isCurrentlyConnected)
                {
                    _deviceHandler.ReadDeviceType();
                    var product = ConstantsProperties.GetProduct();
                    if (product.DeviceType == "ACB Sentinel Energy LSI" ||
                        product.DeviceType == "ACB Sentinel Energy LSIG")
                    {
                        _deviceHandler.ReadAllDataForHomePageForEnergy();
                    }
                    else if (ProductService.IsProductMCCBSmart() || ProductService.IsProductMCCBElectronics())
                    {
                        _deviceHandler.ReadAllDataForHomePageForMccb();
                    }
                    else
                    {
                        _deviceHandler.ReadAllDataForHomePage();
                    }

                    // With neither a device type nor a pole count, the device is not identified
                    // yet. Returning here leaves IsDeviceConnected false and _hasConnectionChanged
                    // true, so the next tick sees a difference again and retries the whole connect
                    // path.
                    if (string.IsNullOrEmpty(product.DeviceType) &&
                        product.Poles == DevicePolesNoEnum.None)
                    {
                        return;
                    }

                    // The connect popup appears only once the device is identified.
                    _mainWindowViewModel.ChangePopUp(new ConnectPopupViewModel(), true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);

                    if (product.DeviceType == "ACB Sentinel Energy LSI" ||
                        product.DeviceType == "ACB Sentinel Energy LSIG")
                    {
                        // Children switch only when the current one is null or of another kind, so
                        // an energy child that is already selected is kept. Clearing
                        // SelectedViewModel first means the view sees no child during Initialize
                        // and Awake.
                        if (SelectedViewModel == null ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionBasicViewModel) ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionMccbElectronicsViewModel) ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionMccbSmartViewModel))
                        {
                            SelectedViewModel = null;
                            EnergyViewModel.Initialize();
                            EnergyViewModel.Awake();
                            SelectedViewModel = EnergyViewModel;
                            // Setting the flag after the new selection makes the setter wake that
                            // child again and report the device type to the callback. The later
                            // assignment at the end of the method then changes nothing.
                            IsDeviceConnected = isCurrentlyConnected;
                        }

                    }
                    else if (ProductService.IsProductMCCBSmart())
                    {
                        if (SelectedViewModel == null ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionMccbElectronicsViewModel) ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionBasicViewModel) ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionEnergyViewModel))
                        {
                            SelectedViewModel = null;
                            MccbSmartViewModel.Initialize();
                            MccbSmartViewModel.Awake();
                            SelectedViewModel = MccbSmartViewModel;
                            IsDeviceConnected = isCurrentlyConnected;
                        }
                    }
                    else if (ProductService.IsProductMCCBElectronics())
                    {
                        if (SelectedViewModel == null ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionMccbSmartViewModel) ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionBasicViewModel) ||
                            SelectedViewModel.GetType() == typeof(SettingsProtectionEnergyViewModel))
                        {
                            SelectedViewModel = null;
                            MCCBElectronicsViewModel.Initialize();
                            MCCBElectronicsViewModel.Awake();
                            SelectedViewModel = MCCBElectronicsViewModel;
                            IsDeviceConnected = isCurrentlyConnected;
                        }
                    }
                    else if (SelectedViewModel == null ||
                             SelectedViewModel.GetType() == typeof(SettingsProtectionEnergyViewModel) ||
                             SelectedViewModel.GetType() == typeof(SettingsProtectionMccbSmartViewModel) ||
                             SelectedViewModel.GetType() == typeof(SettingsProtectionMccbElectronicsViewModel))
                    {
                        SelectedViewModel = null;
                        BasicViewModel.Initialize();
                        BasicViewModel.Awake();
                        SelectedViewModel = BasicViewModel;
                        IsDeviceConnected = isCurrentlyConnected;
                    }

                }
                else
                {
                    // On disconnect, only energy and MCCB children get OnExit. A selected basic
                    // child is left as it is, and SelectedViewModel itself is not cleared.
                    if (_selectedViewModel != null &&
                        SelectedViewModel.GetType() == typeof(SettingsProtectionEnergyViewModel))
                    {
                        EnergyViewModel.OnExit();
                    }
                    else if (_selectedViewModel != null &&
                             SelectedViewModel.GetType() == typeof(SettingsProtectionMccbSmartViewModel))
                    {
                        MccbSmartViewModel.OnExit();
                    }
                    else if (_selectedViewModel != null &&
                             SelectedViewModel.GetType() == typeof(SettingsProtectionMccbElectronicsViewModel))
                    {
                        MCCBElectronicsViewModel.OnExit();
                    }

                    _mainWindowViewModel.ChangePopUp(new DisconnectPopupViewModel(), true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                }
                // For a disconnect, this sends false and an empty device type to the callback.
                IsDeviceConnected = isCurrentlyConnected;
                ConstantsProperties.HasConnected = isCurrentlyConnected;
            }
            else
            {
                _hasConnectionChanged = false;
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread after each poll. Errors from ReloadData are logged, not
        /// rethrown, and the remaining steps still run.
        /// </summary>
        private void ReloadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _logger.Error(e.Error);
            }

            // Live values are re-read only while this page's tab is active and a device is
            // connected. Each child type needs its own device read (full settings, Ir max, or MCCB
            // settings) before ReloadData, and an energy child gets no periodic refresh here.
            if (IsDeviceConnected &&
                SelectedTab == nameof(SettingsProtectionViewModel) &&
                SelectedViewModel.GetType() == typeof(SettingsProtectionBasicViewModel))
            {
                _deviceHandler.ReadAllDeviceSettingsValues();
                SelectedViewModel.ReloadData();
            }

            else if (IsDeviceConnected &&
                     SelectedTab == nameof(SettingsProtectionViewModel) &&
                     SelectedViewModel.GetType() == typeof(SettingsProtectionMccbSmartViewModel))
            {
                _deviceHandler.ReadIrMax();
                SelectedViewModel.ReloadData();
            }

            else if (IsDeviceConnected &&
                     SelectedTab == nameof(SettingsProtectionViewModel) &&
                     SelectedViewModel.GetType() == typeof(SettingsProtectionMccbElectronicsViewModel))
            {
                _deviceHandler.ReadDeviceSettingsValuesForMCCB();
                SelectedViewModel.ReloadData();
            }

            // After a connect or disconnect, child values are reset, but only if this tab is
            // showing.
            if (_hasConnectionChanged && SelectedTab == nameof(SettingsProtectionViewModel))
            {
                SelectedViewModel?.ResetValues();
            }
            // Set after every poll, whatever its outcome.
            _isPageFullyCharged = true;
        }

        /// <summary>
        /// Exits all four children but, unlike OnExit, leaves the timer running and the shared flag
        /// set.
        /// </summary>
        public void OnPageUnloaded()
        {
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbSmartViewModel.OnExit();
            MCCBElectronicsViewModel.OnExit();
        }
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsIsConnectedRunning = false;
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbSmartViewModel.OnExit();
            MCCBElectronicsViewModel.OnExit();
        }
        /// <summary>
        /// Re-runs the device selection only when an energy or MCCB smart child shows a save
        /// banner; otherwise the current child stays selected.
        /// </summary>
        public override void Initialize()
        {
            if (EnergyViewModel.IsSaveBannerVisible ||
                MccbSmartViewModel.IsSaveBannerVisible)
            {
                Init();
            }

            // Closes a popup that is still reported visible, using the same argument-less call as
            // the reset popup's go-back action.
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        /// <summary>
        /// Only energy and MCCB smart children can hold back navigation. In every other state the
        /// method returns false and does not use the callback.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (IsDeviceConnected &&
                SelectedViewModel != null &&
                SelectedViewModel.GetType() == typeof(SettingsProtectionEnergyViewModel))
            {
                return EnergyViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
            }

            if (IsDeviceConnected &&
                SelectedViewModel != null &&
                SelectedViewModel.GetType() == typeof(SettingsProtectionMccbSmartViewModel))
            {
                return MccbSmartViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
            }

            return false;
        }

        public override string Name => nameof(SettingsProtectionViewModel);
        public override string Title => nameof(SettingsProtectionViewModel);

        /// <summary>
        /// ReloadDataCompleted compares this against the class name to decide whether the page is
        /// showing; it can be set only within the assembly.
        /// </summary>
        public string SelectedTab { get; internal set; }
    }
}
