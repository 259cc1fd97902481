/*
 * Confirmation popup for switching a ZSI on/off setting. DeviceSetting is the row being changed
 * and must be set before either command runs. Cancel sets the row's selected value to the opposite
 * of its ActualValue and closes the popup. Save replaces the popup with a confirmation view for
 * five seconds and sends ActualValue to the device handler as a ground or short selectivity
 * setting.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using static System.Globalization.CultureInfo;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ZsiSettingConfirmationViewModel : BaseViewModel
    {
        #region Private Fields
        private ICommand _saveSettingCommand;
        private ICommand _cancelChangeCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        readonly IDeviceHandler _deviceHandler;
        private DeviceSetting _deviceSetting;
        #endregion

        #region Public Properties
        public ICommand SaveSettingCommand
        {
            get
            {
                return _saveSettingCommand;
            }
            set
            {
                _saveSettingCommand = value;
                OnPropertyChanged(nameof(SaveSettingCommand));
            }
        }

        /// <summary>
        /// Only ZsiG reads as GF. Every other setting, and a missing DeviceSetting, reads as STD.
        /// </summary>
        public string SettingType => DeviceSetting?.Setting == DeviceSettingEnum.ZsiG ? "GF" : "STD";
        public string SettingValue => DeviceSetting?.ActualValue;

        public DeviceSetting DeviceSetting
        {
            get => _deviceSetting;
            set
            {
                // Assigning a new row also refreshes SettingType and SettingValue, which are
                // derived from it.
                _deviceSetting = value;
                OnPropertyChanged(nameof(DeviceSetting));
                OnPropertyChanged(nameof(SettingType));
                OnPropertyChanged(nameof(SettingValue));
            }
        }

        public ICommand CancelChangeCommand
        {
            get
            {
                return _cancelChangeCommand;
            }
            set
            {
                _cancelChangeCommand = value;
                OnPropertyChanged(nameof(CancelChangeCommand));
            }
        }
        public override string Name
        {
            get
            {
                return "ZsiSettingConfirmationViewModel";
            }
        }
        public override string Title
        {
            get
            {
                return "ZsiSettingConfirmationViewModel";
            }
        }
        #endregion

        public ZsiSettingConfirmationViewModel()
        {
            CancelChangeCommand = new RelayCommand(x => CancelChangeClick());
            SaveSettingCommand = new RelayCommand(x => SaveSettingClick());
            var servicesProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = servicesProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = servicesProvider.GetRequiredService<IDeviceHandler>();
        }

        public override void Initialize()
        {
        }

        private void CancelChangeClick()
        {
            // The comparison ignores case: an ActualValue of "off" or "OFF" selects ON, and
            // anything else, including null, selects OFF.
            DeviceSetting.SetSelectedOnOffValue(string.Compare(DeviceSetting.ActualValue, "OFF", true, CurrentCulture) == 0 ? "ON" : "OFF");
            _mainWindowViewModel.ChangePopUpVisibility(false);
        }

        private void SaveSettingClick()
        {
            // The DispatcherTimer ticks on this thread's dispatcher, so the popup cannot be hidden
            // while this method is still running.
            var timer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 5)
            };
            timer.Tick += (sender, e) =>
            {
                // The timer stops in its own first tick, so the popup is hidden only once.
                timer.Stop();
                _mainWindowViewModel.ChangePopUpVisibility(false);
            };

            // The confirmation view is shown before the device call, so it appears even if that
            // call throws.
            _mainWindowViewModel.ChangePopUp(new SettingProtectionChangedViewModel(), true, true);
            timer.Start();
            
            // Any setting that is not the ground ZSI row (ZsiG), including a null DeviceSetting, goes to the short-time
            // call, and that call then dereferences DeviceSetting.
            if (DeviceSetting?.Setting == DeviceSettingEnum.ZsiG)
            {
                _deviceHandler.SetLogicalSelectivityGround(DeviceSetting.ActualValue);
            }
            else
            {
                _deviceHandler.SetLogicalSelectivityShort(DeviceSetting.ActualValue);
            }
        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
