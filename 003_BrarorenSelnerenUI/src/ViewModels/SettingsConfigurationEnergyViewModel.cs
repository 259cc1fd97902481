/*
 * Drives a device configuration screen. Several child panels report edits, and this class gathers
 * them into SettingsChanged; the save banner shows while any edit is pending, and confirming a
 * popup writes the edits to the device through the device handler. Init re-reads every
 * configuration group from the device, re-initializes the children and drops pending edits; it
 * runs on Awake, on cancel, after a save, and as the finish callback of the erase and reset
 * popups. A one-second timer, started in Awake and stopped in OnExit, compares the device's user
 * timestamp with the PC clock and switches between the in-sync text and the Sync Now button. Erase
 * and reset commands show a generic confirmation popup instead of their own popup while unsaved
 * edits exist.
 */
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.Interfaces.ViewModels;
using Braroren.Selneren.UI.ViewModels.Popups.Settings.Configuration;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration.DigitalInput;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration.Measurements;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration.Modbus;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration.Network;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration.Oac;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsConfigurationEnergyViewModel : ConfigurationBaseViewModel,
                                                        IViewModelWithChangedSettings<SettingsConfigurationChangedEntry>
    {
        private readonly Braroren.Selneren.Bll.Interfaces.IDeviceHandler _deviceHandler;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly ITextProvider _textProvider;
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Reference instant for device time: set to 2000-01-01 00:00:00 in the constructor.
        /// CompareTheDates adds the device's second count to it, and SyncNowClick subtracts it from
        /// PCTime.
        /// </summary>
        private readonly DateTime _origin;


        private string _warningMessage;
        /// <summary>
        /// Device user clock converted to a DateTime by CompareTheDates.
        /// </summary>
        private DateTime _timestampUser;
        /// <summary>
        /// Local time captured at the last comparison, so it can be up to one timer interval old.
        /// </summary>
        private DateTime _pcTime;
        private string _inSyncDateTime;
        private ICommand _eraseCommand;
        private ICommand _resetMinMaxMetersCommand;
        private ICommand _resetOfCounterCommand;
        private ICommand _factoryResetCommand;
        private ICommand _editDateCommand;
        private ICommand _syncNowCommand;
        private bool _syncNowButtonVisibility;
        private bool _inSyncTextVisibility;
        private bool _isDeviceConnected;
        private bool _isSaveBannerVisible;

        public SettingsConfigurationMeasurementControlViewModel MeasurementControlViewModel { get; }

        public SettingsConfigurationNetworkControlViewModel NetworkControlViewModel { get; }
        public SettingsConfigurationOacModuleViewModel OacModuleViewModel { get; }

        public SettingsConfigurationDigitalInputControlDataModel DigitalInputControlDataModel { get; set; }

        public SettingsConfigurationModbusControlViewModel ModbusControlViewModel { get; }

        public SettingsConfigurationCommunicationControlViewModel CommunicationControlViewModel { get; }


        public ICommand SaveChangesCommand { get; }

        public ICommand CancelSaveChangesCommand { get; }


        /// <summary>
        /// Recomputed as SettingsChanged.Any() after every change and cleared by Init.
        /// ShowExitConfirmation and the erase and reset handlers branch on it.
        /// </summary>
        public bool IsSaveBannerVisible
        {
            get { return _isSaveBannerVisible; }
            set
            {
                _isSaveBannerVisible = value;
                OnPropertyChanged("IsSaveBannerVisible");
            }
        }
        public DateTime TimestampUser
        {
            get { return _timestampUser; }
            set
            {
                _timestampUser = value;
                OnPropertyChanged("TimestampUser");
            }
        }
        public DateTime PCTime
        {
            get { return _pcTime; }
            set
            {
                _pcTime = value;
                OnPropertyChanged("PCTime");
            }
        }
        public string WarningMessage
        {
            get { return _warningMessage; }
            set
            {
                _warningMessage = value;
                OnPropertyChanged("WarningMessage");
            }
        }
        public string InSyncDateTime
        {
            get { return _inSyncDateTime; }
            set
            {
                _inSyncDateTime = value;
                OnPropertyChanged("InSyncDateTime");
            }
        }
        public ICommand EraseCommand
        {
            get { return _eraseCommand; }
            set
            {
                _eraseCommand = value;
                OnPropertyChanged("EraseCommand");
            }
        }
        public ICommand ResetMinMaxMetersCommand
        {
            get { return _resetMinMaxMetersCommand; }
            set
            {
                _resetMinMaxMetersCommand = value;
                OnPropertyChanged("ResetMinMaxMetersCommand");
            }
        }
        public ICommand ResetOfCounterCommand
        {
            get { return _resetOfCounterCommand; }
            set
            {
                _resetOfCounterCommand = value;
                OnPropertyChanged("ResetOfCounterCommand");
            }
        }
        public ICommand FactoryResetCommand
        {
            get { return _factoryResetCommand; }
            set
            {
                _factoryResetCommand = value;
                OnPropertyChanged("FactoryResetCommand");
            }
        }
        public ICommand EditDateCommand
        {
            get { return _editDateCommand; }
            set
            {
                _editDateCommand = value;
                OnPropertyChanged("EditDateCommand");
            }
        }
        public ICommand SyncNowCommand
        {
            get { return _syncNowCommand; }
            set
            {
                _syncNowCommand = value;
                OnPropertyChanged("SyncNowCommand");
            }
        }
        public bool SyncNowButtonVisibility
        {
            get { return _syncNowButtonVisibility; }
            set
            {
                _syncNowButtonVisibility = value;
                OnPropertyChanged("SyncNowButtonVisibility");
            }
        }
        public bool InSyncTextVisibility
        {
            get { return _inSyncTextVisibility; }
            set
            {
                _inSyncTextVisibility = value;
                OnPropertyChanged("InSyncTextVisibility");
            }
        }

        public override string Name => "SettingsConfigurationEnergyViewModel";

        public override string Title => "SettingsConfigurationEnergyViewModel";

        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Pending edits keyed by the setting cast to int plus SettingType. Every add path checks
        /// Any before adding, so each key has at most one entry; the Single lookups depend on this.
        /// It is an ObservableCollection, so bound views update when entries are added or removed.
        /// </summary>
        public IList<SettingsConfigurationChangedEntry> SettingsChanged { get; } =
            new ObservableCollection<SettingsConfigurationChangedEntry>();

        /// <summary>
        /// Takes the device handler and the main window view model from the static service
        /// provider. Four children report each edit through OnSettingsChange, while the
        /// communication and OAC children get ConfigurationSettingChangeAction, which rescans their
        /// lists instead. The timer is created here but only started in Awake.
        /// </summary>
        public SettingsConfigurationEnergyViewModel(ITextProvider textProvider)
        {
            var serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = serviceProvider.GetRequiredService<Bll.Interfaces.IDeviceHandler>();
            _textProvider = textProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            EraseCommand = new RelayCommand(x => { EraseClick(); });
            ResetMinMaxMetersCommand = new RelayCommand(x => { ResetMinMaxMetersClick(); });
            ResetOfCounterCommand = new RelayCommand(x => { ResetOfCounterClick(); });
            EditDateCommand = new RelayCommand(x => { EditDateClick(); });
            SyncNowCommand = new RelayCommand(x => { SyncNowClick(); });

            FactoryResetCommand = new RelayCommand(x => { FactoryResetClick(); });

            // These handlers receive the command parameter directly, unlike the wrapped click
            // handlers above.
            SaveChangesCommand = new RelayCommand(SaveChangesEvent);
            CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent);

            _origin = new DateTime(2000, 1, 1, 0, 0, 0);

            SyncNowButtonVisibility = true;

            var colorProvider = serviceProvider.GetRequiredService<IColorProvider>();

            MeasurementControlViewModel = new SettingsConfigurationMeasurementControlViewModel(OnSettingsChange, colorProvider);
            NetworkControlViewModel = new SettingsConfigurationNetworkControlViewModel(OnSettingsChange, colorProvider);
            CommunicationControlViewModel = new SettingsConfigurationCommunicationControlViewModel(ConfigurationSettingChangeAction);
            DigitalInputControlDataModel =
                new SettingsConfigurationDigitalInputControlDataModel(OnSettingsChange, colorProvider);
            ModbusControlViewModel = new SettingsConfigurationModbusControlViewModel(OnSettingsChange, colorProvider);
            OacModuleViewModel = new SettingsConfigurationOacModuleViewModel(ConfigurationSettingChangeAction);


            // The timer exists from construction, so OnExit can stop it even if Awake never ran.
            InitDispatcher();
        }

        /// <summary>
        /// Discards pending edits: Init clears SettingsChanged, hides the banner and reloads values
        /// from the device.
        /// </summary>
        private void ChangesCanceledEvent(object obj)
        {
            Init();
        }

        /// <summary>
        /// Only toggles the popup off; pending edits and the banner stay as they were.
        /// </summary>
        private void CancelSave()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Puts a save warning into the popup with SaveDeviceSettings as the confirm action and
        /// CancelSave as the cancel action. Visibility is changed only when the popup is hidden,
        /// because the same call is also used to hide it, as in the SyncNowClick timer.
        /// </summary>
        private void SaveChangesEvent(object obj)
        {
            _mainWindowViewModel.ChangePopUp(new SaveSettingsConfigurationWarningViewModel(_mainWindowViewModel, this, SaveDeviceSettings, CancelSave));
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        /// <summary>
        /// Saves the children in a fixed order, including OAC only when its module is visible, then
        /// calls Init to reload from the device. If any Save throws, the later saves and Init are
        /// skipped: earlier children stay written, and the banner and pending edits remain after
        /// the error is logged.
        /// </summary>
        private void SaveDeviceSettings()
        {
            try
            {
                MeasurementControlViewModel.Save(_deviceHandler);
                NetworkControlViewModel.Save(_deviceHandler);
                DigitalInputControlDataModel.Save(_deviceHandler);
                ModbusControlViewModel.Save(_deviceHandler);
                if (IsOacModuleVisible)
                {
                    OacModuleViewModel.Save(_deviceHandler);
                }

                CommunicationControlViewModel.Save(_deviceHandler);
                Init();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, Title + " saving settings to the device failed");
            }
        }

        /// <summary>
        /// Returns false when nothing is pending so the caller can switch views at once. Otherwise
        /// it shows a confirmation popup that holds the action to run after confirming, and returns
        /// true so the caller waits.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (!IsSaveBannerVisible)
            {
                return false;
            }

            var viewModel = (ConfimOnScreenExitViewModel)_mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel());
            viewModel.SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);

            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            return true;
        }

        /// <summary>
        /// Upserts one edit. A matching entry is updated, or removed when value is null; an
        /// unmatched edit is added with its display-converter flag. Example: setting A becomes 5,
        /// an entry is added and the banner shows; a later null for A removes it and hides the
        /// banner if nothing else is pending. setting must be a boxed int or int-backed enum, or
        /// the unboxing cast throws.
        /// </summary>
        private void OnSettingsChange(SettingsConfigurationTypeEnum settingsType, object setting, object value, bool useConverterToDisplay)
        {
            if (SettingsChanged.Any(entry => (int)entry.Setting == (int)setting && entry.SettingType == settingsType))
            {
                var foundEntry =
                    SettingsChanged.Single(
                        entry => (int)entry.Setting == (int)setting && entry.SettingType == settingsType);

                if (value == null)
                {
                    SettingsChanged.Remove(foundEntry);
                }
                else
                {
                    foundEntry.ActualValue = value;
                }
            }
            else
            {
                SettingsChanged.Add(new SettingsConfigurationChangedEntry
                {
                    ActualValue = value,
                    Setting = setting,
                    SettingType = settingsType,
                    UseConverterToDisplay = useConverterToDisplay
                });
            }

            IsSaveBannerVisible = SettingsChanged.Any();
        }

        /// <summary>
        /// Init runs before the timer starts, so the first tick compares against freshly read data.
        /// </summary>
        public override void Awake()
        {
            _logger.Trace(Title + " Awake method call");
            Init();
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Also raises IsDeviceNotConnected so bindings to the derived property refresh.
        /// </summary>
        public bool IsDeviceConnected
        {
            get { return _isDeviceConnected; }
            set
            {
                _isDeviceConnected = value;
                OnPropertyChanged("IsDeviceConnected");
                OnPropertyChanged("IsDeviceNotConnected");
            }
        }

        public bool IsDeviceNotConnected => !IsDeviceConnected;

        /// <summary>
        /// All device reads come before the children's Initialize calls, so the children set
        /// themselves up after the handler has loaded every group. The OAC flag comes from the
        /// product's OutputContactModuleStatus and gates OAC initialize, save and exit.
        /// CompareTheDates runs last to refresh the clock display right away rather than on the
        /// next tick.
        /// </summary>
        private void Init()
        {
            _logger.Trace(Title + " call Init method");
            IsSaveBannerVisible = false;
            SettingsChanged.Clear();
            _deviceHandler.ReadAllDataForSettingsConfiguration();
            _deviceHandler.ReadAllDataForSettingsConfigurationNetwork();
            _deviceHandler.ReadAllDataForSettingsConfigurationDigitalInput();
            _deviceHandler.ReadAllDataForSettingsConfigurationModbus();
            _deviceHandler.ReadAllDataForSettingsConfigurationRemoteAccess();
            _deviceHandler.ReadAllDataForSettingsConfigurationBluetooth();
            NetworkControlViewModel.Initialize();
            DigitalInputControlDataModel.Initialize();
            MeasurementControlViewModel.Initialize();
            ModbusControlViewModel.Initialize();
            CommunicationControlViewModel.Initialize();
            IsOacModuleVisible = ConstantsProperties.GetProduct().OutputContactModuleStatus;
            if (IsOacModuleVisible)
            {
                OacModuleViewModel.Initialize();
            }

            CompareTheDates();
        }

        public bool IsOacModuleVisible
        {
            get { return _isOacModuleVisible; }
            set
            {
                _isOacModuleVisible = value;
                OnPropertyChanged("IsOacModuleVisible");
            }
        }

        /// <summary>
        /// Left empty; setup happens in the constructor and in Init via Awake.
        /// </summary>
        public override void Initialize()
        {

        }

        /// <summary>
        /// Stopping the timer ends the per-second device timestamp reads while the screen is
        /// inactive. OAC exits only when the module is visible.
        /// </summary>
        public override void OnExit()
        {
            MeasurementControlViewModel.OnExit();
            NetworkControlViewModel.OnExit();
            DigitalInputControlDataModel.OnExit();
            ModbusControlViewModel.OnExit();
            CommunicationControlViewModel.OnExit();
            if (IsOacModuleVisible)
            {
                OacModuleViewModel.OnExit();
            }
            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// With pending edits, shows the generic confirmation popup set to the erase option, with
        /// Init as its callback. Otherwise it opens the erase-history popup with the custom alarm
        /// option visible but unselected, and errors and trips hidden. Both branches then make a
        /// single visibility change.
        /// </summary>
        private void EraseClick()
        {
            if (IsSaveBannerVisible)
            {
                var viewModel =
                    (ConfigurationEraseAndResetCommandConfirmationPopUp)
                    _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init));
                viewModel.SetButtonOption(ConfigurationResetAndEraseOption.EraseEventsHistory);
            }
            else
            {
                var viewModel = (EraseEventsHistoryViewModel)_mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true, false);
                viewModel.SetEraseFinishedActionForConfigurationPage(Init);
                viewModel.CustomAlarmSelected = false;
                viewModel.IsCustomAlarmOptionVisible = true;
                viewModel.IsErrorsVisible = false;
                viewModel.IsTripsVisible = false;
            }
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Same pattern as EraseClick: the confirmation popup with the min/max reset option when
        /// edits are pending, otherwise the reset popup with Init as its finish action.
        /// </summary>
        private void ResetMinMaxMetersClick()
        {
            if (IsSaveBannerVisible)
            {
                var viewModel =
                    (ConfigurationEraseAndResetCommandConfirmationPopUp)
                    _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init));
                viewModel.SetButtonOption(ConfigurationResetAndEraseOption.ResetOfMinMaxMeters);
            }
            else
            {
                var viewModel = (ResetOfMinMaxMetersViewModel)_mainWindowViewModel.ChangePopUp(new ResetOfMinMaxMetersViewModel());
                viewModel.SetResetFinishedAction(Init);
            }
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Same pattern; the counter popup gets SetDeviceType before its finish action is set.
        /// </summary>
        private void ResetOfCounterClick()
        {
            if (IsSaveBannerVisible)
            {
                var viewModel =
                    (ConfigurationEraseAndResetCommandConfirmationPopUp)
                    _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init));
                viewModel.SetButtonOption(ConfigurationResetAndEraseOption.ResetOfCounter);
            }
            else
            {
                var viewModel = (ResetOfCounterViewModel)_mainWindowViewModel.ChangePopUp(new ResetOfCounterViewModel(), true, false);
                viewModel.SetDeviceType();
                viewModel.SetResetFinishedAction(Init);
            }
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Same pattern for factory reset: the confirmation popup when edits are pending, otherwise
        /// the factory reset popup that calls Init when done.
        /// </summary>
        private void FactoryResetClick()
        {
            if (IsSaveBannerVisible)
            {
                var viewModel =
                    (ConfigurationEraseAndResetCommandConfirmationPopUp)
                    _mainWindowViewModel.ChangePopUp(new ConfigurationEraseAndResetCommandConfirmationPopUp(Init));
                viewModel.SetButtonOption(ConfigurationResetAndEraseOption.FactoryReset);
            }
            else
            {
                var viewModel = (FactoryResetViewModel)_mainWindowViewModel.ChangePopUp(new FactoryResetViewModel());
                viewModel.SetResetFinishedAction(Init);
            }
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        /// <summary>
        /// Seeds the popup with the current device timestamp. Init runs right away, before the
        /// popup is made visible, not as a callback after the edit.
        /// </summary>
        private void EditDateClick()
        {
            var viewModel = (ChangeTimestampUserValueViewModel)_mainWindowViewModel.ChangePopUp(new ChangeTimestampUserValueViewModel(_textProvider));
            viewModel.SetTimestampUser(this.TimestampUser);
            Init();
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Shows the sync popup and starts a one-shot five-second timer whose tick stops itself and
        /// then toggles the popup off. It then sends the device PCTime as whole seconds since the
        /// origin.
        /// </summary>
        private void SyncNowClick()
        {
            var dispatcherTimerForAnimation = new DispatcherTimer();
            dispatcherTimerForAnimation.Tick += (sender, e) =>
            {
                dispatcherTimerForAnimation.Stop();
                _mainWindowViewModel.ChangePopUpVisibility();
            };
            dispatcherTimerForAnimation.Interval = new TimeSpan(0, 0, 5);

            var viewModel = (SynchronisationViewModel)(_mainWindowViewModel.ChangePopUp(new SynchronisationViewModel()));
            viewModel.IsConfigurationTab = true;
            _mainWindowViewModel.ChangePopUpVisibility();

            dispatcherTimerForAnimation.Start();

            // Uses PCTime from the last comparison, not DateTime.Now, so the value sent can lag by
            // up to one second.
            var timeMeasure = PCTime - _origin;

            InSyncDateTime = DateTime.Now.ToString();

            // Example: PCTime 2000-01-01 00:01:40 gives 100 seconds. Convert.ToInt32 rounds to the
            // nearest integer and throws OverflowException past int.MaxValue seconds, about 68
            // years after the origin.
            var totalSeconds = Convert.ToInt32(timeMeasure.TotalSeconds);
            _deviceHandler.EditTimestampUser(totalSeconds);
        }


        /// <summary>
        /// Called every second by the timer, so it reads the device timestamp on each tick.
        /// </summary>
        private void CompareTheDates()
        {

            _deviceHandler.ReadTimestamp();
            ProductDto product = ConstantsProperties.GetProduct();


            // The product's TimestampUser counts seconds since the origin.
            TimestampUser = _origin.AddSeconds(Convert.ToDouble(product.TimestampUser));
            PCTime = DateTime.Now;

            TimeSpan diff = PCTime - TimestampUser;

            // Inclusive ±2 minute window. Example: device 10:00:00 and PC 10:01:30 differ by 1.5
            // minutes, which counts as in sync; a PC time of 10:03:00 differs by 3 minutes, which
            // is out of sync and shows the warning.
            if (diff.TotalMinutes <= 2 && diff.TotalMinutes >= -2)
            {
                InSyncTextVisibility = true;
                InSyncDateTime = DateTime.Now.ToString();
                SyncNowButtonVisibility = false;
            }
            else
            {
                InSyncTextVisibility = false;
                SyncNowButtonVisibility = true;
                // The OutSync resource is a format string that receives PCTime as its argument.
                // FindResource throws if the key is missing.
                string text = Application.Current.FindResource("OutSync").ToString();
                WarningMessage = String.Format(text, PCTime);
            }
        }

        /// <summary>
        /// One-second interval for the date comparison. The handler is attached to the thread's
        /// dispatcher, so it logs any unhandled exception on that dispatcher, not only exceptions
        /// from ticks.
        /// </summary>
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += Compare;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            _dispatcherTimer.Dispatcher.UnhandledException += (sender, args) =>
            {
                _logger.Error(args.Exception);
            };
        }
        private void Compare(object sender, EventArgs e)
        {
            CompareTheDates();
        }

        /// <summary>
        /// No-op overrides; reloading goes through Init.
        /// </summary>
        public override void ReloadData()
        {

        }

        public override void ResetValues()
        {

        }

        /// <summary>
        /// Backing field for IsOacModuleVisible, set on each Init.
        /// </summary>
        private bool _isOacModuleVisible;

        /// <summary>
        /// Rebuilds the pending entries for the list-based children from their current
        /// IsValueEdited flags. The Bluetooth and remote-access Where queries are lazy but read
        /// only the source lists, so they still return the edited items after ClearSettingsChanged
        /// has removed those items' entries. Example: a Bluetooth setting that was edited and then
        /// reverted has IsValueEdited false, so its entry is removed and not re-added. OAC is
        /// handled only when the module is visible.
        /// </summary>
        private void ConfigurationSettingChangeAction()
        {
            var bluetoothConfigurationChangedEntry =
                CommunicationControlViewModel.BluetoothlSettingList.Where(x => x.IsValueEdited);
            ClearSettingsChanged(CommunicationControlViewModel.BluetoothlSettingList);

            var remoteAccessConfigurationChangedEntry =
                CommunicationControlViewModel.RemoteAccesslSettingList.Where(x => x.IsValueEdited);
            ClearSettingsChanged(CommunicationControlViewModel.RemoteAccesslSettingList);


            if (bluetoothConfigurationChangedEntry.Any())
            {
                AddSettingsChanged(bluetoothConfigurationChangedEntry);
            }

            if (remoteAccessConfigurationChangedEntry.Any())
            {
                AddSettingsChanged(remoteAccessConfigurationChangedEntry);
            }

            if (IsOacModuleVisible)
            {
                var oacConfigurationChangedEntry =
                    OacModuleViewModel.OacSettingsList.Where(x => x.IsValueEdited).ToList();
                ClearSettingsChanged(OacModuleViewModel.OacSettingsList);
                if (oacConfigurationChangedEntry.Any())
                {
                    AddSettingsChanged(oacConfigurationChangedEntry);
                }
            }

            IsSaveBannerVisible = SettingsChanged.Any();
        }

        /// <summary>
        /// Removes any pending entry matching each setting by int key and type. Setting.Value
        /// throws if a setting's key is null.
        /// </summary>
        private void ClearSettingsChanged(IEnumerable<ConfigurationDeviceSetting> settingsToClear)
        {
            foreach (var setting in settingsToClear.ToList())
            {
                var entryToRemove = SettingsChanged.FirstOrDefault(entry =>
                    (int)entry.Setting == (int)setting.Setting.Value && entry.SettingType == setting.SettingType);
                if (entryToRemove != null)
                {
                    SettingsChanged.Remove(entryToRemove);
                }
            }
        }

        /// <summary>
        /// Same upsert rule as OnSettingsChange, applied to list items; a null ActualValue removes
        /// the entry. UseConverterToDisplay is not set here, so these entries keep its default,
        /// false.
        /// </summary>
        private void AddSettingsChanged(IEnumerable<ConfigurationDeviceSetting> settingsChanged)
        {
            foreach (var setting in settingsChanged.ToList())
            {
                if (SettingsChanged.Any(entry =>
                    (int)entry.Setting == (int)setting.Setting.Value && entry.SettingType == setting.SettingType))
                {
                    var foundEntry = SettingsChanged.Single(entry =>
                        (int)entry.Setting == (int)setting.Setting.Value && entry.SettingType == setting.SettingType);

                    if (setting.ActualValue == null)
                    {
                        SettingsChanged.Remove(foundEntry);
                    }
                    else
                    {
                        foundEntry.ActualValue = setting.ActualValue;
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
    }


}
