/*
 * Shows a breaker device's status on a home page by formatting values from the shared product
 * snapshot returned by ConstantsProperties.GetProduct() into bindable strings. The constructor
 * must run first: it hooks the background workers and creates a one-second timer. Awake then asks
 * the device handler for fresh home-page data, builds the display, starts a separate event read
 * and starts the timer. On each tick a background read runs if none is in progress, and when it
 * completes Initialize rebuilds every display property from the refreshed snapshot. OnExit stops
 * the timer and asks the handler to stop an event read that is still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class HomePageBasicViewModel : HomePageBaseViewModel, IDisposable
    {
        private string _deviceName;
        private string _deviceInfo;
        private string _lastMaintenanceInfo;
        private string _lastCommissionningInfo;
        private string _ocrTime;
        private bool _breakerStatus;
        private string _totalTrips;
        private string _tripAlarmSymbol;
        private string _PTASymbol;
        private string _battery;
        private string _maintenanceIndicator;
        private string _readyToProtect;
        private string _OCRTimeInHours;
        private bool _isDeviceConnected;
        private bool _isDeviceNotConnected;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Read by ReloadData together with IsDeviceConnected; when it is true and the device is
        /// connected, the full reconnect path runs and the flag is cleared.
        /// </summary>
        private bool _isFirstTimeOnPage;

        public override string Name => "HomePageViewModel";
        public override string Title => "HomePageViewModel";

        private string _loadLevel;
        private string _amperValue;
        private string _phaseValue;

        #region Properties
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                OnPropertyChanged(nameof(DeviceName));
            }
        }

        public string DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
            set
            {
                _deviceInfo = value;
                OnPropertyChanged(nameof(DeviceInfo));
            }
        }

        public string LastMaintenanceInfo
        {
            get
            {
                return _lastMaintenanceInfo;
            }
            set
            {
                _lastMaintenanceInfo = value;
                OnPropertyChanged(nameof(LastMaintenanceInfo));
            }
        }


        public string LastCommissionningInfo
        {
            get
            {
                return _lastCommissionningInfo;
            }
            set
            {
                _lastCommissionningInfo = value;
                OnPropertyChanged(nameof(LastCommissionningInfo));
            }
        }

        /// <summary>
        /// Operating time as years, months, days, hours, minutes and seconds; Initialize sets it
        /// together with OCRTimeInHours from the same number of seconds.
        /// </summary>
        public string OCRTime
        {
            get
            {
                return _ocrTime;
            }
            set
            {
                _ocrTime = value;
                OnPropertyChanged(nameof(OCRTime));
            }
        }
        public string OCRTimeInHours
        {
            get { return _OCRTimeInHours; }
            set
            {
                _OCRTimeInHours = value;
                OnPropertyChanged(nameof(OCRTimeInHours));
            }
        }

        public bool BreakerStatus
        {
            get
            {
                return _breakerStatus;
            }
            set
            {
                _breakerStatus = value;
                OnPropertyChanged(nameof(BreakerStatus));
            }
        }

        public string TotalTrips
        {
            get
            {
                return _totalTrips;
            }
            set
            {
                _totalTrips = value;
                OnPropertyChanged(nameof(TotalTrips));
            }
        }

        public string TripAlarmSymbol
        {
            get
            {
                return _tripAlarmSymbol;
            }
            set
            {
                _tripAlarmSymbol = value;
                OnPropertyChanged(nameof(TripAlarmSymbol));
            }
        }
        public string PTASymbol
        {
            get
            {
                return _PTASymbol;
            }
            set
            {
                _PTASymbol = value;
                OnPropertyChanged(nameof(PTASymbol));
            }
        }

        public string Battery
        {
            get
            {
                return _battery;
            }
            set
            {
                _battery = value;
                OnPropertyChanged(nameof(Battery));

            }
        }



        public string MaintenanceIndicator
        {
            get
            {
                return _maintenanceIndicator;
            }
            set
            {
                _maintenanceIndicator = value;
                OnPropertyChanged(nameof(MaintenanceIndicator));
            }
        }

        public string ReadyToProtect
        {
            get
            {
                return _readyToProtect;
            }
            set
            {
                _readyToProtect = value;
                OnPropertyChanged(nameof(ReadyToProtect));
            }
        }

        /// <summary>
        /// Load rate of the most loaded phase, as a percentage of Ir; Initialize sets AmperValue
        /// and PhaseValue for the same phase in the same switch branch, so the three stay
        /// consistent.
        /// </summary>
        public string LoadLevel
        {
            get { return _loadLevel; }
            set
            {
                _loadLevel = value;
                OnPropertyChanged(nameof(LoadLevel));

            }
        }

        public string AmperValue
        {
            get { return _amperValue; }
            set
            {
                _amperValue = value;
                OnPropertyChanged(nameof(AmperValue));

            }
        }



        public string PhaseValue
        {
            get { return _phaseValue; }
            set
            {
                _phaseValue = value;
                OnPropertyChanged(nameof(PhaseValue));

            }
        }

        private ICommand _linkDeviceIdCommand;
        private ICommand _linkViewAllCommand;
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _refreshCommand;
        private readonly IServiceProvider _serviceProvider;
        private bool _isLoadingEvents;
        private ObservableCollection<Event> _events;
        private readonly EventConvertor _eventConverter;
        /// <summary>
        /// Hooked to ReloadData and ReloadDataCompleted in the constructor.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private readonly BackgroundWorker _readData = new BackgroundWorker();
        /// <summary>
        /// This is the only worker created with cancellation support; OnExit checks its IsBusy to
        /// decide whether to ask the handler to stop reading events.
        /// </summary>
        private readonly BackgroundWorker _readDataForEvents = new BackgroundWorker { WorkerSupportsCancellation = true };

        public bool IsDeviceConnected
        {
            get
            {
                return _isDeviceConnected;
            }
            set
            {
                _isDeviceConnected = value;
                OnPropertyChanged(nameof(IsDeviceConnected));
            }
        }

        /// <summary>
        /// The setter also raises a change for IsRefreshButtonEnable because that property is
        /// computed from this one; without the second notification the refresh button's binding
        /// would not update.
        /// </summary>
        public bool IsLoadingEvents
        {
            get { return _isLoadingEvents; }
            set
            {
                _isLoadingEvents = value;
                OnPropertyChanged(nameof(IsLoadingEvents));
                OnPropertyChanged(nameof(IsRefreshButtonEnable));
            }
        }
        /// <summary>
        /// Refresh is disabled while events are loading, so the button cannot start a second load
        /// on top of one that is running.
        /// </summary>
        public bool IsRefreshButtonEnable
        {
            get
            {
                return !IsLoadingEvents;
            }
        }

        public ICommand LinkDeviceIdCommand
        {
            get
            {
                return _linkDeviceIdCommand;
            }
            set
            {
                _linkDeviceIdCommand = value;
                OnPropertyChanged(nameof(LinkDeviceIdCommand));
            }
        }

        public ICommand LinkViewAllCommand
        {
            get
            {
                return _linkViewAllCommand;
            }
            set
            {
                _linkViewAllCommand = value;
                OnPropertyChanged(nameof(LinkViewAllCommand));
            }
        }

        private MainWindowViewModel _mainWindowViewModel;
        public MainWindowViewModel MainModel
        {
            get { return _mainWindowViewModel; }
            set
            {
                _mainWindowViewModel = value;
                OnPropertyChanged(nameof(MainModel));
            }
        }
        public ObservableCollection<Event> Events
        {
            get { return _events; }
            set
            {
                _events = value;
                OnPropertyChanged(nameof(Events));
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand;
            }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }
        #endregion

        #region CronJob
        private DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// Called from the constructor; the timer is created here but not started, because Awake
        /// starts it and OnExit stops it.
        /// </summary>
        private void InitDispatcher()
        {
            // DispatcherTimer setup
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }
        #endregion

        public bool IsDeviceNotConnected
        {
            get
            {
                return _isDeviceNotConnected;
            }
            set
            {
                _isDeviceNotConnected = value;
                OnPropertyChanged(nameof(IsDeviceNotConnected));
            }
        }

        /// <summary>
        /// Reload data that is related to the devica 
        /// Handle the modals to  show if  device is connected/not connected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CronJob(object sender, EventArgs e)
        {
            // RunWorkerAsync throws InvalidOperationException on a busy BackgroundWorker, so a
            // tick that arrives while a slow device read is still running is simply dropped.
            if (!_readData.IsBusy)
            {
                _readData.RunWorkerAsync();
            }

        }
        /// <summary>
        /// Initialize the values
        /// </summary>
        public override void Initialize()
        {
            // LastMaintenance is taken as a count of seconds from this date; for example "86400"
            // gives 2 January 2000, shown as a short date followed by the maintenance type text.
            var dt = new DateTime(2000, 1, 1);
            var data = ConstantsProperties.GetProduct();
            if (data.LastMaintenance != null && data.LastMaintenance != "0")
            {

                LastMaintenanceInfo = " " + dt.AddSeconds(Convert.ToDouble(data.LastMaintenance)).ToShortDateString() + " - " + MaintenanceTypeConverter.GetEMaintenanceTypeAsString(data.MaintenanceType);
            }
            else
            {
                LastMaintenanceInfo = $" {System.Windows.Application.Current.FindResource("MaintenanceTypeOther")}";
            }

            DeviceName = data.DeviceType;
            //6. Device Info (labels {0}, {1} and {2}, x is enum that will need to be converted
            DeviceInfo = $"{data.FrameSize}, {new ExtendedEnumConverter().Convert(data.Poles, data.Poles.GetType(), null, CultureInfo.CurrentCulture)}, In: {data.Rating} A";
            LastCommissionningInfo = " " + data.LastCommissioning;
            TotalTrips = data.TotalTrips;
            // The operating time is a number of seconds and feeds both the long form and the hours
            // form below.
            double totalTime = Convert.ToDouble(ConstantsProperties.GetProduct().OperationgTime);

            TimeSpan t = TimeSpan.FromSeconds(totalTime);

            // A year counts as 365 days and a month as 30, both using integer division; for
            // example 400 days, 3 h, 5 min and 7 s gives 1y (400/365), 1mo (35/30) and 5d (35-30),
            // displayed as " 1y 1mo 5d 3h 5min 7sec".
            string curVal = string.Format(CultureInfo.CurrentCulture, " {0}y {1}mo {2}d {3}h {4}min {5}sec",
              (t.Days / 365), (t.Days - (t.Days / 365 * 365)) / 30, t.Days - ((t.Days / 365 * 365)) - ((t.Days - (t.Days / 365 * 365)) / 30 * 30), t.Hours, t.Minutes, t.Seconds);

            OCRTime = curVal;
            // Seconds are converted to hours and cut to two decimals toward zero, so 5000 s
            // (1.3888... h) shows as 1.38 in the current culture's number format.
            OCRTimeInHours = Math.Round(totalTime / 60 / 60, 2, MidpointRounding.ToZero).ToString();

            BreakerStatus = data.BreakerStatus;

            // Both link commands are recreated on each Initialize call with the same targets the
            // constructor gave them, and each assignment raises a property change.
            LinkDeviceIdCommand = new RelayCommand(x => { LinkDeviceIdClick(); });
            LinkViewAllCommand = new RelayCommand(x => { LinkViewAllClick(); });

            ReadyToProtect = data.LedStatus;
            TripAlarmSymbol = data.TripAlarmSymbol;
            PTASymbol = data.PTASymbol;
            Battery = data.Battery;
            MaintenanceIndicator = data.MaintenanceIndicator;
            // The helper returns only 1, 2 or 3, so one branch sets the rate, current and phase
            // label of the most loaded phase.
            switch (CalculateTheMaximumLevelLoad(data.ProtectionLoadRatePhase1, data.ProtectionLoadRatePhase2, data.ProtectionLoadRatePhase3))
            {
                case 1:
                    LoadLevel = $"{data.ProtectionLoadRatePhase1}% Ir";
                    AmperValue = data.ProtectionCurrentI1v2 + "A";
                    PhaseValue = "L1";
                    break;
                case 2:
                    LoadLevel = $"{data.ProtectionLoadRatePhase2}% Ir";
                    AmperValue = data.ProtectionCurrentI2v2 + "A";
                    PhaseValue = "L2";
                    break;
                case 3:
                    LoadLevel = $"{data.ProtectionLoadRatePhase3}% Ir";
                    AmperValue = data.ProtectionCurrentI3v2 + "A";
                    PhaseValue = "L3";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Call all the device data necessary on a page request
        /// start the work in background to monitor device connexion
        /// </summary>
        public override void Awake()
        {

            // Called before the event worker is started further down, pairing with the
            // StopReadingEvents call that OnExit makes.
            _deviceHandler.ResetStopReadingEvents();
            _deviceHandler.ReadAllDataForHomePage();
            _deviceHandler.ReadTripsCounters();
            _deviceHandler.ReadLedStatus();
            // Shared connection flags: IsIsConnectedRunning is cleared again in OnExit, and
            // HasConnected records whether a connection was seen, which ReloadData uses to decide
            // on the disconnect popup.
            ConstantsProperties.IsIsConnectedRunning = true;
            ConstantsProperties.HasConnected = _deviceHandler.IsConnected();
            // The background read refreshes the snapshot, and its completion handler calls
            // Initialize again. Meanwhile, the synchronous Initialize below fills the page at once
            // from the data the handler has just read.
            if (!_readData.IsBusy)
            {
                _readData.RunWorkerAsync();
            }
            Initialize();

            // The loading flag is raised before the worker starts so the refresh button is
            // disabled at once; ReadDataForEvents clears it on both success and failure.
            if (!_readDataForEvents.IsBusy)
            {
                IsLoadingEvents = true;
                _logger.Info("IsLoadingEvents = true");

                _readDataForEvents.RunWorkerAsync();
            }

            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Resolves MainWindowViewModel and IDeviceHandler from the static service provider
        /// (GetRequiredService throws if either is not registered), then attaches each worker's
        /// DoWork and completion handlers.
        /// </summary>
        public HomePageBasicViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            MainModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _eventConverter = new EventConvertor();
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();

            LinkDeviceIdCommand = new RelayCommand(x => { LinkDeviceIdClick(); });
            LinkViewAllCommand = new RelayCommand(x => { LinkViewAllClick(); });
            RefreshCommand = new RelayCommand(x => { RefreshClick(); });
            ConstantsProperties.IsIsConnectedRunning = true;
            _worker.DoWork += ReloadData;
            _worker.RunWorkerCompleted += ReloadDataCompleted;

            _readData.DoWork += ReadData;
            _readData.RunWorkerCompleted += ReadDataCompleted;

            _readDataForEvents.DoWork += ReadDataForEvents;
            _readDataForEvents.RunWorkerCompleted += ReadDataForEventsCompleted;

            InitDispatcher();
        }

        public void Dispose()
        {
            _worker.Dispose();
            _readData.Dispose();
        }

        /// <summary>
        /// Runs on a worker thread and only updates the handler's data when the device reports a
        /// connection. The page is refreshed later, when ReadDataCompleted calls Initialize.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            if (_deviceHandler.IsConnected())
            {
                _deviceHandler.ReadAllDataForHomePage();
                _deviceHandler.ReadTripsCounters();
                _deviceHandler.ReadLedStatus();
            }
        }

        /// <summary>
        /// Runs on a worker thread. Loading the events and clearing the loading flag replace bound
        /// properties, so both are sent to the UI thread through Dispatcher.Invoke, which blocks
        /// this worker until they finish.
        /// </summary>
        private void ReadDataForEvents(object sender, DoWorkEventArgs e)
        {
            _logger.Info("ReadDataForEvents");
            if (_deviceHandler.ReadAllEventDataFromLibrary(5))
            {
                
                Application.Current.Dispatcher.Invoke(() => LoadEvents());

                Application.Current.Dispatcher.Invoke(() => { IsLoadingEvents = false; });
            }
            else
            {
                // The flag is cleared before the handler re-checks the connection, so the refresh
                // button is enabled again even when the read fails.
                Application.Current.Dispatcher.Invoke(() => { IsLoadingEvents = false; });
                _deviceHandler.ReevaluateIsDeviceConnected();
            }

        }

        /// <summary>
        /// Tracks connection changes, using IsDeviceNotConnected as the state seen on the previous
        /// call. It does nothing while _readData is running, so the two never query the device at
        /// the same time.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            if (!_readData.IsBusy)
            {
                bool? value = _deviceHandler.IsConnected();

                if (value.HasValue)
                {
                    IsDeviceConnected = value.Value;
                }

                if (IsDeviceConnected)
                {
                    ConstantsProperties.HasConnected = true;
                }

                // A reconnect (disconnected last time, connected now), or a first visit with a
                // connected device, shows the connect popup. It then re-reads every data group
                // including identification, rebuilds the display and reloads the events.
                if ((IsDeviceNotConnected && IsDeviceConnected) || (_isFirstTimeOnPage && IsDeviceConnected))
                {
                    IsDeviceNotConnected = !(IsDeviceConnected);
                    MainModel.ChangePopUp(new ConnectPopupViewModel(), true, true);
                    MainModel.ChangePopUpVisibility(true);
                    _deviceHandler.ReadAllDataForHomePage();
                    _deviceHandler.ReadTripsCounters();
                    _deviceHandler.ReadLedStatus();
                    _deviceHandler.ReadAllIdentificationInformations();
                    Initialize();
                    _deviceHandler.ReadAllEventDataFromLibrary(0);
                    LoadEvents();
                    IsLoadingEvents = false;
                    _isFirstTimeOnPage = false;
                }

                // The disconnect popup appears when the device was connected on the previous call
                // and is not now, but only if a connection was recorded at some point, so a device
                // that was never connected produces no popup.
                if (!IsDeviceNotConnected && !IsDeviceConnected && ConstantsProperties.HasConnected)
                {
                    MainModel.ChangePopUp(new DisconnectPopupViewModel(), true, true);
                    MainModel.ChangePopUpVisibility(true);
                }

                // Stores the current state so that the next call can detect a change: connected,
                // then disconnected, then connected gives the disconnect popup and then the
                // connect popup.
                IsDeviceNotConnected = !(IsDeviceConnected);
            }
        }

        /// <summary>
        /// Runs after each periodic read, whether or not the device was connected, so the page
        /// always shows the latest snapshot.
        /// </summary>
        private void ReadDataCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            Initialize();
        }

        private void ReloadDataCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void ReadDataForEventsCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void LinkDeviceIdClick()
        {
            MainModel.ViewInformationClick();
        }

        private void LinkViewAllClick()
        {
            MainModel.AnalysisClick();
        }


        /// <summary>
        /// Replaces Events with a new collection ordered newest first instead of changing the old
        /// one, so the view rebinds through the property change; callers on other threads send it
        /// through the dispatcher.
        /// </summary>
        public void LoadEvents()
        {
            _logger.Info("LoadData");
            var events = LoadEventsData();
            _logger.Info(events.Count);
            Events = new ObservableCollection<Event>(events.OrderByDescending(e => e.Timestamp));
            _logger.Info(Events.Count());


        }

        /// <summary>
        /// With no ImportantEvents this returns an empty list. Otherwise it converts the library
        /// events and keeps the five newest, so from 8 events the 5 with the latest timestamps
        /// remain.
        /// </summary>
        private List<Event> LoadEventsData()
        {
            if (ConstantsProperties.GetProduct().ImportantEvents != null)
            {
                return _eventConverter.ConvertLibraryEventToUiEvent(ConstantsProperties.GetProduct().ImportantEvents).OrderByDescending(x => x.Timestamp).Take(5).ToList();
            }

            return new List<Event>();
        }
        /// <summary>
        /// The list is emptied first so old events disappear while Awake reloads. The device reads
        /// at the start of Awake run on the calling thread.
        /// </summary>
        private void RefreshClick()
        {
            Events = new ObservableCollection<Event>();
            Awake();
        }
    
        /// <summary>
        /// Determine the maximum load value between the three phases
        /// choose to display the maximum value
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="thrid"></param>
        /// <returns></returns>
        private int CalculateTheMaximumLevelLoad(int first, int second, int thrid)
        {
            var val = Math.Max(first, Math.Max(second, thrid));
            if (val == first)
            {
                return 1;
            }
            else if (val == second)
            {
                return 2;
            }
            else
            {
                return 3;
            }
        }

        /// <summary>
        /// Stop all the works related to this page
        /// </summary>
        public override void OnExit()
        {
            // The timer is stopped first so no new tick starts a background read after the page is
            // left.
            _dispatcherTimer.Stop();
            ConstantsProperties.IsIsConnectedRunning = false;
            // A stop is requested only while the event worker is running, and the loading flag is
            // cleared so the refresh button is enabled on return.
            if (_readDataForEvents.IsBusy)
            {
                _deviceHandler.StopReadingEvents();
                IsLoadingEvents = false;
            }
        }

        /// <summary>
        /// No-op override; this page refreshes through the timer, Awake and the refresh command.
        /// </summary>
        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
            return;
        }


    }
}
