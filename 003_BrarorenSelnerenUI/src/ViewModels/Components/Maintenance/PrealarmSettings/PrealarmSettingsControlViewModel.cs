/*
 * Edits the breaker's prealarm thresholds: an indicator on/off switch, an operating-time limit
 * picked as years plus months, an operation-cycle count and a trip-enable choice. Most editors
 * report edits straight through the callback given to the constructor. The years and months
 * pickers both go through OnTrigger1SettingsChange, so together they count as one Trigger1
 * setting. Initialize loads initial values and selections from the product snapshot returned by
 * ConstantsProperties.GetProduct. Save reads the editors and, when any of them reports a change,
 * sends all six maintenance keys to the breaker in one call.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Braroren.Selneren.UI.Interfaces.Providers;

namespace Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings
{
	public class PrealarmSettingsControlViewModel : BaseViewModel
	{
		/// <summary>
		/// Owner's callback, called with the setting type, the option key, the new value and a
		/// display flag; it is the only way Trigger1 edits reach the owner.
		/// </summary>
		private readonly Action<SettingsMaintenanceTypeEnum, object, object, bool> _onSettingsChange;

		/// <summary>
		/// Builds picker entries keyed 0 to TimeThresholdConverter.MaxYearsAvailable, each labelled
		/// with its number and a lowercased resource word; 0 and 1 take the singular "Year" text,
		/// and 2 and up take the plural.
		/// </summary>
		private IDictionary<int, string> GetYearsList()
		{
			var years = new Dictionary<int, string>();
			// FindResource throws if the key is missing from the application resources.
			var yearsText = Application.Current.FindResource("Years").ToString().ToLower();
			var yearText = Application.Current.FindResource("Year").ToString().ToLower();
			
			years.Add(0, $"{0} {yearText}");
			years.Add(1, "1 " + yearText);

			for (var yearSelected = 2; yearSelected <= TimeThresholdConverter.MaxYearsAvailable; yearSelected++)
			{
				years.Add(yearSelected, $"{yearSelected} {yearsText}");
			}

			return years;
		}
		
		/// <summary>
		/// Uses the same labelling scheme for months, fixed at 0 to 11 because whole years are
		/// picked separately; for example, 14 months is picked as 1 year and 2 months.
		/// </summary>
		private IDictionary<int, string> GetMonthsList()
		{
			var months = new Dictionary<int, string>();
			var monthsText = Application.Current.FindResource("Months").ToString().ToLower();
			var monthText = Application.Current.FindResource("Month").ToString().ToLower();

			months.Add(0, "0 " + monthText);
			months.Add(1, "1 " + monthText);

			for (var monthSelected = 2; monthSelected <= 11; monthSelected++)
			{
				months.Add(monthSelected, $"{monthSelected} {monthsText}");
			}

			return months;
		}

		/// <summary>
		/// Shared by both Trigger1 pickers. Its four arguments are ignored and the current
		/// selections of both pickers are read instead, so an edit on either one reports a single
		/// Trigger1 entry.
		/// </summary>
		private void OnTrigger1SettingsChange(SettingsMaintenanceTypeEnum arg1, object arg2, object arg3, bool arg4)
		{
			string seconds = null;

			if (Trigger1Months.IsValueChanged || Trigger1Years.IsValueChanged)
			{
				// Reports the two labels joined, for example "2 years 3 months". If neither picker
				// reports a change, null is sent, and the owner drops any pending Trigger1 entry.
				seconds = Trigger1Years.Value.Value + " " + Trigger1Months.Value.Value;
			}

			_onSettingsChange.Invoke(SettingsMaintenanceTypeEnum.Prealarm, PrealarmOptionEnum.Trigger1, seconds, false);
		}

		public override string Name => nameof(PrealarmSettingsControlViewModel);

		public override string Title => nameof(PrealarmSettingsControlViewModel);

		public PropertyViewModel<bool, SettingsMaintenanceTypeEnum> MaintenanceIndicator { get; }

		public PropertyViewModelWithExternalOptions<int, SettingsMaintenanceTypeEnum> Trigger1Years { get; }
		public PropertyViewModelWithExternalOptions<int, SettingsMaintenanceTypeEnum> Trigger1Months { get; }
		public PropertyWithStepsViewModel<SettingsMaintenanceTypeEnum> Trigger2 { get; }
		public PropertyViewModel<MaintenanceTripEnum, SettingsMaintenanceTypeEnum> Trigger3 { get; }

		public PrealarmSettingsControlViewModel(Action<SettingsMaintenanceTypeEnum, object, object, bool> onSettingsChange, IColorProvider colorProvider)
		{
			_onSettingsChange = onSettingsChange;
			MaintenanceIndicator = new PropertyViewModel<bool, SettingsMaintenanceTypeEnum>(onSettingsChange, SettingsMaintenanceTypeEnum.Prealarm, PrealarmOptionEnum.Enable, colorProvider);
			// Years and months share PrealarmOptionEnum.Trigger1 but route through
			// OnTrigger1SettingsChange instead of the owner's callback.
			Trigger1Years = new PropertyViewModelWithExternalOptions<int, SettingsMaintenanceTypeEnum>(OnTrigger1SettingsChange, SettingsMaintenanceTypeEnum.Prealarm, PrealarmOptionEnum.Trigger1, colorProvider, GetYearsList());
			Trigger1Months = new PropertyViewModelWithExternalOptions<int, SettingsMaintenanceTypeEnum>(OnTrigger1SettingsChange, SettingsMaintenanceTypeEnum.Prealarm, PrealarmOptionEnum.Trigger1, colorProvider, GetMonthsList());
			Trigger2 = new PropertyWithStepsViewModel<SettingsMaintenanceTypeEnum>(onSettingsChange, SettingsMaintenanceTypeEnum.Prealarm, PrealarmOptionEnum.Trigger2, 100, 10000, 100, colorProvider);
			Trigger3 = new PropertyViewModel<MaintenanceTripEnum, SettingsMaintenanceTypeEnum>(onSettingsChange, SettingsMaintenanceTypeEnum.Prealarm, PrealarmOptionEnum.Trigger3, colorProvider);
		}

		public override void Initialize()
		{
			// Options are rebuilt before the selections below are made from them.
			Trigger1Years.RefreshOptions(GetYearsList());
			Trigger1Months.RefreshOptions(GetMonthsList());
			
			var product = Common.Constants.ConstantsProperties.GetProduct();
			MaintenanceIndicator.InitialValue = product.MaintenanceIndicatorEnable;

			var isBreakerLimitYears = false;
			// Both parts come from the one stored operating-time threshold in seconds.
			var thresholdYears = TimeThresholdConverter.GetYearsFromSeconds(product.MaintenanceOperatingTimeThreshold);
			var thresholdMonths = TimeThresholdConverter.GetMonthsFromSeconds(product.MaintenanceOperatingTimeThreshold);

			// A stored threshold above 11 years is shown as 11 years 11 months while both initial
			// values are set to 0; for example, a threshold worth 15 years selects the "11 years"
			// and "11 months" entries.
			if (thresholdYears > 11)
			{
				isBreakerLimitYears = true;
				thresholdYears = 11;
				Trigger1Years.InitialValue = 0;
			}
			else
			{
				Trigger1Years.InitialValue = thresholdYears;
			}

			if (isBreakerLimitYears)
			{
				thresholdMonths = 11;
				Trigger1Months.InitialValue = 0;
			}
			else
			{
				Trigger1Months.InitialValue = thresholdMonths;
			}

			Trigger1Years.Value = Trigger1Years.Options[thresholdYears];
			Trigger1Months.Value = Trigger1Months.Options[thresholdMonths];

			Trigger2.InitialValue = product.MaintenanceOperationCycleThreshold;

			// Only the product's trip-enable flag is kept, so Trigger3 starts as either
			// ShortCircuitTripping or Disable.
			Trigger3.InitialValue = product.MaintenanceTripEnable ? MaintenanceTripEnum.ShortCircuitTripping : MaintenanceTripEnum.Disable;
		}

		/// <summary>
		/// Re-reads the product snapshot each time the view is shown.
		/// </summary>
		public override void Awake()
		{
			Initialize();
		}

		public override void OnExit()
		{
		}

		/// <summary>
		/// Sends nothing unless at least one editor reports a change; then every key is sent, not
		/// only the changed ones.
		/// </summary>
		public void Save(IDeviceHandler deviceHandler)
		{
			var settings = new List<KeyValuePair<string, object>>();

			if (MaintenanceIndicator.IsValueChanged || Trigger1Years.IsValueChanged || Trigger1Months.IsValueChanged || Trigger2.IsValueChanged || Trigger3.IsValueChanged)
			{
				// Booleans go to the breaker as 0 or 1.
				settings.Add(new KeyValuePair<string, object>("Maintenance indicator enable", Convert.ToInt32(MaintenanceIndicator.Value)));
				// The time threshold is rebuilt from the picker keys (the year and month counts),
				// not from the label text reported through OnTrigger1SettingsChange.
				var time = TimeThresholdConverter.GetSeconds(Trigger1Years.Value.Key, Trigger1Months.Value.Key);
				// Both enable flags are always sent as 1, whatever the editors hold.
				settings.Add(new KeyValuePair<string, object>("Maintenance operating time enable", 1));
				settings.Add(new KeyValuePair<string, object>("Maintenance operating time threshold", time));
				settings.Add(new KeyValuePair<string, object>("Maintenance operation cycle enable", 1));
				settings.Add(new KeyValuePair<string, object>("Maintenance operation cycle threshold", Trigger2.Value));
				// Any Trigger3 value other than ShortCircuitTripping is sent as 0.
				settings.Add(new KeyValuePair<string, object>("Maintenance trip enable", Convert.ToInt32(Trigger3.Value == MaintenanceTripEnum.ShortCircuitTripping)));
			}

			if (settings.Any())
			{
				deviceHandler.SendDataToBreaker(settings);
			}
		}
	}
}
