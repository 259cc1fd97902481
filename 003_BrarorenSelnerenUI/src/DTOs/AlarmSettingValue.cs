/*
 * Models one editable alarm value and, for custom alarms, links it to the sibling values that make
 * up that alarm: a type dropdown, two dependent option dropdowns, and pick-up, dropout and delay
 * fields. Assigning ActualValue announces the derived properties and then runs
 * ChangeDropdownOptions. That method narrows the option lists from the relation dictionaries and
 * selects their first entries. Those selections are ActualValue assignments on the linked
 * settings, so the same logic also runs there. Each matching branch ends in RefreshOptions, which
 * loads the matching CustomConfigList row into the pick-up, dropout and delay values. Exceptions
 * in either method are logged and swallowed, so linked values can be left partly updated.
 */
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Helpers;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Utils = Braroren.Selneren.Common.Utils;
using ConstantsProperties = Braroren.Selneren.Common.Constants.ConstantsProperties;

namespace Braroren.Selneren.UI.DTOs
{
    public class AlarmSettingValue: NotifyPropertyChanged
    {
        private string _actualValue;
        private string _unit;
        private decimal _step;
        private decimal _minimum;
        private decimal _maximum;
        private decimal? _multiplier;
        private string _savedValue;
        private int _maxLenght;
        private int _index;
        private string _typeOfSettings;
        private ObservableCollection<string> _typeList;
        private ObservableCollection<string> _option1List;
        private ObservableCollection<string> _option2List;
        private AlarmSettingValueEnum _alarmSettingValueEnum;
        /// <summary>
        /// Maps a (type, option1) pair to the option2 choices allowed for that pair. A pair that is
        /// missing makes ChangeDropdownOptions throw KeyNotFoundException, which is caught and
        /// logged.
        /// </summary>
        private Dictionary<Tuple<string, string>, List<string>> _typeOption2Relations = new Dictionary<Tuple<string, string>, List<string>>();
        /// <summary>
        /// Maps a type to the option1 choices allowed for it.
        /// </summary>
        private Dictionary<string, List<string>> _typeOptin1Relations = new Dictionary<string, List<string>>();
        /// <summary>
        /// Type names this value can take; a value found here is handled as a type selection. The
        /// list starts empty, so on settings that are not a type dropdown Contains is simply false.
        /// </summary>
        private List<string> _types = new List<string>();
        /// <summary>
        /// Links to sibling settings of the same custom alarm. ChangeDropdownOptions and
        /// RefreshOptions use them without null checks, so a branch that reaches an unset link
        /// fails inside its try block and is logged.
        /// </summary>
        private AlarmSettingValue _option1Setting;
        private AlarmSettingValue _option2Setting;
        private AlarmSettingValue _typeSetting ;
        private AlarmSettingValue _pickUpValue;
        private AlarmSettingValue _pickUpDelayValue;
        private AlarmSettingValue _dropoutValue;
        private AlarmSettingValue _dropoutDelayValue;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rows of the custom alarm configuration. RefreshOptions takes the first row whose
        /// TypeOfMeasure, Option1 and Option2 match exactly.
        /// </summary>
        private List<CustomAlarmConfigFileItem> _customConfigList;
        private bool _isReadOnly;

        public string ActualValue
        {
            get {
                return this._actualValue;
            }
            set {
                this._actualValue = value;
                OnPropertyChanged("ActualValue");
                OnPropertyChanged("IsMinimumLimitReached");
                OnPropertyChanged("IsMaximumLimitReached");
                OnPropertyChanged("IsValueEdited");
                OnPropertyChanged("ResultValue");
                // Runs the dropdown cascade on every assignment, including assignments made by
                // RefreshOptions. When the value is in none of Types, Option1List or Option2List,
                // no branch matches and nothing else changes.
                ChangeDropdownOptions();
            }
        }

        public string SavedValue
        {
            get
            {
                return this._savedValue;
            }
            set
            {
                this._savedValue = value;
                OnPropertyChanged("SavedValue");
                OnPropertyChanged("IsValueEdited");
            }
        }

        public List<CustomAlarmConfigFileItem> CustomConfigList
        {
            get
            {
                return this._customConfigList;
            }
            set
            {
                this._customConfigList = value;
                OnPropertyChanged("CustomConfigList");
            }
        }

