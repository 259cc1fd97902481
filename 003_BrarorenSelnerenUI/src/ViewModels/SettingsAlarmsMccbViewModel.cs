/*
 * Backs the MCCB alarm settings screen. It shows pre-trip alarm thresholds for every device type
 * except "MCCB LSnI" and, on "MCCB Energy" devices, custom alarms whose type, option, limit and
 * unit choices come from a bundled spreadsheet. Initialize reads the device, builds the row lists
 * and, for energy devices, imports the spreadsheet and derives the cascading type/option lists.
 * Edits raise change events that toggle the save banner. Saving collects the edited values and
 * asks for confirmation; on confirm it writes them, calls Initialize again to reread the device,
 * and reports any value that did not stick.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using ExcelDataReader;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Awake, OnExit, ReloadData and ResetValues are empty here, so all loading happens in
    /// Initialize. The save path re-enters Initialize, so that method must stay safe to call more
    /// than once.
    /// </summary>
    public class SettingsAlarmsMccbViewModel : AlarmBaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;
        private ProductDto _device;
        private readonly IServiceProvider _serviceProvider;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Rows for the pre-trip alarm. InitDefaultValues always adds exactly one PreTripAlarm
        /// entry to the list it builds.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> _alarmSettingList;
        /// <summary>
        /// Custom alarm rows. Only assigned when IsMccbSmart is true and otherwise left null, which
        /// is why ShowPopupIfChangesWereMade reads it with "?." and the cancel and save paths check
        /// IsMccbSmart first.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> _customSettingsList;
        /// <summary>
        /// Filled by SaveChangesEvent and read later by the SaveDeviceSettings callback after the
        /// user confirms, so it carries the pending edits across the confirmation popup.
        /// </summary>
        private IList<EditedSetting> _settingsChanged;
        /// <summary>
        /// Fixed display order for the "Current" option1 list. InitTypeOptionRelations swaps it in
        /// only when the spreadsheet yields exactly the same set of options.
        /// </summary>
        private readonly List<string> _currentTypeOfMeasureOptions = new()
        {
            "I1", "I2", "I3", "IN", "Imax", "Iavg", "I1 Unb", "I2 Unb", "I3 Unb", "Max Unb I"
        };

        /// <summary>
        /// Fixed display order for the "Voltage" option1 list, used the same way as the current
        /// list: only when the spreadsheet's set matches it exactly.
        /// </summary>
        private readonly List<string> _voltageTypeOfMeasureOptions = new()
        {
            "U12", "U23", "U31", "Umax", "Umin", "U12 Unb", "U23 Unb", "U31 Unb", "Max Unb U",
            "V1N", "V2N", "V3N", "Vmax", "Vmin", "Vavg", "V1N Unb", "V2N Unb", "V3N Unb", "Max Unb V"
        };

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One entry per spreadsheet row. It is looked up by ComId when reading alarms, and by the
        /// (type, option1, option2) triple when saving them.
        /// </summary>
        private List<CustomAlarmConfigFileItem> _configFromFile;
        /// <summary>
        /// Maps a (type of measure, option1) pair to the option2 values allowed for it.
        /// Tuple&lt;string,string&gt; compares by its items, so the freshly built tuples used for
        /// lookups find existing keys.
        /// </summary>
        private Dictionary<Tuple<string, string>, List<string>> _typeOption2Relations = new();
        /// <summary>
        /// Maps a type of measure to its option1 values. An option1 value is listed only if its
        /// pair in _typeOption2Relations has at least one option2.
        /// </summary>
        private Dictionary<string, List<string>> _typeOption1Relations = new();
        private bool _isSaveBannerVisible;
        /// <summary>
        /// Types of measure, in spreadsheet order, that received at least one option1 entry. These
        /// are the choices offered in the type selector.
        /// </summary>
        private List<string> types = new();
        private bool _canConvert;

        public ICommand SaveChangesCommand { get; set; }
        public ICommand CancelSaveChangesCommand { get; set; }

        public ObservableCollection<AlarmSettingEnergy> AlarmSettingList
        {
            get => _alarmSettingList;
            set
            {
                _alarmSettingList = value;
                OnPropertyChanged(nameof(AlarmSettingList));
            }
        }

        public ObservableCollection<AlarmSettingEnergy> CustomAlarmSettingList
        {
            get => _customSettingsList;
            set
            {
                _customSettingsList = value;
                OnPropertyChanged(nameof(CustomAlarmSettingList));
            }
        }

        /// <summary>
        /// Read from the current product on every access. No setter raises a change for it, hence
        /// the explicit notification at the end of Initialize.
        /// </summary>
        public bool IsMccbSmart => ConstantsProperties.GetProduct().DeviceType == "MCCB Energy";
        public bool IsDeviceMccbLsni => ConstantsProperties.GetProduct().DeviceType == "MCCB LSnI";

        public bool IsSaveBannerVisible
        {
            get => _isSaveBannerVisible;
            set
            {
                _isSaveBannerVisible = value;
                OnPropertyChanged(nameof(IsSaveBannerVisible));
            }
        }

        public override string Name => nameof(SettingsAlarmsMccbViewModel);
        public IList<EditedSetting> SettingsChanged
        {
            get => _settingsChanged;
            set
            {
                _settingsChanged = value;
                OnPropertyChanged(nameof(SettingsChanged));
            }
        }

        public override string Title => nameof(SettingsAlarmsMccbViewModel);

        /// <summary>
        /// Resolves its services from the static DependencyInjection.ServiceProvider, so the
        /// container must be built before this view model is created.
        /// </summary>
        public SettingsAlarmsMccbViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();

            CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent);
            SaveChangesCommand = new RelayCommand(SaveChangesEvent);
        }

        public override void Awake()
        {
        }

        /// <summary>
        /// Rescans both lists from scratch on every change rather than tracking a counter. The
        /// banner shows if any row or any of its values reports an edit. A null list counts as
        /// having no edits, because "?.Any(...) == true" is false for null.
        /// </summary>
        private void ShowPopupIfChangesWereMade()
        {
            if ((AlarmSettingList?.Any(d => d.IsValueEdited || d.AlarmSettingsValueList.Any(s => s.IsValueEdited)) ==
                 true) || (CustomAlarmSettingList?.Any(d =>
                     d.IsValueEdited || d.AlarmSettingsValueList.Any(s => s.IsValueEdited)) == true))
            {
                IsSaveBannerVisible = true;
            }
            else
            {
                IsSaveBannerVisible = false;
            }
        }

        /// <summary>
        /// Attached to every AlarmSettingValue through ItemsCollectionChanged. Any property change
        /// on a value, not only its edit flag, triggers the full rescan.
        /// </summary>
        private void AlarmSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not AlarmSettingValue) return;
            ShowPopupIfChangesWereMade();
        }

        /// <summary>
        /// The order matters. Device reads come first and the product is fetched after them, and
        /// the pre-trip rows are built from that product. On energy devices the spreadsheet import
        /// must finish before CustomAlarmInitDefaultValues, which derives the option relations from
        /// _configFromFile.
        /// </summary>
        public override void Initialize()
        {
            _deviceHandler.ReadAlarmsValueForMccb();

            _device = ConstantsProperties.GetProduct();
            // Init list
            AlarmSettingList = new ObservableCollection<AlarmSettingEnergy>();
            var valueList = InitDefaultValues() ?? new ObservableCollection<AlarmSettingEnergy>();
            AlarmSettingList = valueList;
            // Rows that were just rebuilt hold the device values, so nothing is pending.
            IsSaveBannerVisible = false;
            if (IsMccbSmart)
            {
                _deviceHandler.ReadCustomAlarms();
                _deviceHandler.ReadCustomAlarmDataForMccbRules();
                // The import and InitTypeOptionRelations add to these collections rather than
                // replacing them, so they are reset here. Otherwise a second Initialize, as after
                // a save, would append duplicate options.
                _configFromFile = new List<CustomAlarmConfigFileItem>();
                _typeOption2Relations = new Dictionary<Tuple<string, string>, List<string>>();
                _typeOption1Relations = new Dictionary<string, List<string>>();
                types = new List<string>();
                ImportSettingsFromFile();
                CustomAlarmSettingList = new ObservableCollection<AlarmSettingEnergy>();
                var valueList2 = CustomAlarmInitDefaultValues() ?? new ObservableCollection<AlarmSettingEnergy>();
                CustomAlarmSettingList = valueList2;
            }

            // Raises the change for the computed IsMccbSmart so bindings that depend on it
            // re-evaluate after each load.
            OnPropertyChanged(nameof(IsMccbSmart));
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

        /// <summary>
        /// Builds the single pre-trip row. Its value list holds a threshold and a time delay,
        /// except on "MCCB LSnI" devices, where the list stays empty but the row is still added.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> InitDefaultValues()
        {
            ObservableCollection<AlarmSettingEnergy> list = new();
            // Subscribed before the Add below so the handler can hook PropertyChanged on the added
            // row; rows added earlier would not be watched.
            list.CollectionChanged += AlarmSettingEnergyItemsCollectionChanged;
            ObservableCollection<AlarmSettingValue> pickUpThresholdTimeList = new();
            if (ConstantsProperties.GetProduct().DeviceType != "MCCB LSnI")
            {
                // Allowed values are 60 to 95 in steps of 5, which gives eight positions: 60, 65,
                // …, 95, shown with the unit " % Ir".
                var pickUpThreshold = new AlarmSettingValue()
                {
                    ActualValue = _device.PreTripAlarmPickupThreshold,
                    SavedValue = _device.PreTripAlarmPickupThreshold,
                    AlarmSettingValueEnum = AlarmSettingValueEnum.PickUpThreshold,
                    Unit = " % Ir",
                    Step = 5,
                    Minimun = 60,
                    Maximum = 95,
                    MaxLenght = 3,
                    IsReadOnly = ConstantsProperties.GetProduct().DeviceType != "MCCB Energy"
                };
                // Time delay ranges from 5 to 80 in steps of 5. Like the threshold, it starts with
                // SavedValue equal to ActualValue, which the cancel path restores and the edit
                // flags are measured against.
                var pickUpTimeDelay = new AlarmSettingValue()
                {
                    ActualValue = _device.PreTripAlarmPickupTimedelay,
                    SavedValue = _device.PreTripAlarmPickupTimedelay,
                    AlarmSettingValueEnum = AlarmSettingValueEnum.PickUpTimeDelay,
                    Unit = " %tr",
                    Step = 5,
                    Minimun = 5,
                    Maximum = 80,
                    MaxLenght = 3,
                    IsReadOnly = ConstantsProperties.GetProduct().DeviceType != "MCCB Energy"
                };
                // Hooked before both Adds so each value's PropertyChanged reaches
                // AlarmSettingValueChanged.
                pickUpThresholdTimeList.CollectionChanged += ItemsCollectionChanged;
                pickUpThresholdTimeList.Add(pickUpThreshold);
                pickUpThresholdTimeList.Add(pickUpTimeDelay);
            }

            // The on/off toggle is hidden for this row. OnOffValue and SavedOnOffValue both start
            // from the device's enable flag so cancel can restore it.
            var toAdd = new AlarmSettingEnergy()
            {
                Setting = AlarmSettingEnum.PreTripAlarm,
                SettingType = AlarmSettingTypeEnum.Static,
                OnOffValue = _device.PreTripAlarmEnable,
                SavedOnOffValue = _device.PreTripAlarmEnable,
                IsOnOffButtonVisible = false,
                AlarmSettingsValueList = pickUpThresholdTimeList
            };
            list.Add(toAdd);
            return list;
        }

        /// <summary>
        /// Returning false lets the caller navigate at once. Returning true means a confirmation
        /// popup was opened and navigation is left to the action handed to it.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (!IsSaveBannerVisible) return false;
            var savedParameterWarningDialog =
                (ConfimOnScreenExitViewModel)_mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel());
            savedParameterWarningDialog.SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);
            // ChangePopUpVisibility is also the call CancelSave uses to close the popup, so it is
            // made only while the popup is hidden.
            if (_mainWindowViewModel.PopUpVisibility is false)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            return true;
        }

        /// <summary>
        /// Keeps row subscriptions in step with the collection. Added rows start notifying
        /// AlarmSettingEnergyValueChanged, and removed rows are unhooked so they stop driving the
        /// banner.
        /// </summary>
        private void AlarmSettingEnergyItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += AlarmSettingEnergyValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= AlarmSettingEnergyValueChanged;
                }
            }
        }

        /// <summary>
        /// Same pattern for the individual values inside a row, wiring them to
        /// AlarmSettingValueChanged.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += AlarmSettingValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= AlarmSettingValueChanged;
                }
            }
        }

        private void AlarmSettingEnergyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not AlarmSettingEnergy) return;
            ShowPopupIfChangesWereMade();
        }

        /// <summary>
        /// Pre-trip rows get both their on/off state and their values restored. Custom rows only
        /// have their values restored; their on/off state is not touched. The banner is then hidden
        /// explicitly, whatever the change handlers did while values were reset.
        /// </summary>
        private void ChangesCanceledEvent(object obj)
        {
            foreach (var alarmSetting in AlarmSettingList)
            {
                alarmSetting.OnOffValue = alarmSetting.SavedOnOffValue;
                foreach (var alarmValue in alarmSetting.AlarmSettingsValueList)
                {
                    alarmValue.ActualValue = alarmValue.SavedValue;
                }
            }


            if (IsMccbSmart)
            {
                foreach (var customAlarmSetting in CustomAlarmSettingList)
                {
                    foreach (var alarmValue in customAlarmSetting.AlarmSettingsValueList)
                    {
                        alarmValue.ActualValue = alarmValue.SavedValue;
                    }
                }
            }

            IsSaveBannerVisible = false;
        }

        /// <summary>
        /// Gathers the edits from the pre-trip rows and, on energy devices, from the custom rows.
        /// If nothing was edited, no popup appears and nothing is written. Otherwise the warning
        /// popup gets SaveDeviceSettings as its confirm action and CancelSave as its cancel action.
        /// </summary>
        private void SaveChangesEvent(object obj)
        {
            SettingsChanged = new List<EditedSetting>();

            var settings = GetEditedValues(AlarmSettingList);
            SettingsChanged = SettingsChanged.Concat(settings).ToList();

            if (IsMccbSmart)
            {
                settings = GetEditedValues(CustomAlarmSettingList);
                SettingsChanged = SettingsChanged.Concat(settings).ToList();
            }

            if (SettingsChanged.Any())
            {
                // The cast result is discarded; only the side effect of showing the popup is
                // needed.
                _ = (SaveAlarmSettingsWarningViewModel)_mainWindowViewModel.ChangePopUp(
                    new SaveAlarmSettingsWarningViewModel(SaveDeviceSettings, CancelSave, "AlarmsMccb"));
                if (_mainWindowViewModel.PopUpVisibility is false)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        /// <summary>
        /// Produces two kinds of entries. On/off edits carry the row's Setting name and
        /// OnOffValueText; value edits carry the value's enum name and its ActualValue.
        /// SettingTypeEnum is the CustomAlarmText for custom rows (for example "Custom3") and the
        /// type name (for example "Static") otherwise. The verification in SaveDeviceSettings
        /// matches on exactly these keys.
        /// </summary>
        private IEnumerable<EditedSetting> GetEditedValues(ObservableCollection<AlarmSettingEnergy> settings)
        {
            List<EditedSetting> editedSettings = new List<EditedSetting>();
            var editedSettingsOnOffValue = settings
                .Where(a => a.IsValueEdited)
                .Select(a => new EditedSetting
                {
                    EditedValue = a.OnOffValueText.ToString(),
                    SettingEnum = a.Setting.ToString(),
                    SettingTypeEnum = a.SettingType == AlarmSettingTypeEnum.CustomAlarm
                        ? a.CustomAlarmText.ToString()
                        : a.SettingType.ToString()
                });
            editedSettings = editedSettings.Concat(editedSettingsOnOffValue).ToList();
            // Only rows with at least one edited value are visited, and only their edited values
            // are emitted.
            foreach (var setting in settings.Where(setting =>
                setting.AlarmSettingsValueList.Any(s => s.IsValueEdited)))
            {
                var editedValuesOfSetting = setting.AlarmSettingsValueList
                    .Where(s => s.IsValueEdited)
                    .Select(s => new EditedSetting
                    {
                        EditedValue = s.ActualValue,
                        SettingTypeEnum = setting.SettingType == AlarmSettingTypeEnum.CustomAlarm
                            ? setting.CustomAlarmText.ToString()
                            : setting.SettingType.ToString(),
                        SettingEnum = s.AlarmSettingValueEnum.ToString()
                    });
                editedSettings = editedSettings.Concat(editedValuesOfSetting).ToList();
            }

            return editedSettings;
        }

        /// <summary>
        /// Writes pre-trip changes through SetDataForProtectionSettings and custom alarms through
        /// SaveAllCustomAlarms. It then calls Initialize to reread the device and compares the
        /// reread values with what was sent, showing the result in VerifySettingsViewModel.
        /// </summary>
        private void SaveDeviceSettings()
        {
            var toSend = new List<KeyValuePair<string, object>>();
            foreach (var editedSetting in SettingsChanged)
            {
                if (editedSetting.SettingEnum is null) continue;
                // EditedValue is rewritten in place, so the comparison after Initialize uses this
                // converted text, not the text as typed.
                editedSetting.EditedValue =
                    Utils.ReplaceCurrentSeparatorWithCultureSeparator(editedSetting.EditedValue);
                // Only PickUpThreshold and PickUpTimeDelay are mapped to protection-setting names.
                // Any other name, whether parsed or not, adds nothing here; custom alarm values
                // are handled in the region below.
                if (Enum.TryParse(editedSetting.SettingEnum, out AlarmSettingValueEnum setting))
                {
                    switch (setting)
                    {
                        case AlarmSettingValueEnum.PickUpThreshold:
                            toSend.Add(new KeyValuePair<string, object>("Pre Trip Alarm Pickup Threshold",
                                editedSetting.EditedValue));
                            break;
                        case AlarmSettingValueEnum.PickUpTimeDelay:
                            toSend.Add(new KeyValuePair<string, object>("Pre Trip Alarm Pickup Timedelay",
                                editedSetting.EditedValue));
                            break;
                    }
                }
            }

            // Called even when toSend is empty, for example when only custom alarms changed.
            _deviceHandler.SetDataForProtectionSettings(toSend);


            #region save custom alarms

            if (IsMccbSmart)
            {
                List<CustomAlarmInfo> alarms = new List<CustomAlarmInfo>();
                // save custom alarms
                try
                {
                    foreach (var item in CustomAlarmSettingList)
                    {
                        // Only rows with an edited value are sent. A row whose on/off toggle alone
                        // changed is not included in alarms.
                        if (item.AlarmSettingsValueList.Any(a => a.IsValueEdited))
                        {
                            CustomAlarmInfo alarm = new CustomAlarmInfo();
                            alarm.Index = item.Index;
                            // Each lookup yields null if the row has no value of that kind.
                            var type = item.AlarmSettingsValueList.FirstOrDefault(x =>
                                    x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmTypeOfMeasure)
                                ?.ActualValue;
                            var opt1 = item.AlarmSettingsValueList.FirstOrDefault(x =>
                                    x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmOption1)
                                ?.ActualValue;
                            var opt2 = item.AlarmSettingsValueList.FirstOrDefault(x =>
                                    x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmOption2)
                                ?.ActualValue;
                            var s = item.AlarmSettingsValueList
                                .FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmPickUpThreshold)
                                ?.ActualValue;
                            var s1 = item.AlarmSettingsValueList
                                .FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmDropOutThreshold)
                                ?.ActualValue;
                            // The identifier is the ComId of the spreadsheet row whose type,
                            // option1 and option2 all match the current selection. It is null when
                            // no row has that combination.
                            alarm.CustomAlarmIdentifier = _configFromFile
                                .FirstOrDefault(x => x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                ?.ComId;
                            alarm.PickupDelayThreshold = item.AlarmSettingsValueList
                                .FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmPickUpTimeDelay)
                                ?.ActualValue;
                            alarm.DropoutDelayThreshold = item.AlarmSettingsValueList
                                .FirstOrDefault(x => x.AlarmSettingValueEnum == AlarmSettingValueEnum.CustomAlarmDropOutTimeDelay)
                                ?.ActualValue;
                            // Thresholds are sent as a count of resolution steps. With resolution
                            // "0.01" (or "0,01"), a pick-up of 1.25 becomes Math.Round(125) = 125.
                            if (_configFromFile.FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0,01") || _configFromFile
                                    .FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0.01"))
                            {
                                s = Math.Round(Utils.TryConvertToDouble(s, out var _) * 100).ToString();
                                s1 = Math.Round(Utils.TryConvertToDouble(s1, out var _) * 100).ToString();
                            }

                            // With resolution "0.5", 2.5 becomes 5. Math.Round defaults to
                            // round-half-to-even, so 1.25 × 2 = 2.5 becomes 2.
                            if (_configFromFile.FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0,5") || _configFromFile
                                    .FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0.5"))
                            {
                                s = Math.Round(Utils.TryConvertToDouble(s, out var _) * 2).ToString();
                                s1 = Math.Round(Utils.TryConvertToDouble(s1, out var _) * 2).ToString();
                            }

                            // "0.10" and "0.1" fall into the same branch: 12.3 becomes 123. A
                            // resolution text matching none of the three branches sends the
                            // threshold text unchanged.
                            if (_configFromFile.FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0,10") || _configFromFile
                                    .FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0.10") || _configFromFile
                                    .FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0,1") || _configFromFile
                                    .FirstOrDefault(x =>
                                        x.TypeOfMeasure == type && x.Option1 == opt1 && x.Option2 == opt2)
                                    .ResolutionThreshold.Contains("0.1"))
                            {
                                s = Math.Round(Utils.TryConvertToDouble(s, out var _) * 10).ToString();
                                s1 = Math.Round(Utils.TryConvertToDouble(s1, out var _) * 10).ToString();
                            }

                            alarm.PickupThreshold = s;
                            alarm.DropoutThreshold = s1;
                            alarm.Priority = item.Priority;
                            alarms.Add(alarm);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Info("save custom alarm " + ex.Message);
                    _logger.Error(ex);
                }

                _deviceHandler.SaveAllCustomAlarms(alarms);
            }

            #endregion

            // Rebuilds both lists from a fresh device read. The comparisons below therefore read
            // new row objects, and the save banner is reset to hidden.
            Initialize();
            // Always found, since InitDefaultValues always adds a PreTripAlarm row.
            var pta = AlarmSettingList.FirstOrDefault(s => s.Setting == AlarmSettingEnum.PreTripAlarm);

            bool finished = true;
            var notOk = new List<EditedSetting>();
            if (IsMccbSmart)
            {
                // Covers every edit that is not pre-trip. The row is found by CustomAlarmText
                // equal to SettingTypeEnum and the value by enum name. When both sides convert to
                // decimal they compare numerically, so "5" and "5.00" count as equal; otherwise
                // they compare as text.
                foreach (var n in SettingsChanged.Where(c => c.SettingTypeEnum != pta.SettingType.ToString()))
                {
                    decimal val1 = Utils.TryConvertToDecimal(n.EditedValue, out bool bl);
                    var r = CustomAlarmSettingList.FirstOrDefault(s => s.CustomAlarmText == n.SettingTypeEnum)
                        ?.AlarmSettingsValueList?.FirstOrDefault(a => a.AlarmSettingValueEnum.ToString() == n.SettingEnum)
                        ?.ActualValue;
                    string readValue = Utils.ReplaceCurrentSeparatorWithCultureSeparator(r);

                    decimal val2 = Utils.TryConvertToDecimal(readValue, out bool bl1);

                    if (bl && bl1)
                    {
                        if (val1 != val2)
                            notOk.Add(n);
                    }
                    else if (n.EditedValue != readValue)
                        notOk.Add(n);
                }

                // Left true on other device types, so only the pre-trip comparison decides the
                // result there.
                finished = !notOk.Any();
            }


            // Pre-trip values are compared as plain text against the reread value. The query is
            // lazy and runs both at Any and at AddRange.
            var notOk1 = SettingsChanged.Where(c => c.SettingTypeEnum == pta.SettingType.ToString())
                .Where(d => d.EditedValue != pta.AlarmSettingsValueList
                    .FirstOrDefault(s => s.AlarmSettingValueEnum.ToString() == d.SettingEnum)?.ActualValue);

            bool finished1 = !notOk1.Any();

            // Replaces the save warning popup with the verification popup.
            VerifySettingsViewModel popUp =
                (VerifySettingsViewModel)_mainWindowViewModel.ChangePopUp(new VerifySettingsViewModel());

            // Both flags are plain bools, so "&" gives the same result as "&&". The mismatch list
            // is passed only on failure.
            var result = finished & finished1;
            notOk.AddRange(notOk1);
            popUp.SetSaveStatus(result, result ? null : notOk.ToList());
        }

        /// <summary>
        /// Closes the popup without writing anything. SettingsChanged keeps its entries until the
        /// next save attempt replaces them.
        /// </summary>
        private void CancelSave()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Builds one row of seven linked values for each custom alarm the device reports: type,
        /// option1, option2, pick-up threshold, pick-up delay, drop-out threshold and drop-out
        /// delay. Rows whose spreadsheet entry cannot be resolved into relation lists are left out.
        /// </summary>
        private ObservableCollection<AlarmSettingEnergy> CustomAlarmInitDefaultValues()
        {
            ObservableCollection<AlarmSettingEnergy> list = new();
            // Subscribed before any Add so each custom row is hooked for change tracking.
            list.CollectionChanged += AlarmSettingEnergyItemsCollectionChanged;

            // Needs _configFromFile already filled by ImportSettingsFromFile, which Initialize
            // guarantees by calling it first.
            InitTypeOptionRelations();

            try
            {
                // Check custom alarm config list
                if (_device.CustomAlarmList == null)
                {
                    return list;
                }

                // Create custom alarms from device
                foreach (var item in _device.CustomAlarmList)
                {
                    // Matched by ComId against the device's identifier. If no row matches,
                    // customAlarmConfig is null, the next property access throws, and the catch
                    // below ends the loop with the rows built so far.
                    var customAlarmConfig = _configFromFile.FirstOrDefault(x => x.ComId == item.CustomAlarmIdentifier);
                    // No IsReadOnly is set, so the type selector stays editable even for the Com
                    // Id "0" row, whose other values are read-only.
                    var typeOfMeasure = new AlarmSettingValue()
                    {
                        AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmTypeOfMeasure,
                        ActualValue = customAlarmConfig.TypeOfMeasure,
                        SavedValue = customAlarmConfig.TypeOfMeasure,
                        TypeList = new ObservableCollection<string>(types),
                        Types = types,
                        TypeOption1Relations = _typeOption1Relations,
                        TypeOption2Relations = _typeOption2Relations,
                        MaxLenght = 4,
                    };
                    var option1 = new AlarmSettingValue()
                    {
                        AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmOption1,
                        ActualValue = customAlarmConfig.Option1,
                        SavedValue = customAlarmConfig.Option1,
                        TypeList = new ObservableCollection<string>(types),
                        IsReadOnly = customAlarmConfig.ComId == "0",
                    };
                    // Both relation keys must exist, or the alarm is skipped and the values built
                    // for it are discarded. This happens when a NOTE rule filtered out all option2
                    // entries for the pair.
                    if (_typeOption1Relations.ContainsKey(customAlarmConfig.TypeOfMeasure) &&
                        _typeOption2Relations.ContainsKey(new Tuple<string, string>(
                            customAlarmConfig.TypeOfMeasure, customAlarmConfig.Option1)))
                    {
                        option1.Option1List =
                            new ObservableCollection<string>(_typeOption1Relations[customAlarmConfig.TypeOfMeasure]);
                        option1.Option2List =
                            new ObservableCollection<string>(_typeOption2Relations[
                                new Tuple<string, string>(customAlarmConfig.TypeOfMeasure,
                                    customAlarmConfig.Option1)]);
                        option1.Types = types;
                        option1.TypeOption1Relations = _typeOption1Relations;
                        option1.TypeOption2Relations = _typeOption2Relations;
                        option1.MaxLenght = 4;

                        var option2 = new AlarmSettingValue()
                        {
                            AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmOption2,
                            ActualValue = customAlarmConfig.Option2,
                            SavedValue = customAlarmConfig.Option2,
                            TypeList = new ObservableCollection<string>(types),
                            Option1List =
                                new ObservableCollection<string>(
                                    _typeOption1Relations[customAlarmConfig.TypeOfMeasure]),
                            Option2List =
                                new ObservableCollection<string>(
                                    _typeOption2Relations[
                                        new Tuple<string, string>(customAlarmConfig.TypeOfMeasure,
                                            customAlarmConfig.Option1)]),
                            Types = types,
                            TypeOption1Relations = _typeOption1Relations,
                            TypeOption2Relations = _typeOption2Relations,
                            MaxLenght = 4,
                            IsReadOnly = customAlarmConfig.ComId == "0",
                        };
                        // A "-" default shows "-" in both thresholds. Otherwise the device text is
                        // rounded to two decimals with decimal.Round, which rounds a midpoint to
                        // even, so 12.3456 shows as 12.35 but 12.345 shows as 12.34. The result
                        // uses the current culture's separator.
                        var pickUpThresholdValue = customAlarmConfig.PickUpAndDropOutThresholdDefault == "-"
                            ? customAlarmConfig.PickUpAndDropOutThresholdDefault
                            : decimal.Round(
                                    Utils.TryConvertToDecimal(item.PickupThreshold, out _canConvert), 2)
                                .ToString(CultureInfo.CurrentCulture);
                        var dropOutThresholdValue = customAlarmConfig.PickUpAndDropOutThresholdDefault == "-"
                            ? customAlarmConfig.PickUpAndDropOutThresholdDefault
                            : decimal.Round(
                                    Utils.TryConvertToDecimal(item.DropoutThreshold, out _canConvert), 2)
                                .ToString(CultureInfo.CurrentCulture);
                        // Reformatted according to the spreadsheet resolution: "0.01" goes through
                        // the two-digit helper, and "0.5" or "0.1" through the one-digit helper.
                        if (customAlarmConfig.ResolutionThreshold.Contains("0,01") ||
                            customAlarmConfig.ResolutionThreshold.Contains("0.01"))
                        {
                            pickUpThresholdValue = Utils.ConvertToTwoFractionalDigitValue(pickUpThresholdValue);
                            dropOutThresholdValue = Utils.ConvertToTwoFractionalDigitValue(dropOutThresholdValue);
                        }

                        if (customAlarmConfig.ResolutionThreshold.Contains("0,5") ||
                            customAlarmConfig.ResolutionThreshold.Contains("0.5") ||
                            customAlarmConfig.ResolutionThreshold.Contains("0,10") ||
                            customAlarmConfig.ResolutionThreshold.Contains("0.10") ||
                            customAlarmConfig.ResolutionThreshold.Contains("0,1") ||
                            customAlarmConfig.ResolutionThreshold.Contains("0.1"))
                        {
                            pickUpThresholdValue = Utils.ConvertToOneFractionalDigitValue(pickUpThresholdValue);
                            dropOutThresholdValue = Utils.ConvertToOneFractionalDigitValue(dropOutThresholdValue);
                        }

                        // Pick-up and drop-out thresholds share the step and limits. Step is the
                        // first number in the resolution text; the limits come from
                        // CalculateMinMaxFromText.
                        var pickUpThreshold = new AlarmSettingValue()
                        {
                            Step = CalculateMultipleFromText(customAlarmConfig.ResolutionThreshold),
                            Minimun = CalculateMinMaxFromText(customAlarmConfig.MinValueThreshold),
                            Maximum = CalculateMinMaxFromText(customAlarmConfig.MaxValueThreshold),
                            AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmPickUpThreshold,
                            ActualValue = pickUpThresholdValue,
                            SavedValue = pickUpThresholdValue,
                            IsReadOnly = customAlarmConfig.ComId == "0",
                            MaxLenght = 5,
                            Unit = customAlarmConfig.FormaThreshold,
                        };
                        // Both time delays use a step of 1; ResolutionTimeDelay is not consulted
                        // here.
                        var pickUpTimeDelay = new AlarmSettingValue()
                        {
                            Step = 1,
                            Minimun = CalculateMinMaxFromText(customAlarmConfig.MinValueTimeDelay),
                            Maximum = CalculateMinMaxFromText(customAlarmConfig.MaxValueTimeDelay),
                            AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmPickUpTimeDelay,
                            ActualValue = item.PickupDelayThreshold,
                            SavedValue = item.PickupDelayThreshold,
                            IsReadOnly = customAlarmConfig.ComId == "0",
                            MaxLenght = 5,
                            Unit = customAlarmConfig.FormaTimeDelay
                        };
                        var dropOutThreshold = new AlarmSettingValue()
                        {
                            Step = CalculateMultipleFromText(customAlarmConfig.ResolutionThreshold),
                            Minimun = CalculateMinMaxFromText(customAlarmConfig.MinValueThreshold),
                            Maximum = CalculateMinMaxFromText(customAlarmConfig.MaxValueThreshold),
                            AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmDropOutThreshold,
                            ActualValue = dropOutThresholdValue,
                            SavedValue = dropOutThresholdValue,
                            IsReadOnly = customAlarmConfig.ComId == "0",
                            MaxLenght = 5,
                            Unit = customAlarmConfig.FormaThreshold,
                        };
                        var dropOutTimeDelay = new AlarmSettingValue()
                        {
                            Step = 1,
                            Minimun = CalculateMinMaxFromText(customAlarmConfig.MinValueTimeDelay),
                            Maximum = CalculateMinMaxFromText(customAlarmConfig.MaxValueTimeDelay),
                            AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmDropOutTimeDelay,
                            ActualValue = item.DropoutDelayThreshold,
                            SavedValue = item.DropoutDelayThreshold,
                            IsReadOnly = customAlarmConfig.ComId == "0",
                            MaxLenght = 5,
                            Unit = customAlarmConfig.FormaTimeDelay,
                        };

                        // Cross-links the seven values so each can reach the others it depends on.
                        // The type and option values also get the full config list, and option1
                        // and option2 each also point to themselves through Option1Setting and
                        // Option2Setting.
                        dropOutThreshold.PickUpValue = pickUpThreshold;
                        dropOutThreshold.Option2Setting = option2;
                        pickUpThreshold.DropoutValue = dropOutThreshold;
                        pickUpThreshold.Option2Setting = option2;

                        typeOfMeasure.Option1Setting = option1;
                        typeOfMeasure.Option2Setting = option2;
                        typeOfMeasure.PickUpValue = pickUpThreshold;
                        typeOfMeasure.PickUpDelayValue = pickUpTimeDelay;
                        typeOfMeasure.DropoutDelayValue = dropOutTimeDelay;
                        typeOfMeasure.DropoutValue = dropOutThreshold;
                        typeOfMeasure.CustomConfigList = _configFromFile;

                        option1.TypeSetting = typeOfMeasure;
                        option1.Option2Setting = option2;
                        option1.Option1Setting = option1;
                        option1.PickUpValue = pickUpThreshold;
                        option1.PickUpDelayValue = pickUpTimeDelay;
                        option1.DropoutDelayValue = dropOutTimeDelay;
                        option1.DropoutValue = dropOutThreshold;
                        option1.CustomConfigList = _configFromFile;

                        option2.TypeSetting = typeOfMeasure;
                        option2.Option1Setting = option1;
                        option2.Option2Setting = option2;
                        option2.PickUpValue = pickUpThreshold;
                        option2.PickUpDelayValue = pickUpTimeDelay;
                        option2.DropoutDelayValue = dropOutTimeDelay;
                        option2.DropoutValue = dropOutThreshold;
                        option2.CustomConfigList = _configFromFile;

                        // Hooked before the Adds so every value is tracked. The Add order fixes
                        // the display order of the seven values.
                        ObservableCollection<AlarmSettingValue> customAlarmList = new();

                        customAlarmList.CollectionChanged += ItemsCollectionChanged;
                        customAlarmList.Add(typeOfMeasure);
                        customAlarmList.Add(option1);
                        customAlarmList.Add(option2);
                        customAlarmList.Add(pickUpThreshold);
                        customAlarmList.Add(pickUpTimeDelay);
                        customAlarmList.Add(dropOutThreshold);
                        customAlarmList.Add(dropOutTimeDelay);

                        // Index 0 gives the resource key "Custom1". FindResource throws if the key
                        // is missing, which the catch below handles. CustomAlarmText keeps the raw
                        // key, which identifies the row during save verification.
                        AlarmSettingEnergy toAdd = new()
                        {
                            DisplayTextCustomAlarm =
                                Application.Current.FindResource($"Custom{Convert.ToInt32(item.Index) + 1}").ToString(),
                            Setting = AlarmSettingEnum.CustomAlarm_x,
                            SettingType = AlarmSettingTypeEnum.CustomAlarm,
                            IsOnOffButtonVisible = true,
                            AlarmSettingsValueList = customAlarmList,
                            CustomAlarmText = $"Custom{Convert.ToInt32(item.Index) + 1}",
                            Index = item.Index,
                            Priority = item.Priority
                        };

                        list.Add(toAdd);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Info("read custom alarm " + e.Message);
                _logger.Error(e);
            }

            return list;
        }

        /// <summary>
        /// Converts a spreadsheet limit to a number. The input must not be null, because ToLower is
        /// called first. "0.4 x In" with Rating 250 gives 0.4 × 250 = 100, and "80%" gives 80. Any
        /// text containing "Fn" gives the grid nominal frequency and ignores the rest. Anything
        /// else is converted whole.
        /// </summary>
        private decimal CalculateMinMaxFromText(string input)
        {
            decimal value = 0;

            // The check is case-insensitive, and only the first space-separated token is
            // multiplied by the rating.
            if (input.ToLower().Contains("x"))
            {
                input = Utils.ReplaceCurrentSeparatorWithCultureSeparator(input);
                value = Utils.TryConvertToDecimal(input.Split(' ')[0], out _) *
                        Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().Rating, out _);
            }
            else if (input.Contains("%"))
            {
                value = Utils.TryConvertToDecimal(input.Split('%')[0], out _);
            }
            else if (input.Contains("Fn"))
            {
                value = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().GridNominalFrequency,
                    out _canConvert);
            }
            else
            {
                value = Utils.TryConvertToDecimal(input, out _);
            }

            return value;
        }

        /// <summary>
        /// Takes the first number in the text, with "." or "," as the decimal mark: "0,5 %" gives
        /// 0,5 before conversion. Text with no digits, such as "-", gives a step of 1.
        /// </summary>
        private decimal CalculateMultipleFromText(string input)
        {
            var s = Regex.Match(input, @"\d+([\.\,]\d+)?").Value;
            decimal val = 1;
            if (!string.IsNullOrEmpty(s))
                val = Utils.TryConvertToDecimal(s, out _);
            return val;
        }

        /// <summary>
        /// True for a three-pole device with Topology "ON" (case-insensitive), or for any device
        /// with poles FourThree.
        /// </summary>
        private bool CheckRule2()
        {
            if ((ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.Three &&
                 string.Compare(ConstantsProperties.GetProduct().Topology, "ON", true, CultureInfo.CurrentCulture) ==
                 0) ||
                ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.FourThree)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// False only for a three-pole device with Topology "ON"; every other combination passes.
        /// </summary>
        private bool CheckRule3()
        {
            if (string.Compare(ConstantsProperties.GetProduct().Topology, "ON", true, CultureInfo.CurrentCulture) ==
                0 &&
                ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.Three)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the cascading lists. Rows (Current, I1, Max) and (Current, I1, Min) that pass
        /// their rules give (Current, I1) → [Max, Min], then Current → [I1], then types [Current].
        /// A pair whose rows all fail their rules never gets a key, so its option1 and possibly its
        /// type drop out.
        /// </summary>
        private void InitTypeOptionRelations()
        {
            bool check;

            foreach (var it in _configFromFile)
            {
                check = CheckRuleFromComment(it);

                // "&" evaluates both sides; an option2 is added to an existing pair only if it is
                // new and its row passes its rule.
                if (_typeOption2Relations.ContainsKey(new Tuple<string, string>(it.TypeOfMeasure, it.Option1)))
                {
                    if (!_typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)]
                            .Contains(it.Option2) & check)
                    {
                        _typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)]
                            .Add(it.Option2);
                    }
                }
                else
                {
                    if (check)
                    {
                        _typeOption2Relations.Add(new Tuple<string, string>(it.TypeOfMeasure, it.Option1),
                            new List<string>
                            {
                                it.Option2
                            });
                    }
                }
            }

            foreach (var rel in _typeOption2Relations.Where(s =>
                string.Compare(s.Key.Item1, "Power Factor", true, CultureInfo.CurrentCulture) == 0))
            {
                if (rel.Value.Contains("Lagging") && rel.Value.Contains("Leading"))
                {
                    rel.Value.OrderBy(s => s);
                }
            }

            // A second pass, because option1 entries depend on the finished option2 map.
            // Duplicates are skipped, and spreadsheet order is kept.
            foreach (var it in _configFromFile)
            {
                if (_typeOption1Relations.ContainsKey(it.TypeOfMeasure))
                {
                    if (!_typeOption1Relations[it.TypeOfMeasure].Contains(it.Option1) &&
                        _typeOption2Relations.ContainsKey(new Tuple<string, string>(it.TypeOfMeasure, it.Option1)) &&
                        _typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)] != null &&
                        _typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)].Count > 0)
                    {
                        _typeOption1Relations[it.TypeOfMeasure].Add(it.Option1);
                    }
                }
                else
                {
                    if (_typeOption2Relations.ContainsKey(new Tuple<string, string>(it.TypeOfMeasure, it.Option1)) &&
                        _typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)] != null &&
                        _typeOption2Relations[new Tuple<string, string>(it.TypeOfMeasure, it.Option1)].Count > 0)
                    {
                        _typeOption1Relations.Add(it.TypeOfMeasure, new List<string>
                        {
                            it.Option1
                        });
                    }
                }

                // A type is offered only once it has at least one option1 entry.
                if (!types.Contains(it.TypeOfMeasure) && _typeOption1Relations.ContainsKey(it.TypeOfMeasure))
                {
                    types.Add(it.TypeOfMeasure);
                }
            }

            // Order-insensitive equality of the two sets. If the spreadsheet adds or lacks any
            // option, the spreadsheet order is kept.
            if (_typeOption1Relations.ContainsKey("Current"))
            {
                if (_typeOption1Relations["Current"].OrderBy(x => x).SequenceEqual(
                    _currentTypeOfMeasureOptions.OrderBy(y => y)))
                {
                    _typeOption1Relations["Current"] = _currentTypeOfMeasureOptions;
                }
            }

            if (_typeOption1Relations.ContainsKey("Voltage"))
            {
                if (_typeOption1Relations["Voltage"].OrderBy(x => x).SequenceEqual(
                    _voltageTypeOfMeasureOptions.OrderBy(y => y)))
                {
                    _typeOption1Relations["Voltage"] = _voltageTypeOfMeasureOptions;
                }
            }
        }

        /// <summary>
        /// NOTE_3 is checked before NOTE_2, so a comment containing both uses rule 3. Rows with no
        /// comment always pass.
        /// </summary>
        private bool CheckRuleFromComment(CustomAlarmConfigFileItem it)
        {
            if (it.Comment != null)
            {
                if (it.Comment.Contains("NOTE_3"))
                    return CheckRule3();

                if (it.Comment.Contains("NOTE_2"))
                    return CheckRule2();
            }

            return true;
        }

        /// <summary>
        /// Reads every sheet of CustomAlarmsMccb.xlsx from the resources folder into
        /// _configFromFile. Columns: 0 ComId, 1 threshold unit, 2–4 threshold resolution/min/max, 5
        /// delay unit, 6–8 delay resolution/min/max, 9 threshold default, 10–11 delay defaults, 12
        /// type, 13–14 options, 15 label, 16 comment.
        /// </summary>
        public void ImportSettingsFromFile()
        {
            // Reset first; if reading fails partway, only the rows read before the error remain.
            _configFromFile = new();
            try
            {
                // Lets ExcelDataReader decode the legacy code pages that binary .xls files can
                // use; .NET Core does not provide them by default.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                // Begin reading XLS file here
                using (var stream = File.Open(Path.Join(Bll.Implementations.DataService.RessourcesFolder, "CustomAlarmsMccb.xlsx"), FileMode.Open, FileAccess.Read))
                {
                    // Auto-detect format, supports:
                    //  - Binary Excel files (2.0-2003 format; *.xls)
                    //  - OpenXml Excel files (2007 format; *.xlsx)
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        do
                        {
                            while (reader.Read()) //Each row of the file
                            {
                                // Rows with an empty first cell and the "Com Id" header row are
                                // skipped, on every sheet.
                                if (reader.GetValue(0) is null) continue;
                                if (reader.GetValue(0).ToString().Equals("Com Id")) continue;
                                // The Com Id "0" row has no unit, threshold default, label or
                                // comment columns read. A type or option given as "N/A" is stored
                                // as "OFF".
                                if (reader.GetValue(0).ToString().Equals("0"))
                                {
                                    CustomAlarmConfigFileItem toAdd = new CustomAlarmConfigFileItem();
                                    toAdd.ComId = "0";
                                    toAdd.ResolutionThreshold = reader.GetValue(2).ToString();
                                    toAdd.MinValueThreshold = reader.GetValue(3).ToString();
                                    toAdd.MaxValueThreshold = reader.GetValue(4).ToString();
                                    toAdd.ResolutionTimeDelay = reader.GetValue(6).ToString();
                                    toAdd.MinValueTimeDelay = reader.GetValue(7).ToString();
                                    toAdd.MaxValueTimeDelay = reader.GetValue(8).ToString();
                                    toAdd.PickUpDelaydDefault = reader.GetValue(10).ToString();
                                    toAdd.DropOutDelaydDefault = reader.GetValue(11).ToString();
                                    var type = reader.GetValue(12).ToString();
                                    toAdd.TypeOfMeasure = type == "N/A" ? "OFF" : type;
                                    var o1 = reader.GetValue(13).ToString();
                                    toAdd.Option1 = o1 == "N/A" ? "OFF" : o1;
                                    var o2 = reader.GetValue(13).ToString();
                                    toAdd.Option2 = o2 == "N/A" ? "OFF" : o2;
                                    _configFromFile.Add(toAdd);
                                }
                                else
                                {
                                    CustomAlarmConfigFileItem toAdd = new CustomAlarmConfigFileItem();
                                    // A numeric id is normalised, so "07" is stored as "7". A
                                    // non-numeric id is kept as written.
                                    var totry = int.TryParse(reader.GetValue(0).ToString(), NumberStyles.Any,
                                        CultureInfo.InvariantCulture,
                                        out int j);
                                    toAdd.ComId = totry ? j.ToString() : reader.GetValue(0).ToString();
                                    // Any unit containing "%" is stored as just "%", for example
                                    // "% In" becomes "%".
                                    bool b = reader.GetValue(1).ToString().Contains("%");

                                    toAdd.FormaThreshold = b ? "%" : reader.GetValue(1).ToString();

                                    // A value that fails to parse leaves 0, so on a percent row an
                                    // unreadable cell becomes "0". Non-percent rows keep the cell
                                    // text unchanged.
                                    double.TryParse(reader.GetValue(2).ToString(), NumberStyles.Any,
                                        CultureInfo.InvariantCulture, out var res);
                                    // Percent rules are stored as fractions in the sheet and are
                                    // scaled to percent here, for example 0.05 becomes 5. The
                                    // resolution, limits and default are all scaled when the unit
                                    // contains "%".
                                    toAdd.ResolutionThreshold =
                                        b
                                            ? (res * 100).ToString()
                                            : reader.GetValue(2).ToString();
                                    double.TryParse(reader.GetValue(3).ToString(), NumberStyles.Any,
                                        CultureInfo.InvariantCulture, out var minThr);
                                    toAdd.MinValueThreshold =
                                        b ? (minThr * 100).ToString() : reader.GetValue(3).ToString();
                                    double.TryParse(reader.GetValue(4).ToString(), NumberStyles.Any,
                                        CultureInfo.InvariantCulture, out var maxThr);
                                    toAdd.MaxValueThreshold =
                                        b ? (maxThr * 100).ToString() : reader.GetValue(4).ToString();
                                    toAdd.FormaTimeDelay = reader.GetValue(5).ToString();

                                    toAdd.ResolutionTimeDelay = reader.GetValue(6).ToString();
                                    toAdd.MinValueTimeDelay = reader.GetValue(7).ToString();
                                    toAdd.MaxValueTimeDelay = reader.GetValue(8).ToString();
                                    double.TryParse(reader.GetValue(9).ToString(), NumberStyles.Any,
                                        CultureInfo.InvariantCulture, out var def);
                                    toAdd.PickUpAndDropOutThresholdDefault =
                                        b ? (def * 100).ToString() : reader.GetValue(9).ToString();
                                    toAdd.PickUpDelaydDefault = reader.GetValue(10).ToString();
                                    toAdd.DropOutDelaydDefault = reader.GetValue(11).ToString();
                                    toAdd.TypeOfMeasure = reader.GetValue(12).ToString();
                                    toAdd.Option1 = reader.GetValue(13).ToString();
                                    toAdd.Option2 = reader.GetValue(14).ToString();
                                    toAdd.Label = reader.GetValue(15).ToString();
                                    // The comment cell may be empty, so its value is read with
                                    // "?."; CheckRuleFromComment treats a null comment as passing.
                                    toAdd.Comment = reader.GetValue(16)?.ToString();
                                    _configFromFile.Add(toAdd);
                                }
                            }
                        } while (reader.NextResult());
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and a message box is shown. _configFromFile keeps whatever
                // rows were read before the failure.
                LogManager.GetCurrentClassLogger().Error(ex);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }
        }
    }
}
