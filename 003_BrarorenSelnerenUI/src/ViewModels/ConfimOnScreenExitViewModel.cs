/*
 * Backs a confirmation pop-up shown before leaving a screen, with the changed settings exposed in
 * SettingsChanged for the view to list. Both commands first ask the shared main window view model
 * to change pop-up visibility. Going back stops there, while exiting then runs the action the
 * opener supplied through SetChangeViewAfterConfirmationAction. That action must be set before the
 * exit command runs, because ExitScreenClick invokes it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ConfimOnScreenExitViewModel : BaseViewModel
    {
        /// <summary>
        /// Only assigning a whole new sequence raises PropertyChanged through this setter.
        /// </summary>
        private IEnumerable<DeviceSettingEnergy> _settingsChanged;
        private ICommand _goBackToSettingCommand;
        private ICommand _exitScreenCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Navigation step supplied by whoever opened the pop-up; it runs only after the user
        /// confirms the exit.
        /// </summary>
        private Action _changeViewAfterConfirmation;

        public IEnumerable<DeviceSettingEnergy> SettingsChanged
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

        public ICommand ExitScreenCommand
        {
            get => _exitScreenCommand;
            set
            {
                _exitScreenCommand = value;
                OnPropertyChanged(nameof(ExitScreenCommand));
            }
        }

        public override string Name => "ConfimOnScreenExitViewModel";

        public override string Title => "ConfimOnScreenExitViewModel";

        public ConfimOnScreenExitViewModel()
        {
            ExitScreenCommand = new RelayCommand(x =>
            {
                ExitScreenClick();
            });
            GoBackToSettingCommand = new RelayCommand(x =>
            {
                GoBackToSettingClick();
            });

            // Resolved from the static provider at construction; GetRequiredService throws
            // InvalidOperationException if MainWindowViewModel is not registered.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Each call replaces the previous action, so the last one set before the click is the one
        /// that runs.
        /// </summary>
        public void SetChangeViewAfterConfirmationAction(Action changeViewAfterConfirmation)
        {
            _changeViewAfterConfirmation = changeViewAfterConfirmation;
        }
        /// <summary>
        /// The visibility change happens before the navigation action, so the pop-up state is
        /// updated even if the action then throws.
        /// </summary>
        private void ExitScreenClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
            _changeViewAfterConfirmation.Invoke();
        }
        /// <summary>
        /// Changes visibility only; no action runs and the settings stay as they are.
        /// </summary>
        private void GoBackToSettingClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
