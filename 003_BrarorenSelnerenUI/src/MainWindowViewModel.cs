/*
 * Main-window view model that switches the shell between pages, shows popups and polls the device
 * connection. Each navigation click resolves or creates a page view model and asks the current
 * page, through CanChangeView, whether it may leave. If it may, an Init method highlights the
 * matching menu button, sets IsHomePage and passes the page to ChangeViewModel, which caches pages
 * by Name and calls OnExit and Awake around the switch. Awake must run before polling starts: it
 * creates and starts a 2-second DispatcherTimer, and each tick runs a BackgroundWorker that
 * re-checks the connection. Logout stops polling, disconnects, rebuilds the static service
 * provider, shows the login window and asks this window to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.ViewModels;
using Braroren.Selneren.UI.ViewModels.Commands;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using Braroren.Selneren.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI
{
    /// <summary>
    /// Implements ICloseable so LogoutPopUpClick can call RaiseCloseRequest. Implements IDisposable
    /// so Dispose can stop the polling timer and release the worker.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel, ICloseable, IDisposable
    {
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Created only by InitDispatcher, which runs from Awake. It is null until then, so Dispose
        /// and LogoutPopUpClick reach it through the null-conditional operator.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        private string _password;
        private string _result;
        /// <summary>
        /// Nullable cache for IsMaintenanceVisible. Null means the user profile has not yet been
        /// read successfully.
        /// </summary>
        private bool? _isMaintenanceVisible;
        private bool _isDeviceConnected;
        private IPageViewModel _currentPageViewModel;
        /// <summary>
        /// Page cache, filled by ChangeViewModel with at most one entry per Name.
        /// </summary>
        private List<IPageViewModel> _pageViewModels;
        /// <summary>
        /// Runs ReloadData off the UI thread. CronJob starts it only when IsBusy is false, so two
        /// polls never overlap.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        private ICommand _userAccountPage;
        private ICommand _changeLanguage;
        private ICommand _commissioningCommand;
        private ICommand _testingCommand;
        private ICommand _analysisCommand;
        private ICommand _commandsCommand;
        private ICommand _settingsCommand;
        private ICommand _devicePreviewCommand;
        private ICommand _helpCommand;
        private ICommand _stayConnectedCommand;
        private ICommand _logoutPopUpCommand;
        private ICommand _maintenanceCommand;
        private readonly IServiceProvider _serviceProvider;
        private IPageViewModel _currentPopUp;
        /// <summary>
        /// Popup cache, filled by ChangePopUp with at most one entry per Name, like PageViewModels.
        /// </summary>
        private List<IPageViewModel> _popUpList;
        private bool _isHomePage;

        /// <summary>
        /// Menu button opacities, all written by InitOpacity: 0.5 means dimmed and 1 means
        /// highlighted.
        /// </summary>
        private double _devicePreviewBtnOpacity;
        private double _commisionBtnOpacity;
        private double _analysisBtnOpacity;
        private double _settingsBtnOpacity;
        private double _commandsBtnOpacity;
        private double _testingBtnOpacity;
        private double _helpBtnOpacity;
        private double _userBtnOpacity;
        private double _maintenanceBtnOpacity;

        private bool _logOutPopUpVisibility;
        private bool _popUpVisibility;

        /// <summary>
        /// Starts on the home page with the DevicePreview button highlighted. Every command lambda
        /// ignores its parameter and calls the matching click method.
        /// </summary>
        public MainWindowViewModel()
        {
            IsHomePage = true;
            InitOpacity("DevicePreview");

            UserAccountCommand = new RelayCommand(x =>
            {
                UserAccountClick();
            });

            ChangeLanguageCommand = new RelayCommand(x =>
            {
                ChangeLanguageClick();
            });

            CommissioningCommand = new RelayCommand(x =>
            {
                CommissioningClick();
            });

            TestingCommand = new RelayCommand(x =>
            {
                TestingClick();
            });

            DevicePreviewCommand = new RelayCommand(x =>
            {
                DevicePreviewClick();
            });

            AnalysisCommand = new RelayCommand(x =>
            {
                AnalysisClick();
            });

            CommandsCommand = new RelayCommand(x =>
            {
                CommandsClick();
            });

            SettingsCommand = new RelayCommand(x =>
            {
                SettingsClick();
            });

            HelpCommand = new RelayCommand(x =>
            {
                HelpClick();
            });
            
            StayConnectedCommand = new RelayCommand(x =>
            {
                StayConnectedClick();
            });
            
            MaintenanceCommand = new RelayCommand(x => { MaintenanceClick(); });

            LogoutPopUpCommand = new RelayCommand(x =>
            {
                LogoutPopUpClick();
            });
            
            // Nothing in this class sets this to true. StayConnectedClick sets it back to false.
            LogOutPopUpVisibility = false;
            
            // Stores the provider that is current now. The provider that LogoutPopUpClick builds
            // later replaces only the static property, not this field.
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            // Only wires the handler. The worker first runs when the timer started in Awake ticks.
            _worker.DoWork += ReloadData;
            PopUpVisibility = false;
        }

        /// <summary>
        /// Stops the dispatcher timer and disposes the worker.
        /// </summary>
        public void Dispose()
        {
            _dispatcherTimer?.Stop();
            _worker.Dispose();
        }
        
        /// <summary>
        /// Runs on the worker thread and acts only when the connection state changes. For example,
        /// going from false to true updates both flags and reads the serial number and product code
        /// once. True to true does nothing, and true to false only clears the flags.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            var isConnected = _deviceHandler.IsConnected();
            if (IsDeviceConnected != isConnected)
            {
                IsDeviceConnected = isConnected;
                ConstantsProperties.HasConnected = isConnected;
                if (IsDeviceConnected)
                {
                    _deviceHandler.ReadSerialNumber();
                    _deviceHandler.ReadProductCodeId();
                }
            }
        }

        /// <summary>
        /// Sets a 2-second interval but does not start the timer. Awake starts it after its own
        /// first synchronous check.
        /// </summary>
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
        }
        /// <summary>
        /// Runs on the UI thread at every tick. It skips the tick while the previous poll is still
        /// running, because RunWorkerAsync throws if the worker is busy.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes. ReloadData sets it from the
        /// worker thread, so the notification comes from that thread.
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
                }
            }
        }
        /// <summary>
        /// Read-only and lazily computed. MaintenanceRight is compared to "active" ignoring case,
        /// so "Active" gives true and any other value gives false. While CurrentUserProfile is null
        /// the cache stays null and the getter returns false, then tries again on the next read.
        /// Once set, the cached value is never recomputed and no change notification is raised.
        /// </summary>
        public bool IsMaintenanceVisible
        {
            get
            {
                if (_isMaintenanceVisible == null && ConstantsProperties.CurrentUserProfile != null)
                {
                    var result = ConstantsProperties.CurrentUserProfile.MaintenanceRight;

                    _isMaintenanceVisible = String.Compare(result, "active", true, CultureInfo.CurrentCulture) == 0 ? (bool?) true : false;
                }
                return _isMaintenanceVisible == true;
            }
        }

        /// <summary>
        /// Shows the pattern every click method follows. When CanChangeView returns false, the
        /// current page has taken the InitTesting callback through its exit confirmation, so
        /// navigation is left to that callback instead of happening here.
        /// </summary>
        private void TestingClick()
        {
            var viewModel = _serviceProvider.GetRequiredService<TestingMainPageViewModel>();
            if(CanChangeView(() => InitTesting(viewModel)))
                InitTesting(viewModel);
        }

        private void InitTesting(TestingMainPageViewModel viewModel)
        {
            InitOpacity("Testing");
            IsHomePage = false;
            // Testing clears this flag and commissioning sets it. The other pages leave it as it
            // was.
            ConstantsProperties.IsCommissioningSelected = false;
            ChangeViewModel(viewModel);
        }

        private void UserAccountClick()
        {
            // A new instance is built on every click. ChangeViewModel keeps only the first
            // instance with this Name, so later instances are used only for their Name.
            var userAccoutVM = new UserAccountViewModel(this) { SelectedPage = 1 };
            
            if(CanChangeView(() => InitUserAccount(userAccoutVM)))
                InitUserAccount(userAccoutVM);
        }       
        
        private void InitUserAccount(UserAccountViewModel viewModel)
        {
            InitOpacity("User");
            IsHomePage = false;
            // When the page is already cached, the fresh instance's SelectedPage never reaches the
            // screen. This line sets the tab on the cached instance instead.
            var vm = PageViewModels.FirstOrDefault(vm1 => vm1.Name == viewModel.Name) as UserAccountViewModel;
            if (vm != null) vm.SelectedPage = 1;
            ChangeViewModel(viewModel);
        }

        public void HelpClick()
        {
            // Help uses the same UserAccountViewModel type as the user page, but with tab 0. The
            // two menu entries share one cached page and differ only in the selected tab and the
            // highlighted button.
            var userAccoutVM = new UserAccountViewModel(this) { SelectedPage = 0 };
            
            if(CanChangeView(() => InitHelp(userAccoutVM)))
                InitHelp(userAccoutVM);
        }

        private void InitHelp(UserAccountViewModel viewModel)
        {
            InitOpacity("Help");
            IsHomePage = false;
            var vm = PageViewModels.FirstOrDefault(vm1 => vm1.Name == viewModel.Name) as UserAccountViewModel;
            if (vm != null) vm.SelectedPage = 0;
            ChangeViewModel(viewModel);
        }

        private void ChangeLanguageClick()
        {
            var viewModel = new ChangeLanguageViewModel();
            
            if(CanChangeView(() => InitChangeLanguage(viewModel)))
                InitChangeLanguage(viewModel);
        }

        private void InitChangeLanguage(ChangeLanguageViewModel viewModel)
        {
            // "Change" matches a switch case that highlights nothing, so all menu buttons stay
            // dimmed while the language page is shown.
            InitOpacity("Change");
            IsHomePage = false;
            ChangeViewModel(viewModel);
        }

        public void CommissioningClick()
        {
            var viewModel = _serviceProvider.GetRequiredService<CommissioningMainPageViewModel>();
            
            if(CanChangeView(() => InitCommissioning(viewModel)))
                InitCommissioning(viewModel);
        }

        private void InitCommissioning(CommissioningMainPageViewModel viewModel)
        {
            InitOpacity("Commision");
            IsHomePage = false;
            // Set before ChangeViewModel, so the commissioning page already sees the flag as true
            // when Awake runs on it.
            ConstantsProperties.IsCommissioningSelected = true;
            ChangeViewModel(viewModel);
        }

        /// <summary>
        /// Shows the charge animation popup first, then navigates to settings after a 2-second
        /// one-shot timer. The exit-confirmation check is made only when that timer fires, not when
        /// the button is clicked.
        /// </summary>
        public void SettingsClick()
        {
           
            var dispatcherTimerForAnimation =
                new DispatcherTimer(DispatcherPriority.Background);
            dispatcherTimerForAnimation.Tick += delegate(object sender,
                EventArgs e) {
                // Stopping the timer first makes the handler run exactly once.
                dispatcherTimerForAnimation.Stop();
                var viewModel = _serviceProvider.GetRequiredService<GeneralSettingsViewModel>();
                
                if(CanChangeView(() => InitSettings(viewModel)))
                    InitSettings(viewModel);
            };

            dispatcherTimerForAnimation.Interval = new TimeSpan(0, 0, 2);
            // The animation popup is initialized asynchronously the first time only. Later clicks
            // find it cached by Name and call Initialize on it again.
            ChangePopUp(new ViewModels.ChargeAnimationViewModel(), true, true);
            ChangePopUpVisibility(true);
            dispatcherTimerForAnimation.Start();

        }
        private void InitSettings(GeneralSettingsViewModel viewModel)
        {
            InitOpacity("Settings");
            IsHomePage = false;
            ChangeViewModel(viewModel);
        }

        public void DevicePreviewClick()
        {
            // The false argument is passed to the HomePageViewModel constructor. Like the user
            // page, only the first instance with this Name is kept by ChangeViewModel.
            var homePage = new HomePageViewModel(this, false);
            
            if(CanChangeView(() => InitDevicePreview(homePage)))
                InitDevicePreview(homePage);
        }

        private void InitDevicePreview(HomePageViewModel viewModel)
        {
            InitOpacity("DevicePreview");
            // This is the only Init method that sets IsHomePage to true.
            IsHomePage = true;
            ChangeViewModel(viewModel);
        }

        public void AnalysisClick()
        {
            var viewModel = _serviceProvider.GetRequiredService<DiagnoseViewModel>();
            // The tab index is set on the instance resolved from the container. It reaches the
            // displayed page only if that instance is the one ChangeViewModel already cached under
            // the same Name.
            viewModel.SelectedPage = 0;
            
            if(CanChangeView(() => InitAnalysis(viewModel)))
                InitAnalysis(viewModel);
        }

        /// <summary>
        /// Same as AnalysisClick but selects tab 1 instead of tab 0.
        /// </summary>
        public void AnalysisEventsClick()
        {
            var viewModel = _serviceProvider.GetRequiredService<DiagnoseViewModel>();
            viewModel.SelectedPage = 1;

            if (CanChangeView(() => InitAnalysis(viewModel)))
                InitAnalysis(viewModel);
        }
        private void InitAnalysis(DiagnoseViewModel viewModel)
        {
            InitOpacity("Analysis");
            IsHomePage = false;
            ChangeViewModel(viewModel);
        }
        
        public void MaintenanceClick()
        {
            var maintenancePage = _serviceProvider.GetRequiredService<SettingsMaintenanceViewModel>();
            
            if(CanChangeView(() => InitMaintenance(maintenancePage)))
                InitMaintenance(maintenancePage);
        }
        
        void CommandsClick()
        {
            var viewModel = _serviceProvider.GetRequiredService<GeneralCommandsViewModel>();
            
            if(CanChangeView(() => InitCommands(viewModel)))
                InitCommands(viewModel);
        }
        
        private void InitCommands(GeneralCommandsViewModel viewModel)
        {
            InitOpacity("Commands");
            IsHomePage = false;
            ChangeViewModel(viewModel);
        }
        
        private void InitMaintenance(SettingsMaintenanceViewModel viewModel)
        {
            InitOpacity("Maintenance");
            IsHomePage = false;
            ChangeViewModel(viewModel);
        }

        /// <summary>
        /// Skips InitOpacity and IsHomePage, so the highlighted button and the home flag keep
        /// whatever state the previous page left.
        /// </summary>
        public void ViewInformationClick()
        {
            var vm = _serviceProvider.GetRequiredService<InformationAboutOcrViewModel>();
            
            if(CanChangeView(() => ChangeViewModel(vm)))
                ChangeViewModel(vm);
        }


        /// <summary>
        /// Dims all nine buttons, then sets the named one to 1. Any name that matches no case,
        /// including "Change", leaves every button dimmed. Each setter raises PropertyChanged even
        /// when the value does not change.
        /// </summary>
        private void InitOpacity(string buttonName)
        {
            DevicePreviewBtnOpacity = 0.5;
            CommisionBtnOpacity = 0.5;
            TestingBtnOpacity = 0.5;
            AnalysisBtnOpacity = 0.5;
            SettingsBtnOpacity = 0.5;
            UserBtnOpacity = 0.5;
            HelpBtnOpacity = 0.5;
            CommandsBtnOpacity = 0.5;
            MaintenanceBtnOpacity = 0.5;
            switch (buttonName)
            {
                case "Commands":
                    CommandsBtnOpacity = 1;
                    break;
                case "DevicePreview":
                    DevicePreviewBtnOpacity = 1;
                    break;
                case "Commision":
                    CommisionBtnOpacity = 1;
                    break;
                case "Analysis":
                    AnalysisBtnOpacity = 1;
                    break;
                case "Settings":
                    SettingsBtnOpacity = 1;
                    break;
                case "User":
                    UserBtnOpacity = 1;
                    break;
                case "Help":
                    HelpBtnOpacity = 1;
                    break;
                case "Change":
                    break;
                case "Testing":
                    TestingBtnOpacity = 1;
                    break;
                case "Maintenance":
                    MaintenanceBtnOpacity = 1;
                    break;
                default:
                    break;
            }
        }

        public ICommand UserAccountCommand
        {
            get => _userAccountPage;
            set
            {
                _userAccountPage = value;
                OnPropertyChanged(nameof(UserAccountCommand));
            }
        }

        public ICommand MaintenanceCommand
        {
            get => _maintenanceCommand;
            set
            {
                _maintenanceCommand = value;
                OnPropertyChanged(nameof(MaintenanceCommand));
            }
        }

        public ICommand ChangeLanguageCommand
        {
            get => _changeLanguage;
            set
            {
                _changeLanguage = value;
                OnPropertyChanged(nameof(ChangeLanguageCommand));
            }
        }
 
        public ICommand CommissioningCommand
        {
            get => _commissioningCommand;
            set
            {
                _commissioningCommand = value;
                OnPropertyChanged(nameof(CommissioningCommand));
            }
        }

        public ICommand TestingCommand
        {
            get => _testingCommand;
            set
            {
                _testingCommand = value;
                OnPropertyChanged(nameof(TestingCommand));
            }
        }
        public ICommand DevicePreviewCommand
        {
            get => _devicePreviewCommand;
            set
            {
                _devicePreviewCommand = value;
                OnPropertyChanged(nameof(DevicePreviewCommand));
            }
        }
        public ICommand AnalysisCommand
        {
            get => _analysisCommand;
            set
            {
                _analysisCommand = value;
                OnPropertyChanged(nameof(AnalysisCommand));
            }
        }
        public ICommand CommandsCommand
        {
            get => _commandsCommand;
            set
            {
                _commandsCommand = value;
                OnPropertyChanged(nameof(CommandsCommand));
            }
        }
        public ICommand SettingsCommand
        {
            get => _settingsCommand;
            set
            {
                _settingsCommand = value;
                OnPropertyChanged(nameof(SettingsCommand));
            }
        }
        public ICommand HelpCommand
        {
            get => _helpCommand;
            set
            {
                _helpCommand = value;
                OnPropertyChanged(nameof(HelpCommand));
            }
        }
        public ICommand StayConnectedCommand
        {
            get => _stayConnectedCommand;
            set
            {
                _stayConnectedCommand = value;
                OnPropertyChanged(nameof(StayConnectedCommand));
            }
        }
        public ICommand LogoutPopUpCommand
        {
            get => _logoutPopUpCommand;
            set
            {
                _logoutPopUpCommand = value;
                OnPropertyChanged(nameof(LogoutPopUpCommand));
            }
        }
        
        /// <summary>
        /// Raises PropertyChanged only when the reference changes. ChangeViewModel sets it to null
        /// first so bindings refresh even when the same page is selected again.
        /// </summary>
        public IPageViewModel CurrentPageViewModel
        {
            get => _currentPageViewModel;
            set
            {
                if (_currentPageViewModel != value)
                {
                    _currentPageViewModel = value;
                    OnPropertyChanged(nameof(CurrentPageViewModel));
                }
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        public override string Name => "LocationsViewModel";
        /// <summary>
        /// Name and Title are fixed strings that override the base class members.
        /// </summary>
        public override string Title => "Nomenclatorul de Locatii ";

        /// <summary>
        ///     Collects all the page's viewmodels.
        /// </summary>
        public List<IPageViewModel> PageViewModels
        {
            // Created on first read, so callers never see null.
            get
            {
                if (_pageViewModels == null)
                {
                    _pageViewModels = new List<IPageViewModel>();
                }

                return _pageViewModels;
            }
        }

        /// <summary>
        /// Uses the same inequality check as CurrentPageViewModel, and ChangePopUp uses the same
        /// null-then-set step.
        /// </summary>
        public IPageViewModel CurrentPopUp
        {
            get => _currentPopUp;
            set
            {
                if (_currentPopUp != value)
                {
                    _currentPopUp = value;
                    OnPropertyChanged(nameof(CurrentPopUp));
                }
            }
        }

        /// <summary>
        ///     Collects all the popup viewmodels.
        /// </summary>
        public List<IPageViewModel> PopUpList
        {
            get
            {
                if (_popUpList == null)
                {
                    _popUpList = new List<IPageViewModel>();
                }

                return _popUpList;
            }
        }

        /// <summary>
        /// Returns true when no page is shown yet, for example on the first navigation, or when the
        /// current page's ShowExitConfirmation returns false. A true result from
        /// ShowExitConfirmation means the page now holds initView, so the caller must not switch
        /// now.
        /// </summary>
        private bool CanChangeView(Action initView)
        {
            if (CurrentPageViewModel != null &&
                CurrentPageViewModel.ShowExitConfirmation(initView))
                return false;
            return true;
        }

        /// <summary>
        ///     Initializes and selects the view according to the given viewmodel.
        /// </summary>
        /// <param name="viewModel">IPageViewModel = ViewModel with type set as the page's viewmodel type</param>
        /// <param name="initializeViewModel">Tells if viewmodel should be initialized or not</param>
        public void ChangeViewModel(IPageViewModel viewModel,
                                       bool initializeViewModel = true)
        {
            // The passed instance is cached and initialized only on the first visit for its Name.
            // InitializeAsync is started without being awaited. On later visits the argument
            // serves only as a lookup key.
            if (PageViewModels.FirstOrDefault(vm => vm.Name == viewModel.Name) == null)
            {
                PageViewModels.Add(viewModel);

                if (initializeViewModel)
                {
                    viewModel.InitializeAsync();
                }
            }

            // OnExit runs before the switch. When the same page is selected again, it gets OnExit
            // followed by Awake.
            if (CurrentPageViewModel != null)
            {
                CurrentPageViewModel.OnExit();
            }

            // Clearing first makes the setter see two changes, so the view rebinds even if the
            // cached page is the same object as before.
            CurrentPageViewModel = null;
            // This takes the cached instance, which can be a different object from the argument
            // when one with the same Name was stored earlier.
            CurrentPageViewModel = PageViewModels.FirstOrDefault(vm => vm.Name == viewModel.Name);
            if (CurrentPageViewModel != null)
            {
                CurrentPageViewModel.Awake();
            }

            OnPropertyChanged("CloseVisibility");
        }

        /// <summary>
        ///     Initializes and selects the PopUp according to the given viewmodel.
        /// </summary>
        /// <param name="popUp">IPageViewModel = ViewModel with type set as the page's viewmodel type</param>
        /// <param name="initializeViewModel">Should the popup viewmodel be initialized ?</param>
        /// <param name="useAsyncInitialization">If the viewmodel is initialized via InitializeAsync should we await the initialization ?</param>
        public IPageViewModel ChangePopUp(IPageViewModel popUp,
                                          bool initializeViewModel = true,
                                          bool useAsyncInitialization = true)
        {
            // True only when this call just initialized the popup. That lets the check after the
            // lookup skip a second Initialize.
            var isAlreadyInitialized = false;
            if (PopUpList.FirstOrDefault(vm => vm.Name == popUp.Name) == null)
            {
                PopUpList.Add(popUp);

                if (initializeViewModel)
                {
                    isAlreadyInitialized = true;
                    if (useAsyncInitialization)
                    {
                        // The InitializeAsync call is started but not awaited, whatever
                        // useAsyncInitialization is set to.
                        popUp.InitializeAsync();
                    }
                    else
                    {
                        popUp.Initialize();
                    }
                }
            }

            // The null assignment works the same way as in ChangeViewModel and forces a
            // PropertyChanged even when the same popup is reselected.
            CurrentPopUp = null;
            CurrentPopUp = PopUpList.FirstOrDefault(vm => vm.Name == popUp.Name);

            // Three cases follow. A new popup with initializeViewModel true is initialized once,
            // inside the block above. A new popup with false is initialized synchronously here. A
            // popup already in the list is initialized again here on every show.
            if (CurrentPopUp != null && !isAlreadyInitialized)
            {
                CurrentPopUp.Initialize();
            }

            OnPropertyChanged("CloseVisibility");

            // Returns the cached instance, which may not be the argument.
            return CurrentPopUp;
        }

        /// <summary>
        /// Left empty; startup work for this view model is done in Awake.
        /// </summary>
        public override void Initialize()
        {
          
        }

        /// <summary>
        /// Checks the connection once, synchronously on the UI thread, so the state is correct
        /// before the first tick 2 seconds later. Unlike ReloadData, it reads the serial number and
        /// product code whenever the device is connected, not only when the state changes. If Awake
        /// runs again, InitDispatcher replaces the timer field with a new timer.
        /// </summary>
        public override void Awake()
        {
            InitDispatcher();
            var result = _deviceHandler.IsConnected();
            IsDeviceConnected = result;
            ConstantsProperties.HasConnected = result;

            if (IsDeviceConnected)
            {
                _deviceHandler.ReadSerialNumber();
                _deviceHandler.ReadProductCodeId();
            }
            _dispatcherTimer.Start();
        }
        
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsHomePage
        {
            get => _isHomePage;
            set
            {
                _isHomePage = value;
                OnPropertyChanged("IsHomePage");
            }
        }
        
        public double DevicePreviewBtnOpacity
        {
            get => _devicePreviewBtnOpacity;
            set
            {
                _devicePreviewBtnOpacity = value;
                OnPropertyChanged("DevicePreviewBtnOpacity");
            }
        }

        public double CommisionBtnOpacity
        {
            get => _commisionBtnOpacity;
            set
            {
                _commisionBtnOpacity = value;
                OnPropertyChanged("CommisionBtnOpacity");
            }
        }

        public double AnalysisBtnOpacity
        {
            get => _analysisBtnOpacity;
            set
            {
                _analysisBtnOpacity = value;
                OnPropertyChanged("AnalysisBtnOpacity");
            }
        }

        public double SettingsBtnOpacity
        {
            get => _settingsBtnOpacity;
            set
            {
                _settingsBtnOpacity = value;
                OnPropertyChanged("SettingsBtnOpacity");
            }
        }

        public double CommandsBtnOpacity
        {
            get => _commandsBtnOpacity;
            set
            {
                _commandsBtnOpacity = value;
                OnPropertyChanged("CommandsBtnOpacity");
            }
        }

        public double TestingBtnOpacity
        {
            get => _testingBtnOpacity;
            set
            {
                _testingBtnOpacity = value;
                OnPropertyChanged("TestingBtnOpacity");
            }
        }

        public double HelpBtnOpacity
        {
            get => _helpBtnOpacity;
            set
            {
                _helpBtnOpacity = value;
                OnPropertyChanged("HelpBtnOpacity");
            }
        }

        public double UserBtnOpacity
        {
            get => _userBtnOpacity;
            set
            {
                _userBtnOpacity = value;
                OnPropertyChanged("UserBtnOpacity");
            }
        }
        
        public double MaintenanceBtnOpacity
        {
            get => _maintenanceBtnOpacity;
            set
            {
                _maintenanceBtnOpacity = value;
                OnPropertyChanged("MaintenanceBtnOpacity");
            }
        }

        public bool LogOutPopUpVisibility
        {
            get { return _logOutPopUpVisibility; }
            set
            {
                _logOutPopUpVisibility = value;
                OnPropertyChanged("LogOutPopUpVisibility");
            }
        }

        public bool PopUpVisibility
        {
            get { return _popUpVisibility; }
            set
            {
                _popUpVisibility = value;
                OnPropertyChanged("PopUpVisibility");
            }
        }

        /// <summary>
        /// A null argument toggles the popup, for example from visible to hidden. A value sets the
        /// visibility directly.
        /// </summary>
        public void ChangePopUpVisibility(bool? status = null)
        {
            if (status == null)
            {
                if (PopUpVisibility == true) PopUpVisibility = false;
                else PopUpVisibility = true;
            }
            else
            {
                PopUpVisibility = (bool)status;
            }
        }
        
        /// <summary>
        /// Only hides the logout popup and leaves polling and the device connection as they are.
        /// </summary>
        public void StayConnectedClick()
        {
            LogOutPopUpVisibility = false;
        }
        
        /// <summary>
        /// Order matters here. The timer stops first so no new poll starts against the device being
        /// disconnected. The static provider is rebuilt before the login view model and login view
        /// are resolved, so both come from the new container. RaiseCloseRequest comes last, after
        /// the login window is shown.
        /// </summary>
        public void LogoutPopUpClick()
        {
            _dispatcherTimer?.Stop();
            _deviceHandler.Disconnect();
            DependencyInjection.ServiceProvider = DependencyInjection.ServiceCollection().BuildServiceProvider();
            UpdateSoftwareOption.SetUpdateSoftwareOption(false);
            DependencyInjection.ServiceProvider.GetRequiredService<LoginViewModel>().ResetBrarorenUserData();
            DependencyInjection.ServiceProvider.GetRequiredService<LoginView>().Show();
        
            RaiseCloseRequest();
        }

        /// <summary>
        /// Left empty; this view model does nothing when it is left.
        /// </summary>
        public override void OnExit()
        {
        }
    }
}
