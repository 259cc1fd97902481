/*
 * Shows and refreshes the protection settings of the connected MCCB electronic trip unit as a list
 * of DeviceSetting rows, grouped by SettingType through a CollectionViewSource. Init asks
 * IDeviceHandler to read the device data, empties DeviceSettingsList and calls InitDefaultValues,
 * which builds the rows from ConnectedDevice (taken from ConstantsProperties.GetProduct()).
 * ReloadData calls InitDefaultValues again on the filled list, which updates each row's
 * ActualValue in place, recomputes the derived ampere rows and selects the row that changed.
 * DeviceSettingsList, ConnectedDevice and SelectedDevice are the state these methods share. The
 * per-setting properties at the end are re-read by bindings after UpdateOcrImageOnSettingsChanged
 * raises their change notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Braroren.Selneren.Bll.Interfaces;
using System.Windows;
using System;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Data;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsProtectionMccbElectronicsViewModel : ProtectionBaseViewModel
    {
        /// <summary>
        /// Display texts for the i²t state; the I2tShort and I2tGround booleans of the product map
        /// to these strings in SelectedI2TValue, and the same two strings fill I2TOptions.
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private string _inToDisplay;
        private MainWindowViewModel _mainWindowViewModel;
        private DeviceSetting _selectedDevice;
        private List<string> _i2TOptions;
        private DeviceSetting _hoveredDevice;
        private ObservableCollection<DeviceSetting> _deviceSettingsList;
        private List<string> _onOffOptions;
        private bool _isLsig3PoleProduct;
        /// <summary>
        /// Grouped view over DeviceSettingsList; Init sets its Source and its single group
        /// description, so before Init it has no source.
        /// </summary>
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();
        /// <summary>
        /// Needs DependencyInjection.ServiceProvider to be set up first; GetRequiredService throws
        /// if MainWindowViewModel or IDeviceHandler is not registered.
        /// </summary>
        public SettingsProtectionMccbElectronicsViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            MainModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();

            OnOffOptions = new List<string> { "OFF", "ON" };
            I2TOptions = new List<string> { i2tOff, i2tOn };

            // Starts empty so the per-setting properties and Init have a non-null list to work on
            // before the first load.
            DeviceSettingsList = new ObservableCollection<DeviceSetting>();
        }
        #region Properties

        public MainWindowViewModel MainModel
        {
            get => _mainWindowViewModel;
            set
            {
                _mainWindowViewModel = value;
                OnPropertyChanged(nameof(MainModel));
            }
        }

        /// <summary>
        /// True only for a "MCCB LSIG" product with three poles, as set by InitDefaultValues;
        /// LgSetting returns a row only when this is true.
        /// </summary>
        public bool IsLsig3PoleProduct
        {
            get => _isLsig3PoleProduct;
            set
            {
                _isLsig3PoleProduct = value;
                OnPropertyChanged("IsLsig3PoleProduct");
            }
        }

        /// <summary>
        /// Rated current caption built by InitDefaultValues from ConnectedDevice.Rating, for
        /// example "(In) : 250 A".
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

        /// <summary>
        /// Get or set the selected device
        /// </summary>
        public DeviceSetting SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
                // IsNoItemSelectedOrHovered is computed from this property and HoveredDevice, so
                // its notification is raised here as well.
                OnPropertyChanged(nameof(IsNoItemSelectedOrHovered));
            }
        }

        /// <summary>
        /// Get or set the I2T options
        /// </summary>
        public List<string> I2TOptions
        {
            get => _i2TOptions;
            set
            {
                _i2TOptions = value;
                OnPropertyChanged(nameof(I2TOptions));
            }
        }

        /// <summary>
        /// Check if no item is selected or hovered
        /// </summary>
        public bool IsNoItemSelectedOrHovered
        {
            // True only when neither a row is selected nor one is hovered; the HoveredDevice and
            // SelectedDevice setters raise its change.
            get
            {
                var result = SelectedDevice == null && HoveredDevice == null;
                return result;
            }
        }

        /// <summary>
        /// Get or set the device that is hovered
        /// </summary>
        public DeviceSetting HoveredDevice
        {
            get => _hoveredDevice;
            set
            {
                _hoveredDevice = value;
                OnPropertyChanged(nameof(HoveredDevice));
                // Same reason as in SelectedDevice: the computed flag depends on this value.
                OnPropertyChanged(nameof(IsNoItemSelectedOrHovered));
            }
        }

        /// <summary>
        /// Get or set the list of devices
        /// </summary>
        public ObservableCollection<DeviceSetting> DeviceSettingsList
        {
            get => _deviceSettingsList;
            set
            {
                _deviceSettingsList = value;
                OnPropertyChanged(nameof(DeviceSettingsList));
            }
        }

        public List<string> OnOffOptions
        {
            get => _onOffOptions;
            set
            {
                _onOffOptions = value;
                OnPropertyChanged(nameof(OnOffOptions));
            }
        }

        public override string Name => "SettingsProtectionMccbElectronicsViewModel";

        public override string Title => "SettingsProtectionMccbElectronicsViewModel";
        #endregion

        #region Base 
        /// <summary>
        /// Each activation does a full load through Init, not just a refresh.
        /// </summary>
        public override void Awake()
        {
            Init();
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }

        /// <summary>
        /// Takes the refresh branch when the list already has rows: values are updated in place and
        /// the returned list is not used.
        /// </summary>
        public override void ReloadData()
        {
            InitDefaultValues();
        }

        /// <summary>
        /// Only the selection is cleared; the rows and their values stay.
        /// </summary>
        public override void ResetValues()
        {
            SelectedDevice = null;
        }

        /// <summary>
        /// Emptying DeviceSettingsList first makes InitDefaultValues build a fresh set of rows
        /// instead of updating old ones. The two handler reads run before it, and it then reads the
        /// product from ConstantsProperties.GetProduct().
        /// </summary>
        public void Init()
        {
            DeviceSettingsList = new ObservableCollection<DeviceSetting>();

            _deviceHandler.ReadAllDataForHomePageForMccb();

            _deviceHandler.ReadDeviceSettingsValuesForMCCB();

            var result = InitDefaultValues() ?? new List<DeviceSetting>();

            DeviceSettingsList = new ObservableCollection<DeviceSetting>(result);
            // Raised again here because the call inside InitDefaultValues happened while
            // DeviceSettingsList was still the empty collection.
            UpdateOcrImageOnSettingsChanged();

            // CollectionViewSource is a WPF object, so its source and grouping are set on the UI
            // thread; Invoke waits until that is done. Grouping uses the SettingType property
            // name, giving one group per protection type.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                CollectionViewSource.Source = DeviceSettingsList;
                CollectionViewSource.GroupDescriptions.Clear();
                CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));
            }));

            // A full load starts with no row selected, even though the rows were rebuilt.
            SelectedDevice = null;
        }

        /// <summary>
        /// Has two modes. With rows present, it copies the product's current values into the
        /// existing rows, recomputes the derived "A" rows whose inputs changed and selects the
        /// changed row. With no rows, it builds a new list. In both modes it refreshes
        /// ConnectedDevice, IsLsig3PoleProduct and InToDisplay first.
        /// </summary>
        private List<DeviceSetting> InitDefaultValues()
        {
            List<DeviceSetting> denewSettingsList = null;
            ConnectedDevice = ConstantsProperties.GetProduct();
            IsLsig3PoleProduct = ConnectedDevice.DeviceType == "MCCB LSIG" && ConnectedDevice.Poles == DevicePolesNoEnum.Three;
            DeviceSetting changedSetting = null;
            // ir and rating are the multipliers for the derived rows: Ssd uses ir, Si and Sg use
            // rating, and S185 uses ir / 100.
            var ir = Utils.TryConvertToDecimal(ConnectedDevice.Ir_A, out var isIrDecimal);
            var rating = Utils.TryConvertToDecimal(ConnectedDevice.Rating, out var isRatingDecimal);
            InToDisplay = $"(In) : {rating} A";

            // Refresh branch. Values are compared as strings. Each differing row overwrites
            // changedSetting, so the last changed row in this order wins, except where the flags
            // below block it.
            if (DeviceSettingsList is not null && DeviceSettingsList.Count > 0)
            {
                var lrSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Ir_A; });
                // isLrNotEqual marks an Ir_A change, which forces Ssd and S185 to be recomputed
                // because both are scaled by ir. isLsdNotEqual marks an Isd change that took the
                // highlight.
                var isLrNotEqual = false;
                var isLsdNotEqual = false;
                if (lrSetting is not null)
                {
                    if (lrSetting.ActualValue != ConnectedDevice.Ir_A)
                    {
                        changedSetting = lrSetting;
                        isLrNotEqual = true;
                    }
                    // The value is copied whether or not it differed, so the row always ends up
                    // matching the product.
                    lrSetting.ActualValue = ConnectedDevice.Ir_A;
                }

                lrSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Ir1; });

                if (lrSetting is not null)
                {
                    if (lrSetting.ActualValue != ConnectedDevice.Ir1)
                    {
                        changedSetting = lrSetting;
                    }
                    lrSetting.ActualValue = ConnectedDevice.Ir1;
                }

                lrSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Ir2; });

                if (lrSetting is not null)
                {
                    if (lrSetting.ActualValue != ConnectedDevice.Ir2)
                    {
                        changedSetting = lrSetting;
                    }
                    lrSetting.ActualValue = ConnectedDevice.Ir2;
                }

                lrSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Tr; });

                if (lrSetting is not null)
                {
                    if (lrSetting.ActualValue != ConnectedDevice.Tr)
                    {
                        changedSetting = lrSetting;
                    }
                    lrSetting.ActualValue = ConnectedDevice.Tr;
                }

                var lsdSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Short && x.Setting == DeviceSettingEnum.Isd; });

                if (lsdSetting is not null)
                {
                    // Ssd depends on both Isd and ir, so it is recomputed when either changed. For
                    // example, with Ir_A going from "200" to "250" and Isd at "10", Ssd becomes 10
                    // × 250 = "2500", while Ir_A keeps the highlight.
                    if (lsdSetting.ActualValue != ConnectedDevice.Isd || isLrNotEqual)
                    {
                        // Ssd is recomputed when Isd or Ir_A changed. Only an Isd change without
                        // an Ir_A change takes the highlight.
                        if (!isLrNotEqual)
                        {
                            changedSetting = lsdSetting;
                            isLsdNotEqual = true;
                        }

                        var tsdSetting1 = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Short && x.Setting == DeviceSettingEnum.Ssd; });
                        if(tsdSetting1 is not null)
                        {
                            // When short-time protection is reported as "OFF", the derived row
                            // shows "OFF" instead of a computed current.
                            tsdSetting1.ActualValue = ConnectedDevice.ShortProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.Isd, ConnectedDevice.Isd, ir);
                        }
                    }
                    lsdSetting.ActualValue = ConnectedDevice.Isd;
                }

                lsdSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Short && x.Setting == DeviceSettingEnum.Tsd; });

                if (lsdSetting is not null)
                {
                    if (lsdSetting.ActualValue != ConnectedDevice.Tsd)
                    {
                        changedSetting = lsdSetting;
                    }
                    lsdSetting.ActualValue = ConnectedDevice.Tsd;
                    // The i²t state is refreshed on every call, even when Tsd itself did not
                    // change, and it never sets changedSetting.
                    lsdSetting.SelectedI2TValue = ConnectedDevice.I2tShort ? i2tOn : i2tOff;

                }

                // Si is recomputed only when Ii changed; a changed rating alone leaves Si as it
                // was.
                var liSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Instantaneous && x.Setting == DeviceSettingEnum.Ii; });

                if (liSetting is not null)
                {
                    if (liSetting.ActualValue != ConnectedDevice.Ii)
                    {
                        // An Isd change that already took the highlight keeps it over an Ii
                        // change.
                        if(!isLsdNotEqual)
                        {
                            changedSetting = liSetting;
                        }
                        var siSetting1 = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Instantaneous && x.Setting == DeviceSettingEnum.Si; });
                        if (siSetting1 is not null)
                        {
                            siSetting1.ActualValue = ConnectedDevice.InstantaneousProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.Ii, ConnectedDevice.Ii, rating);
                        }
                    }
                    liSetting.ActualValue = ConnectedDevice.Ii;
                }

                // Ground rows exist only for "MCCB LSIG" products, so these lookups find nothing
                // on other types and the steps are skipped.
                var lgtSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Ground && x.Setting == DeviceSettingEnum.Ig; });

                if (lgtSetting is not null)
                {
                    if (lgtSetting.ActualValue != ConnectedDevice.Ig)
                    {
                        changedSetting = lgtSetting;
                        var sgSetting1 = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Ground && x.Setting == DeviceSettingEnum.Sg; });
                        if (sgSetting1 is not null)
                        {
                            // Sg is Ig × rating, or "OFF" when ground protection is reported off;
                            // for example Ig "0.4" with rating 250 gives "100".
                            sgSetting1.ActualValue = ConnectedDevice.GroundProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.Ig, ConnectedDevice.Ig, rating);
                        }
                    }
                    lgtSetting.ActualValue = ConnectedDevice.Ig;
                }

                lgtSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Ground && x.Setting == DeviceSettingEnum.Tg; });

                if (lgtSetting is not null)
                {
                    if (lgtSetting.ActualValue != ConnectedDevice.Tg)
                    {
                        changedSetting = lgtSetting;
                    }
                    lgtSetting.ActualValue = ConnectedDevice.Tg;
                    lgtSetting.SelectedI2TValue = ConnectedDevice.I2tGround ? i2tOn : i2tOff;
                }

                // Neutral rows exist only for four-pole products. S185 is also recomputed after an
                // Ir_A change, because it is scaled by ir / 100.
                var inSetting = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Neutral && x.Setting == DeviceSettingEnum.In; });

                if (inSetting is not null)
                {
                    if (inSetting.ActualValue != ConnectedDevice.In_proc || isLrNotEqual)
                    {
                        if (!isLrNotEqual)
                        {
                            changedSetting = inSetting;
                        }
                        var s185Setting1 = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Neutral && x.Setting == DeviceSettingEnum.S185; });
                        if (s185Setting1 is not null)
                        {
                            // In_proc is a percentage, so ir / 100 turns it into amperes: In_proc
                            // "100" with ir 250 gives 250, capped by GetCalculatedValue at
                            // RatingPlugIN.
                            s185Setting1.ActualValue = ConnectedDevice.NeutralProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.In, ConnectedDevice.In_proc, ir / 100);
                        }
                    }
                    inSetting.ActualValue = ConnectedDevice.In_proc;
                }

                // A change to Ir_A, Ir1 or Ir2 always selects the Ir_A row; any other change
                // selects the changed row itself. With no change, the current selection is left as
                // it is.
                if (changedSetting is not null)
                {
                    SelectedDevice = null;
                    if (changedSetting == DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Ir_A; })
                        || changedSetting == DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Ir1; })
                        || changedSetting == DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Ir2; }))
                    {
                        SelectedDevice = DeviceSettingsList.FirstOrDefault(x => { return x.SettingType == DeviceSettingTypeEnum.Long && x.Setting == DeviceSettingEnum.Ir_A; });
                    }
                    else
                    {
                        SelectedDevice = changedSetting;
                    }
                }

                // Returns a copy of the rows that were updated in place; the rows are the same
                // objects that DeviceSettingsList holds.
                denewSettingsList = DeviceSettingsList.ToList();
            }
            else
            {
                // Build branch. Rows are added in this order: Ir_A, Ir1, Ir2, Tr, Ssd, Isd, Tsd,
                // Si, Ii, then Sg, Ig and Tg for "MCCB LSIG", then S185 and In for four poles.
                // Each derived "A" row comes before the setting it is computed from.
                denewSettingsList = new List<DeviceSetting>();
                denewSettingsList.Add(new DeviceSetting(null)
                {
                    ActualValue = ConnectedDevice.Ir_A,                     
                    Unit = "A",
                    Setting = DeviceSettingEnum.Ir_A,
                    SettingType = DeviceSettingTypeEnum.Long

                }); 

                denewSettingsList.Add(new DeviceSetting(null)
                {
                    ActualValue = ConnectedDevice.Ir1,                    
                    Setting = DeviceSettingEnum.Ir1,
                    SettingType = DeviceSettingTypeEnum.Long
                });

                denewSettingsList.Add(new DeviceSetting(null)
                {
                    ActualValue = ConnectedDevice.Ir2,                    
                    Setting = DeviceSettingEnum.Ir2,
                    SettingType = DeviceSettingTypeEnum.Long
                });

                denewSettingsList.Add(new DeviceSetting(null)
                {
                    ActualValue = ConnectedDevice.Tr,
                    Setting = DeviceSettingEnum.Tr,
                    SettingType = DeviceSettingTypeEnum.Long,
                    Unit = "s"
                });

                // Ssd in amperes = Isd × ir, where Isd is given in "x Ir".
                var lrSetting = new DeviceSetting(null)
                {
                    Unit = "A",
                    ActualValue = ConnectedDevice.ShortProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.Isd, ConnectedDevice.Isd, ir),
                    Setting = DeviceSettingEnum.Ssd,
                    SettingType = DeviceSettingTypeEnum.Short
                };

                denewSettingsList.Add(lrSetting);

                denewSettingsList.Add(new DeviceSetting(null)
                {
                    ActualValue = ConnectedDevice.Isd,
                    Setting = DeviceSettingEnum.Isd,
                    SettingType = DeviceSettingTypeEnum.Short,                    
                    Unit = "x Ir"
                });

                var i2TValue = ConnectedDevice.I2tShort ? i2tOn : i2tOff;

                denewSettingsList.Add(new DeviceSetting(null)
                {
                    ActualValue = ConnectedDevice.Tsd,                    
                    Setting = DeviceSettingEnum.Tsd,
                    SettingType = DeviceSettingTypeEnum.Short,                    
                    Unit = "ms",
                    SelectedI2TValue = i2TValue
                });

                // Si in amperes = Ii × rating, where Ii is given in "x In".
                var lsSetting1 = new DeviceSetting(null)
                {
                    Unit = "A",                    
                    ActualValue = ConnectedDevice.InstantaneousProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.Ii, ConnectedDevice.Ii, rating),
                    Setting = DeviceSettingEnum.Si,
                    SettingType = DeviceSettingTypeEnum.Instantaneous
                };

                denewSettingsList.Add(lsSetting1);

                denewSettingsList.Add(new DeviceSetting(null)
                {                
                    ActualValue = ConnectedDevice.Ii,                    
                    Setting = DeviceSettingEnum.Ii,
                    SettingType = DeviceSettingTypeEnum.Instantaneous,                    
                    Unit = "x In"
                });

                // Reads the product again from ConstantsProperties.GetProduct() rather than using
                // ConnectedDevice, so the ground rows follow whatever that call returns now.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG")
                {
                    var lsSetting2 = new DeviceSetting(null)
                    {
                        Unit = "A",
                        ActualValue = ConnectedDevice.GroundProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.Ig, ConnectedDevice.Ig, rating),
                        Setting = DeviceSettingEnum.Sg,
                        SettingType = DeviceSettingTypeEnum.Ground
                    };

                    denewSettingsList.Add(lsSetting2);

                    var i2TValue2 = ConnectedDevice.I2tGround ? i2tOn : i2tOff;

                    denewSettingsList.Add(new DeviceSetting(null)
                    {                     
                        ActualValue = ConnectedDevice.Ig,
                        Setting = DeviceSettingEnum.Ig,
                        SettingType = DeviceSettingTypeEnum.Ground,                        
                        Unit = "x In"
                    });

                    denewSettingsList.Add(new DeviceSetting(null)
                    {                      
                        ActualValue = ConnectedDevice.Tg,                        
                        Setting = DeviceSettingEnum.Tg,
                        SettingType = DeviceSettingTypeEnum.Ground,                        
                        Unit = "ms",
                        SelectedI2TValue = i2TValue2
                    });
                }

                // Neutral rows are added only for four-pole products, matching the Poles check in
                // InSetting.
                if (ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.Four)
                {
                    var lsSetting3 = new DeviceSetting(null)
                    {
                        Unit = "A",
                        ActualValue = ConnectedDevice.NeutralProtectionActive == "OFF" ? "OFF" : GetCalculatedValue(DeviceSettingEnum.In, ConnectedDevice.In_proc, ir /100),
                        Setting = DeviceSettingEnum.S185,
                        SettingType = DeviceSettingTypeEnum.Neutral
                    };

                    denewSettingsList.Add(lsSetting3);

                    denewSettingsList.Add(new DeviceSetting(null)
                    {                     
                        ActualValue =  ConnectedDevice.In_proc,
                        Setting = DeviceSettingEnum.In,
                        SettingType = DeviceSettingTypeEnum.Neutral,                        
                        Unit = "%"
                    });
                }
            }

            // Lets bindings of the per-setting properties re-read their rows once the values have
            // been updated.
            UpdateOcrImageOnSettingsChanged();
            return denewSettingsList;
        }

        /// <summary>
        /// Returns null for a null value. It returns the unchanged text when the value is not
        /// numeric or the multiplier is null, because the product is then null. Otherwise it
        /// returns value × multiplier, rounded to a whole number.
        /// </summary>
        private string GetCalculatedValue(DeviceSettingEnum setting, string actualValue, decimal? multiplier)
        {
            if (actualValue == null)
            {
                return null;
            }

            var result = Utils.TryConvertToDecimal(actualValue, out var isDecimal);
            // The plug-in rating is used only as the upper limit for the neutral (In) setting.
            var rating = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().RatingPlugIN, out var isRatingDec);
            decimal? decimalValue = !isDecimal ? null : result * multiplier;
            // A null product compares as false here, so the cap applies only to numeric results.
            // For example, 250 against a RatingPlugIN of "200" returns "200", written as the
            // converted rating rather than rounded.
            if (setting == DeviceSettingEnum.In && isRatingDec && decimalValue > rating)
            {
                return rating.ToString();
            }

            if (decimalValue != null)
            {
                // decimal Math.Round rounds midpoints to even: 2.5 gives "2" and 3.5 gives "4".
                return $"{Math.Round((decimal)decimalValue)}";
            }

            return actualValue.ToString();
        }

        /// <summary>
        /// Raises change notifications for the per-setting properties below, which have no setters
        /// of their own; LrSetting through LgSetting are recomputed when bindings read them.
        /// </summary>
        private void UpdateOcrImageOnSettingsChanged()
        {
            OnPropertyChanged("LrSetting");
            OnPropertyChanged("Lr1Setting");
            OnPropertyChanged("Lr2Setting");
            OnPropertyChanged("TrSetting");
            OnPropertyChanged("LsdSetting");
            OnPropertyChanged("TsdSetting");
            OnPropertyChanged("LiSetting");
            OnPropertyChanged("InSetting");
            OnPropertyChanged("LgSetting");
        }

        /// <summary>
        /// Each property returns the first row whose Setting matches, or null when the list is null
        /// or holds no such row.
        /// </summary>
        public DeviceSetting LrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir_A);
        public DeviceSetting Lr1Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir1);
        public DeviceSetting Lr2Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir2);
        /// <summary>
        /// Tr, Tsd and Ii return null for "MCCB LSnI" products, even when the list holds those
        /// rows.
        /// </summary>
        public DeviceSetting TrSetting => ConnectedDevice?.DeviceType == "MCCB LSnI" ? null : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tr);
        public DeviceSetting LsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Isd);
        public DeviceSetting TsdSetting => ConnectedDevice?.DeviceType == "MCCB LSnI" ? null : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tsd);
        public DeviceSetting LiSetting => ConnectedDevice?.DeviceType == "MCCB LSnI" ? null : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ii);
        /// <summary>
        /// Returns a row only for four-pole products; a null ConnectedDevice also gives null here.
        /// </summary>
        public DeviceSetting InSetting => ConnectedDevice?.Poles != (DevicePolesNoEnum.Four) ? null : DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.In);

        /// <summary>
        /// Matches on SettingType rather than Setting, so it returns the first Ground row, which
        /// after a build is Sg.
        /// </summary>
        public DeviceSetting LgSetting => !IsLsig3PoleProduct ? null : DeviceSettingsList?.FirstOrDefault(s => s.SettingType == DeviceSettingTypeEnum.Ground);

        /// <summary>
        /// Set at the start of each InitDefaultValues call and null before the first one, which the
        /// per-setting properties allow for with null-conditional access.
        /// </summary>
        public ProductDto ConnectedDevice { get; private set; }
        #endregion
    }
}
