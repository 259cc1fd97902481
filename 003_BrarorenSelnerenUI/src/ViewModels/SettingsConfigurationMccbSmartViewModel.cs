/*
 * Backs a configuration page for a connected breaker with three editable groups of settings:
 * remote access, measurement and an optional alarm module. Init asks the device handler to read
 * each group, takes a product snapshot and builds observable setting lists whose items are
 * watched, so each edit rebuilds SettingsChanged, which drives the save banner. Saving opens a
 * warning pop-up whose confirm callback sends the edited values per group, reloads from the device
 * and shows a verification pop-up listing values that did not stick. Erase and reset buttons go
 * through a confirmation pop-up while edits are pending. A one-second timer compares the device
 * clock with the PC clock and offers a sync that writes seconds since 2000-01-01.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Page view model that overrides Awake and Initialize to reload device data and start the
    /// clock timer, and OnExit to stop it.
    /// </summary>
    public class SettingsConfigurationMccbSmartViewModel : ConfigurationBaseViewModel
    {

        #region Member

        /// <summary>
        /// Resolved from the static service provider in the constructor; performs every device read
        /// and write on this page, and Init calls its read methods before taking the product
        /// snapshot.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        private readonly ITextProvider _textProvider;
        /// <summary>
        /// Used for every pop-up: ChangePopUp installs a pop-up view model, and
        /// ChangePopUpVisibility is called afterwards as a separate step.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaced by a new collection on each Init; Save relies on this to compare the items it
        /// sent with the ones read back.
        /// </summary>
        private ObservableCollection<ConfigurationDeviceSetting> _remoteAccesslSettingList;

        private ObservableCollection<ConfigurationDeviceSetting> _measurementSettingList;

        private ObservableCollection<ConfigurationDeviceSetting> _oacModuleSettingList;

        /// <summary>
        /// Product snapshot taken in Init after the group reads; the list builders and Save's
        /// on-demand fallbacks read from it.
        /// </summary>
        private ProductDto _connectedDevice;
        private List<string> _onOffOptions;
        private List<string> _phaseSeqOptions;
        private List<string> _calcConventionOptions;
        private List<string> _onDemandModeComboboxOptions;
        private List<string> _signConventionOptions;
        private List<string> _signalSourceOptions;
        private List<string> _contactBehaviorOptions;
        private ICommand _editDateCommand;
        private ICommand _eraseCommand;
        private DateTime _timestampUser;
        private DateTime _pcTime;
        /// <summary>
        /// Epoch for device time values: CompareTheDates adds device seconds to it and SyncNowClick
        /// subtracts it from PCTime, so 86400 seconds means 2000-01-02 00:00:00.
        /// </summary>
        private DateTime _origin;
        /// <summary>
        /// One-second timer created by InitDispatcher that reruns CompareTheDates; Awake and
        /// Initialize start it and OnExit stops it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        /// <summary>
        /// True while SettingsChanged holds entries; it also decides whether the erase and reset
        /// actions first go through a confirmation pop-up.
        /// </summary>
        private bool _isSaveBannerVisible;
        private bool _inSyncTextVisibility;
        private ICommand _resetMinMaxMetersCommand;
        private ICommand _resetOfCounterCommand;
        private ICommand _factoryResetCommand;
        private ICommand _syncNowCommand;
        private string _inSyncDateTime;

        private string _warningMessage;
        private bool _syncNowButtonVisibility;
        #endregion Member

        #region Properties    

        /// <summary>
        /// One entry per pending edit, matched on the integer value of Setting together with
        /// SettingType; ConfigurationSettingChangeAction rebuilds it from the three lists after
        /// each property change of a watched item.
        /// </summary>
        public IList<SettingsConfigurationChangedEntry> SettingsChanged { get; } = new ObservableCollection<SettingsConfigurationChangedEntry>();

        public ICommand CancelSaveChangesCommand { get; }

        public ICommand DecreaseValueCommand { get; set; }

        public ICommand EditDateCommand
        {
            get { return _editDateCommand; }
            set
            {
                _editDateCommand = value;
                OnPropertyChanged(nameof(EditDateCommand));
            }
        }

        public ICommand EraseCommand
        {
            get { return _eraseCommand; }
            set
            {
                _eraseCommand = value;
                OnPropertyChanged(nameof(EraseCommand));
            }
        }

        public ICommand FactoryResetCommand
        {
            get { return _factoryResetCommand; }
            set
            {
                _factoryResetCommand = value;
                OnPropertyChanged(nameof(FactoryResetCommand));
            }
        }

        public ICommand IncreaseValueCommand { get; set; }

        public ICommand ResetMinMaxMetersCommand
        {
            get { return _resetMinMaxMetersCommand; }
            set
            {
                _resetMinMaxMetersCommand = value;
                OnPropertyChanged(nameof(ResetMinMaxMetersCommand));
            }
        }

        public ICommand ResetOfCounterCommand
        {
            get { return _resetOfCounterCommand; }
            set
            {
                _resetOfCounterCommand = value;
                OnPropertyChanged(nameof(ResetOfCounterCommand));
            }
        }

        public ICommand SaveChangesCommand { get; }

        public ICommand SyncNowCommand
        {
            get { return _syncNowCommand; }
            set
            {
                _syncNowCommand = value;
                OnPropertyChanged(nameof(SyncNowCommand));
            }
        }

        public List<string> CalcConventionOptions
        {
            get { return _calcConventionOptions; }
            set
            {
                _calcConventionOptions = value;
                OnPropertyChanged(nameof(CalcConventionOptions));
            }
        }

        public List<string> ContactBehaviorOptions
        {
            get { return _contactBehaviorOptions; }
            set
            {
                _contactBehaviorOptions = value;
                OnPropertyChanged(nameof(ContactBehaviorOptions));
            }
        }

        /// <summary>
        /// Holds the PC time text when the clocks agree or a sync is started; CompareTheDates
        /// rewrites it every second while in sync.
        /// </summary>
        public string InSyncDateTime
        {
            get { return _inSyncDateTime; }
            set
            {
                _inSyncDateTime = value;
                OnPropertyChanged(nameof(InSyncDateTime));
            }
        }

        public bool InSyncTextVisibility
        {
            get { return _inSyncTextVisibility; }
            set
            {
                _inSyncTextVisibility = value;
                OnPropertyChanged(nameof(InSyncTextVisibility));
            }
        }

        public bool IsSaveBannerVisible
        {
            get { return _isSaveBannerVisible; }
            set
            {
                _isSaveBannerVisible = value;
                OnPropertyChanged(nameof(IsSaveBannerVisible));
            }
        }


        public ObservableCollection<ConfigurationDeviceSetting> MeasurementSettingList
        {
            get { return _measurementSettingList; }
            set
            {
                _measurementSettingList = value;
                OnPropertyChanged(nameof(MeasurementSettingList));
            }
        }

        /// <summary>
        /// Name and Title both return the class name; Title also prefixes this page's log messages.
        /// </summary>
        public override string Name
        {
            get { return nameof(SettingsConfigurationMccbSmartViewModel); }
        }

        public ObservableCollection<ConfigurationDeviceSetting> OacModuleSettingList
        {
            get { return _oacModuleSettingList; }
            set
            {
                _oacModuleSettingList = value;
                OnPropertyChanged(nameof(OacModuleSettingList));
            }
        }

        public List<string> OnDemandModeComboboxOptions
        {
            get { return _onDemandModeComboboxOptions; }
            set
            {
                _onDemandModeComboboxOptions = value;
                OnPropertyChanged(nameof(OnDemandModeComboboxOptions));
            }
        }

        public List<string> OnOffOptions
        {
            get { return _onOffOptions; }
            set
            {
                _onOffOptions = value;
                OnPropertyChanged(nameof(OnOffOptions));
            }
        }
        /// <summary>
        /// PC clock sampled by CompareTheDates on each tick; SyncNowClick sends this sample, not a
        /// fresh DateTime.Now, so it can be up to about one timer interval old.
        /// </summary>
        public DateTime PCTime
        {
            get { return _pcTime; }
            set
            {
                _pcTime = value;
                OnPropertyChanged(nameof(PCTime));
            }
        }

        public List<string> PhaseSeqOptions
        {
            get { return _phaseSeqOptions; }
            set
            {
                _phaseSeqOptions = value;
                OnPropertyChanged(nameof(PhaseSeqOptions));
            }
        }

        public ObservableCollection<ConfigurationDeviceSetting> RemoteAccesslSettingList
        {
            get { return _remoteAccesslSettingList; }
            set
            {
                _remoteAccesslSettingList = value;
                OnPropertyChanged(nameof(RemoteAccesslSettingList));
            }
        }

        public List<string> SignConventionOptions
        {
            get { return _signConventionOptions; }
            set
            {
                _signConventionOptions = value;
                OnPropertyChanged(nameof(SignConventionOptions));
            }
        }

        public List<string> SignalSourceOptions
        {
            get { return _signalSourceOptions; }
            set
            {
                _signalSourceOptions = value;
                OnPropertyChanged(nameof(SignalSourceOptions));
            }
        }

        public bool SyncNowButtonVisibility
        {
            get { return _syncNowButtonVisibility; }
            set
            {
                _syncNowButtonVisibility = value;
                OnPropertyChanged(nameof(SyncNowButtonVisibility));
            }
        }

        /// <summary>
        /// Device clock, converted from seconds since _origin; EditDateClick passes it to the
        /// timestamp pop-up as its starting value.
        /// </summary>
        public DateTime TimestampUser
        {
            get { return _timestampUser; }
            set
            {
                _timestampUser = value;
                OnPropertyChanged(nameof(TimestampUser));
            }
        }

        public override string Title
        {
            get { return nameof(SettingsConfigurationMccbSmartViewModel); }
        }

        /// <summary>
        /// Only rewritten while the clocks are out of sync, so it keeps its last text once they
        /// agree again.
        /// </summary>
        public string WarningMessage
        {
            get { return _warningMessage; }
            set
            {
                _warningMessage = value;
                OnPropertyChanged(nameof(WarningMessage));
            }
        }
        #endregion Properties



        #region Constructor    
        /// <summary>
        /// Resolves the device handler and the main window view model, wires the commands, fills
        /// the option lists and then loads data. The order matters: Init reads _origin through
        /// CompareTheDates and OnOffOptions through TakeOppositeOnOffValue, so both must be set
        /// first. InitDispatcher runs last, so the timer is created here but not started.
        /// </summary>
        public SettingsConfigurationMccbSmartViewModel(ITextProvider textProvider)
        {
            _deviceHandler = DependencyInjection.ServiceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>();
            _textProvider = textProvider;

            EraseCommand = new RelayCommand(x => EraseClick());
            ResetMinMaxMetersCommand = new RelayCommand(x => ResetMinMaxMetersClick());
            ResetOfCounterCommand = new RelayCommand(x => ResetOfCounterClick());
            EditDateCommand = new RelayCommand(x => EditDateClick());
            SyncNowCommand = new RelayCommand(x => SyncNowClick());
            FactoryResetCommand = new RelayCommand(x => FactoryResetClick());
            IncreaseValueCommand = new RelayCommand(IncreaseValueClick);
            DecreaseValueCommand = new RelayCommand(DecreaseValueClick);
            SaveChangesCommand = new RelayCommand(SaveChangesEvent);
            CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent);


            // Must be set before Init, which converts device seconds relative to it.
            _origin = new DateTime(2000, 1, 1, 0, 0, 0);

            // Fixed order: index 0 is "OFF" and index 1 is "ON"; TakeOppositeOnOffValue indexes
            // into this list.
            OnOffOptions = new List<string>()
            {
                "OFF",
                "ON"
            };

            PhaseSeqOptions = new List<string>()
            {
                "1,2,3",
                "1,3,2"
            };

            CalcConventionOptions = new List<string>
            {
                "Arithmetic",
                "Vector"
            };

            OnDemandModeComboboxOptions = new List<string>
            {
                "Fixed window screen",
                "Sliding window",
                "Bus"
            };

            SignConventionOptions = new List<string>
            {
                "IEEE",
                "IEC"
            };
            SignalSourceOptions = new List<string>()
            {
                "None",
                "Over temperature",
                "Neutral monitoring disconnection",
                "Auto test failure",
                "Overload current",
                "Pre-Trip Alarm",
                "Custom alarm 1",
                "Custom alarm 2",
                "Custom alarm 3",
                "Custom alarm 4",
                "Custom alarm 5",
                "Custom alarm 6",
                "Custom alarm 7",
                "Custom alarm 8",
                "Custom alarm 9",
                "Custom alarm 10",
                "Custom alarm 11",
                "Custom alarm 12",
            };
            ContactBehaviorOptions = new List<string>()
            {
                "Auto reset",
                "Latching"
            };
            // Starts shown; CompareTheDates in Init hides the button again when the clocks agree
            // within two minutes.
            SyncNowButtonVisibility = true;
            Init();
            InitDispatcher();
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Reloads everything from the device. It triggers the three group reads, takes a fresh
        /// product snapshot, replaces the three lists with newly built ones and refreshes the clock
        /// comparison. The erase, reset, sync, edit-date and save flows use it as their completion
        /// step.
        /// </summary>
        public void Init()
        {
            _logger.Trace(Title + " call Init method");
            IsSaveBannerVisible = false;

            // These reads run before GetProduct below, which supplies the values the lists are
            // built from.
            _deviceHandler.ReadAllDataForSettingsConfigurationRemoteAccess();
            _deviceHandler.ReadAllDataForSettingsConfigurationMeasurementForMCCB();
            _deviceHandler.ReadAllDataForSettingsConfigurationOACModuleForMCCB();

            _connectedDevice = ConstantsProperties.GetProduct();

            // Each list is first set to an empty collection and then to the built one, so bound
            // views get two change notifications per list on every reload.
            RemoteAccesslSettingList = new ObservableCollection<ConfigurationDeviceSetting>();
            var t = InitRemoteAccessDefaultValues() ?? new ObservableCollection<ConfigurationDeviceSetting>();
            RemoteAccesslSettingList = t;

            MeasurementSettingList = new ObservableCollection<ConfigurationDeviceSetting>();
            var v = InitMeasurementDefaultValues() ?? new ObservableCollection<ConfigurationDeviceSetting>();
            MeasurementSettingList = v;

            OacModuleSettingList = new ObservableCollection<ConfigurationDeviceSetting>();
            var w = InitOACModuleDefaultValues() ?? new ObservableCollection<ConfigurationDeviceSetting>();
            OacModuleSettingList = w;


            // Runs after the lists are rebuilt and issues its own timestamp read before comparing
            // clocks.
            CompareTheDates();

        }


        /// <summary>
        /// Awake and Initialize both reload and start the clock timer; Initialize is also what the
        /// cancel command uses to drop edits by rebuilding the lists from the device.
        /// </summary>
        public override void Awake()
        {
            Init();
            dispatcherTimer.Start();
        }
        public override void Initialize()
        {
            Init();
            dispatcherTimer.Start();
        }
        /// <summary>
        /// Stops the per-second timestamp read and comparison until Awake or Initialize starts the
        /// timer again.
        /// </summary>
        public override void OnExit()
        {
            dispatcherTimer.Stop();

        }
        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }

        /// <summary>
        /// Rebuilds SettingsChanged one section at a time: it removes every entry belonging to that
        /// list's settings, then adds back those still marked IsValueEdited. An edit reverted to
        /// its saved value therefore drops out, and the banner shows only while any entry remains.
        /// The deferred Where queries are read after the clearing, which is harmless because they
        /// filter the setting list, not SettingsChanged.
        /// </summary>
        private void ConfigurationSettingChangeAction()
        {
            var settingsChangedInRemoteAccessSection = RemoteAccesslSettingList.Where(x => x.IsValueEdited);
            ClearSettingsChanged(RemoteAccesslSettingList);
            if (settingsChangedInRemoteAccessSection.Any())
            {
                AddSettingsChanged(settingsChangedInRemoteAccessSection);
            }

            var settingsChangedInMeasurementSection = MeasurementSettingList.Where(x => x.IsValueEdited);
            ClearSettingsChanged(MeasurementSettingList);
            if (settingsChangedInMeasurementSection.Any())
            {
                AddSettingsChanged(settingsChangedInMeasurementSection);
            }

            var settingsChangedInOACModuleSection = OacModuleSettingList.Where(x => x.IsValueEdited);
            ClearSettingsChanged(OacModuleSettingList);
            if (settingsChangedInOACModuleSection.Any())
            {
                AddSettingsChanged(settingsChangedInOACModuleSection);
            }

            IsSaveBannerVisible = SettingsChanged.Any();
        }

        /// <summary>
        /// Removes at most one entry per given setting, matched on the integer of Setting and on
        /// SettingType; settings with no entry are skipped. A setting whose Setting is null throws
        /// InvalidOperationException from .Value.
        /// </summary>
        private void ClearSettingsChanged(IEnumerable<ConfigurationDeviceSetting> settingsToClear)
        {
            var listOfSettingsToClear = settingsToClear.ToList();
            foreach (var setting in listOfSettingsToClear)
            {
                var settingToRevoke = SettingsChanged.FirstOrDefault(entry => ((int)entry.Setting == (int)setting.Setting.Value) && entry.SettingType == setting.SettingType);
                if (settingToRevoke != null)
                {
                    SettingsChanged.Remove(settingToRevoke);
                }
            }
        }

        /// <summary>
        /// Upserts entries with the same match key as ClearSettingsChanged. An existing entry takes
        /// the new ActualValue, or is removed when that value is null; otherwise a new entry is
        /// added. An entry is only added when none matches, so Single never sees two matches from
        /// this method. Example: PhaseSequence edited to "1,3,2" adds an entry, and a later edit to
        /// "1,2,3" while still marked edited updates that same entry.
        /// </summary>
        private void AddSettingsChanged(IEnumerable<ConfigurationDeviceSetting> settingsChanged)
        {
            var listOfSettingsChanged = settingsChanged.ToList();

            foreach (var setting in listOfSettingsChanged)
            {
                if (SettingsChanged.Any(entry => ((int)entry.Setting == (int)setting.Setting.Value) && entry.SettingType == setting.SettingType))
                {
                    var editedSetting = SettingsChanged.Single(entry => ((int)entry.Setting == (int)setting.Setting.Value) && entry.SettingType == setting.SettingType);
                    if (setting.ActualValue == null)
                    {
                        SettingsChanged.Remove(editedSetting);
                    }
                    else
                    {
                        editedSetting.ActualValue = setting.ActualValue;
                    }
                }
                else
                {
                    SettingsChanged.Add(new SettingsConfigurationChangedEntry
                    {
                        ActualValue = setting.ActualValue,
                        Setting = setting.Setting,
                        SettingType = setting.SettingType,
                    });
                }
            }
        }
        /// <summary>
        /// While edits are pending, shows the shared confirmation pop-up set to the erase option
        /// with Init as its callback. Otherwise it opens the erase-history pop-up directly, with
        /// Init as its finish action and with its error, trip, custom alarm, diagnostics,
        /// operations, settings and product test sections hidden. Either way, the pop-up visibility
        /// is changed afterwards.
        /// </summary>
        private void EraseClick()
        {
            if (IsSaveBannerVisible)
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init), true, true) as ConfigurationEraseAndResetCommandConfirmationPopUp;
                popUp.SetButtonOption(ConfigurationResetAndEraseOption.EraseEventsHistory);
            }
            else
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true, false) as EraseEventsHistoryViewModel;
                popUp.SetEraseFinishedActionForConfigurationPage(Init);
                popUp.IsErrorsVisible = false;
                popUp.IsTripsVisible = false;
                popUp.IsCustomAlarmOptionVisible = false;
                popUp.IsDiagnosticsVisible = false;
                popUp.IsOperationsVisible = false;
                popUp.IsSettingsVisible = false;
                popUp.IsProductTestsVisible = false;

            }
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Same two-way pattern as EraseClick, for resetting the min/max meters; Init is the
        /// completion callback in both branches.
        /// </summary>
        private void ResetMinMaxMetersClick()
        {
            if (IsSaveBannerVisible)
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init), true, true) as ConfigurationEraseAndResetCommandConfirmationPopUp;
                popUp.SetButtonOption(ConfigurationResetAndEraseOption.ResetOfMinMaxMeters);
            }
            else
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new ResetOfMinMaxMetersViewModel(), true, true) as ResetOfMinMaxMetersViewModel;
                popUp.SetResetFinishedAction(Init);
            }

            _mainWindowViewModel.ChangePopUpVisibility();
        }
        /// <summary>
        /// Same pattern for the counter reset; the counter pop-up also gets SetDeviceType before
        /// its finish action is set.
        /// </summary>
        private void ResetOfCounterClick()
        {
            if (IsSaveBannerVisible)
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init), true, true) as ConfigurationEraseAndResetCommandConfirmationPopUp;
                popUp.SetButtonOption(ConfigurationResetAndEraseOption.ResetOfCounter);
            }
            else
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new ResetOfCounterViewModel(), true, true) as ResetOfCounterViewModel;
                popUp.SetDeviceType();
                popUp.SetResetFinishedAction(Init);
            }

            _mainWindowViewModel.ChangePopUpVisibility();
        }
        /// <summary>
        /// Same pattern for the factory reset, with Init reloading the page once the reset pop-up
        /// reports it has finished.
        /// </summary>
        private void FactoryResetClick()
        {
            if (IsSaveBannerVisible)
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init), true, true) as ConfigurationEraseAndResetCommandConfirmationPopUp;
                popUp.SetButtonOption(ConfigurationResetAndEraseOption.FactoryReset);
            }
            else
            {
                var popUp = _mainWindowViewModel.ChangePopUp(new FactoryResetViewModel(), true, true) as FactoryResetViewModel;
                popUp.SetResetFinishedAction(Init);
            }

            _mainWindowViewModel.ChangePopUpVisibility();
        }
        /// <summary>
        /// Opens the timestamp editor seeded with the current device time. Init runs right after
        /// the pop-up is set up, before the user can act in it, and the timer refreshes the page's
        /// clock status every second after that.
        /// </summary>
        private void EditDateClick()
        {
            var popUp = _mainWindowViewModel.ChangePopUp(new ChangeTimestampUserValueViewModel(_textProvider), true, true) as ChangeTimestampUserValueViewModel;
            popUp.SetTimestampUser(TimestampUser);
            Init();
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        /// <summary>
        /// Shows the synchronisation pop-up and starts a five-second timer that changes the pop-up
        /// visibility again and reloads the page. It then sends PCTime to the device as whole
        /// seconds since _origin.
        /// </summary>
        private void SyncNowClick()
        {
            // A separate one-shot timer: its Tick handler stops it first, so it fires exactly
            // once.
            var dispatcherTimerForAnimation = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimerForAnimation.Tick += new EventHandler((s, e) =>
            {
                dispatcherTimerForAnimation.Stop();
                _mainWindowViewModel.ChangePopUpVisibility();
                Init();
            });
            dispatcherTimerForAnimation.Interval = new TimeSpan(0, 0, 5);
            var popUp = _mainWindowViewModel.ChangePopUp(new SynchronisationViewModel(), true, true) as SynchronisationViewModel;
            popUp.IsConfigurationTab = true;
            _mainWindowViewModel.ChangePopUpVisibility();
            // Tick is raised on this same UI dispatcher, so it cannot run before this method
            // returns, and the device write below finishes before the reload.
            dispatcherTimerForAnimation.Start();

            // Example: PCTime 2000-01-01 01:00:30 gives a span of 3630 seconds.
            TimeSpan timestampToSend = PCTime - _origin;
            InSyncDateTime = DateTime.Now.ToString();
            // Convert.ToInt32 rounds fractional seconds to the nearest whole second, with halves
            // going to even, and throws OverflowException past Int32.MaxValue seconds, roughly 68
            // years after _origin.
            int time = Convert.ToInt32(timestampToSend.TotalSeconds);

            _deviceHandler.EditTimestampUser(time);
        }

        /// <summary>
        /// Reads the device timestamp, converts its seconds since _origin to a DateTime and
        /// compares it with the PC clock. A difference within two minutes either way counts as in
        /// sync: the sync text shows the current time and the button is hidden. Otherwise the
        /// button shows and WarningMessage is built from the OutSync resource. Example: PC 10:00:00
        /// against device 09:58:30 is 1.5 minutes (in sync); against device 10:02:01 it is about
        /// -2.02 minutes (out of sync).
        /// </summary>
        private void CompareTheDates()
        {
            _deviceHandler.ReadTimestamp();
            ProductDto _product = ConstantsProperties.GetProduct();

            // The product's TimestampUser is taken as a count of seconds after _origin.
            TimestampUser = _origin.AddSeconds(Convert.ToDouble(_product.TimestampUser));
            PCTime = DateTime.Now;

            TimeSpan resultOfCompare = PCTime - TimestampUser;

            if (resultOfCompare.TotalMinutes <= 2 && resultOfCompare.TotalMinutes >= -2)
            {
                InSyncTextVisibility = true;
                InSyncDateTime = DateTime.Now.ToString();
                SyncNowButtonVisibility = false;

            }
            else
            {
                InSyncTextVisibility = false;
                SyncNowButtonVisibility = true;


                // FindResource throws if no OutSync resource is reachable; the resource text is
                // used as a format string with PCTime as its only argument.
                var stringLocalized = Application.Current.FindResource("OutSync").ToString();
                WarningMessage = string.Format(stringLocalized, PCTime);
            }
        }

        /// <summary>
        /// Creates the comparison timer without starting it. The handler added to the dispatcher's
        /// UnhandledException logs exceptions raised on that dispatcher but leaves Handled false,
        /// so they still continue as unhandled.
        /// </summary>
        private void InitDispatcher()
        {
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += Compare;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            dispatcherTimer.Dispatcher.UnhandledException += (sender, args) => _logger.Error(args.Exception);
        }

        private void Compare(object sender, EventArgs e)
        {
            CompareTheDates();
        }

        /// <summary>
        /// Builds the single remote access item. The CollectionChanged handler is attached before
        /// any Add, so ConfigurationItemsCollectionChanged subscribes to each item as it is added;
        /// attaching it afterwards would leave the items unwatched, and their edits would never
        /// reach SettingsChanged.
        /// </summary>
        private ObservableCollection<ConfigurationDeviceSetting> InitRemoteAccessDefaultValues()
        {
            var settingList = new ObservableCollection<ConfigurationDeviceSetting>();
            settingList.CollectionChanged += ConfigurationItemsCollectionChanged;

            // Actual and saved values start from the same device value, taken as its opposite
            // through TakeOppositeOnOffValue.
            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.ExternalWritingAuthorization,
                SettingType = SettingsConfigurationTypeEnum.Communication,
                ActualValue = TakeOppositeOnOffValue(_connectedDevice.ExternalWritingAuthorization),
                SavedValue = TakeOppositeOnOffValue(_connectedDevice.ExternalWritingAuthorization),

            });
            return settingList;
        }
        /// <summary>
        /// Returns "ON" only for an exact, case-sensitive "OFF"; any other input, including "ON",
        /// null or "off", yields "OFF".
        /// </summary>
        private string TakeOppositeOnOffValue(string initialValue)
        {
            var result = "";
            if (initialValue == OnOffOptions[0])
            {
                result = OnOffOptions[1];
            }
            else 
            {
                result = OnOffOptions[0];
            }
            return result;
        }

        /// <summary>
        /// Builds six measurement items. Enum-backed device values become display strings through
        /// their converters, and topology is used as read. The demand duration is turned into text
        /// and carries the 5 to 60 minute range with step 1 that IncreaseValueClick and
        /// DecreaseValueClick enforce.
        /// </summary>
        private ObservableCollection<ConfigurationDeviceSetting> InitMeasurementDefaultValues()
        {
            var settingList = new ObservableCollection<ConfigurationDeviceSetting>();
            settingList.CollectionChanged += ConfigurationItemsCollectionChanged;
            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.Topology,
                SettingType = SettingsConfigurationTypeEnum.Measurement,
                ActualValue = _connectedDevice.Topoligy,
                SavedValue = _connectedDevice.Topoligy,

            });
            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.PhaseSequence,
                SettingType = SettingsConfigurationTypeEnum.Measurement,
                ActualValue = PhaseSequenceConverter.ConvertToString(_connectedDevice.PhaseSequence),
                SavedValue = PhaseSequenceConverter.ConvertToString(_connectedDevice.PhaseSequence),

            });
            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.CalculationConvention,
                SettingType = SettingsConfigurationTypeEnum.Measurement,
                ActualValue = CalculationConventionConverter.ConvertToString(_connectedDevice.CalculationConvention),
                SavedValue = CalculationConventionConverter.ConvertToString(_connectedDevice.CalculationConvention),

            });

            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.OnDemandDuration,
                SettingType = SettingsConfigurationTypeEnum.Measurement,
                ActualValue = _connectedDevice.DemandIntervalDuration.ToString(),
                SavedValue = _connectedDevice.DemandIntervalDuration.ToString(),
                Unit = "min",
                Minimun = 5,
                Maximum = 60,
                Step = 1,
            });

            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.OnDemandMode,
                SettingType = SettingsConfigurationTypeEnum.Measurement,
                ActualValue = DemandIntervalModeConverter.ConvertToString(_connectedDevice.DemandIntervalMode),
                SavedValue = DemandIntervalModeConverter.ConvertToString(_connectedDevice.DemandIntervalMode),
            });

            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.PowerFactorSign,
                SettingType = SettingsConfigurationTypeEnum.Measurement,
                ActualValue = PowerFactorSignConverter.ConvertToString(_connectedDevice.PowerFactorSign),
                SavedValue = PowerFactorSignConverter.ConvertToString(_connectedDevice.PowerFactorSign),

            });
            return settingList;
        }

        /// <summary>
        /// Builds the two alarm module items from the product as read, in the same
        /// watched-collection pattern.
        /// </summary>
        private ObservableCollection<ConfigurationDeviceSetting> InitOACModuleDefaultValues()
        {
            var settingList = new ObservableCollection<ConfigurationDeviceSetting>();
            settingList.CollectionChanged += ConfigurationItemsCollectionChanged;
            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.OptionalAlarmAssignment,
                SettingType = SettingsConfigurationTypeEnum.Oac,
                ActualValue = _connectedDevice.OptionalAlarmAssignment,
                SavedValue = _connectedDevice.OptionalAlarmAssignment
            });
            settingList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.OptionalAlarmMode,
                SettingType = SettingsConfigurationTypeEnum.Oac,
                ActualValue = _connectedDevice.OptionalAlarmMode,
                SavedValue = _connectedDevice.OptionalAlarmMode

            });

            return settingList;
        }

        /// <summary>
        /// Collects the edited items of each section into key/value lists named for the device
        /// handler and sends each non-empty list. It then reloads with Init and checks which sent
        /// values the device did not take. savesSettingList keeps the edited item objects
        /// themselves, which still hold the sent values after Init has replaced the lists with
        /// freshly read ones.
        /// </summary>
        public void Save()
        {
            var dataToSetEX = new List<KeyValuePair<string, object>>();
            var dataToSetMeasurement = new List<KeyValuePair<string, object>>();
            var dataToSetOACModule = new List<KeyValuePair<string, object>>();
            var settingList = RemoteAccesslSettingList.Where(x => x.IsValueEdited);
            var savesSettingList = new List<ConfigurationDeviceSetting>();
            savesSettingList.AddRange(settingList);
            foreach (var e in settingList)
            {
                if (e.Setting.Value == ConfigurationDeviceSettingEnum.ExternalWritingAuthorization)
                {
                    // The displayed text is sent as 1 for exactly "ON" and as 0 for anything else.
                    dataToSetEX.Add(new KeyValuePair<string, object>("External Writing Authorization", e.ActualValue == "ON" ? 1 : 0));
                }
            }

            settingList = MeasurementSettingList.Where(x => x.IsValueEdited);
            savesSettingList.AddRange(settingList);
            foreach (var i in settingList)
            {
                if (i.Setting.Value == ConfigurationDeviceSettingEnum.Topology)
                {
                    dataToSetMeasurement.Add(new KeyValuePair<string, object>("Topology", i.ActualValue));
                }

                if (i.Setting.Value == ConfigurationDeviceSettingEnum.PhaseSequence)
                {
                    dataToSetMeasurement.Add(new KeyValuePair<string, object>("PHASE SEQ", i.ActualValue));
                }

                if (i.Setting.Value == ConfigurationDeviceSettingEnum.CalculationConvention)
                {
                    dataToSetMeasurement.Add(new KeyValuePair<string, object>("CALC CONVENTION", i.ActualValue));
                }

                // Duration and mode are always sent together. Whichever of the two is met first
                // adds both keys, taking the other edited item when there is one and otherwise the
                // device's current value; the key check keeps the second one from adding a
                // duplicate pair. Example: with only the mode edited to "Bus" and a device
                // duration of 15, duration 15 and mode "Bus" are sent.
                if (i.Setting.Value == ConfigurationDeviceSettingEnum.OnDemandDuration)
                {
                    if (!dataToSetMeasurement.Any(data => data.Key == "OnDemand duration"))
                    {
                        var regroupSetting = settingList.FirstOrDefault(e => e.Setting == ConfigurationDeviceSettingEnum.OnDemandMode);
                        if (regroupSetting != null)
                        {
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand duration", i.ActualValue));
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand mode", regroupSetting.ActualValue));
                        }
                        else
                        {
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand duration", i.ActualValue));
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand mode", DemandIntervalModeConverter.ConvertToString(_connectedDevice.DemandIntervalMode)));
                        }
                    }
                }

                if (i.Setting.Value == ConfigurationDeviceSettingEnum.OnDemandMode)
                {
                    if (!dataToSetMeasurement.Any(data => data.Key == "OnDemand mode"))
                    {
                        var regroupSetting = settingList.FirstOrDefault(e => e.Setting == ConfigurationDeviceSettingEnum.OnDemandDuration);
                        if (regroupSetting != null)
                        {
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand duration", regroupSetting.ActualValue));
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand mode", i.ActualValue));
                        }
                        else
                        {
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand duration", _connectedDevice.DemandIntervalDuration));
                            dataToSetMeasurement.Add(new KeyValuePair<string, object>("OnDemand mode", i.ActualValue));
                        }
                    }
                }

                if (i.Setting.Value == ConfigurationDeviceSettingEnum.PowerFactorSign)
                {
                    dataToSetMeasurement.Add(new KeyValuePair<string, object>("SIGN CONVENTION", i.ActualValue));
                }
            }
            settingList = OacModuleSettingList.Where(x => x.IsValueEdited);
            savesSettingList.AddRange(settingList);
            foreach (var g in settingList)
            {
                if (g.Setting.Value == ConfigurationDeviceSettingEnum.OptionalAlarmAssignment)
                {
                    dataToSetOACModule.Add(new KeyValuePair<string, object>("Optional Alarm Assignment", g.ActualValue));
                }
                if (g.Setting.Value == ConfigurationDeviceSettingEnum.OptionalAlarmMode)
                {
                    dataToSetOACModule.Add(new KeyValuePair<string, object>("Optional Alarm Mode", g.ActualValue));
                }
            }
            // Sent in the order remote access, measurement, alarm module; SendToBreaker skips
            // empty lists, so an untouched section is never written.
            SendToBreaker(dataToSetEX);
            SendToBreaker(dataToSetMeasurement);
            SendToBreaker(dataToSetOACModule);
            // Re-reads the device, so the lists below hold what it now reports.
            Init();
            var allSettings = RemoteAccesslSettingList.Concat(MeasurementSettingList.Concat(OacModuleSettingList));
            // A sent item counts as failed when the re-read item with the same Setting has a
            // different ActualValue or is missing; the match ignores SettingType. Example:
            // PhaseSequence sent as "1,3,2" but read back as "1,2,3" lands in the failed set.
            var a = savesSettingList.Where(d => d.ActualValue != allSettings.FirstOrDefault(s => s.Setting == d.Setting)?.ActualValue);
            var b = !a.Any();
            // The verification pop-up gets a success flag and, only on failure, the list of values
            // that did not stick.
            var popup = _mainWindowViewModel.ChangePopUp(new VerifySettingsViewModel(), true, true) as VerifySettingsViewModel;
            popup.SetSaveStatus(b, b ? null : GetEditedValues(a.ToList()));
        }

        /// <summary>
        /// Maps items still marked edited to text keys built from the enum names. For example,
        /// PhaseSequence in Measurement gives "ConfigurationDeviceSettingEnum_PhaseSequence" and
        /// "SettingsConfigurationTypeEnum_Measurement", and a null value becomes an empty string.
        /// </summary>
        private List<EditedSetting> GetEditedValues(IList<ConfigurationDeviceSetting> settings)
        {
            return settings.Where(a => a.IsValueEdited).Select(a => new EditedSetting
            {
                EditedValue = a.ActualValue ?? "",
                SettingEnum = $"ConfigurationDeviceSettingEnum_{a.Setting}",
                SettingTypeEnum = $"SettingsConfigurationTypeEnum_{a.SettingType}"
            }).ToList();
        }

        /// <summary>
        /// Makes one SetDataForProtectionSettings call per non-empty group; an exception from it
        /// propagates out of Save to SaveDeviceSettings.
        /// </summary>
        private void SendToBreaker(List<KeyValuePair<string, object>> dataToSet)
        {
            if (dataToSet.Any())
            {

                _deviceHandler.SetDataForProtectionSettings(dataToSet);
            }
        }

        /// <summary>
        /// Keeps subscriptions in step with the list contents: added items get the value-changed
        /// handler and removed items lose it. The foreach casts each item to
        /// INotifyPropertyChanged, so an item without that interface throws InvalidCastException.
        /// </summary>
        private void ConfigurationItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (System.ComponentModel.INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += ConfigurationSettingValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (System.ComponentModel.INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= ConfigurationSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on a setting, whatever its name, triggers a full rebuild of
        /// SettingsChanged; senders of other types are ignored.
        /// </summary>
        private void ConfigurationSettingValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is ConfigurationDeviceSetting))
            {
                return;
            }
            ConfigurationSettingChangeAction();
        }
        /// <summary>
        /// Drops the edits by reloading from the device through Initialize, which also calls Start
        /// on the clock timer.
        /// </summary>
        private void ChangesCanceledEvent(object obj)
        {
            Initialize();
        }

        /// <summary>
        /// Cancel callback of the save warning pop-up: it only changes the pop-up visibility, and
        /// the edits stay pending.
        /// </summary>
        private void CancelSave()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Does nothing when no edit is pending. Otherwise it installs the save warning pop-up with
        /// SaveDeviceSettings as the confirm callback and CancelSave as the cancel callback.
        /// </summary>
        private void SaveChangesEvent(object obj)
        {
            if (SettingsChanged.Any())
            {
                _mainWindowViewModel.ChangePopUp(new SaveSettingsConfigurationWarningMccbViewModel(SaveDeviceSettings, CancelSave), true, true);
                // If the pop-up area is already visible, it is left as it is.
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }
        private void SaveDeviceSettings()
        {
            // Any exception from Save is caught and logged here. In that case no
            // verification pop-up is shown.
            try
            {
                Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, Title + " failed to save device settings");


            }
        }

        /// <summary>
        /// The command parameter is the setting row; it is cast, so any other non-null type throws
        /// InvalidCastException. Only MeasurementSettingList is searched, matching on SettingType
        /// and Setting. The value is parsed, raised by Step and written back only if parsing
        /// succeeded and the result stays at or below Maximum. Example: OnDemandDuration "59"
        /// becomes 60, formatted with the item's DecimalNumber; from "60" the result 61 exceeds 60
        /// and nothing changes.
        /// </summary>
        private void IncreaseValueClick(object obj)
        {
            if (obj != null)
            {
                if (MeasurementSettingList != null && MeasurementSettingList.Count > 0)
                {
                    var selectedSetting = (ConfigurationDeviceSetting)obj;
                    var measurementSetting = MeasurementSettingList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);
                    if (measurementSetting != null)
                    {
                        var newValue = Utils.TryConvertToDecimal(measurementSetting.ActualValue, out var isConverted) + measurementSetting.Step;
                        if (isConverted && newValue <= measurementSetting.Maximum)
                        {
                            measurementSetting.ActualValue = Utils.ConvertToFractionalDigitValue(newValue, measurementSetting.DecimalNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of IncreaseValueClick, using the lower bound Minimun: "6" goes to 5, while from
        /// "5" the result 4 is below 5 and is rejected, leaving the value unchanged.
        /// </summary>
        private void DecreaseValueClick(object obj)
        {
            if (obj != null)
            {
                if (MeasurementSettingList != null && MeasurementSettingList.Count > 0)
                {
                    var selectedSetting = (ConfigurationDeviceSetting)obj;
                    var measurementSetting = MeasurementSettingList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);
                    if (measurementSetting != null)
                    {
                        var newValue = Utils.TryConvertToDecimal(measurementSetting.ActualValue, out var isConverted) - measurementSetting.Step;
                        if (isConverted && newValue >= measurementSetting.Minimun)
                        {
                            measurementSetting.ActualValue = Utils.ConvertToFractionalDigitValue(newValue, measurementSetting.DecimalNumber);
                        }
                    }
                }
            }
        }
        #endregion Methods    









    }
}
