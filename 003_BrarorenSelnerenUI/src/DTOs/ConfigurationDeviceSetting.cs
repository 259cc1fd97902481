/*
 * Holds one device configuration value for editing in a bound view: the text being edited, the
 * saved text it is compared with, numeric limits, step, unit and display hints. Every property
 * with a backing field raises a change notification when set; Setting, SettingType and TargetValue
 * do not. The ActualValue and SavedValue setters also announce the properties derived from them,
 * so the edited and limit flags stay current in the view. Assigning a value runs no further logic.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.ViewModels.Settings.Configuration;
using Utils = Braroren.Selneren.Common.Utils;

namespace Braroren.Selneren.UI.DTOs
{
    public class ConfigurationDeviceSetting : NotifyPropertyChanged
    {
        private string _actualValue;
        private string _unit;
        private string _editableDeviceSettingValue;
        private decimal _step;
        private decimal _minimum;
        private int _decimalNumber;
        private decimal _maximum;
        private string _savedValue;
        private int _maxLenght;
        private bool _isEnable;

        public ConfigurationDeviceSetting()
        {

        }

        public bool IsEnable
        {
            get
            {
                return this._isEnable;
            }
            set
            {
                this._isEnable = value; OnPropertyChanged("IsEnable");
            }
        }

        public ConfigurationDeviceSettingEnum? Setting { get; set; }
        public SettingsConfigurationTypeEnum SettingType { get; set; }
        public string TargetValue { get; set; }

        public string ActualValue
        {
            get { return this._actualValue; }
            set
            {
                this._actualValue = value;
                OnPropertyChanged("ActualValue");
                // Each derived flag reads ActualValue, so each is announced on every assignment;
                // SavedValue affects only IsValueEdited.
                OnPropertyChanged("DisplayActualValue");
                OnPropertyChanged("IsMinimumLimitReached");
                OnPropertyChanged("IsMaximumLimitReached");
                OnPropertyChanged("IsValueEdited");
            }
        }
        public string SavedValue
        {
            get { return this._savedValue; }
            set
            {
                this._savedValue = value;
                OnPropertyChanged("SavedValue");
                OnPropertyChanged("IsValueEdited");
            }
        }

        /// <summary>
        /// Compares by value when both texts convert, so "2.0" against a saved "2" is not an edit.
        /// Otherwise an ordinal string comparison decides, with null and empty counting as
        /// different.
        /// </summary>
        public bool IsValueEdited
        {
            get
            {
                if (!string.IsNullOrEmpty(this.ActualValue) && !string.IsNullOrEmpty(this.SavedValue))
                {
                    var isNumeric1 = Utils.TryConvertToDecimal(this.ActualValue, out bool isActualValueDecimal);
                    var isNumeric2 = Utils.TryConvertToDecimal(this.SavedValue, out bool isSavedValueDecimal);

                    if(isActualValueDecimal && isSavedValueDecimal) return isNumeric1 != isNumeric2;
                }
                return ActualValue != this.SavedValue;
            }
        }

        /// <summary>
        /// The bound is inclusive, so a value equal to Minimun counts as reached. Empty or
        /// non-numeric text reports false, and the maximum check below follows the same rule.
        /// </summary>
        public bool IsMinimumLimitReached
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var value = Utils.TryConvertToDecimal(ActualValue, out bool canConvert);
                    return canConvert && value <= this.Minimun;
                }
                return false;
            }
        }

        public bool IsMaximumLimitReached
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var value = Utils.TryConvertToDecimal(ActualValue, out bool canConvert);
                    return canConvert && value >= this.Maximum;
                }
                return false;
            }
        }

        public string Unit
        {
            get { return this._unit; }
            set { this._unit = value; OnPropertyChanged("Unit"); }
        }

        public decimal Step
        {
            get { return this._step; }
            set { this._step = value; OnPropertyChanged("Step"); }
        }

        public decimal Minimun
        {
            get { return this._minimum; }
            set { this._minimum = value; OnPropertyChanged("Minimun"); }
        }

        public decimal Maximum
        {
            get { return this._maximum; }
            set { this._maximum = value; OnPropertyChanged("Maximum"); }
        }
        public int DecimalNumber
        {
            get { return this._decimalNumber; }
            set
            {
                this._decimalNumber = value; OnPropertyChanged("DecimalNumber");
            }
        }

        public int MaxLenght
        {
            get { return this._maxLenght; }
            set { this._maxLenght = value; OnPropertyChanged("MaxLenght"); }
        }

        public string EditableDeviceSettingValue
        {
            get { return this._editableDeviceSettingValue; }
            set { this._editableDeviceSettingValue = value; OnPropertyChanged("EditableDeviceSettingValue"); }
        }

        /// <summary>
        /// Returns ActualValue unchanged. It has no setter, so the ActualValue setter announces it.
        /// </summary>
        public string DisplayActualValue
        {
            get { return ActualValue; }
        }
    }
}
