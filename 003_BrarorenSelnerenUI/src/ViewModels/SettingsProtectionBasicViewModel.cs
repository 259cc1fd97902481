/*
 * Builds and refreshes the protection settings of the current product: long delay, short delay,
 * instantaneous, ground and other. It exposes them as rows grouped by setting type. Init empties
 * the list, asks the device handler to read the home-page data and all setting values, then calls
 * InitDefaultValues. With an empty list, InitDefaultValues builds fresh DeviceSetting rows whose
 * presence depends on the product's device type. ReloadData calls InitDefaultValues again, which
 * then takes the refresh path instead. That path writes the product's values into the existing
 * rows in place, recomputes the derived ampere rows and selects one changed row. ZSI rows carry a
 * callback that opens a confirmation pop-up through the main window view model, and the lookup
 * properties such as LrSetting are re-raised after every build or refresh.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using ExcelDataReader;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;

using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO.Packaging;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsProtectionBasicViewModel : ProtectionBaseViewModel
    {
        #region Attributes

        /// <summary>
        /// Resolved in the constructor; Init calls its two read methods before building the rows.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;


        /// <summary>
        /// These three flags are set as a mutually exclusive group by InitDefaultValues from the
        /// product's DeviceType; a device type in none of its lists leaves all three at their
        /// previous values.
        /// </summary>
        private bool _isLiProduct;
        private bool _isLsiProduct;
        private bool _isLsigProduct;



        #endregion

        #region Private Fields

        private ObservableCollection<DeviceSetting> _deviceSettingsList;

        /// <summary>
        /// Init replaces this collection wholesale, while the refresh path in InitDefaultValues
        /// only mutates the DeviceSetting objects already in it, so the CollectionViewSource keeps
        /// pointing at the same instance between Init calls.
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

        /// <summary>
        /// Rebuilds everything from scratch through Init, including re-reading data via the device
        /// handler.
        /// </summary>
        public override void Awake()
        {
            Init();
        }
        /// <summary>
        /// The returned list is discarded, so the effect comes from the in-place updates of the
        /// refresh path; if the list is empty, the freshly built rows are dropped and only the
        /// product flags and InToDisplay change.
        /// </summary>
        public override void ReloadData()
        {
            InitDefaultValues();
        }
        /// <summary>
        /// Clears only the selection; the rows and their values stay as they are.
        /// </summary>
        public override void ResetValues()
        {

            SelectedDevice = null;
        }
        private DeviceSetting _hoveredDevice;
        /// <summary>
        /// Also raises IsNoItemSelectedOrHovered, because that property depends on this value.
        /// </summary>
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
        /// True only when there is neither a selected row nor a hovered row.
        /// </summary>
        public bool IsNoItemSelectedOrHovered => SelectedDevice == null && HoveredDevice == null;



        #endregion

        #region Properties

        /// <summary>
        /// Init points this at DeviceSettingsList and groups it by SettingType, which gives the
        /// long delay, short delay, instantaneous, ground and other sections.
        /// </summary>
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();

        /// <summary>
        /// DependencyInjection.ServiceProvider must already be set, and GetRequiredService throws
        /// if MainWindowViewModel or IDeviceHandler is not registered. The empty list lets the
        /// Does*Exist properties be evaluated before Init runs.
        /// </summary>
        public SettingsProtectionBasicViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;

            MainModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            // "OFF" sits at index 0 and "ON" at index 1.
            OnOffOptions = new List<string>()
            {
                "OFF",
                "ON"
            };
            DeviceSettingsList = new ObservableCollection<DeviceSetting>();

        }

        private List<string> _onOffOptions;
        public List<string> OnOffOptions
        {
            get => _onOffOptions;
            set
            {
                _onOffOptions = value;
                OnPropertyChanged(nameof(OnOffOptions));
            }
        }

        private DeviceSetting _selectedDevice;
        /// <summary>
        /// Also raises IsNoItemSelectedOrHovered, because that property depends on this value.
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

        ReadOnlyObservableCollection<object> groups;
        ReadOnlyObservableCollection<object> Groups
        {
            get => groups;
            set
            {
                groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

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

        /// <summary>
        /// Backing field of MainModel; the refresh path reads its pop-up state and
        /// ZsiSettingChanged opens pop-ups through it.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;

        private string _inToDisplay;
        public string InToDisplay
        {
            get => _inToDisplay;
            set
            {
                _inToDisplay = value;
                OnPropertyChanged(nameof(InToDisplay));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes one of two paths: with existing rows it updates them in place and returns a
        /// snapshot of them, and with an empty or null list it returns a new list for the caller to
        /// assign.
        /// </summary>
        private List<DeviceSetting> InitDefaultValues()
        {
            List<DeviceSetting> values = null;

            ProductDto product = ConstantsProperties.GetProduct();

            // The LSIG list here matches the ground-fault list used further down when the rows are
            // first built.
            if (product.DeviceType == "ACB Sentinel LSIG" || product.DeviceType == "ACB Sentinel Energy LSIG" || product.DeviceType == "MCCB LSIG" || product.DeviceType == "MCCB Energy" || product.DeviceType == "MCCB Energy AB")
            {
                IsLsigProduct = true;
                IsLsiProduct = false;
                IsLiProduct = false;
            }
            if (product.DeviceType == "ACB Sentinel LI")
            {
                IsLiProduct = true;
                IsLsigProduct = false;
                IsLsiProduct = false;
            }
            if (product.DeviceType == "ACB Sentinel LSI" || product.DeviceType == "ACB Sentinel Energy LSI" || product.DeviceType == "MCCB LSI Neutral" || product.DeviceType == "MCCB LSI Plus" || product.DeviceType == "MCCB LSI Plus AB" || product.DeviceType == "MCCB LSI")
            {
                IsLsiProduct = true;
                IsLsigProduct = false;
                IsLiProduct = false;
            }

            DeviceSetting selectedDevice = null;

            // ir, the parsed long-delay current Ir_A, is the multiplier for Isd and, divided by
            // 100, for In; rating is the multiplier for Ii and Ig.
            var ir = Utils.TryConvertToDecimal(product.Ir_A, out var result);
            var rating = Utils.TryConvertToDecimal(product.Rating, out var ratingParseResult);
           
            // For example, a Rating of "630" shows as "(In) : 630 A".
            InToDisplay = $"(In) : {rating} A";

            // Refresh path. Values are compared as strings, so any textual difference counts as a
            // change. Each changed row overwrites selectedDevice, so the last changed row in the
            // order long delay, short delay, instantaneous, ground, other, ZSI is the one
            // selected, except where the guards below hold a selection back.
            if (DeviceSettingsList != null && DeviceSettingsList.Count > 0)
            {
                // ltIrUpdated records an Ir change so that the Isd and In derived values, which
                // are multiples of Ir, are recomputed even when their own settings did not change.
                var ltDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.LongDelay && x.Setting == DeviceSettingEnum.Ir);
                var ltIrUpdated = false;
                if (ltDevice != null)
                {
                    if (ltDevice.ActualValue != product.Ir_A)
                    {
                        selectedDevice = ltDevice;
                        ltIrUpdated = true;
                    }
                    ltDevice.ActualValue = product.Ir_A;
                }
                // An Lr1 or Lr2 change is recorded here, but the final selection step maps it onto
                // the Ir row.
                ltDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.LongDelay && x.Setting == DeviceSettingEnum.Lr1);
                if (ltDevice != null)
                {
                    if (ltDevice.ActualValue != product.Ir1)
                    {
                        selectedDevice = ltDevice;
                    }
                    ltDevice.ActualValue = product.Ir1;                   
                }
                ltDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.LongDelay && x.Setting == DeviceSettingEnum.Lr2);
                if (ltDevice != null)
                {
                    if (ltDevice.ActualValue != product.Ir2)
                    {
                        selectedDevice = ltDevice;
                    }
                    ltDevice.ActualValue = product.Ir2;
                }
                ltDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.LongDelay && x.Setting == DeviceSettingEnum.Tr);
                if (ltDevice != null)
                {
                    if (ltDevice.ActualValue != product.Tr)
                    {
                        selectedDevice = ltDevice;
                    }
                    ltDevice.ActualValue = product.Tr;
                }

                var stDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.ShortDelay && x.Setting == DeviceSettingEnum.Lsd);
                var stIrUpdated = false;
                if (stDevice != null)
                {
                    // An Isd change is highlighted only when Ir did not also change, so after an
                    // Ir change the selection stays on Ir. Isd is a multiple of Ir, so the derived
                    // short-delay current is recomputed when either of them changed.
                    if (stDevice.ActualValue != product.Isd && !ltIrUpdated)
                    {
                        selectedDevice = stDevice;
                        stIrUpdated = true;
                    }
                    if (stDevice.ActualValue != product.Isd || ltIrUpdated)
                    {

                        // The derived short-delay current is Isd times Ir, rounded; for example,
                        // Isd "4" with Ir "400" gives "1600".
                        var nestedStDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.ShortDelay && x.Setting == DeviceSettingEnum.IsdValue);

                        if (nestedStDevice != null)
                        {
                            nestedStDevice.ActualValue = (GetCalculatedValue(DeviceSettingEnum.Lsd, product.Isd, ir));
                        }
                    }
                    
                    stDevice.ActualValue = product.Isd;
                }

                stDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.ShortDelay && x.Setting == DeviceSettingEnum.Tsd);
                if (stDevice != null)
                {
                    if (stDevice.ActualValue != product.Tsd)
                    {
                        selectedDevice = stDevice;
                    }
                    stDevice.ActualValue = product.Tsd;
                }

                var instDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Instantaneous && x.Setting == DeviceSettingEnum.Li);
                if (instDevice != null)
                {
                    // An Ii change is not highlighted when Isd was highlighted in this pass, so
                    // the short-delay selection is kept. The derived instantaneous current is
                    // recomputed whenever Ii changed.
                    if (instDevice.ActualValue != product.Ii && !stIrUpdated)
                    {
                        selectedDevice = instDevice;
                    }
                    if (instDevice.ActualValue != product.Ii)
                    {

                        // The derived instantaneous current is Ii times the rating; for example,
                        // Ii "10" with a rating of 630 gives "6300".
                        DeviceSetting nestedinstDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Instantaneous && x.Setting == DeviceSettingEnum.LiValue);

                        if (nestedinstDevice != null)
                        {
                            nestedinstDevice.ActualValue = GetCalculatedValue(DeviceSettingEnum.Li, product.Ii, rating);
                        }
                    }
                    
                    instDevice.ActualValue = product.Ii;
                }

                var gfDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Ground && x.Setting == DeviceSettingEnum.Ig);
                if (gfDevice != null)
                {
                    // Unlike Isd and In, the derived ground current is recomputed only when Ig
                    // itself changed, since it scales with the rating and not with Ir.
                    if (gfDevice.ActualValue != product.Ig)
                    {
                        selectedDevice = gfDevice;
                        DeviceSetting nestedInstDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Ground && x.Setting == DeviceSettingEnum.IgValue);

                        if (nestedInstDevice != null)
                        {
                            nestedInstDevice.ActualValue = GetCalculatedValue(DeviceSettingEnum.Ig, product.Ig, rating);
                        }
                    }

                    gfDevice.ActualValue = product.Ig;
                }

                gfDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Ground && x.Setting == DeviceSettingEnum.Tg);
                if (gfDevice != null)
                {
                    if (gfDevice.ActualValue != product.Tg)
                    {
                        selectedDevice = gfDevice;
                    }
                    gfDevice.ActualValue = product.Tg;
                }

                // In_proc is a percentage of Ir, so the multiplier is ir / 100; for example, "80"
                // with Ir 400 gives 320, which GetCalculatedValue caps at RatingPlugIN.
                var otherDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.Other && x.Setting == DeviceSettingEnum.In);
                if (otherDevice != null)
                {
                    if (otherDevice.ActualValue != product.In_proc && !ltIrUpdated)
                    {
                        selectedDevice = otherDevice;
                    }
                    if (otherDevice.ActualValue != product.In_proc || ltIrUpdated)
                    {
                        DeviceSetting nestedOtherDevice =
                            DeviceSettingsList.FirstOrDefault(x =>
                                x.SettingType == DeviceSettingTypeEnum.Other &&
                                x.Setting == DeviceSettingEnum.InsetInValue);

                        if (nestedOtherDevice != null)
                        {
                            nestedOtherDevice.ActualValue = GetCalculatedValue(DeviceSettingEnum.In, product.In_proc, ir / 100);
                        }
                    }

                    otherDevice.ActualValue = product.In_proc;
                }

                // ZSI rows are synced only when the pop-up is hidden and the current pop-up is the
                // ZSI confirmation; otherwise they keep their displayed values. They go through
                // SetSelectedOnOffValue rather than a plain ActualValue assignment.
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    if (_mainWindowViewModel.CurrentPopUp?.GetType() == typeof(ZsiSettingConfirmationViewModel))
                    {
                        var zsiStdDevice = DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.ShortDelay && x.Setting == DeviceSettingEnum.ZsiStd);
                        if (zsiStdDevice != null)
                        {
                            if(zsiStdDevice.ActualValue != product.ZsiStd)
                            {
                                selectedDevice = zsiStdDevice;
                            }
                            zsiStdDevice.SetSelectedOnOffValue(product.ZsiStd);                            
                        }

                        var zsiGDevice = DeviceSettingsList.FirstOrDefault(x =>
                            x.SettingType == DeviceSettingTypeEnum.Ground && 
                            x.Setting == DeviceSettingEnum.ZsiG);

                        if (zsiGDevice != null)
                        {
                            if (zsiGDevice.ActualValue != product.ZsiG)
                            {
                                selectedDevice = zsiGDevice;
                            }
                            zsiGDevice.SetSelectedOnOffValue(product.ZsiG);
                        }
                    }
                }

                // The selection is cleared first, so the view receives null and then the new row,
                // and not the same reference twice.
                if (selectedDevice != null)
                {
                    SelectedDevice = null;
                    // Lr1 and Lr2 have no selectable row of their own here, so a change to either
                    // selects the Ir row.
                    if (selectedDevice == DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.LongDelay && x.Setting == DeviceSettingEnum.Lr1) ||
                        selectedDevice == DeviceSettingsList.FirstOrDefault(x => x.SettingType == DeviceSettingTypeEnum.LongDelay && x.Setting == DeviceSettingEnum.Lr2))
                    {
                        SelectedDevice = DeviceSettingsList.FirstOrDefault(x =>
                            x.SettingType == DeviceSettingTypeEnum.LongDelay && x.Setting == DeviceSettingEnum.Ir);
                    }
                    else
                    {
                        SelectedDevice = selectedDevice;
                    }
                }
                // Returns a copy of the current rows; the observable collection itself is not
                // replaced on this path.
                values = DeviceSettingsList.ToList();
            }
            else
            {
                // First-build path. The time unit is "s" only for the three listed ACB types and
                // "ms" for all the others, including the Energy variants.
                var multiplierUnit = "ms";
                if (product.DeviceType == "ACB Sentinel LI" || product.DeviceType == "ACB Sentinel LSI" || product.DeviceType == "ACB Sentinel LSIG")
                {
                    multiplierUnit = "s";
                }
                values = new List<DeviceSetting>();
                // The four long-delay rows (Ir, Lr1, Lr2, Tr) are added for every device type.
                values.Add(new DeviceSetting(null)
                {
                    ActualValue = product.Ir_A,
                    Unit = "A",
                    Setting = DeviceSettingEnum.Ir,
                    SettingType = DeviceSettingTypeEnum.LongDelay
                });
                values.Add(new DeviceSetting(null)
                {
                    ActualValue = product.Ir1,
                    Setting = DeviceSettingEnum.Lr1,
                    SettingType = DeviceSettingTypeEnum.LongDelay,
                });
                values.Add(new DeviceSetting(null)
                {
                    ActualValue = product.Ir2,
                    Setting = DeviceSettingEnum.Lr2,
                    SettingType = DeviceSettingTypeEnum.LongDelay,
                });
                values.Add(new DeviceSetting(null)
                {
                    ActualValue = product.Tr,
                    Setting = DeviceSettingEnum.Tr,
                    SettingType = DeviceSettingTypeEnum.LongDelay,
                    Unit = "s"
                });
                // Short-delay rows are left out for the LI, TM, TM Neutral and ICB types. The
                // derived IsdValue row is added before the Isd row it depends on.
                if (product.DeviceType != "ACB Sentinel LI" && product.DeviceType != "MCCB TM" && product.DeviceType != "MCCB TM Neutral" && product.DeviceType != "MCCB ICB")
                {
                    var nestedStDevice = new DeviceSetting(null)
                    {
                        Unit = "A",
                        ActualValue = GetCalculatedValue(DeviceSettingEnum.Lsd, product.Isd, ir),
                        Setting = DeviceSettingEnum.IsdValue,
                        SettingType = DeviceSettingTypeEnum.ShortDelay
                    };

                    values.Add(nestedStDevice);
                    values.Add(new DeviceSetting(null)
                    {
                        ActualValue = product.Isd,
                        Setting = DeviceSettingEnum.Lsd,
                        SettingType = DeviceSettingTypeEnum.ShortDelay,
                        Unit = "x Ir"
                    });
                    values.Add(new DeviceSetting(null)
                    {
                        ActualValue = product.Tsd,
                        Setting = DeviceSettingEnum.Tsd,
                        SettingType = DeviceSettingTypeEnum.ShortDelay,
                        Unit = multiplierUnit
                    });

                    // Only the ZSI rows get ZsiSettingChanged as their callback; a null product
                    // value is shown as "OFF".
                    var setting = new DeviceSetting(ZsiSettingChanged)
                    {
                        ActualValue = (product.ZsiStd),
                        Setting = DeviceSettingEnum.ZsiStd,
                        SettingType = DeviceSettingTypeEnum.ShortDelay
                    };

                    setting.SetSelectedOnOffValue(product.ZsiStd ?? "OFF");
                    values.Add(setting);
                }

                // The instantaneous rows are added for every device type.
                var nestedInstDevice = new DeviceSetting(null)
                {
                    Unit = "A",
                    ActualValue = GetCalculatedValue(DeviceSettingEnum.Li, product.Ii, rating),
                    Setting = DeviceSettingEnum.LiValue,
                    SettingType = DeviceSettingTypeEnum.Instantaneous
                };
                values.Add(nestedInstDevice);
                values.Add(new DeviceSetting(null)
                {
                    ActualValue = product.Ii,
                    Setting = DeviceSettingEnum.Li,
                    SettingType = DeviceSettingTypeEnum.Instantaneous,
                    Unit = "x In"
                });
                // Ground rows are added for the LSIG family and also when DeviceType is null; a
                // null DeviceType also passes the short-delay check above, so it gets the full set
                // of rows.
                if (product.DeviceType == null || product.DeviceType == "ACB Sentinel LSIG" || product.DeviceType == "ACB Sentinel Energy LSIG" || product.DeviceType == "MCCB LSIG" || product.DeviceType == "MCCB Energy" || product.DeviceType == "MCCB Energy AB")
                {
                    var nestedGroundDevice = new DeviceSetting(null)
                    {
                        Unit = "A",
                        ActualValue = GetCalculatedValue(DeviceSettingEnum.Ig, product.Ig, rating),
                        Setting = DeviceSettingEnum.IgValue,
                        SettingType = DeviceSettingTypeEnum.Ground
                    };
                    values.Add(nestedGroundDevice);
                    values.Add(new DeviceSetting(null)
                    {
                        ActualValue = product.Ig,
                        Setting = DeviceSettingEnum.Ig,
                        SettingType = DeviceSettingTypeEnum.Ground,
                        Unit = "x In"
                    });
                    values.Add(new DeviceSetting(null)
                    {
                        ActualValue = product.Tg,
                        Setting = DeviceSettingEnum.Tg,
                        SettingType = DeviceSettingTypeEnum.Ground,
                        Unit = multiplierUnit
                    });

                    var setting = new DeviceSetting(ZsiSettingChanged)
                    {
                        ActualValue = (product.ZsiG),
                        Setting = DeviceSettingEnum.ZsiG,
                        SettingType = DeviceSettingTypeEnum.Ground
                    };
                    setting.SetSelectedOnOffValue(product.ZsiG ?? "OFF");
                    values.Add(setting);
                }

                // The In rows are added for every device type.
                var nestedOtherDevice = new DeviceSetting(null)
                {
                    Unit = "A",
                    ActualValue = GetCalculatedValue(DeviceSettingEnum.In, product.In_proc, ir / 100),
                    Setting = DeviceSettingEnum.InsetInValue,
                    SettingType = DeviceSettingTypeEnum.Other
                };
                values.Add(nestedOtherDevice);
                values.Add(new DeviceSetting(null)
                {
                    ActualValue = product.In_proc,
                    Setting = DeviceSettingEnum.In,
                    SettingType = DeviceSettingTypeEnum.Other,
                    Unit = "%"
                });
            }

            // The bound lookup properties are raised on both the first build and a refresh. In the
            // first-build path DeviceSettingsList is still empty at this point, so Init raises them
            // again after it assigns the list.
            UpdateOcrImageOnSettingsChanged();

            return values;
        }

        /// <summary>
        /// Turns a setting value into a rounded amperage by multiplying it by the multiplier. A
        /// null value returns null, and a value that does not parse as a decimal is returned
        /// unchanged. Whenever the value parses, multiplier must be non-null because .Value is
        /// read.
        /// </summary>
        private string GetCalculatedValue(DeviceSettingEnum setting, string actualValue, decimal? multiplier)
        {
            if (actualValue == null)
            {
                return null;
            }
            var res = Utils.TryConvertToDecimal(actualValue, out var result);
            // RatingPlugIN acts as an upper bound, applied only to the In setting.
            var defaultValue = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().RatingPlugIN, out var defaultParseResult);

            decimal? calculatedValue = !result ? (decimal?) null : res * multiplier.Value;

            // When RatingPlugIN parses, an In result above it returns RatingPlugIN unrounded; for
            // example, 320 with RatingPlugIN "250" gives "250". A null calculatedValue compares as
            // false here and falls through.
            if (setting == DeviceSettingEnum.In && defaultParseResult)
            {
                if (calculatedValue > defaultValue)
                {
                    return defaultValue.ToString();
                }
            }

            if (calculatedValue != null)
            {
                // Math.Round with no mode uses banker's rounding, so 1602.5 becomes "1602" and
                // 1603.5 becomes "1604".
                return ($"{Math.Round(calculatedValue.Value, 0)}");
            }
            return actualValue.ToString();
        }

        /// <summary>
        /// Re-raises every existence flag and lookup property, because they are computed from
        /// DeviceSettingsList and have no notifications of their own.
        /// </summary>
        private void UpdateOcrImageOnSettingsChanged()
        {
            OnPropertyChanged(nameof(DoesLtdSettingExist));
            OnPropertyChanged(nameof(DoesGfSettingExist));
            OnPropertyChanged(nameof(DoesInstSettingExist));

            OnPropertyChanged(nameof(DoesStdSettingExist));
            OnPropertyChanged(nameof(LrSetting));
            OnPropertyChanged(nameof(Lr1Setting));
            OnPropertyChanged(nameof(Lr2Setting));
            OnPropertyChanged(nameof(TrSetting));
            OnPropertyChanged(nameof(LsdSetting));
            OnPropertyChanged(nameof(TsdSetting));
            OnPropertyChanged(nameof(LiSetting));
            OnPropertyChanged(nameof(LgSetting));
            OnPropertyChanged(nameof(TgSetting));
            OnPropertyChanged(nameof(InSetting));
        }

        /// <summary>
        /// Callback of the ZSI rows. Anything other than a DeviceSetting is ignored. ChangePopUp
        /// returns the pop-up view model, which receives the row when it is a ZSI confirmation, and
        /// the pop-up is then made visible. If MainModel is null, nothing happens.
        /// </summary>
        private void ZsiSettingChanged(object obj)
        {
            if(!(obj is DeviceSetting deviceSetting))
            {
                return;
            }

            if (_mainWindowViewModel?.ChangePopUp(new ZsiSettingConfirmationViewModel(), true, true) is ZsiSettingConfirmationViewModel confirmationViewModel)
            {
                confirmationViewModel.DeviceSetting = deviceSetting;
            }
            _mainWindowViewModel?.ChangePopUpVisibility(true);
        }

        public MainWindowViewModel MainModel
        {
            get { return _mainWindowViewModel; }
            set { _mainWindowViewModel = value; OnPropertyChanged(nameof(MainModel)); }
        }

        #endregion

        #region Public Methods

        public override void OnExit()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The order of steps matters. The list is emptied first so that InitDefaultValues takes
        /// the first-build path, and both device-handler reads run before InitDefaultValues takes
        /// the product from ConstantsProperties.
        /// </summary>
        public void Init()
        {
            DeviceSettingsList = new ObservableCollection<DeviceSetting>();
            _deviceHandler.ReadAllDataForHomePage();
            _deviceHandler.ReadAllDeviceSettingsValues();

            // Because the list is empty at this point, InitDefaultValues returns a new list,
            // wrapped here in a new collection.
            var values = InitDefaultValues() ?? new List<DeviceSetting>();

            DeviceSettingsList = new ObservableCollection<DeviceSetting>(values);
            UpdateOcrImageOnSettingsChanged();


            // CollectionViewSource is a WPF dispatcher object, so it is set up on the UI thread;
            // Invoke blocks until that is done, so the grouping is in place before the selection
            // is cleared.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionViewSource.Source = DeviceSettingsList;
                CollectionViewSource.GroupDescriptions.Clear();
                CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SettingType"));
            });
            // A fresh build starts with no row selected.
            SelectedDevice = null;
        }

        public override void Initialize()
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Name and Title both return the same fixed string.
        /// </summary>
        public override string Name
        {
            get { return "SettingsProtectionBasicViewModel"; }
        }

        public override string Title
        {
            get { return "SettingsProtectionBasicViewModel"; }
        }

        /// <summary>
        /// These flags call Any without a null check and rely on the constructor having set the
        /// list.
        /// </summary>
        public bool DoesLtdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.LongDelay);

        public bool DoesGfSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Ground);

        public bool DoesInstSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Instantaneous);

        public bool DoesStdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.ShortDelay);

        /// <summary>
        /// The lookups match on Setting only, not on SettingType, and return the first such row, or
        /// null when the list is null or has no match.
        /// </summary>
        public DeviceSetting LrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir);

        public string SelectedTab { get; internal set; }
        public DeviceSetting Lr1Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Lr1);
        public DeviceSetting Lr2Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Lr2);
        public DeviceSetting TrSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tr);
        public DeviceSetting LsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Lsd);
        public DeviceSetting TsdSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tsd);
        public DeviceSetting LiSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Li);
        public DeviceSetting LgSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ig);
        public DeviceSetting TgSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Tg);
        public DeviceSetting InSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.In);
        #endregion
    }
}
