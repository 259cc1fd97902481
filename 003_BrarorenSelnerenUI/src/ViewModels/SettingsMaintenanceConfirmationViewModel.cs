/*
 * Backs the confirmation pop-up for resetting the maintenance pre-alarm, tied to the settings
 * maintenance page that created it. Cancel and the close cross both hide the pop-up. Confirming
 * shows a reset pop-up and sends the page's chosen year interval, in seconds, and its
 * operation-cycle count to the device. When the product's last maintenance value parses as a
 * number, it also saves that value with the product's maintenance type. Three seconds later a
 * timer hides the pop-up and tells the page the reset is done.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsMaintenanceConfirmationViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private readonly SettingsMaintenanceBaseViewModel _settingsMaintenanceViewModel;

        public ICommand ResetPrealarmCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand CloseFromXCommand { get; }

        /// <summary>
        /// The parent's Name is appended, as for the performing pop-up, so the basic and energy
        /// pages each get their own cached pop-up bound to themselves.
        /// </summary>
        public override string Name { get => "SettingMaintenanceConfirmationViewModel" + _settingsMaintenanceViewModel?.Name; }
        public override string Title { get => "SettingMaintenanceConfirmationViewModel"; }

        public SettingsMaintenanceConfirmationViewModel(SettingsMaintenanceBaseViewModel settingsMaintenanceViewModel)
        {
            _settingsMaintenanceViewModel = settingsMaintenanceViewModel;

            CancelCommand = new RelayCommand((x) => { CancelButtonClick(); }, null);
            CloseFromXCommand = new RelayCommand((x) => { CancelButtonClick(); }, null);
            ResetPrealarmCommand = new RelayCommand((x) => { ResetPrealarmButtonClick(); }, null);

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
        }

        public override void Initialize()
        {
            
        }

        private void CancelButtonClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility(false);
        }

        /// <summary>
        /// Does nothing without a parent page, or while the page reports its reset button as
        /// disabled.
        /// </summary>
        private void ResetPrealarmButtonClick()
        {
            if (_settingsMaintenanceViewModel == null)
            {
                return;
            }

            if (!_settingsMaintenanceViewModel.IsResetPrealarmButtonEnabled)
            {
                return;
            }

            // The maintenance type and last maintenance value are read before the reset call, so
            // the session data saved afterwards uses the values held when the button was pressed.
            // TryParse uses NumberStyles.Any with the invariant culture: "1,000" gives 1000 and
            // hasParsed true, while null or empty text gives false.
            var connectedProduct = ConstantsProperties.GetProduct();

            long lastMaintenanceDateFromCheck;
            var maintenanceTypeSelected = connectedProduct.MaintenanceType;
            var hasParsed = long.TryParse(connectedProduct.LastMaintenance, NumberStyles.Any,
                CultureInfo.InvariantCulture, out lastMaintenanceDateFromCheck);

            var dispatcherTimer = new DispatcherTimer();
            // One-shot timer: the handler stops it first so it fires only once, then hides the
            // pop-up and calls CommandResetPrealarmCompleted on the page.
            dispatcherTimer.Tick += (sender, e) =>
            {
                dispatcherTimer.Stop();
                _mainWindowViewModel.ChangePopUpVisibility(false);
                _settingsMaintenanceViewModel.CommandResetPrealarmCompleted();
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
            // The reset pop-up is shown and the three-second timer started before either device
            // call is made.
            _mainWindowViewModel.ChangePopUp(new ResetViewModel(), true, true);
            dispatcherTimer.Start();

            _deviceHandler.ResetPrealarmMaintenanceData(
                _settingsMaintenanceViewModel.ConvertYearsSelectedItemToSeconds(),
                _settingsMaintenanceViewModel.ConvertOperationCyclesSelectedItemToInt());

            // Save the maintenance type only if the connected device has a correct last maintenance date time
            if (hasParsed)
            {
                _deviceHandler.SaveMaintenanceSessionData(lastMaintenanceDateFromCheck,
                    ConvertMaintenanceType.GetMaintenanceTypeFromEnum(maintenanceTypeSelected));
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
