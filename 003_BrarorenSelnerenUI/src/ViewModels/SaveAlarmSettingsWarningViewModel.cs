using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Common.Dependency;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// All the logic behind the warning when you click the button "send settings" on basic maintenance settings screen. 
    /// </summary>
    public class SaveAlarmSettingsWarningViewModel : BaseViewModel
    {
        /// <summary>
        /// Three source screens are held because the changed-settings list comes from whichever one
        /// the option string names.
        /// </summary>
        private readonly SettingsAlarmsEnergyViewModel _settingsAlarmsEnergyViewModel;
        private readonly SettingsMaintenanceBasicViewModel _settingsMaintenanceBasicViewModel;
        private readonly SettingsAlarmsMccbViewModel _settingsAlarmsMccbViewModel;
        private IEnumerable<EditedSetting> _settingsChanged;
        private ICommand _goBackToSettingCommand;
        private ICommand _keepThisCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly Action _saveDeviceSettings;
        private readonly Action _cancelSettings;
        private string _fromWhereTheCallIsMade;
        private bool _isMccb;

        #region Properties

        public bool IsMccb
        {
            get { return _isMccb; }
            set
            {
                _isMccb = value;
                OnPropertyChanged();
            }
        }
        public IEnumerable<EditedSetting> SettingsChanged
        {
            get => _settingsChanged;
            set {
                _settingsChanged = value;
                OnPropertyChanged();
            }
        }

        public ICommand GoBackToSettingCommand
        {
            get
            {
                return _goBackToSettingCommand;
            }
            set
            {
                _goBackToSettingCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand KeepThisCommand
        {
            get
            {
                return _keepThisCommand;
            }
            set
            {
                _keepThisCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The calling screen is appended: pop-ups are cached by Name, so each screen gets its own
        /// pop-up bound to its own save.
        /// </summary>
        public override string Name
        {
            get
            {
                return nameof(SaveAlarmSettingsWarningViewModel) + _fromWhereTheCallIsMade;
            }
        }

        public override string Title
        {
            get
            {
                return nameof(SaveAlarmSettingsWarningViewModel);
            }
        }
        
        #endregion

        /// <summary>
        /// The option is applied before the callbacks are stored; the list is taken here and again
        /// in Initialize, so a reused pop-up shows the source screen's current changes.
        /// </summary>
        public SaveAlarmSettingsWarningViewModel(Action saveDeviceSettings, Action cancelAction, string option)
        {
            KeepThisCommand = new RelayCommand(x =>
            {
                KeepThisClick();
            });
            GoBackToSettingCommand = new RelayCommand(x =>
            {
                GoBackToSettingClick();
            });

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _settingsAlarmsEnergyViewModel = serviceProvider.GetRequiredService<SettingsAlarmsEnergyViewModel>();
            _settingsMaintenanceBasicViewModel = serviceProvider.GetRequiredService<SettingsMaintenanceBasicViewModel>();
            _settingsAlarmsMccbViewModel = serviceProvider.GetRequiredService<SettingsAlarmsMccbViewModel>();
            SetOption(option);
            _saveDeviceSettings = saveDeviceSettings;
            _cancelSettings = cancelAction;
        }

        public override void Initialize()
        {
            SetOption(_fromWhereTheCallIsMade);
        }
        
        private void KeepThisClick()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (sender, e) =>
            {
                _saveDeviceSettings.Invoke();

                timer.Stop();

                // For the MCCB alarms path the sending popup is left open after saving; the other
                // paths hide it.
                if (!IsMccb)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(false);
                }
            };
            timer.Interval = new TimeSpan(0, 0, 5);

            // If Popup is not open, open it
            var popup = (SettingProtectionChangedViewModel)_mainWindowViewModel.ChangePopUp(new SettingProtectionChangedViewModel());
            // The text comes from an application resource; FindResource throws when the key is
            // missing.
            popup.SetWarningText(Application.Current.FindResource("SendingSettingsToBreaker").ToString());
            if (!_mainWindowViewModel.PopUpVisibility)
                _mainWindowViewModel.ChangePopUpVisibility();
            timer.Start();
        }

        private void GoBackToSettingClick()
        {
            _cancelSettings.Invoke();
        }

        /// <summary>
        /// Recognised values are "Maintenance", "AlarmsEnergy" and "AlarmsMccb"; any other string
        /// leaves SettingsChanged null and IsMccb false.
        /// </summary>
        private void SetOption(string option)
        {
            _fromWhereTheCallIsMade = option;
            switch (_fromWhereTheCallIsMade)
            {
                case "Maintenance":
                    SettingsChanged = _settingsMaintenanceBasicViewModel.SettingsChanged;
                    IsMccb = false;
                    break;
                case "AlarmsEnergy":
                    SettingsChanged = _settingsAlarmsEnergyViewModel.SettingsChanged;
                    IsMccb = false;
                    break;
                case "AlarmsMccb":
                    SettingsChanged = _settingsAlarmsMccbViewModel.SettingsChanged;
                    IsMccb = true;
                    break;
                default:
                    break;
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
