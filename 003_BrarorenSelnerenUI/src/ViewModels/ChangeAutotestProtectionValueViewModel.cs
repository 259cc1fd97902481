/*
 * Confirmation pop-up for switching the autotest protection setting between "Alarm" and "Trip", a
 * value held as a string on SettingsAlarmsBasicViewModel. Initialize shows the current value and
 * keeps the opposite one in OldValue. No writes OldValue back to the settings view model and hides
 * the pop-up. Yes sends "0" or "1" to the device and swaps the pop-up for a synchronisation view.
 * A one-shot three-second timer then hides the pop-up and re-reads the alarm settings.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ChangeAutotestProtectionValueViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Shared holder of the current AutotestProtection string; this view model both reads and
        /// overwrites it.
        /// </summary>
        private readonly SettingsAlarmsBasicViewModel _settingsAlarmsViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _yesCommand;
        private ICommand _noCommand;
        private string _value;
        private string _oldValue;

        public ICommand YesCommand
        {
            get
            {
                return _yesCommand;
            }
            set
            {
                _yesCommand = value;
                OnPropertyChanged(nameof(YesCommand));
            }
        }

        public ICommand NoCommand
        {
            get
            {
                return _noCommand;
            }
            set
            {
                _noCommand = value;
                OnPropertyChanged(nameof(NoCommand));
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string OldValue
        {
            get
            {
                return _oldValue;
            }
            set
            {
                _oldValue = value;
                OnPropertyChanged(nameof(OldValue));
            }
        }

        public override string Name => nameof(ChangeAutotestProtectionValueViewModel);

        public override string Title => nameof(ChangeAutotestProtectionValueViewModel);

        public ChangeAutotestProtectionValueViewModel()
        {
            NoCommand = new RelayCommand(x => ClosePopUp());
            YesCommand = new RelayCommand(x => SaveValue());

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _settingsAlarmsViewModel = serviceProvider.GetRequiredService<SettingsAlarmsBasicViewModel>();
        }

        public override void Awake()
        {
        }

        public override void Initialize()
        {
            Value = _settingsAlarmsViewModel.AutotestProtection;
            // The comparison ignores case under the current culture. For example, "alarm" gives
            // "Trip", while "Trip", null or any other text gives "Alarm".
            OldValue = string.Compare(_settingsAlarmsViewModel.AutotestProtection, "Alarm",true,CultureInfo.CurrentCulture) == 0 ? "Trip" : "Alarm";
        }

        public override void OnExit()
        {
        }

        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
            // Restores the value opposite to the one shown at Initialize.
            _settingsAlarmsViewModel.AutotestProtection = OldValue;
        }

        private void SaveValue()
        {
            // "Alarm" in any letter case maps to "0"; every other value maps to "1".
            var autotestProtection = String.Compare(_settingsAlarmsViewModel.AutotestProtection, "Alarm",true,CultureInfo.CurrentCulture) == 0 ? "0" : "1";
            // A DispatcherTimer raises Tick on the dispatcher thread, so the pop-up change inside
            // the handler runs there.
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += (sender, e) =>
            {
                // Stopping inside the first tick makes the timer fire only once.
                timer.Stop();
                _mainWindowViewModel.ChangePopUpVisibility();
                _deviceHandler.ReadAllDataForSettingsAlarms();
            };
            timer.Interval = new TimeSpan(0, 0, 3);
            ((SynchronisationViewModel)_mainWindowViewModel.ChangePopUp(new SynchronisationViewModel())).IsAlarmTab = true;
            // The timer starts only after the pop-up has been replaced by the synchronisation view
            // flagged as the alarm tab.
            timer.Start();
            // The write is followed by an immediate read, and the tick repeats the read three
            // seconds later as it closes the pop-up.
            _deviceHandler.SetAutotestProtection(autotestProtection);
            _deviceHandler.ReadAllDataForSettingsAlarms();
        }
    }
}
