/*
 * Confirms the changes made on the advanced protection settings screen before they are sent.
 * Initialize copies that screen's SettingsChanged list for display. KeepThis swaps in a sending
 * pop-up and, five seconds later, runs the save callback and hides the pop-up; GoBackToSetting
 * runs the cancel callback at once. Both callbacks come from the constructor and are invoked
 * without a null check, so neither may be null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Common.Dependency;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// All the logic behind the warning when you click the button "send settings" on advanced protection settings screen. 
    /// </summary>
    public class SaveAdvancedProtectionSettingsWarningViewModel : BaseViewModel
    {
        /// <summary>
        /// Settings screen, resolved from the provider, whose changed-settings list this warning
        /// shows.
        /// </summary>
        private readonly AdvancedProtectionSettingsViewModel _protectionSettingsViewModel;
        private IEnumerable<AdvancedSettingEnergy> _settingsChanged;
        private ICommand _goBackToSettingCommand;
        private ICommand _keepThisCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Save and cancel callbacks are fixed for the life of this object.
        /// </summary>
        private readonly Action _saveDeviceSettings;
        private readonly Action _cancelSettings;
        
        #region Properties

        public IEnumerable<AdvancedSettingEnergy> SettingsChanged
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
        /// The same name is returned for every instance, whatever callbacks it holds.
        /// </summary>
        public override string Name
        {
            get
            {
                return nameof(SaveAdvancedProtectionSettingsWarningViewModel);
            }
        }

        public override string Title
        {
            get
            {
                return nameof(SaveAdvancedProtectionSettingsWarningViewModel);
            }
        }
        
        #endregion

        public SaveAdvancedProtectionSettingsWarningViewModel(Action saveDeviceSettings, Action cancelAction)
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
            _protectionSettingsViewModel = serviceProvider.GetRequiredService<AdvancedProtectionSettingsViewModel>();
            _saveDeviceSettings = saveDeviceSettings;
            _cancelSettings = cancelAction;
        }

        public override void Initialize()
        {
            // The list is copied on each Initialize, so it reflects what the settings screen holds
            // at that moment.
            SettingsChanged = _protectionSettingsViewModel.SettingsChanged;
        }
        
        private void KeepThisClick()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (sender, e) =>
            {
                // The save runs only after the five-second delay while the sending pop-up is
                // shown; the timer is then stopped so the save happens once, and the pop-up is
                // hidden.
                _saveDeviceSettings.Invoke();

                timer.Stop();
                _mainWindowViewModel.ChangePopUpVisibility(false);
            };
            timer.Interval = new TimeSpan(0, 0, 5);
            
            // If Popup is not open, open it
            _mainWindowViewModel.ChangePopUp(new SettingProtectionChangedViewModel());
            // The content is swapped first; visibility is only switched on while the pop-up is
            // hidden, so the call is skipped when it is already shown.
            if (!_mainWindowViewModel.PopUpVisibility)
                _mainWindowViewModel.ChangePopUpVisibility();
            timer.Start();
        }
              
        private void GoBackToSettingClick()
        {
            // Cancel runs immediately, with no timer and no pop-up change here.
            _cancelSettings.Invoke();
        }

        public override void Awake()
        {
        }
        public override void OnExit()
        {
        }

        
    }
}
