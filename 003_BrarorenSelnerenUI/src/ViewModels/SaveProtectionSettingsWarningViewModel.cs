/*
 * Confirms edited protection settings before they are sent to the device. Initialize does nothing,
 * so the caller passes the list and the kind of page through SetSettingsChanged. KeepThis swaps in
 * a sending pop-up and, after five seconds, runs the save callback; the pop-up is then hidden only
 * when IsEnergy is true. GoBackToSetting runs the cancel callback at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Common.Dependency;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// All the logic behind the warning when you click the button "send settings" on protection settings screen. 
    /// </summary>
    public class SaveProtectionSettingsWarningViewModel : BaseViewModel
    {
        private IEnumerable<DeviceSettingEnergy> _settingsChanged;
        private ICommand _goBackToSettingCommand;
        /// <summary>
        /// Set only through SetSettingsChanged; it decides whether the pop-up is hidden after the
        /// save.
        /// </summary>
        private bool _isEnergy;
        private ICommand _keepThisCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly Action _saveDeviceSettings;
        private readonly Action _cancelSettings;
        #region Properties

        public IEnumerable<DeviceSettingEnergy> SettingsChanged
        {
            get => _settingsChanged;
            set {
                _settingsChanged = value;
                OnPropertyChanged();
            }
        }

        public ICommand GoBackToSettingCommand
        {
            get
            {
                return _goBackToSettingCommand;
            }
            set
            {
                _goBackToSettingCommand = value;
                OnPropertyChanged();
            }
        }
        
        public bool IsEnergy
        {
            get { return _isEnergy; }
            set
            {
                _isEnergy = value;
                OnPropertyChanged();
            }
        }
        public ICommand KeepThisCommand
        {
            get
            {
                return _keepThisCommand;
            }
            set
            {
                _keepThisCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The saving page's type is appended: pop-ups are cached by Name, so each protection page
        /// (energy, MCCB smart) gets its own pop-up bound to its own save.
        /// </summary>
        public override string Name
        {
            get
            {
                // A static callback has a null Target and a null callback gives a null suffix, so
                // both yield just the class name; an instance callback appends the name of its
                // declaring object's type.
                return nameof(SaveProtectionSettingsWarningViewModel) + _saveDeviceSettings?.Target?.GetType().Name;
            }
        }

        public override string Title
        {
            get
            {
                return nameof(SaveProtectionSettingsWarningViewModel);
            }
        }

        #endregion

        public SaveProtectionSettingsWarningViewModel(Action saveDeviceSettings, Action cancelAction)
        {
            KeepThisCommand = new RelayCommand(x =>
            {
                KeepThisClick();
            });
            GoBackToSettingCommand = new RelayCommand(x =>
            {
                GoBackToSettingClick();
            });
            
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _saveDeviceSettings = saveDeviceSettings;
            _cancelSettings = cancelAction;
        }

        /// <summary>
        /// Nothing is loaded here; the list has to be given through SetSettingsChanged before the
        /// pop-up is shown.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// The list reference is stored as given. isEnergy defaults to true, so callers must pass
        /// false for pages that keep the pop-up open after saving.
        /// </summary>
        public void SetSettingsChanged(IList<DeviceSettingEnergy> settings, bool isEnergy = true)
        {
            SettingsChanged = settings;
            IsEnergy = isEnergy;
        }

        private void KeepThisClick()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (sender, e) =>
            {
                // The save runs after five seconds, then the timer is stopped so it runs once.
                _saveDeviceSettings.Invoke();

                timer.Stop();
                // Only energy pages hide the pop-up here.
                if (IsEnergy)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(false);
                }
            };
            timer.Interval = new TimeSpan(0, 0, 5);
            // If Popup is not open, open it
            var popup = (SettingProtectionChangedViewModel)_mainWindowViewModel.ChangePopUp(new SettingProtectionChangedViewModel());
            // The cast above throws if ChangePopUp returns another type, and FindResource throws
            // if the "SendingSettingsToBreaker" resource is missing.
            popup.SetWarningText(Application.Current.FindResource("SendingSettingsToBreaker").ToString());
            // Visibility is switched on only while the pop-up is hidden.
            if (!_mainWindowViewModel.PopUpVisibility)
                _mainWindowViewModel.ChangePopUpVisibility();
            timer.Start();
        }
                
        private void GoBackToSettingClick()
        {
            // Cancel runs immediately, with no pop-up change here.
            _cancelSettings.Invoke();
        }

        public override void Awake()
        {
        }
        public override void OnExit()
        {
        }
    }
}
