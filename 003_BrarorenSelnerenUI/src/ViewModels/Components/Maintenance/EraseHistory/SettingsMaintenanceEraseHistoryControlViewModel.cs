/*
 * Backs a maintenance control whose one command opens the erase-events-history popup, available
 * only while the save banner is hidden. The popup view model returned by ChangePopUp is cast and
 * configured before ChangePopUpVisibility shows it.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using NLog;

namespace Braroren.Selneren.UI.ViewModels.Components.Maintenance.EraseHistory
{
    public class SettingsMaintenanceEraseHistoryControlViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly SettingsMaintenanceBaseViewModel _settingsMaintenanceViewModel;
        public ICommand EraseHistoryCommand { get; set; }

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

        public override string Name => "SettingsMaintenanceEraseHistoryControlViewModel";
        public override string Title => "SettingsMaintenanceEraseHistoryControlViewModel";

        public SettingsMaintenanceEraseHistoryControlViewModel(MainWindowViewModel mainWindowViewModel,
            SettingsMaintenanceBaseViewModel settingsMaintenanceViewModel)
        {
            // Both dependencies are required; a null argument throws ArgumentNullException naming
            // it, before the command is created.
            _mainWindowViewModel = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));
            _settingsMaintenanceViewModel = settingsMaintenanceViewModel ??
                                            throw new ArgumentNullException(nameof(settingsMaintenanceViewModel));

            EraseHistoryCommand = new RelayCommand(EraseHistoryCommandExecute, EraseHistoryCommandCanExecute);
        }

        /// <summary>
        /// Returns the inverse of IsSaveBannerVisible: false while the banner is shown, true
        /// otherwise.
        /// </summary>
        private bool EraseHistoryCommandCanExecute(object obj)
        {
            bool bannerVisible = !IsSaveBannerVisible;

            return bannerVisible;
        }

        private void EraseHistoryCommandExecute(object obj)
        {
            // The popup view model is cast back from ChangePopUp's result and configured between
            // being set as the popup and being made visible.
            var eraseEventsHistoryViewModel = (EraseEventsHistoryViewModel) _mainWindowViewModel.ChangePopUp(
                new EraseEventsHistoryViewModel(), true, false);
            // SaveToFileBeforeErase is turned on here whatever the product.
            eraseEventsHistoryViewModel.SaveToFileBeforeErase = true;

            // When the product service reports an ACB Energy product, the custom-alarm option is
            // shown but starts unselected. For other products these two properties are left as the
            // popup sets them.
            if (ProductService.IsProductACBEnergy(null))
            {
                eraseEventsHistoryViewModel.CustomAlarmSelected = false;
                eraseEventsHistoryViewModel.IsCustomAlarmOptionVisible = true;
            }

            _mainWindowViewModel.ChangePopUpVisibility();
        }

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }
    }
}
