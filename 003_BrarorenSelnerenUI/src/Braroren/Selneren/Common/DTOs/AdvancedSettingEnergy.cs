/*
 * Holds one advanced energy trip-unit setting for data binding, with its values kept as text
 * alongside numeric bounds, step, multiplier and formatting hints. Computed properties parse
 * ActualValue and derive from it three things: whether it differs from SavedValue, whether it sits
 * at a bound, and a formatted result for the LS2 setting. Setters of the stored values raise
 * PropertyChanged for every computed property that depends on them, because computed properties
 * cannot raise notifications themselves. Clone builds a new DeviceSettingEnergy from the
 * argument's properties and does not read this instance.
 */
using System;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.Common.DTOs
{
    /// <summary>
    ///  class representing values of the advanced settings for the energy trip unit.
    /// Description of the setting values is the following:
    /// Target:
    /// User defined value that will have to be applied on the circuit breaker when the settings are committed.
    /// Actual:
    /// Value being currently in the tripping unit.
    /// </summary>
    public class AdvancedSettingEnergy : NotifyPropertyChanged
    {
        /// <summary>
        /// User defined value that will have to be applied on the circuit breaker when the settings are committed.
        /// </summary>
        public string TargetValue { get; set; }
        /// <summary>
        /// Backing field for ActualValue, which every computed property below reads, so its setter
        /// must re-announce all of them or bound views would keep showing stale derived values.
        /// </summary>
        private string _actualValue;
        /// <summary>
        /// Value being currently in the tripping unit.
        /// </summary>
        public string ActualValue
        {
            get => _actualValue;
            set
            {
                _actualValue = value;
                OnPropertyChanged(nameof(ActualValue));
                OnPropertyChanged(nameof(Calculation));
                OnPropertyChanged(nameof(ResultValue));
                OnPropertyChanged(nameof(SettingCalculation));
                OnPropertyChanged(nameof(DisplayActualValue));
                OnPropertyChanged(nameof(IsMinimumLimitReached));
                OnPropertyChanged(nameof(IsMaximumLimitReached));
                OnPropertyChanged(nameof(IsValueEdited));
            }
        }

        /// <summary>
        /// Baseline text that IsValueEdited compares ActualValue against, so changing it also
        /// re-announces that flag.
        /// </summary>
        private string _savedValue;
        public string SavedValue
        {
            get => _savedValue;
            set
            {
                _savedValue = value;
                OnPropertyChanged(nameof(SavedValue));
                OnPropertyChanged(nameof(IsValueEdited));
            }
        }

        /// <summary>
        /// Reports whether ActualValue differs from SavedValue, comparing as numbers when both
        /// parse and as text otherwise.
        /// </summary>
        public bool IsValueEdited
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue) && !string.IsNullOrEmpty(SavedValue))
                {
                    var actualValue = Utils.TryConvertToDecimal(ActualValue, out var successActualValue);
                    var oldValue = Utils.TryConvertToDecimal(SavedValue, out var successOldValue);

                    // Numeric comparison ignores formatting: "1.0" against "1" gives 1.0m == 1m,
                    // so the value does not count as edited.
                    if (successActualValue && successOldValue)
                    {
                        return actualValue != oldValue;
                    }
                }
                // Fallback when either side is empty or fails to parse: plain string inequality,
                // so "abc" against "abd" counts as edited and identical texts do not.
                return ActualValue != SavedValue;
            }
        }

        public bool IsMinimumLimitReached
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var actualValue = Utils.TryConvertToDecimal(ActualValue, out var success);
                    // The bound is inclusive: with Minimun 10, ActualValue "10" gives true, while
                    // an empty or unparsable value gives false.
                    return success && actualValue <= Minimun;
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
                    var actualValue = Utils.TryConvertToDecimal(ActualValue, out var success);
                    // Inclusive like the minimum check: with Maximum 100, ActualValue "100" or
                    // "120" gives true.
                    return success && actualValue >= Maximum;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts true, so a new instance reports IsEnable as true until it is set.
        /// </summary>
        private bool _isDisable = true;

        public bool IsEnable
        {
            get => _isDisable;
            set
            {
                _isDisable = value;
                OnPropertyChanged(nameof(IsEnable));
            }
        }

        /// <summary>
        /// Factor applied to the parsed ActualValue in Calculation; while it is null, Calculation
        /// and ResultValue stay null.
        /// </summary>
        private decimal? _multiplier;
        public decimal? Multiplier
        {
            get => _multiplier;
            set
            {
                _multiplier = value;
                OnPropertyChanged(nameof(Multiplier));
                OnPropertyChanged(nameof(Calculation));
                OnPropertyChanged(nameof(ResultValue));
            }
        }

        /// <summary>
        /// Product of the parsed ActualValue and Multiplier, or null when either is missing or the
        /// text does not parse.
        /// </summary>
        public decimal? Calculation
        {
            get
            {
                if (Multiplier != null && !string.IsNullOrEmpty(ActualValue))
                {
                    var convertedValue = Utils.TryConvertToDecimal(ActualValue, out var success);
                    if (!success)
                    {
                        return null;
                    }
                    // Example: ActualValue "50" with Multiplier 0.8 gives 40.0.
                    return convertedValue * Multiplier.Value;
                }
                return null;
            }
        }

        public string ResultValue
        {
            get
            {
                // A null Calculation, or any Setting and SettingType pair other than the two LS2
                // cases below, yields null.
                if (Calculation != null)
                {
                    if(Setting == AdvancedSettingEnergyEnum.LS2
                       && (SettingType == AdvancedSettingEnergyTypeEnum.MediumDelay
                       || SettingType == AdvancedSettingEnergyTypeEnum.LongDelay))
                    {
                        // Math.Round with no digits rounds half to even, so 40.0 gives "= 40 % Fn"
                        // and 42.5 gives "= 42 % Fn".
                        return $"= {Math.Round(Calculation.Value)} % Fn";
                    }

                    if (Setting == AdvancedSettingEnergyEnum.LS2
                        && SettingType == AdvancedSettingEnergyTypeEnum.LowDelay)
                    {
                        // Example: Calculation 1234 becomes 12.34, rounded to one decimal as "=
                        // 12.3 kW".
                        return $"= {Math.Round(Calculation.Value / 100, 1)} kW";
                    }
                }
                return null;
            }
        }

        private string _unit;
        public string Unit
        {
            get => _unit;
            set
            {
                _unit = value;
                OnPropertyChanged(nameof(Unit));
            }
        }

        private decimal _step;

        public decimal Step
        {
            get => _step;
            set
            {
                _step = value;
                OnPropertyChanged(nameof(Step));
            }
        }

        private decimal _minimum;

        public decimal Minimun
        {
            get => _minimum;
            set
            {
                _minimum = value;
                OnPropertyChanged(nameof(Minimun));
            }
        }

        private decimal _maximum;

        public decimal Maximum
        {
            get => _maximum;
            set
            {
                _maximum = value;
                OnPropertyChanged(nameof(Maximum));
            }
        }

        private AdvancedSettingEnergyEnum? _setting;
        /// <summary>
        /// Setting and SettingType together choose the ResultValue format shown above.
        /// </summary>
        public AdvancedSettingEnergyEnum? Setting
        {
            get => _setting;
            set => _setting = value;
        }

        public AdvancedSettingEnergyTypeEnum? SettingType { get; set; }

        private int _decimalNumber;

        public int DecimalNumber
        {
            get => _decimalNumber;
            set
            {
                _decimalNumber = value;
                OnPropertyChanged(nameof(DecimalNumber));
            }
        }
        private int _maxLenght;

        public int MaxLenght
        {
            get => _maxLenght;
            set
            {
                _maxLenght = value;
                OnPropertyChanged(nameof(MaxLenght));
            }
        }

        private string _editableDeviceSettingValue;

        public string EditableDeviceSettingValue
        {
            get => _editableDeviceSettingValue;
            set
            {
                _editableDeviceSettingValue = value;
                OnPropertyChanged(nameof(EditableDeviceSettingValue));
            }
        }

        /// <summary>
        /// Mirrors ActualValue so views can bind to it; the ActualValue setter re-announces it.
        /// </summary>
        public string DisplayActualValue => ActualValue;

        /// <summary>
        /// Always null.
        /// </summary>
        public string SettingCalculation => null;

        /// <summary>
        /// Returns a new DeviceSettingEnergy whose listed properties are copied one by one from
        /// itemToClone; any property not listed keeps its default.
        /// </summary>
        public DeviceSettingEnergy Clone(DeviceSettingEnergy itemToClone)
        {
            return new DeviceSettingEnergy
            {
                Setting = itemToClone.Setting,
                SettingType = itemToClone.SettingType,
                ProfileType = itemToClone.ProfileType,
                IsEnable = itemToClone.IsEnable,
                TargetValue = itemToClone.TargetValue,
                ActualValue = itemToClone.ActualValue,
                I2TValue = itemToClone.I2TValue,
                SelectedI2TValue = itemToClone.SelectedI2TValue,
                Unit = itemToClone.Unit,
                Step = itemToClone.Step,
                Minimun = itemToClone.Minimun,
                Maximum = itemToClone.Maximum,
                DecimalNumber = itemToClone.DecimalNumber,
                Multiplier = itemToClone.Multiplier,
                MaxLenght = itemToClone.MaxLenght
            };
        }
    }
}
