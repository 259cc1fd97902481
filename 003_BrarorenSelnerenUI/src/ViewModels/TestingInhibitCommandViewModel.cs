/*
 * Backs the inhibit-command screen: it shows whether the device's inhibit is enabled, whether the
 * user may change it, and which protections it affects. Initialize refreshes the shared product's
 * inhibit enable and status from IDeviceHandler, then sets the toggle. Setting the toggle always
 * runs SaveInhibitSettings, which writes "Inhibit Status" to the device only when it differs from
 * what the device reports and then re-reads every per-protection inhibitable flag. Each *Status
 * property is its *On flag combined with the toggle. The ProductDto from
 * ConstantsProperties.GetProduct is shared state and has its InhibitEnable and InhibitStatus
 * overwritten here.
 */
using Braroren.Selneren.UI.DTOs;
using System;
using System.Collections.Generic;
using Braroren.Selneren.UI.Providers;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Bll.Implementations;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TestingInhibitCommandViewModel : BaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Captured once in the constructor, so later updates go to the product object that was
        /// current at construction.
        /// </summary>
        private readonly ProductDto _connectedDevice;
        private bool _isInhibitSettingOn;
        private bool _isInhibitAuthorized;

        /// <summary>
        /// Whether each protection can be inhibited, as reported by the device in ReloadSettings.
        /// </summary>
        private bool _isUnderVoltageOn;
        private bool _isOverVoltageOn;
        private bool _isUnderfrequencyOn;
        private bool _isOverfrequencyOn;
        private bool _isIunbalanceOn;
        private bool _isUunbalanceyOn;
        private bool _isReversePowerOn;

        /// <summary>
        /// Derived values: true only when the matching protection can be inhibited and the inhibit
        /// toggle is on.
        /// </summary>
        private bool _isUnderVoltageStatus;
        private bool _isOverVoltageStatus;
        private bool _isUnderfrequencyStatus;
        private bool _isOverfrequencyStatus;
        private bool _isIunbalanceStatus;
        private bool _isUunbalanceyStatus;
        private bool _isReversePowerStatus;
       

        public ICommand NavigateBack { get; set; }

        #region Properties


        /// <summary>
        /// Every assignment, including the one in Initialize and one that repeats the current
        /// value, calls SaveInhibitSettings. That call re-reads the device, so setting this
        /// property costs device reads even when nothing is written.
        /// </summary>
        public bool IsInhibitSettingOn
        {
            get { return _isInhibitSettingOn; }
            set
            {
                _isInhibitSettingOn = value;
                OnPropertyChanged("IsInhibitSettingOn");
                SaveInhibitSettings();
            }
        }

        /// <summary>
        /// Also notifies IsInhibitNotAuthorized, which is computed from the same field and has no
        /// setter of its own.
        /// </summary>
        public bool IsInhibitAuthorized
        {
            get { return _isInhibitAuthorized; }
            set
            {
                _isInhibitAuthorized = value;
                OnPropertyChanged("IsInhibitAuthorized");
                OnPropertyChanged("IsInhibitNotAuthorized");
            }
        }


        public bool IsInhibitNotAuthorized
        {
            get { return !_isInhibitAuthorized; }
        }

        public bool IsUnderVoltageOn
        {
            get { return _isUnderVoltageOn; }
            set
            {
                _isUnderVoltageOn = value;
                OnPropertyChanged("IsUnderVoltageOn");
            }
        }

        public bool IsOverVoltageOn
        {
            get { return _isOverVoltageOn; }
            set
            {
                _isOverVoltageOn = value;
                OnPropertyChanged("IsOverVoltageOn");
            }
        }

        public bool IsUnderfrequencyOn
        {
            get { return _isUnderfrequencyOn; }
            set
            {
                _isUnderfrequencyOn = value;
                OnPropertyChanged("IsUnderfrequencyOn");
            }
        }

        public bool IsOverfrequencyOn
        {
            get { return _isOverfrequencyOn; }
            set
            {
                _isOverfrequencyOn = value;
                OnPropertyChanged("IsOverfrequencyOn");
            }
        }

        public bool IsIunbalanceOn
        {
            get { return _isIunbalanceOn; }
            set
            {
                _isIunbalanceOn = value;
                OnPropertyChanged("IsIunbalanceOn");
            }
        }

        public bool IsUunbalanceyOn
        {
            get { return _isUunbalanceyOn; }
            set
            {
                _isUunbalanceyOn = value;
                OnPropertyChanged("IsUunbalanceyOn");
            }
        }

        public bool IsReversePowerOn
        {
            get { return _isReversePowerOn; }
            set
            {
                _isReversePowerOn = value;
                OnPropertyChanged("IsReversePowerOn");
            }
        }

        public bool IsUnderVoltageStatus
        {
            get { return _isUnderVoltageStatus; }
            set
            {
                _isUnderVoltageStatus = value;
                OnPropertyChanged("IsUnderVoltageStatus");
            }
        }

        public bool IsOverVoltageStatus
        {
            get { return _isOverVoltageStatus; }
            set
            {
                _isOverVoltageStatus = value;
                OnPropertyChanged("IsOverVoltageStatus");
            }
        }

        public bool IsUnderfrequencyStatus
        {
            get { return _isUnderfrequencyStatus; }
            set
            {
                _isUnderfrequencyStatus = value;
                OnPropertyChanged("IsUnderfrequencyStatus");
            }
        }

        public bool IsOverfrequencyStatus
        {
            get { return _isOverfrequencyStatus; }
            set
            {
                _isOverfrequencyStatus = value;
                OnPropertyChanged("IsOverfrequencyStatus");
            }
        }

        public bool IsIunbalanceStatus
        {
            get { return _isIunbalanceStatus; }
            set
            {
                _isIunbalanceStatus = value;
                OnPropertyChanged("IsIunbalanceStatus");
            }
        }

        public bool IsUunbalanceyStatus
        {
            get { return _isUunbalanceyStatus; }
            set
            {
                _isUunbalanceyStatus = value;
                OnPropertyChanged("IsUunbalanceyStatus");
            }
        }

        public bool IsReversePowerStatus
        {
            get { return _isReversePowerStatus; }
            set
            {
                _isReversePowerStatus = value;
                OnPropertyChanged("IsReversePowerStatus");
            }
        }

        #endregion

        public override string Name { get; }
        public override string Title { get; }

        /// <summary>
        /// The device handler is resolved from the static service provider, and GetRequiredService
        /// throws if none is registered.
        /// </summary>
        public TestingInhibitCommandViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _connectedDevice = Common.Constants.ConstantsProperties.GetProduct();
            NavigateBack = new RelayCommand(OnNavigateBack);
        }

        /// <summary>
        /// Order matters: the product's enable flag is refreshed first so the toggle is set to the
        /// device's value. The resulting save normally finds nothing to write and only reloads,
        /// which fills the per-protection rows on first display.
        /// </summary>
        public override void Initialize()
        {
            _connectedDevice.InhibitEnable = _deviceHandler.IsInhibitEnable();
            _connectedDevice.InhibitStatus = _deviceHandler.IsInhibitStatus();
            IsInhibitSettingOn = _connectedDevice.InhibitEnable;
            IsInhibitAuthorized = _deviceHandler.IsInhibitAuthorized();
        }

        public override void Awake()
        {
          
        }

        public override void OnExit()
        {

        }

        #region Methods


        /// <summary>
        /// Reads the device's current enable before writing, so an unchanged toggle causes no
        /// write. For example, if the device reports false and the toggle is true, 1 is sent under
        /// "Inhibit Status". The reload runs in both cases.
        /// </summary>
        private void SaveInhibitSettings()
        {
            var inhibitStatus = _deviceHandler.IsInhibitEnable();

            if (inhibitStatus != IsInhibitSettingOn)
            {
                var protectionSettings = new List<KeyValuePair<string, object>>();

                protectionSettings.Add(new KeyValuePair<string, object>("Inhibit Status", IsInhibitSettingOn ? 1 : 0));
                _deviceHandler.SetDataForProtectionSettings(protectionSettings);
            }

            ReloadSettings();
        }

        /// <summary>
        /// The device type is read before the inhibit and inhibitable values. The statuses combine
        /// each flag with the view's toggle rather than with the InhibitEnable just re-read. For
        /// example, UV inhibitable true with the toggle off gives IsUnderVoltageStatus false.
        /// </summary>
        private void ReloadSettings()
        {
            _deviceHandler.ReadDeviceType();
            _connectedDevice.InhibitEnable = _deviceHandler.IsInhibitEnable();
            _connectedDevice.InhibitStatus = _deviceHandler.IsInhibitStatus();

            IsUnderVoltageOn = _deviceHandler.IsUVInhibitable();
            IsOverVoltageOn = _deviceHandler.IsOVInhibitable();
            IsUnderfrequencyOn = _deviceHandler.IsUFInhibitable();
            IsOverfrequencyOn = _deviceHandler.IsOFInhibitable();
            IsIunbalanceOn = _deviceHandler.IsINBAInhibitable();
            IsUunbalanceyOn = _deviceHandler.IsUNBAInhibitable();
            IsReversePowerOn = _deviceHandler.IsRpInhibitable();

            IsUnderVoltageStatus = (IsUnderVoltageOn && IsInhibitSettingOn);
            IsOverVoltageStatus = (IsOverVoltageOn && IsInhibitSettingOn);
            IsUnderfrequencyStatus = (IsUnderfrequencyOn && IsInhibitSettingOn);
            IsOverfrequencyStatus = (IsOverfrequencyOn && IsInhibitSettingOn);
            IsIunbalanceStatus = (IsIunbalanceOn && IsInhibitSettingOn);
            IsUunbalanceyStatus = (IsUunbalanceyOn && IsInhibitSettingOn);
            IsReversePowerStatus = (IsReversePowerOn && IsInhibitSettingOn);
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when no navigation handler is attached.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            NavigateEvent?.Invoke("CommandsStartingPage");
        }
        #endregion
    }
}
