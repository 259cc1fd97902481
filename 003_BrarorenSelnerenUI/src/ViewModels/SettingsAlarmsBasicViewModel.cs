/*
 * Shows a basic device's pre-trip alarm settings and autotest protection. Initialize asks the
 * device handler to read alarm data, then copies the product's values into display strings, adding
 * unit suffixes to the threshold and time delay. Assigning AutotestProtection a value different
 * from the product's opens a change-confirmation popup. Because of this, _device must be loaded
 * before AutotestProtection is set.
 */
using System;
using System.Collections.Generic;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsAlarmsBasicViewModel : AlarmBaseViewModel
    {
        /// <summary>
        /// The suffixes keep their leading space; for example, a threshold of 90 is displayed as
        /// "90 %Ir".
        /// </summary>
        private const string ConstantIrUnit = " %Ir";
        private const string ConstantTrUnit = " %Tr";
        private const string ConstantAlarm = "Alarm";
        private const string ConstantTrip = "Trip";

        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private readonly MainWindowViewModel _mainWindowViewModel;

        private ProductDto _device;
        private string _preTripAlarmEnable;
        private string _preTripAlarmPickupThreshold;
        private string _preTripAlarmPickupTimedelay;
        private string _autotestProtection;
        private bool _isDeviceConnected;
        private List<string> _onOffOptions;

        /// <summary>
        /// The popup check runs before PropertyChanged and is skipped for null. A non-null value
        /// assigned before Initialize has set _device throws NullReferenceException inside
        /// ChangeAutotestProtectionValue.
        /// </summary>
        public string AutotestProtection
        {
            get => _autotestProtection;
            set
            {
                _autotestProtection = value;
                if (_autotestProtection != null)
                {
                    ChangeAutotestProtectionValue();
                }
                OnPropertyChanged(nameof(AutotestProtection));
            }
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                _isDeviceConnected = value;
                OnPropertyChanged(nameof(IsDeviceConnected));
                OnPropertyChanged(nameof(IsDeviceNotConnected));
            }
        }

        /// <summary>
        /// Read-only inverse of IsDeviceConnected; that setter raises change notifications for both
        /// names.
        /// </summary>
        public bool IsDeviceNotConnected
        {
            get => !IsDeviceConnected;
        }
        public override string Name => "SettingsAlarmsBasicViewModel";

        public List<string> OnOffOptions
        {
            get => _onOffOptions;
            set
            {
                _onOffOptions = value;
                OnPropertyChanged(nameof(OnOffOptions));
            }
        }

        public string PreTripAlarmEnable
        {
            get => _preTripAlarmEnable;
            set
            {
                _preTripAlarmEnable = value;
                OnPropertyChanged(nameof(PreTripAlarmEnable));
            }
        }

        public string PreTripAlarmPickupThreshold
        {
            get => _preTripAlarmPickupThreshold;
            set
            {
                _preTripAlarmPickupThreshold = value;
                OnPropertyChanged(nameof(PreTripAlarmPickupThreshold));
            }
        }

        public string PreTripAlarmPickupTimedelay
        {
            get => _preTripAlarmPickupTimedelay;
            set
            {
                _preTripAlarmPickupTimedelay = value;
                OnPropertyChanged(nameof(PreTripAlarmPickupTimedelay));
            }
        }

        public override string Title => "SettingsAlarmsBasicViewModel";

        public SettingsAlarmsBasicViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            // A fixed two-item list, "Alarm" then "Trip", built once in the constructor.
            OnOffOptions = new List<string> { ConstantAlarm, ConstantTrip };
        }

        public override void Awake()
        {
            return;
        }

        public override void Initialize()
        {
            // The device read is requested before GetProduct is read, so the values copied below
            // are taken after that read.
            _deviceHandler.ReadAllDataForSettingsAlarms();
            _device = ConstantsProperties.GetProduct();
            PreTripAlarmEnable = _device.PreTripAlarmEnable;
            // String concatenation treats null as empty, so a null threshold is shown as " %Ir".
            PreTripAlarmPickupThreshold = _device.PreTripAlarmPickupThreshold + ConstantIrUnit;
            PreTripAlarmPickupTimedelay = _device.PreTripAlarmPickupTimedelay + ConstantTrUnit;
            // Assigned last, after _device is set. Since the value equals the product's own, the
            // setter's check finds no difference and no popup opens during Initialize.
            AutotestProtection = _device.AutotestProtection;
        }

        public override void OnExit()
        {
            return;
        }

        public override void ReloadData()
        {
            return;
        }

        public override void ResetValues()
        {
            return;
        }

        /// <summary>
        /// Shows the autotest protection change pop-up when the AutotestProtection value differs from the device's value.
        /// </summary>
        public void ChangeAutotestProtectionValue()
        {
            // String equality compares by value, and null equals null. Any differing value,
            // including a change to or from null, swaps in the confirmation popup and then changes
            // popup visibility.
            if (AutotestProtection != _device.AutotestProtection)
            {
                _mainWindowViewModel.ChangePopUp(new ChangeAutotestProtectionValueViewModel(),
                    true, true);

                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }
    }
}
