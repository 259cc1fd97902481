/*
 * Drives the basic maintenance settings page. It pulls maintenance data from the device through
 * IDeviceHandler, reads the resulting product from ConstantsProperties, formats the last and next
 * maintenance texts, and builds four observable lists of MaintenanceSetting items: the prealarm
 * enable flag, the time threshold, the operation cycle threshold and the trip option. Every item
 * added to those lists is watched, so any edit recomputes whether the save banner shows; saving
 * collects edited items, asks for confirmation in a popup, then writes the full set of maintenance
 * values to the breaker and reloads. Initialize must run before selections are compared, because
 * it builds the combo box lists and the localized zero items. A five second DispatcherTimer,
 * started in Awake and stopped in OnExit, rereads the device while no edit is pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Braroren.Selneren.Bll;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Views.Maintenance;

using NLog;

using App = System.Windows.Application;
using PrealarmSettings = Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings;

namespace Braroren.Selneren.UI.ViewModels.Maintenance
{
    /// <summary>
    /// Holds both the editable prealarm lists and the combo box selections that the Convert
    /// overrides near the end turn into seconds and cycle counts.
    /// </summary>
    public class SettingsMaintenanceBasicViewModel : SettingsMaintenanceBaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// A single space stands for the blank choice: it heads the operation cycles list, and both
        /// zero-item fields start with it until Initialize sets their localized text.
        /// </summary>
        private const string _sEmptyItem = " ";

        /// <summary>
        /// Created in the constructor but started only by Awake and stopped by OnExit, so nothing
        /// polls until the page is shown.
        /// </summary>
        private DispatcherTimer _dispatcherTimer = null;
        private string? _lastMaintenance;
        private string? _nextPreventiveMaintenanceTime;
        private string? _nextPreventiveMaintenanceOperationCycles;
        private string? _yearsSelectedItem;
        private string? _monthsSelectedItem;
        private List<string>? _yearsItemsSource;
        private List<string>? _monthsItemsSource;
        private List<string>? _trigger3ItemsSource;
        private string? _operationCyclesSelectedItem;
        private List<string>? _operationCyclesItemsSource;
        private bool _isDeviceConnected;
        private ObservableCollection<MaintenanceSetting> _trigger1SettingList;
        private ObservableCollection<MaintenanceSetting> _trigger3SettingList;
        private ObservableCollection<MaintenanceSetting> _trigger2SettingList;
        private ObservableCollection<MaintenanceSetting> _enableSettingList;
        /// <summary>
        /// Rebuilt from scratch on each save request from the items whose IsValueEdited is true.
        /// </summary>
        private IList<EditedSetting> _settingsChanged;
        private bool _isSaveBannerVisible;
        public override string Name => "SettingsMaintenanceBasicViewModel";
        public override string Title => "SettingsMaintenanceBasicViewModel";

        public string? LastMaintenance
        {
            get { return _lastMaintenance; }
            set
            {
                _lastMaintenance = value;
                OnPropertyChanged(nameof(LastMaintenance));
            }
        }

        public string? NextPreventiveMaintenanceTime
        {
            get { return _nextPreventiveMaintenanceTime; }
            set
            {
                _nextPreventiveMaintenanceTime = value;
                OnPropertyChanged(nameof(NextPreventiveMaintenanceTime));
            }
        }

        public string? NextPreventiveMaintenanceOperationCycles
        {
            get { return _nextPreventiveMaintenanceOperationCycles; }
            set
            {
                _nextPreventiveMaintenanceOperationCycles = value;
                OnPropertyChanged(nameof(NextPreventiveMaintenanceOperationCycles));
            }
        }

        public string? YearsSelectedItem
        {
            get => _yearsSelectedItem;
            set
            {
                _yearsSelectedItem = value;
                OnPropertyChanged(nameof(YearsSelectedItem));
                // IsResetPrealarmButtonEnabled reads this value, so the button state is refreshed
                // with it; MonthsSelectedItem raises no such notice because that check ignores
                // months.
                OnPropertyChanged(nameof(IsResetPrealarmButtonEnabled));
            }
        }

        public List<string>YearsItemsSource
        {
            get { return _yearsItemsSource; }
            set
            {
                _yearsItemsSource = value;
                OnPropertyChanged(nameof(YearsItemsSource));
            }
        }

        public string? MonthsSelectedItem
        {
            get => _monthsSelectedItem;
            set
            {
                _monthsSelectedItem = value;
                OnPropertyChanged(nameof(MonthsSelectedItem));
            }
        }

        public List<string>MonthsItemsSource
        {
            get { return _monthsItemsSource; }
            set
            {
                _monthsItemsSource = value;
                OnPropertyChanged(nameof(MonthsItemsSource));
            }
        }

        public List<string> Trigger3ItemsSource
        {
            get { return _trigger3ItemsSource; }
            set
            {
                _trigger3ItemsSource = value;
                OnPropertyChanged(nameof(Trigger3ItemsSource));
            }
        }

        public string? OperationCyclesSelectedItem
        {
            get => _operationCyclesSelectedItem;
            set
            {
                _operationCyclesSelectedItem = value;
                OnPropertyChanged(nameof(OperationCyclesSelectedItem));
                // Refreshes the reset button state for the same reason as YearsSelectedItem, since
                // the button check also reads this selection.
                OnPropertyChanged(nameof(IsResetPrealarmButtonEnabled));
            }
        }

        public List<string> OperationCyclesItemsSource
        {
            get { return _operationCyclesItemsSource; }
            set
            {
                _operationCyclesItemsSource = value;
                OnPropertyChanged(nameof(OperationCyclesItemsSource));
            }
        }

        /// <summary>
        /// Enabled only when a years entry other than the zero item and an operation cycles entry
        /// other than the blank are both picked; months are not considered and comparisons ignore
        /// case. For example, "2 years" with "5000 operation cycles" enables it, while the zero
        /// item such as "0 year" disables it whatever the cycles. Before Initialize the zero item
        /// is still the blank, so only an empty or blank years value disables it then.
        /// </summary>
        public override bool IsResetPrealarmButtonEnabled
        {
            get
            {
                return !string.IsNullOrEmpty(YearsSelectedItem) &&
                       String.Compare(YearsSelectedItem, _sZeroItemYears, true, CultureInfo.CurrentCulture) != 0 &&
                       !string.IsNullOrEmpty(OperationCyclesSelectedItem) &&
                       String.Compare(OperationCyclesSelectedItem, _sEmptyItem, true, CultureInfo.CurrentCulture) != 0;
            }
        }

        public ObservableCollection<MaintenanceSetting> Trigger3SettingList
        {
            get { return _trigger3SettingList; }
            set
            {
                _trigger3SettingList = value;
                OnPropertyChanged(nameof(Trigger3SettingList));
            }
        }
        public ObservableCollection<MaintenanceSetting> Trigger1SettingList
        {
            get { return _trigger1SettingList; }
            set
            {
                _trigger1SettingList = value;
                OnPropertyChanged(nameof(Trigger1SettingList));
            }
        }
        public ObservableCollection<MaintenanceSetting> Trigger2SettingList
        {
            get { return _trigger2SettingList; }
            set
            {
                _trigger2SettingList = value;
                OnPropertyChanged(nameof(Trigger2SettingList));
            }
        }

        public ObservableCollection<MaintenanceSetting> EnableSettingList
        {
            get { return _enableSettingList; }
            set
            {
                _enableSettingList = value;
                OnPropertyChanged(nameof(EnableSettingList));
            }
        }

        public IList<EditedSetting> SettingsChanged
        {
            get { return _settingsChanged; }
            set
            {
                _settingsChanged = value;
                OnPropertyChanged(nameof(SettingsChanged));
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

        public ICommand EraseHistoryCommand { get; set; }
        public ICommand ResetPrealarmCommand { get; set; }
        public ICommand LogMaintenanceSessionCommand { get; set; }
        public ICommand IncreaseValueCommand { get; set; }
        public ICommand DecreaseValueCommand { get; set; }
        public ICommand SaveChangesCommand { get; set; }
        public ICommand CancelSaveChangesCommand { get; set; }

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Initialize replaces these with "0 " plus the lowercased Year or Month resource text.
        /// Every zero-item comparison and reset uses these fields, so they must equal the first
        /// list entry apart from case.
        /// </summary>
        private string _sZeroItemYears = _sEmptyItem;
        private string _sZeroItemMonths = _sEmptyItem;

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException. The combo
        /// box lists start empty, which is what makes Initialize fill them, since it fills only
        /// lists whose count is zero.
        /// </summary>
        public SettingsMaintenanceBasicViewModel(IDeviceHandler deviceHandler, MainWindowViewModel mainWindowViewModel)
        {
            _deviceHandler = deviceHandler ?? throw new ArgumentNullException(nameof(deviceHandler));
            _mainWindowViewModel = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));

            // The first three commands ignore their parameter; Increase and Decrease cast theirs
            // to MaintenanceSetting, and the save and cancel handlers receive one but do not use
            // it.
            EraseHistoryCommand = new RelayCommand(x => { EraseHistory(); });
            ResetPrealarmCommand = new RelayCommand(x => { ResetPrealarm(); });
            LogMaintenanceSessionCommand = new RelayCommand(x => { LogMaintenanceSession(); });
            IncreaseValueCommand = new RelayCommand(IncreaseValueClick);
            DecreaseValueCommand = new RelayCommand(DecreaseValueClick);
            CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent);
            SaveChangesCommand = new RelayCommand(SaveChangesEvent);

            LastMaintenance = string.Empty;
            NextPreventiveMaintenanceTime = string.Empty;
            NextPreventiveMaintenanceOperationCycles = string.Empty;

            YearsSelectedItem = string.Empty;
            YearsItemsSource = new List<string>();

            MonthsSelectedItem = string.Empty;
            MonthsItemsSource = new List<string>();

            OperationCyclesSelectedItem = string.Empty;
            OperationCyclesItemsSource = new List<string>();

            // These two texts are also written by Trigger3SettingListInitValues and compared in
            // SaveDeviceSettings. A change here must be made in all three places, or a chosen trip
            // option will be sent as 0.
            Trigger3ItemsSource = new List<string>
            {
                "Disable",
                "Short Circuit Tripping"
            };
            
            // The timer is only created here; Awake starts it.
            InitDispatcher();
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                _isDeviceConnected = value;
                OnPropertyChanged(nameof(IsDeviceConnected));
                // IsDeviceNotConnected is derived from this value, so it is notified too.
                OnPropertyChanged(nameof(IsDeviceNotConnected));
            }
        }

        public bool IsDeviceNotConnected => !IsDeviceConnected;

        /// <summary>
        /// Reloads with the selections reset, then starts polling.
        /// </summary>
        public override void Awake()
        {
            UpdateMaintenanceViewData();
            _dispatcherTimer?.Start();
        }

        /// <summary>
        /// Can run more than once, as SaveDeviceSettings calls it after each save. Each list is
        /// built only while it is empty, so later calls leave the lists and zero items as they are
        /// and only hide the banner and reload.
        /// </summary>
        public override void Initialize()
        {
            IsSaveBannerVisible = false;

            // Produces twelve entries: "0 year", "1 year", then "2 years" to "11 years", with the
            // singular and plural words taken from the lowercased resources.
            if (YearsItemsSource?.Count == 0)
            {
                YearsItemsSource = new List<string>();
                var sIniYears = App.Current.FindResource(LocalizableStringKeys.Years).ToString().ToLower();
                var sIniYear = App.Current.FindResource(LocalizableStringKeys.Year).ToString().ToLower();

                if (YearsItemsSource != null)
                {
                    // Recorded so that zero checks and resets use exactly the text of the first
                    // entry.
                    _sZeroItemYears = "0 " + sIniYear;
                    YearsItemsSource.Add("0 " + sIniYear);
                    YearsItemsSource.Add("1 " + sIniYear);

                    for (int i = 2; i <= 11; i++)
                    {
                        YearsItemsSource.Add($"{i} {sIniYears}");
                    }
                }
            }

            // Same twelve-entry pattern for months, from "0 month" to "11 months".
            if (MonthsItemsSource?.Count == 0)
            {
                MonthsItemsSource = new List<string>();
                var sIniMonths = App.Current.FindResource(LocalizableStringKeys.Months).ToString().ToLower();
                var sIniMonth = App.Current.FindResource(LocalizableStringKeys.Month).ToString().ToLower();

                if (MonthsItemsSource != null)
                {
                    _sZeroItemMonths = "0 " + sIniMonth;
                    MonthsItemsSource.Add("0 " + sIniMonth);
                    MonthsItemsSource.Add("1 " + sIniMonth);

                    for (int i = 2; i <= 11; i++)
                    {
                        MonthsItemsSource.Add($"{i} {sIniMonths}");
                    }
                }
            }

            // The blank entry comes first, followed by eleven values from 5000 to 10000 in steps
            // of 500, such as "5500 operation cycles". ConvertOperationCyclesSelectedItemToInt
            // reads back only the number before the first space.
            if (OperationCyclesItemsSource?.Count == 0)
            {
                var sIniOperationCycles = App.Current.FindResource(LocalizableStringKeys.OperationCycles).ToString().ToLower();
                OperationCyclesItemsSource = new List<string>();
                if (OperationCyclesItemsSource != null)
                {
                    OperationCyclesItemsSource.Add(" ");

                    for (int i = 5000; i <= 10000; i += 500)
                    {
                        OperationCyclesItemsSource.Add($"{i} {sIniOperationCycles}");
                    }
                }
            }

            // Connection state is read before the reload, which reads it again after querying the
            // device.
            IsDeviceConnected = _deviceHandler.IsConnected();
            UpdateMaintenanceViewData();
        }

        /// <summary>
        /// The exception handler is attached to the Dispatcher of the thread that creates the
        /// timer. It therefore logs every unhandled exception on that dispatcher, not only those
        /// from Update, and does not mark them handled.
        /// </summary>
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += Update;
            // Five seconds between rereads; each tick queries the device three times through
            // UpdateMaintenanceViewData.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            _dispatcherTimer.Dispatcher.UnhandledException += delegate (object sender, DispatcherUnhandledExceptionEventArgs args)
            {
                _logger.Error(args.Exception);
            };
        }

        private void Update(object sender, EventArgs e)
        {
            // A tick would rebuild the lists over pending edits, so it waits while the banner
            // shows; the combo box selections are put back after the reread.
            if (IsSaveBannerVisible)
                return;
            // The selections have to be saved because the Trigger1 and Trigger2 list builders
            // assign YearsSelectedItem, MonthsSelectedItem and OperationCyclesSelectedItem from
            // device values even when resetValues is false.
            var (years, months, cycles) = (YearsSelectedItem, MonthsSelectedItem, OperationCyclesSelectedItem);
            UpdateMaintenanceViewData(false);
            (YearsSelectedItem, MonthsSelectedItem, OperationCyclesSelectedItem) = (years, months, cycles);
        }

        /// <summary>
        /// Queries the device, then reads the cached product; when GetProduct returns null, only
        /// IsDeviceConnected changes. This is the one refresh path for Awake, Initialize, the timer
        /// and both completion callbacks.
        /// </summary>
        private void UpdateMaintenanceViewData(bool resetValues = true)
        {
            _deviceHandler.ReadAllDataForMaintenancePage();
            _deviceHandler.ReadAllDataForHomePage();
            _deviceHandler.ReadTimestamp();

            IsDeviceConnected = _deviceHandler.IsConnected();
            var product = ConstantsProperties.GetProduct();
            if (product != null)
            {
                // Device times are seconds counted from 1 January 2000, so every date starts at
                // that base and adds seconds. For example, a LastMaintenance of 86400 gives 2
                // January 2000.
                DateTime dtLastMaintenance = new(2000, 1, 1);
                DateTime dtCurrentTimestamp = new(2000, 1, 1);
                DateTime dtNextMaintenance = new(2000, 1, 1);

                // A missing, unparsable, zero or negative value falls back to the
                // MaintenanceTypeOther text instead of a date.
                if (!string.IsNullOrEmpty(product.LastMaintenance) && double.TryParse(product.LastMaintenance, NumberStyles.Any, CultureInfo.InvariantCulture, out var dSeconds) && dSeconds > 0)
                {
                    dtLastMaintenance = dtLastMaintenance.AddSeconds(dSeconds);
                    LastMaintenance = $"{dtLastMaintenance.ToShortDateString()} - {MaintenanceTypeConverter.GetEMaintenanceTypeAsString(product.MaintenanceType)}";
                }
                else
                {
                    LastMaintenance = App.Current.FindResource(LocalizableStringKeys.MaintenanceTypeOther).ToString();
                }

                // The next date is shown only when the indicator is enabled, both countdowns are
                // non-empty, and both the time countdown and TimestampUser parse. The cycle
                // countdown is only checked for emptiness and is shown as its raw text.
                bool bCalculationDone = false;
                if (product.MaintenanceIndicatorEnable && !string.IsNullOrEmpty(product.MaintenanceOperatingTimeCountdown) && !string.IsNullOrEmpty(product.MaintenanceOperationCycleCountdown)
                    && double.TryParse(product.MaintenanceOperatingTimeCountdown, NumberStyles.Any, CultureInfo.InvariantCulture, out dSeconds) && double.TryParse(product.TimestampUser, NumberStyles.Any, CultureInfo.InvariantCulture, out var dCurrentTimestamp))
                {
                    // Now is the base plus TimestampUser, and the next maintenance is the base
                    // plus TimestampUser plus the remaining countdown. Example: a timestamp of 0
                    // and a countdown of 31,622,400 seconds (366 days, as 2000 is a leap year)
                    // give 1 January 2001.
                    dtCurrentTimestamp = dtCurrentTimestamp.AddSeconds(dCurrentTimestamp);
                    dtNextMaintenance = dtNextMaintenance.AddSeconds(dCurrentTimestamp);
                    dtNextMaintenance = dtNextMaintenance.AddSeconds(dSeconds);

                    // The same-day test also admits a next date that falls earlier today, as a
                    // small negative countdown would give; any earlier day falls through to
                    // NotSpecified.
                    if ((dtCurrentTimestamp.Year == dtNextMaintenance.Year && dtCurrentTimestamp.Month == dtNextMaintenance.Month && dtCurrentTimestamp.Day == dtNextMaintenance.Day) || dtCurrentTimestamp < dtNextMaintenance)
                    {
                        bCalculationDone = true;
                        var dateDiff = new DateDifference(dtCurrentTimestamp, dtNextMaintenance);

                        // Uses the singular resource for 0 and 1 and the plural for anything else,
                        // so 0 and 1 read "year" and 2 reads "years"; months and days follow the
                        // same rule.
                        var sYearResource = dateDiff.Years != 1 && dateDiff.Years != 0 ? App.Current.FindResource(LocalizableStringKeys.Years).ToString() : App.Current.FindResource(LocalizableStringKeys.Year).ToString();
                        var sMonthResource = dateDiff.Months != 1 && dateDiff.Months != 0 ? App.Current.FindResource(LocalizableStringKeys.Months).ToString() : App.Current.FindResource(LocalizableStringKeys.Month).ToString();
                        var sDaysResource = dateDiff.Days != 1 && dateDiff.Days != 0 ? App.Current.FindResource(LocalizableStringKeys.Days).ToString() : App.Current.FindResource(LocalizableStringKeys.Day).ToString();
                        // In this custom format the slashes stand for the current culture's date
                        // separator, so the bracketed date may show dots or dashes instead.
                        NextPreventiveMaintenanceTime = $"{App.Current.FindResource(LocalizableStringKeys.InShort)} "
                            + $"{dateDiff.Years} {sYearResource.ToLower()} "
                            + $"{dateDiff.Months} {sMonthResource.ToLower()} "
                            + $"{dateDiff.Days} {sDaysResource.ToLower()} "
                            + $"({dtNextMaintenance.ToString("dd/MM/yyyy", CultureInfo.CurrentCulture)})";
                        NextPreventiveMaintenanceOperationCycles = $"{App.Current.FindResource(LocalizableStringKeys.Or)} " + $"{product.MaintenanceOperationCycleCountdown} {App.Current.FindResource(LocalizableStringKeys.OperationCycles).ToString().ToLower()}";
                    }
                }

                // Covers a disabled indicator, parse failures and past dates; the cycles text is
                // cleared so no stale "or" line remains.
                if (!bCalculationDone)
                {
                    NextPreventiveMaintenanceTime = App.Current.FindResource(LocalizableStringKeys.NotSpecified).ToString();
                    NextPreventiveMaintenanceOperationCycles = "";
                }

                // The Trigger1 and Trigger2 builders below assign these same three properties
                // again from the product values, so those values are what remain selected.
                if (resetValues)
                {
                    YearsSelectedItem = _sZeroItemYears;
                    MonthsSelectedItem = _sZeroItemMonths;
                    OperationCyclesSelectedItem = _sEmptyItem;
                }

                // Each list is replaced by a fresh one from its builder, and each replacement
                // raises its own change notification. The builders hook CollectionChanged before
                // adding items, so every new item is watched for edits.
                EnableSettingList = new ObservableCollection<MaintenanceSetting>();
                EnableSettingList = EnableSettingListInitValues();

                Trigger1SettingList = new ObservableCollection<MaintenanceSetting>();
                Trigger1SettingList = Trigger1SettingListInitValues();

                Trigger2SettingList = new ObservableCollection<MaintenanceSetting>();
                Trigger2SettingList = Trigger2SettingListInitValues();

                Trigger3SettingList = new ObservableCollection<MaintenanceSetting>();
                Trigger3SettingList = Trigger3SettingListInitValues();

                // Recomputed only after all four lists are rebuilt, since every rebuilt item's
                // IsValueEdited takes part.
                ShowPopupIfChangesWereMade();
            }
        }

        /// <summary>
        /// Keeps item subscriptions in step with the list: added items get
        /// MaintenanceSettingValueChanged and removed items lose it. Items are cast with as, so
        /// they are expected to implement INotifyPropertyChanged.
        /// </summary>
        private void MaintenanceSettingItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var newItem in e.NewItems)
                    (newItem as INotifyPropertyChanged).PropertyChanged += MaintenanceSettingValueChanged;
            if (e.OldItems != null)
                foreach (var oldItem in e.OldItems)
                    (oldItem as INotifyPropertyChanged).PropertyChanged -= MaintenanceSettingValueChanged;
        }

        /// <summary>
        /// Any property change on any watched item reevaluates all four lists, so the banner
        /// follows edits and cancels alike; the matched value is used only for the type test.
        /// </summary>
        private void MaintenanceSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is MaintenanceSetting value))
                return;

            ShowPopupIfChangesWereMade();
        }

        /// <summary>
        /// Builds one item whose values are bool text, "True" or "False"; SaveDeviceSettings maps
        /// "True" to 1, ignoring case.
        /// </summary>
        private ObservableCollection<MaintenanceSetting> EnableSettingListInitValues()
        {
            var product = ConstantsProperties.GetProduct();
            var observableCollectionTemp = new ObservableCollection<MaintenanceSetting>();
            observableCollectionTemp.CollectionChanged += MaintenanceSettingItemsCollectionChanged;

            var maintenanceSetting = new MaintenanceSetting
            {
                MaintenanceType = nameof(VMaintenanceSettingType.Prealarms),
                MaintenanceTypeEnum = PrealarmSettings.PrealarmOptionEnum.Enable,
                ActualValue = product.MaintenanceIndicatorEnable.ToString(),
                SavedValue = product.MaintenanceIndicatorEnable.ToString()
            };

            observableCollectionTemp.Add(maintenanceSetting);
            return observableCollectionTemp;
        }
        /// <summary>
        /// Splits the stored operating time threshold into a years item and a months item, tagged
        /// with the Observation values "Years" and "Month" that CalculateTimeThreshold matches to
        /// rebuild the seconds. The texts follow the combo box forms, so 2 years and 6 months give
        /// "2 years" and "6 months".
        /// </summary>
        private ObservableCollection<MaintenanceSetting> Trigger1SettingListInitValues()
        {
            var product = ConstantsProperties.GetProduct();
            var observableCollectionTemp = new ObservableCollection<MaintenanceSetting>();
            observableCollectionTemp.CollectionChanged += MaintenanceSettingItemsCollectionChanged;

            string itemValue;
            string savedValue;
            var isZeroYearsAdded = false;
            var years = PrealarmSettings.TimeThresholdConverter.GetYearsFromSeconds(product.MaintenanceOperatingTimeThreshold);
            itemValue = years.ToString();
            // 0 and 1 both take the singular resource text, giving "0 year" and "1 year" with
            // identical shown and saved values.
            if (years == 0)
            {
                itemValue = itemValue + " " + App.Current.FindResource("Year").ToString().ToLower();
                savedValue = itemValue;
            }
            else if (years == 1)
            {
                itemValue = itemValue + " " + App.Current.FindResource("Year").ToString().ToLower();
                savedValue = itemValue;
            }
            else
            {
                var sLocalizableYears = App.Current.FindResource(LocalizableStringKeys.Years).ToString().ToLower();
                // The combo box stops at 11 years, so a larger value is shown as "11 years" while
                // SavedValue keeps the real count. For example, 15 years gives an ActualValue of
                // "11 years" and a SavedValue of "15 years"; the flag then caps months as well.
                if (years > 11)
                {
                    isZeroYearsAdded = true;
                    savedValue = itemValue;
                    years = 11;

                    itemValue = years.ToString();
                    itemValue = itemValue + " " + sLocalizableYears;
                    savedValue = savedValue + " " + sLocalizableYears;
                }
                else
                {
                    itemValue = itemValue + " " + sLocalizableYears;
                    savedValue = itemValue;
                }
            }

            // Selects the shown text in the combo box, which is why Update has to restore the
            // user's choice after a reread.
            YearsSelectedItem = itemValue;

            var year = new MaintenanceSetting
            {
                MaintenanceType = nameof(VMaintenanceSettingType.Prealarms),
                MaintenanceTypeEnum = PrealarmSettings.PrealarmOptionEnum.Trigger1,
                ActualValue = itemValue,
                SavedValue = savedValue,
                Observation = "Years"
            };

            observableCollectionTemp.Add(year);

            var months = PrealarmSettings.TimeThresholdConverter.GetMonthsFromSeconds(product.MaintenanceOperatingTimeThreshold);
            itemValue = months.ToString();
            if (months == 0)
            {
                itemValue = itemValue + " " + App.Current.FindResource("Month").ToString().ToLower();
                savedValue = itemValue;
            }
            else if (months == 1)
            {
                itemValue = itemValue + " " + App.Current.FindResource("Month").ToString().ToLower();
                savedValue = itemValue;
            }
            else
            {
                var sLocalizeMonths = App.Current.FindResource(LocalizableStringKeys.Months).ToString().ToLower();
                // Only the plural branch applies the cap. With years above 11, months of 2 or more
                // become "11 months" in ActualValue with the real count in SavedValue, while 0 or
                // 1 month stay unchanged. Example: 15 years and 5 months give "11 months" against
                // "5 months".
                if (isZeroYearsAdded)
                {
                    months = 11;
                    savedValue = itemValue;

                    itemValue = months.ToString();
                    itemValue = itemValue + " " + sLocalizeMonths;
                    savedValue = savedValue + " " + sLocalizeMonths;
                }
                else
                {
                    itemValue = itemValue + " " + sLocalizeMonths;
                    savedValue = itemValue;
                }
            }

            MonthsSelectedItem = itemValue;

            var month = new MaintenanceSetting
            {
                MaintenanceType = nameof(VMaintenanceSettingType.Prealarms),
                MaintenanceTypeEnum = PrealarmSettings.PrealarmOptionEnum.Trigger1,
                ActualValue = itemValue,
                SavedValue = savedValue,
                Observation = "Month"
            };

            observableCollectionTemp.Add(month);
            return observableCollectionTemp;
        }
        /// <summary>
        /// Builds one item holding the raw cycle threshold as plain digits, such as "5000". Its
        /// Minimun, Maximum and Step bound the Increase and Decrease commands to the range 100
        /// through 10000 in steps of 100.
        /// </summary>
        private ObservableCollection<MaintenanceSetting> Trigger2SettingListInitValues()
        {
            var product = ConstantsProperties.GetProduct();
            var observableCollectionTemp = new ObservableCollection<MaintenanceSetting>();
            observableCollectionTemp.CollectionChanged += MaintenanceSettingItemsCollectionChanged;

            var itemValue = product.MaintenanceOperationCycleThreshold.ToString();
            // ConvertOperationCyclesSelectedItemToInt reads only the text before the first space,
            // so this bare number converts as it is; "5000" gives 5000.
            OperationCyclesSelectedItem = itemValue;

            var operationCycle = new MaintenanceSetting
            {
                MaintenanceType = nameof(VMaintenanceSettingType.Prealarms),
                MaintenanceTypeEnum = PrealarmSettings.PrealarmOptionEnum.Trigger2,
                ActualValue = itemValue,
                SavedValue = itemValue,
                Minimun = 100,
                Maximum = 10000,
                Step = 100,
                MaxLenght = 5
            };

            observableCollectionTemp.Add(operationCycle);
            return observableCollectionTemp;
        }

        /// <summary>
        /// Maps MaintenanceTripEnable to one of the two Trigger3ItemsSource texts.
        /// SaveDeviceSettings maps it back, sending 1 for "Short Circuit Tripping" and 0 for
        /// anything else.
        /// </summary>
        private ObservableCollection<MaintenanceSetting> Trigger3SettingListInitValues()
        {
            var product = ConstantsProperties.GetProduct();
            var observableCollectionTemp = new ObservableCollection<MaintenanceSetting>();
            observableCollectionTemp.CollectionChanged += MaintenanceSettingItemsCollectionChanged;

            string itemValue;
            if (!product.MaintenanceTripEnable)
                itemValue = "Disable";
            else
                itemValue = "Short Circuit Tripping";

            var shortCircuitTripping = new MaintenanceSetting
            {
                MaintenanceType = nameof(VMaintenanceSettingType.Prealarms),
                MaintenanceTypeEnum = PrealarmSettings.PrealarmOptionEnum.Trigger3,
                ActualValue = itemValue,
                SavedValue = itemValue
            };

            observableCollectionTemp.Add(shortCircuitTripping);
            return observableCollectionTemp;
        }

        /// <summary>
        /// Copies each SavedValue back into ActualValue across the four lists. Any property change
        /// this raises goes through MaintenanceSettingValueChanged, and the banner is hidden at the
        /// end regardless.
        /// </summary>
        private void ChangesCanceledEvent(object obj)
        {
            foreach (var enableSetting in EnableSettingList)
            {
                enableSetting.ActualValue = enableSetting.SavedValue;
            }
            foreach (var trigger3Setting in Trigger3SettingList)
            {
                trigger3Setting.ActualValue = trigger3Setting.SavedValue;
            }

            foreach (var trigger2Setting in Trigger2SettingList)
            {
                trigger2Setting.ActualValue = trigger2Setting.SavedValue;
            }
            foreach (var trigger1Setting in Trigger1SettingList)
            {
                trigger1Setting.ActualValue = trigger1Setting.SavedValue;
            }

            IsSaveBannerVisible = false;
        }

        /// <summary>
        /// Gathers edited items in the order enable, time, cycles, trip; when nothing is edited,
        /// nothing happens. Otherwise a warning popup is set up with SaveDeviceSettings as its
        /// confirm action and CancelSave as its cancel action. Visibility is changed only when the
        /// popup is not already shown.
        /// </summary>
        private void SaveChangesEvent(object obj)
        {
            SettingsChanged = new List<EditedSetting>();
            var editedValues = GetEditedValues(EnableSettingList);
            SettingsChanged = SettingsChanged.Concat(editedValues).ToList();

            editedValues = GetEditedValues(Trigger1SettingList);
            SettingsChanged = SettingsChanged.Concat(editedValues).ToList();

            editedValues = GetEditedValues(Trigger2SettingList);
            SettingsChanged = SettingsChanged.Concat(editedValues).ToList();

            editedValues = GetEditedValues(Trigger3SettingList);
            SettingsChanged = SettingsChanged.Concat(editedValues).ToList();

            if (SettingsChanged.Any())
            {
                var saveAlarmSettingsWarningViewModel = new SaveAlarmSettingsWarningViewModel(SaveDeviceSettings, CancelSave, nameof(VSettingsBasicAlarmType.Maintenance));
                _mainWindowViewModel.ChangePopUp(saveAlarmSettingsWarningViewModel);

                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        /// <summary>
        /// ToList runs the filter immediately, so the result reflects the values at save time
        /// rather than when it is enumerated later. An empty list of settings gives an empty
        /// result.
        /// </summary>
        private IEnumerable<EditedSetting> GetEditedValues(ObservableCollection<MaintenanceSetting> settings)
        {
            List<EditedSetting> list = new();

            var editedValues = settings.Where(a => a.IsValueEdited).
                    Select(a => new EditedSetting { EditedValue = a.ActualValue.ToString(), SettingEnum = a.MaintenanceTypeEnum.ToString(), SettingTypeEnum = a.MaintenanceType });

            return list.Concat(editedValues).ToList();
        }

        /// <summary>
        /// Reads the leading number of the "Years" and "Month" items, so "2 years" and "6 months"
        /// give 2 and 6, and lets TimeThresholdConverter turn them into seconds. The Observation
        /// match ignores case, and text that fails to parse counts as 0 because TryParse sets its
        /// result to 0 on failure.
        /// </summary>
        private decimal CalculateTimeThreshold()
        {
            var years = 0;
            var months = 0;
            foreach (var trigger1Setting in Trigger1SettingList)
            {
                if (String.Compare(trigger1Setting.Observation, "Years", true, CultureInfo.CurrentCulture) == 0)
                {
                    int.TryParse(trigger1Setting.ActualValue.Split(" ")[0], NumberStyles.Any, CultureInfo.InvariantCulture, out years);
                }

                if (String.Compare(trigger1Setting.Observation, "Month", true, CultureInfo.CurrentCulture) == 0)
                {
                    int.TryParse(trigger1Setting.ActualValue.Split(" ")[0], NumberStyles.Any, CultureInfo.InvariantCulture, out months);
                }
            }

            return PrealarmSettings.TimeThresholdConverter.GetSeconds(years, months);
        }

        /// <summary>
        /// Sends every maintenance value, not only the edited ones, as named key and value pairs.
        /// Enable and trip are sent as 1 or 0, and the time threshold goes with its enable entry
        /// set to 1. The cycle threshold and its enable entry are sent only when its text parses as
        /// a decimal.
        /// </summary>
        private void SaveDeviceSettings()
        {
            var deviceSettings = new List<KeyValuePair<string, object>>();

            foreach (var enableSetting in EnableSettingList)
            {
                // The key strings are passed unchanged to SendDataToBreaker.
                deviceSettings.Add(new KeyValuePair<string, object>("Maintenance indicator enable",
                String.Compare(enableSetting.ActualValue, "True", true, CultureInfo.CurrentCulture) == 0
                    ? 1
                    : 0));
            }

            decimal operatingTimeThreshold = CalculateTimeThreshold();
            // These two entries are added unconditionally, so the list is never empty below, and
            // the status reset and the send always run.
            deviceSettings.Add(new KeyValuePair<string, object>("Maintenance operating time enable", 1));
            deviceSettings.Add(new KeyValuePair<string, object>("Maintenance operating time threshold", operatingTimeThreshold));

            foreach (var trigger2Setting in Trigger2SettingList)
            {
                // NumberStyles.Any with the invariant culture accepts both "5000" and "5,000" as
                // 5000.
                if (decimal.TryParse(trigger2Setting.ActualValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var itemValue))
                {
                    deviceSettings.Add(new KeyValuePair<string, object>("Maintenance operation cycle enable", 1));
                    deviceSettings.Add(new KeyValuePair<string, object>("Maintenance operation cycle threshold", itemValue));
                }
            }

            foreach (var trigger3Setting in Trigger3SettingList)
            {
                deviceSettings.Add(new KeyValuePair<string, object>("Maintenance trip enable",
                    String.Compare(trigger3Setting.ActualValue, "Short Circuit Tripping", true, CultureInfo.CurrentCulture) == 0
                        ? 1
                        : 0));
            }

            if (deviceSettings.Any())
            {
                // The maintenance status is reset before the new values are sent.
                _deviceHandler.ResetMaintenanceStatus();
                _deviceHandler.SendDataToBreaker(deviceSettings);
            }

            // After the write, Initialize hides the banner and reloads from the device, then the
            // banner is recomputed from the fresh lists.
            _deviceHandler.RefreshMaintenanceDateForAcbBasic();
            Initialize();
            ShowPopupIfChangesWereMade();
        }

        /// <summary>
        /// Only changes popup visibility; the edits stay in place and the banner keeps showing.
        /// </summary>
        private void CancelSave()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Stops polling when the page is left; Awake restarts it.
        /// </summary>
        public override void OnExit() => _dispatcherTimer?.Stop();

        private void EraseHistory()
        {
            // The returned popup is cast back to EraseEventsHistoryViewModel so that saving to a
            // file before the erase can be required.
            var pop = _mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true);

            ((EraseEventsHistoryViewModel)pop).SaveToFileBeforeErase = true;

            _mainWindowViewModel.ChangePopUpVisibility();
        }

        private void ResetPrealarm()
        {
            // Hands this view model to the confirmation popup, then shows it;
            // CommandResetPrealarmCompleted reloads the page afterwards.
            _mainWindowViewModel.ChangePopUp(new SettingsMaintenanceConfirmationViewModel(this));
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        private void LogMaintenanceSession()
        {
            // Hands this view model to the performing popup, then shows it.
            _mainWindowViewModel.ChangePopUp(new SettingsMaintenancePerformingViewModel(this));
            _mainWindowViewModel?.ChangePopUpVisibility(true);
        }

        /// <summary>
        /// Converts the years and months selections into seconds measured on the calendar from now,
        /// so leap days and month lengths count. For example, "2 years" gives 63,072,000 seconds
        /// (730 days) when no 29 February falls in that span and 63,158,400 when one does. Zero
        /// items and unparsable text add nothing, and each part takes its own DateTime.Now.
        /// </summary>
        public override long ConvertYearsSelectedItemToSeconds()
        {
            long totalTimeSpanSec = 0;

            if (!string.IsNullOrEmpty(YearsSelectedItem) &&
                string.Compare(YearsSelectedItem, _sZeroItemYears, true, CultureInfo.CurrentCulture) != 0)
            {
                var parts = YearsSelectedItem.Split(' ');
                var numberOfYears = 0;

                if (parts != null && parts.Length > 0)
                    if (Int32.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out numberOfYears))
                    {
                        var now = DateTime.Now;
                        var endDate = now.AddYears(numberOfYears);
                        totalTimeSpanSec += Convert.ToInt64((endDate - now).TotalSeconds);
                    }
            }

            if (!string.IsNullOrEmpty(MonthsSelectedItem) &&
                string.Compare(MonthsSelectedItem, _sZeroItemMonths, true, CultureInfo.CurrentCulture) != 0)
            {
                var parts = MonthsSelectedItem.Split(' ');
                var numberOfMonths = 0;

                if (parts != null && parts.Length > 0)
                    if (int.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out numberOfMonths))
                    {
                        var now = DateTime.Now;
                        // AddMonths clamps to the end of shorter months, so "1 month" counted from
                        // 31 January spans 28 or 29 days.
                        var endDate = now.AddMonths(numberOfMonths);
                        totalTimeSpanSec += Convert.ToInt64((endDate - now).TotalSeconds);
                    }
            }

            return totalTimeSpanSec;
        }

        /// <summary>
        /// Returns the number before the first space, so "5000 operation cycles" gives 5000. The
        /// blank item, an empty value and unparsable text all give 0.
        /// </summary>
        public override int ConvertOperationCyclesSelectedItemToInt()
        {
            var value = 0;

            if (!string.IsNullOrEmpty(OperationCyclesSelectedItem) &&
                string.Compare(OperationCyclesSelectedItem, _sEmptyItem, true, CultureInfo.CurrentCulture) != 0)
            {
                var parts = OperationCyclesSelectedItem.Split(' ');

                if (parts != null && parts.Length > 0)
                    int.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out value);
            }

            return value;
        }

        public override void CommandResetPrealarmCompleted()
        {
            // Rereads the device and rebuilds every list, with the selections reset first.
            UpdateMaintenanceViewData();
        }

        public override void CommandSaveToBreakerCompleted()
        {
            // Same full reload as after a prealarm reset.
            UpdateMaintenanceViewData();
        }

        /// <summary>
        /// Returns false when no edit is pending, leaving the view change to the caller. Otherwise
        /// it sets up the exit confirmation popup with the action to run once the exit is
        /// confirmed, and returns true.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (!IsSaveBannerVisible)
            {
                return false;
            }

            var popup = _mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel());

            ((ConfimOnScreenExitViewModel)popup).SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);

            //show the popup if isn't visible
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            return true;
        }

        private void ShowPopupIfChangesWereMade()
        {
            // Shows the banner exactly when some item in any of the four lists reports
            // IsValueEdited; lists that are still null before the first load are skipped.
            if ((Trigger3SettingList != null && Trigger3SettingList.Any(d => d.IsValueEdited)) || (Trigger2SettingList != null && Trigger2SettingList.Any(d => d.IsValueEdited)) || (EnableSettingList != null && EnableSettingList.Any(d => d.IsValueEdited)) || (Trigger1SettingList != null && Trigger1SettingList.Any(d => d.IsValueEdited)))
            {
                IsSaveBannerVisible = true;
            }
            else
            {
                IsSaveBannerVisible = false;
            }
        }

        /// <summary>
        /// A null parameter does nothing. The value is raised by Step only when it parses and the
        /// result stays within Maximum, and it is rewritten with no fractional digits: 9900 becomes
        /// 10000, while 10000 stays as it is because 10100 is over the limit.
        /// </summary>
        private void IncreaseValueClick(object obj)
        {
            if (obj is null)
            {
                return;
            }

            var selectedItem = (MaintenanceSetting)obj;
            var convertValue = Utils.TryConvertToDecimal(selectedItem.ActualValue, out var converted);
            var step = convertValue + selectedItem.Step;

            if (converted && step <= selectedItem.Maximum)
            {
                selectedItem.ActualValue = Utils.ConvertToFractionalDigitValue(step, 0);
            }
        }

        /// <summary>
        /// Mirrors IncreaseValueClick against Minimun: 200 becomes 100, while 100 stays as it is
        /// because 0 is below the limit.
        /// </summary>
        private void DecreaseValueClick(object obj)
        {
            if (obj is null)
            {
                return;
            }

            var selectedItem = (MaintenanceSetting)obj;
            var convertValue = Utils.TryConvertToDecimal(selectedItem.ActualValue, out var converted);
            var step = convertValue - selectedItem.Step;

            if (converted && step >= selectedItem.Minimun)
            {
                selectedItem.ActualValue = Utils.ConvertToFractionalDigitValue(step, 0);
            }
        }
    }
}
