/*
 * Holds one device setting as a bindable object, pairing a stored target value with an actual
 * value and deriving display strings and match and error flags from the two.
 * EditableDeviceSettingValue, SelectedOnOffValue and SetSelectedOnOffValue each write ActualValue,
 * and its setter then raises change notices for the derived properties that read it. For the two
 * delay settings ActualValue is a composite "number, i²t ON/OFF" string, which the display and OCR
 * properties split on the comma. IsMatch and IsError compare target and actual as numbers when
 * both parse, and otherwise fall back to an OFF check or a plain string comparison.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.Common;
using System;

namespace Braroren.Selneren.Common.DTOs
{
    public class DeviceSetting : NotifyPropertyChanged
    {
        private string _selectedI2TValue;
        /// <summary>
        /// Starts as "OFF", so SelectedOnOffValue reads null only after null is assigned to it; the
        /// ZSI default in its getter covers that case.
        /// </summary>
        private string _selectedOnOffValue = "OFF";
        private string _actualValue;
        private string _editableDeviceSettingValue;
        /// <summary>
        /// Optional callback from the constructor; only the ZSI branch of the SelectedOnOffValue
        /// setter invokes it, passing this instance.
        /// </summary>
        private readonly Action<object> _settingChanged;
        private string _settingCalculationResult;
        private string _unit;

        //Constructor
        public DeviceSetting(Action<object> settingChanged = null)
        {
            this._settingChanged = settingChanged;
        }


        #region Properties

        /// <summary>
        /// Setting selects the splitting, suffix and comparison rules used by most of the
        /// properties below.
        /// </summary>
        public DeviceSettingEnum Setting { get; set; }
        public DeviceSettingTypeEnum SettingType { get; set; }
        /// <summary>
        /// Assigning this raises no change notice; IsMatch and IsError are announced again only
        /// through the ActualValue setter.
        /// </summary>
        public string TargetValue { get; set; }

        public string ActualValue
        {
            get
            {
                return _actualValue;
            }
            set
            {
                _actualValue = value;
                // Every derived property below reads ActualValue, so all of them are announced
                // here; the setter does not compare old and new values and raises every notice on
                // each assignment.
                OnPropertyChanged(nameof(ActualValue));
                OnPropertyChanged(nameof(DisplayActualValue));
                OnPropertyChanged(nameof(OcrDisplayActualValue));
                OnPropertyChanged(nameof(OcrDisplayActualValueTsdTg));
                OnPropertyChanged(nameof(IsError));
                OnPropertyChanged(nameof(IsMatch));
            }
        }

        public bool IsHover { get; set; }


        public string Unit { get { return _unit; } set { _unit = value; OnPropertyChanged(nameof(Unit)); } }

        /// <summary>
        /// Get IsMatch property
        /// If null, then no store values and no call values, so color white
        /// If true, then store values and call values are equals, so color green
        /// If false, then store values and call values are not equals, so color red
        /// </summary>
        public bool? IsMatch
        {
            get
            {
                // With either side empty there is nothing to compare, so null is returned.
                if (!String.IsNullOrEmpty(TargetValue) && !String.IsNullOrEmpty(ActualValue))
                {
                    var actualValue = ActualValue;
                    var dTargetValue = Utils.TryConvertToDouble(TargetValue, out bool success1);
                    var dCallValue = Utils.TryConvertToDouble(actualValue, out bool success2);
                    // Example: target "0" and actual "off" do not both parse, the target parses to
                    // 0, so the case-insensitive OFF check gives true; target "5" and actual "5.0"
                    // both parse and compare equal.
                    return success1 && success2 ?
                        dTargetValue.Equals(dCallValue) :
                        success1 && dTargetValue.Equals(0d) ?
                            string.Compare(actualValue, "OFF", true, System.Globalization.CultureInfo.CurrentCulture) == 0 :
                            TargetValue == actualValue;
                }
                return null;
            }
        }


        public string EditableDeviceSettingValue
        {
            get { return _editableDeviceSettingValue; }
            set
            {
                _editableDeviceSettingValue = value;
                OnPropertyChanged(nameof(EditableDeviceSettingValue));
                // The field is assigned before this check so that the composition reads the new
                // value; for a delay setting, "0.2" with SelectedOnOffValue "ON" gives ActualValue
                // "0.2, i²t ON", and an empty part clears ActualValue to null.
                if (Setting == DeviceSettingEnum.IsShortCircuitDelay || Setting == DeviceSettingEnum.IsSelectivityDelay)
                {
                    if (!String.IsNullOrEmpty(EditableDeviceSettingValue) && !String.IsNullOrEmpty(SelectedOnOffValue))
                        ActualValue = EditableDeviceSettingValue + ", i²t " + SelectedOnOffValue;
                    else
                        ActualValue = null;
                }
                else
                    ActualValue = EditableDeviceSettingValue;
            }
        }

        /// <summary>
        /// Unlike the SelectedOnOffValue setter, this writes newValue straight into ActualValue
        /// without composing it, never fires the callback, and does nothing when the value is
        /// unchanged.
        /// </summary>
        public void SetSelectedOnOffValue(string newValue)
        {
            if (newValue != _selectedOnOffValue)
            {
                _selectedOnOffValue = newValue;
                ActualValue = newValue;
                OnPropertyChanged(nameof(SelectedOnOffValue));
            }
        }


        /// <summary>
        /// Gets the displayed Value of the settings
        /// </summary>
        public string DisplayActualValue
        {
            get
            {
                //Delay settings value is split with ','. 2nd part is on or off
                if (Setting == DeviceSettingEnum.IsShortCircuitDelay || Setting == DeviceSettingEnum.IsSelectivityDelay)
                {
                    if (!String.IsNullOrEmpty(ActualValue))
                    {
                        // Example: "0.2, i²t ON" splits into "0.2" and " i²t ON", giving "0.2 s,
                        // i²t ON"; a value without a comma gives null, and any parts after the
                        // second are dropped.
                        var splittedValue = ActualValue.Split(',');
                        if (splittedValue.Length < 2)
                            return null;
                        else
                            return splittedValue[0] + " s," + splittedValue[1];
                    }
                }
                // A delay setting reaches this point only when ActualValue is empty, and that
                // empty value is then returned as is.
                if (Setting == DeviceSettingEnum.LongtimeDelay && !String.IsNullOrEmpty(ActualValue))
                {
                    return ActualValue + "s";
                }
                return ActualValue;
            }
        }

        /// <summary>
        /// property to calculate settings like 2 x In or 100% Ir. This Calculation value is placed at left side of the setting
        /// </summary>
        public string SettingCalculation
        {
            get
            {
                // Each multiplier setting gets its own reference suffix: result "2" for
                // ShortCircuitCurrent shows "2 x Ir", and "100" for LongtimeCurrent shows "100 %
                // Ir"; other settings or an empty result give null.
                if (this.Setting == DeviceSettingEnum.ShortCircuitCurrent && !String.IsNullOrEmpty(SettingCalculationResult))
                {
                    return SettingCalculationResult + " x Ir";
                }
                if (this.Setting == DeviceSettingEnum.IsShortCircuitCurrent && !String.IsNullOrEmpty(SettingCalculationResult))
                {
                    return SettingCalculationResult + " x In";
                }
                if (this.Setting == DeviceSettingEnum.IsInstantaneousCurrent && !String.IsNullOrEmpty(SettingCalculationResult))
                {
                    return SettingCalculationResult + " x In";
                }
                else if (this.Setting == DeviceSettingEnum.LongtimeCurrent && !String.IsNullOrEmpty(SettingCalculationResult))
                {
                    return SettingCalculationResult + " % Ir";
                }
                return null;
            }
        }

        //The field SettingCalculationResult is necessary to send updates
        public string SettingCalculationResult
        {
            get { return _settingCalculationResult; }
            set
            {
                _settingCalculationResult = value;
                OnPropertyChanged(nameof(SettingCalculationResult));
                // SettingCalculation has no setter of its own, so its notice is raised here.
                OnPropertyChanged(nameof(SettingCalculation));
            }
        }

        public string SelectedI2TValue
        {
            get { return _selectedI2TValue; }
            set { _selectedI2TValue = value; OnPropertyChanged(nameof(SelectedI2TValue)); }
        }

        public string SelectedOnOffValue
        {
            get
            {
                // The zone selectivity (ZSI) settings read "OFF" when nothing is stored; other
                // settings return the stored value, which may be null.
                if (_selectedOnOffValue == null)
                {
                    if (this.Setting == DeviceSettingEnum.ZsiStd || this.Setting == DeviceSettingEnum.ZsiG)
                    {
                        return "OFF";
                    }
                }

                return _selectedOnOffValue;
            }
            set//sends an update!!
            {
                _selectedOnOffValue = value;
                OnPropertyChanged(nameof(SelectedOnOffValue));
                // The ZSI settings hold only ON/OFF, so the choice itself becomes ActualValue and
                // the callback (the confirmation pop-up) fires only when that value changes.
                if (this.Setting == DeviceSettingEnum.ZsiStd || this.Setting == DeviceSettingEnum.ZsiG)
                {
                    // This compares against the getter, so an assigned null is read as "OFF"; when
                    // ActualValue already equals the choice, nothing else happens and the callback
                    // is skipped.
                    if (ActualValue != SelectedOnOffValue)
                    {
                        ActualValue = SelectedOnOffValue;
                        _settingChanged?.Invoke(this);
                    }

                }
                else
                {
                    // Every non-ZSI setting takes this branch, not only the delay ones, and it
                    // rebuilds ActualValue with the same composition as
                    // EditableDeviceSettingValue.
                    if (!String.IsNullOrEmpty(EditableDeviceSettingValue) && !String.IsNullOrEmpty(_selectedOnOffValue))
                        ActualValue = EditableDeviceSettingValue + ", i²t " + SelectedOnOffValue;
                    else
                        ActualValue = null;
                }
            }
        }

        public string OcrDisplayActualValue
        {
            get
            {
                if (String.IsNullOrEmpty(ActualValue))
                {
                    return null;
                }

                //Delay settings value is split with ','. 2nd part is on or off
                if (Setting == DeviceSettingEnum.IsShortCircuitDelay || Setting == DeviceSettingEnum.IsSelectivityDelay)
                {
                    // Keeps only the numeric part before the first comma, e.g. "0.2" from "0.2,
                    // i²t ON".
                    var splittedValue = ActualValue.Split(',');
                    if (splittedValue.Length < 1)
                        return null;
                    else
                        return splittedValue[0];
                }
                return ActualValue;
            }
        }

        public string OcrDisplayActualValueTsdTg
        {
            get
            {
                if (String.IsNullOrEmpty(ActualValue))
                {
                    return null;
                }

                //Delay settings value is split with ','. 2nd part is on or off
                if (Setting == DeviceSettingEnum.IsShortCircuitDelay || Setting == DeviceSettingEnum.IsSelectivityDelay)
                {
                    // Returns the part after the first comma with its leading space, e.g. " i²t
                    // ON"; non-delay settings have no such part and give null.
                    var splittedValue = ActualValue.Split(',');
                    if (splittedValue.Length < 2)
                        return null;
                    else
                        return splittedValue[1];
                }
                return null;
            }
        }

        public string OcrDisplayTargetValue
        {
            get
            {
                if (String.IsNullOrEmpty(TargetValue))
                {
                    return null;
                }

                //Delay settings value is split with ','. 2nd part is on or off
                if (Setting == DeviceSettingEnum.IsShortCircuitDelay || Setting == DeviceSettingEnum.IsSelectivityDelay)
                {
                    // Applies the same first-part rule to the stored target so that IsError can
                    // compare it with OcrDisplayActualValue.
                    var splittedValue = TargetValue.Split(',');
                    if (splittedValue.Length < 1)
                        return null;
                    else
                        return splittedValue[0];
                }
                return TargetValue;
            }
        }

        public string OcrDisplayTargetValueTsdTg
        {
            get
            {
                if (String.IsNullOrEmpty(TargetValue))
                {
                    return null;
                }

                //Delay settings value is split with ','. 2nd part is on or off
                if (Setting == DeviceSettingEnum.IsShortCircuitDelay || Setting == DeviceSettingEnum.IsSelectivityDelay)
                {
                    // Applies the same suffix rule to the target so that IsError can compare the
                    // two i²t parts as strings.
                    var splittedValue = TargetValue.Split(',');
                    if (splittedValue.Length < 2)
                        return null;
                    else
                        return splittedValue[1];
                }
                return null;
            }
        }

        public bool IsError
        {
            get
            {
                // Either side empty counts as no error, whereas IsMatch returns null in that case.
                if (!String.IsNullOrEmpty(TargetValue) && !String.IsNullOrEmpty(ActualValue))
                {
                    if (Setting == DeviceSettingEnum.IsShortCircuitDelay || Setting == DeviceSettingEnum.IsSelectivityDelay)
                    {
                        var dTargetValue = Utils.TryConvertToDouble(OcrDisplayTargetValue, out bool success1);
                        var dCallValue = Utils.TryConvertToDouble(OcrDisplayActualValue, out bool success2);
                        if (success1 && success2)
                        {
                            // Example: target "0.2, i²t ON" and actual "0.2, i²t OFF" have equal
                            // numbers but different suffixes, so this is an error.
                            return !Utils.IsDoubleEquals(dTargetValue, dCallValue) || OcrDisplayActualValueTsdTg != OcrDisplayTargetValueTsdTg;
                        }
                        else
                        {
                            // If either numeric part fails to parse, the two whole composite
                            // strings must match exactly.
                            return TargetValue != ActualValue;
                        }
                    }
                    else
                    {
                        var dTargetValue = Utils.TryConvertToDouble(TargetValue, out bool success1);
                        var dCallValue = Utils.TryConvertToDouble(ActualValue, out bool success2);
                        if (success1 && success2)
                        {
                            return !Utils.IsDoubleEquals(dTargetValue, dCallValue);
                        }
                        else
                        {
                            // A target of zero accepts an actual of "OFF" in any letter case, as
                            // in IsMatch, but here the zero test goes through IsDoubleEquals
                            // rather than Equals.
                            if (success1 && Utils.IsDoubleEquals(dTargetValue, 0))
                            {
                                return string.Compare(ActualValue, "OFF", true, System.Globalization.CultureInfo.CurrentCulture) != 0;
                            }
                            else
                            {
                                return TargetValue != ActualValue;
                            }
                        }
                    }
                }
                return false;
            }
        }

        #endregion
    }
}
