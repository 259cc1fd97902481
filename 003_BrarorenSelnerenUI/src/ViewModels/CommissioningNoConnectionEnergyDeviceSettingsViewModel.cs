/*
 * Builds the list of protection settings for the selected device when commissioning without a
 * connection, lets the user enter the commissioned values, and writes them back to that device.
 * Initialize clears the list and calls InitDefaultValues, which reads
 * ConstantsProperties.DeviceSelected, sets the LSI/LSIG flags and creates one row per setting.
 * Each row pairs the target value from the device's settings dictionary with any value already
 * commissioned. Ground-fault and neutral rows depend on product type and pole count, and all rows
 * are grouped by SettingType through CollectionViewSource. Editing the Ir1 row recomputes the Ir
 * row as In × Ir1, and the next-page command saves every row, marks the device commissioned and
 * navigates on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.UI.DTOs;
using System.Windows.Input;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Constants;
using System.Collections.Specialized;
using System.Globalization;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningNoConnectionEnergyDeviceSettingsViewModel : BaseViewModel
    {
        private bool _isLsiProduct;
        private bool _isLsigProduct;
        /// <summary>
        /// Rows shown on the page; rebuilt on every Initialize and read again by
        /// SaveCommissionedDeviceSettings.
        /// </summary>
        private ObservableCollection<DeviceSettingEnergy> _deviceSettingsList;
        private DeviceSettingEnergy _selectedDevice;
        private ReadOnlyObservableCollection<object> groups;
        /// <summary>
        /// Choices offered for the i²t selectors; they match the "OFF" default given to the Tsd and
        /// Tg rows.
        /// </summary>
        private List<string> _onOffOptions;
        /// <summary>
        /// Created once, and its Source and grouping are reset in each Initialize, so bindings to
        /// it survive a rebuild of the list.
        /// </summary>
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();

        public bool IsLsiProduct
        {
            get { return _isLsiProduct; }
            set
            {
                _isLsiProduct = value;
                OnPropertyChanged(nameof(IsLsiProduct));
            }
        }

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
        /// Returns a new row collection, an empty one when no project is selected, or null when the
        /// project has no product informations. Rows are only built while DeviceSettingsList is
        /// null or empty, which Initialize ensures by clearing it first. In and IrDeviceSetting are
        /// reset at the start so a later Ir1 edit cannot use values from an earlier device.
        /// </summary>
        private ObservableCollection<DeviceSettingEnergy> InitDefaultValues()
        {
            ObservableCollection<DeviceSettingEnergy> deviceSettingsList = null;
            In = null;
            IrDeviceSetting = null;
            ProductInformationItem productInformationItem = null;
            if (ConstantsProperties.SelectedBrarorenCadProject == null)
            {
                return new ObservableCollection<DeviceSettingEnergy>();
            }
            if (ConstantsProperties.SelectedBrarorenCadProject.ProductInformations != null)
            {
                productInformationItem = ConstantsProperties.DeviceSelected;
                // Both flags are cleared first, so a product type matching neither string leaves
                // both false instead of keeping the previous device's values.
                IsLsigProduct = false;
                IsLsiProduct = false;
                if (productInformationItem.ProductType == "ACB Sentinel Energy LSIG")
                {
                    IsLsigProduct = true;
                    IsLsiProduct = false;
                }

                if (productInformationItem.ProductType == "ACB Sentinel Energy LSI")
                {
                    IsLsiProduct = true;
                    IsLsigProduct = false;
                }
            }

            if (DeviceSettingsList == null || DeviceSettingsList.Count() <= 0)
            {
                if (productInformationItem != null)
                {
                    // In holds the rated current used by DeviceSettingValueChanged; a value that
                    // does not parse leaves In null, which turns that recalculation off.
                    if (!string.IsNullOrEmpty(productInformationItem.DictionaryOfSettingsWithValues.In_A))
                    {
                        // Invariant culture makes "0.8" parse the same way whatever the machine's
                        // regional settings are.
                        bool IsNumeric = double.TryParse(productInformationItem.DictionaryOfSettingsWithValues.In_A,
                            NumberStyles.Any, CultureInfo.InvariantCulture, out var In_A);
                        In = IsNumeric ? In_A : (double?)null;
                    }

                    deviceSettingsList = new ObservableCollection<DeviceSettingEnergy>();
                    // The handler is attached before any Add, so ItemsCollectionChanged sees each
                    // row as it is added and hooks its PropertyChanged.
                    deviceSettingsList.CollectionChanged += ItemsCollectionChanged;
                    // The Ir row keeps the commissioned value in ActualValue rather than
                    // EditableDeviceSettingValue, because its value is computed from Ir1 and is
                    // not typed in.
                    var actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Ir_A) ? productInformationItem.CommissionedDeviceSettings.Ir_A : null;
                    IrDeviceSetting = new DeviceSettingEnergy
                    {
                        ActualValue = actualValue,
                        TargetValue = productInformationItem.DictionaryOfSettingsWithValues.Ir_A,
                        Setting = DeviceSettingEnum.Ir_A,
                        SettingType = DeviceSettingTypeEnum.LongTimeDelay
                    };
                    // Kept in IrDeviceSetting so the Ir1 handler can update this exact row.
                    deviceSettingsList.Add(IrDeviceSetting);
                    //Ir1
                    actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Ir1) ? productInformationItem.CommissionedDeviceSettings.Ir1 : null;
                    // Ir1 has no target value, so the row only carries what the user enters.
                    deviceSettingsList.Add(new DeviceSettingEnergy
                    {
                        EditableDeviceSettingValue = actualValue,
                        TargetValue = null,
                        Setting = DeviceSettingEnum.Ir1,
                        SettingType = DeviceSettingTypeEnum.LongTimeDelay
                    });

                    //Tr
                    actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Tr) ? productInformationItem.CommissionedDeviceSettings.Tr : null;
                    deviceSettingsList.Add(new DeviceSettingEnergy
                    {
                        EditableDeviceSettingValue = actualValue,
                        TargetValue = productInformationItem.DictionaryOfSettingsWithValues.Tr,
                        Setting = DeviceSettingEnum.Tr,
                        SettingType = DeviceSettingTypeEnum.LongTimeDelay
                    });

                    //Isd
                    actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Isd) ? productInformationItem.CommissionedDeviceSettings.Isd : null;
                    deviceSettingsList.Add(new DeviceSettingEnergy
                    {
                        EditableDeviceSettingValue = actualValue,
                        TargetValue = productInformationItem.DictionaryOfSettingsWithValues.Isd,
                        Setting = DeviceSettingEnum.Isd,
                        SettingType = DeviceSettingTypeEnum.ShortTimeDelay
                    });

                    //Tsd i2T
                    actualValue = null;
                    string actualValueAdditional = null;
                    if (!string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Tsd))
                    {
                        // A stored Tsd such as "0.2, i²t ON" splits into ["0.2", "ON"], giving
                        // value "0.2" and i²t "ON". A value without the separator, e.g. "0.2",
                        // gives only ["0.2"], so the i²t part falls back to "OFF" below.
                        var tsdSettings = productInformationItem.CommissionedDeviceSettings.Tsd.Split(", i²t ");
                        actualValue = tsdSettings.Length >= 1 ? tsdSettings[0] : null;
                        actualValueAdditional = tsdSettings.Length >= 2 ? tsdSettings[1] : null;
                    }
                    deviceSettingsList.Add(new DeviceSettingEnergy
                    {
                        EditableDeviceSettingValue = actualValue,
                        SelectedI2TValue = actualValueAdditional ?? "OFF",
                        TargetValue = productInformationItem.DictionaryOfSettingsWithValues.Tsd,
                        Setting = DeviceSettingEnum.Tsd,
                        SettingType = DeviceSettingTypeEnum.ShortTimeDelay
                    });

                    //I
                    actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Ii) ? productInformationItem.CommissionedDeviceSettings.Ii : null;
                    deviceSettingsList.Add(new DeviceSettingEnergy
                    {
                        EditableDeviceSettingValue = actualValue,
                        TargetValue = productInformationItem.DictionaryOfSettingsWithValues.Ii,
                        Setting = DeviceSettingEnum.Ii,
                        SettingType = DeviceSettingTypeEnum.Instantaneous
                    });

                    // Ground-fault rows appear for LSIG products, for products ProductService
                    // reports as MCCB smart, for "MCCB LSIG", and when the product type is null.
                    // An "ACB Sentinel Energy LSI" device therefore gets no Ig or Tg row.
                    if (productInformationItem.ProductType == null || IsLsigProduct || ProductService.IsProductMCCBSmart(productInformationItem.ProductType) || productInformationItem.ProductType == "MCCB LSIG")
                    {
                        //Ig
                        actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Ig) ? productInformationItem.CommissionedDeviceSettings.Ig : null;
                        deviceSettingsList.Add(new DeviceSettingEnergy
                        {
                            EditableDeviceSettingValue = actualValue,
                            TargetValue = productInformationItem.DictionaryOfSettingsWithValues.Ig,
                            Setting = DeviceSettingEnum.Ig,
                            SettingType = DeviceSettingTypeEnum.Ground_Fault
                        });

                        //Tg i2T
                        actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Tg) ? productInformationItem.CommissionedDeviceSettings.Tg : null;
                        actualValueAdditional = null;
                        if (!string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.Tg))
                        {
                            // Same split as Tsd: "0.1, i²t OFF" becomes value "0.1" and i²t "OFF".
                            var tsgSettings = productInformationItem.CommissionedDeviceSettings.Tg.Split(", i²t ");
                            actualValue = tsgSettings.Length >= 1 ? tsgSettings[0] : null;
                            actualValueAdditional = tsgSettings.Length >= 2 ? tsgSettings[1] : null;
                        }
                        deviceSettingsList.Add(new DeviceSettingEnergy
                        {
                            EditableDeviceSettingValue = actualValue,
                            SelectedI2TValue = actualValueAdditional ?? "OFF",
                            TargetValue = productInformationItem.DictionaryOfSettingsWithValues.Tg,
                            Setting = DeviceSettingEnum.Tg,
                            SettingType = DeviceSettingTypeEnum.Ground_Fault
                        });
                    }

                    // The neutral row is added for any product that is neither MCCB smart nor MCCB
                    // electronics, and for those MCCB types only when they have 4 poles. For
                    // example, a 3-pole MCCB smart gets no row, while a 4-pole one does.
                    if ((!(ProductService.IsProductMCCBSmart(productInformationItem.ProductType) || ProductService.IsProductMCCBElectronics(productInformationItem.ProductType)) || productInformationItem.NumberOfPoles == DevicePolesNoEnum._4))
                    {
                        //In
                        actualValue = !string.IsNullOrWhiteSpace(productInformationItem.CommissionedDeviceSettings?.In_proc) ? productInformationItem.CommissionedDeviceSettings.In_proc : null;
                        deviceSettingsList.Add(new DeviceSettingEnergy
                        {
                            EditableDeviceSettingValue = actualValue,
                            TargetValue = productInformationItem.DictionaryOfSettingsWithValues.In_proc,
                            Setting = DeviceSettingEnum.In_proc,
                            SettingType = DeviceSettingTypeEnum.Neutral_Protection
                        });
                    }
                }
            }


            return deviceSettingsList;
        }

        /// <summary>
        /// Keeps PropertyChanged subscriptions in step with the collection: rows that are added are
        /// hooked and rows that are removed are unhooked, so removed rows no longer drive the Ir
        /// calculation.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DeviceSettingEnergy item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += DeviceSettingValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (DeviceSettingEnergy item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= DeviceSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on the Ir1 row recomputes the Ir row. This only happens when both In
        /// and IrDeviceSetting were set up by InitDefaultValues.
        /// </summary>
        private void DeviceSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DeviceSettingEnergy device &&
                device.Setting == DeviceSettingEnum.Ir1 && IrDeviceSetting != null && In != null)
            {
                var value = device.Setting == DeviceSettingEnum.Ir1
                    ? device.EditableDeviceSettingValue
                    : DeviceSettingsList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ir1)?.EditableDeviceSettingValue;

                // Cleared first, so an empty or unparseable Ir1 leaves Ir blank instead of showing
                // an old result.
                IrDeviceSetting.ActualValue = null;
                if (!string.IsNullOrEmpty(value) &&
                    double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var Ir1))
                {
                    // Example: In 1000 and Ir1 "0.8" give 800, stored as "800". The double is cast
                    // to decimal, and Math.Round on a decimal rounds to the nearest whole number,
                    // taking midpoints to the even neighbour.
                    double? result = In * Ir1;
                    IrDeviceSetting.ActualValue = $"{Math.Round((decimal)result.Value)}";
                }
            }
        }


        public CommissioningNoConnectionEnergyDeviceSettingsViewModel()
        {
            // Navigate goes back to the enclosure page without saving; NextPageCommand saves
            // first.
            Navigate = new RelayCommand(OnNavigate);
            NextPageCommand = new RelayCommand((x) => { OnNextPageCommandClicked(); });
            OnOffOptions = new List<string>
            {
                "OFF",
                "ON"
            };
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

        public ICommand NextPageCommand { get; set; }
        private void OnNextPageCommandClicked()
        {
            // Saving must come before navigation, so the next page sees the updated device.
            SaveCommissionedDeviceSettings();
            NavigateEvent("CommissioningCompletedWithoutElectronicCheckPage");
        }

        /// <summary>
        /// Replaces CommissionedDeviceSettings with a new object, so any setting without a row,
        /// such as Ig on an LSI device, is left at the new object's default. It also overwrites the
        /// device's test and status fields.
        /// </summary>
        private void SaveCommissionedDeviceSettings()
        {
            ConstantsProperties.DeviceSelected.CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem();
            foreach (var setting in DeviceSettingsList)
            {
                // Every case except Ir_A takes the user-entered value.
                var value = setting.EditableDeviceSettingValue;
                switch (setting.Setting)
                {
                    case DeviceSettingEnum.Ir_A:
                        // Ir_A stores the computed ActualValue, and Ir2 is always written as "1"
                        // alongside it.
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir_A = setting.ActualValue;
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir2 = "1";
                        break;
                    case DeviceSettingEnum.Ir1:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir1 = value;
                        break;
                    case DeviceSettingEnum.Tr:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tr = value;
                        break;
                    case DeviceSettingEnum.Isd:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Isd = value;
                        break;
                    case DeviceSettingEnum.Tsd:
                        // Rejoins the two parts with the separator InitDefaultValues splits on, so
                        // "0.2" with i²t "ON" is saved as "0.2, i²t ON" and loads back the same
                        // way. A null value is saved as ", i²t OFF".
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tsd = value + ", i²t " + setting.SelectedI2TValue;
                        break;
                    case DeviceSettingEnum.Ii:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ii = value;
                        break;

                    case DeviceSettingEnum.In_proc:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.In_proc = value;
                        break;
                    case DeviceSettingEnum.Ig:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ig = value;
                        break;

                    case DeviceSettingEnum.Tg:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tg = value + ", i²t " + setting.SelectedI2TValue;
                        break;
                    default:
                        break;
                }
            }

            // Commissioning without a connection has no test data, so results and serial number
            // are cleared, settings are marked "Compliant" and both trip checks are marked
            // "NotDone".
            ConstantsProperties.DeviceSelected.TestResults = null;
            ConstantsProperties.DeviceSelected.SerialNumber = null;
            ConstantsProperties.DeviceSelected.ProtectionSettingsStatus = "Compliant";
            ConstantsProperties.DeviceSelected.TripCommandStatus = "NotDone";
            ConstantsProperties.DeviceSelected.TripCurveTestStatus = "NotDone";

            // An existing status object is updated in place rather than replaced.
            if (ConstantsProperties.DeviceSelected.CommissionedStatus == null)
            {
                ConstantsProperties.DeviceSelected.CommissionedStatus = new Common.DTOs.Data.CommissionedStatus(Common.DTOs.Enums.CommissioningStatusEnum.Successful);
            }
            else
            {
                ConstantsProperties.DeviceSelected.CommissionedStatus.Status = Common.DTOs.Enums.CommissioningStatusEnum.Successful;
            }
            // Uses local time.
            ConstantsProperties.DeviceSelected.CommissionedStatus.LastCommissioningDate = DateTime.Now;
        }

        private void OnNavigate(object obj)
        {
            NavigateEvent("CommissioningEnclosurePage");
        }
        public ICommand Navigate { get; set; }


        public ObservableCollection<DeviceSettingEnergy> DeviceSettingsList
        {
            get { return _deviceSettingsList; }
            set
            {
                _deviceSettingsList = value;
                OnPropertyChanged(nameof(DeviceSettingsList));
            }
        }

        public DeviceSettingEnergy SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }

        /// <summary>
        /// Name and Title both return the class name.
        /// </summary>
        public override string Name
        {
            get
            {
                return nameof(CommissioningNoConnectionEnergyDeviceSettingsViewModel);
            }
        }
        public override string Title
        {
            get
            {
                return nameof(CommissioningNoConnectionEnergyDeviceSettingsViewModel);
            }
        }

        /// <summary>
        /// The list is set to null before InitDefaultValues runs, because that method only builds
        /// rows when the list is empty. A null result becomes an empty collection, so the grouping
        /// and the Does...SettingExist properties below have a list to work with.
        /// </summary>
        public override void Initialize()
        {
            SelectedDevice = null;
            DeviceSettingsList = null;
            ObservableCollection<DeviceSettingEnergy> deviceSettingsList = InitDefaultValues() ?? new ObservableCollection<DeviceSettingEnergy>();
            DeviceSettingsList = deviceSettingsList;
            CollectionViewSource.Source = DeviceSettingsList;
            // Clearing first stops repeated Initialize calls from stacking duplicate group
            // descriptions.
            CollectionViewSource.GroupDescriptions.Clear();
            CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DeviceSettingEnergy.SettingType)));
        }

        private ReadOnlyObservableCollection<object> Groups
        {
            get
            {
                return groups;
            }
            set
            {
                groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        /// <summary>
        /// No work happens on wake or exit; all setup is done in Initialize.
        /// </summary>
        public override void Awake()
        {

        }

        public override void OnExit()
        {

        }
        /// <summary>
        /// These flags are recomputed on every read from the current rows; for example,
        /// DoesGfSettingExist is false for an LSI device.
        /// </summary>
        public bool DoesLtdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.LongTimeDelay);
        public bool DoesGfSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Ground_Fault);
        public bool DoesInstSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Instantaneous);
        public bool DoesStdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.ShortTimeDelay);
        /// <summary>
        /// Each of these returns the first row with the given setting, or null when that row was
        /// not added (for example Ig on an LSI device) or the list is null.
        /// </summary>
        public DeviceSettingEnergy LrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir_A);
        public DeviceSettingEnergy Lr1Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir1);
        public DeviceSettingEnergy TrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tr);
        public DeviceSettingEnergy LsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Isd);
        public DeviceSettingEnergy TsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tsd);
        public DeviceSettingEnergy LiSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ii);
        public DeviceSettingEnergy LgSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ig);
        public DeviceSettingEnergy TgSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tg);
        public DeviceSettingEnergy InSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.In_proc);

        /// <summary>
        /// Rated current parsed from the settings dictionary in InitDefaultValues; null when it is
        /// missing or not numeric.
        /// </summary>
        private double? In { get; set; }
        /// <summary>
        /// The Ir row built in InitDefaultValues, updated in place whenever Ir1 changes.
        /// </summary>
        private DeviceSettingEnergy IrDeviceSetting { get; set; }
    }
}
