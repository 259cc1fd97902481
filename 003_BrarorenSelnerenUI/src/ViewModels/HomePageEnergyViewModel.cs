/*
 * Serves an energy device's home page. It copies values from the shared product object returned by
 * ConstantsProperties.GetProduct() into bound properties, after the device handler has refreshed
 * that object. Awake does one synchronous read and LoadData. It then starts a one-off background
 * worker for active alarms and events, whose UI updates go through Dispatcher.Invoke, and starts a
 * one-second DispatcherTimer. On each tick the _readData worker starts if it is idle: its DoWork
 * re-reads the device, and its completion calls LoadData on the UI thread. Data passes through the
 * product object rather than through worker results. OnExit stops the timer and asks the handler
 * to stop an event read that is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Converters;

using Microsoft.Extensions.DependencyInjection;

using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class HomePageEnergyViewModel : HomePageBaseViewModel, IDisposable
    {
        #region Members

        /// <summary>
        /// Tick period of the timer that starts background re-reads; turned into a TimeSpan in
        /// InitDispatcher.
        /// </summary>
        private const int ReloadDataIntervalSeconds = 1;

        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private readonly MainWindowViewModel _mainWindowViewModel;

        private readonly ILogger _logger= LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs ReadData, the alarm and event read started by Awake. Its IsBusy flag decides
        /// whether Awake starts it again and whether OnExit asks the handler to stop reading.
        /// </summary>
        private readonly BackgroundWorker _readDataForEvents = new BackgroundWorker { WorkerSupportsCancellation = true};
        private ObservableCollection<Event> _events;
        private ObservableCollection<Event> _activeAlarms;
        private readonly EventConvertor _eventConverter;

        /// <summary>
        /// Driven by the timer: DoWork reads the device off the UI thread, and RunWorkerCompleted
        /// reloads the bound properties.
        /// </summary>
        private readonly BackgroundWorker _readData = new BackgroundWorker { WorkerSupportsCancellation = true };

        /// <summary>
        /// Created in InitDispatcher from the constructor, started in Awake and stopped in OnExit.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        private string _deviceType;
        private string _deviceInfo;
        private bool _breakerStatus;
        private bool _readyToProtect;
        private string _profile;
        private bool _modbusStatus;
        private string _IrValue;
        private string _PTAValue;
        private string _loadLevel;
        private string _amperValue;
        private string _phaseValue;
        private bool _isProductDescriptionVisibile;
        private bool _isActiveAlarmsLinkVisible;
        private string _productDescription;
        private int _AXResettableCounter;
        private int _totalTripCounter;
        private string _lastMaintenanceInfo;
        private string _lastCommissionningInfo;
        private string _ocrTime;
        private string _nextMaintenanceInfo;
        private string _nextMaintenanceOperationCycles;
        private string _activeAlarmsSubtitle;
        private ICommand _linkViewAllEventsCommand;
        private ICommand _linkViewAllActiveAlarmsCommand;
        private ICommand _linkDeviceIdCommand;
        private ICommand _refreshCommand;
        private bool _isLoadingEvents;
        #endregion Members

        #region Constructors

        /// <summary>
        /// Services come from the static provider, so it must be built before this view model is
        /// constructed; GetRequiredService throws if IDeviceHandler or MainWindowViewModel is not
        /// registered. The timer is created here but only started by Awake.
        /// </summary>
        public HomePageEnergyViewModel() : base()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();

            _eventConverter = new EventConvertor();

            LinkViewAllEventsCommand = new RelayCommand(x => LinkViewAllEventsClick());

            LinkViewAllActiveAlarmsCommand = new RelayCommand(x => LinkViewAllActiveAlarmsClick());
            LinkDeviceIdCommand = new RelayCommand(x => LinkDeviceIdClick());
            RefreshCommand = new RelayCommand(x => RefreshClick());

            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();

            _readData.DoWork += ReloadData;
            _readData.RunWorkerCompleted += ReloadDataCompleted;



            _readDataForEvents.DoWork += ReadData;
            _readDataForEvents.RunWorkerCompleted += ReadDataCompleted;


            InitDispatcher();
        }
        #endregion Constructors

        #region Properties
        public override string Name { get { return nameof(HomePageEnergyViewModel); } }

        public override string Title { get { return nameof(HomePageEnergyViewModel); } }

        public string DeviceType { get { return _deviceType; } set { _deviceType = value; OnPropertyChanged(nameof(DeviceType)); } }
        public string DeviceInfo { get { return _deviceInfo; } set { _deviceInfo = value; OnPropertyChanged(nameof(DeviceInfo)); } }
        public bool BreakerStatus { get { return _breakerStatus; } set { _breakerStatus = value; OnPropertyChanged(nameof(BreakerStatus)); } }
        public bool ReadyToProtect { get { return _readyToProtect; } set { _readyToProtect = value; OnPropertyChanged(nameof(ReadyToProtect)); } }
        public string Profile { get { return _profile; } set { _profile = value; OnPropertyChanged(nameof(Profile)); } }
        public bool ModbusStatus { get { return _modbusStatus; } set { _modbusStatus = value; OnPropertyChanged(nameof(ModbusStatus)); } }
        public string IrValue { get { return _IrValue; } set { _IrValue = value; OnPropertyChanged(nameof(IrValue)); } }
        public string PTAValue { get { return _PTAValue; } set { _PTAValue = value; OnPropertyChanged(nameof(PTAValue)); } }
        public string LoadLevel { get { return _loadLevel; } set { _loadLevel = value; OnPropertyChanged(nameof(LoadLevel)); } }
        public string AmperValue { get { return _amperValue; } set { _amperValue = value; OnPropertyChanged(nameof(AmperValue)); } }
        public string PhaseValue { get { return _phaseValue; } set { _phaseValue = value; OnPropertyChanged(nameof(PhaseValue)); } }

        public bool IsProductDescriptionVisibile { get { return _isProductDescriptionVisibile; } set { _isProductDescriptionVisibile = value; OnPropertyChanged(nameof(IsProductDescriptionVisibile)); } }
        /// <summary>
        /// Also raises the change for IsNoActiveAlarmsTextVisible, which has no setter of its own
        /// and is derived from this value.
        /// </summary>
        public bool IsActiveAlarmsLinkVisible { get { return _isActiveAlarmsLinkVisible; } set { _isActiveAlarmsLinkVisible = value; OnPropertyChanged(nameof(IsActiveAlarmsLinkVisible)); OnPropertyChanged(nameof(IsNoActiveAlarmsTextVisible)); } }
        public bool IsNoActiveAlarmsTextVisible { get { return !IsActiveAlarmsLinkVisible; } }
        public string ProductDescription { get { return _productDescription; } set { _productDescription = value; OnPropertyChanged(nameof(ProductDescription)); } }

        public int AXResettableCounter { get { return _AXResettableCounter; } set { _AXResettableCounter = value; OnPropertyChanged(nameof(AXResettableCounter)); } }
        public int TotalTripCounter { get { return _totalTripCounter; } set { _totalTripCounter = value; OnPropertyChanged(nameof(TotalTripCounter)); } }

        public string LastMaintenanceInfo { get { return _lastMaintenanceInfo; } set { _lastMaintenanceInfo = value; OnPropertyChanged(nameof(LastMaintenanceInfo)); } }
        public string LastCommissionningInfo { get { return _lastCommissionningInfo; } set { _lastCommissionningInfo = value; OnPropertyChanged(nameof(LastCommissionningInfo)); } }

        public string OCRTime { get { return _ocrTime; } set { _ocrTime = value; OnPropertyChanged(nameof(OCRTime)); } }
        public string NextMaintenanceInfo { get { return _nextMaintenanceInfo; } set { _nextMaintenanceInfo = value; OnPropertyChanged((nameof(NextMaintenanceInfo))); } }
        public string NextMaintenanceOperationCycles { get { return _nextMaintenanceOperationCycles; } set { _nextMaintenanceOperationCycles = value; OnPropertyChanged(nameof(NextMaintenanceOperationCycles)); } }
        public string ActiveAlarmsSubtitle { get { return _activeAlarmsSubtitle; } set { _activeAlarmsSubtitle = value; OnPropertyChanged(nameof(ActiveAlarmsSubtitle));} }

        /// <summary>
        /// Derived from _isLoadingEvents; the IsLoadingEvents setter raises the change for this
        /// property as well.
        /// </summary>
        public bool IsRefreshButtonEnable { get { return !_isLoadingEvents; } }
        public bool IsLoadingEvents { get { return _isLoadingEvents; } set { _isLoadingEvents = value; OnPropertyChanged(nameof(IsLoadingEvents)); OnPropertyChanged(nameof(IsRefreshButtonEnable)); } }

        public ICommand LinkViewAllEventsCommand { get { return _linkViewAllEventsCommand; } set { _linkViewAllEventsCommand = value; OnPropertyChanged(nameof(LinkViewAllEventsCommand)); } }
        public ICommand LinkViewAllActiveAlarmsCommand { get { return _linkViewAllActiveAlarmsCommand; } set { _linkViewAllActiveAlarmsCommand = value; OnPropertyChanged(nameof(LinkViewAllActiveAlarmsCommand)); } }
        public ObservableCollection<Event> Events { get { return _events; } set { _events = value; OnPropertyChanged(nameof(Events)); } }
        public ObservableCollection<Event> ActiveAlarms { get { return _activeAlarms; } set { _activeAlarms = value; OnPropertyChanged(nameof(ActiveAlarms)); } }
        public ICommand LinkDeviceIdCommand { get { return _linkDeviceIdCommand; } set { _linkDeviceIdCommand = value; OnPropertyChanged(nameof(LinkDeviceIdCommand)); } }
        public ICommand RefreshCommand { get { return _refreshCommand; } set { _refreshCommand = value; OnPropertyChanged(nameof(RefreshCommand)); } }
        #endregion Properties

        /// <summary>
        /// Disposes only the two workers; the timer is stopped only by OnExit.
        /// </summary>
        public void Dispose()
        {
            _readData?.Dispose();
            _readDataForEvents?.Dispose();
        }

        #region Methods

        /// <summary>
        /// Runs on a thread-pool thread. Nothing is passed back through e.Result, because
        /// ReloadDataCompleted reads the updated product object again instead.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            _deviceHandler.ReadAllDataForHomePageForEnergy();
        }
        /// <summary>
        /// Tick handler on the UI thread. The IsBusy check skips ticks while a read is still
        /// running, so reads never overlap: a read that takes 2.5 seconds makes the next two ticks
        /// do nothing.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_readData.IsBusy)
            {
                _readData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The order matters. ResetStopReadingEvents comes before a new read, since OnExit may have
        /// called StopReadingEvents. The synchronous read lets LoadData show current values at
        /// once. The event worker starts next, and the timer starts last.
        /// </summary>
        public override void Awake()
        {
            _deviceHandler.ResetStopReadingEvents();
            _deviceHandler.ReadAllDataForHomePageForEnergy();

            LoadData();

            // If an earlier event read is still running, it is not started again and the loading
            // flag stays as it is. IsLoadingEvents is set before RunWorkerAsync so the refresh
            // button is disabled before the worker can clear the flag.
            if (!_readDataForEvents.IsBusy)
            {
                IsLoadingEvents = true;
                _readDataForEvents.RunWorkerAsync();
            }

            _dispatcherTimer.Start();
        }

        public override void Initialize()
        {
         
        }


        /// <summary>
        /// With ReloadDataIntervalSeconds at 1, the interval is new TimeSpan(0, 0, 1), one second.
        /// </summary>
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, ReloadDataIntervalSeconds);
        }

        private void LinkDeviceIdClick()
        {
            _mainWindowViewModel.ViewInformationClick();
        }

        /// <summary>
        /// Empties Events at once so old entries vanish while the new read runs, then repeats the
        /// whole Awake sequence.
        /// </summary>
        private void RefreshClick()
        {
            Events = new ObservableCollection<Event>();
            Awake();
        }

        /// <summary>
        /// Returns 1, 2 or 3 for the phase with the highest value, and a tie goes to the earlier
        /// phase. For (80, 95, 95) the max is 95; first is not 95 but second is, so the result is
        /// 2. For (50, 50, 50) the result is 1.
        /// </summary>
        private int CalculateTheMaximumLevelLoad(int first, int second, int thrid)
        {
            int max = Math.Max(first, Math.Max(second, thrid));
            if (max == first)
            {
                return 1;
            }
            else if (max == second)
            {
                return 2;
            }
            return 3;

        }

        private void LinkViewAllEventsClick()
        {
            _mainWindowViewModel.AnalysisEventsClick();
        }

        private void LinkViewAllActiveAlarmsClick()
        {
            _mainWindowViewModel.AnalysisClick();
        }

        /// <summary>
        /// Sets a bound collection, so it must run on the UI thread; ReadData calls it through
        /// Dispatcher.Invoke. A new collection replaces the old one, so bindings receive a property
        /// change rather than item changes.
        /// </summary>
        public void LoadEvents()
        {
            var events = LoadEventsData();
            Events = new ObservableCollection<Event>(events.OrderByDescending(e => e.Timestamp));
        }

        public void LoadActiveAlarms()
        {
			// Keeps only the product's alarms whose IsActive is true, then converts them to UI
			// events.
			var activeAlarmsLibrary = Common.Constants.ConstantsProperties.GetProduct().ActiveAlarms.Where(a => a.IsActive).ToList();
            var activeAlarms = activeAlarmsLibrary != null ? _eventConverter.ConvertLibraryEventToUiEvent(activeAlarmsLibrary): new List<Event>();
            // The count covers every active alarm, but only the first five are listed. With 8
            // active alarms, the link is visible, the subtitle reads "8" plus the Alarms resource,
            // and five entries are shown.
            int activeAlarmsCount = activeAlarms.Count;

            IsActiveAlarmsLinkVisible = (activeAlarmsCount != 0);
            // FindResource throws if the Alarms key is missing from the application resources.
            ActiveAlarmsSubtitle = $"{activeAlarmsCount} {Application.Current.FindResource("Alarms")}";

            var activeAlarmsSubset = activeAlarms.Take(5).ToList();

			ActiveAlarms = new ObservableCollection<Event>(activeAlarmsSubset);
		}

        /// <summary>
        /// Converts the product's important events, newest first by Timestamp, capped at five; a
        /// null list gives an empty list.
        /// </summary>
        private List<Event> LoadEventsData()
        {
            if (ConstantsProperties.GetProduct().ImportantEvents != null)
            {
                return _eventConverter.ConvertLibraryEventToUiEvent(ConstantsProperties.GetProduct().ImportantEvents).OrderByDescending(x => x.Timestamp).Take(5).ToList();
            }
            else
            {
                return new List<Event>();
            }
        }

        /// <summary>
        /// Runs on the worker thread. Each UI update goes through Dispatcher.Invoke, which blocks
        /// this thread until the UI thread has run it. Alarms are read and shown before events, so
        /// they appear even if the event read fails.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            _logger.Info("ReadDataForActiveAlarms");
            _deviceHandler.ReadActiveAlarmsForEnergy();
            Application.Current.Dispatcher.Invoke(() => LoadActiveAlarms());

            _logger.Info("ReadDataForEvents");
            // Passes 5, the same number of entries LoadEventsData keeps for display.
            var readAllEventsResult = _deviceHandler.ReadAllEventDataFromLibraryForEnergy(5);

            // On failure Events is left as it was and the handler is asked to re-check the
            // connection. IsLoadingEvents is cleared on both paths, so the refresh button is
            // enabled again.
            if (readAllEventsResult)
            {
                Application.Current.Dispatcher.Invoke(() => LoadEvents());
                Application.Current.Dispatcher.Invoke(() => { IsLoadingEvents = false; });
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => { IsLoadingEvents = false; });
                _deviceHandler.ReevaluateIsDeviceConnected();
            }

        }
        private void ReadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread, called from Awake and ReloadDataCompleted, and rebuilds every
        /// bound value from the current product. dt is the fixed base DateTime that
        /// LastMaintenance, given in seconds, is added to.
        /// </summary>
        private void LoadData()
        {
            DateTime dt = new DateTime(2000, 1, 1);

            ProductDto product = ConstantsProperties.GetProduct();

            DeviceType = product.DeviceType;
            DeviceInfo =
            $"{product.FrameSize}, {new ExtendedEnumConverter().Convert(product.Poles, product.Poles.GetType(), null, CultureInfo.CurrentCulture)}, In: {(product.Rating)} A";

            // Visibility is reset first, so a product whose CustomField1 is empty hides a
            // description shown earlier.
            IsProductDescriptionVisibile = false;
            if (product.CustomField1 != String.Empty)
            {
                ProductDescription = product.CustomField1;
                IsProductDescriptionVisibile = true;
            }
            BreakerStatus = product.BreakerStatus;
            ReadyToProtect = product.ReadyToProtectStatus;
            Profile = product.DualSettingsBankSelection;
            // Modbus counts as on if either the RTU or the TCP link reports true.
            if (product.ModbusRTUStatus || product.ModbusTCPStatus)
            {
                ModbusStatus = true;
            }
            else { ModbusStatus = false; }

            IrValue = product.TripAlarmSymbol;
            PTAValue = product.PTASymbol;

            //To calculate the heighest level load
            int maximumLevelLoad = CalculateTheMaximumLevelLoad(product.ProtectionLoadRatePhase1, product.ProtectionLoadRatePhase2, product.ProtectionLoadRatePhase3);
            // Shows the load percentage, current and label of the phase chosen above. Load rates
            // of 60, 85 and 70 give case 2: "85% Ir", the ProtectionCurrentI2v2 value followed by
            // "A", and "L2".
            switch (maximumLevelLoad)
            {
                case 1:
                    LoadLevel = $"{product.ProtectionLoadRatePhase1}% Ir";
                    AmperValue = (product.ProtectionCurrentI1v2) + "A";
                    PhaseValue = "L1";
                    break;
                case 2:
                    LoadLevel = $"{product.ProtectionLoadRatePhase2}% Ir";
                    AmperValue = (product.ProtectionCurrentI2v2) + "A";
                    PhaseValue = "L2";
                    break;
                case 3:
                    LoadLevel = $"{product.ProtectionLoadRatePhase3}% Ir";
                    AmperValue = (product.ProtectionCurrentI3v2) + "A";
                    PhaseValue = "L3";
                    break;
            }

            AXResettableCounter = product.AXResettableCounter;
            TotalTripCounter = product.TotalTripCounter;

            // Turns seconds into hours, truncated to two decimals: 9000 seconds gives 2.5 and
            // 10000 seconds gives 2.77, not 2.78. ToString uses the current culture's decimal
            // separator.
            double seconds = Convert.ToDouble(ConstantsProperties.GetProduct().OperationgTime);
            double HOC =  Math.Round(seconds / 60 / 60, 2, MidpointRounding.ToZero);
            OCRTime = HOC.ToString();

            // Null or "0" means no maintenance is recorded, and the MaintenanceTypeOther text is
            // shown. Otherwise the value is seconds after dt, shown as a short date followed by
            // the maintenance type text.
            if ((product.LastMaintenance != null) && (product.LastMaintenance != "0"))
            {
                LastMaintenanceInfo = " " +
                    dt.AddSeconds(Convert.ToDouble(product.LastMaintenance)).ToShortDateString() + " - " +
                    MaintenanceTypeConverter.GetEMaintenanceTypeAsString(product.MaintenanceType);
            }
            else
            {
                LastMaintenanceInfo = (Application.Current.FindResource("MaintenanceTypeOther")).ToString();
            }

            // The next maintenance is computed only when the indicator is enabled, both countdowns
            // are non-empty, and the operating-time countdown and the user timestamp both parse as
            // invariant-culture numbers. The operation-cycle countdown is only checked for
            // non-empty and is shown as raw text.
            bool isNextMaintenanceSet = false;
            DateTime maxDateRemaining = new DateTime(2000, 1, 1);
            DateTime userTime = new DateTime(2000, 1, 1);
            if ((product.MaintenanceIndicatorEnable) &&
                (!String.IsNullOrEmpty(product.MaintenanceOperatingTimeCountdown)) &&
                (!String.IsNullOrEmpty(product.MaintenanceOperationCycleCountdown)) &&
                (double.TryParse(product.MaintenanceOperatingTimeCountdown, NumberStyles.Any, CultureInfo.InvariantCulture, out double timeDouble)) &&
                (double.TryParse(product.TimestampUser, NumberStyles.Any, CultureInfo.InvariantCulture, out double timeUser)))
            {

                // Both dates start at the base plus the user timestamp, and the due date also adds
                // the remaining operating seconds; a remaining time of 86400 puts the due date one
                // day after the user time.
                maxDateRemaining = maxDateRemaining.AddSeconds(timeUser);
                userTime = userTime.AddSeconds(timeUser);
                maxDateRemaining = maxDateRemaining.AddSeconds(timeDouble); ;

                // Accepts a due date later than the user time, or one on the same calendar day
                // even if earlier in that day. A due date on an earlier day falls through to
                // NotSpecified.
                if ((userTime.Year == maxDateRemaining.Year && userTime.Month == maxDateRemaining.Month && userTime.Day == maxDateRemaining.Day)
                    || userTime < maxDateRemaining)
                {
                    isNextMaintenanceSet = true;

                    DateDifference dateDifference = new DateDifference(userTime, maxDateRemaining);

                    // The singular resource is chosen only for exactly 1; 0 and larger values use
                    // the plural.
                    string years = (dateDifference.Years == 1) ? (Application.Current.FindResource("Year")).ToString() : (Application.Current.FindResource("Years")).ToString();
                    string months = (dateDifference.Months == 1) ? (Application.Current.FindResource("Month")).ToString() : (Application.Current.FindResource("Months")).ToString();
                    string day = (dateDifference.Days == 1) ? (Application.Current.FindResource("Day")).ToString() : (Application.Current.FindResource("Days")).ToString();

                    // The date in parentheses uses the fixed dd/MM/yyyy pattern, and the "/" is
                    // replaced by the current culture's date separator.
                    NextMaintenanceInfo = $"{Application.Current.FindResource("InShort")} {dateDifference.Years} {years.ToLower()} {dateDifference.Months} {months.ToLower()} {dateDifference.Days} {day.ToLower()} ({maxDateRemaining.ToString("dd/MM/yyyy", CultureInfo.CurrentCulture)})";

                    NextMaintenanceOperationCycles = (Application.Current.FindResource("Or")).ToString().ToLower() + " " + product.MaintenanceOperationCycleCountdown + " " + (Application.Current.FindResource("OperationCycles")).ToString().ToLower();

                }
            }
            // Covers both failed preconditions and a due date already past, and clears the cycles
            // text so no stale value stays shown.
            if (!isNextMaintenanceSet)
            {
                NextMaintenanceInfo = (Application.Current.FindResource("NotSpecified")).ToString();
                NextMaintenanceOperationCycles = string.Empty;
            }

            LastCommissionningInfo = product.LastCommissioning;
        }
        /// <summary>
        /// Runs on the UI thread, because _readData was started from the timer tick, which runs on
        /// the dispatcher thread. It reloads the properties from the product object the handler has
        /// just updated.
        /// </summary>
        private void ReloadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadData();
        }

        private void LoadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// A _readData run already in progress still completes and calls LoadData after the timer
        /// stops. The handler is asked to stop reading only when the event worker is busy, and the
        /// loading flag is cleared at once so the refresh button is enabled again.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();

            if (_readDataForEvents.IsBusy)
            {
                _deviceHandler.StopReadingEvents();
                IsLoadingEvents = false;
            }
        }

        public override void ReloadData()
        {
            // Nothing to do
        }

        public override void ResetValues()
        {
            // Nothing to do
        }
        #endregion Methods
    }
}
