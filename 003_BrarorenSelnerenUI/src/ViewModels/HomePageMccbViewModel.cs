/*
 * Drives the home page shown for MCCB devices. Awake has the device handler read home-page data
 * and active alarms, and Initialize copies the shared product from ConstantsProperties.GetProduct
 * into bound properties. A BackgroundWorker then reads alarm, settings and trip history and shows
 * the five newest events. OnExit asks the handler to stop a running history read, and two flags
 * shared between the UI thread and the worker cut that read short or restart it. Each setter
 * raises PropertyChanged so the view follows every change, and the link commands forward
 * navigation to MainWindowViewModel.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Converters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class HomePageMccbViewModel : HomePageBaseViewModel, IDisposable
    {
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Events and ActiveAlarms are replaced with new collections rather than edited in place,
        /// each holding at most five items.
        /// </summary>
        private ObservableCollection<Braroren.Selneren.UI.DTOs.Event> _events;
        private ObservableCollection<Braroren.Selneren.UI.DTOs.Event> _activeAlarms;

        private readonly EventConvertor _eventConverter;
        private string _deviceType;
        private string _deviceInfo;
        private bool _readyToProtect;
        private string _profile;
        private string _loadLevel;
        private string _amperValue;
        private string _phaseValue;
        private bool _isProductDescriptionVisibile;
        private bool _isAxAlCountersVisible;
        private bool _isOperationVisible;
        private bool _isActiveAlarmsLinkVisible;
        private string _productDescription;
        private int _aXResettableCounter;
        private int _aLResettableCounter;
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
        private bool _isLoadingEvents;
        private ICommand _refreshCommand;
        /// <summary>
        /// Set by OnExit and cleared at the start of every ReadData; the worker checks it after
        /// each history read and returns early when it is set.
        /// </summary>
        private bool _isStopReadingEventsRequested;
        /// <summary>
        /// Set by Awake when a refresh arrives while a stopped read is still running;
        /// ReadDataCompleted consumes it to start a fresh read, and OnExit clears it.
        /// </summary>
        private bool _restartReadRequested;

        public string DeviceType
        {
            get
            {
                return _deviceType;
            }

            set
            {
                _deviceType = value;
                OnPropertyChanged("DeviceType");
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
                OnPropertyChanged("DeviceInfo");
            }
        }

        public bool ReadyToProtect
        {
            get
            {
                return _readyToProtect;
            }

            set
            {
                _readyToProtect = value;
                OnPropertyChanged("ReadyToProtect");
            }
        }

        public string Profile
        {
            get
            {
                return _profile;
            }

            set
            {
                _profile = value;
                OnPropertyChanged("Profile");
            }
        }

        public string LoadLevel
        {
            get
            {
                return _loadLevel;
            }

            set
            {
                _loadLevel = value;
                OnPropertyChanged("LoadLevel");
            }
        }

        public string AmperValue
        {
            get
            {
                return _amperValue;
            }

            set
            {
                _amperValue = value;
                OnPropertyChanged("AmperValue");
            }
        }

        public string PhaseValue
        {
            get
            {
                return _phaseValue;
            }

            set
            {
                _phaseValue = value;
                OnPropertyChanged("PhaseValue");
            }
        }

        public bool IsProductDescriptionVisibile
        {
            get
            {
                return _isProductDescriptionVisibile;
            }

            set
            {
                _isProductDescriptionVisibile = value;
                OnPropertyChanged("IsProductDescriptionVisibile");
            }
        }

        public bool IsAxAlCountersVisible
        {
            get
            {
                return _isAxAlCountersVisible;
            }

            set
            {
                _isAxAlCountersVisible = value;
                OnPropertyChanged("IsAxAlCountersVisible");
            }
        }

        public bool IsOperationVisible
        {
            get
            {
                return _isOperationVisible;
            }

            set
            {
                _isOperationVisible = value;
                OnPropertyChanged("IsOperationVisible");
            }
        }

        public bool IsActiveAlarmsLinkVisible
        {
            get
            {
                return _isActiveAlarmsLinkVisible;
            }

            set
            {
                _isActiveAlarmsLinkVisible = value;
                OnPropertyChanged("IsActiveAlarmsLinkVisible");
                // IsNoActiveAlarmsTextVisible is derived from this property, so it is notified
                // here too to keep both bound controls in step.
                OnPropertyChanged("IsNoActiveAlarmsTextVisible");
            }
        }

        public bool IsNoActiveAlarmsTextVisible
        {
            get
            {
                return !IsActiveAlarmsLinkVisible;
            }
        }

        public string ProductDescription
        {
            get
            {
                return _productDescription;
            }

            set
            {
                _productDescription = value;
                OnPropertyChanged("ProductDescription");
            }
        }

        public int AXResettableCounter
        {
            get
            {
                return _aXResettableCounter;
            }

            set
            {
                _aXResettableCounter = value;
                OnPropertyChanged("AXResettableCounter");
            }
        }

        public int ALResettableCounter
        {
            get
            {
                return _aLResettableCounter;
            }

            set
            {
                _aLResettableCounter = value;
                OnPropertyChanged("ALResettableCounter");
            }
        }

        public int TotalTripCounter
        {
            get
            {
                return _totalTripCounter;
            }

            set
            {
                _totalTripCounter = value;
                OnPropertyChanged("TotalTripCounter");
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
                OnPropertyChanged("LastMaintenanceInfo");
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
                OnPropertyChanged("LastCommissionningInfo");
            }
        }

        public string OCRTime
        {
            get
            {
                return _ocrTime;
            }

            set
            {
                _ocrTime = value;
                OnPropertyChanged("OCRTime");
            }
        }

        public string NextMaintenanceInfo
        {
            get
            {
                return _nextMaintenanceInfo;
            }

            set
            {
                _nextMaintenanceInfo = value;
                OnPropertyChanged("NextMaintenanceInfo");
            }
        }

        public string NextMaintenanceOperationCycles
        {
            get
            {
                return _nextMaintenanceOperationCycles;
            }

            set
            {
                _nextMaintenanceOperationCycles = value;
                OnPropertyChanged("NextMaintenanceOperationCycles");
            }
        }

        public string ActiveAlarmsSubtitle
        {
            get
            {
                return _activeAlarmsSubtitle;
            }

            set
            {
                _activeAlarmsSubtitle = value;
                OnPropertyChanged("ActiveAlarmsSubtitle");
            }
        }

        /// <summary>
        /// Derived from IsLoadingEvents, whose setter raises the notification for both properties.
        /// </summary>
        public bool IsRefreshButtonEnable
        {
            get
            {
                return !IsLoadingEvents;
            }
        }

        public bool IsLoadingEvents
        {
            get
            {
                return _isLoadingEvents;
            }

            set
            {
                _isLoadingEvents = value;
                OnPropertyChanged("IsLoadingEvents");
                OnPropertyChanged("IsRefreshButtonEnable");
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
                OnPropertyChanged("RefreshCommand");
            }
        }

        public ICommand LinkViewAllEventsCommand
        {
            get
            {
                return _linkViewAllEventsCommand;
            }

            set
            {
                _linkViewAllEventsCommand = value;
                OnPropertyChanged("LinkViewAllEventsCommand");
            }
        }

        public ICommand LinkViewAllActiveAlarmsCommand
        {
            get
            {
                return _linkViewAllActiveAlarmsCommand;
            }

            set
            {
                _linkViewAllActiveAlarmsCommand = value;
                OnPropertyChanged("LinkViewAllActiveAlarmsCommand");
            }
        }

        public ObservableCollection<Braroren.Selneren.UI.DTOs.Event> Events
        {
            get
            {
                return _events;
            }

            set
            {
                _events = value;
                OnPropertyChanged("Events");
            }
        }

        public ObservableCollection<Braroren.Selneren.UI.DTOs.Event> ActiveAlarms
        {
            get
            {
                return _activeAlarms;
            }

            set
            {
                _activeAlarms = value;
                OnPropertyChanged("ActiveAlarms");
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
                OnPropertyChanged("LinkDeviceIdCommand");
            }
        }

        /// <summary>
        /// A single worker means at most one history read runs at a time; Awake and
        /// ReadDataCompleted check IsBusy or the restart flag before calling RunWorkerAsync.
        /// </summary>
        private readonly BackgroundWorker _readDataForEvents = new BackgroundWorker { WorkerSupportsCancellation = true };

        /// <summary>
        /// Dependencies come from the global service provider, and the worker handlers are attached
        /// once here, so repeated Awake calls reuse the same wiring.
        /// </summary>
        public HomePageMccbViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _eventConverter = new EventConvertor();

            LinkViewAllEventsCommand = new RelayCommand(x => LinkViewAllEventsClick());
            LinkViewAllActiveAlarmsCommand = new RelayCommand(x => LinkViewAllActiveAlarmsClick());
            RefreshCommand = new RelayCommand(x => RefreshClick());
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            LinkDeviceIdCommand = new RelayCommand(x => LinkDeviceIdClick());
            _readDataForEvents.DoWork += ReadData;
            _readDataForEvents.RunWorkerCompleted += ReadDataCompleted;
        }

        public override string Name
        {
            get
            {
                return "HomePageMccbViewModel";
            }
        }

        public override string Title
        {
            get
            {
                return "HomePageMccbViewModel";
            }
        }

        public void Dispose()
        {
            _readDataForEvents.Dispose();
        }

        /// <summary>
        /// The handler's stop state from an earlier OnExit is reset before any read. Home-page data
        /// and active alarms are read synchronously so that Initialize and LoadActiveAlarms see
        /// fresh product values. The slower event history is then read in the background.
        /// </summary>
        public override void Awake()
        {
            _deviceHandler.ResetStopReadingEvents();
            _deviceHandler.ReadAllDataForHomePageForMccb();
            _deviceHandler.ReadActiveAlarmsForMccb();
            Initialize();

            // A refresh pressed while a read is still running does not start a second read; the
            // running read will fill Events when it finishes. A read stopped by OnExit is started
            // again once it ends.
            if (!_readDataForEvents.IsBusy)
            {
                // Loading is flagged before the worker starts, which disables the refresh button
                // at once.
                IsLoadingEvents = true;
                _readDataForEvents.RunWorkerAsync();
            }
            else if (_isStopReadingEventsRequested)
            {
                // ReadDataCompleted sees this flag when the stopped read ends and starts a new
                // one.
                _restartReadRequested = true;
                IsLoadingEvents = true;
            }
        }

        /// <summary>
        /// Every value comes from the shared product object filled by the handler's reads in Awake.
        /// </summary>
        public override void Initialize()
        {
            var productDto = ConstantsProperties.GetProduct();

            DeviceType = productDto.DeviceType;
            // The pole count is turned into display text by ExtendedEnumConverter. A rating of 250
            // gives "<range>, <poles text>, In: 250 A".
            DeviceInfo = $"{productDto.ProductRange}, {new ExtendedEnumConverter().Convert(productDto.Poles, productDto.Poles.GetType(), null, CultureInfo.CurrentCulture)}, In: {productDto.Rating} A";

            IsProductDescriptionVisibile = false;
            // The description stays hidden for "MCCB LSnI" devices or when CustomField1 is empty.
            if (productDto.CustomField1 != string.Empty && DeviceType != "MCCB LSnI")
            {
                ProductDescription = productDto.CustomField1;
                IsProductDescriptionVisibile = true;
            }

            ReadyToProtect = productDto.LedRtpGreenStatus;
            // The total is the sum of the four trip counters; for example, 2 + 1 + 0 + 3 gives 6.
            TotalTripCounter = productDto.LtdTripCounter + productDto.StdTripCounter +
                                       productDto.InstTripCounter + productDto.GndTripCounter;

            // The operating time is divided by 3600 and truncated, not rounded, to two decimals.
            // For example, 4000 gives 1.111… and is shown as "1.11", while 9000 gives "2.5".
            // ToString uses the current culture.
            var ocrTime = Convert.ToDouble(ConstantsProperties.GetProduct().OperationgTime);
            OCRTime = Math.Round(ocrTime / 60 / 60, 2, MidpointRounding.ToZero).ToString();

            // The AX and AL counters are copied and shown only for "MCCB Energy". For other types
            // they keep any earlier values but stay hidden.
            IsAxAlCountersVisible = false;
            if (DeviceType == "MCCB Energy")
            {
                AXResettableCounter = productDto.AXResettableCounter;
                ALResettableCounter = productDto.ALResettableCounter;
                IsAxAlCountersVisible = true;
            }

            // The operation section is hidden for "MCCB LSnI". LastCommissionningInfo is
            // overwritten only by a non-null value, so otherwise an earlier value stays.
            IsOperationVisible = false;

            if (DeviceType != "MCCB LSnI")
            {
                if (productDto.LastCommissioning != null)
                {
                    LastCommissionningInfo = productDto.LastCommissioning;
                }

                IsOperationVisible = true;
            }

            // This uses the ActiveAlarms list that ReadActiveAlarmsForMccb filled during Awake.
            LoadActiveAlarms();
        }

        /// <summary>
        /// All three link handlers delegate page navigation to the main window view model.
        /// </summary>
        private void LinkDeviceIdClick()
        {
            _mainWindowViewModel.ViewInformationClick();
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
        /// Runs on the worker thread. The three history reads run in order, and after each one a
        /// stop requested by OnExit makes the method return. An early return leaves Events as it
        /// was, which is empty after a refresh. ReevaluateIsDeviceConnected is called after each
        /// completed read.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            // The event list is cleared before reading, so events from an earlier read do not
            // reach LoadEvents.
            ConstantsProperties.GetProduct().EventsFromDevice?.Clear();
            _isStopReadingEventsRequested = false;

            _deviceHandler.ReadAlarmsHistoryForMccb();

            if (_isStopReadingEventsRequested)
            {
                return;
            }

            _deviceHandler.ReevaluateIsDeviceConnected();
            _deviceHandler.ReadSettingsHistoryForMccb();

            if (_isStopReadingEventsRequested)
            {
                return;
            }

            _deviceHandler.ReevaluateIsDeviceConnected();
            _deviceHandler.ReadTripHistoryForMccb();

            if (_isStopReadingEventsRequested)
            {
                return;
            }

            _deviceHandler.ReevaluateIsDeviceConnected();
            // Events and IsLoadingEvents are bound, so they are set on the UI thread. When a stop
            // returns early, IsLoadingEvents is left to OnExit to clear.
            Application.Current.Dispatcher.Invoke(() => { LoadEvents(); IsLoadingEvents = false; });
        }

        /// <summary>
        /// IsBusy is already false when this handler runs, so a pending restart can call
        /// RunWorkerAsync again.
        /// </summary>
        private void ReadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_restartReadRequested)
            {
                _restartReadRequested = false;
                IsLoadingEvents = true;
                _readDataForEvents.RunWorkerAsync();
                return;
            }

            // An exception in ReadData skips the dispatcher call that clears loading, so it is
            // cleared here instead.
            if (e.Error != null)
            {
                IsLoadingEvents = false;
            }
        }

        /// <summary>
        /// Orders the events newest first by Timestamp and keeps at most five.
        /// </summary>
        public void LoadEvents()
        {
            var eventsDataList = LoadEventsData();

            Events = new ObservableCollection<Braroren.Selneren.UI.DTOs.Event>(
                eventsDataList.OrderByDescending(e => e.Timestamp).Take(5));
        }

        /// <summary>
        /// Only alarms with IsActive set count. The subtitle and link use the full count, while at
        /// most five alarms are listed. For example, 7 active alarms give "7 " followed by the
        /// "Alarms" resource text, a visible link and five rows. With 0 alarms the link is hidden
        /// and the no-alarms text shows.
        /// </summary>
        public void LoadActiveAlarms()
        {
            var activeAlarms = ConstantsProperties.GetProduct().ActiveAlarms.Where(a => a.IsActive)?.ToList();
            var activeAlarmsList = activeAlarms != null
                ? _eventConverter.ConvertLibraryEventToUiEvent(activeAlarms)
                : new List<Braroren.Selneren.UI.DTOs.Event>();
            int activeAlarmsCount = activeAlarmsList.Count;

            IsActiveAlarmsLinkVisible = activeAlarmsCount != 0;
            ActiveAlarmsSubtitle = $"{activeAlarmsCount} {Application.Current.FindResource("Alarms")}";
            var activeAlarmsFive = activeAlarmsList.Take(5).ToList();

            ActiveAlarms = new ObservableCollection<Braroren.Selneren.UI.DTOs.Event>(activeAlarmsFive);
        }

        /// <summary>
        /// Converts the MCCB events read from the device into UI events, newest first, keeping at
        /// most five. When the list is null, the result is an empty list.
        /// </summary>
        private List<Braroren.Selneren.UI.DTOs.Event> LoadEventsData()
        {
            return ConstantsProperties.GetProduct().EventsFromDevice != null ?
                _eventConverter.ConvertMccbEventToUiEvent(ConstantsProperties.GetProduct().EventsFromDevice).OrderByDescending(x => x.Timestamp).Take(5).ToList()
                : new List<Braroren.Selneren.UI.DTOs.Event>();
        }

        /// <summary>
        /// Events is emptied first so old rows disappear while Awake rereads everything and
        /// restarts or schedules the history read.
        /// </summary>
        private void RefreshClick()
        {
            Events = new ObservableCollection<Braroren.Selneren.UI.DTOs.Event>();
            Awake();
        }

        /// <summary>
        /// Acts only while a history read is running. It asks the handler to stop, sets the flag
        /// that makes ReadData return at its next check, drops any pending restart and clears the
        /// loading state. ReadData does not clear that state on an early return.
        /// </summary>
        public override void OnExit()
        {
            if (_readDataForEvents.IsBusy)
            {
                _deviceHandler.StopReadingEvents();
                _isStopReadingEventsRequested = true;
                _restartReadRequested = false;
                IsLoadingEvents = false;
            }
        }

        public override void ReloadData()
        {
        }

        /// <summary>
        /// HomePageViewModel calls this after a connection change; this page keeps its current
        /// values.
        /// </summary>
        public override void ResetValues()
        {
        }
    }
}
