/*
 * Editable setting row for any type, including reference and nullable types. It tracks a baseline
 * and a current value, reports each change through the base callback and OnValueChanged, and
 * colours the row when the two differ. Unlike the struct-only rows, it checks the baseline or
 * value for null before calling Equals on it.
 */
using System;
using System.Windows.Media;
using Braroren.Selneren.UI.Interfaces.Providers;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SimplePropertyViewModel<T,T2> : BasePropertyViewModel<T2>
    {
        #region Private fields
        private readonly T2 _settingsConfigurationType;
        private readonly object _setting;
        private T _initialValue;
        private T _value;
        private bool _isEnabled;
        #endregion

        #region Events 
        public event EventHandler<T> OnValueChanged;
        #endregion

        #region Constructor
        public SimplePropertyViewModel(Action<T2,object, object, bool> onPropertyChange,T2 settingsConfigurationType, object setting,IColorProvider colorProvider) : base(colorProvider, onPropertyChange)
        {
            _settingsConfigurationType = settingsConfigurationType;
            _setting = setting;
            IsEnabled = true;
        }
        #endregion


        #region Public Properties
        public Brush BackgroundColor => IsValueChanged ? IsValueEditedBrush : IsValueNotEditedBrush;
        /// <summary>
        /// A null baseline never counts as edited. Example: a string row with no InitialValue stays
        /// unedited whatever value is assigned.
        /// </summary>
        public bool IsValueChanged => !Equals(_initialValue, null) && !_initialValue.Equals(_value);
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public T Value
        {
            get => _value;
            set
            {
                // A null current value always counts as a change, so assigning null over null
                // still fires the event and the callback.
                if (Equals(_value, null) || !_value .Equals(value))
                {
                    _value = value;
                    OnValueChanged?.Invoke(null,value);
                    // With baseline "5", setting "7" reports "7", and setting "5" again reports
                    // null. With a null baseline, the value itself is always reported. The last
                    // argument is false in every case.
                    if (!Equals(_initialValue, null) && _initialValue.Equals(_value))
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, null, false);
                    }
                    else
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, value, false);
                    }
                    OnPropertyChanged(nameof(Value));
                    OnPropertyChanged(nameof(IsValueChanged));
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }
        }

        public T InitialValue 
        { 
            get => _initialValue;
            set
            {
                // Sets baseline and value together without calling the callback, so a loaded value
                // is not reported as an edit.
                _initialValue = value;
                _value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(InitialValue));
                OnPropertyChanged(nameof(IsValueChanged));
                OnPropertyChanged(nameof(BackgroundColor));
                OnValueChanged?.Invoke(null, value);
            }
        }
        #endregion
    }
}
