/*
 * Holds one editable maintenance setting for binding: the text being edited (ActualValue), the
 * stored text (SavedValue), and the step, limits, multiplier and maximum length used by the
 * editor. The derived flags are computed on every read from those two strings: whether the value
 * was edited, whether it sits at either limit, and an ON/OFF text. Because they are computed, the
 * setters raise change notifications for the flags by name. Limits are only reported here, never
 * enforced.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings;

namespace Braroren.Selneren.UI.DTOs
{
    public class MaintenanceSetting : NotifyPropertyChanged
    {
        /// <summary>
        /// Values are kept as strings so that numeric and true/false settings can share one
        /// property; numeric meaning is parsed only when a flag is read.
        /// </summary>
        private string _actualValue;
        private decimal _step;
        private decimal _minimum;
        private decimal _maximum;
        private decimal? _multiplier;
        private string _savedValue;
        private int _maxLenght;
        private string _maintenanceType;
        private string _observation;

        public PrealarmOptionEnum? MaintenanceTypeEnum { get; set; }

        public string ActualValue
        {
            get { return _actualValue; }
            set
            {
                _actualValue = value;
                // These names are raised here because their getters read ActualValue. Any new
                // computed property that reads ActualValue needs its name added to this list, or
                // the view will not refresh it.
                OnPropertyChanged("ActualValue");
                OnPropertyChanged("IsMinimumLimitReached");
                OnPropertyChanged("IsMaximumLimitReached");
                OnPropertyChanged("IsValueEdited");
                OnPropertyChanged("OnOffValueText");
            }
        }

        public string SavedValue
        {
            get { return _savedValue; }
            set
            {
                _savedValue = value;
                OnPropertyChanged("SavedValue");
                // Only IsValueEdited reads SavedValue, so the limit flags and the ON/OFF text are
                // not raised again here.
                OnPropertyChanged("IsValueEdited");
            }
        }

        public bool IsValueEdited
        {
            get
            {
                // When both strings parse as decimals, they are compared numerically, so "1.0"
                // against "1" counts as unchanged. Otherwise, including when either string is null
                // or empty, the getter falls back to ordinal string inequality, so null against ""
                // counts as edited.
                if (!string.IsNullOrEmpty(ActualValue) && !string.IsNullOrEmpty(SavedValue))
                {
                    var actualValue = Utils.TryConvertToDecimal(ActualValue, out var isConverted);
                    var savedValue = Utils.TryConvertToDecimal(SavedValue, out var isConvertedSave);
                    if (isConverted && isConvertedSave)
                    {
                        return actualValue != savedValue;
                    }
                }

                return ActualValue != SavedValue;
            }
        }

        public bool IsMinimumLimitReached
        {
            get
            {
                if (!string.IsNullOrEmpty(ActualValue))
                {
                    var actualValue = Utils.TryConvertToDecimal(ActualValue, out var isConvert);
                    // The check is inclusive: with Minimun at 0.5, an ActualValue of "0.5" already
                    // counts as reached. Text that fails to parse gives false.
                    return isConvert && actualValue <= Minimun;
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
                    var actualValue = Utils.TryConvertToDecimal(ActualValue, out var isConvert);
                    // The check is also inclusive against Maximum, so a value equal to Maximum
                    // counts as reached.
                    return isConvert && actualValue >= Maximum;
                }

                return false;
            }
        }

        public decimal? Multiplier
        {
            get { return _multiplier; }
            set
            {
                _multiplier = value;
                OnPropertyChanged("Multiplier");
            }
        }

        public decimal Step
        {
            get { return _step; }
            set
            {
                _step = value;
                OnPropertyChanged("Step");
            }
        }

        /// <summary>
        /// The property name is spelled Minimun, and the notification string below must match that
        /// spelling for bindings to refresh.
        /// </summary>
        public decimal Minimun
        {
            get { return _minimum; }
            set
            {
                _minimum = value;
                OnPropertyChanged("Minimun");
            }
        }

        public decimal Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                OnPropertyChanged("Maximum");
            }
        }

        public int MaxLenght
        {
            get { return _maxLenght; }
            set
            {
                _maxLenght = value;
                OnPropertyChanged("MaxLenght");
            }
        }

        public string OnOffValueText
        {
            get
            {
                // The comparison ignores case, so "true" and "TRUE" both show ON; null, empty and
                // any other text show OFF.
                if (string.Compare(ActualValue, "True", true, System.Globalization.CultureInfo.CurrentCulture) == 0)
                {
                    return "ON";
                }
                else
                {
                    return "OFF";
                }
            }
        }

        public string MaintenanceType
        {
            get { return _maintenanceType; }
            set
            {
                _maintenanceType = value;
                OnPropertyChanged("MaintenanceType");
            }
        }
        public string Observation
        {
            get { return _observation; }
            set
            {
                _observation = value;
                OnPropertyChanged("Observation");
            }
        }
    }
}
