/*
 * Backs the energy protection settings screen. Init asks the device handler to read the device,
 * then builds observable lists of DeviceSettingEnergy rows from the product returned by
 * ConstantsProperties.GetProduct: Profile A always, Profile B only when the device reports dual
 * settings. It binds both lists to CollectionViewSources grouped by SettingType. Per-row
 * property-change handlers recompute the derived amp displays and the unsaved-changes banner. Rows
 * are edited through the step commands, CSV import or an in-memory snapshot. Saving collects
 * edited rows into SettingsChanged, confirms through a popup, turns each row into a named
 * key/value pair for the device handler, and then runs Init again to reload from the device.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Constants;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Keeps a local dual-settings flag, CurrentDualSettingsEnable, next to the device's own flag,
    /// connectedDevice.DualSettingsEnable. Any difference between the two counts as a pending
    /// change, alongside the per-row edited flags.
    /// </summary>
    public class SettingsProtectionEnergyViewModel : ProtectionBaseViewModel
    {

        /// <summary>
        /// The step commands expect the bound DeviceSettingEnergy row as their parameter and ignore
        /// a null parameter.
        /// </summary>
        public ICommand IncreaseValueCommand { get; set; }
        public ICommand DecreaseValueCommand { get; set; }
        public ICommand MakeSettingsEnableCommand { get; set; }

        /// <summary>
        /// The view binds to these sources, not to the raw lists. Init, profile creation and import
        /// reassign Source every time the list instances are replaced.
        /// </summary>
        public CollectionViewSource CollectionViewSourceProfileA { get; set; } = new CollectionViewSource();
        public CollectionViewSource CollectionViewSourceProfileB { get; set; } = new CollectionViewSource();

        public ICommand CreateProfileBCommand { get; set; }
        public ICommand DeleteProfileBCommand { get; set; }
        public ICommand SaveSettings { get; set; }
        /// <summary>
        /// Profile A rows in a fixed order built by InitDefaultValues. Handlers look rows up by
        /// Setting, so each Setting value should appear only once in the list.
        /// </summary>
        public ObservableCollection<DeviceSettingEnergy> DeviceSettingEnergyList
        {
            get { return _DeviceSettingEnergyList; }
            set { _DeviceSettingEnergyList = value; OnPropertyChanged("DeviceSettingEnergyList"); }
        }
        /// <summary>
        /// Profile B rows. The list is empty, not null, when the device has no second profile, so
        /// the Any/Count checks on it are safe after Init.
        /// </summary>
        public ObservableCollection<DeviceSettingEnergy> DeviceSettingEnergyProfileBList
        {
            get { return _DeviceSettingEnergyProfileBList; }
            set { _DeviceSettingEnergyProfileBList = value; OnPropertyChanged("DeviceSettingEnergyProfileBList"); }
        }

        public ICommand CancelSaveChangesCommand { get; set; }
        public ICommand SaveChangesCommand { get; set; }

        ///<summary>
        /// SaveSettingsCommand
        ///</summary>
        public ICommand SaveSettingsCommand { get; set; }

        ///<summary>
        /// ImportSettingsCommand
        ///</summary>
        public ICommand ImportSettingsCommand { get; set; }

        ///<summary>
        /// SaveSettingsInMemoryCommand
        ///</summary>
        public ICommand SaveSettingsInMemoryCommand { get; set; }
        /// <summary>
        /// Restores the rows from the static snapshot taken by SaveSettingsInMemoryCommand.
        /// </summary>
        public ICommand ApplySettingsFromMemoryCommand { get; set; }

        /// <summary>
        /// These two labels are both the I2T dropdown options and the markers SaveDeviceSettings
        /// uses to tell an I2T change from a delay change on Tsd and Tg rows. The label text and
        /// the comparisons must stay identical.
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Product snapshot from the last GetProduct call. Its DualSettingsEnable is the saved
        /// device state that CurrentDualSettingsEnable is compared against.
        /// </summary>
        private ProductDto connectedDevice;
        private ObservableCollection<DeviceSettingEnergy> _DeviceSettingEnergyList;
        private ObservableCollection<DeviceSettingEnergy> _DeviceSettingEnergyProfileBList;
        private List<string> _onOffOptions;
        private List<string> _lCurveTypeOptions;

        private List<string> _i2TOptions;

        /// <summary>
        /// True while the device has no Profile B, or after the user hides it. The view shows the
        /// create button when this is set.
        /// </summary>
        private bool _isCreateProfileBButtonVisible;

        private bool _isProfileBGridVisible;
        /// <summary>
        /// Set by ShowPopupIfChangesWereMade whenever any row or the dual-settings flag differs
        /// from the device. It also makes ShowExitConfirmation block navigation.
        /// </summary>
        private bool _isSaveBannerVisible;
        private DeviceSettingEnergy _selectedDevice;
        private ReadOnlyObservableCollection<object> groups;
        private string _inToDisplay;

        /// <summary>
        /// Each activation rebuilds everything from fresh device reads, so edits that were never
        /// saved are dropped.
        /// </summary>
        public override void Awake()
        {
            Init();
        }
        /// <summary>
        /// With unsaved changes, this shows the confirm-exit popup, hands it the navigation action
        /// to run on confirmation, and returns true so the caller does not navigate yet. Otherwise
        /// it returns false and navigation proceeds.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (IsSaveBannerVisible)
            {
                // ChangePopUp returns the popup instance it installs. The cast assumes it gives
                // back the same type it was passed.
                ConfimOnScreenExitViewModel viewmodel = (ConfimOnScreenExitViewModel)_mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel());
                viewmodel.SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);
                // The popup may already be open; ChangePopUpVisibility toggles, so it is only
                // called when the popup is hidden.
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Intentionally empty; reloading happens through Awake and Init.
        /// </summary>
        public override void ReloadData() { }

        public override void ResetValues()
        {
            SelectedDevice = null;
        }

        /// <summary>
        /// Services come from the static service provider, so the constructor needs the container
        /// to be built beforehand. The lists stay null until Init runs.
        /// </summary>
        public SettingsProtectionEnergyViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            MainModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();

            // Index 0 is OFF. ApllyChangesOnUi accepts an imported non-numeric value only if it
            // appears in one of these three option lists.
            OnOffOptions = new List<string>() { "OFF", "ON" };
            // These labels are also the keys of the curve-code dictionary in SaveDeviceSettings. A
            // label added here also needs an entry there, or it is sent as 0.
            LCurveTypeOptions = new List<string>() { "Thermal image", "I0.02t", "It", "I2t", "I4t" };
            I2TOptions = new List<string>() { i2tOff, i2tOn };

            // No can-execute predicates are given, so every command is always enabled and guards
            // its own input.
            IncreaseValueCommand = new RelayCommand(IncreaseValueClick, null);
            DecreaseValueCommand = new RelayCommand(DecreaseValueClick, null);
            MakeSettingsEnableCommand = new RelayCommand(MakeSettingsEnable, null);
            SaveSettingsCommand = new RelayCommand(SaveSettingsToFile, null);
            ImportSettingsCommand = new RelayCommand(ImportSettingsFromFile, null);
            SaveSettingsInMemoryCommand = new RelayCommand(SaveSettingsInMemory, null);
            ApplySettingsFromMemoryCommand = new RelayCommand(ApplySettingsFromMemory, null);
            // Create and delete take no parameter, so lambdas drop the command argument.
            CreateProfileBCommand = new RelayCommand(x => CreateProfileBClick(), null);
            DeleteProfileBCommand = new RelayCommand(x => DeleteProfileBClick(), null);
            // Cancel restores saved values; save opens the confirmation popup that leads to
            // SaveDeviceSettings.
            CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent, null);
            SaveChangesCommand = new RelayCommand(SaveChangesEvent, null);
        }

        /// <summary>
        /// Bound as the item source of the on/off dropdowns and used in import validation.
        /// </summary>
        public List<string> OnOffOptions
        {
            get { return _onOffOptions; }
            set { _onOffOptions = value; OnPropertyChanged("OnOffOptions"); }
        }

        public List<string> LCurveTypeOptions
        {
            get { return _lCurveTypeOptions; }
            set { _lCurveTypeOptions = value; OnPropertyChanged("LCurveTypeOptions"); }
        }

        public List<string> I2TOptions
        {
            get { return _i2TOptions; }
            set { _i2TOptions = value; OnPropertyChanged("I2TOptions"); }
        }

        public bool IsCreateProfileBButtonVisible
        {
            get { return _isCreateProfileBButtonVisible; }
            set { _isCreateProfileBButtonVisible = value; OnPropertyChanged("IsCreateProfileBButtonVisible"); }
        }

        /// <summary>
        /// Driven only through the CurrentDualSettingsEnable setter, so grid visibility follows the
        /// local dual-settings flag.
        /// </summary>
        public bool IsProfileBGridVisible
        {
            get { return _isProfileBGridVisible; }
            set { _isProfileBGridVisible = value; OnPropertyChanged("IsProfileBGridVisible"); }
        }

        public bool IsSaveBannerVisible
        {
            get { return _isSaveBannerVisible; }
            set { _isSaveBannerVisible = value; OnPropertyChanged("IsSaveBannerVisible"); }
        }

        /// <summary>
        /// Cleared by Init and ResetValues; nothing else in this class reads it.
        /// </summary>
        public DeviceSettingEnergy SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; OnPropertyChanged("SelectedDevice"); }
        }

        private ReadOnlyObservableCollection<object> Groups
        {
            get { return groups; }
            set { groups = value; OnPropertyChanged("Groups"); }
        }

        /// <summary>
        /// Points at the Ir factor row of whichever builder ran last. Init builds Profile B first
        /// and Profile A second, so after Init it holds Profile A's row.
        /// </summary>
        private DeviceSettingEnergy IrDeviceSetting { get; set; }

        /// <summary>
        /// Display text for the rated current, filled from connectedDevice.Rating in
        /// InitDefaultValues, e.g. rating 630 gives "(In) : 630 A".
        /// </summary>
        public string InToDisplay
        {
            get { return _inToDisplay; }
            set { _inToDisplay = value; OnPropertyChanged("InToDisplay"); }
        }

        /// <summary>
        /// Builds Profile A rows from the product snapshot, grouped by SettingType: long time,
        /// short time, instantaneous, optional ground, and neutral. Each numeric row carries its
        /// limits and step for the step buttons and import validation. Each on/off row carries an
        /// amp display computed by GetCalculatedValue. ActualValue is the editable value and
        /// SavedValue the device value used by cancel.
        /// </summary>
        private ObservableCollection<DeviceSettingEnergy> InitDefaultValues()
        {
            // Neutral is set as a percentage of Ir, so the Ir amps are divided by 100 to get amps
            // per percent.
            int SCALE = 100;
            ObservableCollection<DeviceSettingEnergy> setting = null;
            // Cleared first so a stale Ir row from a previous build is never used as a multiplier.
            IrDeviceSetting = null;
            setting = new ObservableCollection<DeviceSettingEnergy>();
            // Refreshes the snapshot so the rows reflect the reads Init just ran.
            connectedDevice = ConstantsProperties.GetProduct();
            // Subscribed before any Add, so each added row gets its PropertyChanged handler
            // through ItemsCollectionChanged.
            setting.CollectionChanged += ItemsCollectionChanged;

            // The parse flag is ignored; rating is used as the multiplier for the In-based rows
            // whatever the parse result.
            decimal rating = Utils.TryConvertToDecimal(connectedDevice.Rating, out bool ratingBool);
            InToDisplay = $"(In) : {rating} A";
            decimal val = Utils.TryConvertToDecimal(connectedDevice.Ir_A, out bool irBool);
            // A parseable Ir_A is shown rounded to whole amps, e.g. "503.6" gives "504". Text that
            // does not parse is shown as it stands.
            string ir = irBool ? String.Format("{0}", Math.Round(val)) : connectedDevice.Ir_A;
            setting.Add(new DeviceSettingEnergy
            {
                ActualOnOffValue = ir ?? "",
                Unit = "A",
                Setting = DeviceSettingEnum.IrFactor_A,
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay
            });

            // Kept in a property as well as the list because the Isd and neutral rows below take
            // their multiplier from its Calculation. It must be created before them.
            IrDeviceSetting = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Ir1,
                SavedValue = connectedDevice.Ir1,
                Multiplier = rating,
                Unit = "x In",
                Setting = DeviceSettingEnum.Ir_Factor,
                Minimun = 0.4m,
                Maximum = 1.0m,
                Step = 0.01m,
                MaxLenght = 4,
                DecimalNumber = 2,
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay
            };
            setting.Add(IrDeviceSetting);

            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Tr,
                SavedValue = connectedDevice.Tr,
                Setting = DeviceSettingEnum.Tr,
                Unit = "s",
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay,
                Minimun = 0.5m,
                Maximum = 25,
                MaxLenght = 4,
                DecimalNumber = 1,
                Step = 0.5m
            });

            // The device may report the curve as "I002t". It is mapped to the "I0.02t" option
            // label so it matches LCurveTypeOptions and the save dictionary; the match ignores
            // case.
            var ltdSetting = String.Compare(connectedDevice.LCurveType, "I002t", ignoreCase: true, CultureInfo.CurrentCulture) == 0 ? "I0.02t" : connectedDevice.LCurveType;
            DeviceSettingEnergy ltdCurve = new DeviceSettingEnergy
            {
                ActualValue = ltdSetting,
                SavedValue = ltdSetting,
                Setting = DeviceSettingEnum.LCurve_Type,
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay

            };
            setting.Add(ltdCurve);

            // On/off row for short-time protection. A missing flag is shown as OFF. Its amp
            // display is Isd times the Ir amps, e.g. Isd 2 with Ir at 504 A gives 1008.
            DeviceSettingEnergy shortProtecion = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.ShortProtectionActive ?? "OFF",
                SavedValue = connectedDevice.ShortProtectionActive,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.Isd_Factor, connectedDevice.Isd, IrDeviceSetting.Calculation),
                Setting = DeviceSettingEnum.Short_Protection,
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay
            };
            setting.Add(shortProtecion);

            // Only the exact string "OFF" disables the dependent rows; any other value, null
            // included, leaves them enabled.
            var shortProtectionEnabled = connectedDevice.ShortProtectionActive != "OFF" ? true : false;
            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Isd,
                SavedValue = connectedDevice.Isd,
                Multiplier = IrDeviceSetting.Calculation,
                Unit = "x Ir",
                Setting = DeviceSettingEnum.Isd_Factor,
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay,
                DecimalNumber = 1,
                Minimun = 1,
                Maximum = 10,
                MaxLenght = 4,
                Step = 0.5m,
                IsEnable = shortProtectionEnabled
            });

            // The I2T choice lives on the Tsd row in SelectedI2TValue. The matching Saved value
            // lets cancel and edit detection compare against it.
            var i2Value = connectedDevice.I2tShort ? i2tOn : i2tOff;

            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Tsd,
                SavedValue = connectedDevice.Tsd,
                Setting = DeviceSettingEnum.Tsd,
                Unit = "ms",
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay,
                Minimun = 50,
                Maximum = 600,
                Step = 50,
                DecimalNumber = 0,
                MaxLenght = 3,
                IsEnable = shortProtectionEnabled,
                SelectedI2TValue = i2Value,
                SavedI2TValue = i2Value
            });

            // ZSI rows are plain on/off dropdowns with no numeric limits. Minimun stays 0, so
            // import validation checks them against the option lists.
            var zsiEnabled = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.ZsiStd ?? "OFF",
                SavedValue = connectedDevice.ZsiStd ?? "OFF",
                Setting = DeviceSettingEnum.ZSI_Std,
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay,
                IsEnable = shortProtectionEnabled
            };
            setting.Add(zsiEnabled);


            // The instantaneous amp display multiplies Ii by the rated current directly, not by
            // the Ir amps.
            DeviceSettingEnergy instProtecion = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.InstantaneousProtectionActive ?? "OFF",
                SavedValue = connectedDevice.InstantaneousProtectionActive,
                Setting = DeviceSettingEnum.Instant_Protection,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.Ii_factor, connectedDevice.Ii, rating),
                SettingType = DeviceSettingTypeEnum.Instaneous
            };
            setting.Add(instProtecion);

            var instProtectionEnabled = connectedDevice.InstantaneousProtectionActive != "OFF" ? true : false;
            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Ii,
                SavedValue = connectedDevice.Ii,
                Multiplier = rating,
                Setting = DeviceSettingEnum.Ii_factor,
                Unit = "x In",
                SettingType = DeviceSettingTypeEnum.Instaneous,
                DecimalNumber = 1,
                Minimun = 1.5m,
                Maximum = 15,
                MaxLenght = 4,
                Step = 0.5m,
                IsEnable = instProtectionEnabled
            });

            // Ground-fault rows are added only when the device type is unknown or equals the
            // single type string tested here. Otherwise the Ground_Fault group is absent and
            // DoesGfSettingExist is false.
            if (connectedDevice.DeviceType == null || connectedDevice.DeviceType == "ACB Sentinel Energy LSIG")
            {

                DeviceSettingEnergy groundProtection = new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.GroundProtectionActive ?? "OFF",
                    SavedValue = connectedDevice.GroundProtectionActive,
                    Unit = "A",
                    ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.Ig_Factor, connectedDevice.Ig, rating),
                    Setting = DeviceSettingEnum.Ground_Protection,
                    SettingType = DeviceSettingTypeEnum.Ground_Fault
                };
                setting.Add(groundProtection);

                // Same rule as the other groups: only "OFF" disables the Ig, Tg and ZSI ground
                // rows.
                var groundProtectionEnabled = connectedDevice.GroundProtectionActive != "OFF" ? true : false;

                setting.Add(new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.Ig,
                    SavedValue = connectedDevice.Ig,
                    Multiplier = rating,
                    Setting = DeviceSettingEnum.Ig_Factor,
                    Unit = "x In",
                    SettingType = DeviceSettingTypeEnum.Ground_Fault,
                    Minimun = 0.1m,
                    DecimalNumber = 1,
                    Maximum = 1,
                    Step = 0.1m,
                    MaxLenght = 3,
                    IsEnable = groundProtectionEnabled
                });

                // The ground I2T choice rides on the Tg row, as the short-time one does on Tsd.
                var i2gValue = connectedDevice.I2tGround ? i2tOn : i2tOff;
                setting.Add(new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.Tg,
                    SavedValue = connectedDevice.Tg,
                    Setting = DeviceSettingEnum.Tg,
                    Unit = "ms",
                    SettingType = DeviceSettingTypeEnum.Ground_Fault,
                    Minimun = 50,
                    Maximum = 600,
                    Step = 50,
                    DecimalNumber = 0,
                    MaxLenght = 3,
                    IsEnable = groundProtectionEnabled,
                    SelectedI2TValue = i2gValue,
                    SavedI2TValue = i2gValue,
                });

                var zsiEnabledG = new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.ZsiG ?? "OFF",
                    SavedValue = connectedDevice.ZsiG ?? "OFF",
                    Setting = DeviceSettingEnum.ZSI_G,
                    SettingType = DeviceSettingTypeEnum.Ground_Fault,
                    IsEnable = groundProtectionEnabled
                };
                setting.Add(zsiEnabledG);

            }

            // Neutral amps are In_proc percent times Ir amps per percent. For example, 150 % with
            // Ir at 504 A gives 150 × 5.04 = 756. GetCalculatedValue then caps this at the plug-in
            // rating when that parses, e.g. 630.
            DeviceSettingEnergy neutralProtection = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.NeutralProtectionActive ?? "OFF",
                SavedValue = connectedDevice.NeutralProtectionActive,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.In_Factor, connectedDevice.In_proc, IrDeviceSetting.Calculation / SCALE),
                Setting = DeviceSettingEnum.Neutral_Protection,
                SettingType = DeviceSettingTypeEnum.Neutral,
            };
            setting.Add(neutralProtection);

            var neutralProtectionEnabled = connectedDevice.NeutralProtectionActive != "OFF" ? true : false;
            // The multiplier uses the same divide-by-SCALE form as the display above, and
            // DeviceSettingValueChanged keeps it in step with Ir edits by dividing by 100.
            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.In_proc,
                SavedValue = connectedDevice.In_proc,
                Multiplier = IrDeviceSetting.Calculation / SCALE,
                Unit = "% Ir",
                Setting = DeviceSettingEnum.In_Factor,
                SettingType = DeviceSettingTypeEnum.Neutral,
                DecimalNumber = 0,
                Minimun = 50,
                Maximum = 200,
                MaxLenght = 3,
                Step = 50,
                IsEnable = neutralProtectionEnabled
            });

            return setting;
        }

        /// <summary>
        /// Works out the amp text for an on/off row. It returns null for a null value and the raw
        /// text when the value does not parse. Otherwise it returns value × multiplier rounded to a
        /// whole number. For the neutral factor only, the result is capped at the product's plug-in
        /// rating when that rating parses. Math.Round on decimal rounds halves to even, so 502.5
        /// gives "502". When the value parses, multiplier must not be null.
        /// </summary>
        private string GetCalculatedValue(DeviceSettingEnum setting, string actualValue, decimal? multiplier)
        {
            if (actualValue == null) return null;

            var value = Utils.TryConvertToDecimal(actualValue, out bool conversionResult);
            // Read from a new GetProduct call, not from connectedDevice, so the cap uses the
            // current product state.
            var plugInRating = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().RatingPlugIN, out bool plugInConversionResult);
            // A null calculation makes the comparison below false, so the cap is skipped and the
            // raw text is returned.
            decimal? calculation = conversionResult ? value * multiplier.Value : (decimal?)null;

            if (setting == DeviceSettingEnum.In_Factor && plugInConversionResult && calculation > plugInRating)
            {
                return plugInRating.ToString();
            }

            return calculation.HasValue ? String.Format("{0}", Math.Round(calculation.Value)) : actualValue.ToString();
        }

        /// <summary>
        /// Builds Profile B rows from the product's B fields, mirroring InitDefaultValues. Each row
        /// is tagged Profile_B so the step commands and SaveDeviceSettings route it to this list
        /// and its keys. Rows subscribe to ProfileBItemsCollectionChanged, so edits run the Profile
        /// B recalculation.
        /// </summary>
        private ObservableCollection<DeviceSettingEnergy> InitDefaultValuesProfileB()
        {
            ObservableCollection<DeviceSettingEnergy> setting = null;
            // Overwrites IrDeviceSetting with the Profile B Ir row. Init runs InitDefaultValues
            // afterwards, which sets it back to Profile A's.
            IrDeviceSetting = null;
            setting = new ObservableCollection<DeviceSettingEnergy>();
            connectedDevice = ConstantsProperties.GetProduct();
            // Subscribed before the adds so every row gets the Profile B property handler.
            setting.CollectionChanged += ProfileBItemsCollectionChanged;
            decimal rating = Utils.TryConvertToDecimal(connectedDevice.Rating, out bool ratingBool);
            decimal val = Utils.TryConvertToDecimal(connectedDevice.IrFactorA, out bool irBool);
            // Unlike Profile A, the B amp display is computed from the factor, e.g. factor 0.8 ×
            // rating 630 = 504.
            string ir = String.Format("{0}", Math.Round(val * rating));
            setting.Add(new DeviceSettingEnergy
            {
                ActualOnOffValue = ir,
                Unit = "A",
                Setting = DeviceSettingEnum.IrFactor_A,
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay
            });
            // Profile B's Ir row; its Calculation feeds the B Isd multiplier below, as in Profile
            // A.
            IrDeviceSetting = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.IrFactorA,
                SavedValue = connectedDevice.IrFactorA,
                Multiplier = rating,
                Unit = "x In",
                Setting = DeviceSettingEnum.Ir_Factor,
                Minimun = 0.4m,
                Maximum = 1.0m,
                Step = 0.01m,
                MaxLenght = 4,
                DecimalNumber = 2,
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay,
                ProfileType = ProfileTypeEnum.Profile_B
            };
            setting.Add(IrDeviceSetting);

            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Tr_B,
                SavedValue = connectedDevice.Tr_B,
                Setting = DeviceSettingEnum.Tr,
                Unit = "s",
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay,
                Minimun = 0.5m,
                Maximum = 25,
                MaxLenght = 4,
                DecimalNumber = 1,
                Step = 0.5m,
                ProfileType = ProfileTypeEnum.Profile_B
            });

            // Same "I002t" to "I0.02t" mapping as Profile A, applied to the B curve field.
            var ltdSetting = String.Compare(connectedDevice.LCurveTypeB, "I002t", ignoreCase: true, CultureInfo.CurrentCulture) == 0 ? "I0.02t" : connectedDevice.LCurveTypeB;
            DeviceSettingEnergy ltdCurve = new DeviceSettingEnergy
            {
                ActualValue = ltdSetting,
                SavedValue = ltdSetting,
                Setting = DeviceSettingEnum.LCurve_Type,
                SettingType = DeviceSettingTypeEnum.Long_Time_Delay,
                ProfileType = ProfileTypeEnum.Profile_B
            };
            setting.Add(ltdCurve);

            // Amp display for B short protection uses Isd_B times the B Ir row's Calculation.
            DeviceSettingEnergy shortProtectionB = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.ShortProtectionActiveB ?? "OFF",
                SavedValue = connectedDevice.ShortProtectionActiveB,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.Isd_Factor, connectedDevice.Isd_B, IrDeviceSetting.Calculation),
                Setting = DeviceSettingEnum.Short_Protection,
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay,
                ProfileType = ProfileTypeEnum.Profile_B
            };
            setting.Add(shortProtectionB);

            var shortProtectionEnabled = connectedDevice.ShortProtectionActiveB != "OFF" ? true : false;
            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Isd_B,
                SavedValue = connectedDevice.Isd_B,
                Multiplier = IrDeviceSetting.Calculation,
                Unit = "x Ir",
                Setting = DeviceSettingEnum.Isd_Factor,
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay,
                DecimalNumber = 1,
                Minimun = 1,
                Maximum = 10,
                MaxLenght = 4,
                Step = 0.5m,
                IsEnable = shortProtectionEnabled,
                ProfileType = ProfileTypeEnum.Profile_B
            });
            var i2Value = connectedDevice.I2tShortB ? i2tOn : i2tOff;
            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Tsd_B,
                SavedValue = connectedDevice.Tsd_B,
                Setting = DeviceSettingEnum.Tsd,
                Unit = "ms",
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay,
                Minimun = 50,
                Maximum = 600,
                Step = 50,
                DecimalNumber = 0,
                MaxLenght = 3,
                IsEnable = shortProtectionEnabled,
                SelectedI2TValue = i2Value,
                SavedI2TValue = i2Value,
                ProfileType = ProfileTypeEnum.Profile_B
            });

            // The B ZSI row carries no device value. The Profile B save switch has no ZSI case, so
            // this row never produces a device write.
            var zsiEnabled = new DeviceSettingEnergy
            {
                ActualValue = null,
                SavedValue = null,
                Setting = DeviceSettingEnum.ZSI_Std,
                SettingType = DeviceSettingTypeEnum.Short_Time_Delay,
                IsEnable = shortProtectionEnabled,
                ProfileType = ProfileTypeEnum.Profile_B
            };
            setting.Add(zsiEnabled);

            DeviceSettingEnergy instProtecionB = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.InstantaneousProtectionActiveB ?? "OFF",
                SavedValue = connectedDevice.InstantaneousProtectionActiveB,
                Setting = DeviceSettingEnum.Instant_Protection,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.Ii_factor, connectedDevice.Ii_B, rating),
                SettingType = DeviceSettingTypeEnum.Instaneous,
                ProfileType = ProfileTypeEnum.Profile_B
            };
            setting.Add(instProtecionB);

            var instProtectionEnabled = connectedDevice.InstantaneousProtectionActiveB != "OFF" ? true : false;
            setting.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Ii_B,
                SavedValue = connectedDevice.Ii_B,
                Multiplier = rating,
                Setting = DeviceSettingEnum.Ii_factor,
                Unit = "x In",
                SettingType = DeviceSettingTypeEnum.Instaneous,
                DecimalNumber = 1,
                Minimun = 1.5m,
                Maximum = 15,
                MaxLenght = 4,
                Step = 0.5m,
                IsEnable = instProtectionEnabled,
                ProfileType = ProfileTypeEnum.Profile_B
            });

            // Ground rows for B follow the same device-type rule as Profile A.
            if (connectedDevice.DeviceType == null || connectedDevice.DeviceType == "ACB Sentinel Energy LSIG")
            {
                DeviceSettingEnergy groundProtectionB = new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.GroundProtectionActiveB ?? "OFF",
                    SavedValue = connectedDevice.GroundProtectionActiveB,
                    Setting = DeviceSettingEnum.Ground_Protection,
                    Unit = "A",
                    ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.Ig_Factor, connectedDevice.Ig_B, rating),
                    SettingType = DeviceSettingTypeEnum.Ground_Fault,
                    ProfileType = ProfileTypeEnum.Profile_B
                };
                setting.Add(groundProtectionB);

                var groundProtectionBEnabled = connectedDevice.GroundProtectionActiveB != "OFF" ? true : false;
                setting.Add(new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.Ig_B,
                    SavedValue = connectedDevice.Ig_B,
                    Multiplier = rating,
                    Setting = DeviceSettingEnum.Ig_Factor,
                    Unit = "x In",
                    SettingType = DeviceSettingTypeEnum.Ground_Fault,
                    Minimun = 0.1m,
                    DecimalNumber = 1,
                    Maximum = 1m,
                    Step = 0.1m,
                    MaxLenght = 3,
                    IsEnable = groundProtectionBEnabled,
                    ProfileType = ProfileTypeEnum.Profile_B
                });

                var i2gValueB = connectedDevice.I2tGroundB ? i2tOn : i2tOff;
                setting.Add(new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.Tg_B,
                    SavedValue = connectedDevice.Tg_B,
                    Setting = DeviceSettingEnum.Tg,
                    Unit = "ms",
                    SettingType = DeviceSettingTypeEnum.Ground_Fault,
                    Minimun = 50,
                    Maximum = 600,
                    Step = 50,
                    DecimalNumber = 0,
                    MaxLenght = 3,
                    IsEnable = groundProtectionBEnabled,
                    SelectedI2TValue = i2gValueB,
                    SavedI2TValue = i2gValueB,
                    ProfileType = ProfileTypeEnum.Profile_B
                });

                // No IsEnable is set here, unlike the Profile A ground ZSI row.
                var zsiEnabledG = new DeviceSettingEnergy
                {
                    ActualValue = null,
                    SavedValue = null,
                    Setting = DeviceSettingEnum.ZSI_G,
                    SettingType = DeviceSettingTypeEnum.Ground_Fault,
                    ProfileType = ProfileTypeEnum.Profile_B
                };
                setting.Add(zsiEnabledG);

            }


            return setting;
        }

        /// <summary>
        /// Writes both profiles to a CSV the user picks. There is a header line, one line per
        /// Profile A row, and then, if Profile B has rows, a "ProfileB" marker line followed by its
        /// rows. ImportSettingsFromFile reads the same layout back, so column order and the two
        /// marker texts must stay in step with ReadCsvLine. Any exception is logged and shown as a
        /// message box.
        /// </summary>
        public void SaveSettingsToFile(Object obj)
        {
            try
            {
                var showDialog = new SaveFileDialog();
                showDialog.FileName = "ProtectionDataHPS.CSV";
                showDialog.DefaultExt = ".csv";
                showDialog.Filter = "Text documents (.csv)|*.csv";
                var result = showDialog.ShowDialog();
                var filePath = "";

                if (result == true)
                {
                    filePath = showDialog.FileName;
                    StringBuilder saveBuilder = new StringBuilder();
                    // Uses the configured culture's list separator, falling back to a comma.
                    // Import uses the same expression, so a file written under one list separator
                    // does not parse under another.
                    var separator = ConstantsProperties.SystemsCulture?.TextInfo.ListSeparator ?? ",";
                    // Import skips any line containing "ActualValue", so this header is recognized
                    // by that word.
                    saveBuilder.AppendLine("ActualValue" + separator + "Unit" + separator + "Setting" + separator + "SettingType" + separator + "SelectedI2TValue ");
                    foreach (var device in DeviceSettingEnergyList)
                    {
                        // Columns: value, unit, Setting name, SettingType name, I2T choice. Each
                        // line ends with an extra separator, so splitting gives six fields;
                        // ReadCsvLine reads only the first five.
                        saveBuilder.AppendLine(device.ActualValue + separator + device.Unit + separator + $"{device.Setting}{separator}" + $"{device.SettingType}{separator}" + device.SelectedI2TValue + separator);
                    }

                    // The marker and B rows are written only when Profile B has rows, so a file
                    // without them imports as having no Profile B.
                    if (DeviceSettingEnergyProfileBList is not null && DeviceSettingEnergyProfileBList.Count > 0)
                    {
                        saveBuilder.AppendLine("ProfileB");
                        foreach (var device in DeviceSettingEnergyProfileBList)
                        {
                            saveBuilder.AppendLine(device.ActualValue + separator + device.Unit + separator + $"{device.Setting}{separator}" + $"{device.SettingType}{separator}" + device.SelectedI2TValue + separator);
                        }
                    }
                    // WriteAllText with Encoding.UTF8 emits a byte-order mark, and the headers
                    // also contain the "²" of the I2T labels.
                    File.WriteAllText(filePath, saveBuilder.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                // Save failures are logged and show the report-error resource message, the same
                // text the import path uses.
                NLog.LogManager.GetCurrentClassLogger().Error(e);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }
        }

        /// <summary>
        /// Shows the success popup, then snapshots both profiles into the static SettingsConstants
        /// lists. Each row is cloned, so later edits on screen do not change the snapshot. An empty
        /// Profile B list saves an empty B snapshot.
        /// </summary>
        public void SaveSettingsInMemory(Object obj)
        {
            string messageToDisplay = Application.Current.FindResource("SettingsSuccessfullySaved").ToString();
            // The popup is installed before the copy runs, so it reports success even though the
            // copy follows it.
            VerifySettingsViewModel verifySettingsViewModel = (VerifySettingsViewModel)this._mainWindowViewModel.ChangePopUp(new VerifySettingsViewModel(messageToDisplay));
            verifySettingsViewModel.SetSaveStatus(true);

            if (!this._mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            // New collections replace any earlier snapshot instead of adding to it.
            SettingsConstants.SavedSettingsProfileA = new ObservableCollection<DeviceSettingEnergy>(); ;
            foreach (var device in DeviceSettingEnergyList)
            {
                SettingsConstants.SavedSettingsProfileA.Add((DeviceSettingEnergy)device.Clone());
            }

            SettingsConstants.SavedSettingsProfileB = new ObservableCollection<DeviceSettingEnergy>();
            foreach (var device in DeviceSettingEnergyProfileBList)
            {
                SettingsConstants.SavedSettingsProfileB.Add((DeviceSettingEnergy)device.Clone());
            }
        }

        /// <summary>
        /// Shows the loaded popup, then applies the static snapshot through the same path as CSV
        /// import. If no snapshot was taken, only the popup appears. A missing B snapshot is passed
        /// as an empty list.
        /// </summary>
        public void ApplySettingsFromMemory(Object obj)
        {
            string messageToDisplay = Application.Current.FindResource("SettingsSuccessfullyLoaded").ToString();
            VerifySettingsViewModel verifySettingsViewModel = (VerifySettingsViewModel)this._mainWindowViewModel.ChangePopUp(new VerifySettingsViewModel(messageToDisplay));
            verifySettingsViewModel.SetSaveStatus(true);

            if (!this._mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            if (SettingsConstants.SavedSettingsProfileA != null)
            {
                if (SettingsConstants.SavedSettingsProfileB != null)
                {
                    ChangeSettingsFromUiAndManageProfileB(SettingsConstants.SavedSettingsProfileA.ToList(), SettingsConstants.SavedSettingsProfileB.ToList());
                }
                else
                {
                    // An empty B list means an active Profile B will be deleted by
                    // ChangeSettingsFromUiAndManageProfileB.
                    ChangeSettingsFromUiAndManageProfileB(SettingsConstants.SavedSettingsProfileA.ToList(), new List<DeviceSettingEnergy>());
                }
            }
        }

        /// <summary>
        /// Reads a CSV in SaveSettingsToFile's layout. Lines before the "ProfileB" marker go to
        /// Profile A and lines after it to Profile B; header and marker lines become nulls that are
        /// filtered later. The parsed rows are then merged into the live rows. Parse errors, such
        /// as an unknown enum name or a short line, throw inside the try and are logged and shown
        /// as a message box.
        /// </summary>
        public void ImportSettingsFromFile(Object obj)
        {
            try
            {
                var openFileDialog = new OpenFileDialog { DefaultExt = ".csv", Filter = "Text documents (.csv)|*.csv" };

                // Must match the separator used when saving.
                var separator = ConstantsProperties.SystemsCulture?.TextInfo.ListSeparator ?? ",";

                if (openFileDialog.ShowDialog().GetValueOrDefault())
                {
                    // The whole file is read first; nothing on screen changes until every line has
                    // parsed.
                    var settingLines = File.ReadAllLines(openFileDialog.FileName);

                    var readSecondProfile = false;
                    var lstDeviceSettingsProfielA = new List<DeviceSettingEnergy>();
                    var lstDeviceSettingsProfielB = new List<DeviceSettingEnergy>();
                    foreach (var line in settingLines)
                    {
                        // From the marker line onward every line goes to Profile B, and there is
                        // no way back to Profile A.
                        if (line.Contains("ProfileB"))
                        {
                            readSecondProfile = true;
                        }
                        // ReadCsvLine returns null for header and marker lines, so the marker line
                        // itself ends up as a null in the B list.
                        if (!line.Contains("ActualValue") && !readSecondProfile)
                        {
                            lstDeviceSettingsProfielA.Add(ReadCsvLine(separator, line));
                        }
                        if (!line.Contains("ActualValue") && readSecondProfile)
                        {
                            lstDeviceSettingsProfielB.Add(ReadCsvLine(separator, line));
                        }
                    }
                    // An import with no B lines removes an active Profile B, and an import with B
                    // lines creates one if needed.
                    ChangeSettingsFromUiAndManageProfileB(lstDeviceSettingsProfielA, lstDeviceSettingsProfielB);
                }
            }
            catch (Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(e);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }
        }

        /// <summary>
        /// Merges imported rows into the live rows and keeps Profile B existence in line with the
        /// import. When B is active and nothing for B was imported, it is deleted. When B is
        /// inactive and B rows were imported, it is created from Profile A first and then
        /// overwritten. Finally both view sources are rebound, because create and delete can
        /// replace the B collection.
        /// </summary>
        private void ChangeSettingsFromUiAndManageProfileB(List<DeviceSettingEnergy> _deviceSettingsProfieA, List<DeviceSettingEnergy> _deviceSettingsProfieB)
        {
            // apply profile A settings on UI
            ApllyChangesOnUi(_deviceSettingsProfieA.Where(x => x != null).ToList(), DeviceSettingEnergyList.ToList());

            // The local flag, not the device flag, decides here, so a B created or deleted earlier
            // without saving is respected.
            if (CurrentDualSettingsEnable)
            {
                // apply profile B settings on UI if needed
                if (_deviceSettingsProfieB.Count > 0)
                {
                    ApllyChangesOnUi(_deviceSettingsProfieB.Where(x => x != null).ToList(), DeviceSettingEnergyProfileBList.ToList());
                }
                else // profile B doesn't exists on setting configuration and the delete logic will remove profile B 
                {
                    DeleteProfileBClick();
                }
            }
            else
            {
                // CreateProfileBClick must run first so there is a B list to match the imported
                // rows against.
                if (_deviceSettingsProfieB.Count > 0)
                {
                    CreateProfileBClick();
                    ApllyChangesOnUi(_deviceSettingsProfieB.Where(x => x != null).ToList(), DeviceSettingEnergyProfileBList.ToList());
                }
            }


            // CollectionViewSource is a WPF dispatcher object, so it is reassigned on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionViewSourceProfileA.Source = DeviceSettingEnergyList;
                CollectionViewSourceProfileA.GroupDescriptions.Clear();
                CollectionViewSourceProfileA.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));

                CollectionViewSourceProfileB.Source = DeviceSettingEnergyProfileBList;
                CollectionViewSourceProfileB.GroupDescriptions.Clear();
                CollectionViewSourceProfileB.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));
            });
        }

        /// <summary>
        /// For each imported row, finds the live row with the same Setting and SettingType and
        /// copies in its value only if it passes validation. Live rows with Minimun other than 0
        /// are numeric and need a parseable value within Minimun..Maximum that is a multiple of
        /// Step. Other rows need the value to be one of the dropdown options. Failed values are
        /// skipped silently. The list holds references to the live rows, so changes raise their
        /// property handlers.
        /// </summary>
        private void ApllyChangesOnUi(List<DeviceSettingEnergy> importedSettingList, List<DeviceSettingEnergy> uiSettingList)
        {
            foreach (var setting in importedSettingList)
            {
                // Imported rows with no live counterpart are ignored, e.g. ground rows when the
                // device has no ground group.
                var uiSetting = uiSettingList.FirstOrDefault(x => x.Setting == setting.Setting && x.SettingType == setting.SettingType);
                if (uiSetting != null)
                {
                    var settingValueValid = false;
                    // Minimun 0 is how non-numeric rows are told apart; every numeric row built
                    // here has a positive minimum.
                    if (uiSetting.Minimun != 0)
                    {
                        // The parse uses Utils.TryConvertToDecimal, which reports failure through
                        // its out flag; a failure rejects the value.
                        decimal settingDecimalValue = Utils.TryConvertToDecimal(setting.ActualValue, out bool parseResult);
                        if (parseResult)
                        {
                            if (uiSetting.Minimun <= settingDecimalValue && settingDecimalValue <= uiSetting.Maximum)
                            {
                                // The multiple is taken from zero, not from Minimun. For Tr (step
                                // 0.5), 2.5 passes because 2.5 % 0.5 = 0, and 2.3 fails. Ir at
                                // 0.45 passes with step 0.01.
                                if ((uiSetting.Step != 0 && settingDecimalValue % uiSetting.Step == 0) || uiSetting.Step == 0)// check if the step is ok
                                {
                                    settingValueValid = true;
                                }
                                else
                                {
                                    settingValueValid = false;
                                }
                            }
                            else
                            {
                                settingValueValid = false;
                            }
                        }
                        else
                        {
                            settingValueValid = false;
                        }
                    }
                    else
                    {
                        // A value is accepted if it is in any of the three lists, not only the
                        // list that fits this row.
                        if (OnOffOptions.Contains(setting.ActualValue) || LCurveTypeOptions.Contains(setting.ActualValue) || I2TOptions.Contains(setting.ActualValue))
                        {
                            settingValueValid = true;
                        }
                        else
                        {
                            settingValueValid = false;
                        }
                    }

                    // A rejected value leaves the live value unchanged; the rest of the row is
                    // still applied.
                    if (settingValueValid)
                    {
                        uiSetting.ActualValue = setting.ActualValue;
                    }

                    // The I2T choice is copied only when it is one of the two I2T labels, so empty
                    // or unknown text keeps the live choice.
                    if (I2TOptions.Contains(setting.SelectedI2TValue))
                    {
                        uiSetting.SelectedI2TValue = String.IsNullOrEmpty(setting.SelectedI2TValue) ? null : setting.SelectedI2TValue;
                    }


                    // Unit is copied without any check.
                    uiSetting.Unit = setting.Unit;
                }
            }
        }

        /// <summary>
        /// Turns one CSV line into a row. Header and marker lines give null. Fields are taken by
        /// position, so a line with fewer than five fields throws IndexOutOfRangeException. The
        /// Setting and SettingType columns must be exact enum member names, or Enum.Parse throws
        /// ArgumentException.
        /// </summary>
        private DeviceSettingEnergy ReadCsvLine(string separator, string line)
        {
            if (!line.Contains("ProfileB") && !line.Contains("ActualValue"))
            {
                // String.Split always returns at least one element, so the null and Any checks
                // below always pass.
                var settingLine = line.Split(separator);
                if (settingLine != null && settingLine.Any())
                {
                    // Field 0 is the value, 1 the unit, 2 the Setting name, 3 the SettingType name
                    // and 4 the I2T choice.
                    var settingActualValue = settingLine[0];
                    var settingUnit = settingLine[1];
                    var settingSetting = settingLine[2];
                    var settingTypeSetting = settingLine[3];
                    var settingSelectedI2TValue = settingLine[4];

                    // The new row has no limits or profile tag. Only the fields ApllyChangesOnUi
                    // reads are filled.
                    return new DeviceSettingEnergy
                    {
                        ActualValue = settingActualValue,
                        Unit = settingUnit,
                        Setting = (DeviceSettingEnum)Enum.Parse(typeof(DeviceSettingEnum), settingSetting),
                        SettingType = (DeviceSettingTypeEnum)Enum.Parse(typeof(DeviceSettingTypeEnum), settingTypeSetting),
                        SelectedI2TValue = settingSelectedI2TValue
                    };
                }
                else
                {
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Keeps PropertyChanged subscriptions matched to Profile A membership: added rows get the
        /// Profile A handler and removed rows lose it. This is how an edit on any row reaches
        /// DeviceSettingValueChanged.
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
        /// Same as ItemsCollectionChanged, but wires rows to the Profile B handler so B edits
        /// recompute B's own displays.
        /// </summary>
        private void ProfileBItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += ProfileBDeviceSettingValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= ProfileBDeviceSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Shows the save banner when any row in either profile has its value or I2T edited flag
        /// set, or when the local dual-settings flag differs from the device's. Otherwise it hides
        /// the banner. It is called after every row change and after create, delete and close, so
        /// the banner always reflects the current state.
        /// </summary>
        private void ShowPopupIfChangesWereMade()
        {
            // DeviceSettingEnergyProfileBList is empty rather than null after Init, so the B check
            // is safe there.
            if (DeviceSettingEnergyList.Any(d => d.IsValueEdited || d.IsI2TvalueEdited) == true
               || DeviceSettingEnergyProfileBList.Any(d => d.IsValueEdited || d.IsI2TvalueEdited) == true
               || CurrentDualSettingsEnable != connectedDevice.DualSettingsEnable)
            {
                IsSaveBannerVisible = true;
            }
            else
            {
                IsSaveBannerVisible = false;
            }
        }

        #region Profile A
        /// <summary>
        /// Runs for every property change on a Profile A row. It refreshes the banner, then updates
        /// the derived amp displays. An Ir factor change pushes the new Ir amps into the IrFactor_A
        /// display, the Isd multiplier and display, and the neutral multiplier and display. A
        /// change to Isd, Ii, Ig or the neutral factor refreshes only its own on/off row. Changes
        /// to the display values it sets also come back here; those rows match no branch, so they
        /// only refresh the banner.
        /// </summary>
        private void DeviceSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            var event_obj = sender as DeviceSettingEnergy;
            if (event_obj == null)
                return;

            // Runs before the Setting checks, so value, I2T and enable changes all update the
            // banner.
            ShowPopupIfChangesWereMade();

            // Ir drives two groups: Isd is multiplied by the Ir amps, and neutral by Ir amps per
            // percent. Both must be rescaled when Ir moves.
            if (event_obj.Setting == DeviceSettingEnum.Ir_Factor)
            {
                // The condition inside the ternary is always true here, so the Ir row's own
                // Calculation is used. A null Calculation stops the update.
                var rating = event_obj.Setting == DeviceSettingEnum.Ir_Factor ? event_obj.Calculation : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ir_Factor)?.Calculation;
                if (!rating.HasValue)
                    return;
                // The standalone amps row shows the Ir amps rounded to whole amps.
                var i_Device = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.IrFactor_A);
                if (i_Device is not null)
                    i_Device.ActualOnOffValue = String.Format("{0}", Math.Round(rating.Value));

                // The Isd multiplier is updated before ResultValue is read, so the
                // short-protection display uses the new Ir.
                var i_deviceShort = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Isd_Factor);
                if (i_deviceShort is not null)
                {
                    i_deviceShort.Multiplier = rating;

                    var shortProtection = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Short_Protection);
                    if (shortProtection is not null)
                        shortProtection.ActualOnOffValue = i_deviceShort.ResultValue;
                }

                var neutralProt = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.In_Factor);

                if (neutralProt is not null)
                {
                    // Divided by 100 because the neutral factor is a percentage of Ir, matching
                    // SCALE in InitDefaultValues.
                    neutralProt.Multiplier = rating / 100;

                    var neutralProtection = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Neutral_Protection);
                    if (neutralProtection is not null)
                        neutralProtection.ActualOnOffValue = neutralProt.ResultValue;
                }
            }

            // Only the Isd row's own ResultValue changes here; the multiplier stays as last set.
            if (event_obj.Setting == DeviceSettingEnum.Isd_Factor)
            {
                var shortProt = event_obj.Setting == DeviceSettingEnum.Isd_Factor ? event_obj : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Isd_Factor);
                if (shortProt is null)
                    return;
                var shortProtection = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Short_Protection);
                if (shortProtection is not null)
                    shortProtection.ActualOnOffValue = shortProt.ResultValue;
            }

            // Instantaneous amps depend only on the rated current, so no other row needs updating.
            if (event_obj.Setting == DeviceSettingEnum.Ii_factor)
            {
                var instProtection1 = event_obj.Setting == DeviceSettingEnum.Ii_factor ? event_obj : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ii_factor);
                if (instProtection1 is null)
                    return;
                var instProtection = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Instant_Protection);
                if (instProtection is not null)
                    instProtection.ActualOnOffValue = instProtection1.ResultValue;
            }

            if (event_obj.Setting == DeviceSettingEnum.Ig_Factor)
            {
                var groundProt = event_obj.Setting == DeviceSettingEnum.Ig_Factor ? event_obj : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ig_Factor);
                if (groundProt is null)
                    return;
                var groundProt1 = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ground_Protection);
                if (groundProt1 is not null)
                    groundProt1.ActualOnOffValue = groundProt.ResultValue;
            }

            // Neutral appears only in this Profile A handler; Profile B rows never include
            // neutral.
            if (event_obj.Setting == DeviceSettingEnum.In_Factor)
            {
                var neutralprot = event_obj.Setting == DeviceSettingEnum.In_Factor ? event_obj : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.In_Factor);
                if (neutralprot is null)
                    return;
                var neutralprot1 = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Neutral_Protection);
                if (neutralprot1 is not null)
                    neutralprot1.ActualOnOffValue = neutralprot.ResultValue;
            }
        }
        #endregion

        #region Profile B
        /// <summary>
        /// Profile B version of DeviceSettingValueChanged, working only on
        /// DeviceSettingEnergyProfileBList. An Ir change updates the B amps display and Isd
        /// scaling. The Isd, Ii and Ig factors refresh their own on/off rows.
        /// </summary>
        private void ProfileBDeviceSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            var event_obj = sender as DeviceSettingEnergy;
            if (event_obj == null)
                return;

            ShowPopupIfChangesWereMade();

            // B has no neutral rows, so the Ir branch stops after rescaling Isd.
            if (event_obj.Setting == DeviceSettingEnum.Ir_Factor)
            {
                var rating = event_obj.Setting == DeviceSettingEnum.Ir_Factor ? event_obj.Calculation : DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ir_Factor)?.Calculation;
                if (!rating.HasValue)
                    return;
                var i_Device = DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.IrFactor_A);
                if (i_Device is not null)
                    i_Device.ActualOnOffValue = String.Format("{0}", Math.Round(rating.Value));

                var i_deviceShort = DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Isd_Factor);
                if (i_deviceShort is not null)
                {
                    i_deviceShort.Multiplier = rating;

                    var shortProtection = DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Short_Protection);
                    if (shortProtection is not null)
                        shortProtection.ActualOnOffValue = i_deviceShort.ResultValue;
                }
            }

            if (event_obj.Setting == DeviceSettingEnum.Isd_Factor)
            {
                var shortProt = event_obj.Setting == DeviceSettingEnum.Isd_Factor ? event_obj : DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Isd_Factor);
                if (shortProt is null)
                    return;
                var shortProtection = DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Short_Protection);
                if (shortProtection is not null)
                    shortProtection.ActualOnOffValue = shortProt.ResultValue;
            }

            if (event_obj.Setting == DeviceSettingEnum.Ii_factor)
            {
                var instProtection1 = event_obj.Setting == DeviceSettingEnum.Ii_factor ? event_obj : DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ii_factor);
                if (instProtection1 is null)
                    return;
                var instProtection = DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Instant_Protection);
                if (instProtection is not null)
                    instProtection.ActualOnOffValue = instProtection1.ResultValue;
            }

            if (event_obj.Setting == DeviceSettingEnum.Ig_Factor)
            {
                var groundProt = event_obj.Setting == DeviceSettingEnum.Ig_Factor ? event_obj : DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ig_Factor);
                if (groundProt is null)
                    return;
                var groundProt1 = DeviceSettingEnergyProfileBList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.Ground_Protection);
                if (groundProt1 is not null)
                    groundProt1.ActualOnOffValue = groundProt.ResultValue;
            }
        }
        #endregion

        /// <summary>
        /// Builds SettingsChanged in this order: edited Profile A rows, a marker entry for a
        /// dual-settings change, edited Profile B rows, and then one clone per edited I2T choice
        /// with the choice moved into ActualValue. If the list is not empty, it opens the
        /// save-warning popup, which shows the list and calls SaveDeviceSettings or CancelSave.
        /// SettingsChanged is the state SaveDeviceSettings later reads.
        /// </summary>
        private void SaveChangesEvent(Object obj)
        {
            // These are the live rows, not copies, so SaveDeviceSettings later rewrites their
            // ActualValue in place.
            SettingsChanged = DeviceSettingEnergyList.Where(d => d.IsValueEdited).ToList();

            if (CurrentDualSettingsEnable != connectedDevice.DualSettingsEnable)
            {
                if (CurrentDualSettingsEnable)
                {
                    // The marker carries only a profile tag and a localized Created or Removed
                    // text. It sets no Setting, which the save loops switch on, and it is there
                    // for the warning popup's list.
                    SettingsChanged.Add(new DeviceSettingEnergy { ProfileType = ProfileTypeEnum.Profile_B, ActualValue = Application.Current.FindResource("Created").ToString() });
                }
                else
                {
                    SettingsChanged.Add(new DeviceSettingEnergy { ProfileType = ProfileTypeEnum.Profile_B, ActualValue = Application.Current.FindResource("Removed").ToString() });
                }

            }

            // Concat returns a new sequence, so the list is rebuilt and reassigned, raising
            // SettingsChanged's notification again.
            SettingsChanged = SettingsChanged.Concat(DeviceSettingEnergyProfileBList.Where(d => d.IsValueEdited)).ToList();

            // add all I2T Setting to save alghoritm changes, no setting changes need to be performed - exception:  i2gValueB and i2gValue
            foreach (var colection in DeviceSettingEnergyList.Where(d => d.IsI2TvalueEdited))
            {
                // Cloned so putting the I2T label into ActualValue does not change the live row's
                // delay value. SaveDeviceSettings recognizes the label and sends the I2T key
                // instead.
                var cloned_setting = colection.Clone(colection);
                cloned_setting.ActualValue = cloned_setting.SelectedI2TValue;
                SettingsChanged.Add(cloned_setting);
            }

            foreach (var colection in DeviceSettingEnergyProfileBList.Where(d => d.IsI2TvalueEdited))
            {
                var cloned_setting = colection.Clone(colection);
                cloned_setting.ActualValue = cloned_setting.SelectedI2TValue;
                SettingsChanged.Add(cloned_setting);
            }

            // With no changes, the command does nothing and no popup appears.
            if (SettingsChanged.Any())
            {
                SaveProtectionSettingsWarningViewModel saveWarning = (SaveProtectionSettingsWarningViewModel)_mainWindowViewModel.ChangePopUp(new SaveProtectionSettingsWarningViewModel(SaveDeviceSettings, CancelSave));
                saveWarning.SetSettingsChanged(SettingsChanged);
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        /// <summary>
        /// Passed to the warning popup as its cancel callback; toggling visibility hides the open
        /// popup.
        /// </summary>
        private void CancelSave()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Confirm callback from the save-warning popup. It first writes the dual-settings flag if
        /// that changed. It then turns each Profile A entry in SettingsChanged into a named
        /// key/value pair and sends them in one call, and does the same for Profile B with "B"
        /// keys. Finally it runs Init, which re-reads the device and rebuilds both lists, so the
        /// screen shows what the device now holds.
        /// </summary>
        private void SaveDeviceSettings()
        {
            // Save Dual profile values
            if (CurrentDualSettingsEnable != connectedDevice.DualSettingsEnable)
            {
                if (CurrentDualSettingsEnable)
                {
                    _deviceHandler.SetDualSettingsEnable(true);
                }
                else
                {
                    _deviceHandler.SetDualSettingsEnable(false);
                }
            }

            // Save Profile A settings
            var profielAList = new List<KeyValuePair<string, object>>();
            // Curve labels map to the numeric codes the device handler receives. The table has no
            // entry for 4, so I4t sends 5.
            var keyPairs = new Dictionary<string, int>
            {
                { "Thermal image", 0 },
                { "I0.02t", 1 },
                { "It", 2 },
                { "I2t", 3 },
                { "I4t", 5 }
            };

            // Entries with another profile tag are left for the Profile B pass.
            foreach (var setting in SettingsChanged.Where(s => s.ProfileType == ProfileTypeEnum.Profile_A))
            {
                // Only rows with a SettingType are sent; the dual-settings marker leaves it unset.
                if (setting.SettingType.HasValue)
                {
                    // The value is rewritten to the culture's decimal separator before use. On
                    // live rows this change lasts only until Init rebuilds the lists.
                    setting.ActualValue = Utils.ReplaceCurrentSeparatorWithCultureSeparator(setting.ActualValue);
                    switch (setting.Setting.Value)
                    {
                        case DeviceSettingEnum.Ir_Factor:
                            profielAList.Add(new KeyValuePair<string, object>("Ir Factor", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Tr:
                            profielAList.Add(new KeyValuePair<string, object>("Tr", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.LCurve_Type:
                            // TryGetValue leaves ltdValue at 0 for a label not in the table, so an
                            // unknown label is sent as Thermal image's code.
                            keyPairs.TryGetValue(setting.ActualValue, out var ltdValue);
                            profielAList.Add(new KeyValuePair<string, object>("LTD curve setting", ltdValue));
                            break;
                        case DeviceSettingEnum.Short_Protection:
                            // On/off rows are sent as 0 for "OFF" and 1 for anything else.
                            profielAList.Add(new KeyValuePair<string, object>("Short Protection", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Isd_Factor:
                            profielAList.Add(new KeyValuePair<string, object>("Isd Factor", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Tsd:
                            // A Tsd entry whose value is an I2T label is one of the clones from
                            // SaveChangesEvent and becomes the I2T Short flag. Any other value is
                            // the delay itself.
                            if (setting.ActualValue == i2tOn || setting.ActualValue == i2tOff)
                            {
                                profielAList.Add(new KeyValuePair<string, object>("I2T Short", setting.ActualValue == i2tOn ? 1 : 0));
                            }
                            else
                            {
                                profielAList.Add(new KeyValuePair<string, object>("Tsd v2", setting.ActualValue));
                            }
                            break;
                        case DeviceSettingEnum.ZSI_Std:
                            profielAList.Add(new KeyValuePair<string, object>("Logical Selectivity Short", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Instant_Protection:
                            profielAList.Add(new KeyValuePair<string, object>("Instantaneous Protection", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Ii_factor:
                            profielAList.Add(new KeyValuePair<string, object>("Ii Factor v2", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Ground_Protection:
                            profielAList.Add(new KeyValuePair<string, object>("Ground Protection", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Ig_Factor:
                            profielAList.Add(new KeyValuePair<string, object>("Ig Factor", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Tg:
                            if (setting.ActualValue == i2tOn || setting.ActualValue == i2tOff)
                            {
                                profielAList.Add(new KeyValuePair<string, object>("I2T Ground", setting.ActualValue == i2tOn ? 1 : 0));
                            }
                            else
                            {
                                profielAList.Add(new KeyValuePair<string, object>("Tg v2", setting.ActualValue));
                            }
                            break;
                        case DeviceSettingEnum.ZSI_G:
                            profielAList.Add(new KeyValuePair<string, object>("Logical Selectivity Ground", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Neutral_Protection:
                            profielAList.Add(new KeyValuePair<string, object>("Neutral Protection", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.In_Factor:
                            // The neutral factor is sent as a fraction: 150 % becomes 1.5. A value
                            // that does not parse sends nothing for this row.
                            var value = Utils.TryConvertToDecimal(setting.ActualValue, out bool parseResult);
                            if (parseResult)
                            {
                                profielAList.Add(new KeyValuePair<string, object>("Neutral coefficient v2", value / 100));
                            }
                            break;
                    }

                }
            }

            // Profile A is sent before Profile B and after any dual-settings change, and the two
            // writes are separate calls.
            _deviceHandler.SetDataForProtectionSettings(profielAList);

            // Save Profile B settings
            var profielBList = new List<KeyValuePair<string, object>>();
            // Profile B has no ZSI or neutral cases, so those entries, if present, produce no
            // pair.
            foreach (var setting in SettingsChanged.Where(s => s.ProfileType == ProfileTypeEnum.Profile_B))
            {
                if (setting.SettingType.HasValue)
                {
                    setting.ActualValue = Utils.ReplaceCurrentSeparatorWithCultureSeparator(setting.ActualValue);
                    switch (setting.Setting.Value)
                    {
                        case DeviceSettingEnum.Ir_Factor:
                            profielBList.Add(new KeyValuePair<string, object>("Ir Factor B", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Tr:
                            profielBList.Add(new KeyValuePair<string, object>("Tr B", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.LCurve_Type:
                            keyPairs.TryGetValue(setting.ActualValue, out var ltdValue);
                            profielBList.Add(new KeyValuePair<string, object>("LTD curve setting B", ltdValue));
                            break;
                        case DeviceSettingEnum.Short_Protection:
                            profielBList.Add(new KeyValuePair<string, object>("Short Protection B", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Isd_Factor:
                            profielBList.Add(new KeyValuePair<string, object>("Isd Factor v2 B", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Tsd:
                            if (setting.ActualValue == i2tOn || setting.ActualValue == i2tOff)
                            {
                                profielBList.Add(new KeyValuePair<string, object>("I2T Short B", setting.ActualValue == i2tOn ? 1 : 0));
                            }
                            else
                            {
                                profielBList.Add(new KeyValuePair<string, object>("Tsd v2 B", setting.ActualValue));
                            }
                            break;
                        case DeviceSettingEnum.Instant_Protection:
                            profielBList.Add(new KeyValuePair<string, object>("Instantaneous Protection B", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Ii_factor:
                            profielBList.Add(new KeyValuePair<string, object>("Ii Factor v2 B", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Ground_Protection:
                            profielBList.Add(new KeyValuePair<string, object>("Ground Protection B", setting.ActualValue == "OFF" ? 0 : 1));
                            break;
                        case DeviceSettingEnum.Ig_Factor:
                            profielBList.Add(new KeyValuePair<string, object>("Ig Factor B", setting.ActualValue));
                            break;
                        case DeviceSettingEnum.Tg:
                            if (setting.ActualValue == i2tOn || setting.ActualValue == i2tOff)
                            {
                                profielBList.Add(new KeyValuePair<string, object>("I2T Ground B", setting.ActualValue == i2tOn ? 1 : 0));
                            }
                            else
                            {
                                profielBList.Add(new KeyValuePair<string, object>("Tg v2 B", setting.ActualValue));
                            }
                            break;
                    }

                }
            }

            // Sent even when empty, as the Profile A call is.
            _deviceHandler.SetDataForProtectionSettings(profielBList);
            // Reloading clears the banner and replaces every row, dropping the edited flags.
            Init();
        }

        private IList<DeviceSettingEnergy> _settingsChanged;

        /// <summary>
        /// Written by SaveChangesEvent and read by SaveDeviceSettings after the user confirms;
        /// nothing else changes it in between.
        /// </summary>
        public IList<DeviceSettingEnergy> SettingsChanged
        {
            get { return _settingsChanged; }
            set { _settingsChanged = value; OnPropertyChanged("SettingsChanged"); }
        }
        /// <summary>
        /// Discards edits by copying each row's saved value and saved I2T choice back into the
        /// editable fields, in both profiles. A Profile B that was created or removed without
        /// saving is reset too. Setting values back raises the row handlers, so the derived amp
        /// displays follow the restored values.
        /// </summary>
        private void ChangesCanceledEvent(Object obj)
        {
            foreach (var device in DeviceSettingEnergyList)
            {
                device.ActualValue = device.SavedValue;
                device.SelectedI2TValue = device.SavedI2TValue;
            }

            if (DeviceSettingEnergyProfileBList is not null && DeviceSettingEnergyProfileBList.Any())
            {
                foreach (var device in DeviceSettingEnergyProfileBList)
                {
                    device.ActualValue = device.SavedValue;
                    device.SelectedI2TValue = device.SavedI2TValue;
                }
            }

            // The local and device dual-settings flags differ only when Profile B was created or
            // removed without saving.
            if (CurrentDualSettingsEnable != connectedDevice.DualSettingsEnable)
            {
                // A B created only on screen is thrown away and the create button comes back. A
                // hidden but existing B is shown again by restoring the flag below.
                if (CurrentDualSettingsEnable)
                {
                    IsCreateProfileBButtonVisible = true;
                    DeviceSettingEnergyProfileBList = new ObservableCollection<DeviceSettingEnergy>();
                }
                else
                {
                    IsCreateProfileBButtonVisible = false;
                }
                // Restoring the flag also sets IsProfileBGridVisible through the property setter.
                CurrentDualSettingsEnable = connectedDevice.DualSettingsEnable;
            }

            IsSaveBannerVisible = false;
        }
        /// <summary>
        /// Resolved from the container in the constructor. Every popup goes through it, so it must
        /// not be null when commands run.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        public MainWindowViewModel MainModel
        {
            get
            {
                return _mainWindowViewModel;
            }
            set
            {
                _mainWindowViewModel = value;
                OnPropertyChanged("MainModel");
            }
        }

        /// Increase Method
        private void IncreaseValueClick(Object obj)
        {
            // Raises the matching row's value by one Step if the result stays within Maximum. For
            // example, Tr at "2.5" becomes 3.0, formatted to the row's DecimalNumber digits; at
            // 25, adding 0.5 gives 25.5 > 25 and nothing changes. The row is looked up in the list
            // for the parameter's profile by Setting and SettingType. A value that does not parse
            // leaves the row unchanged.
            if (obj == null)
                return;

            if (DeviceSettingEnergyList != null && DeviceSettingEnergyList.Count > 0)
            {
                var selectedSetting = (DeviceSettingEnergy)obj;

                // The lookup finds the first row with the same Setting and SettingType, so the
                // parameter may be a different instance from the list's row.
                var device = selectedSetting.ProfileType == ProfileTypeEnum.Profile_A ? DeviceSettingEnergyList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting) :
                    DeviceSettingEnergyProfileBList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);


                if (device is not null)
                {
                    // Step is added before the parse flag is checked, but the sum is only used
                    // when the parse succeeded.
                    var tempResult = Utils.TryConvertToDecimal(device.ActualValue, out bool conversionResult) + device.Step;
                    if (conversionResult && tempResult <= device.Maximum)
                    {

                        device.ActualValue = Utils.ConvertToFractionalDigitValue(tempResult, device.DecimalNumber);
                    }
                }
            }
        }

        /// Decrease Method
        private void DecreaseValueClick(Object obj)
        {
            // Mirror of IncreaseValueClick: lowers the value by one Step only if the result stays
            // at or above Minimun. For example, Tsd at 50 with step 50 would reach 0, which is
            // below 50, so it stays at 50.
            if (obj == null)
                return;

            if (DeviceSettingEnergyList != null && DeviceSettingEnergyList.Count > 0)
            {
                var selectedSetting = (DeviceSettingEnergy)obj;

                var device = selectedSetting.ProfileType == ProfileTypeEnum.Profile_A ? DeviceSettingEnergyList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting) :
                    DeviceSettingEnergyProfileBList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);


                if (device is not null)
                {
                    // The ActualValue change raises the row's PropertyChanged, which updates the
                    // amp displays and the banner.
                    var tempResult = Utils.TryConvertToDecimal(device.ActualValue, out bool conversionResult) - device.Step;
                    if (conversionResult && tempResult >= device.Minimun)
                    {
                        device.ActualValue = Utils.ConvertToFractionalDigitValue(tempResult, device.DecimalNumber);
                    }
                }

            }
        }

        /// Enable Method
        private void MakeSettingsEnable(Object obj)
        {
            // Handles a change on one of the four protection on/off rows. Every row in the same
            // SettingType group is disabled when the toggle reads OFF (in any letter case) and
            // enabled otherwise. Then all four on/off rows are enabled again, so the toggle itself
            // stays usable after switching its group off. For any other setting, the sibling list
            // stays empty and only the last step runs.
            if (obj == null)
                return;
            var selectedSetting = (DeviceSettingEnergy)obj;
            var siblingsList = new List<DeviceSettingEnergy>();
            if (selectedSetting.ProfileType == ProfileTypeEnum.Profile_A)
            {
                // The list checks bind only to the Ground_Protection test; the other three
                // settings are matched without them.
                if ((DeviceSettingEnergyList != null && DeviceSettingEnergyList.Count > 0 && selectedSetting.Setting == DeviceSettingEnum.Ground_Protection)
                    || selectedSetting.Setting == DeviceSettingEnum.Instant_Protection
                    || selectedSetting.Setting == DeviceSettingEnum.Neutral_Protection
                    || selectedSetting.Setting == DeviceSettingEnum.Short_Protection)
                    siblingsList = DeviceSettingEnergyList.Where(x => x.SettingType == selectedSetting.SettingType)?.ToList();

                if (siblingsList != null)
                {
                    // The comparison ignores case, so "off" disables the group as well.
                    if (String.Compare(selectedSetting.ActualValue, "OFF", ignoreCase: true, CultureInfo.CurrentCulture) == 0)
                    {
                        // Select is lazy; ToList forces it to run so the IsEnable assignments take
                        // effect.
                        siblingsList.Select(x => x.IsEnable = false).ToList();
                    }
                    else
                    {
                        siblingsList.Select(x => x.IsEnable = true).ToList();
                    }
                }

                // Runs after the group update so the on/off rows end up enabled even when their
                // group was just disabled.
                DeviceSettingEnergyList.Where(x => x.Setting == DeviceSettingEnum.Ground_Protection
                  || x.Setting == DeviceSettingEnum.Instant_Protection
                  || x.Setting == DeviceSettingEnum.Neutral_Protection
                  || x.Setting == DeviceSettingEnum.Short_Protection).Select(x => x.IsEnable = true).ToList();
            }
            else
            {
                // Profile B branch, identical in logic but working on the B list.
                if ((DeviceSettingEnergyProfileBList != null && DeviceSettingEnergyProfileBList.Count > 0 && selectedSetting.Setting == DeviceSettingEnum.Ground_Protection)
                    || selectedSetting.Setting == DeviceSettingEnum.Instant_Protection
                    || selectedSetting.Setting == DeviceSettingEnum.Neutral_Protection
                    || selectedSetting.Setting == DeviceSettingEnum.Short_Protection)
                    siblingsList = DeviceSettingEnergyProfileBList.Where(x => x.SettingType == selectedSetting.SettingType)?.ToList();

                if (siblingsList != null)
                {
                    if (String.Compare(selectedSetting.ActualValue, "OFF", ignoreCase: true, CultureInfo.CurrentCulture) == 0)
                    {
                        siblingsList.Select(x => x.IsEnable = false).ToList();
                    }
                    else
                    {
                        siblingsList.Select(x => x.IsEnable = true).ToList();
                    }
                }

                DeviceSettingEnergyProfileBList.Where(x => x.Setting == DeviceSettingEnum.Ground_Protection
                 || x.Setting == DeviceSettingEnum.Instant_Protection
                 || x.Setting == DeviceSettingEnum.Neutral_Protection
                 || x.Setting == DeviceSettingEnum.Short_Protection).Select(x => x.IsEnable = true).ToList();
            }
        }

        /// <summary>
        /// Shows Profile B. If the device already has one, the rows loaded by Init are still in the
        /// list, so only the flags change. Otherwise a new B list is cloned from Profile A, without
        /// the ZSI and neutral rows, and tagged Profile_B. Either way the local dual-settings flag
        /// becomes true, which differs from the device when B is new, so the banner appears until
        /// save or cancel.
        /// </summary>
        public void CreateProfileBClick()
        {
            // Profile B was previously built
            if (connectedDevice.DualSettingsEnable)
            {
                // Hiding the create button and setting the local flag undoes an earlier unsaved
                // delete.
                IsCreateProfileBButtonVisible = false;
                CurrentDualSettingsEnable = true;
                ShowPopupIfChangesWereMade();
            }
            else
            {
                // The new list and subscription must exist before cloning so each clone gets the
                // Profile B handler on Add.
                DeviceSettingEnergyProfileBList = new ObservableCollection<DeviceSettingEnergy>();
                DeviceSettingEnergyProfileBList.CollectionChanged += ProfileBItemsCollectionChanged;

                // ZSI and neutral rows are left out of the copy, matching the B save switch, which
                // has no keys for them.
                DeviceSettingEnergyList.Where(x => x.Setting != DeviceSettingEnum.ZSI_G
                    && x.Setting != DeviceSettingEnum.ZSI_Std
                    && x.Setting != DeviceSettingEnum.In_Factor
                    && x.Setting != DeviceSettingEnum.Neutral_Protection).ToList().ForEach(item => DeviceSettingEnergyProfileBList.Add(item.Clone(item)));

                // Retagging is forced by ToList; without it the clones would stay Profile_A and be
                // routed to Profile A by the step commands and save.
                DeviceSettingEnergyProfileBList.Select(x => x.ProfileType = ProfileTypeEnum.Profile_B).ToList();

                // The B list instance is new, so the view source must be rebound on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CollectionViewSourceProfileB.Source = DeviceSettingEnergyProfileBList;
                    CollectionViewSourceProfileB.GroupDescriptions.Clear();
                    CollectionViewSourceProfileB.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));
                });


                IsCreateProfileBButtonVisible = false;
                CurrentDualSettingsEnable = true;
                ShowPopupIfChangesWereMade();
            }

        }

        /// <summary>
        /// Hides or drops Profile B. A B that exists only on screen is discarded outright. A B
        /// stored on the device is only hidden, unless one of the two blocking conditions applies,
        /// in which case a popup explains why and nothing changes.
        /// </summary>
        private void DeleteProfileBClick()
        {
            // The device has no B, so the on-screen B came from CreateProfileBClick and can simply
            // be replaced with an empty list.
            if (!connectedDevice.DualSettingsEnable)
            {
                CurrentDualSettingsEnable = false;
                IsCreateProfileBButtonVisible = true;
                DeviceSettingEnergyProfileBList = new ObservableCollection<DeviceSettingEnergy>();
                ShowPopupIfChangesWereMade();
            }
            else
            {
                // connectedDevice has already been read in the condition above, so this check does
                // not guard that access.
                if (connectedDevice != null)
                {
                    // Deletion is blocked by a popup when the device has bank 1 selected, or when
                    // its digital input switches the settings banks (Dual settings). Otherwise it
                    // is only hidden until the user saves.
                    if (connectedDevice.DualSettingsBankSelection == "1" && (connectedDevice.DigitalInput != DigitalInputEnum.DualSettings))
                    {
                        DeleteProfileBPopupViewModel deleteProfileBPopupViewModel = (DeleteProfileBPopupViewModel)_mainWindowViewModel.ChangePopUp(new DeleteProfileBPopupViewModel(CloseAction));
                        deleteProfileBPopupViewModel.SetTextVisibility(true, false);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility();
                        }
                    }
                    else if (connectedDevice.DigitalInput == DigitalInputEnum.DualSettings)
                    {
                        DeleteProfileBPopupViewModel deleteProfileBPopupViewModel = (DeleteProfileBPopupViewModel)_mainWindowViewModel.ChangePopUp(new DeleteProfileBPopupViewModel(CloseAction));
                        deleteProfileBPopupViewModel.SetTextVisibility(false, true);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility();
                        }
                    }
                    else
                    {
                        // The B rows stay in the list, so cancelling or creating again brings them
                        // back. Saving sends SetDualSettingsEnable(false) because the local flag
                        // now differs from the device.
                        CurrentDualSettingsEnable = false;
                        IsCreateProfileBButtonVisible = true;
                        ShowPopupIfChangesWereMade();
                    }
                }
            }
        }

        /// <summary>
        /// Close callback of the delete-B popup. It refreshes the banner and hides the popup only
        /// if the delete popup is still the current one, so a popup opened in the meantime is not
        /// closed by mistake.
        /// </summary>
        private void CloseAction()
        {
            ShowPopupIfChangesWereMade();
            if (_mainWindowViewModel.PopUpVisibility && _mainWindowViewModel.CurrentPopUp.GetType() == typeof(DeleteProfileBPopupViewModel))
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        public override void OnExit()
        {
        }

        private bool _currentDualSettingsEnable;
        /// <summary>
        /// Unsaved dual-settings state for this screen. The setter also drives
        /// IsProfileBGridVisible, so every change to it shows or hides the B grid.
        /// </summary>
        private bool CurrentDualSettingsEnable
        {
            get { return _currentDualSettingsEnable; }
            set
            {
                _currentDualSettingsEnable = value;
                IsProfileBGridVisible = _currentDualSettingsEnable;
                OnPropertyChanged("CurrentDualSettingsEnable");
            }
        }
        /// <summary>
        /// Reloads the screen from the device. It clears the banner and lists, has the device
        /// handler read the home, energy and create-B data, and takes a fresh product snapshot. It
        /// sets the dual-settings flags from it, builds Profile B when the device has one, then
        /// Profile A, and rebinds both view sources. Profile B is built before A so that
        /// IrDeviceSetting is left pointing at Profile A's Ir row.
        /// </summary>
        public void Init()
        {
            // The lists are replaced with empty ones first, so any binding that reads them before
            // the builders finish sees empty, non-null collections.
            IsSaveBannerVisible = false;
            DeviceSettingEnergyList = new ObservableCollection<DeviceSettingEnergy>() { };
            DeviceSettingEnergyProfileBList = new ObservableCollection<DeviceSettingEnergy>() { };

            // These reads come before GetProduct, so the product snapshot that both builders use
            // reflects them.
            _deviceHandler.ReadAllDataForHomePage();
            _deviceHandler.ReadDeviceSettingsValuesForEnergy();
            _deviceHandler.ReadValueForCreatingProfileBForEnergy();

            connectedDevice = ConstantsProperties.GetProduct();
            // The create button shows exactly when the device has no second profile.
            IsCreateProfileBButtonVisible = !connectedDevice.DualSettingsEnable;
            CurrentDualSettingsEnable = connectedDevice.DualSettingsEnable;
            // The Profile B values are read from the device only when it has a second profile;
            // otherwise B stays the empty list set above.
            if (connectedDevice.DualSettingsEnable)
            {
                _deviceHandler.ReadDeviceSettingsValuesForProfileBForEnergy();
                var settingListProfileB = InitDefaultValuesProfileB() ?? new ObservableCollection<DeviceSettingEnergy>();
                DeviceSettingEnergyProfileBList = settingListProfileB;
            }
            // The null fallback never triggers, since InitDefaultValues always returns a list.
            var setting = InitDefaultValues() ?? new ObservableCollection<DeviceSettingEnergy>();
            DeviceSettingEnergyList = setting;
            // Invoke runs at once when already on the UI thread and marshals to it otherwise.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionViewSourceProfileA.Source = DeviceSettingEnergyList;
                CollectionViewSourceProfileA.GroupDescriptions.Clear();
                CollectionViewSourceProfileA.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));

                CollectionViewSourceProfileB.Source = DeviceSettingEnergyProfileBList;
                CollectionViewSourceProfileB.GroupDescriptions.Clear();
                CollectionViewSourceProfileB.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));
            });

            // Clears any selection from before the reload.
            SelectedDevice = null;
        }

        public override void Initialize()
        {

        }

        public override string Name { get { return "SettingsProtectionEnergyViewModel"; } }

        public override string Title { get { return "SettingsProtectionEnergyViewModel"; } }

        /// <summary>
        /// True when the Profile A list has a row in the given group. The ground group exists only
        /// for the device types InitDefaultValues accepts. These properties read
        /// DeviceSettingEnergyList without a null check, so they need Init to have run.
        /// </summary>
        public bool DoesLtdSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.Long_Time_Delay);

        public bool DoesGfSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.Ground_Fault);
        public bool DoesInstSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.Instaneous);
        public bool DoesStdSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.Short_Time_Delay);
        /// <summary>
        /// These getters return the first Profile A row for a Setting, or null when the list is
        /// null or has no such row.
        /// </summary>
        public DeviceSettingEnergy LrSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir_Factor);
        public DeviceSettingEnergy Lr1Setting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir1_Factor);
        public DeviceSettingEnergy Lr2Setting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir2_Factor);
        public DeviceSettingEnergy TrSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tr);
        public DeviceSettingEnergy LsdSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Isd_Factor);
        public DeviceSettingEnergy TsdSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tsd);
        public DeviceSettingEnergy LiSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ii_factor);

        public DeviceSettingEnergy LgSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ig_Factor);

        public DeviceSettingEnergy TgSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tg);
        public DeviceSettingEnergy InSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.In_Factor);




        /// <summary>
        /// Only a class in the same assembly can set this; nothing in this class reads or writes
        /// it.
        /// </summary>
        public string SelectedTab { get; internal set; }
    }
}
