/*
 * Builds and edits the protection-setting list for the selected breaker when commissioning is done
 * by hand, with no device connection. Initialize calls InitDefaultValues, which reads the shared
 * ConstantsProperties.DeviceSelected. It picks the product family flags and builds one
 * DeviceSetting row per setting the product type supports, pre-filled from any earlier
 * commissioned values. A CollectionViewSource groups the rows by SettingType for display. While
 * the user edits, changes to the LR1 and LR2 rows recompute the Ir row from the rated current In.
 * The next-page command writes every row back onto DeviceSelected, marks it commissioned, and then
 * navigates on.
 */
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Constants;
using Braroren.Selneren.UI.DTOs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningNoConnectionDeviceSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigate goes back to the enclosure page; NextPageCommand saves first and then moves to
        /// the completion page, so the save always runs before the page changes.
        /// </summary>
        public CommissioningNoConnectionDeviceSettingsViewModel()
        {
            Navigate = new RelayCommand(OnNavigate);
            NextPageCommand = new RelayCommand(x => OnNextPageCommandClicked());
            // The two choices offered for the i²t switch on the TSD and TG rows; "OFF" matches the
            // default those rows get when no earlier value exists.
            OnOffOptions = new List<string> { "OFF", "ON" };
        }

        #region Properties
        /// <summary>
        /// Backing store for DeviceSettingsList. Assigning it directly bypasses the change
        /// notification raised by DeviceSettingsList.
        /// </summary>
        public ObservableCollection<DeviceSetting> _deviceSettingsList { get; set; }
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();

        private bool _isLiProduct;
        public bool IsLiProduct
        {
            get { return _isLiProduct; }
            set
            {
                _isLiProduct = value;
                OnPropertyChanged(nameof(IsLiProduct));
            }
        }

        private bool _isLsiProduct;
        public bool IsLsiProduct
        {
            get { return _isLsiProduct; }
            set
            {
                _isLsiProduct = value;
                OnPropertyChanged(nameof(IsLsiProduct));
            }
        }

        private bool _isLsigProduct;
        public bool IsLsigProduct
        {
            get { return _isLsigProduct; }
            set
            {
                _isLsigProduct = value;
                OnPropertyChanged(nameof(IsLsigProduct));
            }
        }

        /// <summary>
        /// Returns a new row list, or null when the list already has rows or no device has been
        /// resolved; Initialize turns null into an empty collection. The row order and set follow
        /// the product type. LR, LR1, LR2 and TR always appear. LSD and TSD are left out for "ACB
        /// Sentinel LI" and the MCCB TM, TM Neutral and ICB types. II and the In process row always
        /// appear. LG and TG appear only for the LSIG-family types or a null product type.
        /// </summary>
        private ObservableCollection<DeviceSetting> InitDefaultValues()
        {
            ObservableCollection<DeviceSetting> deviceSettingsList = null;

            // Clear the rated current and the Ir row first, so values from a previously selected
            // device cannot feed the Ir calculation if this device has none.
            In = null;
            IrDeviceSetting = null;
            ProductInformationItem deviceSelected = null;
            // With no project selected there is nothing to build, so an empty list is returned
            // rather than null.
            if (ConstantsProperties.SelectedBrarorenCadProject == null)
            {
                return new ObservableCollection<DeviceSetting>();
            }

            // DeviceSelected is only read when the project has product information; otherwise
            // deviceSelected stays null and no rows are built further down.
            if (ConstantsProperties.SelectedBrarorenCadProject.ProductInformations != null)
            {
                deviceSelected = ConstantsProperties.DeviceSelected;
                // At most one of the three family checks below can match, and a match sets its
                // flag and clears the other two. A product type in none of these lists, such as
                // "MCCB TM", leaves all three flags at whatever values they held before.
                if (deviceSelected.ProductType == "ACB Sentinel LSIG" ||
                    deviceSelected.ProductType == "ACB Sentinel Energy LSIG" ||
                    deviceSelected.ProductType == "MCCB LSIG" ||
                    deviceSelected.ProductType == "MCCB Energy" ||
                    deviceSelected.ProductType == "MCCB Energy AB")
                {
                    IsLsigProduct = true;
                    IsLsiProduct = false;
                    IsLiProduct = false;
                }
                if (deviceSelected.ProductType == "ACB Sentinel LI")
                {
                    IsLiProduct = true;
                    IsLsigProduct = false;
                    IsLsiProduct = false;
                }
                if (deviceSelected.ProductType == "ACB Sentinel LSI" ||
                    deviceSelected.ProductType == "ACB Sentinel Energy LSI" ||
                    deviceSelected.ProductType == "MCCB LSI Neutral" ||
                    deviceSelected.ProductType == "MCCB LSI Plus" ||
                    deviceSelected.ProductType == "MCCB LSI Plus AB" ||
                    deviceSelected.ProductType == "MCCB LSI")
                {
                    IsLsiProduct = true;
                    IsLsigProduct = false;
                    IsLiProduct = false;
                }
            }

            // Initialize sets DeviceSettingsList to null before calling this method, so from there
            // the list is always rebuilt.
            if (DeviceSettingsList == null || DeviceSettingsList.Count <= 0)
            {
                if (deviceSelected != null)
                {
                    // Parse the rated current with the invariant culture, so "630.5" reads the
                    // same on any system locale. A value that fails to parse leaves In null, which
                    // turns off the Ir calculation.
                    if (!string.IsNullOrEmpty(deviceSelected.DictionaryOfSettingsWithValues.In_A))
                    {
                        bool isDouble = double.TryParse(deviceSelected.DictionaryOfSettingsWithValues.In_A,
                            System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture,
                            out var inValueDouble);

                        In = isDouble ? inValueDouble : (double?)null;
                    }

                    deviceSettingsList = new ObservableCollection<DeviceSetting>();
                    // Subscribed before any Add, so every row added below gets its PropertyChanged
                    // handler through ItemsCollectionChanged.
                    deviceSettingsList.CollectionChanged += ItemsCollectionChanged;
                    // Blank or whitespace commissioned values become null, so the row shows as
                    // unset rather than as an empty string. The same pattern repeats for each
                    // setting below.
                    var commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Ir_A) ? deviceSelected.CommissionedDeviceSettings.Ir_A : null;
                    // The Ir row keeps its earlier commissioned value in ActualValue rather than
                    // EditableDeviceSettingValue. ActualValue is the field
                    // DeviceSettingValueChanged rewrites from LR1 and LR2, and the instance is
                    // kept in IrDeviceSetting for that purpose.
                    IrDeviceSetting = new DeviceSetting(null)
                    {
                        ActualValue = commissionedValue,
                        TargetValue = deviceSelected.DictionaryOfSettingsWithValues.Ir_A,
                        Setting = DeviceSettingEnum.LR,
                        SettingType = DeviceSettingTypeEnum.LTD
                    };
                    deviceSettingsList.Add(IrDeviceSetting);

                    commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Ir1) ? deviceSelected.CommissionedDeviceSettings.Ir1 : null;
                    // LR1 and LR2 are the two multipliers used to derive Ir; they have no target
                    // value, so TargetValue is left null.
                    deviceSettingsList.Add(new DeviceSetting(null)
                    {
                        EditableDeviceSettingValue = commissionedValue,
                        TargetValue = null,
                        Setting = DeviceSettingEnum.LR1,
                        SettingType = DeviceSettingTypeEnum.LTD
                    });

                    commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Ir2) ? deviceSelected.CommissionedDeviceSettings.Ir2 : null;
                    deviceSettingsList.Add(new DeviceSetting(null)
                    {
                        EditableDeviceSettingValue = commissionedValue,
                        TargetValue = null,
                        Setting = DeviceSettingEnum.LR2,
                        SettingType = DeviceSettingTypeEnum.LTD
                    });

                    commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Tr) ? deviceSelected.CommissionedDeviceSettings.Tr : null;
                    deviceSettingsList.Add(new DeviceSetting(null)
                    {
                        EditableDeviceSettingValue = commissionedValue,
                        TargetValue = deviceSelected.DictionaryOfSettingsWithValues.Tr,
                        Setting = DeviceSettingEnum.TR,
                        SettingType = DeviceSettingTypeEnum.LTD
                    });

                    // Short-time rows are added for every product type except these four; a null
                    // product type passes all four inequalities and gets them.
                    if (deviceSelected.ProductType != "ACB Sentinel LI" &&
                        deviceSelected.ProductType != "MCCB TM" &&
                        deviceSelected.ProductType != "MCCB TM Neutral" &&
                        deviceSelected.ProductType != "MCCB ICB")
                    {
                        commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Isd) ? deviceSelected.CommissionedDeviceSettings.Isd : null;
                        deviceSettingsList.Add(new DeviceSetting(null)
                        {
                            EditableDeviceSettingValue = commissionedValue,
                            TargetValue = deviceSelected.DictionaryOfSettingsWithValues.Isd,
                            Setting = DeviceSettingEnum.LSD,
                            SettingType = DeviceSettingTypeEnum.STD
                        });

                        commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Tsd) ? deviceSelected.CommissionedDeviceSettings.Tsd : null;
                        // The stored Tsd text may hold the delay and the i²t switch joined by ",
                        // i²t ". For example, "0.1, i²t ON" splits into delay "0.1" and switch
                        // "ON". Text without the separator yields one part, so the switch stays
                        // null and the row falls back to "OFF".
                        string tsdOnOffSetting = null;
                        if (commissionedValue != null)
                        {
                            string[] tsdSplitResults = commissionedValue.Split(", i²t ", StringSplitOptions.None);
                            commissionedValue = tsdSplitResults.Length >= 1 ? tsdSplitResults[0] : null;
                            tsdOnOffSetting = tsdSplitResults.Length >= 2 ? tsdSplitResults[1] : null;
                        }
                        deviceSettingsList.Add(new DeviceSetting(null)
                        {
                            EditableDeviceSettingValue = commissionedValue,
                            SelectedOnOffValue = tsdOnOffSetting ?? "OFF",
                            TargetValue = deviceSelected.DictionaryOfSettingsWithValues.Tsd,
                            Setting = DeviceSettingEnum.TSD,
                            SettingType = DeviceSettingTypeEnum.STD
                        });
                    }

                    commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Ii) ? deviceSelected.CommissionedDeviceSettings.Ii : null;
                    deviceSettingsList.Add(new DeviceSetting(null)
                    {
                        EditableDeviceSettingValue = commissionedValue,
                        TargetValue = deviceSelected.DictionaryOfSettingsWithValues.Ii,
                        Setting = DeviceSettingEnum.II,
                        SettingType = DeviceSettingTypeEnum.INST
                    });

                    // Unlike the family flags above, a null product type is accepted here, so a
                    // device with no type gets the ground-fault rows.
                    if (deviceSelected.ProductType == null || deviceSelected.ProductType == "ACB Sentinel LSIG" ||
                        deviceSelected.ProductType == "ACB Sentinel Energy LSIG" ||
                        deviceSelected.ProductType == "MCCB LSIG" ||
                        deviceSelected.ProductType == "MCCB Energy" ||
                        deviceSelected.ProductType == "MCCB Energy AB")
                    {
                        commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Ig) ? deviceSelected.CommissionedDeviceSettings.Ig : null;
                        deviceSettingsList.Add(new DeviceSetting(null)
                        {
                            EditableDeviceSettingValue = commissionedValue,
                            TargetValue = deviceSelected.DictionaryOfSettingsWithValues.Ig,
                            Setting = DeviceSettingEnum.LG,
                            SettingType = DeviceSettingTypeEnum.GF
                        });

                        // Same split as for Tsd: the text before ", i²t " is the delay and the
                        // text after it is the switch state, which defaults to "OFF".
                        commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.Tg) ? deviceSelected.CommissionedDeviceSettings.Tg : null;
                        string tgOnOffSetting = null;
                        if (commissionedValue != null)
                        {
                            string[] tgSplitResults = commissionedValue.Split(", i²t ", StringSplitOptions.None);
                            commissionedValue = tgSplitResults.Length >= 1 ? tgSplitResults[0] : null;
                            tgOnOffSetting = tgSplitResults.Length >= 2 ? tgSplitResults[1] : null;
                        }
                        deviceSettingsList.Add(new DeviceSetting(null)
                        {
                            EditableDeviceSettingValue = commissionedValue,
                            SelectedOnOffValue = tgOnOffSetting ?? "OFF",
                            TargetValue = deviceSelected.DictionaryOfSettingsWithValues.Tg,
                            Setting = DeviceSettingEnum.TG,
                            SettingType = DeviceSettingTypeEnum.GF
                        });
                    }

                    commissionedValue = !string.IsNullOrWhiteSpace(deviceSelected.CommissionedDeviceSettings?.In_proc) ? deviceSelected.CommissionedDeviceSettings.In_proc : null;
                    deviceSettingsList.Add(new DeviceSetting(null)
                    {
                        EditableDeviceSettingValue = commissionedValue,
                        TargetValue = deviceSelected.DictionaryOfSettingsWithValues.In_proc,
                        Setting = DeviceSettingEnum.In,
                        SettingType = DeviceSettingTypeEnum.Process
                    });
                }
            }

            return deviceSettingsList;
        }

        /// <summary>
        /// Keeps the value-change handler attached only to rows currently in the list. Rows added
        /// get it and rows removed lose it, so a removed row no longer triggers the Ir calculation.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += DeviceSettingValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= DeviceSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Recomputes Ir as In × LR1 × LR2 whenever any property of the LR1 or LR2 row changes. The
        /// changed row supplies its own value, and the other multiplier is looked up in
        /// DeviceSettingsList. Nothing happens without an Ir row or a rated current. Property
        /// changes on the Ir row itself fail the LR1/LR2 filter, so writing its value here does not
        /// re-enter this handler.
        /// </summary>
        private void DeviceSettingValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is DeviceSetting deviceSetting && (deviceSetting.Setting == DeviceSettingEnum.LR1 || deviceSetting.Setting == DeviceSettingEnum.LR2) && IrDeviceSetting != null && In.HasValue)
            {
                string lr1Setting = deviceSetting.Setting == DeviceSettingEnum.LR1 ? deviceSetting.ActualValue : DeviceSettingsList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.LR1)?.ActualValue;
                string lr2Setting = deviceSetting.Setting == DeviceSettingEnum.LR2 ? deviceSetting.ActualValue : DeviceSettingsList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.LR2)?.ActualValue;
                // Cleared before parsing, so a missing or unparsable multiplier leaves Ir blank
                // instead of keeping a stale result.
                IrDeviceSetting.ActualValue = null;

                // Check if values are valid double
                if (!string.IsNullOrEmpty(lr1Setting) && !string.IsNullOrEmpty(lr2Setting))
                {
                    bool isValidLR1 = double.TryParse(lr1Setting,
                        NumberStyles.Any, CultureInfo.InvariantCulture,
                        out var lr1Double);

                    bool isValidLR2 = double.TryParse(lr2Setting,
                        NumberStyles.Any, CultureInfo.InvariantCulture,
                        out var lr2Double);

                    if (isValidLR1 && isValidLR2)
                    {
                        // Example: In 630, LR1 "0.8", LR2 "0.9" gives 630 × 0.8 = 504, then 504 ×
                        // 0.9 = 453.6.
                        double? irInAValue = In * lr1Double;
                        double value = irInAValue.Value * lr2Double;
                        // Rounded to a whole number through decimal, so 453.6 becomes "454".
                        // Math.Round on decimal uses banker's rounding by default, so an exact
                        // 452.5 becomes "452". The cast to decimal throws OverflowException for
                        // results outside decimal's range.
                        IrDeviceSetting.ActualValue = $"{Math.Round((decimal)value)}";
                    }
                }
            }
        }
        #endregion

        #region UI bindings
        public List<string> OnOffOptions
        {
            get { return _onOffOptions; }
            set
            {
                _onOffOptions = value;
                OnPropertyChanged(nameof(OnOffOptions));
            }
        }

        public ICommand NextPageCommand { get; set; }

        /// <summary>
        /// Persist the edited rows before leaving, so the completion page sees the commissioned
        /// values on DeviceSelected.
        /// </summary>
        private void OnNextPageCommandClicked()
        {
            SaveCommissionedDeviceSettings();
            NavigateEvent(CommissioningNavigationPage.CommissioningCompletedWithoutElectronicCheckPage);
        }

        private void SaveCommissionedDeviceSettings()
        {
            // A fresh settings object replaces the old one. A setting with no row in the list,
            // such as Isd for "ACB Sentinel LI", ends up unset rather than keeping an earlier
            // value.
            ConstantsProperties.DeviceSelected.CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem();
            foreach (var setting in DeviceSettingsList)
            {
                // Each row is saved from ActualValue. For the TSD and TG rows, only that value is
                // stored here; SelectedOnOffValue is not written back by this loop.
                string value = setting.ActualValue;
                switch (setting.Setting)
                {
                    case DeviceSettingEnum.LR:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir_A = value;
                        break;
                    case DeviceSettingEnum.LR1:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir1 = value;
                        break;
                    case DeviceSettingEnum.LR2:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir2 = value;
                        break;
                    case DeviceSettingEnum.TR:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tr = value;
                        break;
                    case DeviceSettingEnum.LSD:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Isd = value;
                        break;
                    case DeviceSettingEnum.TSD:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tsd = value;
                        break;
                    case DeviceSettingEnum.II:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ii = value;
                        break;
                    case DeviceSettingEnum.In:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.In_proc = value;
                        break;
                    case DeviceSettingEnum.LG:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ig = value;
                        break;
                    case DeviceSettingEnum.TG:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tg = value;
                        break;
                    // The row enum is mapped one-to-one onto the settings fields; any other enum
                    // value is ignored.
                    default:
                        break;
                }
            }

            // Commissioning without a connection clears test results and the serial number, marks
            // the protection settings compliant, and records the trip command and trip curve tests
            // as not done.
            ConstantsProperties.DeviceSelected.TestResults = null;
            ConstantsProperties.DeviceSelected.SerialNumber = null;
            ConstantsProperties.DeviceSelected.ProtectionSettingsStatus = CommissioningResultStatusConstants.Compliant;
            ConstantsProperties.DeviceSelected.TripCommandStatus = CommissioningResultStatusConstants.NotDone;
            ConstantsProperties.DeviceSelected.TripCurveTestStatus = CommissioningResultStatusConstants.NotDone;

            // Reuse the existing status object when there is one, so only its status and date
            // change; otherwise create one already set to commissioned.
            if (ConstantsProperties.DeviceSelected.CommissionedStatus == null)
            {
                ConstantsProperties.DeviceSelected.CommissionedStatus = new CommissionedStatus(CommissioningStatusEnum.Comissioned);
            }
            else
            {
                ConstantsProperties.DeviceSelected.CommissionedStatus.Status = CommissioningStatusEnum.Comissioned;

            }

            // The commissioning date is stamped with the local clock time at the moment of saving.
            ConstantsProperties.DeviceSelected.CommissionedStatus.LastCommissioningDate = DateTime.Now;
        }

        private void OnNavigate(object obj)
        {
            NavigateEvent(CommissioningNavigationPage.CommissioningEnclosurePage);
        }
        #endregion

        #region ICommands & Actions
        public ICommand Navigate { get; set; }
        #endregion

        #region Public Properties

        /// <summary>
        /// The row list shown on the page and used by the Ir calculation and the save. It is null
        /// only briefly during Initialize.
        /// </summary>
        public ObservableCollection<DeviceSetting> DeviceSettingsList
        {
            get { return _deviceSettingsList; }
            set
            {
                _deviceSettingsList = value;
                OnPropertyChanged(nameof(DeviceSettingsList));
            }
        }

        /// <summary>
        /// The row currently selected in the view; Initialize clears it so no row from a previous
        /// device stays selected.
        /// </summary>
        private DeviceSetting _selectedDevice;

        public DeviceSetting SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }

        public override string Name => nameof(CommissioningNoConnectionDeviceSettingsViewModel);

        public override string Title => nameof(CommissioningNoConnectionDeviceSettingsViewModel);

        #endregion

        #region Public Method

        /// <summary>
        /// Prepares the page each time it is shown. Clearing DeviceSettingsList first lets
        /// InitDefaultValues pass its "empty list" check and rebuild. The rows are then grouped by
        /// SettingType (LTD, STD, INST, GF and Process). Group descriptions are cleared before
        /// adding one, so repeated calls do not stack extra grouping levels.
        /// </summary>
        public override void Initialize()
        {
            SelectedDevice = null;
            DeviceSettingsList = null;
            ObservableCollection<DeviceSetting> collection = InitDefaultValues() ?? new ObservableCollection<DeviceSetting>();

            DeviceSettingsList = collection;
            // The view source points at the same collection instance that the handlers and the
            // save loop use, so rows edited in the view are the ones saved.
            CollectionViewSource.Source = DeviceSettingsList;
            CollectionViewSource.GroupDescriptions.Clear();
            CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DeviceSetting.SettingType)));
        }

        private ReadOnlyObservableCollection<object> groups;
        private List<string> _onOffOptions;

        /// <summary>
        /// Private notifying property over the groups field; no code in this class assigns it.
        /// </summary>
        private ReadOnlyObservableCollection<object> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        public override void Awake()
        {
        }

        /// <summary>
        ///  Called when the View leaves the view panel.The last method called before changing to another View.
        /// </summary>
        public override void OnExit()
        {
        }

        /// <summary>
        /// Each flag reports whether at least one row of that group exists. For example, an "ACB
        /// Sentinel LI" list has no STD rows, so DoesStdSettingExist is false, and a non-LSIG type
        /// has no GF rows. These four read DeviceSettingsList without a null check.
        /// </summary>
        public bool DoesLtdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.LTD);
        public bool DoesGfSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.GF);
        public bool DoesInstSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.INST);
        public bool DoesStdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.STD);
        /// <summary>
        /// Each accessor returns the first row with that setting, or null when the list is null or
        /// the product type omits the row, as LsdSetting does for "MCCB TM".
        /// </summary>
        public DeviceSetting LrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LR);
        public DeviceSetting Lr1Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LR1);
        public DeviceSetting Lr2Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LR2);
        public DeviceSetting TrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TR);
        public DeviceSetting LsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LSD);
        public DeviceSetting TsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TSD);
        public DeviceSetting LiSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.II);
        public DeviceSetting LgSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LG);
        public DeviceSetting TgSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TG);
        public DeviceSetting InSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.In);
        /// <summary>
        /// Rated current parsed from In_A; null when absent or unparsable, and then Ir is not
        /// recomputed.
        /// </summary>
        private double? In { get; set; }
        /// <summary>
        /// The Ir row built by InitDefaultValues, kept so the LR1/LR2 handler can write its
        /// computed value without searching the list.
        /// </summary>
        private DeviceSetting IrDeviceSetting { get; set; }
        #endregion
    }
}
