/*
 * Holds one energy-protection device setting as edited in the UI: target, actual and saved values
 * as strings, editor limits and step, and an optional I2T selection. The ActualValue setter raises
 * notifications for every derived property, so bindings for edited state, limit flags, calculated
 * result and match state refresh together. IsValueEdited and IsI2TvalueEdited compare current
 * values with saved ones. IsMatch compares the actual value with TargetValue using rules that
 * depend on the setting, and Calculation scales the actual value by Multiplier. One Clone copies a
 * chosen set of properties into a new instance; the other makes a shallow copy of all fields.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Enums;
using System;
using System.Globalization;
using System.Linq;

namespace Braroren.Selneren.UI.DTOs
{
    public class DeviceSettingEnergy : Helpers.NotifyPropertyChanged, ICloneable
    {
        #region Attributes
        private string _actualValue;
        private string _unit;
        private string _editableDeviceSettingValue;
        private decimal _step;
        private decimal _minimum;
        private int _decimalNumber;
        private decimal _maximum;
        private decimal? _multiplier;   
        private string _i2TValue;
        private string _selectedI2TValue;
        private string _savedI2TValue;
        private string _savedValue;
        private int _maxLenght;
        private string _actualOnOffValue;
        #endregion

        #region Constructors

        /// <summary>
        /// Backed by _isDisable, which starts true, so a new instance is enabled.
        /// </summary>
        public bool IsEnable { get => _isDisable; set { _isDisable = value; OnPropertyChanged(nameof(IsEnable)); } }
        private bool _isDisable = true;

        public DeviceSettingEnergy() { }
        #endregion

        #region Properties

        public DeviceSettingEnum? Setting { get; set; }
        public DeviceSettingTypeEnum? SettingType { get; set; }

        public ProfileTypeEnum ProfileType { get; set; }

        public string TargetValue { get; set; }
        public string ActualValue
        {
            get { return _actualValue; }
            set { _actualValue = value; OnPropertyChanged(nameof(ActualValue)); OnPropertyChanged(nameof(Calculation)); OnPropertyChanged(nameof(ResultValue)); OnPropertyChanged(nameof(SettingCalculation)); OnPropertyChanged(nameof(DisplayActualValue)); OnPropertyChanged(nameof(IsMinimumLimitReached)); OnPropertyChanged(nameof(IsMaximumLimitReached)); OnPropertyChanged(nameof(IsValueEdited)); OnPropertyChanged(nameof(IsMatch)); }
        }
        public string SavedValue
        {
            get { return _savedValue; }
            set { _savedValue = value; OnPropertyChanged(nameof(SavedValue)); OnPropertyChanged(nameof(IsValueEdited)); }
        }
        public bool IsValueEdited
        {
            get
            {
                // When both values parse as decimals they are compared as numbers, so "1.0"
                // against "1" is not an edit. Otherwise the strings are compared: two nulls count
                // as unedited, and null against any text counts as edited.
                if (!string.IsNullOrEmpty(ActualValue) && !string.IsNullOrEmpty(SavedValue))
                {
                    var actualValueTh = ActualValue.TryConvertToDecimal(out bool isActualValueConvertedToDecimal);
                    var savedValueTh = SavedValue.TryConvertToDecimal(out bool isSavedValueConvertedToDecimal);
                    if (isActualValueConvertedToDecimal && isSavedValueConvertedToDecimal)
                    {
                        return actualValueTh != savedValueTh;
                    }
                }

                return ActualValue != SavedValue;
            }
        }
        public bool IsMinimumLimitReached
        {
            get
            {
                bool isHighValue = false;
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var actualValue = ActualValue.TryConvertToDecimal(out bool result);
                    // An empty or unparseable value never reaches the limit; a value at or below
                    // Minimun does, for example 0.4 when Minimun is 0.4.
                    isHighValue = result && actualValue <= Minimun;
                }

                return isHighValue;
            }
        }

        public bool IsMaximumLimitReached
        {
            get
            {
                bool isHighValue = false;
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var actualValue = ActualValue.TryConvertToDecimal(out bool result);
                    // Mirror of the minimum check: true for a parsed value at or above Maximum.
                    isHighValue = result && actualValue >= Maximum;
                }

                return isHighValue;
            }
        }

        public decimal? Multiplier
        {
            get { return _multiplier; }
            set { _multiplier = value; OnPropertyChanged(nameof(Multiplier)); OnPropertyChanged(nameof(Calculation)); OnPropertyChanged(nameof(ResultValue)); }
        }
        public decimal? Calculation
        {
            get
            {
                // Needs both a Multiplier and a non-empty ActualValue; otherwise the result is
                // null.
                if (Multiplier.HasValue && !string.IsNullOrEmpty(ActualValue))
                {
                    var actual = ActualValue.TryConvertToDecimal(out bool validActualValue);
                    // The product rating is read on every evaluation, though it only affects the
                    // LO setting.
                    var productRatingPlugin = ConstantsProperties.GetProduct().RatingPlugIN.TryConvertToDecimal(out bool validRatingPlugin);
                    // An unparseable actual value leaves calculationValue null. The comparison
                    // below is then false, so null is returned.
                    var calculationValue = validActualValue ? actual * Multiplier : null;
                    // For LO the product is capped at the rating plug value when that parses: 0.8
                    // with Multiplier 250 gives 200, which is returned as 160 if RatingPlugIN is
                    // "160".
                    if (Setting == DeviceSettingEnum.LO && validRatingPlugin)
                    {
                        if (calculationValue > productRatingPlugin)
                        {
                            return productRatingPlugin;
                        }
                    }

                    return calculationValue;
                }
                else
                {
                    return null;
                }
            }
        }

        public string ResultValue
        {
            // Math.Round on a decimal rounds halves to the even neighbour, so 200.5 shows as "200"
            // and 201.5 as "202".
            get { return Calculation.HasValue ? $"{Math.Round(Calculation.Value)}" : null; }
        }

        public string I2TValue { get { return _i2TValue; } set { _i2TValue = value; OnPropertyChanged(nameof(I2TValue)); } }
        public string Unit { get { return _unit; } set { _unit = value; OnPropertyChanged(nameof(Unit)); } }
        public decimal Step { get { return _step; } set { _step = value; OnPropertyChanged(nameof(Step)); } }
        public decimal Minimun { get { return _minimum; } set { _minimum = value; OnPropertyChanged(nameof(Minimun)); } }
        public decimal Maximum { get { return _maximum; } set { _maximum = value; OnPropertyChanged(nameof(Maximum)); } }
        public int DecimalNumber { get { return _decimalNumber; } set { _decimalNumber = value; OnPropertyChanged(nameof(DecimalNumber)); } }
        public int MaxLenght
        {
            get { return _maxLenght; }
            set { _maxLenght = value; OnPropertyChanged(nameof(MaxLenght)); }
        }

        public string EditableDeviceSettingValue
        {
            get { return _editableDeviceSettingValue; }
            set
            {
                _editableDeviceSettingValue = value;
                OnPropertyChanged(nameof(EditableDeviceSettingValue));
            }
        }

        public string DisplayActualValue { get { return this.ActualValue; } }

        public string SettingCalculation
        {
            get
            {
                // Appends the quantity the value is a multiple of: Ir, i and tri refer to In,
                // while t1 and LO refer to Ir. For example "0.8" for Ir gives "0.8 x In"; other
                // settings, or an empty value, give null.
                if (Setting == DeviceSettingEnum.Ir && !string.IsNullOrEmpty(ActualValue))
                {
                    return $"{ActualValue} x In";
                }
                else if (Setting == DeviceSettingEnum.t1 && !string.IsNullOrEmpty(ActualValue))
                {
                    return $"{ActualValue} x Ir";
                }
                else if (Setting == DeviceSettingEnum.i && !string.IsNullOrEmpty(ActualValue))
                {
                    return $"{ActualValue} x In";
                }
                else if (Setting == DeviceSettingEnum.tri && !string.IsNullOrEmpty(ActualValue))
                {
                    return $"{ActualValue} x In";
                }
                else if (Setting == DeviceSettingEnum.LO && !string.IsNullOrEmpty(ActualValue))
                {
                    return $"{ActualValue} x Ir";
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsI2TvalueEdited
        {
            get
            {
                // Plain string comparison, so null and an empty string count as different.
                return SelectedI2TValue != SavedI2TValue;
            }

        }

        public string ActualOnOffValue
        {
            get { return _actualOnOffValue; }
            set { _actualOnOffValue = value; OnPropertyChanged(nameof(ActualOnOffValue)); OnPropertyChanged(nameof(IsMatch)); }
        }

        public string SavedI2TValue
        {
            get
            {
                return _savedI2TValue;
            }
            set
            {
                _savedI2TValue = value; OnPropertyChanged(nameof(SavedI2TValue)); OnPropertyChanged(nameof(IsI2TvalueEdited));
            }
        }
        public string SelectedI2TValue
        {
            get
            {
                return _selectedI2TValue;
            }
            set
            {
                _selectedI2TValue = value; OnPropertyChanged(nameof(SelectedI2TValue)); OnPropertyChanged(nameof(IsI2TvalueEdited)); OnPropertyChanged(nameof(IsMatch));
            }
        }

        public DeviceSettingEnergy Clone(DeviceSettingEnergy itemToClone)
        {
            // Copies only the listed properties, so SavedValue, SavedI2TValue and
            // EditableDeviceSettingValue stay null on the copy and its edited flags compare
            // against null. Each setter raises its notifications on the new instance.
            return new DeviceSettingEnergy()
            {
                Setting = itemToClone.Setting,
                ActualOnOffValue = itemToClone.ActualOnOffValue,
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

        public bool? IsMatch
        {
            get
            {
                // Returns null, meaning no verdict, unless a target exists and either an actual
                // value or an on/off value is present.
                if (!string.IsNullOrEmpty(TargetValue) && (!string.IsNullOrEmpty(ActualValue) || !string.IsNullOrEmpty(ActualOnOffValue)))
                {

                    // t2 and Ip are compared as invariant-culture decimals. A failed
                    // decimal.TryParse leaves 0, so an unparseable side is compared as zero.
                    if (Setting == DeviceSettingEnum.t2 || Setting == DeviceSettingEnum.Ip)
                    {

                        bool isTargetValueParsed = decimal.TryParse(TargetValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var targetValue);
                        bool isActualValueParsed = decimal.TryParse(ActualValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var actualValue);
                        // With an I2T option selected, I2TValue with its ", " separators removed
                        // must also equal SelectedI2TValue; for example "a, b" becomes "ab".
                        if (!string.IsNullOrEmpty(ActualValue) && !string.IsNullOrEmpty(SelectedI2TValue) && isTargetValueParsed && isActualValueParsed)
                        {
                            return targetValue == actualValue && I2TValue?.Replace(", ", "") == this.SelectedI2TValue;
                        }
                        else
                        {
                            return targetValue == actualValue;
                        }
                    }

                    string value = ActualValue;
                    string onOffState = null;

                    // For these on/off settings the value to compare comes from ActualOnOffValue.
                    // Except for Mode_onAVR_onFly, ActualValue is kept as a state that must be ON,
                    // or absent, for a numeric match. An ActualValue of OFF, in any case, replaces
                    // the value with "OFF".
                    if (Setting == DeviceSettingEnum.Mode_onAVR_onFly || Setting == DeviceSettingEnum.ARTest || Setting == DeviceSettingEnum.NbAR || Setting == DeviceSettingEnum.AReset || Setting == DeviceSettingEnum.Ploss)
                    {
                        value = ActualOnOffValue;
                        if (Setting != DeviceSettingEnum.Mode_onAVR_onFly)
                        {
                            onOffState = ActualValue;
                        }
                        if (string.Compare(ActualValue, "OFF", true, CultureInfo.CurrentCulture) == 0)
                        {
                            value = "OFF";
                        }
                    }

                    // Numeric comparison comes first, and applies when both sides convert to
                    // double.
                    var targetDoubleValue = Utils.TryConvertToDouble(TargetValue, out bool isTargetValueDouble);
                    var actualDoubleValue = Utils.TryConvertToDouble(value, out bool isActualValueDouble);
                    if (isTargetValueDouble && isActualValueDouble)
                    {
                        return Utils.IsDoubleEquals(targetDoubleValue, actualDoubleValue) && (string.Compare(onOffState, "ON", true, CultureInfo.CurrentCulture) == 0 || onOffState == null);
                    }

                    // A target that is neither OFF nor numerically zero is compared as exact,
                    // case-sensitive text.
                    if ((!isTargetValueDouble || !Utils.IsDoubleEquals(targetDoubleValue, 0)) && string.Compare(TargetValue, "OFF", true, CultureInfo.CurrentCulture) != 0)
                    {
                        return TargetValue == value;
                    }

                    // An OFF or zero target matches when the value is OFF or the setting is
                    // disabled. For example, target "0" with value "OFF" skips the numeric branch,
                    // fails the check above and returns true here.
                    return string.Compare(value, "OFF", true, CultureInfo.CurrentCulture) == 0 || this.IsEnable == false;
                }
                return null;
            }
        }
        #endregion
        #region Methodes
        public object Clone()
        {
            // A shallow copy of every field, including the saved values that the other Clone
            // leaves out.
            return this.MemberwiseClone();
        }
        #endregion
    }
}