        public AlarmSettingValue PickUpValue
        {
            get
            {
                return _pickUpValue;
            }

            set
            {
                this._pickUpValue = value;
                OnPropertyChanged("PickUpValue");
            }
        }
        public AlarmSettingValue TypeSetting
        {
            get
            {
                return _typeSetting;
            }

            set
            {
                this._typeSetting = value;
                OnPropertyChanged("TypeSetting");
            }
        }
        public AlarmSettingValue PickUpDelayValue
        {
            get
            {
                return _pickUpDelayValue;
            }

            set
            {
                this._pickUpDelayValue = value;
                OnPropertyChanged("PickUpDelayValue");
            }
        }

        public AlarmSettingValue DropoutValue
        {
            get
            {
                return _dropoutValue;
            }

            set
            {
                this._dropoutValue = value;
                OnPropertyChanged("DropoutValue");
            }
        }

        public AlarmSettingValue DropoutDelayValue
        {
            get
            {
                return _dropoutDelayValue;
            }

            set
            {
                this._dropoutDelayValue = value;
                OnPropertyChanged("DropoutDelayValue");
            }
        }
        public AlarmSettingValue Option1Setting
        {
            get
            {
                return this._option1Setting;
            }
            set
            {
                this._option1Setting = value;
                OnPropertyChanged("Option1Setting");
            }
        }
        public AlarmSettingValue Option2Setting
        {
            get
            {
                return this._option2Setting;
            }
            set
            {
                this._option2Setting = value;
                OnPropertyChanged("Option2Setting");
            }
        }
        public Dictionary<Tuple<string, string>, List<string>> TypeOption2Relations
        {
            get
            {
                return this._typeOption2Relations;
            }
            set
            {
                this._typeOption2Relations = value;
                OnPropertyChanged("TypeOption2Relations");
            }
        }
        public Dictionary<string, List<string>> TypeOption1Relations
        {
            get
            {
                return this._typeOptin1Relations;
            }
            set
            {
                this._typeOptin1Relations = value;
                OnPropertyChanged("TypeOption1Relations");
            }
        }
        public List<string> Types
        {
            get
            {
                return this._types;
            }
            set
            {
                this._types = value;
                OnPropertyChanged("Types");
            }
        }
        public ObservableCollection<string> TypeList
        {
            get
            {
                return this._typeList;
            }
            set
            {
                this._typeList = value;
                OnPropertyChanged("TypeList");
            }
        }
        public ObservableCollection<string> Option1List
        {
            get
            {
                return this._option1List;
            }
            set
            {
                this._option1List = value;
                OnPropertyChanged("Option1List");
            }
        }
        public ObservableCollection<string> Option2List
        {
            get
            {
                return this._option2List;
            }
            set
            {
                this._option2List = value;
                OnPropertyChanged("Option2List");
            }
        }

