/*
 * Builds the editable output-contact settings for five contacts, OAC1 to OAC5, each with a signal
 * source, a contact behaviour and a pulse duration, from the product data of the connected device.
 * Init asks the device handler to read the signal sources and the contact configurations, then
 * builds fifteen setting objects. Each object is shared between a flat list, used for saving, and
 * a per-contact grouping, used for the option logic and the commands. Property changes on these
 * objects are hooked so that picking a new signal source adjusts the allowed contact behaviours
 * and calls the owner's callback. Save sends only the edited values to the device, then calls
 * Initialize to rebuild everything, so Init must run before the commands or Save are used.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Interfaces;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.Oac
{
    /// <summary>
    /// Keeps two views of the same setting instances: OacSettingsList holds all fifteen in contact
    /// order (source, behaviour, duration), and OacConfigurations holds one grouping per contact
    /// that points at three of those same objects. A change made through either view is therefore
    /// seen by both.
    /// </summary>
    public class SettingsConfigurationOacModuleViewModel : BaseViewModel
    {
        #region private variables

        /// <summary>
        /// Supplied by the owner and invoked at the end of ConfigurationDeviceSettingValueChanged
        /// for every property change raised by a hooked setting, not only for signal-source
        /// changes.
        /// </summary>
        private readonly Action _onConfigurationSettingChange;
        /// <summary>
        /// Option text that is added to or removed from each contact's behaviour options and
        /// compared with ContactBehaviour.ActualValue. ActualValue starts as
        /// ContactBehaviour.ToString(), so the comparison only matches when that text is exactly
        /// "Latching".
        /// </summary>
        private const string Latching = "Latching";
        /// <summary>
        /// Product snapshot taken in Init. InitDefaultValues reads its OacSettings, and
        /// OacSignalSources is filtered from it.
        /// </summary>
        private ProductDto connectedDevice;
        private readonly IDeviceHandler _deviceHandler;
        private ObservableCollection<ConfigurationDeviceSetting> _OacSettingsList;
        private ObservableCollection<OacConfiguration> _OacConfigurations;
        private bool _isContactBehaviourDisabled;
        private List<string> _SignalSourceOptions;

        #endregion private variables

        /// <summary>
        /// Both commands expect the OacConfiguration of a row as their parameter and step only that
        /// contact's pulse duration.
        /// </summary>
        public ICommand IncreaseValueCommand { get; set; }
        public ICommand DecreaseValueCommand { get; set; }

        #region constructors

        /// <summary>
        /// Resolves the device handler from the shared service provider, where GetRequiredService
        /// throws if no handler is registered. The collections and OacSignalSources stay null until
        /// Initialize or Init runs.
        /// </summary>
        public SettingsConfigurationOacModuleViewModel(Action onConfigurationSettingChange) : base()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;

            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();

            IncreaseValueCommand = new RelayCommand(IncreaseValueClick);
            DecreaseValueCommand = new RelayCommand(DecreaseValueClick);

            _onConfigurationSettingChange = onConfigurationSettingChange;
        }

        #endregion constructors

        #region properties

        public override string Name => "SettingsConfigurationOacModuleViewModel";
        public override string Title { get => "SettingsConfigurationOacModuleViewModel"; }

        /// <summary>
        /// The setter replaces the whole collection and raises a change for it. Init assigns it
        /// twice: first an empty list, then the fifteen built settings.
        /// </summary>
        public ObservableCollection<ConfigurationDeviceSetting> OacSettingsList
        {
            get { return _OacSettingsList; }
            set
            {
                _OacSettingsList = value;
                OnPropertyChanged(nameof(OacSettingsList));
            }
        }

        /// <summary>
        /// One entry per contact, filled in InitDefaultValues on the UI dispatcher. The commands
        /// and the change handler find a contact's settings here by OacType or by SignalSource
        /// reference.
        /// </summary>
        public ObservableCollection<OacConfiguration> OacConfigurations
        {
            get { return _OacConfigurations; }
            set
            {
                _OacConfigurations = value;
                OnPropertyChanged(nameof(OacConfigurations));
            }
        }

        public bool IsContactBehaviourDisabled
        {
            get { return _isContactBehaviourDisabled; }
            set
            {
                _isContactBehaviourDisabled = value;
                OnPropertyChanged(nameof(IsContactBehaviourDisabled));
            }
        }

        /// <summary>
        /// Only the sources marked available. Its order fixes the order of SignalSourceOptions and
        /// of the options list in Save. Every lookup of a source by alarm or by display text
        /// searches this list.
        /// </summary>
        private List<OacSignalSource> OacSignalSources { get; set; }

        /// <summary>
        /// Localized display text for each available source, in the same order as OacSignalSources.
        /// Signal-source settings store this text, not the enum, so the code maps text back to a
        /// source by comparing against the same resource lookups.
        /// </summary>
        public List<string> SignalSourceOptions
        {
            get
            {
                return _SignalSourceOptions;
            }
            set
            {
                _SignalSourceOptions = value;
                OnPropertyChanged(nameof(SignalSourceOptions));
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Save calls this after sending, so it also acts as the reload from the device.
        /// </summary>
        public override void Initialize()
        {
            Init();
        }

        /// <summary>
        /// Order matters. Fresh empty collections come first, so InitDefaultValues adds its
        /// groupings to a new OacConfigurations rather than appending to the old one. Each device
        /// read is issued before the related product data is used.
        /// </summary>
        public void Init()
        {
            OacSettingsList = new ObservableCollection<ConfigurationDeviceSetting>();
            OacConfigurations = new ObservableCollection<OacConfiguration>();
            _deviceHandler.ReadOACsignalSource();

            connectedDevice = ConstantsProperties.GetProduct();
            // Unavailable sources are dropped here. A contact whose stored source is not in this
            // list makes the First lookups in InitDefaultValues throw.
            OacSignalSources = connectedDevice.OacSignalSources.Where(s => s.IsAvailable).ToList();

            // FindResource throws if a source has no resource under the key from SignalSourceKey,
            // so every available source needs a localized string.
            SignalSourceOptions = OacSignalSources.Select(s =>
            {
                return Application.Current.FindResource(SignalSourceKey(s.Alarm)).ToString();
            }).ToList();

            _deviceHandler.ReadOacConfigurations();
            var receivedList = InitDefaultValues();

            OacSettingsList = receivedList ?? new ObservableCollection<ConfigurationDeviceSetting>();
        }

        /// <summary>
        /// Repeats one pattern for OAC1 through OAC5. It finds the contact's stored settings and
        /// the behaviour of its current source, builds the behaviour options, creates the source,
        /// behaviour and duration settings, adds them to the returned list and to a grouping, then
        /// appends the grouping to OacConfigurations. The result always holds fifteen items. First
        /// throws if OacSettings lacks any of the five contact types.
        /// </summary>
        private ObservableCollection<ConfigurationDeviceSetting> InitDefaultValues()
        {
            var oacSettings = connectedDevice.OacSettings;

            var configs = new ObservableCollection<ConfigurationDeviceSetting>();

            // The handler is attached before any Add, so each setting added below is hooked for
            // PropertyChanged through ItemsCollectionChanged. Attaching it after the adds would
            // leave the settings unhooked, and edits would neither update the options nor reach
            // the owner's callback.
            configs.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsCollectionChanged);

            // Each contact copies this list, so removing Latching for one contact leaves the
            // others untouched. The order Autoreset, Latching, Pulse makes Autoreset the first
            // remaining option when Latching is dropped.
            List<string> shared = new List<string> { "Autoreset", Latching, "Pulse" };

            var oac1Setting = oacSettings.First(setting => setting.OacType == OacEnum.Oac1);
            // Behaviour of the source currently stored for OAC1. It decides whether Latching is
            // offered and whether the behaviour field is editable.
            var oac1Behaviour = OacSignalSources.First(o => o.Alarm == oac1Setting.SignalSource);
            var oac1OptionList = new List<string>(shared);
            if (!oac1Behaviour.CanContactBehaviourBeLatching)
            {
                oac1OptionList.Remove(Latching);
            }
            var oac1Configuration = new OacConfiguration
            {
                OacType = OacEnum.Oac1,
                ContactBehaviourOptions = oac1OptionList,
            };

            // Actual and saved values both start as the localized text of the stored source. This
            // is the same text the options list shows, so the UI selection matches it.
            var defaultSignalValue = Application.Current.FindResource(SignalSourceKey(oac1Setting.SignalSource)).ToString();

            var config = new ConfigurationDeviceSetting
            {
                ActualValue = defaultSignalValue,
                SavedValue = defaultSignalValue,

                Setting = ConfigurationDeviceSettingEnum.SignalSourceOac1Breaker1,

                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config);
            oac1Configuration.SignalSource = config;

            // Disabled when the current source forces latching behaviour. The value is the enum
            // text of the stored behaviour.
            var config2 = new ConfigurationDeviceSetting
            {
                ActualValue = oac1Setting.ContactBehaviour.ToString(),
                SavedValue = oac1Setting.ContactBehaviour.ToString(),
                Setting = ConfigurationDeviceSettingEnum.ContactBehaviourOac1Breaker1,
                IsEnable = !oac1Behaviour.IsContactBehaviourLatching,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config2);
            oac1Configuration.ContactBehaviour = config2;

            // The bounds used by the commands: with a 0.1 step between 0.1 and 5 seconds, one
            // decimal place, and at most three characters such as "4.5".
            var config3 = new ConfigurationDeviceSetting
            {
                ActualValue = oac1Setting.PulseDuration.ToString(),
                SavedValue = oac1Setting.PulseDuration.ToString(),
                Setting = ConfigurationDeviceSettingEnum.PulseDurationOac1Breaker1,
                Minimun = (decimal)0.1,
                Maximum = (decimal)5,
                Step = (decimal)0.1,
                MaxLenght = 3,
                DecimalNumber = 1,
                Unit = "s",
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config3);
            oac1Configuration.PulseDuration = config3;

            // Invoke runs the add synchronously on the UI thread, so the grouping is in
            // OacConfigurations before the next contact is built. The configs list is not yet
            // bound, so it is filled directly.
            Application.Current.Dispatcher.Invoke(() =>
            {
                OacConfigurations.Add(oac1Configuration);
            });

            var oac2Setting = oacSettings.First(setting => setting.OacType == OacEnum.Oac2);
            // From here oac1Behaviour holds the behaviour of OAC2's source. Each later block
            // reassigns it for its own contact before using it.
            oac1Behaviour = OacSignalSources.First(o => o.Alarm == oac2Setting.SignalSource);
            var oac2OptionList = new List<string>(shared);
            if (!oac1Behaviour.CanContactBehaviourBeLatching)
            {
                oac2OptionList.Remove(Latching);
            }

            defaultSignalValue = Application.Current.FindResource(SignalSourceKey(oac2Setting.SignalSource)).ToString();

            var oac2Configuration = new OacConfiguration
            {
                OacType = OacEnum.Oac2,
                ContactBehaviourOptions = oac2OptionList,
            };

            // Same source setting as for OAC1, keyed for the second contact.
            var config4 = new ConfigurationDeviceSetting
            {
                ActualValue = defaultSignalValue,
                SavedValue = defaultSignalValue,

                Setting = ConfigurationDeviceSettingEnum.SignalSourceOac2Breaker2,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config4);
            oac2Configuration.SignalSource = config4;

            var config5 = new ConfigurationDeviceSetting
            {
                ActualValue = oac2Setting.ContactBehaviour.ToString(),
                SavedValue = oac2Setting.ContactBehaviour.ToString(),
                Setting = ConfigurationDeviceSettingEnum.ContactBehaviourOac2Breaker2,
                IsEnable = !oac1Behaviour.IsContactBehaviourLatching,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config5);
            oac2Configuration.ContactBehaviour = config5;

            var config6 = new ConfigurationDeviceSetting
            {
                ActualValue = oac2Setting.PulseDuration.ToString(),
                SavedValue = oac2Setting.PulseDuration.ToString(),
                Setting = ConfigurationDeviceSettingEnum.PulseDurationOac2Breaker2,
                Minimun = (decimal)0.1,
                Maximum = (decimal)5,
                Step = (decimal)0.1,
                MaxLenght = 3,
                DecimalNumber = 1,
                Unit = "s",
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config6);
            oac2Configuration.PulseDuration = config6;

            Application.Current.Dispatcher.Invoke(() =>
            {
                OacConfigurations.Add(oac2Configuration);
            });

            // OAC3 follows the same steps, reusing defaultSignalValue and oac1Behaviour for its
            // own source.
            var oac3Setting = oacSettings.First(setting => setting.OacType == OacEnum.Oac3);
            oac1Behaviour = OacSignalSources.First(o => o.Alarm == oac3Setting.SignalSource);
            var oac3OptionList = new List<string>(shared);
            if (!oac1Behaviour.CanContactBehaviourBeLatching)
            {
                oac3OptionList.Remove(Latching);
            }
            defaultSignalValue = Application.Current.FindResource(SignalSourceKey(oac3Setting.SignalSource)).ToString();

            var oac3Configuration = new OacConfiguration
            {
                OacType = OacEnum.Oac3,
                ContactBehaviourOptions = oac3OptionList,
            };

            var config7 = new ConfigurationDeviceSetting
            {
                ActualValue = defaultSignalValue,
                SavedValue = defaultSignalValue,

                Setting = ConfigurationDeviceSettingEnum.SignalSourceOac3Breaker3,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config7);
            oac3Configuration.SignalSource = config7;

            var config8 = new ConfigurationDeviceSetting
            {
                ActualValue = oac3Setting.ContactBehaviour.ToString(),
                SavedValue = oac3Setting.ContactBehaviour.ToString(),
                Setting = ConfigurationDeviceSettingEnum.ContactBehaviourOac3Breaker3,
                IsEnable = !oac1Behaviour.IsContactBehaviourLatching,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config8);
            oac3Configuration.ContactBehaviour = config8;

            var config9 = new ConfigurationDeviceSetting
            {
                ActualValue = oac3Setting.PulseDuration.ToString(),
                SavedValue = oac3Setting.PulseDuration.ToString(),
                Setting = ConfigurationDeviceSettingEnum.PulseDurationOac3Breaker3,
                Minimun = (decimal)0.1,
                Maximum = (decimal)5,
                Step = (decimal)0.1,
                MaxLenght = 3,
                DecimalNumber = 1,
                Unit = "s",
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config9);
            oac3Configuration.PulseDuration = config9;

            Application.Current.Dispatcher.Invoke(() =>
            {
                OacConfigurations.Add(oac3Configuration);
            });

            // OAC4 follows the same steps, with its settings keyed as Oac4Breaker4.
            var oac4Setting = oacSettings.First(setting => setting.OacType == OacEnum.Oac4);
            oac1Behaviour = OacSignalSources.First(o => o.Alarm == oac4Setting.SignalSource);
            var oac4OptionList = new List<string>(shared);
            if (!oac1Behaviour.CanContactBehaviourBeLatching)
            {
                oac4OptionList.Remove(Latching);
            }
            defaultSignalValue = Application.Current.FindResource(SignalSourceKey(oac4Setting.SignalSource)).ToString();

            var oac4Configuration = new OacConfiguration
            {
                OacType = OacEnum.Oac4,
                ContactBehaviourOptions = oac4OptionList,
            };

            var config10 = new ConfigurationDeviceSetting
            {
                ActualValue = defaultSignalValue,
                SavedValue = defaultSignalValue,

                Setting = ConfigurationDeviceSettingEnum.SignalSourceOac4Breaker4,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config10);
            oac4Configuration.SignalSource = config10;

            var config11 = new ConfigurationDeviceSetting
            {
                ActualValue = oac4Setting.ContactBehaviour.ToString(),
                SavedValue = oac4Setting.ContactBehaviour.ToString(),
                Setting = ConfigurationDeviceSettingEnum.ContactBehaviourOac4Breaker4,
                IsEnable = !oac1Behaviour.IsContactBehaviourLatching,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config11);
            oac4Configuration.ContactBehaviour = config11;

            var config12 = new ConfigurationDeviceSetting
            {
                ActualValue = oac4Setting.PulseDuration.ToString(),
                SavedValue = oac4Setting.PulseDuration.ToString(),
                Setting = ConfigurationDeviceSettingEnum.PulseDurationOac4Breaker4,
                Minimun = (decimal)0.1,
                Maximum = (decimal)5,
                Step = (decimal)0.1,
                MaxLenght = 3,
                DecimalNumber = 1,
                Unit = "s",
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config12);
            oac4Configuration.PulseDuration = config12;

            Application.Current.Dispatcher.Invoke(() =>
            {
                OacConfigurations.Add(oac4Configuration);
            });

            // OAC5 is the last of the five groupings. After it, configs holds fifteen settings and
            // OacConfigurations holds five entries.
            var oac5Setting = oacSettings.First(setting => setting.OacType == OacEnum.Oac5);
            oac1Behaviour = OacSignalSources.First(o => o.Alarm == oac5Setting.SignalSource);
            var oac5OptionList = new List<string>(shared);
            if (!oac1Behaviour.CanContactBehaviourBeLatching)
            {
                oac5OptionList.Remove(Latching);
            }
            defaultSignalValue = Application.Current.FindResource(SignalSourceKey(oac5Setting.SignalSource)).ToString();

            var oac5Configuration = new OacConfiguration
            {
                OacType = OacEnum.Oac5,
                ContactBehaviourOptions = oac5OptionList,
            };

            var config13 = new ConfigurationDeviceSetting
            {
                ActualValue = defaultSignalValue,
                SavedValue = defaultSignalValue,

                Setting = ConfigurationDeviceSettingEnum.SignalSourceOac5Breaker5,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config13);
            oac5Configuration.SignalSource = config13;

            var config14 = new ConfigurationDeviceSetting
            {
                ActualValue = oac5Setting.ContactBehaviour.ToString(),
                SavedValue = oac5Setting.ContactBehaviour.ToString(),
                Setting = ConfigurationDeviceSettingEnum.ContactBehaviourOac5Breaker5,
                IsEnable = !oac1Behaviour.IsContactBehaviourLatching,
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config14);
            oac5Configuration.ContactBehaviour = config14;

            var config15 = new ConfigurationDeviceSetting
            {
                ActualValue = oac5Setting.PulseDuration.ToString(),
                SavedValue = oac5Setting.PulseDuration.ToString(),
                Setting = ConfigurationDeviceSettingEnum.PulseDurationOac5Breaker5,
                Minimun = (decimal)0.1,
                Maximum = (decimal)5,
                Step = (decimal)0.1,
                MaxLenght = 3,
                DecimalNumber = 1,
                Unit = "s",
                SettingType = SettingsConfigurationTypeEnum.Oac
            };

            configs.Add(config15);
            oac5Configuration.PulseDuration = config15;

            Application.Current.Dispatcher.Invoke(() =>
            {
                OacConfigurations.Add(oac5Configuration);
            });

            // The caller assigns this list to OacSettingsList, which Save later filters for edited
            // items.
            return configs;
        }

        /// <summary>
        /// Parses the pulse duration text, adds Step, and writes the result back with one decimal
        /// only if parsing succeeded and the sum is not above Maximum. For example, "4.9" gives
        /// 5.0, which is written; "5.0" gives 5.1, which is above 5, so the value is left
        /// unchanged. A parameter that is not an OacConfiguration makes the cast throw.
        /// </summary>
        private void IncreaseValueClick(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (OacConfigurations != null && OacConfigurations.Count > 0)
            {
                var selectedSetting = (OacConfiguration)obj;
                // Looks up the grouping by OacType instead of using the parameter directly, so the
                // step is applied to the setting held in the current OacConfigurations.
                var setting = OacConfigurations.FirstOrDefault(x => x.OacType == selectedSetting.OacType).PulseDuration;

                if (setting != null)
                {
                    bool tryParse;
                    // The sum is computed before tryParse is checked, but it is only used when
                    // parsing succeeded.
                    var actualNewValue = setting.ActualValue.TryConvertToDecimal(out tryParse) + setting.Step;
                    if (tryParse)
                    {
                        if (actualNewValue <= setting.Maximum)
                        {
                            setting.ActualValue = actualNewValue.ConvertToFractionalDigitValue(setting.DecimalNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors IncreaseValueClick with subtraction and a lower bound of Minimun. For example,
        /// "0.2" gives 0.1, which is written, while "0.1" gives 0.0, which is below 0.1, so the
        /// value is left unchanged.
        /// </summary>
        private void DecreaseValueClick(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (OacConfigurations != null && OacConfigurations.Count > 0)
            {
                var selectedSetting = (OacConfiguration)obj;
                var setting = OacConfigurations.FirstOrDefault(x => x.OacType == selectedSetting.OacType).PulseDuration;

                if (setting != null)
                {
                    bool tryParse;
                    var actualNewValue = setting.ActualValue.TryConvertToDecimal(out tryParse) - setting.Step;
                    if (tryParse)
                    {
                        if (actualNewValue >= setting.Minimun)
                        {
                            setting.ActualValue = actualNewValue.ConvertToFractionalDigitValue(setting.DecimalNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the PropertyChanged hooks in step with the list. Each added item is subscribed,
        /// and each removed item is unsubscribed. Unsubscribing with a new delegate instance works
        /// because delegates compare equal by target and method. Each item must implement
        /// INotifyPropertyChanged, or the foreach cast throws.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(ConfigurationDeviceSettingValueChanged);
                }
            }
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(ConfigurationDeviceSettingValueChanged);
                }
            }
        }

        /// <summary>
        /// Runs for any property change on any hooked setting. Only the five signal-source settings
        /// cause the contact options to be recalculated, but every change from a
        /// ConfigurationDeviceSetting reaches the callback at the end.
        /// </summary>
        private void ConfigurationDeviceSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            var deviceSettingChanged = sender as ConfigurationDeviceSetting;
            if (deviceSettingChanged == null)
            {
                return;
            }
            if (deviceSettingChanged.Setting == ConfigurationDeviceSettingEnum.SignalSourceOac1Breaker1
                || deviceSettingChanged.Setting == ConfigurationDeviceSettingEnum.SignalSourceOac2Breaker2
                || deviceSettingChanged.Setting == ConfigurationDeviceSettingEnum.SignalSourceOac3Breaker3
                || deviceSettingChanged.Setting == ConfigurationDeviceSettingEnum.SignalSourceOac4Breaker4
                || deviceSettingChanged.Setting == ConfigurationDeviceSettingEnum.SignalSourceOac5Breaker5)
            {

                // Finds the grouping whose SignalSource is this same setting object, tying the
                // change to one contact.
                var oacConfiguration = OacConfigurations.FirstOrDefault(o => o.SignalSource == deviceSettingChanged);

                if (oacConfiguration != null)
                {
                    // Maps the chosen display text back to a source by looking up each available
                    // source's text again. First throws if no available source has that text.
                    var selectedSource = OacSignalSources.First(o => Application.Current.FindResource(SignalSourceKey(o.Alarm)).ToString()
                    == oacConfiguration.SignalSource.ActualValue);

                    // For example, if a contact set to Latching switches to a source that cannot
                    // latch, Latching is removed and the behaviour becomes the first remaining
                    // option, Autoreset.
                    if (!selectedSource.CanContactBehaviourBeLatching)
                    {
                        oacConfiguration.ContactBehaviourOptions.Remove(Latching);
                        if (oacConfiguration.ContactBehaviour.ActualValue == Latching)
                        {
                            oacConfiguration.ContactBehaviour.ActualValue = oacConfiguration.ContactBehaviourOptions.First();
                        }
                    }
                    else if (!oacConfiguration.ContactBehaviourOptions.Contains(Latching))
                    {
                        // The option is appended at the end, so after a remove and re-add the
                        // order can be Autoreset, Pulse, Latching. First at the removal branch
                        // still picks Autoreset.
                        oacConfiguration.ContactBehaviourOptions.Add(Latching);
                    }

                    // The behaviour stays editable unless the new source forces latching. In that
                    // case it is disabled and set to Latching; otherwise the current value is
                    // kept. If these writes raise PropertyChanged, they come back into this
                    // handler as behaviour settings, which skip the block above and only invoke
                    // the callback.
                    oacConfiguration.ContactBehaviour.IsEnable = !selectedSource.IsContactBehaviourLatching;

                    if (selectedSource.IsContactBehaviourLatching)
                    {
                        oacConfiguration.ContactBehaviour.ActualValue = Latching;
                    }
                }
            }

            // Runs for every change that passed the type check, including ones outside the
            // signal-source block.
            _onConfigurationSettingChange.Invoke();
        }

        /// <summary>
        /// GroupAlarmSettingEnum gives most values several names and ToString may return any of
        /// them (5 reads as MaxValueFrequencyPosition). The signal source names are declared
        /// first, so the first name declared with the value is the resource key.
        /// </summary>
        private static string SignalSourceKey(GroupAlarmSettingEnum source) =>
            typeof(GroupAlarmSettingEnum).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (GroupAlarmSettingEnum)f.GetValue(null) == source).Name;

        #endregion methods

        #region event handling

        /// <summary>
        /// No work on wake or exit. State is rebuilt only through Initialize.
        /// </summary>
        public override void Awake() { }

        public override void OnExit()
        {
        }

        /// <summary>
        /// Collects each edited setting into a per-contact, per-kind list of key-value pairs, sends
        /// every non-empty list as its own request through _deviceHandler, then reinitializes from
        /// the device. Settings that were not edited produce no request.
        /// </summary>
        public void Save(IDeviceHandler deviceHandler)
        {
            // Pairs each available source with its display text, the same text stored in
            // signal-source settings, so a chosen text can be turned back into the source value.
            var options = OacSignalSources.Select(s =>
            {
                return new KeyValuePair<GroupAlarmSettingEnum, string>(
                    s.Alarm,Application.Current.FindResource(SignalSourceKey(s.Alarm)).ToString()
                 );
            }).ToList();

            // Three lists per contact: source, behaviour and pulse duration. An edited setting
            // fills its list with two entries, the contact index and the value.
            var oac1LatchingNoData = new List<KeyValuePair<string, object>>();
            var oac1AlarmBehaviourData = new List<KeyValuePair<string, object>>();
            var oac1PulseDurationData = new List<KeyValuePair<string, object>>();

            var oac2LatchingNoData = new List<KeyValuePair<string, object>>();
            var oac2AlarmBehaviourData = new List<KeyValuePair<string, object>>();
            var oac2PulseDurationData = new List<KeyValuePair<string, object>>();

            var oac3LatchingNoData = new List<KeyValuePair<string, object>>();
            var oac3AlarmBehaviourData = new List<KeyValuePair<string, object>>();
            var oac3PulseDurationData = new List<KeyValuePair<string, object>>();

            var oac4LatchingNoData = new List<KeyValuePair<string, object>>();
            var oac4AlarmBehaviourData = new List<KeyValuePair<string, object>>();
            var oac4PulseDurationData = new List<KeyValuePair<string, object>>();

            var oac5LatchingNoData = new List<KeyValuePair<string, object>>();
            var oac5AlarmBehaviourData = new List<KeyValuePair<string, object>>();
            var oac5PulseDurationData = new List<KeyValuePair<string, object>>();

            // Only settings flagged as edited are sent. The lists for the others stay empty, and
            // SendToBreaker skips them.
            foreach (var setting in OacSettingsList.Where(x => x.IsValueEdited))
            {
                // Normalizes the decimal separator in place before sending. This rewrites the
                // setting itself, which Initialize replaces afterwards anyway.
                setting.ActualValue = setting.ActualValue.ReplaceCurrentSeparatorWithCultureSeparator();
                switch (setting.Setting)
                {
                    case ConfigurationDeviceSettingEnum.SignalSourceOac1Breaker1:
                        // The contact index is zero-based: OAC1 is 0 and so on up to OAC5 as 4,
                        // matching the cases below.
                        oac1LatchingNoData.Add(new KeyValuePair<string, object>("Output contact index", (int)0));
                        // If the text matches no option, FirstOrDefault returns a default pair,
                        // and its Key casts to 0.
                        var signalOac11 = options.FirstOrDefault(s => s.Value == setting.ActualValue);
                        // The source goes to the device as the integer value of the enum, while
                        // behaviour and pulse duration are sent as their text.
                        oac1LatchingNoData.Add(new KeyValuePair<string, object>("Output Contact Source Setting", (int)signalOac11.Key));
                        break;
                    case ConfigurationDeviceSettingEnum.ContactBehaviourOac1Breaker1:
                        oac1AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output contact index", (int)0));
                        // Sent as the stored option text, for example "Pulse".
                        oac1AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output Contact Mode Setting", setting.ActualValue));
                        break;
                    case ConfigurationDeviceSettingEnum.PulseDurationOac1Breaker1:
                        oac1PulseDurationData.Add(new KeyValuePair<string, object>("Output contact index", (int)0));
                        // Sent as the separator-normalized text, for example "0.5" or "0,5"
                        // depending on the culture.
                        oac1PulseDurationData.Add(new KeyValuePair<string, object>("Output Contact Pulse Duration Setting", setting.ActualValue));
                        break;

                    // OAC2 uses index 1 with the same three keys.
                    case ConfigurationDeviceSettingEnum.SignalSourceOac2Breaker2:
                        oac2LatchingNoData.Add(new KeyValuePair<string, object>("Output contact index", (int)1));
                        var signalOac2 = options.FirstOrDefault(s => s.Value == setting.ActualValue);
                        oac2LatchingNoData.Add(new KeyValuePair<string, object>("Output Contact Source Setting",(int)signalOac2.Key));
                        break;
                    case ConfigurationDeviceSettingEnum.ContactBehaviourOac2Breaker2:
                        oac2AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output contact index", (int)1));
                        oac2AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output Contact Mode Setting", setting.ActualValue));
                        break;
                    case ConfigurationDeviceSettingEnum.PulseDurationOac2Breaker2:
                        oac2PulseDurationData.Add(new KeyValuePair<string, object>("Output contact index", (int)1));
                        oac2PulseDurationData.Add(new KeyValuePair<string, object>("Output Contact Pulse Duration Setting", setting.ActualValue));
                        break;

                    // OAC3 uses index 2.
                    case ConfigurationDeviceSettingEnum.SignalSourceOac3Breaker3:
                        oac3LatchingNoData.Add(new KeyValuePair<string, object>("Output contact index", (int)2));
                        var signalOac3 = options.FirstOrDefault(s => s.Value == setting.ActualValue);
                        oac3LatchingNoData.Add(new KeyValuePair<string, object>("Output Contact Source Setting",(int)signalOac3.Key));
                        break;
                    case ConfigurationDeviceSettingEnum.ContactBehaviourOac3Breaker3:
                        oac3AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output contact index", (int)2));
                        oac3AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output Contact Mode Setting", setting.ActualValue));
                        break;
                    case ConfigurationDeviceSettingEnum.PulseDurationOac3Breaker3:
                        oac3PulseDurationData.Add(new KeyValuePair<string, object>("Output contact index", (int)2));
                        oac3PulseDurationData.Add(new KeyValuePair<string, object>("Output Contact Pulse Duration Setting", setting.ActualValue));
                        break;

                    // OAC4 uses index 3.
                    case ConfigurationDeviceSettingEnum.SignalSourceOac4Breaker4:
                        oac4LatchingNoData.Add(new KeyValuePair<string, object>("Output contact index", (int)3));
                        var signalOac4 = options.FirstOrDefault(s => s.Value == setting.ActualValue);
                        oac4LatchingNoData.Add(new KeyValuePair<string, object>("Output Contact Source Setting",(int)signalOac4.Key));
                        break;
                    case ConfigurationDeviceSettingEnum.ContactBehaviourOac4Breaker4:
                        oac4AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output contact index", (int)3));
                        oac4AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output Contact Mode Setting", setting.ActualValue));
                        break;
                    case ConfigurationDeviceSettingEnum.PulseDurationOac4Breaker4:
                        oac4PulseDurationData.Add(new KeyValuePair<string, object>("Output contact index", (int)3));
                        oac4PulseDurationData.Add(new KeyValuePair<string, object>("Output Contact Pulse Duration Setting", setting.ActualValue));
                        break;

                    // OAC5 uses index 4.
                    case ConfigurationDeviceSettingEnum.SignalSourceOac5Breaker5:
                        oac5LatchingNoData.Add(new KeyValuePair<string, object>("Output contact index", (int)4));
                        var signalOac5 = options.FirstOrDefault(s => s.Value == setting.ActualValue);
                        oac5LatchingNoData.Add(new KeyValuePair<string, object>("Output Contact Source Setting",(int)signalOac5.Key));
                        break;
                    case ConfigurationDeviceSettingEnum.ContactBehaviourOac5Breaker5:
                        oac5AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output contact index", (int)4));
                        oac5AlarmBehaviourData.Add(new KeyValuePair<string, object>("Output Contact Mode Setting", setting.ActualValue));
                        break;
                    case ConfigurationDeviceSettingEnum.PulseDurationOac5Breaker5:
                        oac5PulseDurationData.Add(new KeyValuePair<string, object>("Output contact index", (int)4));
                        oac5PulseDurationData.Add(new KeyValuePair<string, object>("Output Contact Pulse Duration Setting", setting.ActualValue));
                        break;
                }
            }

            // Requests go out in contact order, each as source, then behaviour, then pulse
            // duration. For example, editing only OAC2's pulse duration produces a single call
            // with index 1.
            SendToBreaker(oac1LatchingNoData);
            SendToBreaker(oac1AlarmBehaviourData);
            SendToBreaker(oac1PulseDurationData);

            SendToBreaker(oac2LatchingNoData);
            SendToBreaker(oac2AlarmBehaviourData);
            SendToBreaker(oac2PulseDurationData);

            SendToBreaker(oac3LatchingNoData);
            SendToBreaker(oac3AlarmBehaviourData);
            SendToBreaker(oac3PulseDurationData);

            SendToBreaker(oac4LatchingNoData);
            SendToBreaker(oac4AlarmBehaviourData);
            SendToBreaker(oac4PulseDurationData);

            SendToBreaker(oac5LatchingNoData);
            SendToBreaker(oac5AlarmBehaviourData);
            SendToBreaker(oac5PulseDurationData);
                
            // Rebuilds the lists and groupings from a fresh device read, so the view shows what
            // the device now reports and the old settings are replaced.
            Initialize();
        }

        /// <summary>
        /// Sends the whole list in one call, so a contact index and its value always arrive
        /// together. An empty list means the setting was not edited, and no request is made.
        /// </summary>
        private void SendToBreaker(List<KeyValuePair<string, object>> dataToSet)

        {
            if (dataToSet.Any())
            {
                _deviceHandler.SetDataForProtectionSettings(dataToSet);
            }
        }
        #endregion event handling
    }
}
