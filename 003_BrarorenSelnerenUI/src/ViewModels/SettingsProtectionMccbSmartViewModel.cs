/*
 * Drives the protection-settings screen for a smart MCCB device. Init asks IDeviceHandler to read
 * the device data, then InitDefaultValues turns the product from ConstantsProperties.GetProduct
 * into an observable list of DeviceSettingEnergy rows, which the view shows grouped by
 * SettingType. Every row's PropertyChanged goes to DeviceSettingValueChanged, which updates the
 * save banner and copies recomputed values into the dependent display rows. The increase, decrease
 * and enable commands edit rows in place. Save collects the edited rows, confirms through a popup,
 * writes them per protection group, then calls Init again and compares the values read back with
 * what was sent.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsProtectionMccbSmartViewModel : ProtectionBaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor and used for every device read (Init,
        /// SaveDeviceSettings) and write (SetDataForProtectionSettings).
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Product snapshot taken from ConstantsProperties.GetProduct in Init and
        /// InitDefaultValues. SaveDeviceSettings uses it as the fallback for every setting the user
        /// did not edit, and ReloadData reads its limits.
        /// </summary>
        private ProductDto connectedDevice;
        private ObservableCollection<DeviceSettingEnergy> _DeviceSettingEnergyList;
        /// <summary>
        /// Exact strings used both as I2TOptions entries and as SelectedI2TValue.
        /// SaveDeviceSettings sends 1 only when the selected text equals i2tOn character for
        /// character.
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";
        public ICommand MakeSettingsEnableCommand { get; set; }
        public ICommand IncreaseValueCommand { get; set; }
        public ICommand DecreaseValueCommand { get; set; }
        public ICommand SaveSettings { get; set; }
        public ICommand CancelSaveChangesCommand { get; set; }
        public ICommand SaveChangesCommand { get; set; }
        /// <summary>
        /// The view's grouped source. Init points it at the current DeviceSettingEnergyList and
        /// groups it by SettingType on the UI thread, so every rebuild of the list must go through
        /// Init to stay visible.
        /// </summary>
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();
        /// <summary>
        /// Replaced as a whole by Init rather than cleared, so the rows held in SettingsChanged
        /// from before a save remain separate objects from the freshly read rows.
        /// </summary>
        public ObservableCollection<DeviceSettingEnergy> DeviceSettingEnergyList
        {
            get
            {
                return _DeviceSettingEnergyList;
            }

            set
            {
                _DeviceSettingEnergyList = value;
                OnPropertyChanged(nameof(DeviceSettingEnergyList));
            }
        }

        /// <summary>
        /// Each activation of the view runs Init, so the device is read again and all unsaved edits
        /// are discarded.
        /// </summary>
        public override void Awake()
        {
            Init();
        }

        /// <summary>
        /// Returns true to tell the caller to stop navigating, because a confirmation popup now
        /// owns the pending action. Returns false when there is nothing unsaved, so the caller
        /// carries on.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (!IsSaveBannerVisible)
            {
                return false;
            }

            // The navigation action is handed to the popup, so the view change happens only if the
            // user confirms there.
            ConfimOnScreenExitViewModel pUp = (ConfimOnScreenExitViewModel)_mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel(), true, true);
            pUp.SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);

            // The popup is switched on only when it is hidden. ChangePopUpVisibility is used both
            // here and in CancelSave, so calling it blindly here could hide a popup that is
            // already showing.
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            // in this moment ShowExitConfirmation returns true because all needs to stop + PopUp is shown
            return true;
        }

        /// <summary>
        /// Refreshes the Ir limits from connectedDevice without reading the device again. Example:
        /// IrMax changes from "250" to "200" while the view shows Ir "230". Then Maximum becomes
        /// 200, MaxLenght becomes 3, and Ir is reset to the product's Ir_A for both the actual and
        /// the saved value.
        /// </summary>
        public override void ReloadData()
        {
            // Both rows exist only after InitDefaultValues has run. Before the first Init this
            // method does nothing.
            if (IrDeviceSetting != null && connectedDevice != null)
            {
                bool resultForConnectedDeviceNumber, resultForIrInView;
                var connectedDeviceNumber = Utils.TryConvertToDecimal(connectedDevice.IrMax, out resultForConnectedDeviceNumber);
                var irInView = Utils.TryConvertToDecimal(IrDeviceSetting.ActualValue, out resultForIrInView);

                // Nothing changes unless both numbers parse and the displayed maximum text differs
                // from the product's IrMax text. A repeated call with the same maximum is
                // therefore a no-op.
                if (resultForConnectedDeviceNumber && resultForIrInView && IrMax.ActualOnOffValue != connectedDevice.IrMax)
                {
                    IrMax.ActualOnOffValue = connectedDevice.IrMax;

                    IrDeviceSetting.Maximum = connectedDeviceNumber;
                    IrDeviceSetting.MaxLenght = connectedDevice.IrMax.Length;
                    // The current Ir is reset only when it now exceeds the new maximum. A value
                    // still inside the range is kept, even if it is an unsaved edit.
                    if (irInView > connectedDeviceNumber)
                    {
                        IrDeviceSetting.ActualValue = connectedDevice.Ir_A;
                        IrDeviceSetting.SavedValue = connectedDevice.Ir_A;
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the selection. The settings list and the banner stay as they are until the
        /// next Init.
        /// </summary>
        public override void ResetValues()
        {
            SelectedDevice = null;
        }

        /// <summary>
        /// Only the cancel and save commands are created here. The increase, decrease and enable
        /// commands stay null until Init runs, which Awake does.
        /// </summary>
        public SettingsProtectionMccbSmartViewModel()
        {
            // The services come from the static container. MainModel must be assigned here because
            // every popup call goes through _mainWindowViewModel.
            _serviceProvider = DependencyInjection.ServiceProvider;
            MainModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();

            // These option lists define the stepping order for the increase and decrease buttons.
            // The first and last entries are the wrap-around targets, so their order matters.
            OnOffOptions = new List<string>() { "OFF", "ON" };
            // The ends 0.5 and 16.0 match the Minimun and Maximum given to the LongProtectionTime
            // row. The Tsd, Tg and In lists likewise match their rows' ranges of 50–400, 50–500
            // and 50–100.
            TrOptions = new List<string>() { "0.5", "1.5", "2.5", "5.0", "7.5", "9.0", "10.0", "12.0", "14.0", "16.0" };
            TsdOptions = new List<string>() { "50", "100", "200", "300", "400" };
            TgOptions = new List<string>() { "50", "100", "200", "300", "400", "500" };
            InOptions = new List<string>() { "50", "100" };
            I2TOptions = new List<string>() { i2tOff, i2tOn };

            // Both commands act on DeviceSettingEnergyList, which is null until Init has run.
            CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent);
            SaveChangesCommand = new RelayCommand(SaveChangesEvent);
        }

        public List<string> OnOffOptions
        {
            get => _onOffOptions; set
            {
                _onOffOptions = value;
                OnPropertyChanged(nameof(OnOffOptions));
            }
        }
        private List<string> _onOffOptions;
        public List<string> TrOptions
        {
            get => _trOptions; set
            {
                _trOptions = value;
                OnPropertyChanged(nameof(TrOptions));
            }
        }
        private List<string> _trOptions;
        public List<string> TsdOptions
        {
            get => _tsdOptions; set
            {
                _tsdOptions = value;
                OnPropertyChanged(nameof(TsdOptions));
            }
        }
        private List<string> _tsdOptions;
        public List<string> TgOptions
        {
            get => _tgOptions; set
            {
                _tgOptions = value;
                OnPropertyChanged(nameof(TgOptions));
            }
        }
        private List<string> _tgOptions;
        public List<string> InOptions
        {
            get => _inOptions; set
            {
                _inOptions = value;
                OnPropertyChanged(nameof(InOptions));
            }
        }
        private List<string> _inOptions;
        public List<string> I2TOptions
        {
            get => _i2TOptions; set
            {
                _i2TOptions = value;
                OnPropertyChanged(nameof(I2TOptions));
            }
        }
        private List<string> _i2TOptions;

        /// <summary>
        /// Set to true while any row reports an edited value or i²t choice. ShowExitConfirmation
        /// uses it as its sole test for unsaved changes.
        /// </summary>
        public bool IsSaveBannerVisible
        {
            get => _isSaveBannerVisible; set
            {
                _isSaveBannerVisible = value;
                OnPropertyChanged(nameof(IsSaveBannerVisible));
            }
        }
        private bool _isSaveBannerVisible;

        public DeviceSettingEnergy SelectedDevice
        {
            get => _selectedDevice; set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }
        private DeviceSettingEnergy _selectedDevice;

        private ReadOnlyObservableCollection<object> groups;

        private ReadOnlyObservableCollection<object> Groups
        {
            get => groups; set
            {
                groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        /// <summary>
        /// The Ir row. InitDefaultValues reads its Calculation to set the multipliers of the
        /// short-circuit and neutral rows, and ReloadData changes its limits.
        /// </summary>
        private DeviceSettingEnergy IrDeviceSetting { get; set; }

        /// <summary>
        /// Display-only row that shows the product's IrMax text. ReloadData compares this text with
        /// the product to decide whether the limits changed.
        /// </summary>
        private DeviceSettingEnergy IrMax { get; set; }


        /// <summary>
        /// Builds the rows in a fixed order: long-time, short-circuit, instantaneous, ground, then
        /// the optional neutral rows. Frame size P1 skips the two ZSI rows, and only four-pole
        /// devices get the neutral rows. The list never returns null, though Init still guards
        /// against it.
        /// </summary>
        private ObservableCollection<DeviceSettingEnergy> InitDefaultValues()
        {
            var calcBase = 1;
            var percent = 100;
            ObservableCollection<DeviceSettingEnergy> deviceSettingsList = null;
            IrDeviceSetting = null;
            deviceSettingsList = new ObservableCollection<DeviceSettingEnergy>();
            // connectedDevice is taken again here, so this method can also run on its own and
            // still see the current product.
            connectedDevice = ConstantsProperties.GetProduct();

            // The handler is attached before any Add, so ItemsCollectionChanged subscribes every
            // added row to DeviceSettingValueChanged. Property values set in object initializers
            // run before the Add, so they do not trigger the handler.
            deviceSettingsList.CollectionChanged += ItemsCollectionChanged;

            bool result;
            var rating = Utils.TryConvertToDecimal(connectedDevice.Rating, out result);
            // The parsed Rating is also the multiplier for the instantaneous and ground rows,
            // whose values are in units of "x In".
            InToDisplay = string.Format($"(In) : {rating} A");

            bool resultForDevice;
            var deviceNumber = Utils.TryConvertToDecimal(connectedDevice.Ir_A, out resultForDevice);
            // A parseable Ir_A is rounded to a whole number for display, for example "125.6"
            // becomes "126". Text that does not parse is shown as it is, and null becomes "" on
            // the next line.
            var ir = (resultForDevice ? string.Format($"{Math.Round(deviceNumber)}") : connectedDevice.Ir_A);

            var lrSetting = new DeviceSettingEnergy { ActualOnOffValue = ir ?? "", Unit = "A", Setting = DeviceSettingEnum.LongProtectionRange, SettingType = DeviceSettingTypeEnum.LongProtectionSettings };
            deviceSettingsList.Add(lrSetting);

            IrMax = new DeviceSettingEnergy { ActualOnOffValue = connectedDevice.IrMax ?? "", Setting = DeviceSettingEnum.IrMaxFactor, SettingType = DeviceSettingTypeEnum.LongProtectionSettings, Unit = "A" };
            deviceSettingsList.Add(IrMax);

            var max = Utils.TryConvertToDecimal(connectedDevice.IrMax, out resultForDevice);
            var min = Utils.TryConvertToDecimal(connectedDevice.IrMin, out result);

            // This is the only editable long-time current row. It steps by 1 between IrMin and
            // IrMax, and MaxLenght is the length of the IrMax text, so "250" allows three
            // characters.
            IrDeviceSetting = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Ir_A,
                SavedValue = connectedDevice.Ir_A,
                Unit = "A",
                Multiplier = calcBase,
                Setting = DeviceSettingEnum.LongProtectionSettings,
                Minimun = min,
                Maximum = max,
                Step = 1,
                MaxLenght = (connectedDevice.IrMax ?? "").Length,
                SettingType = DeviceSettingTypeEnum.LongProtectionSettings
            };
            deviceSettingsList.Add(IrDeviceSetting);

            // The Tr row has no Step. The button handlers move through TrOptions instead of doing
            // arithmetic on it.
            deviceSettingsList.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Tr,
                SavedValue = connectedDevice.Tr,
                Setting = DeviceSettingEnum.LongProtectionTime,
                SettingType = DeviceSettingTypeEnum.LongProtectionSettings,
                Maximum = 16,
                Minimun = (decimal)0.5
            });

            // The short-circuit rows are enabled unless the product reports exactly "OFF". A null
            // state therefore counts as enabled.
            var settingsStatus = connectedDevice.ShortProtectionActive == OnOffEnum.OFF.ToString() ? false : true;
            // This state row shows the computed short-circuit pickup: Isd multiplied by the Ir
            // row's Calculation, as worked out by GetCalculatedValue.
            DeviceSettingEnergy tsdChange = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.ShortProtectionActive ?? OnOffEnum.OFF.ToString(),
                SavedValue = connectedDevice.ShortProtectionActive,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.TsdFactor, connectedDevice.Isd, IrDeviceSetting.Calculation),
                Setting = DeviceSettingEnum.TsdFactorState,
                SettingType = DeviceSettingTypeEnum.ShortCircuitProtectionSettings,
            };

            deviceSettingsList.Add(tsdChange);

            var isdMax = Utils.TryConvertToDecimal(connectedDevice.IsdMax, out resultForDevice);
            var isdMin = Utils.TryConvertToDecimal(connectedDevice.IsdMin, out result);

            // The Isd factor steps by 0.5 and is shown with one decimal. Its Multiplier is
            // refreshed by DeviceSettingValueChanged whenever Ir changes.
            deviceSettingsList.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Isd,
                SavedValue = connectedDevice.Isd,
                Multiplier = IrDeviceSetting.Calculation,
                Unit = "x Ir",
                Setting = DeviceSettingEnum.TsdFactor,
                SettingType = DeviceSettingTypeEnum.ShortCircuitProtectionSettings,
                DecimalNumber = 1,
                Minimun = isdMin,
                Maximum = isdMax,
                MaxLenght = (connectedDevice.IsdMax ?? "").Length,
                Step = (decimal)0.5,
                IsEnable = settingsStatus
            });

            // The i²t choice is stored on the TsdTime row, not on a separate row.
            // SaveDeviceSettings reads it from there.
            string i2tShort = connectedDevice.I2tShort ? i2tOn : i2tOff;

            deviceSettingsList.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Tsd,
                SavedValue = connectedDevice.Tsd,
                Setting = DeviceSettingEnum.TsdTime,
                SettingType = DeviceSettingTypeEnum.ShortCircuitProtectionSettings,
                Maximum = 400,
                Minimun = 50,
                IsEnable = settingsStatus,
                SelectedI2TValue = i2tShort,
                SavedI2TValue = i2tShort,
            });

            // The ZSI row, and so the "Logical Selectivity Short" value sent on save, appears only
            // for frame sizes other than P1. When it is absent, the saved value falls back to
            // connectedDevice.ZsiStd.
            if (connectedDevice.FrameSize != ConstantFrameSize.P1)
            {
                DeviceSettingEnergy tdsZsiStd = new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.ZsiStd ?? OnOffEnum.OFF.ToString(),
                    SavedValue = connectedDevice.ZsiStd ?? OnOffEnum.OFF.ToString(),
                    Setting = DeviceSettingEnum.ZsiStd,
                    SettingType = DeviceSettingTypeEnum.ShortCircuitProtectionSettings,
                    IsEnable = settingsStatus
                };
                deviceSettingsList.Add(tdsZsiStd);
            }

            // The instantaneous state is fixed at ON and starts disabled. Its display value is Ii
            // multiplied by the parsed rating; for example, Ii "10" with rating 160 shows "1600".
            DeviceSettingEnergy iiActual = new DeviceSettingEnergy
            {
                ActualValue = OnOffEnum.ON.ToString(),
                SavedValue = OnOffEnum.ON.ToString(),
                Setting = DeviceSettingEnum.InstantaneousProtectionActive,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.IiFactor, connectedDevice.Ii, rating),
                SettingType = DeviceSettingTypeEnum.InstantaneousProtectionSettings,
                IsEnable = false
            };
            deviceSettingsList.Add(iiActual);

            // Reset so that the Ii factor row is always editable, whatever the short-circuit state
            // was.
            settingsStatus = true;

            var iiMax = Utils.TryConvertToDecimal(connectedDevice.IiMax, out resultForDevice);
            var imMin = Utils.TryConvertToDecimal(connectedDevice.IiMin, out result);

            deviceSettingsList.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Ii,
                SavedValue = connectedDevice.Ii,
                Multiplier = rating,
                Setting = DeviceSettingEnum.IiFactor,
                Unit = "x In",
                SettingType = DeviceSettingTypeEnum.InstantaneousProtectionSettings,
                DecimalNumber = 1,
                Minimun = imMin,
                Maximum = iiMax,
                MaxLenght = (connectedDevice.IiMax ?? "").Length,
                Step = (decimal)0.5,
                IsEnable = settingsStatus
            });

            // The ground state row uses the setting IsdFactorState. MakeSettingsEnable and
            // SaveDeviceSettings look it up by that name, so it must stay consistent across all
            // three places.
            DeviceSettingEnergy igChange = new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.GroundProtectionActive ?? OnOffEnum.OFF.ToString(),
                SavedValue = connectedDevice.GroundProtectionActive,
                Unit = "A",
                ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.IgFactor, connectedDevice.Ig, rating),
                Setting = DeviceSettingEnum.IsdFactorState,
                SettingType = DeviceSettingTypeEnum.GroundFaultModSettings
            };

            deviceSettingsList.Add(igChange);

            // The ground rows are enabled unless the product reports exactly "OFF", so null counts
            // as enabled, just as for short-circuit.
            settingsStatus = connectedDevice.GroundProtectionActive == OnOffEnum.OFF.ToString() ? false : true;

            var igMax = Utils.TryConvertToDecimal(connectedDevice.IgMax, out resultForDevice);
            var igMin = Utils.TryConvertToDecimal(connectedDevice.IgMin, out result);

            deviceSettingsList.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Ig,
                SavedValue = connectedDevice.Ig,
                Multiplier = rating,
                Setting = DeviceSettingEnum.IgFactor,
                Unit = "x In",
                SettingType = DeviceSettingTypeEnum.GroundFaultModSettings,
                Minimun = igMin,
                DecimalNumber = 1,
                Maximum = igMax,
                Step = (decimal)0.5,
                MaxLenght = (connectedDevice.IgMax ?? "").Length,
                IsEnable = settingsStatus
            });

            string i2tGround = connectedDevice.I2tGround ? i2tOn : i2tOff;

            // The Tg range of 50–500 matches TgOptions. The ground i²t choice is stored on this
            // row and read back from it on save.
            deviceSettingsList.Add(new DeviceSettingEnergy
            {
                ActualValue = connectedDevice.Tg,
                SavedValue = connectedDevice.Tg,
                Setting = DeviceSettingEnum.TgTime,
                Unit = "ms",
                SettingType = DeviceSettingTypeEnum.GroundFaultModSettings,
                Minimun = 50,
                Maximum = 500,
                IsEnable = settingsStatus,
                SelectedI2TValue = i2tGround,
                SavedI2TValue = i2tGround,
            });

            if (connectedDevice.FrameSize != ConstantFrameSize.P1)
            {
                DeviceSettingEnergy tgZsiG = new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.ZsiG ?? OnOffEnum.OFF.ToString(),
                    SavedValue = connectedDevice.ZsiG ?? OnOffEnum.OFF.ToString(),
                    Setting = DeviceSettingEnum.ZsiG,
                    SettingType = DeviceSettingTypeEnum.GroundFaultModSettings,
                    IsEnable = settingsStatus
                };
                deviceSettingsList.Add(tgZsiG);
            }

            // Only four-pole devices get the neutral rows. On other devices InSetting returns null
            // and the NpsFactor branches in the handlers find nothing to update.
            if (connectedDevice.Poles == DevicePolesNoEnum._4)
            {
                DeviceSettingEnergy neutralStatus = new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.NeutralProtectionActive ?? OnOffEnum.OFF.ToString(),
                    SavedValue = connectedDevice.NeutralProtectionActive,
                    Unit = "A"
                };
                // Neutral uses "% Ir", so the multiplier is the Ir Calculation divided by 100. For
                // example, with Calculation 400 and In_proc "50", this gives 4 × 50 = 200, which
                // GetCalculatedValue may cap at RatingPlugIN.
                neutralStatus.ActualOnOffValue = GetCalculatedValue(DeviceSettingEnum.NpsFactor, connectedDevice.In_proc, IrDeviceSetting.Calculation / percent);
                neutralStatus.Setting = DeviceSettingEnum.NeutralProtectionState;
                neutralStatus.SettingType = DeviceSettingTypeEnum.NeutralFaultModSettings;
                deviceSettingsList.Add(neutralStatus);
                settingsStatus = connectedDevice.NeutralProtectionActive == OnOffEnum.OFF.ToString() ? false : true;
                deviceSettingsList.Add(new DeviceSettingEnergy
                {
                    ActualValue = connectedDevice.In_proc,
                    SavedValue = connectedDevice.In_proc,
                    Multiplier = IrDeviceSetting.Calculation / percent,
                    Unit = "% Ir",
                    Minimun = 50,
                    Maximum = 100,
                    Setting = DeviceSettingEnum.NpsFactor,
                    SettingType = DeviceSettingTypeEnum.NeutralFaultModSettings,
                    IsEnable = settingsStatus
                });
            }

            return deviceSettingsList;
        }

        /// <summary>
        /// Returns null when either input is null. Returns the input text when it does not parse.
        /// Otherwise returns the product rounded to a whole number. Math.Round on a decimal rounds
        /// midpoints to even, so 12.5 becomes "12".
        /// </summary>
        private string GetCalculatedValue(DeviceSettingEnum setting, string actualValue, decimal? multiplier)
        {
            if (actualValue == null || multiplier == null)
            {
                return null;
            }

            bool resultForDevice;
            var deviceNumber = Utils.TryConvertToDecimal(actualValue, out resultForDevice);

            bool resultForProduct;
            // The plug-in rating is read from a fresh GetProduct call and is used only to cap the
            // neutral value.
            var modelRateRipActual = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().RatingPlugIN, out resultForProduct);

            var res = resultForDevice ? deviceNumber * multiplier.Value : null as decimal?;

            // Only NpsFactor is capped. For example, a result of 250 with RatingPlugIN "200"
            // returns "200". If RatingPlugIN does not parse, the uncapped result is used.
            if (setting == DeviceSettingEnum.NpsFactor && resultForProduct && res > modelRateRipActual && res != null)
            {
                return modelRateRipActual.ToString();
            }
            else if (res != null)
            {
                return string.Format($"{Math.Round(res.Value)}");
            }
            // Reached only when actualValue does not parse, so unconvertible text is passed
            // through for display instead of being lost.
            return actualValue.ToString();
        }

        /// <summary>
        /// Keeps the PropertyChanged subscriptions in step with the collection: rows that are added
        /// are hooked and rows that are removed are unhooked.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DeviceSettingEnergy item in e.NewItems)
                {
                    item.PropertyChanged += DeviceSettingValueChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (DeviceSettingEnergy item in e.OldItems)
                {
                    item.PropertyChanged -= DeviceSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Recomputed from all rows on every change, so reverting a value by hand hides the banner
        /// again without an explicit cancel.
        /// </summary>
        private void ShowPopupIfChangesWereMade()
        {
            if (DeviceSettingEnergyList.Any(d => d.IsValueEdited || d.IsI2TvalueEdited))
            {
                IsSaveBannerVisible = true;
            }
            else
            {
                IsSaveBannerVisible = false;
            }
        }

        /// <summary>
        /// Runs on any property change of any row. It refreshes the banner first, then updates the
        /// dependent display rows according to which setting changed.
        /// </summary>
        private void DeviceSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            var setting = sender as DeviceSettingEnergy;
            if (setting == null)
            {
                return;
            }

            ShowPopupIfChangesWereMade();

            // A change to Ir feeds three other rows: the Ir display in amperes, the multiplier and
            // display of the short-circuit pickup, and the neutral multiplier and display.
            if (setting.Setting == DeviceSettingEnum.LongProtectionSettings)
            {
                // LongProtectionSettings for in changed value
                var calculation = setting.Setting == DeviceSettingEnum.LongProtectionSettings ? setting.Calculation : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.LongProtectionSettings)?.Calculation;

                // When the Ir row has no Calculation, no dependent rows are touched and they keep
                // their previous values.
                if (calculation != null)
                {
                    // convert Lr to In
                    var tsd = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.LongProtectionRange);
                    // The rounded Ir Calculation replaces the long-time display text set in
                    // InitDefaultValues.
                    if (tsd != null)
                    {
                        tsd.ActualOnOffValue = $"{Math.Round((decimal)calculation)}";
                    }

                    // convert Cp to Tsd
                    var tsdMax = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.TsdFactor);
                    // The Multiplier is updated before ResultValue is read, so the short-circuit
                    // display reflects the new Ir at once.
                    if (tsdMax != null)
                    {
                        tsdMax.Multiplier = (decimal)calculation;
                        var isdTime = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.TsdFactorState);
                        if (isdTime != null)
                        {
                            isdTime.ActualOnOffValue = tsdMax.ResultValue;
                        }
                    }

                    // convert Cp to neutral
                    var ig = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.NpsFactor);
                    // Present only on four-pole devices. As in InitDefaultValues, the neutral
                    // multiplier is the Ir Calculation divided by 100, because the value is in %
                    // Ir.
                    if (ig != null)
                    {
                        ig.Multiplier = (decimal)calculation / 100;
                        var igTime = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.NeutralProtectionState);
                        if (igTime != null)
                        {
                            igTime.ActualOnOffValue = ig.ResultValue;
                        }
                    }
                }
            }

            // A change to the Isd factor copies its ResultValue into the TsdFactorState row's
            // display.
            if (setting.Setting == DeviceSettingEnum.TsdFactor)
            {
                DeviceSettingEnergy sendingSetting = setting.Setting == DeviceSettingEnum.TsdFactor ? setting : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.TsdFactor);

                if (sendingSetting == null)
                {
                    return;
                }

                var isdTime = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.TsdFactorState);
                if (isdTime != null)
                {
                    isdTime.ActualOnOffValue = sendingSetting.ResultValue;
                }
            }

            // A change to the Ii factor copies its ResultValue into the
            // InstantaneousProtectionActive row's display.
            if (setting.Setting == DeviceSettingEnum.IiFactor)
            {
                DeviceSettingEnergy sendingSetting = setting.Setting == DeviceSettingEnum.IiFactor ? setting : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.IiFactor);

                if (sendingSetting == null)
                {
                    return;
                }

                var isdTime = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.InstantaneousProtectionActive);
                if (isdTime != null)
                {
                    isdTime.ActualOnOffValue = sendingSetting.ResultValue;
                }
            }

            // A change to the Ig factor updates the row whose setting is IsdFactorState, which is
            // the ground state row.
            if (setting.Setting == DeviceSettingEnum.IgFactor)
            {
                DeviceSettingEnergy sendingSetting = setting.Setting == DeviceSettingEnum.IgFactor ? setting : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.IgFactor);

                if (sendingSetting == null)
                {
                    return;
                }

                var isdTime = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.IsdFactorState);
                if (isdTime != null)
                {
                    isdTime.ActualOnOffValue = sendingSetting.ResultValue;
                }
            }

            // A change to the neutral percentage copies its ResultValue into the
            // NeutralProtectionState row's display. This path does not apply the RatingPlugIN cap
            // used in GetCalculatedValue.
            if (setting.Setting == DeviceSettingEnum.NpsFactor)
            {
                DeviceSettingEnergy sendingSetting = setting.Setting == DeviceSettingEnum.NpsFactor ? setting : DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.NpsFactor);

                if (sendingSetting == null)
                {
                    return;
                }

                var isdTime = DeviceSettingEnergyList.FirstOrDefault(d => d.Setting == DeviceSettingEnum.NeutralProtectionState);
                if (isdTime != null)
                {
                    isdTime.ActualOnOffValue = sendingSetting.ResultValue;
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the edited rows into SettingsChanged before the popup opens.
        /// SaveDeviceSettings then works from that snapshot and not from the live list.
        /// </summary>
        private void SaveChangesEvent(object obj)
        {
            SettingsChanged = DeviceSettingEnergyList.Where(d => d.IsValueEdited || d.IsI2TvalueEdited).ToList();

            // With no edits, no popup opens and the click does nothing.
            if ((SettingsChanged).Count() > 0)
            {
                SaveProtectionSettingsWarningViewModel pUp = (SaveProtectionSettingsWarningViewModel)_mainWindowViewModel.ChangePopUp(new SaveProtectionSettingsWarningViewModel(SaveDeviceSettings, CancelSave), true, true);
                pUp.SetSettingsChanged(SettingsChanged, false);

                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        /// <summary>
        /// Called from the warning popup, so this toggle hides the popup that SaveChangesEvent has
        /// just shown.
        /// </summary>
        private void CancelSave() => _mainWindowViewModel.ChangePopUpVisibility();

        /// <summary>
        /// The write path. It sends the changed groups to the device, reloads everything through
        /// Init, and then reports whether each sent value reads back unchanged.
        /// </summary>
        private void SaveDeviceSettings()
        {
            // Called before connectedDevice.StartMode is read for the long-time write.
            _deviceHandler.ReadStartMode();

            List<KeyValuePair<string, object>> basicToSave = new List<KeyValuePair<string, object>>();
            List<KeyValuePair<string, object>> protectionToSave = new List<KeyValuePair<string, object>>();
            List<KeyValuePair<string, object>> instMaximumToSave = new List<KeyValuePair<string, object>>();
            List<KeyValuePair<string, object>> groundToSave = new List<KeyValuePair<string, object>>();
            List<KeyValuePair<string, object>> neutralToSave = new List<KeyValuePair<string, object>>();

            // Grouping by SettingType gives one pass per protection group, however many rows in
            // that group were edited.
            foreach (var set in
                SettingsChanged.GroupBy(u => u.SettingType)
                .Select(grp => grp.ToList())
                .ToList())
            {
                // All rows in a group share one SettingType, so the first row is enough to select
                // the branch.
                switch (set.First().SettingType)
                {
                    case DeviceSettingTypeEnum.LongProtectionSettings:
                        // LONG_PROTECTION
                        var LR = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LongProtectionTime)?.ActualValue ?? connectedDevice.Tr;
                        // Unedited members of a group fall back to connectedDevice, so each write
                        // carries the whole group. For example, an edit to Tr alone still sends
                        // Start mode and Ir.
                        var IR = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LongProtectionSettings)?.ActualValue ?? connectedDevice.Ir_A;

                        // Decimal text is passed through
                        // Utils.ReplaceCurrentSeparatorWithCultureSeparator before it is sent. The
                        // start mode is sent as it is.
                        basicToSave.Add(new KeyValuePair<string, object>("Start mode", connectedDevice.StartMode));
                        basicToSave.Add(new KeyValuePair<string, object>("Ir", Utils.ReplaceCurrentSeparatorWithCultureSeparator(IR)));
                        basicToSave.Add(new KeyValuePair<string, object>("Tr", Utils.ReplaceCurrentSeparatorWithCultureSeparator(LR)));
                        break;
                    case DeviceSettingTypeEnum.ShortCircuitProtectionSettings:
                        // SHORT_PROTECTION
                        var SF = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TsdFactorState)?.ActualValue ?? connectedDevice.ShortProtectionActive ;
                        // When the edited group has no ZsiStd row, as on frame size P1, the
                        // product's ZsiStd is sent.
                        var ZsiStd = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.ZsiStd)?.ActualValue ?? connectedDevice.ZsiStd;
                        var IsdFactor = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TsdFactor)?.ActualValue ?? connectedDevice.Isd;
                        var ST = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TsdTime)?.ActualValue ?? connectedDevice.Tsd;
                        var i2t = connectedDevice.I2tShort ? i2tOn : i2tOff;
                        var shortI2T = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TsdTime)?.SelectedI2TValue ?? i2t;

                        // On/off states are sent as 0 for exactly "OFF" and 1 for anything else,
                        // including null.
                        protectionToSave.Add(new KeyValuePair<string, object>("Short Protection", SF == OnOffEnum.OFF.ToString() ? 0 : 1));
                        protectionToSave.Add(new KeyValuePair<string, object>("Isd Factor", Utils.ReplaceCurrentSeparatorWithCultureSeparator(IsdFactor)));
                        protectionToSave.Add(new KeyValuePair<string, object>("Tsd", Utils.ReplaceCurrentSeparatorWithCultureSeparator(ST)));
                        protectionToSave.Add(new KeyValuePair<string, object>("Logical Selectivity Short", ZsiStd == OnOffEnum.OFF.ToString() ? 0 : 1));
                        // The i²t flag is 1 only when the selected text equals i2tOn, and 0 for
                        // any other text.
                        protectionToSave.Add(new KeyValuePair<string, object>("I2T Short", shortI2T == i2tOn ? 1 : 0));
                        break;
                    case DeviceSettingTypeEnum.GroundFaultModSettings:
                        // GROUND_PROTECTION
                        var GF = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.IsdFactorState)?.ActualValue ?? connectedDevice.GroundProtectionActive;
                        // The ground state is read from the row whose setting is IsdFactorState,
                        // which InitDefaultValues puts in the ground group.
                        var ZsiG = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.ZsiG)?.ActualValue ?? connectedDevice.ZsiG;
                        var IgFactor = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.IgFactor)?.ActualValue ?? connectedDevice.Ig;
                        var GT = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TgTime)?.ActualValue ?? connectedDevice.Tg;
                        var i2tGround = connectedDevice.I2tGround ? i2tOn : i2tOff;
                        var groundI2T = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TgTime)?.SelectedI2TValue ?? i2tGround;

                        groundToSave.Add(new KeyValuePair<string, object>("Ig Factor", Utils.ReplaceCurrentSeparatorWithCultureSeparator(IgFactor)));
                        groundToSave.Add(new KeyValuePair<string, object>("Tg", Utils.ReplaceCurrentSeparatorWithCultureSeparator(GT)));
                        groundToSave.Add(new KeyValuePair<string, object>("I2T Ground", groundI2T == i2tOn ? 1 : 0));
                        groundToSave.Add(new KeyValuePair<string, object>("Ground Protection", GF == OnOffEnum.OFF.ToString() ? 0 : 1));
                        groundToSave.Add(new KeyValuePair<string, object>("Logical Selectivity Ground", ZsiG == OnOffEnum.OFF.ToString() ? 0 : 1));

                        break;
                    case DeviceSettingTypeEnum.InstantaneousProtectionSettings:
                        // INSTANTANEOUS_PROTECTION
                        var II = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.InstantaneousProtectionActive)?.ActualValue ?? connectedDevice.InstantaneousProtectionActive ;
                        // Although the instantaneous state row starts disabled, an Ii factor edit
                        // still sends both the factor and the state, taking the state from the
                        // product.
                        var IiFactor = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.IiFactor)?.ActualValue ?? connectedDevice.Ii;

                        instMaximumToSave.Add(new KeyValuePair<string, object>("Ii Factor", Utils.ReplaceCurrentSeparatorWithCultureSeparator(IiFactor)));
                        instMaximumToSave.Add(new KeyValuePair<string, object>("Instantaneous Protection", II == OnOffEnum.OFF.ToString() ? 0 : 1));
                        break;
                    case DeviceSettingTypeEnum.NeutralFaultModSettings:
                        // NEUTRAL_PROTECTION
                        var NP = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.NeutralProtectionState)?.ActualValue ?? connectedDevice.NeutralProtectionActive ;
                        // Neutral rows exist only on four-pole devices, so this branch is reached
                        // only for them.
                        var In_proc = set.FirstOrDefault(s => s.Setting == DeviceSettingEnum.NpsFactor)?.ActualValue ?? connectedDevice.In_proc;

                        neutralToSave.Add(new KeyValuePair<string, object>("Neutral coefficient", Utils.ReplaceCurrentSeparatorWithCultureSeparator(In_proc)));
                        neutralToSave.Add(new KeyValuePair<string, object>("Neutral Protection", NP == OnOffEnum.OFF.ToString() ? 0 : 1));
                        break;
                    default:
                        break;
                }
            }
            // The groups are written in a fixed order — long-time, short-circuit, instantaneous,
            // ground, neutral — whatever order GroupBy produced. Empty lists are skipped, so
            // untouched groups are not written.
            if (basicToSave.Any())
            {
                _deviceHandler.SetDataForProtectionSettings(basicToSave);
            }

            if (protectionToSave.Any())
            {
                _deviceHandler.SetDataForProtectionSettings(protectionToSave);
            }

            if (instMaximumToSave.Any())
            {
                _deviceHandler.SetDataForProtectionSettings(instMaximumToSave);
            }

            if (groundToSave.Any())
            {
                _deviceHandler.SetDataForProtectionSettings(groundToSave);
            }

            if (neutralToSave.Any())
            {
                _deviceHandler.SetDataForProtectionSettings(neutralToSave);
            }

            // Init reads the device again and rebuilds the list, so the check below compares
            // against values read back from the device, not against the edited rows.
            Init();

            // Matches rows by Setting alone, and compares only ActualValue. If a setting is
            // missing from the reloaded list, null is compared and fails unless the sent value was
            // also null. An edit to i²t alone never changes the outcome.
            var success = !SettingsChanged.Any(d => d.ActualValue != DeviceSettingEnergyList.FirstOrDefault(s => s.Setting == d.Setting)?.ActualValue);
            // Replaces the warning popup with the result popup. On failure it lists the edited
            // values; on success it passes none.
            VerifySettingsViewModel changePopUp = (VerifySettingsViewModel)_mainWindowViewModel.ChangePopUp(new VerifySettingsViewModel(null, null), true, true);
            changePopUp.SetSaveStatus(success, !success ? GetEditedValues(SettingsChanged) : default, default);
        }

        /// <summary>
        /// Builds the display text for each edited row. If only the i²t choice changed, the text is
        /// that choice. If only the value changed, it is the value. If both changed, it is both
        /// joined by a space, for example "200 i²t ON".
        /// </summary>
        private List<EditedSetting> GetEditedValues(IList<DeviceSettingEnergy> settings)
        {
            return settings.Where(a => a.IsValueEdited || a.IsI2TvalueEdited).Select(a => new EditedSetting
            {
                EditedValue = !a.IsValueEdited ? a.SelectedI2TValue ?? "" : !a.IsI2TvalueEdited ? a.ActualValue ?? "" : a.ActualValue + " " + a.SelectedI2TValue,
                SettingEnum = a.Setting.ToString(),
                SettingTypeEnum = a.SettingType.ToString()
            }).ToList();
        }

        /// <summary>
        /// Stores the list of settings which have been changed by the user
        /// </summary>
        public IList<DeviceSettingEnergy> SettingsChanged
        {
            get => _settingsChanged; set
            {
                _settingsChanged = value;
                OnPropertyChanged(nameof(SettingsChanged));
            }
        }

        private IList<DeviceSettingEnergy> _settingsChanged;
        #region Events

        /// <summary>
        /// Restores every row's value and i²t choice from the saved copies, without contacting the
        /// device.
        /// </summary>
        private void ChangesCanceledEvent(object obj)
        {
            foreach (var setting in DeviceSettingEnergyList)
            {
                setting.ActualValue = setting.SavedValue;
                setting.SelectedI2TValue = setting.SavedI2TValue;
            }
            // Cleared explicitly after the loop, whatever the per-row handlers computed while the
            // rows were being reverted.
            IsSaveBannerVisible = false;
        }

        /// <summary>
        /// The setter stores the shared main window model that every popup call in this class
        /// depends on.
        /// </summary>
        public MainWindowViewModel MainModel
        {
            get { return _mainWindowViewModel; }
            set
            {
                _mainWindowViewModel = value;
                OnPropertyChanged(nameof(MainModel));
            }
        }

        #region Buttons

        /// <summary>
        /// The button passes a row. The row is found again in the current list by SettingType and
        /// Setting, so a row from an earlier list is applied to its current counterpart, if one
        /// exists.
        /// </summary>
        private void IncreaseValueClick(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (DeviceSettingEnergyList != null && DeviceSettingEnergyList.Count > 0)
            {
                var selectedSetting = (DeviceSettingEnergy)obj;
                DeviceSettingEnergy foundSetting = DeviceSettingEnergyList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);

                if (foundSetting != null)
                {
                    if (foundSetting.Setting == DeviceSettingEnum.LongProtectionTime)
                    {
                        // Steps forward through the option list and wraps around. "2.5" goes to
                        // "5.0", "16.0" wraps to "0.5", and a value not in the list also goes to
                        // "0.5" because SkipWhile consumes everything.
                        foundSetting.ActualValue = TrOptions.SkipWhile(x => x != foundSetting.ActualValue).Skip(1).DefaultIfEmpty(TrOptions[0]).FirstOrDefault();
                    }
                    else if (foundSetting.Setting == DeviceSettingEnum.TgTime)
                    {
                        foundSetting.ActualValue = TgOptions.SkipWhile(x => x != foundSetting.ActualValue).Skip(1).DefaultIfEmpty(TgOptions[0]).FirstOrDefault();
                    }
                    else if (foundSetting.Setting == DeviceSettingEnum.TsdTime)
                    {
                        foundSetting.ActualValue = TsdOptions.SkipWhile(x => x != foundSetting.ActualValue).Skip(1).DefaultIfEmpty(TsdOptions[0]).FirstOrDefault();
                    }
                    else if (foundSetting.Setting == DeviceSettingEnum.NpsFactor)
                    {
                        foundSetting.ActualValue = InOptions.SkipWhile(x => x != foundSetting.ActualValue).Skip(1).DefaultIfEmpty(InOptions[0]).FirstOrDefault();
                    }
                    else
                    {
                        // For the numeric rows, the Step is added and the result is written only
                        // if it parses and stays at or below Maximum. For example, Isd "9.5" with
                        // Step 0.5 and Maximum 10 gives "10.0"; a further press does nothing.
                        bool result;
                        var ipIn = Utils.TryConvertToDecimal(foundSetting.ActualValue, out result) + foundSetting.Step;
                        if (result && (ipIn <= foundSetting.Maximum))
                        {
                            foundSetting.ActualValue = Utils.ConvertToFractionalDigitValue(ipIn, foundSetting.DecimalNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The mirror of IncreaseValueClick. It finds the same row and either steps back through an
        /// option list or subtracts Step within Minimun.
        /// </summary>
        private void DecreaseValueClick(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (DeviceSettingEnergyList != null && DeviceSettingEnergyList.Count > 0)
            {
                var selectedSetting = (DeviceSettingEnergy)obj;
                DeviceSettingEnergy foundSetting = null;
                foundSetting = DeviceSettingEnergyList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);

                if (foundSetting != null)
                {
                    if (foundSetting.Setting == DeviceSettingEnum.LongProtectionTime)
                    {
                        // TakeWhile keeps the options before the current one, and the last of
                        // those is the previous option. "2.5" goes to "1.5", "0.5" wraps to
                        // "16.0", and a value not in the list yields the whole list, so it also
                        // goes to "16.0".
                        foundSetting.ActualValue = TrOptions.TakeWhile(x => x != foundSetting.ActualValue).DefaultIfEmpty(TrOptions[TrOptions.Count - 1]).LastOrDefault();
                    }
                    else if (foundSetting.Setting == DeviceSettingEnum.TgTime)
                    {
                        foundSetting.ActualValue = TgOptions.TakeWhile(x => x != foundSetting.ActualValue).DefaultIfEmpty(TgOptions[TgOptions.Count - 1]).LastOrDefault();
                    }
                    else if (foundSetting.Setting == DeviceSettingEnum.TsdTime)
                    {
                        foundSetting.ActualValue = TsdOptions.TakeWhile(x => x != foundSetting.ActualValue).DefaultIfEmpty(TsdOptions[TsdOptions.Count - 1]).LastOrDefault();
                    }
                    else if (foundSetting.Setting == DeviceSettingEnum.NpsFactor)
                    {
                        foundSetting.ActualValue = InOptions.TakeWhile(x => x != foundSetting.ActualValue).DefaultIfEmpty(InOptions[InOptions.Count - 1]).LastOrDefault();
                    }
                    else
                    {
                        // Subtracts Step and writes the result only if the text parses and the
                        // result stays at or above Minimun. A value at the minimum stays where it
                        // is.
                        bool result;
                        var ipIn = Utils.TryConvertToDecimal(foundSetting.ActualValue, out result) - foundSetting.Step;
                        if (result && (ipIn >= foundSetting.Minimun))
                        {
                            foundSetting.ActualValue = Utils.ConvertToFractionalDigitValue(ipIn, foundSetting.DecimalNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when a state row is toggled. It enables or disables the other rows in the same
        /// SettingType group according to whether the state is "OFF".
        /// </summary>
        private void MakeSettingsEnable(object obj)
        {
            if (obj == null)
            {
                return;
            }

            var selectedSetting = (DeviceSettingEnergy)obj;
            List<DeviceSettingEnergy> foundSettingList = new List<DeviceSettingEnergy>();

            if (DeviceSettingEnergyList != null && DeviceSettingEnergyList.Count > 0)
            {
                // Only these four state rows control their groups. For any other row the list
                // stays empty, so the code below changes nothing.
                if (selectedSetting.Setting == DeviceSettingEnum.IsdFactorState
                    || selectedSetting.Setting == DeviceSettingEnum.InstantaneousProtectionActive
                    || selectedSetting.Setting == DeviceSettingEnum.NeutralProtectionState
                    || selectedSetting.Setting == DeviceSettingEnum.TsdFactorState)
                {
                    // The toggled row itself is excluded, so turning a group off leaves its own
                    // switch usable. In the short-circuit group the ZSI row is switched along with
                    // the factor and time rows.
                    foundSettingList = DeviceSettingEnergyList.Where(x => x.SettingType == selectedSetting.SettingType && x.Setting != selectedSetting.Setting)?.ToList();
                }
            }

            if (foundSettingList != null)
            {
                // The comparison ignores case, so "off" also disables the group. Any other text,
                // including null, enables it.
                if (string.Compare(selectedSetting.ActualValue, OnOffEnum.OFF.ToString(), true, System.Globalization.CultureInfo.CurrentCulture) == 0)
                {
                    foundSettingList.Select(x => x.IsEnable = false).ToList();
                }
                else
                {
                    foundSettingList.Select(x => x.IsEnable = true).ToList();
                }
            }
        }

        #endregion Buttons

        #endregion Events

        public override void OnExit()
        {

        }

        /// <summary>
        /// Init must run before the commands and the list are used. It reads the device in two
        /// calls (home page data, then settings values), rebuilds the rows, rebinds the view, and
        /// recreates the three row commands.
        /// </summary>
        public void Init()
        {
            IsSaveBannerVisible = false;

            // The list is briefly set to an empty collection before the device is read, so
            // anything bound to it sees no stale rows while the read is in progress.
            DeviceSettingEnergyList = new ObservableCollection<DeviceSettingEnergy>();
            _deviceHandler.ReadAllDataForHomePageForMccb();
            _deviceHandler.ReadDeviceSettingsValuesForMccbSmart();

            connectedDevice = ConstantsProperties.GetProduct();

            // The ?? fallback guarantees that a list is always assigned, so the lookups below can
            // use it without a null check.
            var tmp = InitDefaultValues() ?? new ObservableCollection<DeviceSettingEnergy>();
            DeviceSettingEnergyList = tmp;

            // Dispatcher.Invoke runs synchronously on the UI thread, so CollectionViewSource is
            // rebound and regrouped before Init continues, even when Init is called from another
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionViewSource.Source = DeviceSettingEnergyList;
                CollectionViewSource.GroupDescriptions.Clear();
                CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));
            });

            SelectedDevice = null;

            // The commands are recreated on every Init. Each one captures no state and simply acts
            // on whatever DeviceSettingEnergyList holds at the time of the click.
            IncreaseValueCommand = new RelayCommand(IncreaseValueClick);
            DecreaseValueCommand = new RelayCommand(DecreaseValueClick);
            MakeSettingsEnableCommand = new RelayCommand(MakeSettingsEnable);
        }

        public override void Initialize()
        {

        }

        public override string Name => "SettingsProtectionMccbSmartViewModel";

        public override string Title => "SettingsProtectionMccbSmartViewModel";

        /// <summary>
        /// These checks scan the current list for any row of the given group. They have no null
        /// guard, so they need a list from Init.
        /// </summary>
        public bool DoesLtdSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.LongProtectionSettings);

        public bool DoesGfSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.GroundFaultModSettings);

        public bool DoesInstSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.InstantaneousProtectionSettings);

        public bool DoesStdSettingExist => DeviceSettingEnergyList.Any(s => s.SettingType == DeviceSettingTypeEnum.ShortCircuitProtectionSettings);

        /// <summary>
        /// Shortcuts that find the first row with a given Setting. They return null when the list
        /// is null or has no such row, as for InSetting on devices that are not four-pole.
        /// </summary>
        public DeviceSettingEnergy LrSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LongProtectionSettings);

        /// <summary>
        /// InitDefaultValues adds no Lr1Factor or Lr2Factor row, so Lr1Setting and Lr2Setting
        /// return null for lists it builds.
        /// </summary>
        public DeviceSettingEnergy Lr1Setting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Lr1Factor);

        public DeviceSettingEnergy Lr2Setting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Lr2Factor);

        public DeviceSettingEnergy TrSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.LongProtectionTime);

        public DeviceSettingEnergy LsdSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TsdFactor);

        public DeviceSettingEnergy TsdSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TsdTime);

        public DeviceSettingEnergy LiSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.IiFactor);

        public DeviceSettingEnergy LgSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.IgFactor);

        public DeviceSettingEnergy TgSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.TgTime);

        public DeviceSettingEnergy InSetting => DeviceSettingEnergyList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.NpsFactor);

        public string SelectedTab { get; internal set; }

        MainWindowViewModel _mainWindowViewModel;
        private string _inToDisplay;
        /// <summary>
        /// Set by InitDefaultValues from the parsed Rating, for example "(In) : 160 A".
        /// </summary>
        public string InToDisplay
        {
            get => _inToDisplay;
            set
            {
                _inToDisplay = value;
                OnPropertyChanged(nameof(InToDisplay));
            }
        }
    }
}
