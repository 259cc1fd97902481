/*
 * Drives the maintenance page for energy-type breakers by combining four controls:
 * log-maintenance, reset-prealarm, erase-history and prealarm-settings. Edits in the prealarm
 * settings control flow through OnSettingsChange into SettingsChanged. Whether that list is empty
 * decides the save banner, and through IsSaveBannerVisible it also decides the state of three of
 * the controls. Saving passes through a warning popup to SaveDeviceSettings, which writes to the
 * breaker, resets the prealarm if needed, clears the pending list and reloads.
 * UpdateMaintenanceViewData is the shared refresh: it re-reads the device, reinitializes three
 * child controls and formats the last and next maintenance texts.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.EraseHistory;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.LogMaintenance;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.ResetPrealarm;
using Braroren.Selneren.UI.ViewModels.Popups.Maintenance;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.Interfaces.ViewModels;
using NLog;

namespace Braroren.Selneren.UI.ViewModels.Maintenance
{
	/// <summary>
	/// One pending, unsaved edit: its category, its option key (a boxed enum matched by integer
	/// value), the latest value and whether that value is shown through a converter.
	/// </summary>
	public class SettingsMaintenanceChangedEntry
	{
		public SettingsMaintenanceTypeEnum SettingType { get; set; }
		public object Setting { get; set; }
		public object ActualValue { get; set; }
		public bool UseConverterToDisplay { get; set; }
	}

	public class SettingsMaintenanceEnergyViewModel : SettingsMaintenanceBaseViewModel, IViewModelWithChangedSettings<SettingsMaintenanceChangedEntry>
	{
		// Since GetCurrentClassLogger should always have the current class logger,
		// no need to pass the type
		private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

		private readonly IDeviceHandler _deviceHandler;
		private readonly MainWindowViewModel _mainWindowViewModel;
		private readonly ITextProvider _textProvider;
		private bool _isSaveBannerVisible;
		private string _lastMaintenance;
		private string _nextPreventiveMaintenanceTime;
		private string _nextPreventiveMaintenanceOperationCycles;

		public override string Name => "SettingsMaintenanceEnergyViewModel";
		public override string Title => "SettingsMaintenanceEnergyViewModel";

		public MaintenanceLogMaintenanceControlViewModel LogMaintenanceControlViewModel { get; }

		public SettingsMaintenanceResetPrealarmControlViewModel ResetPrealarmControlViewModel { get; }

		public SettingsMaintenanceEraseHistoryControlViewModel EraseHistoryControlViewModel { get; }

		public PrealarmSettingsControlViewModel PrealarmSettingsControlViewModel { get; }

		/// <summary>
		/// Copies the value into three child controls so their commands follow this page;
		/// PrealarmSettingsControlViewModel is not among them.
		/// </summary>
		public bool IsSaveBannerVisible
		{
			get => _isSaveBannerVisible;
			set
			{
				_isSaveBannerVisible = value;
				LogMaintenanceControlViewModel.IsSaveBannerVisible = value;
				ResetPrealarmControlViewModel.IsSaveBannerVisible = value;
				EraseHistoryControlViewModel.IsSaveBannerVisible = value;
				OnPropertyChanged();
			}
		}

		public string LastMaintenance
		{
			get => _lastMaintenance;
			set
			{
				_lastMaintenance = value;
				OnPropertyChanged();
			}
		}

		public string NextPreventiveMaintenanceTime
		{
			get => _nextPreventiveMaintenanceTime;
			set
			{
				_nextPreventiveMaintenanceTime = value;
				OnPropertyChanged();
			}
		}

		public string NextPreventiveMaintenanceOperationCycles
		{
			get => _nextPreventiveMaintenanceOperationCycles;
			set
			{
				_nextPreventiveMaintenanceOperationCycles = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Keeps at most one entry per settings type and option key, so Single below never meets
		/// duplicates. An existing entry is updated, or removed when the value is null, which
		/// OnTrigger1SettingsChange sends when neither picker reports a change.
		/// </summary>
		private void OnSettingsChange(SettingsMaintenanceTypeEnum settingsType, object setting, object value, bool useConverterToDisplay)
		{
			// Option keys are compared as int, so options of different enums with the same
			// underlying value and the same settings type count as one entry.
			if (SettingsChanged.Any(entry => (int) entry.Setting == (int) setting && entry.SettingType == settingsType))
			{
				var entryChanged =
					SettingsChanged.Single(entry => (int)entry.Setting == (int)setting && entry.SettingType == settingsType);

				_logger.Debug($"Maintenance setting {setting} changed to value {value}");
				
				if (value == null)
				{
					SettingsChanged.Remove(entryChanged);
				}
				else
				{
					entryChanged.ActualValue = value;
				}
			}
			else
			{
				SettingsChanged.Add(new SettingsMaintenanceChangedEntry { ActualValue = value, Setting = setting, SettingType = settingsType, UseConverterToDisplay = useConverterToDisplay });

				_logger.Debug($"Maintenance setting {setting} added with value {value}");
			}

			// Recomputed after every edit, so the banner hides as soon as the last pending entry
			// is removed.
			IsSaveBannerVisible = SettingsChanged.Any();
		}

		public ICommand SaveChangesCommand { get; }
		public ICommand CancelSaveChangesCommand { get; }

		/// <summary>
		/// An ObservableCollection, so a bound view of the pending list updates as entries come and
		/// go.
		/// </summary>
		public IList<SettingsMaintenanceChangedEntry> SettingsChanged { get; } = new ObservableCollection<SettingsMaintenanceChangedEntry>();

		public SettingsMaintenanceEnergyViewModel(IDeviceHandler deviceHandler, MainWindowViewModel mainWindowViewModel,
			IColorProvider colorProvider, ITextProvider textProvider)
		{
			// colorProvider is not stored; it is checked here because the prealarm control needs
			// it.
			if (colorProvider == null) throw new ArgumentNullException(nameof(colorProvider));

			_deviceHandler = deviceHandler ?? throw new ArgumentNullException(nameof(deviceHandler));
			_mainWindowViewModel = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));
			_textProvider = textProvider ?? throw new ArgumentNullException(nameof(textProvider));
			
			LogMaintenanceControlViewModel = new MaintenanceLogMaintenanceControlViewModel(mainWindowViewModel, this);
			ResetPrealarmControlViewModel = new SettingsMaintenanceResetPrealarmControlViewModel(mainWindowViewModel, this);
			EraseHistoryControlViewModel = new SettingsMaintenanceEraseHistoryControlViewModel(mainWindowViewModel, this);
			// The prealarm control reports through OnSettingsChange, and that callback is what
			// fills SettingsChanged.
			PrealarmSettingsControlViewModel = new PrealarmSettingsControlViewModel(OnSettingsChange, colorProvider);
			CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent);
			SaveChangesCommand = new RelayCommand(SaveChangesEvent);
		}

		/// <summary>
		/// Awake and Initialize do the same work: they drop pending edits and reload from the
		/// device.
		/// </summary>
		public override void Awake()
		{
			_logger.Trace("Awake method call.");

			SettingsChanged.Clear();

			UpdateMaintenanceViewData();
		}

		public override void Initialize()
		{
			_logger.Trace("Initialize method call.");

			SettingsChanged.Clear();

			UpdateMaintenanceViewData();
		}

		/// <summary>
		/// Reads the maintenance data after a completed save; the refresh that follows reads it
		/// again, together with the timestamp.
		/// </summary>
		public override void CommandSaveToBreakerCompleted()
		{
			_deviceHandler.ReadAllDataForMaintenancePage();

			UpdateMaintenanceViewData();
		}

		public override bool IsResetPrealarmButtonEnabled => !IsSaveBannerVisible;

		public override void CommandResetPrealarmCompleted()
		{
			UpdateMaintenanceViewData();
		}

		/// <summary>
		/// Cancelling discards pending edits by clearing SettingsChanged and reloading the editors
		/// from the device.
		/// </summary>
		private void ChangesCanceledEvent(object obj)
		{
			Initialize();
		}

		private void SaveChangesEvent(object obj)
		{
			// The popup gets SaveDeviceSettings as its confirm action and CancelSave as its cancel
			// action; visibility is changed only if the popup is currently hidden.
			_mainWindowViewModel.ChangePopUp(new SaveSettingsMaintenanceWarningViewModel(_mainWindowViewModel, this, SaveDeviceSettings, CancelSave));

			if (!_mainWindowViewModel.PopUpVisibility)
			{
				_mainWindowViewModel.ChangePopUpVisibility();
			}
		}

		/// <summary>
		/// Leaves SettingsChanged and the editors untouched, so the edits stay pending and the
		/// banner stays up.
		/// </summary>
		private void CancelSave()
		{
			_mainWindowViewModel.ChangePopUpVisibility();
		}

		/// <summary>
		/// Resets the maintenance status, sends the prealarm editors' values and resets the
		/// prealarm if needed. Only then are pending edits cleared and the page reloaded, so the
		/// reload reads the device after the writes.
		/// </summary>
		private void SaveDeviceSettings()
		{
			_deviceHandler.ResetMaintenanceStatus();

			PrealarmSettingsControlViewModel.Save(_deviceHandler);

			// Only a pending value that is a boxed boolean true matches; strings such as the
			// Trigger1 label pair, numbers and enum values never do.
			if (SettingsChanged.Any(entry => entry.ActualValue.Equals(true)))
			{
				ResetPrealarm();
			}

			SettingsChanged.Clear();

			UpdateMaintenanceViewData();
		}

		/// <summary>
		/// Reads the last-maintenance seconds and type before the reset call, so the session saved
		/// afterwards records the values from before the reset. If the stored value does not parse
		/// as a long, only the date reset happens.
		/// </summary>
		private void ResetPrealarm()
		{
			var productDto = ConstantsProperties.GetProduct();
			var maintenanceType = productDto.MaintenanceType;
			var isLastMaintenanceConverted = long.TryParse(productDto.LastMaintenance, NumberStyles.Any, CultureInfo.InvariantCulture, out var lastMaintenance);
			_deviceHandler.ResetMaintenanceDateForAcbEnergy();
			if (isLastMaintenanceConverted)
			{
				_deviceHandler.SaveMaintenanceSessionData(lastMaintenance, ConvertMaintenanceType.GetMaintenanceTypeFromEnum(maintenanceType));
			}
		}

		/// <summary>
		/// Returns the threshold stored on the product, not the on-screen selection.
		/// </summary>
		public override long ConvertYearsSelectedItemToSeconds()
		{
			return Convert.ToInt64(ConstantsProperties.GetProduct().MaintenanceOperatingTimeThreshold);
		}

		public override int ConvertOperationCyclesSelectedItemToInt()
		{
			return Convert.ToInt32(ConstantsProperties.GetProduct().MaintenanceOperationCycleThreshold);
		}
		
		/// <summary>
		/// Updates the banner and command states, reads the device data and the timestamp,
		/// reinitializes the child controls from that fresh snapshot and formats the texts last.
		/// </summary>
		private void UpdateMaintenanceViewData()
		{
			IsSaveBannerVisible = SettingsChanged.Any();
			// Makes WPF's CommandManager raise RequerySuggested, so commands re-evaluate whether
			// they can execute after the banner changes.
			CommandManager.InvalidateRequerySuggested();

			// Read data read again from device.
			_deviceHandler.ReadAllDataForMaintenancePage();

			// Read timestamp to display next maintenance time properly.
			_deviceHandler.ReadTimestamp();

			// EraseHistoryControlViewModel is not reinitialized here.
			PrealarmSettingsControlViewModel.Initialize();
			LogMaintenanceControlViewModel.Initialize();
			ResetPrealarmControlViewModel.Initialize();

			var productDto = ConstantsProperties.GetProduct();

			// With no product snapshot, the three texts keep their previous values.
			if (productDto != null)
			{
				// Device seconds are treated as offsets from 2000-01-01 00:00, and all three dates
				// start there.
				DateTime lastMaintenanceDate = new DateTime(2000, 1, 1);
				DateTime timestampDate = new DateTime(2000, 1, 1);
				DateTime nextMaintenanceDate = new DateTime(2000, 1, 1);

				// A missing, unparsable or zero last-maintenance value falls back to the
				// MaintenanceTypeOther text; for example, 86400 gives 2 January 2000.
				if (!string.IsNullOrEmpty(productDto.LastMaintenance) && double.TryParse(productDto.LastMaintenance, NumberStyles.Any, CultureInfo.InvariantCulture, out double lastMaintenance)
					&& lastMaintenance > 0)
				{
					lastMaintenanceDate = lastMaintenanceDate.AddSeconds(lastMaintenance);
					LastMaintenance = lastMaintenanceDate.ToShortDateString() + " - " + MaintenanceTypeConverter.GetEMaintenanceTypeAsString(productDto.MaintenanceType);
				}
				else
				{
					LastMaintenance = _textProvider.GetText("MaintenanceTypeOther");
				}

				// Set Next preventive maintenance date
				bool isNextPreventiveMaintenanceDateSet = false;
				// The next date is considered only when the indicator is enabled, both countdowns
				// are present, and both the time countdown and the user timestamp parse; the cycle
				// countdown is displayed as its raw string.
				if (productDto.MaintenanceIndicatorEnable && !string.IsNullOrEmpty(productDto.MaintenanceOperatingTimeCountdown)
					&& !string.IsNullOrEmpty(productDto.MaintenanceOperationCycleCountdown)
					&& double.TryParse(productDto.MaintenanceOperatingTimeCountdown, NumberStyles.Any, CultureInfo.InvariantCulture, out double maintenanceOperatingTimeCountdown)
					&& double.TryParse(productDto.TimestampUser, NumberStyles.Any, CultureInfo.InvariantCulture, out double timestampSeconds))
				{
					// Both dates start from the user timestamp, and the countdown is added to the
					// next date only; for example, timestamp 0 and countdown 90000 give now =
					// 2000-01-01 00:00 and next = 2000-01-02 01:00.
					timestampDate = timestampDate.AddSeconds(timestampSeconds);
					nextMaintenanceDate = nextMaintenanceDate.AddSeconds(timestampSeconds);
					nextMaintenanceDate = nextMaintenanceDate.AddSeconds(maintenanceOperatingTimeCountdown);


					// A next date on the same calendar day as now, or later, is shown; an earlier
					// day, such as from a negative countdown, falls through to NotSpecified.
					if ((timestampDate.Year == nextMaintenanceDate.Year
						&& timestampDate.Month == nextMaintenanceDate.Month
						&& timestampDate.Day == nextMaintenanceDate.Day)
						|| timestampDate < nextMaintenanceDate)
					{
						isNextPreventiveMaintenanceDateSet = true;

						var dd = new DateDifference(timestampDate, nextMaintenanceDate);
						// The singular resource words are used only for a count of exactly 1.
						var yearText = dd.Years != 1 ? _textProvider.GetText("Years") : _textProvider.GetText("Year");
						var monthsText = dd.Months != 1 ? _textProvider.GetText("Months") : _textProvider.GetText("Month");
						var daysText = dd.Days != 1 ? _textProvider.GetText("Days") : _textProvider.GetText("Day");

						// In the dd/MM/yyyy format, the slashes are replaced by the current
						// culture's date separator.
						NextPreventiveMaintenanceTime = $"{Application.Current.FindResource("InShort")} {dd.Years} {yearText.ToLower()} {dd.Months} {monthsText.ToLower()} {dd.Days} {daysText.ToLower()} ({nextMaintenanceDate.ToString("dd/MM/yyyy", CultureInfo.CurrentCulture)})";
						NextPreventiveMaintenanceOperationCycles = $"{Application.Current.FindResource("Or")} {productDto.MaintenanceOperationCycleCountdown} {_textProvider.GetText("OperationCycles").ToLower()}";
					}
				}

				if (!isNextPreventiveMaintenanceDateSet)
				{
					NextPreventiveMaintenanceTime = _textProvider.GetText("NotSpecified");
					NextPreventiveMaintenanceOperationCycles = string.Empty;
				}
			}
		}

		public override void OnExit()
		{
		}

		/// <summary>
		/// Returns false when nothing is pending so the caller can leave. Otherwise it shows the
		/// exit confirmation popup, hands it the navigation action and returns true.
		/// </summary>
		public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
		{
			if (!IsSaveBannerVisible)
			{
				return false;
			}

			((ConfimOnScreenExitViewModel)_mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel()))!
				.SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);

			if (!_mainWindowViewModel.PopUpVisibility)
			{
				_mainWindowViewModel.ChangePopUpVisibility();
			}

			return true;
		}
	}
}
