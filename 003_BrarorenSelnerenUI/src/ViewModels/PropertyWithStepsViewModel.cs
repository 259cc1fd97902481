/*
 * Numeric setting edited either by typing or with step buttons, holding a decimal baseline and
 * current value. MinimalValue and MaximumValue only enable or disable the buttons. ValueString and
 * Value feed each other: typed text that converts to a decimal becomes Value, and each Value
 * change rewrites the text. Changes go to the base callback and refresh the edited background and
 * both limit flags.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.UI.Interfaces.Providers;
using System;
using System.Windows.Input;
using System.Windows.Media;
using static Braroren.Selneren.Common.Constants.ConstantsProperties;

namespace Braroren.Selneren.UI.ViewModels
{
    public class PropertyWithStepsViewModel<T>:BasePropertyViewModel<T>
    {
        #region Private fields

        private readonly T _settingsConfigurationType;
        private readonly object _setting;
        private decimal _initialValue;
        private decimal _value;
        private string _valueString;
        #endregion

        #region Constructor
        public PropertyWithStepsViewModel(Action<T, object, object, bool> onPropertyChange, T settingsConfigurationType, object setting,
                                          decimal minimalValue, decimal maximumValue, decimal step, IColorProvider colorProvider):base(colorProvider,onPropertyChange)
        {
            _settingsConfigurationType = settingsConfigurationType;
            _setting = setting;
            Step = step;
            MinimalValue = minimalValue;
            MaximumValue = maximumValue;
            IncreaseValueCommand = new RelayCommand(IncreaseValueExecute, IncreaseValueCanExecute);
            DecreaseValueCommand = new RelayCommand(DecreaseValueExecute, DecreaseValueCanExecute);
        }
        #endregion

        #region Public Properties
        public decimal Step { get; }
        public decimal MinimalValue { get; }
        public decimal MaximumValue { get; }

        /// <summary>
        /// True when Value is at or above MaximumValue. Example: with a maximum of 10 and Value 10,
        /// increasing is disabled.
        /// </summary>
        public bool IsMaximumLimitReached => (Value.CompareTo(MaximumValue) == 1 || Value.CompareTo(MaximumValue) == 0);
        public bool IsMinimumLimitReached => (Value.CompareTo(MinimalValue) == -1 || Value.CompareTo(MinimalValue) == 0);

        public ICommand IncreaseValueCommand { get; }
        public ICommand DecreaseValueCommand { get; }
        public Brush BackgroundColor => IsValueChanged ? IsValueEditedBrush : IsValueNotEditedBrush;

        public bool IsValueChanged => !_initialValue.Equals(_value); 
        public decimal Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    // ValueString is set before _value, so its conversion re-enters this setter
                    // while _value still holds the old number. The inner pass finds the text
                    // already stored and completes the update before this outer pass continues.
                    ValueString = value.ToString();
                    _value = value;
                    // Back at the baseline, the callback gets null with true. Any other value is
                    // passed with false, whereas the list-based rows pass true in both cases.
                    if (_initialValue.Equals(_value))
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, null, true);
                    }
                    else
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, value, false);
                    }
                    OnPropertyChanged(nameof(Value));
                    OnPropertyChanged(nameof(IsValueChanged));
                    OnPropertyChanged(nameof(BackgroundColor));
                    OnPropertyChanged(nameof(IsMaximumLimitReached));
                    OnPropertyChanged(nameof(IsMinimumLimitReached));
                }
            }
        }

        public string ValueString
        {
            get => _valueString;
            set
            {
                if (_valueString != value)
                {
                    _valueString = value.ToString();
                    // Text that does not convert is still stored and shown, but Value keeps its
                    // last good number. No bounds are checked here, so typed numbers outside the
                    // range are accepted.
                    var newValue = Utils.TryConvertToDecimal(_valueString, out var success);
                    if (success)
                    {
                        Value = newValue;
                    }
                    OnPropertyChanged(nameof(ValueString));
                }
            }
        }

        public decimal InitialValue
        {
            get => _initialValue;
            set
            {
                // Writes the backing fields directly, so no callback fires and the
                // Value/ValueString round trip is skipped. The row starts unedited, with both
                // limit flags recomputed.
                _initialValue = value;
                _value = value;
                _valueString = value.ToString();
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(ValueString));
                OnPropertyChanged(nameof(InitialValue));
                OnPropertyChanged(nameof(IsValueChanged));
                OnPropertyChanged(nameof(BackgroundColor));
                OnPropertyChanged(nameof(IsMaximumLimitReached));
                OnPropertyChanged(nameof(IsMinimumLimitReached));
            }
        }
        #endregion

        #region Command Click

        private void IncreaseValueExecute(object obj)
        {
            // Adds Step without clamping. Example: with a maximum of 10 and Step 3, a Value of 9
            // becomes 12, because the command is only disabled once the limit is reached.
            Value += Step;
        }

        private bool IncreaseValueCanExecute(object obj)
        {
            return !IsMaximumLimitReached;
        }
        private void DecreaseValueExecute(object obj)
        {
            // Subtracts without clamping. Example: with a minimum of 0 and Step 3, a Value of 1
            // becomes -2.
            Value -= Step;
        }

        private bool DecreaseValueCanExecute(object obj)
        {
            return !IsMinimumLimitReached;
        }
        #endregion
    }
}
