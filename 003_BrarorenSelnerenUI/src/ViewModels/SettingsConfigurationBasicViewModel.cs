/*
 * Compares the breaker's user timestamp with the PC clock and offers actions to synchronise it,
 * edit it or erase the event history. The device stores the timestamp as a count of seconds from
 * 2000-01-01 00:00. Initialize reads the configuration data, runs one comparison and starts a
 * one-second timer that repeats the comparison. OnExit stops the timer. Each comparison shows
 * either an in-sync text or a sync button and warning, and sync writes the PC time back as seconds
 * from the same origin.
 */
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsConfigurationBasicViewModel : ConfigurationBaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private readonly ITextProvider _textProvider;
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Created once in the constructor, started by Initialize and stopped by OnExit; each
        /// one-second tick re-reads the device timestamp through CompareTheDates.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// Epoch for the device timestamp: device value 86400 maps to 2000-01-02 00:00.
        /// </summary>
        private readonly DateTime origin;

        private string _warningMessage;
        private DateTime _timestampUser;
        private DateTime _pcTime;

        public DateTime TimestampUser
        {
            get => _timestampUser;
            set
            {
                _timestampUser = value;
                OnPropertyChanged("TimestampUser");
            }
        }

        /// <summary>
        /// Local time captured at the last comparison, not a live clock; SyncNowClick sends this
        /// value, so it can be up to one tick old.
        /// </summary>
        public DateTime PCTime
        {
            get => _pcTime;
            set
            {
                _pcTime = value;
                OnPropertyChanged("PCTime");
            }
        }

        private ICommand _eraseCommand;
        private ICommand _editDateCommand;
        private ICommand _syncNowCommand;

        /// <summary>
        /// Set only in the out-of-sync branch, so the last text remains after the clocks agree
        /// again.
        /// </summary>
        public string WarningMessage
        {
            get => _warningMessage;
            set
            {
                _warningMessage = value;
                OnPropertyChanged("WarningMessage");
            }
        }

        public ICommand EraseCommand
        {
            get => _eraseCommand;
            set
            {
                _eraseCommand = value;
                OnPropertyChanged("EraseCommand");
            }
        }

        public ICommand EditDateCommand
        {
            get => _editDateCommand;
            set
            {
                _editDateCommand = value;
                OnPropertyChanged("EditDateCommand");
            }
        }
        public ICommand SyncNowCommand
        {
            get => _syncNowCommand;
            set
            {
                _syncNowCommand = value;
                OnPropertyChanged("SyncNowCommand");
            }
        }

        /// <summary>
        /// CompareTheDates always sets these two flags opposite to each other; before the first
        /// comparison the button is shown and the text hidden.
        /// </summary>
        private bool _syncNowButtonVisibility;
        private bool _inSyncTextVisibility;

        public bool SyncNowButtonVisibility
        {
            get => _syncNowButtonVisibility;
            set
            {
                _syncNowButtonVisibility = value;
                OnPropertyChanged("SyncNowButtonVisibility");
            }
        }
        public bool InSyncTextVisibility
        {
            get => _inSyncTextVisibility;
            set
            {
                _inSyncTextVisibility = value;
                OnPropertyChanged("InSyncTextVisibility");
            }
        }

        public override string Name
        {
            get
            {
                return "SettingsConfigurationViewModel";
            }
        }
        public override string Title
        {
            get
            {
                return "SettingsConfigurationViewModel";
            }
        }

        public SettingsConfigurationBasicViewModel(ITextProvider textProvider)
        {
            _textProvider = textProvider;
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();

            EraseCommand = new RelayCommand(x => { EraseClick(); });
            EditDateCommand = new RelayCommand(x => { EditDateClick(); });
            SyncNowCommand = new RelayCommand(x => { SyncNowClick(); });

            this.origin = new DateTime(2000, 1, 1, 0, 0, 0);

            SyncNowButtonVisibility = true;

            // The timer is only built here; polling starts in Initialize.
            InitDispatcher();
        }

        public override void Awake() { }

        #region IsDeviceConnected

        private bool _isDeviceConnected;
        /// <summary>
        /// No equality check, so every assignment raises both notifications.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                _isDeviceConnected = value;
                OnPropertyChanged("IsDeviceConnected");
                OnPropertyChanged("IsDeviceNotConnected");
            }
        }

        #region IsDeviceNotConnected

        public bool IsDeviceNotConnected
        {
            get
            {
                return !(IsDeviceConnected);
            }
        }

        #endregion IsDeviceNotConnected

        #endregion IsDeviceConnected

        #region Initialization

        /// <summary>
        /// Controller for all loading data operations
        /// </summary>
        private void Init()
        {
            // Loads all configuration data first; CompareTheDates then issues its own timestamp
            // read before using the product values.
            _deviceHandler.ReadAllDataForSettingsConfiguration();
            CompareTheDates();
        }
        #endregion Initialization



        public override void Initialize()
        {
            Init();
            // The first comparison runs before the timer starts, so the dates are filled in
            // immediately instead of after one second.
            _dispatcherTimer.Start();
        }

        public override void OnExit()
        {
            _dispatcherTimer.Stop();
        }

        private void EraseClick()
        {
            // ChangePopUp returns the popup's view model as a base type, so it is cast back to set
            // its two visibility flags before the popup is shown.
            var eraseEventsHistoryViewModel = _mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true);
            var erasePopUpViewModel = ((EraseEventsHistoryViewModel)eraseEventsHistoryViewModel);
            erasePopUpViewModel.IsErrorsVisible = false;
            erasePopUpViewModel.IsTripsVisible = false;
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        private void EditDateClick()
        {
            // The current device timestamp is handed to the edit popup, data is reloaded, and the
            // popup is then made visible.
            var changePopUp = _mainWindowViewModel.ChangePopUp(new ChangeTimestampUserValueViewModel(_textProvider), true,true);
            ((ChangeTimestampUserValueViewModel)changePopUp).SetTimestampUser(TimestampUser);
            Init();
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        private void SyncNowClick()
        {
            // A new one-shot timer per click: after 5 seconds it stops itself and toggles the
            // popup visibility once, closing the synchronisation popup.
            DispatcherTimer dispatcherTimerForAnimation = new DispatcherTimer();
            dispatcherTimerForAnimation.Tick += (sender, e) => { dispatcherTimerForAnimation.Stop(); _mainWindowViewModel.ChangePopUpVisibility(); };
            dispatcherTimerForAnimation.Interval = new TimeSpan(0, 0, 5);
            var popup = ((SynchronisationViewModel)_mainWindowViewModel.ChangePopUp(new SynchronisationViewModel(), true, true));
            popup.IsConfigurationTab = true;
            _mainWindowViewModel.ChangePopUpVisibility();
            dispatcherTimerForAnimation.Start();

            // Seconds since the origin, e.g. PCTime 2000-01-01 01:00:00 gives 3600;
            // Convert.ToInt32 rounds to nearest (half to even) and throws OverflowException once
            // the count exceeds Int32.MaxValue.
            var differenceInSeconds = PCTime - origin;
            var timeInSeconds = Convert.ToInt32(differenceInSeconds.TotalSeconds);

            _deviceHandler.EditTimestampUser(timeInSeconds);

        }
        private void CompareTheDates()
        {
            // Refreshes the stored product's timestamp before it is read back through GetProduct.
            _deviceHandler.ReadTimestamp();
            ProductDto product = ConstantsProperties.GetProduct();

            TimestampUser = origin.AddSeconds(Convert.ToDouble(product.TimestampUser));
            PCTime = DateTime.Now;
            var differenceBetweenPCAndUser = PCTime - TimestampUser;


            // Inclusive ±2-minute tolerance: a device clock 119 s behind gives 1.98 minutes (in
            // sync), while 121 s gives 2.02 minutes (out of sync, warning shown).
            if (differenceBetweenPCAndUser.TotalMinutes <= 2.0 && differenceBetweenPCAndUser.TotalMinutes >= -2.0)
            {
                InSyncTextVisibility = true;
                SyncNowButtonVisibility = false;
            }
            else
            {
                InSyncTextVisibility = false;
                SyncNowButtonVisibility = true;
                // FindResource throws if the resource key is missing; the resource string's format
                // placeholder receives PCTime.
                string message = System.Windows.Application.Current.FindResource("OutSync").ToString();
                WarningMessage = string.Format(message, PCTime);

            }

        }

        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += Compare;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }


        /// <summary>
        /// Timer tick adapter so the comparison can run from the dispatcher timer.
        /// </summary>
        private void Compare(object sender, EventArgs e)
        {
            CompareTheDates();
        }

        /// <summary>
        /// ReloadData and ResetValues are empty overrides; calling them has no effect here.
        /// </summary>
        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }
    }
}
