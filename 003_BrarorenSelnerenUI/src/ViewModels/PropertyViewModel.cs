/*
 * Two view models for a setting chosen from a list, each tracking a baseline and a current value
 * so the view can colour edited rows and the owner hears about each edit. The first builds its own
 * choices from T: false and true for bool, every member for an enum, none otherwise. It can hide
 * some of them later. The second takes key-to-label pairs from the caller and can replace them
 * wholesale. In both, InitialValue loads a baseline without calling the change callback, while
 * Value reports each real change through the callback and the OnValueChanged event.
 */
using Braroren.Selneren.UI.Interfaces.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class PropertyViewModel<T,T2> : BasePropertyViewModel<T2> where T : struct
    {
        #region Private fields
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly T2 _settingsConfigurationType;
        private readonly object _setting;
        private T _initialValue;
        private T _value;
        private bool _isEnabled;
        /// <summary>
        /// Snapshot of the choices built in the constructor. RefreshOptions always filters from
        /// this snapshot, so an item hidden by one call comes back when a later call no longer
        /// lists it.
        /// </summary>
        private readonly IList<T> _fullOptionsList;
        private ObservableCollection<T> _options;
        #endregion

        #region Events 
        public event EventHandler<T> OnValueChanged;
        #endregion

        #region Constructor
        public PropertyViewModel(Action<T2, object, object, bool> onPropertyChange, T2 settingsConfigurationType, object setting, IColorProvider colorProvider) : base(colorProvider, onPropertyChange)
        {
            _settingsConfigurationType = settingsConfigurationType;
            _setting = setting;
            IsEnabled = true;
            var type = typeof(T);
            if(typeof(T) == typeof(bool))
            {
                // The casts through object let the generic T take the bool literals, with false
                // listed first.
                Options =  new ObservableCollection<T>(new List<T>{ (T)(object)false , (T)(object)true });
            }
            else if(type.IsEnum)
            {
                // Every declared enum member becomes a choice, in the order Enum.GetValues returns
                // them.
                Options = new ObservableCollection<T>(((T[])Enum.GetValues(typeof(T))).ToList());
            }
            else
            {
                // Other struct types start with no choices, and RefreshOptions can only ever leave
                // this list empty.
                Options = new ObservableCollection<T>();
            }
            _fullOptionsList = new List<T>(Options.ToList());
            _isEnabled = true;
        }
        #endregion

        #region Public Properties


        public ObservableCollection<T> Options
        {
            get => _options;
            private set
            {
                _options = value;
                OnPropertyChanged(nameof(Options));
            }
        }

        public void RefreshOptions(HashSet<T> itemsToRemove)
        {
            // Example: full list A, B, C with {B} to remove gives A, C, and a later call with an
            // empty set restores all three. The current Value is kept even when it is filtered out
            // of the list.
            var items = _fullOptionsList.Where(entry => !itemsToRemove.Contains(entry)).ToList();
            // The new collection is built on the UI dispatcher. When there is no running
            // Application, the step is skipped and Options keeps its previous contents.
            if (Application.Current?.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Options = new ObservableCollection<T> ( items.ToList());
                });
            }
           
        }

        public Brush BackgroundColor => IsValueChanged ? IsValueEditedBrush : IsValueNotEditedBrush;
        /// <summary>
        /// Uses T's Equals. Before InitialValue is set, both fields hold default(T), which is false
        /// or the enum's zero value, so the row reads as unedited.
        /// </summary>
        public bool IsValueChanged => !_initialValue.Equals(_value);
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
                // Assigning an equal value does nothing, so selecting the same choice again fires
                // neither the event nor the callback.
                if (! _value.Equals(value))
                {
                    _value = value;
                    OnValueChanged?.Invoke(null, value);
                    // Returning to the baseline reports null instead of the value. Example: with
                    // baseline A, setting B reports B, and setting A again reports null. The last
                    // argument is true either way.
                    if (_initialValue.Equals(_value))
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, null, true);
                    }
                    else
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, value, true);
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
                // Sets baseline and value together without calling OnPropertyChange, so loading a
                // stored value is not reported as an edit. OnValueChanged still fires.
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
    /// <summary>
    /// Same baseline and current tracking, but T is a key into caller-supplied labels, and the view
    /// binds to the key-label pairs.
    /// </summary>
    public class PropertyViewModelWithExternalOptions<T, T2> : BasePropertyViewModel<T2> where T : struct
    {
        #region Private fields
        private readonly T2 _settingsConfigurationType;
        private readonly object _setting;
        private KeyValuePair<T, string> _initialValue;
        private T _value;
        private bool _isEnabled;
        /// <summary>
        /// Key-to-label lookup used by the Value getter and the InitialValue setter. Options holds
        /// the same pairs for binding.
        /// </summary>
        private readonly IDictionary<T, string> _fullOptionsList;
        #endregion

        #region Events 
        public event EventHandler<T> OnValueChanged;
        #endregion

        #region Constructor
        public PropertyViewModelWithExternalOptions(Action<T2, object, object, bool> onPropertyChange, T2 settingsConfigurationType, object setting, IColorProvider colorProvider,IDictionary<T, string> options) : base(colorProvider, onPropertyChange)
        {
            _settingsConfigurationType = settingsConfigurationType;
            _setting = setting;
            IsEnabled = true;
            Options = new ObservableCollection<KeyValuePair<T, string>>(options);
            _fullOptionsList = new Dictionary<T, string>(options);
            _isEnabled = true;
        }
        #endregion

        #region Public Properties


        public ObservableCollection<KeyValuePair<T,string>> Options { get;  }

        public void RefreshOptions(IDictionary<T, string> newItemsToPut)
        {
            // Options is cleared and refilled in place rather than replaced, so bound lists
            // receive collection-change notifications. Value and InitialValue are left as they
            // were.
            Options.Clear();
            _fullOptionsList.Clear();
            foreach (var newItem in newItemsToPut)
            {
                Options.Add(newItem);
                // The source is an IDictionary, so its keys are unique and Add never meets a
                // duplicate after the Clear.
                _fullOptionsList.Add(newItem);
            }
        }

        public Brush BackgroundColor => IsValueChanged ? IsValueEditedBrush : IsValueNotEditedBrush;
        public bool IsValueChanged => !_initialValue.Key.Equals(_value);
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

        public KeyValuePair<T, string> Value
        {
            // Single needs exactly one entry with the current key. It throws
            // InvalidOperationException when that key is absent, for example when default(T) is
            // not among the options before InitialValue is set, or after a refresh dropped the
            // current key.
            get => _fullOptionsList.Single(entry => entry.Key.Equals(_value));
            set
            {
                // Only the key is compared, so a pair with the same key but a different label is
                // ignored.
                if (!_value.Equals(value.Key))
                {
                    _value = value.Key;
                    OnValueChanged?.Invoke(null, value.Key);
                    if (_initialValue.Key.Equals(_value))
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, null, true);
                    }
                    else
                    {
                        OnPropertyChange(_settingsConfigurationType, _setting, value.Key, true);
                    }
                    OnPropertyChanged(nameof(Value));
                    OnPropertyChanged(nameof(IsValueChanged));
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }
        }

        public T InitialValue
        {
            get => _initialValue.Key;
            set
            {
                // The key must be present in the current options; otherwise Single throws before
                // any field is changed.
                var initialValue = _fullOptionsList.Single(entry => entry.Key.Equals(value));
                _initialValue = initialValue;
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