        /// <summary>
        /// Turns a table cell into a number. "0.5 x" gives 0.5 × product Rating (rating 5 gives
        /// 2.5). "90%" gives 90. Text containing "Fn" gives the grid nominal frequency. Anything
        /// else must be a plain decimal or Convert throws. Null, empty or "-" gives 0.
        /// </summary>
        private decimal CalculateMinMaxFromText(string input)
        {
            if (string.IsNullOrEmpty(input) || input == "-") return decimal.Zero;
            decimal value;
            // The separator is changed to the culture's one before parsing, so "0,5 x" and
            // "0.5 x" give the same result.
            input = Utils.ReplaceCurrentSeparatorWithCultureSeparator(input);
            // Checked ignoring case and before "%", so any text containing an x is read as a
            // factor of the rating. Only the part before the first space is taken as that factor.
            if (input.ToLower().Contains("x"))
            {
                value = Convert.ToDecimal(input.Split(' ')[0]) * Convert.ToDecimal(ConstantsProperties.GetProduct().Rating);
            }
            else if (input.Contains("%"))
                value = Convert.ToDecimal(input.Split('%')[0]);

            else if (input.Contains("Fn"))
            {
                value = Utils.TryConvertToDecimal(ConstantsProperties.GetProduct().GridNominalFrequency, out bool canConvert);
            }
            else
            {
                value = Convert.ToDecimal(input);
            }
            return value;
        }
        /// <summary>
        /// Picks a branch by where ActualValue is found. A type narrows both option lists, selects
        /// their first entries and refreshes. An option1 value narrows option2 for the current type
        /// and refreshes. An option2 value only refreshes. For example, type "U" with option1
        /// choices ["Over","Under"] selects "Over", then takes the option2 list stored under
        /// ("U","Over") and selects its first entry. An empty list makes First throw, and that is
        /// logged.
        /// </summary>
        private void ChangeDropdownOptions()
        {
            try
            {
                // A value equal to "OFF" in any case acts only on a custom alarm number setting
                // whose Types hold that exact text. The options are then filled as for a type but
                // locked read-only, and RefreshOptions receives isReadOnly true.
                if (string.Compare(ActualValue, "OFF", true, System.Globalization.CultureInfo.CurrentCulture)==0)
                {
                    if (AlarmSettingValueEnum == AlarmSettingValueEnum.CustAlarmNumber && Types.Contains(ActualValue))
                    {
                        Option1Setting.Option1List = new ObservableCollection<string>(TypeOption1Relations[ActualValue]);
                        // The option2 list is keyed by the type and the first option1 entry, which
                        // is the same entry selected on the next line.
                        Option2Setting.Option2List = new ObservableCollection<string>(TypeOption2Relations[new Tuple<string, string>(ActualValue, Option1Setting.Option1List.First())]);
                        // Lists are assigned before values so that the nested
                        // ChangeDropdownOptions on each option setting finds the new value in its
                        // own list. Those nested calls act on that setting's own links, separately
                        // from the RefreshOptions call below.
                        Option1Setting.ActualValue = Option1Setting.Option1List.First();
                        Option1Setting.IsReadOnly = true;
                        Option2Setting.ActualValue = Option2Setting.Option2List.First();
                        Option2Setting.IsReadOnly = true;
                        RefreshOptions(ActualValue, Option1Setting.ActualValue, Option2Setting.ActualValue, true);
                    }
                }
                else if (Types.Contains(ActualValue))
                {
                    Option1Setting.Option1List = new ObservableCollection<string>(TypeOption1Relations[ActualValue]);
                    Option2Setting.Option2List = new ObservableCollection<string>(TypeOption2Relations[new Tuple<string, string>(ActualValue, Option1Setting.Option1List.First())]);
                    Option1Setting.ActualValue = Option1Setting.Option1List.First();
                    Option2Setting.ActualValue = Option2Setting.Option2List.First();
                    // Choosing a type unlocks both option dropdowns, which an "OFF" selection may
                    // have locked.
                    Option1Setting.IsReadOnly = false;
                    Option2Setting.IsReadOnly = false;
                    RefreshOptions(ActualValue, Option1Setting.ActualValue, Option2Setting.ActualValue);
                }
                else if (Option1List != null && Option1List.Contains(ActualValue))
                {
                    // Option2 choices depend on the current type as well, which is read from
                    // TypeSetting.
                    Option2Setting.Option2List = new ObservableCollection<string>(TypeOption2Relations[new Tuple<string, string>(TypeSetting.ActualValue, ActualValue)]);
                    Option2Setting.ActualValue = Option2Setting.Option2List.First();
                    RefreshOptions(TypeSetting.ActualValue, ActualValue, Option2Setting.ActualValue);
                }
                else if (Option2List != null && Option2List.Contains(ActualValue))
                {
                    // An option2 choice changes no list; it only reloads the defaults for the full
                    // combination.
                    RefreshOptions(TypeSetting.ActualValue, Option1Setting.ActualValue, ActualValue);
                }
            }
            catch (Exception ex)
            {
                // A missing relation key, an empty list or an unset link ends up here. The
                // assignment to ActualValue that started the cascade still stands.
                _logger.Info("save custom alarm " + ex.Message);
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// Takes the first number in the text, with a dot or comma decimal part, as the step. "step
        /// 0.01 V" matches "0.01"; text with no digits keeps the default of 1. A null input throws
        /// from Regex.Match.
        /// </summary>
        private decimal CalculateMultipleFromText(string input)
        {
            var result = Regex.Match(input, @"\d+([\.\,]\d+)?").Value;
            decimal value = decimal.One;
            if (!string.IsNullOrEmpty(result))
            {
                value = Utils.TryConvertToDecimal(result, out bool canConvert);
            }
            return value;
        }
        /// <summary>
        /// Loads the configuration row for the given type and options into the linked pick-up,
        /// dropout and delay values: defaults, limits, units, step and read-only state. Pick-up and
        /// dropout share the threshold columns, and the two delays share the time-delay columns.
        /// isReadOnly is true only from the "OFF" branch. With no matching row, item is null, and
        /// the first access to it throws and is logged.
        /// </summary>
        private void RefreshOptions(string type, string option1, string option2, bool isReadOnly=false)
        {
            try
            {

                var item = CustomConfigList.FirstOrDefault(x => x.TypeOfMeasure == type && x.Option1 == option1
                    && x.Option2 == option2);
                string pickupvalue;
                bool isReadOnlyPickOut=isReadOnly;
                // A "-" threshold default is shown as "-" in both pick-up and dropout and locks
                // them, even when isReadOnly is false.
                if (item.PickUpAndDropOutThresholdDefault == "-")
                {
                    pickupvalue = item.PickUpAndDropOutThresholdDefault;
                    isReadOnlyPickOut = true;
                }
                else
                {
                    // Otherwise the default goes through CalculateMinMaxFromText, so "0.5 x" with
                    // a rating of 10 gives a value of 5.
                    pickupvalue = CalculateMinMaxFromText(item.PickUpAndDropOutThresholdDefault).ToString();

                }
                // The resolution text sets the display precision. Text containing 0.01 with either
                // separator formats both values with two fractional digits; 0.5, 0.10 or 0.1 gives
                // one digit. Any other resolution leaves the text as computed.
                if (item.ResolutionThreshold.Contains("0,01") || item.ResolutionThreshold.Contains("0.01"))
                {
                    
                    PickUpValue.ActualValue = Utils.ConvertToTwoFractionalDigitValue(pickupvalue);
                    DropoutValue.ActualValue = Utils.ConvertToTwoFractionalDigitValue(pickupvalue);
                }
                else if(item.ResolutionThreshold.Contains("0,5") || item.ResolutionThreshold.Contains("0.5")
                    || item.ResolutionThreshold.Contains("0,10") || item.ResolutionThreshold.Contains("0.10")
                    || item.ResolutionThreshold.Contains("0,1") || item.ResolutionThreshold.Contains("0.1")
                    )
                {
                    PickUpValue.ActualValue = Utils.ConvertToOneFractionalDigitValue(pickupvalue);
                    DropoutValue.ActualValue = Utils.ConvertToOneFractionalDigitValue(pickupvalue);
                }
                else
                {
                    PickUpValue.ActualValue = pickupvalue;
                    DropoutValue.ActualValue = pickupvalue;
                }
                // A "-" delay is shown as "-" and that delay is locked read-only.
                PickUpDelayValue.ActualValue = item.PickUpDelaydDefault == "-" ? item.PickUpDelaydDefault : CalculateMinMaxFromText(item.PickUpDelaydDefault).ToString();
                DropoutDelayValue.ActualValue = item.DropOutDelaydDefault == "-" ? item.DropOutDelaydDefault : CalculateMinMaxFromText(item.DropOutDelaydDefault).ToString();

                // Limits are recomputed from the same row, so a "-" or empty column gives 0.
                PickUpValue.Minimun = CalculateMinMaxFromText(item.MinValueThreshold);
                DropoutValue.Minimun = CalculateMinMaxFromText(item.MinValueThreshold);
                DropoutDelayValue.Minimun = CalculateMinMaxFromText(item.MinValueTimeDelay);
                PickUpDelayValue.Minimun = CalculateMinMaxFromText(item.MinValueTimeDelay);
                PickUpValue.Maximum = CalculateMinMaxFromText(item.MaxValueThreshold);
                DropoutValue.Maximum = CalculateMinMaxFromText(item.MaxValueThreshold);
                DropoutDelayValue.Maximum = CalculateMinMaxFromText(item.MaxValueTimeDelay);
                PickUpDelayValue.Maximum = CalculateMinMaxFromText(item.MaxValueTimeDelay);
                PickUpValue.Unit = item.FormaThreshold;
                DropoutValue.Unit = item.FormaThreshold;
                DropoutDelayValue.Unit = item.FormaTimeDelay;
                PickUpDelayValue.Unit = item.FormaTimeDelay;
                // Only pick-up and dropout get a step here; the delay values keep whatever Step
                // they already had.
                PickUpValue.Step = CalculateMultipleFromText(item.ResolutionThreshold);
                DropoutValue.Step = CalculateMultipleFromText(item.ResolutionThreshold);
                // Pick-up and dropout share one lock: the caller's flag, or a "-" threshold
                // default.
                PickUpValue.IsReadOnly = isReadOnlyPickOut;
                DropoutValue.IsReadOnly = isReadOnlyPickOut;
                // The delays follow the caller's read-only flag and are also locked when their own
                // default is "-".
                DropoutDelayValue.IsReadOnly = isReadOnly || item.DropOutDelaydDefault == "-";
                PickUpDelayValue.IsReadOnly = isReadOnly || item.PickUpDelaydDefault == "-";
            }
            catch (Exception ex)
            {
                _logger.Info("save custom alarm " + ex.Message);
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Compares by value when both texts convert to decimals, so "1.50" against a saved "1.5"
        /// is not an edit. Otherwise the strings are compared ordinally, so null against empty
        /// counts as edited.
        /// </summary>
        public bool IsValueEdited
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue) && !string.IsNullOrEmpty(SavedValue))
                {
                    var isNumeric1 = Utils.TryConvertToDecimal(ActualValue, out bool isActualValueDecimal);
                    var isNumeric2 = Utils.TryConvertToDecimal(SavedValue, out bool isSavedValueDecimal);

                    if (isActualValueDecimal && isSavedValueDecimal) return isNumeric1 != isNumeric2;
                }
                return ActualValue != SavedValue;
            }
        }

