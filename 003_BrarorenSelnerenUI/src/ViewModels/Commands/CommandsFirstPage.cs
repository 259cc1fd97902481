/*
 * Lets the user pick one of three breaker commands and opens the page for that choice, while
 * checking the device connection in the background. A two-second DispatcherTimer starts a
 * BackgroundWorker, and the worker compares IsConnected() with the last known state. When the
 * state changes, it shows the connect or disconnect popup and rebuilds the option texts. Awake
 * reads the connection and options once, starts the timer and clears every selection; OnExit stops
 * the timer. The static ConstantsProperties.IsIsConnectedRunning flag is set while polling should
 * run and cleared on exit.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    public class CommandsFirstPage : BaseViewModel, IDisposable
    {
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Ticks every two seconds on the UI thread; each tick only starts the worker, so the
        /// device query runs off the UI thread.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer;
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private bool _isDeviceConnected;
        public void Dispose()
        {
            _worker.Dispose();
        }

        private readonly MainWindowViewModel _mainWindowViewModel;
        public CommandsFirstPage()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;

            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();

            SelectClickedEvent = new RelayCommand((x) => OnSelectClicked());

            OpenCloseCircuitBreaker = false;
            SwitchToProfile = false;
            InhibitCommandTesting = false;

            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            // The flag is raised before the timer exists; Awake still starts the timer because it
            // also checks the timer's own IsEnabled.
            ConstantsProperties.IsIsConnectedRunning = true;

            _worker.DoWork += UpdateViewModelData;

            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
        }

        /// <summary>
        /// The flags are tested in a fixed order: switching profile wins over open/close, which
        /// wins over inhibit testing. The log line is reached only when no option is selected.
        /// </summary>
        private void OnSelectClicked()
        {
            if (SwitchToProfile)
            {
                NavigateEvent?.Invoke("CommandsSwitchProfilePage");
            }
            else if (OpenCloseCircuitBreaker)
            {
                NavigateEvent?.Invoke("CommandsOpenClosePage");
            }
            else if (InhibitCommandTesting)
            {
                NavigateEvent?.Invoke("TestingInhibitCommandPage");
            }
            else
            {
                LogManager.GetCurrentClassLogger().Info("This case should never happen (TestingStartingPageViewModel - OnSelectClicked)");
            }
        }

        public ICommand SelectClickedEvent { get; set; }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                _isDeviceConnected = value;
                OnPropertyChanged(nameof(IsDeviceConnected));
                OnPropertyChanged(nameof(IsDeviceNotConnected));
            }
        }

        public bool IsDeviceNotConnected => !IsDeviceConnected;

        public void GoNextClicked()
        {
        }

        /// <summary>
        /// A tick is skipped while an earlier check is still running, so at most one check runs at
        /// a time and a slow IsConnected call drops ticks rather than queuing them.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker's background thread and acts only when the state flips. Example:
        /// Awake found the device connected, so a poll returning false shows the disconnect popup.
        /// The next poll returning true shows the connect popup and calls SetOptions. Polls that
        /// give the same answer do nothing.
        /// </summary>
        private void UpdateViewModelData(Object sender, EventArgs e)
        {
            var isConnected = _deviceHandler.IsConnected();
            if (IsDeviceConnected != isConnected)
            {
                IsDeviceConnected = isConnected;
                if (isConnected)
                {
                    _mainWindowViewModel.ChangePopUp(new ConnectPopupViewModel(), true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                    SetOptions();
                }
                else
                {
                    _mainWindowViewModel.ChangePopUp(new DisconnectPopupViewModel(), true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                }
            }
        }

        /// <summary>
        /// Each product field is used only after the device-handler read with the matching name has
        /// been called.
        /// </summary>
        private void SetOptions()
        {
            var product = ConstantsProperties.GetProduct();
            _deviceHandler.ReadDeviceType();
            _deviceHandler.ReadProductRange();
            // The device is compatible only when the range is "HW+" and the type is one of the two
            // listed ACB Sentinel Energy types. Any other combination returns before the breaker
            // status and profile bank are read, so the text properties keep their earlier values.
            IsProductCompatible =
                product.ProductRange == "HW+" && (product.DeviceType == "ACB Sentinel Energy LSI" ||
                                                  product.DeviceType == "ACB Sentinel Energy LSIG");

            if (!IsProductCompatible)
            {
                return;
            }

            _deviceHandler.ReadBreakerStatus();
            bool isOpen = !product.BreakerStatus;
            // isOpen is the inverse of BreakerStatus, and the text offers the opposite action.
            // BreakerStatus true gives isOpen false and the "OpenCircuiBreaker" resource;
            // BreakerStatus false gives "CloseCircuiBreaker".
            OpenCloseCircuitBreakerText = !isOpen
                ? Application.Current.FindResource("OpenCircuiBreaker").ToString()
                : Application.Current.FindResource("CloseCircuiBreaker").ToString();

            _deviceHandler.ReadDualSettingsBankSelectionForEnergy();

            // Bank "1" selects the SwitchProfileA text; any other value, null included, selects
            // SwitchProfileB.
            SwitchProfileCircuitBreakerText = product.DualSettingsBankSelection == "1"
                ? Application.Current.FindResource("SwitchProfileA").ToString()
                : Application.Current.FindResource("SwitchProfileB").ToString();

            // Because of the early return, this line runs only for device types that already
            // passed the same test, so the flag is set to true here. For incompatible devices the
            // flag keeps its previous value.
            IsInhibitCommandVisible = (product.DeviceType == "ACB Sentinel Energy LSI" ||
                                       product.DeviceType == "ACB Sentinel Energy LSIG");
        }

        private bool _isProductCompatible;

        public bool IsProductCompatible
        {
            get => _isProductCompatible;
            set
            {
                _isProductCompatible = value;
                OnPropertyChanged(nameof(IsProductCompatible));
            }
        }

        private string _switchProfileCircuitBreakerText;

        public string SwitchProfileCircuitBreakerText
        {
            get => _switchProfileCircuitBreakerText;
            set
            {
                _switchProfileCircuitBreakerText = value;
                OnPropertyChanged(nameof(SwitchProfileCircuitBreakerText));
            }
        }

        private string _openCloseCircuitBreakerText;

        public string OpenCloseCircuitBreakerText
        {
            get => _openCloseCircuitBreakerText;
            set
            {
                _openCloseCircuitBreakerText = value;
                OnPropertyChanged(nameof(OpenCloseCircuitBreakerText));
            }
        }

        public override string Name => "CommandsFirstPage";
        public override string Title => "CommandsFirstPage";

        public override void Initialize()
        {
        }

        /// <summary>
        /// Reads the connection once, synchronously, so the options and IsDeviceConnected are
        /// current before the first tick. Because IsDeviceConnected is set here, the first poll
        /// shows no popup unless the state has changed since.
        /// </summary>
        public override void Awake()
        {
            var isConnected = _deviceHandler.IsConnected();
            if (isConnected)
            {
                SetOptions();
            }

            IsDeviceConnected = isConnected;
            // Starts polling if the timer is stopped or the shared flag says polling is off, then
            // raises the flag again.
            if (!_dispatcherTimer.IsEnabled || !ConstantsProperties.IsIsConnectedRunning)
            {
                _dispatcherTimer.Start();
                ConstantsProperties.IsIsConnectedRunning = true;
            }

            // Setting an option to false never clears IsRadioButtonSelected, so it is reset
            // explicitly along with the options.
            IsRadioButtonSelected = false;
            SwitchToProfile = false;
            OpenCloseCircuitBreaker = false;
            InhibitCommandTesting = false;
        }

        /// <summary>
        /// A check already handed to the worker may still finish after the timer stops.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsIsConnectedRunning = false;
        }

        private bool _isRadioButtonSelected;

        public bool IsRadioButtonSelected
        {
            get => _isRadioButtonSelected;
            set
            {
                _isRadioButtonSelected = value;
                OnPropertyChanged(nameof(IsRadioButtonSelected));
            }
        }

        private bool _switchToProfile;

        /// <summary>
        /// Setting an option to true also marks a radio button as selected. Setting it to false
        /// leaves IsRadioButtonSelected true until Awake resets it. The other two options follow
        /// the same rule.
        /// </summary>
        public bool SwitchToProfile
        {
            get => _switchToProfile;
            set
            {
                _switchToProfile = value;
                if (_switchToProfile)
                {
                    IsRadioButtonSelected = true;
                }

                OnPropertyChanged(nameof(SwitchToProfile));
            }
        }

        private bool _openCloseCircuitBreaker;

        public bool OpenCloseCircuitBreaker
        {
            get => _openCloseCircuitBreaker;
            set
            {
                _openCloseCircuitBreaker = value;
                if (_openCloseCircuitBreaker)
                {
                    IsRadioButtonSelected = true;
                }

                OnPropertyChanged(nameof(OpenCloseCircuitBreaker));
            }
        }
        
        private bool _isInhibitCommandVisible;

        public bool IsInhibitCommandVisible
        {
            get => _isInhibitCommandVisible;
            set
            {
                _isInhibitCommandVisible = value;
                OnPropertyChanged(nameof(IsInhibitCommandVisible));
            }
        }
        
        private bool _inhibitCommandTesting;

        public bool InhibitCommandTesting
        {
            get => _inhibitCommandTesting;
            set
            {
                _inhibitCommandTesting = value;
                if (_inhibitCommandTesting)
                {
                    IsRadioButtonSelected = true;
                }

                OnPropertyChanged(nameof(InhibitCommandTesting));
            }
        }
    }
}
