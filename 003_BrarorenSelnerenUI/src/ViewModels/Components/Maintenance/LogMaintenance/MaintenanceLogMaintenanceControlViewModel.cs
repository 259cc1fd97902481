/*
 * Backs a maintenance control whose single command opens the performing-maintenance popup and
 * makes it visible. The popup receives the settings maintenance view model passed to the
 * constructor. The command can run only while the save banner is hidden.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using NLog;

namespace Braroren.Selneren.UI.ViewModels.Components.Maintenance.LogMaintenance
{
    public class MaintenanceLogMaintenanceControlViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly SettingsMaintenanceBaseViewModel _settingsMaintenanceViewModel;

        public override string Name => "MaintenanceLogMaintenanceControlViewModel";
        public override string Title => "MaintenanceLogMaintenanceControlViewModel";
        /// <summary>
        /// Get-only, so the command instance is fixed at construction.
        /// </summary>
        public ICommand LogMaintenanceSessionCommand { get; }

        private bool _isSaveBannerVisible;

        public bool IsSaveBannerVisible
        {
            get => _isSaveBannerVisible;
            set
            {
                _isSaveBannerVisible = value;
                OnPropertyChanged(nameof(IsSaveBannerVisible));
            }
        }

        public MaintenanceLogMaintenanceControlViewModel(MainWindowViewModel mainWindowViewModel,
            SettingsMaintenanceBaseViewModel settingsMaintenanceViewModel)
        {
            // Both dependencies are required; a null argument throws ArgumentNullException naming
            // it.
            _mainWindowViewModel = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));
            _settingsMaintenanceViewModel = settingsMaintenanceViewModel ??
                                            throw new ArgumentNullException(nameof(settingsMaintenanceViewModel));

            LogMaintenanceSessionCommand =
                new RelayCommand(LogMaintenanceSessionExecute, LogMaintenanceSessionCanExecute);
        }

        /// <summary>
        /// Returns false while IsSaveBannerVisible is true, and true otherwise.
        /// </summary>
        private bool LogMaintenanceSessionCanExecute(object obj)
        {
            bool bannerVisible = !IsSaveBannerVisible;

            return bannerVisible;
        }

        /// <summary>
        /// Sets the popup first and then shows it. The null-conditional on the second call never
        /// takes effect, because the constructor rejects a null main window view model.
        /// </summary>
        private void LogMaintenanceSessionExecute(object obj)
        {
            _mainWindowViewModel.ChangePopUp(new SettingsMaintenancePerformingViewModel(_settingsMaintenanceViewModel),
                true, true);

            _mainWindowViewModel?.ChangePopUpVisibility(true);
        }

        public override void Initialize()
        {
        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
