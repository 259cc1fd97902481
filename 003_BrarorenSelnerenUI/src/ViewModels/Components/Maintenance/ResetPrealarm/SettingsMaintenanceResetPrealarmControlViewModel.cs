/*
 * Provides the reset-prealarm action on the maintenance page: its command opens and shows a
 * confirmation popup tied to the parent maintenance view model. The command cannot execute while
 * the save banner is visible, and the parent sets that banner while it has unsaved setting
 * changes.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using System;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels.Components.Maintenance.ResetPrealarm
{
	public class SettingsMaintenanceResetPrealarmControlViewModel : BaseViewModel
	{
		private readonly MainWindowViewModel _mainWindowViewModel;
		private readonly SettingsMaintenanceBaseViewModel _settingsMaintenanceViewModel;
		private bool _isSaveBannerVisible;
			
		public override string Name => nameof(SettingsMaintenanceResetPrealarmControlViewModel);
		public override string Title => nameof(SettingsMaintenanceResetPrealarmControlViewModel);

		/// <summary>
		/// Set by the parent; raising PropertyChanged lets bound views follow it.
		/// </summary>
		public bool IsSaveBannerVisible
		{
			get => _isSaveBannerVisible;
			set
			{
				_isSaveBannerVisible = value;
				OnPropertyChanged();
			}
		}

		public ICommand ResetPrealarmCommand { get; set; }

		public SettingsMaintenanceResetPrealarmControlViewModel(MainWindowViewModel mainWindowViewModel, SettingsMaintenanceBaseViewModel settingsMaintenanceViewModel)
		{
			_mainWindowViewModel = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));
			_settingsMaintenanceViewModel = settingsMaintenanceViewModel ?? throw new ArgumentNullException(nameof(settingsMaintenanceViewModel));
			ResetPrealarmCommand = new RelayCommand(ResetPrealarmCommandExecute, ResetPrealarmCommandCanExecute);
		}

		/// <summary>
		/// Reset is unavailable while unsaved edits are pending.
		/// </summary>
		private bool ResetPrealarmCommandCanExecute(object obj)
		{
			return !IsSaveBannerVisible;
		}

		private void ResetPrealarmCommandExecute(object obj)
		{
			// The confirmation receives the parent view model, not this control.
			_mainWindowViewModel.ChangePopUp(new SettingsMaintenanceConfirmationViewModel(_settingsMaintenanceViewModel), true, true);
			_mainWindowViewModel.ChangePopUpVisibility(true);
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
