/*
 * Looks up the current value text of an edited alarm setting. ValidateSetting dispatches on the
 * setting's type string, then each private method matches the setting string against one of five
 * lists. The caller must assign those lists first, and each method reads only its own list. A
 * result is an on/off text, "ON" or "OFF" for group alarms, or the ActualValue of a value entry
 * inside an alarm. Unrecognised strings leave string.Empty, while a lookup through a
 * null-conditional chain that finds no entry gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;

namespace Helpers
{
	public class SaveAlarmSettingsValidatorHelper
	{
		/// <summary>
		/// Each list must be assigned before a ValidateSetting call reaches the method that reads
		/// it, since the lookups enumerate it directly.
		/// </summary>
		public List<AlarmSettingEnergy> AlarmSettingList { get; set; }
		public List<AlarmSettingEnergy> CustomAlarmSettingList { get; set; }
		public List<AlarmSettingEnergy> DipAndSwellSettingList { get; set; }
		public List<AlarmSettingEnergy> HardwareSettingList { get; set; }
		public List<GroupAlarmSetting> GroupAlarmSettingList { get; set; }

		/// <summary>
		/// Texts returned by ValidateGroupAlarm for a selected or unselected group entry.
		/// </summary>
		private const string On = "ON";
		private const string Off = "OFF";

		/// <summary>
		/// A null editedSetting, or a type string matching no case, returns string.Empty.
		/// </summary>
		public string ValidateSetting(EditedSetting editedSetting)
		{
			var editedSettingValue = string.Empty;
			if (editedSetting != null)
			{
				// Checked before the switch, so any type string containing "Custom"
				// (case-sensitive) takes the custom path even if it also resembles another type.
				if (editedSetting.SettingTypeEnum.Contains("Custom"))
				{
					editedSettingValue = ValidateCustomAlarm(editedSetting);
				}
				else
				{
					// Each pair of case labels accepts two spellings of the same type and routes
					// them to one method.
					switch (editedSetting.SettingTypeEnum)
					{
						case "Prealarms":
						case "Alert":
							editedSettingValue = ValidateAlarm(editedSetting);
							break;
						case "DipAndSwell":
						case "DipSwell":
							editedSettingValue = ValidateDipAndSwell(editedSetting);
							break;
						case "GroupAlarm":
						case "GeneralHighAlarmSettings":
							editedSettingValue = ValidateGroupAlarm(editedSetting);
							break;
						case "Hardware":
						case "General":
							editedSettingValue = ValidateHardwareMode(editedSetting);
							break;
					}
				}
			}
			return editedSettingValue;
		}

		private string ValidateAlarm(EditedSetting editedSetting)
		{
			var editedSettingValue = string.Empty;
			switch (editedSetting.SettingEnum)
			{
				case "PTA1":
				case "PTA2":
				case "PreTrip1AlarmSettings":
				case "PreTrip2AlarmSettings":
					// Expects an entry whose Setting name equals the setting string exactly, and
					// returns that entry's on/off text.
					editedSettingValue = AlarmSettingList.FirstOrDefault(item => item.Setting.ToString() == editedSetting.SettingEnum).OnOffValueText;
					break;
				case "PreTripAlarmPickupThreshold":
				case "PreTripAlarmPickupTimedelay":
				case "PreTrip1PickupIrThreshold":
				case "PreTrip1PickupTrThreshold":
					// Value settings of the first pre-trip alarm are found under either of its two
					// entry names, then by value name; the result is null if the entry or the
					// value is absent.
					editedSettingValue = AlarmSettingList.FirstOrDefault(item => item.Setting is AlarmSettingEnum.PTA1 or AlarmSettingEnum.PreTrip1AlarmSettings)?.AlarmSettingsValueList
						.FirstOrDefault(alarm => alarm.AlarmSettingValueEnum.ToString() == editedSetting.SettingEnum)?.ActualValue;
					break;
				case "PreTripAlarm2PickupThreshold":
				case "PreTripAlarm2PickupTimedelay":
				case "PreTrip2PickupIrThreshold":
				case "PreTrip2PickupTrThreshold":
					// Same lookup as above, for the second pre-trip alarm's entry.
					editedSettingValue = AlarmSettingList.FirstOrDefault(item => item.Setting is AlarmSettingEnum.PTA2 or AlarmSettingEnum.PreTrip2AlarmSettings)?.AlarmSettingsValueList
						.FirstOrDefault(alarm => alarm.AlarmSettingValueEnum.ToString() == editedSetting.SettingEnum)?.ActualValue;
					break;
			}
			return editedSettingValue;
		}

		private string ValidateCustomAlarm(EditedSetting editedSetting)
		{
			var editedSettingValue = string.Empty;
			// For custom alarms the type string carries the alarm's text and the setting string
			// "Custom" (the energy page's "CustomAlarmSetting") asks for its on/off state. Any other setting string names a value inside
			// that alarm.
			if (editedSetting.SettingEnum is "Custom" or "CustomAlarmSetting")
			{
				// Expects a custom alarm whose text equals the type string, and returns its on/off
				// text.
				editedSettingValue = CustomAlarmSettingList
					.FirstOrDefault(item => item.CustomAlarmText.Equals(editedSetting.SettingTypeEnum)).OnOffValueText;
			}
			else
			{
				// The null-conditional chain yields null when no alarm has that text or it has no
				// value with that name.
				editedSettingValue = CustomAlarmSettingList
					.FirstOrDefault(s => s.CustomAlarmText.Equals(editedSetting.SettingTypeEnum))?.AlarmSettingsValueList
					.FirstOrDefault(a => a.AlarmSettingValueEnum.ToString() == editedSetting.SettingEnum)?.ActualValue;
			}
			return editedSettingValue;
		}

		private string ValidateDipAndSwell(EditedSetting editedSetting)
		{
			var editedSettingValue = string.Empty;
			switch (editedSetting.SettingEnum)
			{
				case "DIP":
				case "SWELL":
				case "DipSetting":
				case "SwellSetting":
					// On/off lookup by exact Setting name, as in ValidateAlarm.
					editedSettingValue = DipAndSwellSettingList.FirstOrDefault(item => item.Setting.ToString() == editedSetting.SettingEnum).OnOffValueText;
					break;
				case "DipFactor":
				case "DipFactorSetting":
					// Dip factor values live under the DIP or DipSetting entry, and swell factors
					// under the matching swell entry below.
					editedSettingValue = DipAndSwellSettingList.FirstOrDefault(item => item.Setting is AlarmSettingEnum.DIP or AlarmSettingEnum.DipSetting)
					?.AlarmSettingsValueList.FirstOrDefault(alarm => alarm.AlarmSettingValueEnum.ToString() == editedSetting.SettingEnum)?.ActualValue;
					break;
				case "SwellFactor":
				case "SwellFactorSetting":
					editedSettingValue = DipAndSwellSettingList.FirstOrDefault(item => item.Setting is AlarmSettingEnum.SWELL or AlarmSettingEnum.SwellSetting)
					?.AlarmSettingsValueList.FirstOrDefault(alarm => alarm.AlarmSettingValueEnum.ToString() == editedSetting.SettingEnum)?.ActualValue;
					break;
			}
			return editedSettingValue;
		}

		private string ValidateGroupAlarm(EditedSetting editedSetting)
		{
			var editedSettingValue = string.Empty;
			// Group entries are matched by the name of their Alarm value; with no match the result
			// stays string.Empty.
			var groupValue = GroupAlarmSettingList.FirstOrDefault(alarm => alarm.Alarm.ToString().Equals(editedSetting.SettingEnum));

			if (groupValue != null)
			{
				editedSettingValue = groupValue.IsSelected ? On : Off;
			}
			return editedSettingValue;
		}

		private string ValidateHardwareMode(EditedSetting editedSetting)
		{
			var editedSettingValue = string.Empty;
			// Only the setting string "Hardware" (the energy page's "AutotestProtection") is looked up. It is used both to pick the list
			// entry and the value inside it.
			if (editedSetting.SettingEnum is "Hardware" or "AutotestProtection")
			{
				// Null when the list has no matching entry or the entry has no matching value.
				editedSettingValue = HardwareSettingList.FirstOrDefault(item => item.Setting.ToString() == editedSetting.SettingEnum)
					?.AlarmSettingsValueList.FirstOrDefault(alarm => alarm.AlarmSettingValueEnum.ToString() == editedSetting.SettingEnum)?.ActualValue;
			}
			return editedSettingValue;
		}
	}
}