        /// <summary>
        /// The bound is inclusive, so a value equal to Minimun counts as reached. Empty or
        /// non-numeric text never does.
        /// </summary>
        public bool IsMinimumLimitReached
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var value = Utils.TryConvertToDecimal(ActualValue, out bool canConvert);
                    return canConvert && value <= Minimun;
                }
                return false;
            }
        }

        /// <summary>
        /// Same rule against Maximum: with Maximum 10, both "10" and "12" report true.
        /// </summary>
        public bool IsMaximumLimitReached
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var value = Utils.TryConvertToDecimal(ActualValue, out bool canConvert);
                    return canConvert && value >= Maximum;
                }
                return false;
            }
        }

        public decimal? Multiplier
        {
            get { return this._multiplier; }
            set
            {
                this._multiplier = value;
                OnPropertyChanged("Multiplier");
            }
        }
        public string Unit
        {
            get { return this._unit; }
            set { this._unit = value; OnPropertyChanged("Unit"); }
        }

        public int Index
        {
            get { return this._index; }
            set { this._index = value; OnPropertyChanged("Index"); }
        }

        public decimal Step
        {
            get { return this._step; }
            set { this._step = value; OnPropertyChanged("Step"); }
        }

        public decimal Minimun
        {
            get { return _minimum; }
            set { this._minimum = value; OnPropertyChanged("Minimun"); }
        }

        public decimal Maximum
        {
            get { return this._maximum; }
            set { this._maximum = value; OnPropertyChanged("Maximum"); }
        }

        public int MaxLenght
        {
            get { return this._maxLenght; }
            set { this._maxLenght = value; OnPropertyChanged("MaxLenght"); }
        }

        public AlarmSettingValueEnum AlarmSettingValueEnum
        {
            get { return this._alarmSettingValueEnum; }
            set
            {
                this._alarmSettingValueEnum = value; OnPropertyChanged("AlarmSettingValueEnum");
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return this._isReadOnly;
            }
            set
            {
                this._isReadOnly = value; OnPropertyChanged("IsReadOnly");
            }
        }
        /// <summary>
        /// Shows Calculation rounded to a whole number with the default decimal rounding, which
        /// rounds halves to even. For example 360.4 shows "= 360 V". When there is no calculation
        /// the result is null.
        /// </summary>
        public string ResultValue
        {
            get
            {
                if (this.Calculation.HasValue)
                {
                    return "= " + Math.Round(this.Calculation.Value) + " V";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Treats ActualValue as a percentage of Multiplier, so "90" with Multiplier 400 gives 360.
        /// Multiplier must hold a value whenever ActualValue is numeric, because reading .Value on
        /// a null Multiplier throws InvalidOperationException.
        /// </summary>
        public decimal? Calculation
        {
            get
            {
                if (!string.IsNullOrEmpty(this.ActualValue))
                {
                    var actualValue = Utils.TryConvertToDecimal(this.ActualValue, out bool canConvert);
                    if (!canConvert)
                        return null;
                    return (actualValue / 100) * this.Multiplier.Value;
                }
                else
                {
                    return null;
                }
            }
        }
        public string TypeOfSettings
        {
            get
            {
                return this._typeOfSettings;
            }
            set
            {
                this._typeOfSettings = value;
                OnPropertyChanged("TypeOfSettings");
            }
        }
    }
}
