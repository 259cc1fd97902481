/*
 * Drives the commissioning page that compares a circuit breaker's protection settings, as read
 * from the connected device, with the target values stored for the selected project device. Both
 * sources are reached through the shared static ConstantsProperties. Initialize reads the device
 * through IDeviceHandler and builds one DeviceSetting row per setting, grouped by SettingType for
 * display. While the page is awake, a three-second DispatcherTimer runs a BackgroundWorker that
 * re-reads the device off the UI thread; its completion updates the existing rows in place and
 * selects the last row that changed. The next-page command either marks the device compliant,
 * saves the read values into the project and navigates after a pop-up, or opens a mismatch
 * warning.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.DTOs.Testing;
using Braroren.Selneren.UI.Views;
using Braroren.Selneren.UI.Constants;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Dispose releases the background worker; the polling timer is stopped separately by OnExit.
    /// </summary>
    public class CommissioningDeviceSettingsViewModel : BaseViewModel, IDisposable
    {

        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Polling timer created once in the constructor. Awake starts it, OnExit stops it, and
        /// each tick may start a background reload.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// Product family flags, set by InitDefaultValues from the device type. When the type
        /// matches none of the listed names, they keep whatever values they had before.
        /// </summary>
        private bool _isLiProduct = false;
        private bool _isLsiProduct = false;
        private bool _isLsigProduct = false;
        /// <summary>
        /// Source of every device read and write in this class, injected through the constructor.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;

        /// <summary>
        /// Defines the _deviceSettingsList
        /// </summary>
        private ObservableCollection<DeviceSetting> deviceSettingsList;
        /// <summary>
        /// Backing field for the rows flagged as errors by the last verification. It holds a lazy
        /// LINQ query, not a snapshot of the rows.
        /// </summary>
        private IEnumerable<DeviceSetting> settingsIncorrectlyConfigured;

        /// <summary>
        /// These underscore-named public wrappers over the backing fields raise no change
        /// notification. DeviceSettingsList and SettingsIncorrectlyConfigured wrap them and do
        /// notify, so bindings should go through those.
        /// </summary>
        public ObservableCollection<DeviceSetting> _deviceSettingsList
        {
            get { return deviceSettingsList; }
            set
            {
                deviceSettingsList = value;
            }
        }

        public IEnumerable<DeviceSetting> _settingsIncorrectlyConfigured
        {
            get { return settingsIncorrectlyConfigured; }
            set
            {
                settingsIncorrectlyConfigured = value;
            }
        }

        /// <summary>
        /// Disposes only the background worker; the dispatcher timer is left to OnExit.
        /// </summary>
        public void Dispose()
        {
            worker.Dispose();
        }
        /// <summary>
        /// Creates the timer without starting it. The three-second interval sets how often the
        /// device is re-read while the page is awake.
        /// </summary>
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += new EventHandler(CronJob);
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 3);

        }

        /// <summary>
        /// Timer tick handler. A new reload starts only when the worker is idle, so reads never
        /// overlap; RunWorkerAsync on a busy BackgroundWorker throws InvalidOperationException.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!worker.IsBusy)
                worker.RunWorkerAsync();

        }
        /// <summary>
        /// Each flag setter raises its notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsLiProduct
        {
            get => _isLiProduct;
            set
            {
                _isLiProduct = value;
                OnPropertyChanged(nameof(IsLiProduct));
            }
        }
        public bool IsLsiProduct
        {
            get => _isLsiProduct;
            set
            {
                _isLsiProduct = value;
                OnPropertyChanged(nameof(IsLsiProduct));
            }
        }
        public bool IsLsigProduct
        {
            get => _isLsigProduct;
            set
            {
                _isLsigProduct = value;
                OnPropertyChanged(nameof(IsLsigProduct));
            }
        }

        private ProductInformationItem _selectedProject;

        /// <summary>
        /// Project-side device whose DictionaryOfSettingsWithValues supplies every target value.
        /// InitDefaultValues reassigns it from ConstantsProperties.DeviceSelected on each run.
        /// </summary>
        public ProductInformationItem SelectedProject
        {
            get => _selectedProject;
            set
            {
                _selectedProject = value;
                OnPropertyChanged(nameof(SelectedProject));
            }
        }
        /// <summary>
        /// Null when the project device reports zero poles; otherwise text such as "4 poles" for
        /// NumberOfPoles 4.
        /// </summary>
        public string PolesToDisplay => SelectedProject?.NumberOfPoles == 0
            ? null
            : string.Format("{0} poles", (int?)SelectedProject?.NumberOfPoles);
        /// <summary>
        /// Builds or refreshes the settings rows. When DeviceSettingsList is empty, as Initialize
        /// leaves it, it creates a new list pairing each device value (ActualValue) with the
        /// project value (TargetValue) and returns it. When rows already exist, it rewrites their
        /// ActualValue in place and returns a copy. It returns an empty list when no project, no
        /// project device or no product read from the device is available.
        /// </summary>
        private List<DeviceSetting> InitDefaultValues()
        {
            List<DeviceSetting> list = null;
            DeviceSetting theChangedSetting = null;
            // With no project loaded there is nothing to compare, so the call ends before any flag
            // or selection changes.
            if(ConstantsProperties.SelectedBrarorenCadProject == null) return new List<DeviceSetting>();
            // The project device is taken only when the project has a product list. Otherwise
            // SelectedProject is cleared, and the null check further down returns an empty list.
            if (ConstantsProperties.SelectedBrarorenCadProject.ProductInformations != null)
            {
                SelectedProject = ConstantsProperties.DeviceSelected;
            }
            else
            {
                SelectedProject = null;
            }

            if (ConstantsProperties.GetProduct() != null)
            {
                var selectedProduct = ConstantsProperties.GetProduct();
                // The three groups of type names do not overlap, so at most one block runs and it
                // sets exactly one flag true.
                if (selectedProduct.DeviceType == "ACB Sentinel LSIG" || selectedProduct.DeviceType == "ACB Sentinel Energy LSIG" || selectedProduct.DeviceType == "MCCB LSIG")
                {
                    IsLsigProduct = true;
                    IsLsiProduct = false;
                    IsLiProduct = false;
                    
                }
                if (selectedProduct.DeviceType == "ACB Sentinel LI" || selectedProduct.DeviceType == "MCCB LSnI")
                {
                    IsLiProduct = true;
                    IsLsigProduct = false;
                    IsLsiProduct = false;
                   
                }
                if (selectedProduct.DeviceType == "ACB Sentinel LSI" || selectedProduct.DeviceType == "ACB Sentinel Energy LSI" || selectedProduct.DeviceType == "MCCB LSI" || selectedProduct.DeviceType == "MCCB LSI Neutral" || selectedProduct.DeviceType == "MCCB LSI Plus" || selectedProduct.DeviceType == "MCCB LSI Plus AB")
                {
                    IsLsiProduct = true;
                    IsLsigProduct = false;
                    IsLiProduct = false;
                   
                }
            }

            var selectedBrarorenCadProductValue = SelectedProject;
            // Both the project device and the device product must be present for any rows to be
            // built or refreshed.
            var product = ConstantsProperties.GetProduct();
            if (selectedBrarorenCadProductValue == null || product == null) return new List<DeviceSetting>();
            
            // Multipliers for the calculated rows. The target and actual Ir settings scale Isd,
            // and also In_proc as a percentage. The device Rating scales Ii and Ig on the actual
            // side, and the project In scales them on the target side. Parse success flags are
            // discarded.
            var irSettingTargetValue = Utils.TryConvertToDecimal(selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ir_A, out _);
            var irSettingActualValue = Utils.TryConvertToDecimal(product.Ir_A, out _);
            var irActualValue = Utils.TryConvertToDecimal(product.Rating, out _);
            var inSettingTargetValue = Utils.TryConvertToDecimal(selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.In_A, out _);


            // MCCB detection drives the Tsd/Tg formatting and the In_proc row rule below. It is
            // true for one of the six MCCB type names, or for an unknown device type whose project
            // device needs no rating plug.
            IsMccb = product.DeviceType == "MCCB LSIG" || product.DeviceType == "MCCB LSnI" || product.DeviceType == "MCCB LSI" ||
                          product.DeviceType == "MCCB LSI Neutral" || product.DeviceType == "MCCB LSI Plus" || product.DeviceType == "MCCB LSI Plus AB" ||
                          (product.DeviceType == null && ConstantsProperties.DeviceSelected != null && !ProductService.IsPlugNeeded(ConstantsProperties.DeviceSelected.ProductType));

            // Refresh path, reached from ReloadDataCompleted after Initialize has filled the list.
            // Only ActualValue changes: target values stay as first built, and the row objects are
            // reused, so the grouped view keeps the same items.
            if (DeviceSettingsList != null && DeviceSettingsList.Count > 0 && product != null)
            {
                // Each lookup below matches a row by group and setting, and a row absent for this
                // device type is skipped. A row whose new value differs becomes theChangedSetting,
                // so after all checks it holds the last changed row in this order.
                var setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Lr_Protection && x.Setting == DeviceSettingEnum.Ir_A);
                
                // Set when Isd changes, so that an Ii change checked later does not take the
                // selection from the Isd row. Ig, Tg and In_proc changes can still take it.
                var hasLsValueChanged = false;
                if (setting != null)
                {
                    if (setting.ActualValue != product.Ir_A)
                        theChangedSetting = setting;
                    setting.ActualValue = product.Ir_A;
                }

                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Lr_Protection && x.Setting == DeviceSettingEnum.Ir1);
                if (setting != null)
                {
                    if (setting.ActualValue != product.Ir1)
                        theChangedSetting = setting;
                    setting.ActualValue = product.Ir1;
                }

                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Lr_Protection && x.Setting == DeviceSettingEnum.Ir2);
                if (setting != null)
                {
                    if (setting.ActualValue != product.Ir2)
                       theChangedSetting = setting;
                    setting.ActualValue = product.Ir2;
                }

                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Lr_Protection && x.Setting == DeviceSettingEnum.Tr);
                if (setting != null)
                {
                    if (setting.ActualValue != product.Tr)
                        theChangedSetting = setting;
                    setting.ActualValue = product.Tr;
                }

                // The Isd_calc row is recalculated only when Isd itself changes, using the device
                // Ir setting. For example, Isd "3" with Ir_A "400" gives "1200".
                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Ls_protection && x.Setting == DeviceSettingEnum.Isd);
                if (setting != null)
                {
                    if (setting.ActualValue != product.Isd)
                    {
                        theChangedSetting = setting;
                        hasLsValueChanged = true;
                        var theCalcSetting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Ls_protection && x.Setting == DeviceSettingEnum.Isd_calc);
                        if(theCalcSetting != null)
                        {
                            theCalcSetting.ActualValue = GetCalculatedValue(DeviceSettingEnum.Isd, product.Isd, irSettingActualValue);
                        }
                    }

                    setting.ActualValue = product.Isd;
                }

                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Ls_protection && x.Setting == DeviceSettingEnum.Tsd);
                if (setting != null)
                {
                    // MCCB devices report Tsd in milliseconds; it is shown in seconds with two
                    // decimals plus the i²t state. For example, "100" with I2tShort true becomes
                    // "0.10, i²t ON". Text that does not parse is kept as read. The comparison
                    // uses the formatted string, matching what the row already holds.
                    var settingActualValue = product.Tsd;
                    if (IsMccb)
                    {
                        var i2tOn = product.I2tShort ? "ON" : "OFF";
                        if (double.TryParse(product.Tsd, NumberStyles.Any, CultureInfo.InvariantCulture, out var seconds))
                        {
                            var elapsedSec = TimeSpan.FromMilliseconds(seconds).TotalSeconds;
                            settingActualValue = $"{string.Format(CultureInfo.InvariantCulture, "{0:0.00}", elapsedSec)}, i²t {i2tOn}";
                        }
                    }

                    if (setting.ActualValue != settingActualValue)
                        theChangedSetting = setting;
                    setting.ActualValue = settingActualValue;
                }

                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Li_protection && x.Setting == DeviceSettingEnum.Ii);
                if (setting != null)
                {
                    // Ii_calc is refreshed on every reload, unlike Isd_calc, and uses the device
                    // Rating as its multiplier.
                    if (setting.ActualValue != product.Ii && !hasLsValueChanged)
                        theChangedSetting = setting;
                    setting.ActualValue = product.Ii;

                    var theCalcSetting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Li_protection && x.Setting == DeviceSettingEnum.Ii_calc);
                    if (theCalcSetting != null)
                    {
                        theCalcSetting.ActualValue = GetCalculatedValue(DeviceSettingEnum.Ii, product.Ii, irActualValue);
                    }
                }

                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Gf_protection && x.Setting == DeviceSettingEnum.Ig);
                if (setting != null)
                {
                    if (setting.ActualValue != product.Ig)
                        theChangedSetting = setting;
                    setting.ActualValue = product.Ig;

                    var theCalcSetting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Gf_protection && x.Setting == DeviceSettingEnum.Ig_calc);
                    if (theCalcSetting != null)
                    {
                        theCalcSetting.ActualValue = GetCalculatedValue(DeviceSettingEnum.Ig, product.Ig, irActualValue);
                    }
                }

                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Gf_protection && x.Setting == DeviceSettingEnum.Tg);
                if (setting != null)
                {
                    // Same millisecond-to-seconds formatting as Tsd, using the ground i²t flag
                    // instead.
                    var settingActualValue = product.Tg;
                    if (IsMccb)
                    {
                        var i2tOn = product.I2tGround ? "ON" : "OFF";
                        if (double.TryParse(product.Tg, NumberStyles.Any, CultureInfo.InvariantCulture, out var seconds))
                        {
                            var elapsedSec = TimeSpan.FromMilliseconds(seconds).TotalSeconds;
                            settingActualValue = $"{string.Format(CultureInfo.InvariantCulture, "{0:0.00}", elapsedSec)}, i²t {i2tOn}";
                        }
                    }

                    if (setting.ActualValue != settingActualValue)
                        theChangedSetting = setting;
                    setting.ActualValue = settingActualValue;
                }

                // In_proc is a percentage of Ir. In_proc "80" with Ir_A "400" uses multiplier 4
                // and gives "320", which GetCalculatedValue caps at the plug rating.
                setting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Product_Inst && x.Setting == DeviceSettingEnum.In_proc);
                if (setting != null)
                {
                    if (setting.ActualValue != product.In_proc)
                        theChangedSetting = setting;
                    setting.ActualValue = product.In_proc;

                    var theCalcSetting = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Product_Inst && x.Setting == DeviceSettingEnum.In_proc_calc);
                    if (theCalcSetting != null)
                    {
                        theCalcSetting.ActualValue = GetCalculatedValue(DeviceSettingEnum.In_proc,
                            product.In_proc, irSettingActualValue / 100);
                    }
                }
                // Clearing first makes bound controls see a new value even when the same row is
                // selected again, so the detail view follows the latest change.
                if (theChangedSetting != null)
                {
                    SelectedDevice = null;
                    SelectedDevice = theChangedSetting;
                }
                // ReloadDataCompleted discards this copy; the in-place edits on the shared row
                // objects are what reach the view.
                list = DeviceSettingsList.ToList();
            }
            else if (selectedBrarorenCadProductValue != null && product != null)
            {
                // First build: rows are appended in display order, each calculated row directly
                // before its raw setting. Ir_A carries unit A. Ir1, Ir2 and Tr targets are
                // normalised to two, two and one fractional digits, while actual values are taken
                // as read.
                list = new List<DeviceSetting>();

                list.Add(new DeviceSetting
                {
                    ActualValue = product.Ir_A,
                    Unit = "A",
                    TargetValue = selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ir_A,
                    Setting = DeviceSettingEnum.Ir_A,
                    SettingType = DeviceSettingTypeEnum.Lr_Protection
                });

                list.Add(new DeviceSetting
                {
                    ActualValue = product.Ir1,
                    TargetValue = Utils.ConvertToTwoFractionalDigitValue(selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ir1),
                    Setting = DeviceSettingEnum.Ir1,
                    SettingType = DeviceSettingTypeEnum.Lr_Protection
                });

                list.Add(new DeviceSetting
                {
                    ActualValue = product.Ir2,
                    TargetValue = Utils.ConvertToTwoFractionalDigitValue(selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ir2),
                    Setting = DeviceSettingEnum.Ir2,
                    SettingType = DeviceSettingTypeEnum.Lr_Protection
                });


                list.Add(new DeviceSetting
                {
                    ActualValue = product.Tr,
                    TargetValue = Utils.ConvertToOneFractionalDigitValue(selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Tr),
                    Setting = DeviceSettingEnum.Tr,
                    SettingType = DeviceSettingTypeEnum.Lr_Protection
                });

                // Short-delay rows (Isd_calc, Isd, Tsd) are left out for the LI ACB and for
                // thermal-magnetic and ICB MCCBs.
                if (product.DeviceType != "ACB Sentinel LI"
                    && product.DeviceType != "MCCB TM" && product.DeviceType != "MCCB TM Neutral" && product.DeviceType != "MCCB ICB")
                {
                    var isdCalcItem = new DeviceSetting
                    {
                        Unit = "A",
                        TargetValue = GetCalculatedValue(DeviceSettingEnum.Isd,
                            selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Isd, irSettingTargetValue),
                        ActualValue = GetCalculatedValue(DeviceSettingEnum.Isd, product.Isd, irSettingActualValue),
                        Setting = DeviceSettingEnum.Isd_calc,
                        SettingType = DeviceSettingTypeEnum.Ls_protection
                    };
                    list.Add(isdCalcItem);
                    list.Add(new DeviceSetting
                    {
                        ActualValue = product.Isd,
                        TargetValue = selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Isd,
                        Setting = DeviceSettingEnum.Isd,
                        SettingType = DeviceSettingTypeEnum.Ls_protection
                    });
                    // Same MCCB millisecond-to-seconds formatting as on the refresh path, so
                    // first-built and refreshed values compare as equal strings.
                    var settingActualValue = product.Tsd;
                    if (IsMccb)
                    {
                        var i2tOn = product.I2tShort ? "ON" : "OFF";
                        if (double.TryParse(product.Tsd, NumberStyles.Any, CultureInfo.InvariantCulture, out var seconds))
                        {
                            var elapsedSec = TimeSpan.FromMilliseconds(seconds).TotalSeconds;
                            settingActualValue = $"{string.Format(CultureInfo.InvariantCulture, "{0:0.00}", elapsedSec)}, i²t {i2tOn}";
                        }
                    }

                    list.Add(new DeviceSetting
                    {
                        ActualValue = settingActualValue,
                        TargetValue = selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Tsd,
                        Setting = DeviceSettingEnum.Tsd,
                        SettingType = DeviceSettingTypeEnum.Ls_protection
                    });
                }

                // Instantaneous rows are always added. The Ii_calc target is scaled by project In
                // and its actual value by the device Rating, so both sides are in amps.
                var theItem = new DeviceSetting
                {
                    Unit = "A",
                    TargetValue = GetCalculatedValue(DeviceSettingEnum.Ii, selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ii, inSettingTargetValue),
                    ActualValue = GetCalculatedValue(DeviceSettingEnum.Ii, product.Ii, irActualValue),
                    Setting = DeviceSettingEnum.Ii_calc,
                    SettingType = DeviceSettingTypeEnum.Li_protection
                };
                list.Add(theItem);
                list.Add(new DeviceSetting
                {
                    ActualValue = product.Ii,
                    TargetValue = selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ii,
                    Setting = DeviceSettingEnum.Ii,
                    SettingType = DeviceSettingTypeEnum.Li_protection
                });
                // Ground-fault rows appear only for the LSIG types or when the device type is
                // unknown.
                if (product.DeviceType == null || product.DeviceType == "ACB Sentinel LSIG" || product.DeviceType == "ACB Sentinel Energy LSIG" || product.DeviceType == "MCCB LSIG")
                {
                    var igCalcItem = new DeviceSetting
                    {
                        Unit = "A",
                        TargetValue = GetCalculatedValue(DeviceSettingEnum.Ig,
                            selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ig, inSettingTargetValue),
                        ActualValue = GetCalculatedValue(DeviceSettingEnum.Ig, product.Ig, irActualValue),
                        Setting = DeviceSettingEnum.Ig_calc,
                        SettingType = DeviceSettingTypeEnum.Gf_protection
                    };
                    list.Add(igCalcItem);
                    list.Add(new DeviceSetting
                    {
                        ActualValue = product.Ig,
                        TargetValue = selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Ig,
                        Setting = DeviceSettingEnum.Ig,
                        SettingType = DeviceSettingTypeEnum.Gf_protection
                    });
                    var settingActualValue = product.Tg;
                    if (IsMccb)
                    {
                        var i2tOn = product.I2tGround ? "ON" : "OFF";
                        if (double.TryParse(product.Tg, NumberStyles.Any, CultureInfo.InvariantCulture, out var seconds))
                        {
                            var elapsedSec = TimeSpan.FromMilliseconds(seconds).TotalSeconds;
                            settingActualValue = $"{string.Format(CultureInfo.InvariantCulture, "{0:0.00}", elapsedSec)}, i²t {i2tOn}";
                        }
                    }

                    list.Add(new DeviceSetting
                    {
                        ActualValue = settingActualValue,
                        TargetValue = selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.Tg,
                        Setting = DeviceSettingEnum.Tg,
                        SettingType = DeviceSettingTypeEnum.Gf_protection
                    });
                }

                // Neutral rows are added for every non-MCCB device, and for MCCBs only when Poles
                // is P2P4_4P. Because && binds tighter than ||, this reads as (IsMccb &&
                // four-pole) || !IsMccb.
                if ((IsMccb && product.Poles == DevicePolesNoEnum.P2P4_4P || !IsMccb))
                {
                    var instCalcItem = new DeviceSetting
                    {
                        Unit = "A",
                        ActualValue = GetCalculatedValue(DeviceSettingEnum.In_proc, product.In_proc, irSettingActualValue / 100),
                        TargetValue = GetCalculatedValue(DeviceSettingEnum.In_proc,
                            selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.In_proc, irSettingTargetValue / 100),
                        Setting = DeviceSettingEnum.In_proc_calc,
                        SettingType = DeviceSettingTypeEnum.Product_Inst
                    };
                    list.Add(instCalcItem);
                    list.Add(new DeviceSetting
                    {
                        ActualValue = product.In_proc,
                        TargetValue = selectedBrarorenCadProductValue.DictionaryOfSettingsWithValues.In_proc,
                        Setting = DeviceSettingEnum.In_proc,
                        SettingType = DeviceSettingTypeEnum.Product_Inst
                    });
                }


            }

            return list;
        }

        /// <summary>
        /// Row under the mouse pointer. Together with SelectedDevice it decides
        /// IsNoItemSelectedOrHovered, so both setters raise that property too.
        /// </summary>
        private DeviceSetting _hoveredDevice;

        public DeviceSetting HoveredDevice
        {
            get => _hoveredDevice;
            set
            {
                _hoveredDevice = value;
                OnPropertyChanged(nameof(HoveredDevice));
                OnPropertyChanged(nameof(IsNoItemSelectedOrHovered));
            }
        }

        /// <summary>
        /// Turns a multiplier-relative setting into amps. It parses the text, multiplies, and
        /// rounds with Math.Round's default to-even rule; for example, "2.5" × 100 gives "250". If
        /// the text does not parse or the multiplier is null, the original text is returned, and
        /// null input gives null. For In_proc, the result is capped at the device's RatingPlugIN
        /// when that parses: 320 against a 250 plug yields "250".
        /// </summary>
        private string GetCalculatedValue(DeviceSettingEnum setting, string actualValue, decimal? multiplier)
        {
            if (actualValue == null) return null;
            var aValue = Utils.TryConvertToDecimal(actualValue, out var parseResult);
            var irValue = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().RatingPlugIN, out var parseResult2);
            var result = parseResult ? aValue * multiplier : null;
            if (setting == DeviceSettingEnum.In_proc && parseResult2 && result > irValue)
                return irValue.ToString();
            return result.HasValue ? $"{Math.Round(result.Value)}" : actualValue.ToString();
        }

        /// <summary>
        /// Runs ReloadData off the UI thread. Completion is raised on the thread that started the
        /// worker, which is the dispatcher timer's UI thread, so InitDefaultValues updates rows
        /// there.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Grouped view over DeviceSettingsList; Initialize sets its source and grouping.
        /// </summary>
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();

        /// <summary>
        /// Initializes a new instance of the <see cref="CommissioningDeviceSettingsViewModel"/> class.
        /// </summary>
        /// <param name="deviceHandler">The deviceHandler<see cref="IDeviceHandler"/></param>
        public CommissioningDeviceSettingsViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;
            InitDispatcher();
            // MainWindowViewModel comes from the global service provider rather than the
            // constructor. It hosts the pop-ups and visibility toggles used during verification.
            var services = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = services.GetRequiredService<MainWindowViewModel>();
            Navigate = new RelayCommand(OnNavigate);
            NextPageCommand = new RelayCommand(x => OnNextPageCommandClicked());
            // Handlers are attached once here, and the same worker is reused for every tick.
            worker.DoWork += ReloadData;
            
            worker.RunWorkerCompleted += ReloadDataCompleted;
        }

        /// <summary>
        /// Background step. It refreshes the device type first, then picks the MCCB or generic read
        /// calls from that type, so the product data matches the current device before
        /// InitDefaultValues compares it. No UI objects are touched here.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            _deviceHandler.ReadDeviceType();
            var selectedProduct = ConstantsProperties.GetProduct();
            if (selectedProduct.DeviceType == "MCCB LSIG" || selectedProduct.DeviceType == "MCCB LSnI" || selectedProduct.DeviceType == "MCCB LSI" ||
                            selectedProduct.DeviceType == "MCCB LSI Neutral" || selectedProduct.DeviceType == "MCCB LSI Plus" || selectedProduct.DeviceType == "MCCB LSI Plus AB")
            {
                _deviceHandler.ReadAllDataForHomePageForMccb();
                _deviceHandler.ReadDeviceSettingsValuesForMCCB();
            }
            else
            {
                _deviceHandler.ReadAllDataForHomePage();
                _deviceHandler.ReadAllDeviceSettingsValues();
            }
        }
        /// <summary>
        /// Runs on the UI thread and applies the freshly read values to the existing rows; the
        /// returned list is not used.
        /// </summary>
        private void ReloadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            InitDefaultValues();
        }

       

        public ICommand NextPageCommand { get; set; }

        private void OnNextPageCommandClicked()
        {
            DoElectronicVerification();
            
        }

        private void DoElectronicVerification()
        {
            // Rows in error, other than Ir_A, count as misconfigured. The query is lazy, so
            // SettingsIncorrectlyConfigured re-evaluates against the current rows each time it is
            // enumerated.
            SettingsIncorrectlyConfigured = DeviceSettingsList.Where(d => d.IsError && d.Setting != DeviceSettingEnum.Ir_A);
            // Copies the device's i²t and ZSI flags onto the project device before either outcome
            // is recorded.
            ConstantsProperties.DeviceSelected.I2tGround = ConstantsProperties.GetProduct().I2tGround;
            ConstantsProperties.DeviceSelected.I2tShort = ConstantsProperties.GetProduct().I2tShort;
            ConstantsProperties.DeviceSelected.ZsiG = ConstantsProperties.GetProduct().ZsiG;
            ConstantsProperties.DeviceSelected.ZsiStd = ConstantsProperties.GetProduct().ZsiStd;
            // Success path. Polling stops first, so no reload changes rows while they are saved.
            // Delete runs before save: delete matches on DeviceSelected's current serial and nulls
            // settings, while save then writes the device serial and fresh settings.
            if (!SettingsIncorrectlyConfigured.Any())
            {
                ConstantsProperties.DeviceSelected.ProtectionSettingsStatus = "Compliant";
                OnExit();
                // One-shot timer: after three seconds it stops itself, toggles the verification
                // pop-up off and navigates on.
                var dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += (sender, e) =>
                {
                    dispatcherTimer.Stop();
                    _mainWindowViewModel.ChangePopUpVisibility();
                    GoToTheNextPage();
                };
                dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
                // Installs the verification pop-up and makes it visible; the timer started after
                // saving hides it again.
                _mainWindowViewModel.ChangePopUp(new ElectronicVerificationViewModel(), true, true);
                _mainWindowViewModel.ChangePopUpVisibility();
                DeletePreviousCommissioningDeviceSettings();
                SaveCommissionedDeviceSettings();
                dispatcherTimer.Start();
            }

            else
            {
                // Failure path. Polling keeps running, and the mismatch pop-up receives the
                // navigation, save and delete steps as callbacks. ChangePopUpVisibility toggles
                // visibility, so it is called only when the pop-up is hidden.
                ConstantsProperties.DeviceSelected.ProtectionSettingsStatus = "ReviseOnSite";
                ((MismatchWarningViewModel)_mainWindowViewModel.ChangePopUp(
                    new MismatchWarningViewModel(GoToTheNextPage, SaveCommissionedDeviceSettings, DeletePreviousCommissioningDeviceSettings, true), true,
                    true)).SetIncorrectlyConfiguredSettingsForBasic();
                if (!_mainWindowViewModel.PopUpVisibility) _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        /// <summary>
        /// Stops polling, then goes to the integrity test page for electronic or smart MCCBs and to
        /// the standard test page otherwise. Also passed to the mismatch pop-up as a callback.
        /// </summary>
        public void GoToTheNextPage()
        {
            OnExit();
            var _deviceSelected = ConstantsProperties.GetProduct();
            if(ProductService.IsProductMCCBElectronics(_deviceSelected.DeviceType) ||
                ProductService.IsProductMCCBSmart(_deviceSelected.DeviceType))
            {
                NavigateEvent(nameof(CommissioningTestIntegrityViewModel));
            }
            else
            {
                NavigateEvent(nameof(CommissioningTestViewModel));
            }
        }
        /// <summary>
        /// Replaces the project device's commissioned settings with the current ActualValue of each
        /// raw setting row. Calculated rows match no case and are skipped, and MCCB Tsd/Tg are
        /// stored in their formatted seconds form. A setting without a row stays unset in the new
        /// dictionary.
        /// </summary>
        private void SaveCommissionedDeviceSettings()
        {
            ConstantsProperties.DeviceSelected.CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem();
            foreach (var deviceSetting in DeviceSettingsList)
            {
                var actualVal = deviceSetting.ActualValue;
                switch (deviceSetting.Setting)
                {

                    case DeviceSettingEnum.Ir_A:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir_A = actualVal;
                        break;
                    case DeviceSettingEnum.Ir1:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir1 = actualVal;
                        break;
                    case DeviceSettingEnum.Ir2:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir2 = actualVal;
                        break;
                    case DeviceSettingEnum.IrMax:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.IrMax = actualVal;
                        break;
                    case DeviceSettingEnum.Tr:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tr = actualVal;
                        break;
                    case DeviceSettingEnum.Isd:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Isd = actualVal;
                        break;
                    case DeviceSettingEnum.Tsd:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tsd = actualVal;
                        break;
                    case DeviceSettingEnum.Ii:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ii = actualVal;
                        break;
                    case DeviceSettingEnum.In_proc:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.In_proc = actualVal;
                        break;
                    case DeviceSettingEnum.Ig:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ig = actualVal;
                        break;
                    case DeviceSettingEnum.Tg:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Tg = actualVal;
                        break;
                    
                }
            }

            // Identity data comes from the connected device: its serial, its plug rating stored as
            // In, and its product code stored as BomId.
            ConstantsProperties.DeviceSelected.SerialNumber = ConstantsProperties.GetProduct().SerialNumber;
            ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.In = ConstantsProperties.GetProduct().RatingPlugIN;
            ConstantsProperties.DeviceSelected.BomId = ConstantsProperties.GetProduct().ProductCodeId;

            ConstantsProperties.DeviceSelected.CommissionedStatus.Status = CommissioningStatusEnum.Yes;
            // The last-commissioning text is local time as day/month/year hours:minutes, a dash,
            // then the user's first and last name; with no profile the name part is empty. This
            // text and the project device name are written to the device through the handler.
            var theUserName = "";
            if (ConstantsProperties.CurrentUserProfile != null)
            {
                theUserName = ConstantsProperties.CurrentUserProfile.FirstName + " " + ConstantsProperties.CurrentUserProfile.LastName;
            }
            var lastComm = DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " - " + theUserName;
            
            _deviceHandler.SetLastCommissiong(lastComm);
            _deviceHandler.SetDeviceName(ConstantsProperties.DeviceSelected.ProductName);
        }

        /// <summary>
        /// Clears the commissioning record of the first project device sharing DeviceSelected's
        /// serial: serial, status, both test statuses, settings and results. A null serial matches
        /// the first entry whose serial is also null, and no match leaves the project untouched.
        /// </summary>
        private void DeletePreviousCommissioningDeviceSettings()
        {
            var productToDelete = ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.FirstOrDefault(x =>
                x.SerialNumber == ConstantsProperties.DeviceSelected.SerialNumber);
            if (productToDelete != null)
            {
                productToDelete.SerialNumber = null;
                productToDelete.CommissionedStatus.ResetStatus();
                productToDelete.TripCurveTestStatus = "NotDone";
                productToDelete.TripCommandStatus = "NotDone";
                productToDelete.CommissionedDeviceSettings = null;
                productToDelete.TestResults = null;
            }
        }

        /// <summary>
        /// Back navigation to the enclosure page; OnExit stops polling first.
        /// </summary>
        private void OnNavigate(object obj)
        {
            OnExit();
            NavigateEvent(CommissioningNavigationPage.CommissioningEnclosurePage);
        }

        public ICommand Navigate { get; set; }

        /// <summary>
        /// Notifying wrapper over the rows. Initialize assigns it twice, first with an empty
        /// collection so that InitDefaultValues takes its build path.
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
        public IEnumerable<DeviceSetting> SettingsIncorrectlyConfigured
        {
            get { return _settingsIncorrectlyConfigured; }
            set
            {
                _settingsIncorrectlyConfigured = value;
                OnPropertyChanged(nameof(SettingsIncorrectlyConfigured));
            }
        }
        /// <summary>
        /// True when no row is selected or hovered; both the SelectedDevice and HoveredDevice
        /// setters raise it.
        /// </summary>
        public bool IsNoItemSelectedOrHovered => SelectedDevice is null && HoveredDevice is null;
        private DeviceSetting _selectedDevice;

        /// <summary>
        /// Set by the user or by InitDefaultValues when a reload changes a value.
        /// </summary>
        public DeviceSetting SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
                OnPropertyChanged(nameof(IsNoItemSelectedOrHovered));
            }
        }

        public override string Name => "CommissioningDeviceSettingsViewModel";
        public override string Title => "CommissioningDeviceSettingsViewModel";

        private ReadOnlyObservableCollection<object> groups;
        /// <summary>
        /// Set in Initialize's MCCB branch, true only for a three-pole MCCB LSIG; read by
        /// LgSetting.
        /// </summary>
        private bool  _isLsig3PoleProduct = false;

        public bool IsLsig3PoleProduct
        {
            get => _isLsig3PoleProduct;
            set
            {
                _isLsig3PoleProduct = value;
                OnPropertyChanged(nameof(IsLsig3PoleProduct));
            }
        }

        /// <summary>
        /// Page entry. It clears the selection and empties the list so InitDefaultValues builds
        /// fresh rows, then reads home-page data, settings and identification through the MCCB or
        /// the generic calls. Afterwards it resets both test statuses of the project device to
        /// "NotDone".
        /// </summary>
        public override void Initialize()
        {
            SelectedDevice = null;
            DeviceSettingsList = new ObservableCollection<DeviceSetting>();
            var selectedProduct = ConstantsProperties.GetProduct();
            if (selectedProduct.DeviceType == "MCCB LSIG" || selectedProduct.DeviceType == "MCCB LSnI" || selectedProduct.DeviceType == "MCCB LSI" ||
                selectedProduct.DeviceType == "MCCB LSI Neutral" || selectedProduct.DeviceType == "MCCB LSI Plus" || selectedProduct.DeviceType == "MCCB LSI Plus AB")
            {
                _deviceHandler.ReadAllDataForHomePageForMccb();
                _deviceHandler.ReadDeviceSettingsValuesForMCCB();
                _deviceHandler.ReadAllIdentificationInformationsForMccb();
                IsLsig3PoleProduct = selectedProduct.DeviceType == "MCCB LSIG" && selectedProduct.Poles == DevicePolesNoEnum.P3;
            }
            else
            {
                _deviceHandler.ReadAllDataForHomePage();
                _deviceHandler.ReadAllDeviceSettingsValues();
                _deviceHandler.ReadAllIdentificationInformations();
            }
           

            var listSettings = InitDefaultValues() ?? new List<DeviceSetting>();
            DeviceSettingsList = new ObservableCollection<DeviceSetting>(listSettings) ?? new ObservableCollection<DeviceSetting>();

            ConstantsProperties.DeviceSelected.TripCurveTestStatus = "NotDone";
            ConstantsProperties.DeviceSelected.TripCommandStatus = "NotDone";
            // The view source is a WPF object, so it is rebound and regrouped by SettingType
            // through the application dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionViewSource.Source = DeviceSettingsList;
                CollectionViewSource.GroupDescriptions.Clear();
                CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DeviceSetting.SettingType)));
            });
        }
        
        private ReadOnlyObservableCollection<object> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        /// <summary>
        /// Starts polling and sets the shared IsGetDataRunning flag. OnExit reverses both, and
        /// every navigation away from this page in this class calls it.
        /// </summary>
        public override void Awake()
        {
            _dispatcherTimer.Start();
            ConstantsProperties.IsGetDataRunning = true;
        }

        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsGetDataRunning = false;
        }

        /// <summary>
        /// Each of these reports whether any row of that protection group exists, so the view can
        /// show or hide the group.
        /// </summary>
        public bool DoesLtdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Lr_Protection);
        public bool DoesGfSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Gf_protection);
        public bool DoesInstSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Li_protection);
        public bool DoesStdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Ls_protection);
        /// <summary>
        /// Single-row lookups by setting alone, ignoring the group. They return null when the row
        /// is absent or the list is null.
        /// </summary>
        public DeviceSetting LrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir_A);
        public DeviceSetting Lr1Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir1);
        public DeviceSetting Lr2Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir2);
        /// <summary>
        /// Tr, Tsd and Ii are returned as null for MCCB LSnI devices, whatever rows exist.
        /// </summary>
        public DeviceSetting TrSetting => ConstantsProperties.GetProduct()?.DeviceType == "MCCB LSnI"
            ? null
            : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tr);
        public DeviceSetting LsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Isd);
        public DeviceSetting TsdSetting => ConstantsProperties.GetProduct()?.DeviceType == "MCCB LSnI"
            ? null
            : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tsd);

        public DeviceSetting LiSetting => ConstantsProperties.GetProduct()?.DeviceType == "MCCB LSnI"
            ? null
            : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ii);
        /// <summary>
        /// The ground pickup row is exposed only for a three-pole MCCB LSIG or an ACB basic
        /// product; TgSetting has no such filter.
        /// </summary>
        public DeviceSetting LgSetting => !(IsLsig3PoleProduct || ProductService.IsProductACBBasic()) ? null : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ig);
        public DeviceSetting TgSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tg);
        public DeviceSetting InSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.In_proc);
        private bool isMccb;

        public bool IsMccb
        {
            get => isMccb;
            set
            {
                isMccb = value;
                OnPropertyChanged(nameof(IsMccb));
            }
        }

        private string _imageTg = null;

        /// <summary>
        /// Picks the Tg diagram by firmware. Major version 1 with minor below 2 (for example 1.1.5)
        /// uses the old image; anything else, including versions that fail to parse, uses the new
        /// one. The result is cached for the life of the view model, so a later firmware change is
        /// not reflected.
        /// </summary>
        public string ImageTg
        {
            get
            {
                if(_imageTg == null)
                {
                    var threeNumbersFirmware = new List<double>();
                    if (double.TryParse(ConstantsProperties.GetProduct().MajorVersion, out var majorVal) &&
                        double.TryParse(ConstantsProperties.GetProduct().MinorVersion, out var minorVal) &&
                        double.TryParse(ConstantsProperties.GetProduct().MacroVersion, out var macroVal))
                    {
                        threeNumbersFirmware.Add(majorVal);
                        threeNumbersFirmware.Add(minorVal);
                        threeNumbersFirmware.Add(macroVal);
                    }

                    if (threeNumbersFirmware.Count >= 3 && Utils.IsDoubleEquals(threeNumbersFirmware[0], 1) && threeNumbersFirmware[1] < 2)
                    {
                        _imageTg = "../Images/Commissioning/tg.png";
                    }
                    else
                    {
                        _imageTg = "../Images/Commissioning/tg_new.png";
                    }
                }
                return _imageTg;
            }
        }

        private string _imageTgError = null;

        /// <summary>
        /// Error variant of ImageTg, using the same firmware rule and the same per-instance
        /// caching.
        /// </summary>
        public string ImageTgError
        {
            get
            {
                if(_imageTgError == null)
                {
                    var thicNumbersFirmware = new List<double>();
                    if (double.TryParse(ConstantsProperties.GetProduct().MajorVersion, out var majorVal) &&
                        double.TryParse(ConstantsProperties.GetProduct().MinorVersion, out var minorVal) &&
                        double.TryParse(ConstantsProperties.GetProduct().MacroVersion, out var macroVal))
                    {
                        thicNumbersFirmware.Add(majorVal);
                        thicNumbersFirmware.Add(minorVal);
                        thicNumbersFirmware.Add(macroVal);
                    }

                    if (thicNumbersFirmware.Count >= 3 && Utils.IsDoubleEquals(thicNumbersFirmware[0], 1) && thicNumbersFirmware[1] < 2)
                    {
                        _imageTgError = "../Images/Commissioning/tg_error.png";
                    }
                    else
                    {
                        _imageTgError = "../Images/Commissioning/tg_error_new.png";
                    }
                }
                return _imageTgError;
            }
        }
    }
}
