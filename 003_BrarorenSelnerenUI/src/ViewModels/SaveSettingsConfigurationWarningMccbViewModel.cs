/*
 * Warning popup for MCCB smart configuration changes. It lists the changed entries taken from the
 * configuration view model and offers two ways out. Keeping the changes swaps the popup to a
 * setting-protection notice, makes sure the popup is visible, and calls the save callback about
 * five seconds later from a one-shot DispatcherTimer. Going back simply runs the cancel callback
 * supplied by the creator; this class does not close the popup itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SaveSettingsConfigurationWarningMccbViewModel : BaseViewModel
    {
        private readonly SettingsConfigurationMccbSmartViewModel _settingsConfigurationMccbSmartViewModel;
        private IEnumerable<SettingsConfigurationChangedEntry> _settingsChanged;
        private ICommand _goBackToSettingCommand;
        private ICommand _keepThisCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly Action _saveDeviceSettings;
        private readonly Action _cancelSettings;

        public IEnumerable<SettingsConfigurationChangedEntry> SettingsChanged
        {
            get => _settingsChanged;
            set
            {
                _settingsChanged = value;
                OnPropertyChanged(nameof(SettingsChanged));
            }
        }

        public ICommand GoBackToSettingCommand
        {
            get => _goBackToSettingCommand;
            set
            {
                _goBackToSettingCommand = value;
                OnPropertyChanged(nameof(GoBackToSettingCommand));
            }
        }

        public ICommand KeepThisCommand
        {
            get => _keepThisCommand;
            set
            {
                _keepThisCommand = value;
                OnPropertyChanged(nameof(KeepThisCommand));
            }
        }

        public override string Name => "SaveSettingsConfigurationWarningMccbViewModel";

        public override string Title => "SaveSettingsConfigurationWarningMccbViewModel";

        /// <summary>
        /// Both callbacks are stored without null checks and called with Invoke rather than
        /// ?.Invoke, so a null callback throws NullReferenceException when its button is used.
        /// </summary>
        public SaveSettingsConfigurationWarningMccbViewModel(Action saveDeviceSettings, Action cancelAction)
        {
            KeepThisCommand = new RelayCommand((x) => KeepThisClick());
            GoBackToSettingCommand = new RelayCommand((x) => GoBackToSettingClick());
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _settingsConfigurationMccbSmartViewModel = serviceProvider.GetRequiredService<SettingsConfigurationMccbSmartViewModel>();
            _saveDeviceSettings = saveDeviceSettings;
            _cancelSettings = cancelAction;
        }

        public override void Initialize()
        {
            // Takes whatever SettingsChanged holds when Initialize runs. Later reassignments on
            // the source view model are not picked up here.
            SettingsChanged = _settingsConfigurationMccbSmartViewModel.SettingsChanged;
        }

        private void KeepThisClick()
        {
            // The tick saves first and then stops the timer, so with the 5-second interval the
            // save runs once, about five seconds after the click.
            var aTimer = new DispatcherTimer();
            aTimer.Tick += (sender, e) =>
            {
                _saveDeviceSettings.Invoke();
                aTimer.Stop();
            };
            aTimer.Interval = new TimeSpan(0, 0, 5);

            _mainWindowViewModel.ChangePopUp(new SettingProtectionChangedViewModel(),
                true, true);
            // Visibility is changed only when PopUpVisibility is false, so an already-visible
            // popup is left shown with its new content.
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            aTimer.Start();
        }

        private void GoBackToSettingClick()
        {
            _cancelSettings.Invoke();
        }

        public override void Awake()
        {
            return;
        }

        public override void OnExit()
        {
            return;
        }
    }
}
