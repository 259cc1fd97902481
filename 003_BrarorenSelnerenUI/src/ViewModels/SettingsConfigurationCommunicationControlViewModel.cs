/*
 * Holds the breaker's communication settings as two editable lists: Bluetooth (status, enable,
 * timeout on/off and a timeout in minutes) and remote access (external writing authorization).
 * Initialize rebuilds both lists from the current product, with each item's actual and saved
 * values taken from the same product field. Every item added gets a PropertyChanged subscription
 * that calls the owner's callback, so any edit is reported upward. The increase and decrease
 * commands step numeric Bluetooth items within their bounds. Save turns edited items into
 * key/value pairs, writes each non-empty group to the device and then rebuilds the lists.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsConfigurationCommunicationControlViewModel : BaseViewModel
    {
        /// <summary>
        /// Product snapshot taken in Initialize; the source for both ActualValue and SavedValue of
        /// every item.
        /// </summary>
        private ProductDto connectedDevice;
        private readonly IDeviceHandler _deviceHandler;

        private ObservableCollection<ConfigurationDeviceSetting> _bluetoothlSettingList;
        private ObservableCollection<ConfigurationDeviceSetting> _remoteAccesslSettingList;

        /// <summary>
        /// Two choices, with "OFF" first and "ON" second; Save maps only an exact "ON" to 1.
        /// </summary>
        private List<string> _onOffOptions;
        /// <summary>
        /// Owner callback supplied at construction and invoked on any property change of any list
        /// item.
        /// </summary>
        private readonly Action _onConfigurationSettingChange;

        public ObservableCollection<ConfigurationDeviceSetting> BluetoothlSettingList
        {
            get => _bluetoothlSettingList;
            set
            {
                _bluetoothlSettingList = value;
                OnPropertyChanged(nameof(BluetoothlSettingList));
            }
        }

        public ObservableCollection<ConfigurationDeviceSetting> RemoteAccesslSettingList
        {
            get => _remoteAccesslSettingList;
            set
            {
                _remoteAccesslSettingList = value;
                OnPropertyChanged(nameof(RemoteAccesslSettingList));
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

        /// <summary>
        /// Both step commands expect the ConfigurationDeviceSetting being edited as their
        /// parameter.
        /// </summary>
        public ICommand IncreaseValueCommand { get; set; }

        public ICommand DecreaseValueCommand { get; set; }


        public override string Name
        {
            get
            {
                return "SettingsConfigurationCommunicationControlViewModel";
            }
        }

        public override string Title
        {
            get
            {
                return "SettingsConfigurationCommunicationControlViewModel";
            }
        }

        public SettingsConfigurationCommunicationControlViewModel(Action onConfigurationSettingChange)
        {
            OnOffOptions = new List<string> { "OFF", "ON" };
            IServiceProvider serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            IncreaseValueCommand = new RelayCommand(IncreaseValueClick);
            DecreaseValueCommand = new RelayCommand(DecreaseValueClick);
            _onConfigurationSettingChange = onConfigurationSettingChange;
        }

        public override void Awake() { }

        public override void Initialize()
        {
            connectedDevice = ConstantsProperties.GetProduct();

            // Each list is replaced by freshly built items, so unsaved edits are discarded; each
            // replacement raises a change notification for the bound view.
            BluetoothlSettingList = new ObservableCollection<ConfigurationDeviceSetting>();
            var tempBluetoothlSettingList = InitBluetoothDefaultValues() ??
                             new ObservableCollection<ConfigurationDeviceSetting>();
            BluetoothlSettingList = tempBluetoothlSettingList;


            RemoteAccesslSettingList = new ObservableCollection<ConfigurationDeviceSetting>();
            var tempRemoteAccesslSettingList = InitRemoteAccessDefaultValues() ??
                             new ObservableCollection<ConfigurationDeviceSetting>();
            RemoteAccesslSettingList = tempRemoteAccesslSettingList;
        }

        public override void OnExit()
        {

        }
        private ObservableCollection<ConfigurationDeviceSetting> InitBluetoothDefaultValues()
        {
            ObservableCollection<ConfigurationDeviceSetting> defaultList = new ObservableCollection<ConfigurationDeviceSetting>();
            // The handler is attached before any Add so that each added item arrives through
            // NewItems and gets its PropertyChanged subscription.
            defaultList.CollectionChanged += ConfigurationItemsCollectionChanged;
            // The BluetoothEnable item carries the product's BluetoothStatus value and the
            // BluetoothActive item its BluetoothEnable value; Save writes them back under the
            // matching "Bluetooth status" and "Bluetooth Enable" keys.
            defaultList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.BluetoothEnable,
                SettingType = SettingsConfigurationTypeEnum.Communication,
                ActualValue = connectedDevice.BluetoothStatus,
                SavedValue = connectedDevice.BluetoothStatus

            });

            defaultList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.BluetoothActive,
                SettingType = SettingsConfigurationTypeEnum.Communication,
                ActualValue = connectedDevice.BluetoothEnable,
                SavedValue = connectedDevice.BluetoothEnable

            });

            defaultList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.BLETimeoutActiv,
                SettingType = SettingsConfigurationTypeEnum.Communication,
                ActualValue = connectedDevice.BLETimeoutEnable ,
                SavedValue = connectedDevice.BLETimeoutEnable

            });
            // The only numeric item: one-minute steps bounded to 5..30, with at most 2 digits of
            // input.
            defaultList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.BLETimeout,
                SettingType = SettingsConfigurationTypeEnum.Communication,
                ActualValue = connectedDevice.BLETimeoutDelay,
                SavedValue = connectedDevice.BLETimeoutDelay,
                Unit = " min",
                Step = 1,
                Minimun = 5,
                Maximum = 30,
                MaxLenght = 2,
                IsEnable = true
            });

            return defaultList;
        }
        /// <summary>
        /// Remote access has a single item; Save sends it as a separate write.
        /// </summary>
        private ObservableCollection<ConfigurationDeviceSetting> InitRemoteAccessDefaultValues()
        {
            ObservableCollection<ConfigurationDeviceSetting> defaultList = new ObservableCollection<ConfigurationDeviceSetting>();
            defaultList.CollectionChanged += ConfigurationItemsCollectionChanged;
            defaultList.Add(new ConfigurationDeviceSetting
            {
                Setting = ConfigurationDeviceSettingEnum.ExternalWritingAuthorization,
                SettingType = SettingsConfigurationTypeEnum.Communication,
                ActualValue = connectedDevice.ExternalWritingAuthorization,
                SavedValue = connectedDevice.ExternalWritingAuthorization

            });



            return defaultList;
        }

        /// <summary>
        /// Finds the item in the Bluetooth list with the same type and setting as the parameter, so
        /// remote access items are never stepped. The value is parsed as decimal, the step is
        /// added, and the result is kept only if parsing succeeded and it does not exceed Maximum.
        /// With step 1 and max 30, 29 becomes 30, while 30 stays 30 because 31 is rejected.
        /// </summary>
        private void IncreaseValueClick(object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (BluetoothlSettingList != null && BluetoothlSettingList.Count > 0)
            {
                var selectedSetting = (ConfigurationDeviceSetting)obj;

                var configurationItem = BluetoothlSettingList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);
                if (configurationItem != null)
                {
                    // The new value is computed even when parsing fails, but it is applied only
                    // when success is true.
                    var convertValue = Utils.TryConvertToDecimal(configurationItem.ActualValue, out var success);
                    var newValue = convertValue + configurationItem.Step;

                    if (success && newValue <= configurationItem.Maximum)
                    {
                        // Reformatted with the item's DecimalNumber before being stored back as
                        // ActualValue, which raises the change callback.
                        configurationItem.ActualValue = Utils.ConvertToFractionalDigitValue(newValue, configurationItem.DecimalNumber);
                    }
                }
            }

        }

        /// <summary>
        /// Mirror of IncreaseValueClick: subtracts Step and rejects results below Minimun, so with
        /// min 5 a value of 5 stays 5.
        /// </summary>
        private void DecreaseValueClick(object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (BluetoothlSettingList != null && BluetoothlSettingList.Count > 0)
            {
                var selectedSetting = (ConfigurationDeviceSetting)obj;

                var configurationItem = BluetoothlSettingList.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);
                if (configurationItem != null)
                {
                    var convertValue = Utils.TryConvertToDecimal(configurationItem.ActualValue, out var success);
                    var newValue = convertValue - configurationItem.Step;
                    if (success && newValue >= configurationItem.Minimun)
                    {
                        configurationItem.ActualValue = Utils.ConvertToFractionalDigitValue(newValue, configurationItem.DecimalNumber);
                    }
                }
            }

        }

        /// <summary>
        /// Keeps the PropertyChanged subscriptions in step with items added to or removed from
        /// either collection.
        /// </summary>
        private void ConfigurationItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged newItem in e.NewItems)
                {
                    newItem.PropertyChanged += ConfigurationSettingValueChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= ConfigurationSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Fires the owner callback for any property name on an item, not only value changes;
        /// senders that are not settings are ignored.
        /// </summary>
        private void ConfigurationSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is ConfigurationDeviceSetting settingValue))
            {
                return;
            }
            _onConfigurationSettingChange.Invoke();
        }
        /// <summary>
        /// Only items whose IsValueEdited is true are written. On/off items become 1 for an exact
        /// "ON" and 0 for anything else. BluetoothEnable and BLETimeout send ActualValue as stored.
        /// The Bluetooth and remote access pairs are sent as two separate writes, and then
        /// Initialize rebuilds both lists from the product.
        /// </summary>
        public void Save(IDeviceHandler deviceHandler)
        {
            var dataToSet = new List<KeyValuePair<string, object>>();
            var dataToSetRemoteACess = new List<KeyValuePair<string, object>>();

            foreach (var configurationItem in BluetoothlSettingList.Where(x => x.IsValueEdited))
            {

                switch (configurationItem.Setting)
                {
                    case ConfigurationDeviceSettingEnum.BluetoothEnable:
                    {
                        dataToSet.Add(new KeyValuePair<string, object>(
                            "Bluetooth status",
                            (object) configurationItem.ActualValue));

                        break;

                    }
                    case ConfigurationDeviceSettingEnum.BluetoothActive:
                    {
                        dataToSet.Add(new KeyValuePair<string, object>(
                            "Bluetooth Enable",
                            (object) (configurationItem.ActualValue == "ON" ? 1 : 0)));
                        break;
                    }

                    case ConfigurationDeviceSettingEnum.BLETimeout:
                    {
                        dataToSet.Add(new KeyValuePair<string, object>(
                            "BLE Timeout Delay",
                            (object) configurationItem.ActualValue));
                        break;
                    }

                    case ConfigurationDeviceSettingEnum.BLETimeoutActiv:
                    {
                        dataToSet.Add(new KeyValuePair<string, object>(
                            "BLE Timeout Enable",
                            (object)(configurationItem.ActualValue == "ON" ? 1 : 0)));
                        break;
                        }
                }
            }
            foreach (var configurationItem in RemoteAccesslSettingList.Where(x => x.IsValueEdited))
            {
                // ExternalWritingAuthorization is the only remote access setting mapped to a key;
                // any other edited item would be skipped.
                if (configurationItem.Setting == ConfigurationDeviceSettingEnum.ExternalWritingAuthorization)
                {
                    dataToSetRemoteACess.Add(new KeyValuePair<string, object>(
                        "External Writing Authorization",
                        (object)(configurationItem.ActualValue == "ON" ? 1 : 0)));
                }
            }
            SendToBreaker(dataToSet);
            SendToBreaker(dataToSetRemoteACess);
            // Rebuilding reloads items from the product, so the lists show whatever GetProduct
            // holds after the writes.
            Initialize();

        }

        /// <summary>
        /// An empty list causes no device call, so saving with no edits sends nothing.
        /// </summary>
        private void SendToBreaker(List<KeyValuePair<string, object>> dataToSet)
        {
            if (dataToSet.Any())
            {
                _deviceHandler.SetDataForProtectionSettings(dataToSet);
            }
        }
    }
}
