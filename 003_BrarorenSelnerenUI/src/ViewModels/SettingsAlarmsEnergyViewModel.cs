/*
 * Presents the device's energy alarm settings for editing: the pre-trip alarms, dip and swell, the
 * hardware autotest, the group alarms and the custom alarms, whose allowed measure and option
 * combinations come from a spreadsheet. Initialize must run first, because it triggers the device
 * reads, takes a product snapshot and builds every list from it, with change handlers that keep
 * the save banner up to date. Saving builds SettingsChanged and asks for confirmation before
 * SaveDeviceSettings runs. That method writes the protection values, the custom alarms and a
 * group-alarm bit word, runs Initialize again and compares the values read back with the edits.
 * Cancel restores every item's saved value and rebuilds the group alarms from the snapshot.
 */
using Helpers;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Each editable item keeps an actual value beside a saved value, and any mismatch counts as an
    /// edit. The banner, exit confirmation, save and cancel all work from that pair, which is only
    /// reset when Initialize rebuilds the lists from the device.
    /// </summary>
    public class SettingsAlarmsEnergyViewModel : AlarmBaseViewModel
    {
        #region Properties

        public override string Name => "SettingsAlarmsEnergyViewModel";
        public override string Title => "SettingsAlarmsEnergyViewModel";
        /// <summary>
        /// Raised by ShowPopupIfChangesWereMade whenever an edit appears or disappears;
        /// ShowExitConfirmation reads it to decide whether leaving the screen needs a prompt.
        /// </summary>
        public bool IsSaveBannerVisible
        {
            get => this._isSaveBannerVisible;
            set
            {
                this._isSaveBannerVisible = value;
                this.OnPropertyChanged(nameof(IsSaveBannerVisible));
            }
        }
        /// <summary>
        /// Only controls visibility: the dip and swell list is still built, and edits to it are
        /// still saved, whatever this flag says.
        /// </summary>
        public bool IsDipAndSwellVisible
        {
            get => this._isDipAndSwellVisible;
            set
            {
                this._isDipAndSwellVisible = value;
                this.OnPropertyChanged(nameof(IsDipAndSwellVisible));
            }
        }

        /// <summary>
        /// Holds the two pre-trip alarm entries built by InitDefaultValues; replaced on every
        /// Initialize, so handlers attached to the old collection go with it.
        /// </summary>
        public ObservableCollection<AlarmSettingEnergy>? AlarmSettingList
        {
            get => this._alarmSettingList;
            set
            {
                this._alarmSettingList = value;
                this.OnPropertyChanged(nameof(AlarmSettingList));
            }
        }

        public ObservableCollection<AlarmSettingEnergy>? DipAndSwellSettingList
        {
            get => this._dipAndSwellSettingList;
            set
            {
                this._dipAndSwellSettingList = value;
                this.OnPropertyChanged(nameof(DipAndSwellSettingList));
            }
        }

        public ObservableCollection<AlarmSettingEnergy>? CustomAlarmSettingList
        {
            get => this._customSettingsList;
            set
            {
                this._customSettingsList = value;
                this.OnPropertyChanged(nameof(CustomAlarmSettingList));
            }
        }
        /// <summary>
        /// The setter must never receive null, because it filters the list right away and
        /// ShowPopupIfChangesWereMade calls Any on it.
        /// </summary>
        public List<GroupAlarmSetting>? GroupAlarms
        {
            get
            {
                return this._selectedGroupAlarms;
            }
            set
            {
                this._selectedGroupAlarms = value;
                this.OnPropertyChanged(nameof(GroupAlarms));
                // Each selected alarm's first-declared enum name is used as a resource key, so a
                // missing resource throws here.
                this.SelectedGroupAlarmsNames = GroupAlarms.Where(a => a.IsSelected).Select(s => Application.Current.FindResource(GroupAlarmKey(s.Alarm)).ToString()).ToList();
                ShowPopupIfChangesWereMade();
            }
        }

        /// <summary>
        /// Rebuilt by SaveChangesEvent before the confirmation popup. SaveDeviceSettings later
        /// rewrites each entry's EditedValue in place, and ValidateSaveSettings compares those
        /// rewritten values with what the device returns.
        /// </summary>
        public IList<EditedSetting> SettingsChanged
        {
            get => this._settingsChanged;
            set
            {
                this._settingsChanged = value;
                this.OnPropertyChanged(nameof(SettingsChanged));
            }
        }
        /// <summary>
        /// Contains a single autotest entry whose value is chosen from HardwareAlarmOptions.
        /// </summary>
        public ObservableCollection<AlarmSettingEnergy>? HardwareSettingList
        {
            get
            {
                return this._hardwareSettingList;
            }

            set
            {
                this._hardwareSettingList = value;
                this.OnPropertyChanged(nameof(HardwareSettingList));
            }
        }
        /// <summary>
        /// These strings double as lookup keys when saving: "Alarm" is written as 0 and "Trip" as 1
        /// for the autotest setting.
        /// </summary>
        public List<string>? HardwareAlarmOptions
        {
            get
            {
                return this._onOffOptions;
            }

            set
            {
                this._onOffOptions = value;
                this.OnPropertyChanged(nameof(HardwareAlarmOptions));
            }
        }
        /// <summary>
        /// GroupAlarmSettingEnum gives most values several names and ToString may return any of
        /// them. The group alarm names are declared first, so the first name declared with the
        /// value is the resource key.
        /// </summary>
        private static string GroupAlarmKey(GroupAlarmSettingEnum alarm) =>
            typeof(GroupAlarmSettingEnum).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (GroupAlarmSettingEnum)f.GetValue(null) == alarm).Name;

        /// <summary>
        /// The setter also raises a change for SelectedGroupAlarmsNamesLabel, because that label is
        /// computed from this list and has no setter of its own.
        /// </summary>
        public List<string>? SelectedGroupAlarmsNames
        {
            get
            {
                return this._selectedGroupAlarmsNames;
            }

            set
            {
                this._selectedGroupAlarmsNames = value;
                this.OnPropertyChanged(nameof(SelectedGroupAlarmsNames));
                this.OnPropertyChanged(nameof(SelectedGroupAlarmsNamesLabel));
            }
        }
        /// <summary>
        /// Joins the localized names with ", ", for example "A, B"; returns an empty string when
        /// nothing is selected or the list is null.
        /// </summary>
        public string SelectedGroupAlarmsNamesLabel
        {
            get
            {
                if (SelectedGroupAlarmsNames != null && SelectedGroupAlarmsNames.Count > 0)
                {
                    return string.Join(", ", SelectedGroupAlarmsNames);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Bound by the view; it only invokes the action that the owner registers through
        /// SetViewGroupAlarmAction.
        /// </summary>
        public ICommand ModifyGroupAlarms
        {
            get => this._modifyGroupAlarms;
            set
            {
                this._modifyGroupAlarms = value;
                this.OnPropertyChanged(nameof(ModifyGroupAlarms));
            }
        }

        public ICommand SaveChangesCommand { get; set; }
        public ICommand CancelSaveChangesCommand { get; set; }
        #endregion Properties

        #region Constants
        /// <summary>
        /// These two values are both the choices shown for the hardware autotest setting and the
        /// keys that SaveDeviceSettings maps to 0 and 1.
        /// </summary>
        private const string ConstantAlarm = "Alarm";
        private const string ConstantTrip = "Trip";
        /// <summary>
        /// Type of measure that InitRestrictedTypes excludes from the custom alarm choices when the
        /// device reports THD voltage as disabled.
        /// </summary>
        private const string ConstantTHDTypeOfMeasure = "THD";
        /// <summary>
        /// Keys into _typeOption1Relations whose option lists InitTypeOptionRelations reorders into
        /// the fixed lists below.
        /// </summary>
        private const string ConstantCurrent = "Current";
        private const string ConstantVoltage = "Voltage";
        /// <summary>
        /// The leading space lets the unit be appended straight after a number, for example "80
        /// %Ir".
        /// </summary>
        private const string ConstantIrUnit = " %Ir";
        private const string ConstantTrUnit = " %Tr";
        #endregion Constants

        #region Variables
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// The logger records failures while saving and reading custom alarms; the spreadsheet
        /// import logs through LogManager directly.
        /// </summary>
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Hosts every popup this screen opens: exit confirmation, save warning and save
        /// verification.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Receives fresh copies of the lists after the post-save Initialize, so that
        /// ValidateSetting can look up what the device now holds.
        /// </summary>
        private readonly SaveAlarmSettingsValidatorHelper _saveSettingsValidator;
        private ICommand _modifyGroupAlarms;
        /// <summary>
        /// Set by SetViewGroupAlarmAction and invoked by the ModifyGroupAlarms command.
        /// </summary>
        private Action _viewGroupAlarm;
        /// <summary>
        /// Product snapshot taken in Initialize; every list, and the group alarm rebuild on cancel,
        /// reads from it.
        /// </summary>
        private ProductDto _device;
        private ObservableCollection<AlarmSettingEnergy>? _alarmSettingList;
        private ObservableCollection<AlarmSettingEnergy>? _dipAndSwellSettingList;
        private ObservableCollection<AlarmSettingEnergy>? _hardwareSettingList;
        private ObservableCollection<AlarmSettingEnergy>? _customSettingsList;
        private IList<EditedSetting> _settingsChanged;
        /// <summary>
        /// Holds one entry per spreadsheet row from ImportSettingsFromFile. Custom alarms are
        /// matched to these rows by ComId when loading and by type and options when saving.
        /// </summary>
        private List<CustomAlarmConfigFileItem> _configFromFile;
        /// <summary>
        /// Receives the success flag of several conversions; each call overwrites it.
        /// </summary>
        private bool _canConvert;
        private bool _isSaveBannerVisible;
        private bool _isDipAndSwellVisible;
        private List<string>? _onOffOptions;
        private List<GroupAlarmSetting>? _selectedGroupAlarms;
        private List<string>? _selectedGroupAlarmsNames;
        /// <summary>
        /// The display order for the Current options. InitTypeOptionRelations swaps it in only when
        /// the spreadsheet yields exactly this set, in any order.
        /// </summary>
        private readonly List<string> currentTypeOfMeasureOptions = new List<string>
        {
            "I1",
            "I2",
            "I3",
            "IN",
            "Imax",
            "Iavg",
            "I1 Unb",
            "I2 Unb",
            "I3 Unb",
            "Max Unb I",
        };
        /// <summary>
        /// Display order for Voltage options when the device has unbalance enabled; used only when
        /// the spreadsheet yields exactly this set.
        /// </summary>
        private readonly List<string> voltageTypeOfMeasureOptions = new List<string>
        {
            "U12",
            "U23",
            "U31",
            "Umax",
            "Umin",
            "U12 Unb",
            "U23 Unb",
            "U31 Unb",
            "Max Unb U",
            "V1N",
            "V2N",
            "V3N",
            "Vmax",
            "Vmin",
            "Vavg",
            "V1N Unb",
            "V2N Unb",
            "V3N Unb",
            "Max Unb V",
        };
        /// <summary>
        /// Used for Voltage in place of whatever the spreadsheet lists whenever the device has
        /// unbalance disabled.
        /// </summary>
        private readonly List<string> voltageTypeOfMeasureOptionsWithoutUnbalance = new List<string>
        {
            "U12",
            "U23",
            "U31",
            "Umax",
            "Umin",
            "V1N",
            "V2N",
            "V3N",
            "Vmax",
            "Vmin",
            "Vavg",
        };
        /// <summary>
        /// Maps a (type of measure, option 1) pair to its allowed option 2 values.
        /// Tuple&lt;string,string&gt; compares by value, so a freshly built tuple with the same two
        /// strings finds an existing key.
        /// </summary>
        private Dictionary<Tuple<string, string>, List<string>> _typeOption2Relations = new Dictionary<Tuple<string, string>, List<string>>();
        /// <summary>
        /// Maps a type of measure to its option 1 values; a value is added only if its pair already
        /// has at least one option 2.
        /// </summary>
        private Dictionary<string, List<string>> _typeOption1Relations = new Dictionary<string, List<string>>();
        /// <summary>
        /// Types offered in the custom alarm type list, in the order of their first row in the
        /// spreadsheet; a type appears only if it has option 1 values.
        /// </summary>
        private List<string> _types = new List<string>();
        /// <summary>
        /// Types skipped in both passes of InitTypeOptionRelations; rebuilt by InitRestrictedTypes
        /// on each Initialize.
        /// </summary>
        private List<string> _restrictedTypes = new List<string>();
        #endregion Variables

        /// <summary>
        /// Services come from the static DependencyInjection provider, so it must be configured
        /// before this view model is created; GetRequiredService throws if either service is not
        /// registered.
        /// </summary>
        public SettingsAlarmsEnergyViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            this._saveSettingsValidator = new SaveAlarmSettingsValidatorHelper();
            this.HardwareAlarmOptions = new List<string>() { SettingsAlarmsEnergyViewModel.ConstantAlarm, SettingsAlarmsEnergyViewModel.ConstantTrip };
            // The parameter is ignored; the command always forwards to the registered group-alarm
            // view action.
            this.ModifyGroupAlarms = new RelayCommand(x => { this.ModifyGroupAlarmsClick(); });
            this.CancelSaveChangesCommand = new RelayCommand(this.ChangesCanceledEvent);
            this.SaveChangesCommand = new RelayCommand(this.SaveChangesEvent);
        }
        #region Public methods
        /// <summary>
        /// Must be called before the ModifyGroupAlarms command runs, because ModifyGroupAlarmsClick
        /// invokes the stored action without a null check.
        /// </summary>
        public void SetViewGroupAlarmAction(Action viewGroupAlarm)
        {
            _viewGroupAlarm = viewGroupAlarm;
        }
        private void ModifyGroupAlarmsClick()
        {
            _viewGroupAlarm();
        }
        /// <summary>
        /// No work on wake, exit, reload or reset; all loading happens in Initialize.
        /// </summary>
        public override void Awake()
        {
        }
        /// <summary>
        /// The banner shows when any group alarm, any item's on/off value or any item's individual
        /// value differs from its saved state. The four item lists may be null, but GroupAlarms may
        /// not.
        /// </summary>
        private void ShowPopupIfChangesWereMade()
        {
            if (GroupAlarms.Any(a => a.IsValueEdited)
                 || (AlarmSettingList != null && AlarmSettingList.Any(d => d.IsValueEdited || d.AlarmSettingsValueList.Any(s => s.IsValueEdited)))
                 || (DipAndSwellSettingList != null && DipAndSwellSettingList.Any(d => d.IsValueEdited || d.AlarmSettingsValueList.Any(s => s.IsValueEdited)))
                 || (HardwareSettingList != null && HardwareSettingList.Any(d => d.IsValueEdited || d.AlarmSettingsValueList.Any(s => s.IsValueEdited)))
                 || (CustomAlarmSettingList != null && CustomAlarmSettingList.Any(d => d.IsValueEdited || d.AlarmSettingsValueList.Any(s => s.IsValueEdited))))
            {
                this.IsSaveBannerVisible = true;
                return;
            }
            this.IsSaveBannerVisible = false;
        }
        /// <summary>
        /// Raised by each AlarmSettingValue that ItemsCollectionChanged subscribed to; any property
        /// change triggers a full re-check, not only changes to the value itself.
        /// </summary>
        private void AlarmSettingValueChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not AlarmSettingValue)
            {
                return;
            }
            ShowPopupIfChangesWereMade();
        }

        /// <summary>
        /// Reads every alarm area from the device, takes the product snapshot and rebuilds all
        /// lists. It also runs after each save, so everything built here is thrown away and
        /// recreated, including the relation maps and the spreadsheet rows.
        /// </summary>
        public override void Initialize()
        {
            this._deviceHandler.ReadAlarmsValueForEnergy();
            this._deviceHandler.ReadDIPandSwellAlarmsForEnergy();
            this._deviceHandler.ReadHardwareAlarmsForEnergy();
            this._deviceHandler.ReadGroupAlarmsForEnergy();
            this._deviceHandler.ReadCustomAlarms();
            this._deviceHandler.ReadAdvancedSettingsValuesForEnergy();
            this._deviceHandler.ReadCustomAlarmDataForRules();
            this._deviceHandler.ReadAppFeatureAvailablilityForEnergy();
            // The snapshot is taken after the reads above; every list built below takes its values
            // from it.
            this._device = ConstantsProperties.GetProduct();
            // Reset because InitTypeOptionRelations only adds to these collections, and Initialize
            // runs again after each save.
            this._typeOption2Relations = new Dictionary<Tuple<string, string>, List<string>>();
            this._typeOption1Relations = new Dictionary<string, List<string>>();
            this._types = new List<string>();

            // Must run before CustomAlarmInitDefaultValues, because InitTypeOptionRelations skips
            // the types listed here.
            this.InitRestrictedTypes();

            // The builder methods always return a new collection, so the null fallbacks below keep
            // the same result either way.
            this.AlarmSettingList = new ObservableCollection<AlarmSettingEnergy>();
            var settingValues = InitDefaultValues();
            if (settingValues != null)
            {
                this.AlarmSettingList = settingValues;
            }
            else
            {
                AlarmSettingList = new ObservableCollection<AlarmSettingEnergy>();
            }
            this.DipAndSwellSettingList = new ObservableCollection<AlarmSettingEnergy>();
            var settingValuesDip = DipAndSwellInitDefaultValues();
            if (settingValuesDip != null)
            {
                this.DipAndSwellSettingList = settingValuesDip;
            }
            else
            {
                this.DipAndSwellSettingList = new ObservableCollection<AlarmSettingEnergy>();
            }
            this.HardwareSettingList = new ObservableCollection<AlarmSettingEnergy>();
            var hardwareSettings = this.HardwareInitDefaultValues();
            if (hardwareSettings != null)
            {
                this.HardwareSettingList = hardwareSettings;
            }
            else
            {
                this.HardwareSettingList = new ObservableCollection<AlarmSettingEnergy>();
            }

            // Group alarms are copied into editable wrappers, keeping only those the device marks
            // as available. Through the setter, this also computes the selected names and
            // re-checks the banner.
            this.GroupAlarms = _device.GroupAlarms.Where(a => a.IsAvailable).Select(s => new GroupAlarmSetting(s)).ToList();

            // Forced off after all lists are built, so the handlers that fired while building
            // cannot leave the banner showing.
            IsSaveBannerVisible = false;
            this.IsDipAndSwellVisible = this._device.IsDipSwellEnabled;

            // The spreadsheet must be loaded before CustomAlarmInitDefaultValues, which matches
            // device custom alarms to its rows and builds the relation maps from it.
            this._configFromFile = new List<CustomAlarmConfigFileItem>();
            this.ImportSettingsFromFile();
            this.CustomAlarmSettingList = new ObservableCollection<AlarmSettingEnergy>();

            var customSettings = this.CustomAlarmInitDefaultValues();
            if (customSettings != null)
            {
                this.CustomAlarmSettingList = customSettings;
            }
            else
            {
                this.CustomAlarmSettingList = new ObservableCollection<AlarmSettingEnergy>();
            }
        }

        public override void OnExit()
        {
        }

        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }

        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Builds the two pre-trip entries, each with an Ir pickup threshold and a Tr time delay,
        /// taking both actual and saved values from the snapshot so that they start unedited.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> InitDefaultValues()
        {
            var retValue = new ObservableCollection<AlarmSettingEnergy>();
            // The handler is attached before any Add, so each added entry gets its PropertyChanged
            // subscription through AlarmSettingEnergyItemsCollectionChanged.
            retValue.CollectionChanged += new NotifyCollectionChangedEventHandler(AlarmSettingEnergyItemsCollectionChanged);

            var preTrip1Settings = new ObservableCollection<AlarmSettingValue>();
            preTrip1Settings.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsCollectionChanged);
            // Threshold range 60 to 95 in steps of 5 gives the eight values 60, 65, …, 95 in %Ir;
            // MaxLenght 3 fits "95".
            preTrip1Settings.Add(new AlarmSettingValue
            {
                ActualValue = _device.PreTripAlarmPickupThreshold,
                SavedValue = _device.PreTripAlarmPickupThreshold,
                AlarmSettingValueEnum = AlarmSettingValueEnum.PreTrip1PickupIrThreshold,
                Unit = SettingsAlarmsEnergyViewModel.ConstantIrUnit,
                Step = 5,
                Minimun = 60,
                Maximum = 95,
                MaxLenght = 3
            });
            // Time delay range 5 to 80 in steps of 5, shown with the %Tr unit.
            preTrip1Settings.Add(new AlarmSettingValue
            {
                ActualValue = _device.PreTripAlarmPickupTimedelay,
                SavedValue = _device.PreTripAlarmPickupTimedelay,
                AlarmSettingValueEnum = AlarmSettingValueEnum.PreTrip1PickupTrThreshold,
                Unit = SettingsAlarmsEnergyViewModel.ConstantTrUnit,
                Step = 5,
                Minimun = 5,
                Maximum = 80,
                MaxLenght = 3
            });
            // Pre-trip 1 has no visible on/off button, and SaveDeviceSettings writes no enable
            // flag for it; only its two values are saved.
            retValue.Add(new AlarmSettingEnergy
            {
                Setting = AlarmSettingEnum.PreTrip1AlarmSettings,
                SettingType = AlarmSettingTypeEnum.Alert,
                OnOffValue = _device.PreTripAlarmEnable,
                SavedOnOffValue = _device.PreTripAlarmEnable,
                IsOnOffButtonVisible = false,
                AlarmSettingsValueList = preTrip1Settings
            });

            var preTrip2Settings = new ObservableCollection<AlarmSettingValue>();
            preTrip2Settings.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsCollectionChanged);
            preTrip2Settings.Add(new AlarmSettingValue
            {
                ActualValue = _device.PreTripAlarm2PickupThreshold,
                SavedValue = _device.PreTripAlarm2PickupThreshold,
                AlarmSettingValueEnum = AlarmSettingValueEnum.PreTrip2PickupIrThreshold,
                Unit = SettingsAlarmsEnergyViewModel.ConstantIrUnit,
                Step = 5,
                Minimun = 60,
                Maximum = 95,
                MaxLenght = 3
            });
            preTrip2Settings.Add(new AlarmSettingValue
            {
                ActualValue = _device.PreTripAlarm2PickupTimedelay,
                SavedValue = _device.PreTripAlarm2PickupTimedelay,
                AlarmSettingValueEnum = AlarmSettingValueEnum.PreTrip2PickupTrThreshold,
                Unit = SettingsAlarmsEnergyViewModel.ConstantTrUnit,
                Step = 5,
                Minimun = 5,
                Maximum = 80,
                MaxLenght = 3
            });
            // Pre-trip 2 has a visible on/off button, and its enable flag is written as "Pre Trip
            // Alarm 2 Enable" when saved.
            retValue.Add(new AlarmSettingEnergy
            {
                Setting = AlarmSettingEnum.PreTrip2AlarmSettings,
                SettingType = AlarmSettingTypeEnum.Alert,
                OnOffValue = _device.PreTripAlarm2Enable,
                SavedOnOffValue = _device.PreTripAlarm2Enable,
                IsOnOffButtonVisible = true,
                AlarmSettingsValueList = preTrip2Settings
            });
            return retValue;
        }
        /// <summary>
        /// Returns false when nothing is edited, so the caller may change views at once. Otherwise
        /// it opens the confirmation popup, which receives the navigation to run after the user
        /// confirms, and returns true.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (IsSaveBannerVisible == false && GroupAlarms.Any(a => a.IsValueEdited) == false)
            {
                return false;
            }
            // Group alarm edits are checked separately from the banner, so they trigger the prompt
            // even if the banner was hidden.
            var popup = (ConfimOnScreenExitViewModel)this._mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel(), true, true);
            popup.SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);
            // Toggles visibility only when the popup is hidden, because ChangePopUpVisibility
            // switches the state rather than setting it.
            if (_mainWindowViewModel.PopUpVisibility is false)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            return true;
        }

        /// <summary>
        /// Keeps each AlarmSettingEnergy item subscribed while it is in the collection: added items
        /// are hooked and removed items unhooked. The as-cast assumes every item implements
        /// INotifyPropertyChanged.
        /// </summary>
        private void AlarmSettingEnergyItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    (newItem as INotifyPropertyChanged).PropertyChanged += AlarmSettingEnergyValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    (oldItem as INotifyPropertyChanged).PropertyChanged -= AlarmSettingEnergyValueChanged;
                }
            }
        }

        /// <summary>
        /// Does the same for the value lists inside each item, so a change to a single threshold
        /// also re-checks the banner.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    (newItem as INotifyPropertyChanged).PropertyChanged += AlarmSettingValueChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    (oldItem as INotifyPropertyChanged).PropertyChanged -= AlarmSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Fires on on/off changes and on any other property change of an item in a watched list.
        /// </summary>
        private void AlarmSettingEnergyValueChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not AlarmSettingEnergy)
            {
                return;
            }
            ShowPopupIfChangesWereMade();
        }
        /// <summary>
        /// Resets each item's on/off value and individual values to their saved values; each
        /// assignment triggers the handlers. The four lists must be non-null, which holds after
        /// Initialize.
        /// </summary>
        private void ChangesCanceledEvent(object? obj)
        {
            foreach (var settingItem in this.AlarmSettingList)
            {
                settingItem.OnOffValue = settingItem.SavedOnOffValue;
                foreach (var setting in settingItem.AlarmSettingsValueList)
                {
                    setting.ActualValue = setting.SavedValue;
                }
            }
            foreach (var settingItem in this.DipAndSwellSettingList)
            {
                settingItem.OnOffValue = settingItem.SavedOnOffValue;
                foreach (var setting in settingItem.AlarmSettingsValueList)
                {
                    setting.ActualValue = setting.SavedValue;
                }
            }
            foreach (var settingItem in this.HardwareSettingList)
            {
                settingItem.OnOffValue = settingItem.SavedOnOffValue;
                foreach (var setting in settingItem.AlarmSettingsValueList)
                {
                    setting.ActualValue = setting.SavedValue;
                }
            }
            foreach (var settingItem in this.CustomAlarmSettingList)
            {
                settingItem.OnOffValue = settingItem.SavedOnOffValue;
                foreach (var setting in settingItem.AlarmSettingsValueList)
                {
                    setting.ActualValue = setting.SavedValue;
                }
            }
            // Group alarms are rebuilt from the snapshot instead of being reset in place; through
            // the setter, this also refreshes the selected names.
            GroupAlarms = _device.GroupAlarms.Where(a => a.IsAvailable).Select(s => new GroupAlarmSetting(s)).ToList();

            // Set last so that the final state is hidden, whatever the handlers computed during
            // the resets.
            IsSaveBannerVisible = false;
        }

        /// <summary>
        /// Collects every edit into SettingsChanged in a fixed order: group alarms, pre-trip, dip
        /// and swell, hardware, then custom. The list is then handed to the save warning popup,
        /// which calls SaveDeviceSettings on confirmation or CancelSave.
        /// </summary>
        private void SaveChangesEvent(object? obj)
        {
            SettingsChanged = new List<EditedSetting>();
            // A group alarm edit becomes an "ON" or "OFF" entry under the GeneralHighAlarmSettings
            // type, with the alarm enum's name as its setting.
            var groupAlarms = GroupAlarms.Where(a => a.IsValueEdited).Select(g => new EditedSetting()
            {
                EditedValue = g.IsSelected ? "ON" : "OFF",
                SettingTypeEnum = AlarmSettingTypeEnum.GeneralHighAlarmSettings.ToString(),
                SettingEnum = g.Alarm.ToString()
            });
            SettingsChanged = SettingsChanged.Concat(groupAlarms).ToList();

            var ValuesPreAlarm = GetEditedValues(this.AlarmSettingList);
            SettingsChanged = SettingsChanged.Concat(ValuesPreAlarm).ToList();

            ValuesPreAlarm = GetEditedValues(this.DipAndSwellSettingList);
            SettingsChanged = SettingsChanged.Concat(ValuesPreAlarm).ToList();

            ValuesPreAlarm = GetEditedValues(this.HardwareSettingList);
            SettingsChanged = SettingsChanged.Concat(ValuesPreAlarm).ToList();

            ValuesPreAlarm = GetEditedValues(this.CustomAlarmSettingList);
            SettingsChanged = SettingsChanged.Concat(ValuesPreAlarm).ToList();

            // When nothing was edited, no popup opens and the command does nothing beyond
            // resetting SettingsChanged.
            if (SettingsChanged.Any())
            {
                var popup = (SaveAlarmSettingsWarningViewModel)this._mainWindowViewModel.ChangePopUp(new SaveAlarmSettingsWarningViewModel(this.SaveDeviceSettings,
                    this.CancelSave, "AlarmsEnergy"), true, true);
                if (_mainWindowViewModel.PopUpVisibility is false)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        /// <summary>
        /// Produces one entry for each item whose on/off state changed, followed by one entry for
        /// each changed value inside any item. An item with both kinds of change therefore yields
        /// several entries. Custom alarms are labelled by their CustomAlarmText, such as "Custom2",
        /// rather than by their type name.
        /// </summary>
        private IEnumerable<EditedSetting> GetEditedValues(ObservableCollection<AlarmSettingEnergy> settings)
        {
            List<EditedSetting> editedValues = new List<EditedSetting>();
            var newValues = settings.Where(a => a.IsValueEdited).Select(a => new EditedSetting()
            {
                EditedValue = a.OnOffValueText.ToString(),
                SettingEnum = a.Setting.ToString(),
                SettingTypeEnum = (a.SettingType == AlarmSettingTypeEnum.CustomAlarmSettings)
                  ? a.CustomAlarmText.ToString() : a.SettingType.ToString()
            });

            editedValues = editedValues.Concat(newValues).ToList();
            // Second pass: items are picked by value edits alone, independently of the first pass.
            foreach (AlarmSettingEnergy alarmSetting in settings.Where(a => a.AlarmSettingsValueList.Any(s => s.IsValueEdited)))
            {
                var valuesThreshold = alarmSetting.AlarmSettingsValueList.Where(s => s.IsValueEdited).Select(s => new EditedSetting()
                {
                    EditedValue = s.ActualValue,
                    SettingTypeEnum = (alarmSetting.SettingType == AlarmSettingTypeEnum.CustomAlarmSettings)
                   ? alarmSetting.CustomAlarmText.ToString() : alarmSetting.SettingType.ToString(),
                    SettingEnum = s.AlarmSettingValueEnum.ToString()
                });
                editedValues = editedValues.Concat(valuesThreshold).ToList();
            }
            return editedValues;

        }

        /// <summary>
        /// Sends three batches to the device. The first holds the enable flags for pre-trip 2, dip
        /// and swell; the second holds values mapped from SettingsChanged; the last holds the
        /// custom alarms together with the group alarm word. It then runs Initialize and verifies
        /// the read-back values against SettingsChanged.
        /// </summary>
        private void SaveDeviceSettings()
        {
            List<KeyValuePair<string, object>> dataToSet = new List<KeyValuePair<string, object>>();
            // On/off text is compared with "True" ignoring case, so "true" or "TRUE" becomes 1 and
            // any other text, including empty, becomes 0.
            var preAlarm2 = this.AlarmSettingList.FirstOrDefault(a => a.IsValueEdited && a.Setting == AlarmSettingEnum.PreTrip2AlarmSettings);
            if (preAlarm2 != null)
                dataToSet.Add(new KeyValuePair<string, object>("Pre Trip Alarm 2 Enable", string.Compare(preAlarm2.OnOffValue, "True", true, CultureInfo.CurrentCulture) == 0 ? 1 : 0));

            var dipSetting = this.DipAndSwellSettingList.FirstOrDefault(a => a.IsValueEdited && a.Setting == AlarmSettingEnum.DipSetting);
            if (dipSetting != null)
                dataToSet.Add(new KeyValuePair<string, object>("Dip Enable Setting", string.Compare(dipSetting.OnOffValue, "True", true, CultureInfo.CurrentCulture) == 0 ? 1 : 0));

            var swellSetting = this.DipAndSwellSettingList.FirstOrDefault(a => a.IsValueEdited && a.Setting == AlarmSettingEnum.SwellSetting);
            if (swellSetting != null)
                dataToSet.Add(new KeyValuePair<string, object>("Swell Enable Setting", string.Compare(swellSetting.OnOffValue, "True", true, CultureInfo.CurrentCulture) == 0 ? 1 : 0));
            // First batch: only enable flags. Value edits go through the second batch built below.
            this._deviceHandler.SetDataForProtectionSettings(dataToSet);

            dataToSet = new List<KeyValuePair<string, object>>();

            // Only entries whose SettingEnum parses as an AlarmSettingValueEnum with a case below
            // add anything. Group alarm and on/off entries usually fall through here and are
            // handled elsewhere.
            foreach (var setting in SettingsChanged)
            {
                if (setting.SettingEnum != null)
                {
                    Dictionary<string, int> AutotestSettings = new Dictionary<string, int>()
                    {
                        { ConstantAlarm, 0 }, { ConstantTrip, 1 }
                    };
                    // Overwrites EditedValue inside SettingsChanged, so ValidateSaveSettings later
                    // compares the read-back value with this normalized text.
                    setting.EditedValue = Utils.ReplaceCurrentSeparatorWithCultureSeparator(setting.EditedValue);

                    // A matched case adds one named key, with the edited text as its value, and
                    // continues to the next entry.
                    if (Enum.TryParse(setting.SettingEnum, out AlarmSettingValueEnum alarmSetting))
                    {
                        switch (alarmSetting)
                        {
                            case AlarmSettingValueEnum.PreTrip1PickupIrThreshold:
                                dataToSet.Add(new KeyValuePair<string, object>("Pre Trip Alarm Pickup Threshold", setting.EditedValue));
                                continue;
                            case AlarmSettingValueEnum.PreTrip1PickupTrThreshold:
                                dataToSet.Add(new KeyValuePair<string, object>("Pre Trip Alarm Pickup Timedelay", setting.EditedValue));
                                continue;
                            case AlarmSettingValueEnum.PreTrip2PickupIrThreshold:
                                dataToSet.Add(new KeyValuePair<string, object>("Pre Trip Alarm 2 Pickup Threshold", setting.EditedValue));
                                continue;
                            case AlarmSettingValueEnum.PreTrip2PickupTrThreshold:
                                dataToSet.Add(new KeyValuePair<string, object>("Pre Trip Alarm 2 Pickup Timedelay", setting.EditedValue));
                                continue;
                            case AlarmSettingValueEnum.SwellFactorSetting:
                                dataToSet.Add(new KeyValuePair<string, object>("Swell Factor Setting", setting.EditedValue));
                                continue;
                            case AlarmSettingValueEnum.DipFactorSetting:
                                dataToSet.Add(new KeyValuePair<string, object>("Dip Factor Setting", setting.EditedValue));

                                continue;
                            // Maps the chosen option to a number, for example "Trip" to 1. Any
                            // text that is not a key leaves value at its default of 0, the same as
                            // "Alarm".
                            case AlarmSettingValueEnum.AutotestProtection:
                                AutotestSettings.TryGetValue(setting.EditedValue, out int value);
                                dataToSet.Add(new KeyValuePair<string, object>("Autotest Protection", value));
                                continue;
                        }
                    }
                }
            }
            // Second batch. The same list object is passed to SetGroupAlarms below, which appends
            // the group word and sends the list again.
            this._deviceHandler.SetDataForProtectionSettings(dataToSet);

            var customAlarmsToSet = new List<CustomAlarmInfo>();
            try
            {
                // Every custom alarm in the list is looked at, edited or not, and only some are
                // sent. An exception stops the loop, but the entries collected before it are still
                // passed to SaveAllCustomAlarms.
                foreach (var alarmToEdit in CustomAlarmSettingList)
                {

                    // Starts with only the enable flag and index; the branch below fills in the
                    // identifier, thresholds and delays.
                    var customAlarmEntry = new CustomAlarmInfo()
                    {
                        CustomAlarmEnable = alarmToEdit.OnOffValue,
                        Index = alarmToEdit.Index,
                    };
                    // Enabled alarms, and any alarm with an edited value, are sent with all
                    // fields. Disabled alarms where only the on/off changed are sent with just
                    // enable and index, and the rest are not sent.
                    if (string.Compare(alarmToEdit.OnOffValue, "True", true, CultureInfo.CurrentCulture) == 0
                        || alarmToEdit.AlarmSettingsValueList.Any(alarm => alarm.IsValueEdited))
                    {
                        // Each lookup assumes the value list contains that kind of element; a
                        // missing one makes FirstOrDefault return null, and .ActualValue then
                        // throws into the catch below.
                        var type = alarmToEdit.AlarmSettingsValueList.FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmType).ActualValue;
                        var opt1 = alarmToEdit.AlarmSettingsValueList.FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmOption1).ActualValue;
                        var opt2 = alarmToEdit.AlarmSettingsValueList.FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmOption2).ActualValue;
                        var thresholdPickup = alarmToEdit.AlarmSettingsValueList.FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmPickupThreshold).ActualValue;
                        var thresholdDropout = alarmToEdit.AlarmSettingsValueList.FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmDropoutThreshold).ActualValue;
                        // The device identifier comes from the spreadsheet row matching the
                        // current type and both options, so changing type or options changes which
                        // ComId is written.
                        customAlarmEntry.CustomAlarmIdentifier = _configFromFile.FirstOrDefault(x => x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2).ComId;
                        customAlarmEntry.CustomAlarmEnable = alarmToEdit.OnOffValue;
                        var PickupDelayThreshold = alarmToEdit.AlarmSettingsValueList.FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmPickupDelay).ActualValue;
                        customAlarmEntry.PickupDelayThreshold = PickupDelayThreshold;
                        var DropoutDelayThreshold = alarmToEdit.AlarmSettingsValueList.FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmDropoutDelay).ActualValue;
                        customAlarmEntry.DropoutDelayThreshold = DropoutDelayThreshold;
                        // The resolution text controls how the thresholds are scaled to whole
                        // numbers below; the checks run one after another, so a resolution that
                        // matches several patterns is scaled once for each.
                        var resolutionString = _configFromFile.FirstOrDefault(x => x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2).ResolutionThreshold;
                        bool isDecimalThreshold = false;
                        // Resolution 0.01 multiplies by 100, for example "12.34" becomes "1234".
                        // Math.Round on a double rounds a midpoint to even, so "0.125" gives 12.5
                        // and then "12".
                        if (resolutionString.Contains("0,01") || resolutionString.Contains("0.01"))
                        {
                            thresholdPickup = Math.Round(Utils.TryConvertToDouble(thresholdPickup, out isDecimalThreshold) * 100).ToString();
                            thresholdDropout = Math.Round(Utils.TryConvertToDouble(thresholdDropout, out isDecimalThreshold) * 100).ToString();
                        }
                        // Resolution 0.5 counts half steps: "7.5" becomes 15.
                        if (resolutionString.Contains("0,5") || resolutionString.Contains("0.5"))
                        {
                            thresholdPickup = Math.Round(Utils.TryConvertToDouble(thresholdPickup, out isDecimalThreshold) * 2).ToString();
                            thresholdDropout = Math.Round(Utils.TryConvertToDouble(thresholdDropout, out isDecimalThreshold) * 2).ToString();
                        }
                        // Resolution 0.1 multiplies by 10: "2.3" becomes 23. The "0.10" and "0.1"
                        // patterns both match "0.10", but this single block runs once for it.
                        if (resolutionString.Contains("0,10") || resolutionString.Contains("0.10") || resolutionString.Contains("0,1") || resolutionString.Contains("0.1"))
                        {
                            thresholdPickup = Math.Round(Utils.TryConvertToDouble(thresholdPickup, out isDecimalThreshold) * 10).ToString();
                            thresholdDropout = Math.Round(Utils.TryConvertToDouble(thresholdDropout, out isDecimalThreshold) * 10).ToString();
                        }
                        // "-" marks a threshold that cannot be edited, and the spreadsheet minimum
                        // is sent in its place. The check sees the value after any scaling above.
                        if (thresholdPickup == "-")
                        {
                            customAlarmEntry.PickupThreshold = _configFromFile.FirstOrDefault(x => x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2).MinValueThreshold;
                        }
                        else
                        {
                            customAlarmEntry.PickupThreshold = thresholdPickup;
                        }
                        if (thresholdDropout == "-")
                        {
                            customAlarmEntry.DropoutThreshold = _configFromFile.FirstOrDefault(x => x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2).MinValueThreshold;
                        }
                        else
                        {
                            customAlarmEntry.DropoutThreshold = thresholdDropout;
                        }

                        customAlarmsToSet.Add(customAlarmEntry);
                    }
                    else if (alarmToEdit.IsValueEdited)
                    {
                        // A disabled alarm whose only change is its on/off state is sent with
                        // enable and index alone.
                        customAlarmsToSet.Add(customAlarmEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message goes to the info log and the full exception to the error log; the
                // save then goes on with whatever was collected.
                this._logger.Info("save custom alarm " + ex.Message);
                this._logger.Error(ex);
            }

            // The custom alarms are sent together in one call, whether or not the list is empty.
            this._deviceHandler.SaveAllCustomAlarms(customAlarmsToSet);
            // Encodes the group alarm edits and sends them along with the second batch, which is
            // still held in dataToSet.
            SetGroupAlarms(dataToSet);
            // Re-reads everything from the device, so the lists now show device values and every
            // item starts unedited.
            this.Initialize();
            // Must run after Initialize, because the validator is given the freshly read lists;
            // the returned entries are the edits that the device did not come back with.
            var unreadValues = this.ValidateSaveSettings();
            var verifyWindow = (VerifySettingsViewModel)this._mainWindowViewModel.ChangePopUp(new VerifySettingsViewModel(), true, true);
            verifyWindow.SetSaveStatus(!unreadValues.Any(), unreadValues);

        }
        /// <summary>
        /// Gives the validator copies of the lists as they are after the post-save Initialize. A
        /// setting is reported when the validator's read-back text, after separator normalization,
        /// differs from the saved EditedValue.
        /// </summary>
        private List<EditedSetting> ValidateSaveSettings()
        {
            var unreadValues = new List<EditedSetting>();
            this._saveSettingsValidator.AlarmSettingList = this.AlarmSettingList?.ToList();
            this._saveSettingsValidator.CustomAlarmSettingList = this.CustomAlarmSettingList?.ToList();
            this._saveSettingsValidator.DipAndSwellSettingList = this.DipAndSwellSettingList?.ToList();
            this._saveSettingsValidator.GroupAlarmSettingList = this.GroupAlarms;
            this._saveSettingsValidator.HardwareSettingList = this.HardwareSettingList?.ToList();
            foreach (EditedSetting setting in this.SettingsChanged)
            {
                var decimalValue = Utils.TryConvertToDecimal(setting.EditedValue, out bool result);
                var decimalReadValue = Utils.TryConvertToDecimal(setting.EditedValue, out bool resultReadValue);
                // The read-back value is normalized the same way EditedValue was before sending,
                // so a decimal separator alone does not flag a setting.
                var valueRead = Utils.ReplaceCurrentSeparatorWithCultureSeparator(this._saveSettingsValidator.ValidateSetting(setting));
                if (result & resultReadValue && decimalValue != decimalReadValue)
                {
                    unreadValues.Add(setting);
                }
                else if (setting.EditedValue != valueRead)
                {
                    unreadValues.Add(setting);
                }
            }
            return unreadValues;
        }
        /// <summary>
        /// Starts from the snapshot's group alarm string of '0'/'1' characters, writes the
        /// selection of each edited group alarm into its character position, and sends the result
        /// as a single number. Positions run from 0 to 49, so any edited alarm needs the string to
        /// be long enough, or the StringBuilder indexer throws.
        /// </summary>
        private void SetGroupAlarms(List<KeyValuePair<string, object>> dataToSet)
        {
            // Read again through GetProduct instead of _device; characters that were not edited
            // keep the device's state.
            var existingBinaryValue = new StringBuilder(ConstantsProperties.GetProduct().GeneralHighAlarmSetting);
            foreach (var groupAlarm in GroupAlarms.Where(a => a.IsValueEdited))
            {
                // Each alarm owns one fixed index, and selecting it writes '1' there while
                // clearing it writes '0'. Alarms without a case here change nothing.
                switch (groupAlarm.Alarm)
                {
                    case GroupAlarmSettingEnum.MaxValueIavgPosition:
                        existingBinaryValue[16] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIthdrPosition:
                        existingBinaryValue[15] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIthd3Position:
                        existingBinaryValue[14] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIthd2Position:
                        existingBinaryValue[11] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIthd1Position:
                        existingBinaryValue[13] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIPhasePosition:
                        existingBinaryValue[12] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIN3Position:
                        existingBinaryValue[10] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIN2Position:
                        existingBinaryValue[9] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueIN1Position:
                        existingBinaryValue[8] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueI3Position:
                        existingBinaryValue[7] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueI2Position:
                        existingBinaryValue[6] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueI1Position:
                        existingBinaryValue[4] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueFrequencyPosition:
                        existingBinaryValue[5] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueUhzthstPosition:
                        existingBinaryValue[3] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueUthstPosition:
                        existingBinaryValue[2] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueUhzPosition:
                        existingBinaryValue[1] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePfAveragePosition:
                        existingBinaryValue[40] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueTotalPfPosition:
                        existingBinaryValue[39] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePf3Position:
                        existingBinaryValue[38] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePf2Position:
                        existingBinaryValue[37] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePf1Position:
                        existingBinaryValue[36] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueAparentPWPosition:
                        existingBinaryValue[35] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueReactivePWPosition:
                        existingBinaryValue[34] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueActivePWPosition:
                        existingBinaryValue[33] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueActivePW3Position:
                        existingBinaryValue[32] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueActivePW2Position:
                        existingBinaryValue[31] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueActivePW1Position:
                        existingBinaryValue[30] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValueV3ThdPosition:
                        existingBinaryValue[29] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuPositionV2Thd:
                        existingBinaryValue[48] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePositionV1Thd:
                        existingBinaryValue[47] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePositionU23Thd:
                        existingBinaryValue[46] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePositionU31Thd:
                        existingBinaryValue[45] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePositionU12Thd:
                        existingBinaryValue[44] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePositionIaverageTHD:
                        existingBinaryValue[43] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePositionINTHD:
                        existingBinaryValue[42] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MaxValuePositionI1THD:
                        existingBinaryValue[41] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueVavgPosition:
                        existingBinaryValue[0] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueV3VarPosition:
                        existingBinaryValue[25] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueV2VarPosition:
                        existingBinaryValue[27] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueV1VarPosition:
                        existingBinaryValue[24] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueVminPosition:
                        existingBinaryValue[23] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueV3Position:
                        existingBinaryValue[20] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueV2Position:
                        existingBinaryValue[19] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueV1Position:
                        existingBinaryValue[17] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueVdLPosition:
                        existingBinaryValue[18] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueVzeroPosition:
                        existingBinaryValue[22] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValueViPosition:
                        existingBinaryValue[21] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValue3PFPositionV3UnbPf:
                        existingBinaryValue[26] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.MinValue2PFPositionV2UnbPf:
                        existingBinaryValue[28] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                    case GroupAlarmSettingEnum.UserDefineGroupAlarm:
                        existingBinaryValue[49] = groupAlarm.IsSelected ? '1' : '0';
                        break;
                }
            }
            // The text is reversed before conversion, so the character at index 0 ends up last in
            // the string given to FromBinaryToBigInt, and index 49 ends up first.
            var binaryWordWithAddedChanges = Utils.FromBinaryToBigInt(new string(existingBinaryValue.ToString().Reverse().ToArray()));
            // The word is sent as the decimal text of the big integer, since 50 positions can
            // exceed a 32-bit value.
            dataToSet.Add(new KeyValuePair<string, object>("General high alarm settings", binaryWordWithAddedChanges.ToString()));

            // This send carries the second batch a second time, with the group word appended.
            this._deviceHandler.SetDataForProtectionSettings(dataToSet);
        }
        /// <summary>
        /// Closes the save warning by toggling the popup's visibility; nothing is saved and the
        /// edits stay as they are.
        /// </summary>
        private void CancelSave()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        /// <summary>
        /// Builds the dip and swell entries, each with a single percentage factor and its own
        /// on/off button.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> DipAndSwellInitDefaultValues()
        {
            var retValue = new ObservableCollection<AlarmSettingEnergy>();
            retValue.CollectionChanged += new NotifyCollectionChangedEventHandler(AlarmSettingEnergyItemsCollectionChanged);
            // The nominal phase-to-phase voltage becomes the Multiplier on both factors; text that
            // does not convert gives 0.
            var vref = Utils.TryConvertToDecimal(this._device.GridNominalPhaseToPhaseVoltage, out bool resultVref);
            // Dip factor range 75 to 95 % in steps of 1; TypeOfSettings "udip" tags it for the
            // value control.
            var dipSetting = new AlarmSettingValue
            {
                ActualValue = _device.DipFactorSetting,
                SavedValue = _device.DipFactorSetting,
                AlarmSettingValueEnum = AlarmSettingValueEnum.DipFactorSetting,
                Unit = " %",
                Step = 1,
                Minimun = 75,
                Maximum = 95,
                MaxLenght = 3,
                TypeOfSettings = "udip",
                Multiplier = resultVref ? vref : 0
            };

            var newDipSettings = new ObservableCollection<AlarmSettingValue>();
            newDipSettings.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsCollectionChanged);
            newDipSettings.Add(dipSetting);

            retValue.Add(new AlarmSettingEnergy
            {
                Setting = AlarmSettingEnum.DipSetting,
                SettingType = AlarmSettingTypeEnum.DipSwell,
                OnOffValue = _device.DipEnableSetting,
                SavedOnOffValue = _device.DipEnableSetting,
                IsOnOffButtonVisible = true,
                AlarmSettingsValueList = newDipSettings
            });
            // Swell factor range 105 to 125 % in steps of 1, tagged "uswell".
            var swellSetting = new AlarmSettingValue
            {
                ActualValue = _device.SwellFactorSetting,
                SavedValue = _device.SwellFactorSetting,
                AlarmSettingValueEnum = AlarmSettingValueEnum.SwellFactorSetting,
                Unit = " %",
                Step = 1,
                Minimun = 105,
                Maximum = 125,
                MaxLenght = 3,
                TypeOfSettings = "uswell",
                Multiplier = resultVref ? vref : 0,
            };

            var newSwellSettings = new ObservableCollection<AlarmSettingValue>();
            newSwellSettings.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsCollectionChanged);
            newSwellSettings.Add(swellSetting);

            retValue.Add(new AlarmSettingEnergy
            {
                Setting = AlarmSettingEnum.SwellSetting,
                SettingType = AlarmSettingTypeEnum.DipSwell,
                OnOffValue = _device.SwellEnableSetting,
                SavedOnOffValue = _device.SwellEnableSetting,
                IsOnOffButtonVisible = true,
                AlarmSettingsValueList = newSwellSettings
            });
            return retValue;
        }

        /// <summary>
        /// Builds the single autotest entry. The outer collection gets no
        /// AlarmSettingEnergyItemsCollectionChanged handler, so only changes to its value, not to
        /// the entry itself, re-check the banner.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> HardwareInitDefaultValues()
        {
            ObservableCollection<AlarmSettingEnergy> retValue = new ObservableCollection<AlarmSettingEnergy>();

            // The value holds one of the HardwareAlarmOptions strings; no range or step is set.
            var autoTestAlarm = new AlarmSettingValue
            {
                ActualValue = _device.AutotestProtection,
                SavedValue = _device.AutotestProtection,
                AlarmSettingValueEnum = AlarmSettingValueEnum.AutotestProtection,
            };
            var autoTestAlarms = new ObservableCollection<AlarmSettingValue>();
            autoTestAlarms.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsCollectionChanged);
            autoTestAlarms.Add(autoTestAlarm);
            // On/off is fixed at "True" and its button hidden, so this entry only ever changes
            // through its value.
            retValue.Add(new AlarmSettingEnergy
            {
                Setting = AlarmSettingEnum.AutotestProtection,
                SettingType = AlarmSettingTypeEnum.General,
                OnOffValue = "True",
                SavedOnOffValue = "True",
                IsOnOffButtonVisible = false,
                AlarmSettingsValueList = autoTestAlarms
            });
            return retValue;
        }
        /// <summary>
        /// Builds one entry with seven linked values for each device custom alarm that matches a
        /// spreadsheet row and a known option pair. An exception stops the loop, and the entries
        /// built so far are returned.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> CustomAlarmInitDefaultValues()
        {
            var retValue = new ObservableCollection<AlarmSettingEnergy>();
            retValue.CollectionChanged += new NotifyCollectionChangedEventHandler(AlarmSettingEnergyItemsCollectionChanged);
            // Fills the relation maps and type list from _configFromFile, which
            // ImportSettingsFromFile must already have loaded.
            this.InitTypeOptionRelations();
            try
            {
                foreach (var item in _device.CustomAlarmList)
                {
                    // Device alarms are matched to spreadsheet rows by ComId; an alarm without a
                    // matching row is left out of the screen and is not saved.
                    var matchingConfigItem = _configFromFile.FirstOrDefault(x => x.ComId == item.CustomAlarmIdentifier);
                    if (matchingConfigItem != null)
                    {
                        // The type element carries the full type list and both relation maps, so
                        // the type and option lists can be rebuilt when a selection changes.
                        var element1 = new AlarmSettingValue
                        {
                            AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmType,
                            ActualValue = matchingConfigItem.TypeOfMeasure,
                            SavedValue = matchingConfigItem.TypeOfMeasure,
                            TypeList = new ObservableCollection<string>(_types),
                            Types = _types,
                            TypeOption1Relations = _typeOption1Relations,
                            TypeOption2Relations = _typeOption2Relations,
                            MaxLenght = 4,
                        };
                        var element2 = new AlarmSettingValue
                        {
                            AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmOption1,
                            ActualValue = matchingConfigItem.Option1,
                            SavedValue = matchingConfigItem.Option1,
                            TypeList = new ObservableCollection<string>(_types),
                        };
                        // Only alarms whose type has option 1 values and whose pair has option 2
                        // values get an entry. Restricted types and combinations whose rules fail
                        // are therefore left out.
                        if (_typeOption1Relations.ContainsKey(matchingConfigItem.TypeOfMeasure) &&
                                    _typeOption2Relations.ContainsKey(new Tuple<string, string>(matchingConfigItem.TypeOfMeasure, matchingConfigItem.Option1)))
                        {

                            element2.Option1List = new ObservableCollection<string>(_typeOption1Relations[matchingConfigItem.TypeOfMeasure]);
                            element2.Option2List = new ObservableCollection<string>(_typeOption2Relations[new Tuple<string, string>(matchingConfigItem.TypeOfMeasure, matchingConfigItem.Option1)]);
                            element2.Types = _types;
                            element2.TypeOption1Relations = _typeOption1Relations;
                            element2.TypeOption2Relations = _typeOption2Relations;
                            element2.MaxLenght = 4;

                            var element3 = new AlarmSettingValue
                            {
                                AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmOption2,
                                ActualValue = matchingConfigItem.Option2,
                                SavedValue = matchingConfigItem.Option2,
                                TypeList = new ObservableCollection<string>(_types),
                                Option1List = new ObservableCollection<string>(_typeOption1Relations[matchingConfigItem.TypeOfMeasure]),
                                Option2List = new ObservableCollection<string>(_typeOption2Relations[new Tuple<string, string>(matchingConfigItem.TypeOfMeasure, matchingConfigItem.Option1)]),
                                Types = _types,
                                TypeOption1Relations = _typeOption1Relations,
                                TypeOption2Relations = _typeOption2Relations,
                                MaxLenght = 4
                            };

                            // A default of "-" shows both thresholds as "-" and makes them
                            // read-only. Otherwise the device values are rounded to two decimals,
                            // for example "12.345" to "12.34", since decimal.Round rounds a
                            // midpoint to even.
                            string threshold;
                            bool readValue = false;
                            if (matchingConfigItem.PickUpAndDropOutThresholdDefault == "-")
                            {
                                threshold = matchingConfigItem.PickUpAndDropOutThresholdDefault;
                                readValue = true;
                            }
                            else
                            {
                                threshold = decimal.Round(Utils.TryConvertToDecimal(item.PickupThreshold, out _canConvert), 2).ToString();
                                readValue = false;
                            }
                            string dropoutThreshold;
                            if (matchingConfigItem.PickUpAndDropOutThresholdDefault == "-")
                            {
                                dropoutThreshold = matchingConfigItem.PickUpAndDropOutThresholdDefault;
                                readValue = true;
                            }
                            else
                            {
                                dropoutThreshold = decimal.Round(Utils.TryConvertToDecimal(item.DropoutThreshold, out _canConvert), 2).ToString();
                                readValue = false;
                            }
                            // Display formatting follows the resolution: 0.01 keeps two fractional
                            // digits, while 0.5 or 0.1 keeps one.
                            if (matchingConfigItem.ResolutionThreshold.Contains("0,01") || matchingConfigItem.ResolutionThreshold.Contains("0.01"))
                            {
                                threshold = Utils.ConvertToTwoFractionalDigitValue(threshold);
                                dropoutThreshold = Utils.ConvertToTwoFractionalDigitValue(dropoutThreshold);
                            }
                            if (matchingConfigItem.ResolutionThreshold.Contains("0,5") || matchingConfigItem.ResolutionThreshold.Contains("0.5") ||
                                matchingConfigItem.ResolutionThreshold.Contains("0,10") || matchingConfigItem.ResolutionThreshold.Contains("0.10") ||
                                matchingConfigItem.ResolutionThreshold.Contains("0,1") || matchingConfigItem.ResolutionThreshold.Contains("0.1")
                                )
                            {
                                threshold = Utils.ConvertToOneFractionalDigitValue(threshold);
                                dropoutThreshold = Utils.ConvertToOneFractionalDigitValue(dropoutThreshold);
                            }

                            // Pickup and dropout thresholds share the step and range from the
                            // spreadsheet; the step is the first number in the resolution text,
                            // and the range limits are decoded by CalculateMinMaxFromText.
                            var element4 = new AlarmSettingValue
                            {
                                Step = CalculateMultipleFromText(matchingConfigItem.ResolutionThreshold),
                                Minimun = CalculateMinMaxFromText(matchingConfigItem.MinValueThreshold),
                                Maximum = CalculateMinMaxFromText(matchingConfigItem.MaxValueThreshold),
                                AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmPickupThreshold,
                                ActualValue = threshold,
                                SavedValue = threshold,
                                MaxLenght = 5,
                                Unit = matchingConfigItem.FormaThreshold,
                                IsReadOnly = readValue
                            };
                            // The pickup and dropout delays step by 1 and share the time-delay
                            // range and unit from the row.
                            var element5 = new AlarmSettingValue
                            {
                                Step = 1,
                                Minimun = CalculateMinMaxFromText(matchingConfigItem.MinValueTimeDelay),
                                Maximum = CalculateMinMaxFromText(matchingConfigItem.MaxValueTimeDelay),
                                AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmPickupDelay,
                                ActualValue = item.PickupDelayThreshold,
                                SavedValue = item.PickupDelayThreshold,
                                MaxLenght = 5,
                                Unit = matchingConfigItem.FormaTimeDelay
                            };
                            var element6 = new AlarmSettingValue
                            {
                                Step = CalculateMultipleFromText(matchingConfigItem.ResolutionThreshold),
                                Minimun = CalculateMinMaxFromText(matchingConfigItem.MinValueThreshold),
                                Maximum = CalculateMinMaxFromText(matchingConfigItem.MaxValueThreshold),
                                AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmDropoutThreshold,
                                ActualValue = dropoutThreshold,
                                SavedValue = dropoutThreshold,
                                MaxLenght = 5,
                                Unit = matchingConfigItem.FormaThreshold,
                                IsReadOnly = readValue
                            };
                            var element7 = new AlarmSettingValue
                            {
                                Step = 1,
                                Minimun = CalculateMinMaxFromText(matchingConfigItem.MinValueTimeDelay),
                                Maximum = CalculateMinMaxFromText(matchingConfigItem.MaxValueTimeDelay),
                                AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmDropoutDelay,
                                ActualValue = item.DropoutDelayThreshold,
                                SavedValue = item.DropoutDelayThreshold,
                                MaxLenght = 5,
                                Unit = matchingConfigItem.FormaTimeDelay
                            };
                            // Each element is given references to its siblings and to the
                            // spreadsheet rows, so every element of the alarm can reach the rest
                            // of its group.
                            element4.DropoutValue = element6;
                            element4.Option2Setting = element3;
                            element6.PickUpValue = element4;
                            element6.Option2Setting = element3;
                            element1.Option1Setting = element2;
                            element1.Option2Setting = element3;
                            element1.PickUpValue = element4;
                            element1.PickUpDelayValue = element5;
                            element1.DropoutDelayValue = element7;
                            element1.DropoutValue = element6;
                            element1.CustomConfigList = _configFromFile;
                            element2.TypeSetting = element1;
                            element2.Option2Setting = element3;
                            element2.Option1Setting = element2;
                            element2.PickUpValue = element4;
                            element2.PickUpDelayValue = element5;
                            element2.DropoutDelayValue = element7;
                            element2.DropoutValue = element6;
                            element2.CustomConfigList = _configFromFile;
                            element3.TypeSetting = element1;
                            element3.Option1Setting = element2;
                            element3.Option2Setting = element3;
                            element3.PickUpValue = element4;
                            element3.PickUpDelayValue = element5;
                            element3.DropoutDelayValue = element7;
                            element3.DropoutValue = element6;
                            element3.CustomConfigList = _configFromFile;
                            // Added in a fixed order: type, option 1, option 2, pickup threshold,
                            // pickup delay, dropout threshold, dropout delay. Each value is
                            // subscribed to on Add through ItemsCollectionChanged.
                            var settingValues = new ObservableCollection<AlarmSettingValue>();
                            settingValues.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsCollectionChanged);
                            settingValues.Add(element1);
                            settingValues.Add(element2);
                            settingValues.Add(element3);
                            settingValues.Add(element4);
                            settingValues.Add(element5);
                            settingValues.Add(element6);
                            settingValues.Add(element7);

                            // The label is a resource keyed by the one-based index, for example
                            // index 0 gives "Custom1". A missing resource throws and ends the loop
                            // in the catch below.
                            retValue.Add(new AlarmSettingEnergy
                            {
                                DisplayTextCustomAlarm = Application.Current.FindResource(string.Format("Custom{0}", Convert.ToInt32(item.Index) + 1)).ToString(),
                                Setting = AlarmSettingEnum.CustomAlarmSetting,
                                SettingType = AlarmSettingTypeEnum.CustomAlarmSettings,
                                OnOffValue = item.CustomAlarmEnable,
                                SavedOnOffValue = item.CustomAlarmEnable,
                                IsOnOffButtonVisible = true,
                                AlarmSettingsValueList = settingValues,
                                CustomAlarmText = string.Format("Custom{0}", Convert.ToInt32(item.Index) + 1),
                                Index = item.Index,
                            });

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the partly built collection is still returned, so
                // the screen shows the alarms built before the failure.
                this._logger.Info("read custom alarm " + ex.Message);
                this._logger.Error(ex);
            }

            return retValue;
        }
        /// <summary>
        /// Turns a spreadsheet range limit into a number. Text containing "x" is a multiple of the
        /// device rating, for example "1.5 x In" with rating 630 gives 945. Text with "%" gives the
        /// number before it, for example "80%" gives 80. Text with "Fn" gives the nominal
        /// frequency, and any other text is converted directly.
        /// </summary>
        private decimal CalculateMinMaxFromText(string input)
        {
            decimal multiple;
            multiple = 0;
            // The check ignores case, so "X" also counts as a multiple. Only the number before the
            // first space is read, and only this branch normalizes the decimal separator first.
            if (input.ToLower().Contains("x"))
            {
                input = Utils.ReplaceCurrentSeparatorWithCultureSeparator(input);
                multiple = Utils.TryConvertToDecimal(input.Split(' ')[0], out bool result) * Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().Rating, out result);
            }
            else if (input.Contains("%"))
            {
                multiple = Utils.TryConvertToDecimal(input.Split('%')[0], out bool result);
            }
            else if (input.Contains("Fn"))
            {
                // Any number written beside "Fn" is ignored; the limit is the nominal frequency
                // itself.
                multiple = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().GridNominalFrequency, out _canConvert);
            }
            else
            {
                multiple = Utils.TryConvertToDecimal(input, out bool result);
            }
            return multiple;


        }

        /// <summary>
        /// Takes the first number in the text, with an optional "." or "," fraction. For example
        /// "step 0,01 A" gives "0,01", and text with no digits gives 1.
        /// </summary>
        private decimal CalculateMultipleFromText(string input)
        {
            string regex = @"\d+([\.\,]\d+)?";
            string value = Regex.Match(input, regex).Value;
            decimal multiple = 1;
            if (!string.IsNullOrEmpty(value))
            {
                multiple = Utils.TryConvertToDecimal(value, out bool result);
            }

            return multiple;
        }

        /// <summary>
        /// Rule 1 fails only when the external neutral voltage sensor is enabled and the external
        /// neutral current sensor is not.
        /// </summary>
        private bool CheckRule1()
        {
            if (ConstantsProperties.GetProduct().ExternalNeutralVoltageSensorEnable
                && !ConstantsProperties.GetProduct().ExternalNeutralCurrentSensorEnable)
                return false;
            return true;
        }
        /// <summary>
        /// Rule 2 passes with an external neutral voltage sensor or a four-pole device.
        /// </summary>
        private bool CheckRule2()
        {
            if (ConstantsProperties.GetProduct().ExternalNeutralVoltageSensorEnable
            || ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.Four)
                return true;
            return false;
        }
        /// <summary>
        /// Rule 3 passes with an external neutral current sensor or a four-pole device.
        /// </summary>
        private bool CheckRule3()
        {
            if (ConstantsProperties.GetProduct().ExternalNeutralCurrentSensorEnable
            || ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.Four)
                return true;
            return false;
        }

        /// <summary>
        /// Two passes over the spreadsheet rows. The first groups option 2 values under each (type,
        /// option 1) pair, keeping only rows whose rule passes. The second records, for each type,
        /// the option 1 values whose pair has at least one option 2, then lists each such type. The
        /// Current and Voltage option lists are then swapped for fixed orderings.
        /// </summary>
        private void InitTypeOptionRelations()
        {
            bool RuleFromComment;
            foreach (var it in this._configFromFile)
            {
                // Restricted types are skipped in both passes, so they never appear in any list.
                if (this._restrictedTypes.Contains(it.TypeOfMeasure))
                {
                    continue;
                }
                RuleFromComment = CheckRuleFromComment(it);

                // Duplicate option 2 values are ignored; a new pair is created only when the row's
                // rule passes, so a pair whose rows all fail never appears.
                if (this._typeOption2Relations.ContainsKey(new Tuple<string, string>(it.TypeOfMeasure, it.Option1)))
                {
                    if (!this._typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)].Contains(it.Option2) & RuleFromComment)
                    {
                        this._typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)].Add(it.Option2);
                    }
                }
                else if (RuleFromComment)
                {
                    this._typeOption2Relations.Add(new Tuple<string, string>(it.TypeOfMeasure, it.Option1), new List<string> { it.Option2 });
                }

            }
            // For "Power Factor" pairs that list both "Lagging" and "Leading", the values are
            // sorted by ordinal text order, which puts "Lagging" before "Leading".
            var filteredPowerFactor = this._typeOption2Relations.Where(s => string.Compare(s.Key.Item1, "Power Factor", true, CultureInfo.CurrentCulture) == 0);
            foreach (var pf in filteredPowerFactor)
            {
                if (pf.Value.Contains("Lagging") && pf.Value.Contains("Leading"))
                {
                    pf.Value.Sort();
                }
            }
            // Runs after the first pass because it needs to know which pairs ended up with option
            // 2 values.
            foreach (var it in this._configFromFile)
            {
                if (this._restrictedTypes.Contains(it.TypeOfMeasure))
                {
                    continue;
                }
                if (this._typeOption1Relations.ContainsKey(it.TypeOfMeasure))
                {
                    if (!this._typeOption1Relations[it.TypeOfMeasure].Contains(it.Option1))
                    {
                        if (this._typeOption2Relations.ContainsKey(new Tuple<string, string>(it.TypeOfMeasure, it.Option1)) &&
                             this._typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)] != null &&
                             this._typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)].Count > 0)
                        {
                            this._typeOption1Relations[it.TypeOfMeasure].Add(it.Option1);
                        }
                    }
                }
                else
                {
                    if (this._typeOption2Relations.ContainsKey(new Tuple<string, string>(it.TypeOfMeasure, it.Option1)) &&
                             this._typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)] != null &&
                             this._typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)].Count > 0)
                    {
                        this._typeOption1Relations.Add(it.TypeOfMeasure, new List<string> { it.Option1 });
                    }
                }
                // Types are listed in the order of their first row with a usable option 1.
                if (!this._types.Contains(it.TypeOfMeasure) && this._typeOption1Relations.ContainsKey(it.TypeOfMeasure))
                {
                    this._types.Add(it.TypeOfMeasure);
                }
            }

            // The fixed list replaces the Current options only when they hold exactly the same
            // set; if one item is missing or extra, the spreadsheet order stays.
            if (this._typeOption1Relations.ContainsKey(SettingsAlarmsEnergyViewModel.ConstantCurrent))
            {
                if (this._typeOption1Relations[SettingsAlarmsEnergyViewModel.ConstantCurrent].OrderBy(x => x).SequenceEqual(this.currentTypeOfMeasureOptions.OrderBy(y => y)))
                {
                    this._typeOption1Relations[SettingsAlarmsEnergyViewModel.ConstantCurrent] = this.currentTypeOfMeasureOptions;
                }
            }
            if (this._typeOption1Relations.ContainsKey(SettingsAlarmsEnergyViewModel.ConstantVoltage))
            {
                List<string> inputList = this._typeOption1Relations[SettingsAlarmsEnergyViewModel.ConstantVoltage];

                // With unbalance enabled, the fixed order is used only when the set matches
                // exactly. With it disabled, the list without unbalance replaces whatever the
                // spreadsheet gave.
                if (ConstantsProperties.GetProduct().IsUVnbaEnabled)
                {
                    if (inputList.OrderBy(x => x).SequenceEqual(this.voltageTypeOfMeasureOptions.OrderBy(y => y)))
                    {
                        this._typeOption1Relations[SettingsAlarmsEnergyViewModel.ConstantVoltage] = this.voltageTypeOfMeasureOptions;
                    }
                }
                else
                {
                    this._typeOption1Relations[SettingsAlarmsEnergyViewModel.ConstantVoltage] = this.voltageTypeOfMeasureOptionsWithoutUnbalance;
                }
            }
        }

        /// <summary>
        /// Clears the restricted types and adds "THD" when the device reports THD voltage as
        /// disabled; with it enabled, no type is restricted.
        /// </summary>
        private void InitRestrictedTypes()
        {
            if (_restrictedTypes == null)
            {
                _restrictedTypes = new List<string>();
            }
            else
            {
                _restrictedTypes.Clear();
            }
            if (_device.IsTHDVEnabled == false)
            {
                _restrictedTypes.Add(ConstantTHDTypeOfMeasure);
            }
        }
        /// <summary>
        /// The rule is found by searching the comment text, with "RULE 3" checked before "RULE 2"
        /// and "RULE 1". A comment naming several rules uses the first match in that order. No
        /// comment, or no rule, always passes.
        /// </summary>
        private bool CheckRuleFromComment(CustomAlarmConfigFileItem it)
        {
            if (it.Comment != null)
            {
                if (it.Comment.Contains("RULE 3"))
                {
                    return this.CheckRule3();
                }
                else if (it.Comment.Contains("RULE 2"))
                {
                    return this.CheckRule2();
                }
                else if (it.Comment.Contains("RULE 1"))
                {
                    return this.CheckRule1();
                }
            }
            return true;
        }

        /// <summary>
        /// Loads every row of every sheet in CustomAlarms.xlsx from the resources folder into
        /// _configFromFile. On failure it logs, shows a message and keeps the rows read up to that
        /// point.
        /// </summary>
        public void ImportSettingsFromFile()
        {
            _configFromFile = new List<CustomAlarmConfigFileItem>();
            try
            {
                // ExcelDataReader on .NET needs the code-page encodings registered before it reads
                // a workbook.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                using (var stream = System.IO.File.Open(System.IO.Path.Join(Bll.Implementations.DataService.RessourcesFolder, "CustomAlarms.xlsx"), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
                    {
                        // NextResult moves to the next worksheet, so rows from all sheets end up
                        // in one list.
                        do
                        {
                            while (reader.Read())
                            {
                                // Rows with an empty first cell are skipped, and so is any header
                                // row whose first cell is "Com Id".
                                if (reader.GetValue(0) != null && !reader.GetValue(0).ToString().Equals("Com Id"))
                                {
                                    string format = string.Empty;
                                    // Any threshold format containing "%" is reduced to "%"; other
                                    // text is kept as it is, and an empty cell leaves the format
                                    // empty.
                                    if (reader.GetValue(1) != null)
                                    {
                                        if (reader.GetValue(1).ToString().Contains("%"))
                                        {
                                            format = "%";
                                        }
                                        else
                                        {
                                            format = reader.GetValue(1).ToString();
                                        }
                                    }

                                    // Columns are read by position from 0 to 16. Every column but
                                    // the comment is converted with ToString without a null check,
                                    // so an empty cell among them throws and ends the import
                                    // through the catch.
                                    CustomAlarmConfigFileItem configItem = new CustomAlarmConfigFileItem()
                                    {
                                        ComId = reader.GetValue(0).ToString(),
                                        FormaThreshold = format,
                                        ResolutionThreshold = reader.GetValue(2).ToString(),
                                        MinValueThreshold = reader.GetValue(3).ToString(),
                                        MaxValueThreshold = reader.GetValue(4).ToString(),
                                        FormaTimeDelay = reader.GetValue(5).ToString(),
                                        ResolutionTimeDelay = reader.GetValue(6).ToString(),
                                        MinValueTimeDelay = reader.GetValue(7).ToString(),
                                        MaxValueTimeDelay = reader.GetValue(8).ToString(),
                                        PickUpAndDropOutThresholdDefault = reader.GetValue(9).ToString(),
                                        PickUpDelaydDefault = reader.GetValue(10).ToString(),
                                        DropOutDelaydDefault = reader.GetValue(11).ToString(),
                                        TypeOfMeasure = reader.GetValue(12).ToString(),
                                        Option1 = reader.GetValue(13).ToString(),
                                        Option2 = reader.GetValue(14).ToString(),
                                        Label = reader.GetValue(15).ToString(),
                                        Comment = reader.GetValue(16)?.ToString(),
                                    };

                                    _configFromFile.Add(configItem);
                                }

                            }
                        } while (reader.NextResult());
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and shows the localized message from the
                // "ErrorMessageGenerateReport" resource.
                LogManager.GetCurrentClassLogger().Error(ex);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }

        }
        #endregion Private methods
    }
}
