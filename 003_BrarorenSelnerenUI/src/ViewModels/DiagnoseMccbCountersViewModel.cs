/*
 * Shows the device's trip and alarm counters and its operating time. Awake resets the event list
 * and filters, records whether the device is connected and starts a background worker.
 * RefreshPageCommand starts the same worker when it is idle. On the worker thread, ReadData asks
 * the device handler to read the counters page. LoadData then copies the counters from the shared
 * product object into bindable properties, sums each section and converts the operating time to
 * hours. The alarm and on/off sections stay hidden unless the product's device type is exactly
 * "MCCB Energy".
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.UI.DTOs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public partial class DiagnoseMccbCountersViewModel : DiagnoseBaseViewModel, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Backing list for Events. Awake replaces it with a new empty collection.
        /// </summary>
        private ObservableCollection<Event> _eventsList;
        /// <summary>
        /// Holds the "DateFilter" message written by IsDateValid and read by the indexer for the
        /// two date property names.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Runs ReadData off the UI thread. An IsBusy check comes before every RunWorkerAsync call
        /// in this class, because starting a busy worker throws.
        /// </summary>
        private readonly BackgroundWorker _readData = new BackgroundWorker() { WorkerSupportsCancellation = true };
        /// <summary>
        /// OnExit sets this flag and Awake clears it. It is volatile because LoadActiveEvents reads
        /// it on the worker thread.
        /// </summary>
        private volatile bool _isCancelRequested;

        private string _keywordFilter;
        /// <summary>
        /// Operating time converted to hours and formatted as text by LoadData.
        /// </summary>
        private string _ocrTime;
        /// <summary>
        /// The trip counters are copied from the product on every LoadData run, whatever the device
        /// type.
        /// </summary>
        private int _ltdTripCounter;
        private int _stdTripCounter;
        private int _instTripCounter;
        private int _testTripCounter;
        private int _gndTripCounter;
        /// <summary>
        /// The two Ax counters and all alarm counters below are copied only on the "MCCB Energy"
        /// branch of LoadData. Otherwise they keep whatever value they last had.
        /// </summary>
        private int _axAbsoluteCounter;
        private int _axResettableCounter;
        private int _preTripAlarmCounter;
        private int _optionalAlarmCounter;
        private int _customAlarm1Counter;
        private int _customAlarm2Counter;
        private int _customAlarm3Counter;
        private int _customAlarm4Counter;
        private int _customAlarm5Counter;
        private int _customAlarm6Counter;
        private int _customAlarm7Counter;
        private int _customAlarm8Counter;
        private int _customAlarm9Counter;
        private int _customAlarm10Counter;
        private int _customAlarm11Counter;
        private int _customAlarm12Counter;
        /// <summary>
        /// Sum of the five trip counters. Only LoadData updates it.
        /// </summary>
        private int _sumCountersTripSection;
        /// <summary>
        /// Sum of the pre-trip, optional and twelve custom alarm counters. The two Ax counters are
        /// not included.
        /// </summary>
        private int _sumCountersAlarmSection;
        /// <summary>
        /// Both section flags are reset to false at the start of every LoadData run.
        /// </summary>
        private bool _isOnOffSectionVisibile;
        private bool _isAlarmSectionVisible;
        private ICommand _clearFiltersCommand;
        private ICollectionView _collectionView;
        /// <summary>
        /// Named predicates that FilterEvents combines with AND. A name can appear only once, so
        /// adding under an existing name replaces the old predicate.
        /// </summary>
        private readonly Dictionary<string, Predicate<Event>> filters = new Dictionary<string, Predicate<Event>>();
        private readonly IDeviceHandler _deviceHandler;
        private bool _isDeviceConnected;
        private bool _isLoading;
        private ICommand _refreshPageCommand;
        /// <summary>
        /// Every counter setter below raises its change notification on each set, even when the
        /// value is unchanged. LoadData assigns them from the worker thread.
        /// </summary>
        public string OCRTime
        {
            get { return _ocrTime; }
            set
            {
                _ocrTime = value;
                OnPropertyChanged(nameof(OCRTime));
            }
        }
        public int LtdTripCounter
        {
            get { return _ltdTripCounter; }
            set
            {
                _ltdTripCounter = value;
                OnPropertyChanged(nameof(LtdTripCounter));
            }
        }
        public int StdTripCounter
        {
            get { return _stdTripCounter; }
            set
            {
                _stdTripCounter = value;
                OnPropertyChanged(nameof(StdTripCounter));
            }
        }
        public int InstTripCounter
        {
            get { return _instTripCounter; }
            set
            {
                _instTripCounter = value;
                OnPropertyChanged(nameof(InstTripCounter));
            }
        }
        public int TestTripCounter
        {
            get { return _testTripCounter; }
            set
            {
                _testTripCounter = value;
                OnPropertyChanged(nameof(TestTripCounter));
            }
        }
        public int GndTripCounter
        {
            get { return _gndTripCounter; }
            set
            {
                _gndTripCounter = value;
                OnPropertyChanged(nameof(GndTripCounter));
            }
        }
        public int AxAbsoluteCounter
        {
            get { return _axAbsoluteCounter; }
            set
            {
                _axAbsoluteCounter = value;
                OnPropertyChanged(nameof(AxAbsoluteCounter));
            }
        }
        public int AxResettableCounter
        {
            get { return _axResettableCounter; }
            set
            {
                _axResettableCounter = value;
                OnPropertyChanged(nameof(AxResettableCounter));
            }
        }
        public int PreTripAlarmCounter
        {
            get { return _preTripAlarmCounter; }
            set
            {
                _preTripAlarmCounter = value;
                OnPropertyChanged(nameof(PreTripAlarmCounter));
            }
        }
        public int OptionalAlarmCounter
        {
            get { return _optionalAlarmCounter; }
            set
            {
                _optionalAlarmCounter = value;
                OnPropertyChanged(nameof(OptionalAlarmCounter));
            }
        }
        /// <summary>
        /// Custom alarm counters 1 to 12 are assigned together on the device-type branch, and their
        /// sum goes into SumCountersAlarmSection.
        /// </summary>
        public int CustomAlarm1Counter
        {
            get { return _customAlarm1Counter; }
            set
            {
                _customAlarm1Counter = value;
                OnPropertyChanged(nameof(CustomAlarm1Counter));
            }
        }
        public int CustomAlarm2Counter
        {
            get { return _customAlarm2Counter; }
            set
            {
                _customAlarm2Counter = value;
                OnPropertyChanged(nameof(CustomAlarm2Counter));
            }
        }
        public int CustomAlarm3Counter
        {
            get { return _customAlarm3Counter; }
            set
            {
                _customAlarm3Counter = value;
                OnPropertyChanged(nameof(CustomAlarm3Counter));
            }
        }
        public int CustomAlarm4Counter
        {
            get { return _customAlarm4Counter; }
            set
            {
                _customAlarm4Counter = value;
                OnPropertyChanged(nameof(CustomAlarm4Counter));
            }
        }
        public int CustomAlarm5Counter
        {
            get { return _customAlarm5Counter; }
            set
            {
                _customAlarm5Counter = value;
                OnPropertyChanged(nameof(CustomAlarm5Counter));
            }
        }
        public int CustomAlarm6Counter
        {
            get { return _customAlarm6Counter; }
            set
            {
                _customAlarm6Counter = value;
                OnPropertyChanged(nameof(CustomAlarm6Counter));
            }
        }
        public int CustomAlarm7Counter
        {
            get { return _customAlarm7Counter; }
            set
            {
                _customAlarm7Counter = value;
                OnPropertyChanged(nameof(CustomAlarm7Counter));
            }
        }
        public int CustomAlarm8Counter
        {
            get { return _customAlarm8Counter; }
            set
            {
                _customAlarm8Counter = value;
                OnPropertyChanged(nameof(CustomAlarm8Counter));
            }
        }
        public int CustomAlarm9Counter
        {
            get { return _customAlarm9Counter; }
            set
            {
                _customAlarm9Counter = value;
                OnPropertyChanged(nameof(CustomAlarm9Counter));
            }
        }
        public int CustomAlarm10Counter
        {
            get { return _customAlarm10Counter; }
            set
            {
                _customAlarm10Counter = value;
                OnPropertyChanged(nameof(CustomAlarm10Counter));
            }
        }
        public int CustomAlarm11Counter
        {
            get { return _customAlarm11Counter; }
            set
            {
                _customAlarm11Counter = value;
                OnPropertyChanged(nameof(CustomAlarm11Counter));
            }
        }
        public int CustomAlarm12Counter
        {
            get { return _customAlarm12Counter; }
            set
            {
                _customAlarm12Counter = value;
                OnPropertyChanged(nameof(CustomAlarm12Counter));
            }
        }
        /// <summary>
        /// Setting a single counter does not update this total. Only LoadData recomputes it from
        /// the counter properties.
        /// </summary>
        public int SumCountersTripSection
        {
            get { return _sumCountersTripSection; }
            set
            {
                _sumCountersTripSection = value;
                OnPropertyChanged(nameof(SumCountersTripSection));
            }
        }
        public int SumCountersAlarmSection
        {
            get { return _sumCountersAlarmSection; }
            set
            {
                _sumCountersAlarmSection = value;
                OnPropertyChanged(nameof(SumCountersAlarmSection));
            }
        }
        /// <summary>
        /// LoadData sets both flags to false and then sets both to true when the device type
        /// matches, so the two sections always show or hide together.
        /// </summary>
        public bool IsOnOffSectionVisible
        {
            get { return _isOnOffSectionVisibile; }
            set
            {
                _isOnOffSectionVisibile = value;
                OnPropertyChanged(nameof(IsOnOffSectionVisible));
            }
        }
        public bool IsAlarmSectionVisible
        {
            get { return _isAlarmSectionVisible; }
            set
            {
                _isAlarmSectionVisible = value;
                OnPropertyChanged(nameof(IsAlarmSectionVisible));
            }
        }
        public ICollectionView CollectionView
        {
            get { return _collectionView; }
            set
            {
                _collectionView = value;
                OnPropertyChanged(nameof(CollectionView));
            }
        }
       
        /// <summary>
        /// Has no backing field, so the IsDeviceConnected setter raises its change notification.
        /// </summary>
        public bool IsDeviceNotConnected => !IsDeviceConnected;

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Notifications fire only when the value actually changes, so repeated calls from
                // Awake with the same state stay silent.
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                    OnPropertyChanged(nameof(IsDeviceNotConnected));
                }
            }
        }

        /// <summary>
        /// True once the keyword is non-empty. KeywordFilter's setter and ClearFilters raise its
        /// change notification.
        /// </summary>
        public bool IsClearFilterEnabled => !string.IsNullOrEmpty(KeywordFilter);

        public DiagnoseMccbCountersViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;

            RefreshPageCommand = new RelayCommand(o =>
            {
                RefreshPage();
            });
            // The handlers are attached once here, and the same worker is reused for every Awake
            // and refresh.
            _readData.DoWork += ReadData;
            _readData.RunWorkerCompleted += ReadDataCompleted;
        }

        public void Dispose()
        {
            _readData.Dispose();
        }

        /// <summary>
        /// Ignores the request while a read is running, so repeated clicks do not make
        /// RunWorkerAsync throw.
        /// </summary>
        private void RefreshPage()
        {
            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread. The product's EventsFromDevice is reset before the cancel
        /// check, so it is emptied even when the page has been left.
        /// </summary>
        private void LoadActiveEvents()
        {
            //Reset the event list
            ConstantsProperties.GetProduct().EventsFromDevice = new List<Common.DTOs.Data.LibraryEvent>();

            if (_isCancelRequested)
            {
                return;
            }
            
            // Read the counters from device
            _deviceHandler.ReadAllCountersPageForMccb();
            // LoadData reads counters and operating time from the product, so it comes after the
            // device read.
            LoadData();
        }

        private bool FilterEvents(object obj)
        {
            // The cast assumes the view holds Event items. Aggregate starts from true, so an empty
            // filter set lets every item through, and && stops calling predicates once one fails.
            Event eventItem = (Event)obj;
            return filters.Values.Aggregate(true, (prevValue, predicate) => prevValue && predicate(eventItem));
        }

        public ICommand ClearFiltersCommand
        {
            get
            {
                return _clearFiltersCommand;
            }
            set
            {
                _clearFiltersCommand = value;
                OnPropertyChanged("ClearFiltersCommand");
            }
        }

        public ICommand RefreshPageCommand
        {
            get
            {
                return _refreshPageCommand;
            }
            set
            {
                _refreshPageCommand = value;
                OnPropertyChanged("RefreshPageCommand");
            }
        }
        #region Implementation of DiagnoseBaseViewModel
        /// <summary>
        /// How the page will be recognized on other classes.
        /// </summary>
        public override string Name => nameof(DiagnoseMccbCountersViewModel);
        /// <summary>
        /// How the tab will be called on the application.
        /// </summary>
        public override string Title => nameof(DiagnoseMccbCountersViewModel);

        /// <summary>
        /// The list with events.
        /// </summary>
        public ObservableCollection<Event> Events
        {
            get { return _eventsList; }
            set
            {
                if (_eventsList == value)
                {
                    return;
                }

                _eventsList = value;

                OnPropertyChanged(nameof(Events));
            }
        }

        /// <summary>
        /// Keyword used to filter the event list by description.
        /// </summary>
        public string KeywordFilter
        {
            get => _keywordFilter;

            set

            {
                _keywordFilter = value;
                OnPropertyChanged(nameof(KeywordFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));

                // Every set, including a set to empty, reinstalls the "Keyword" predicate through
                // AddFilterAndRefresh. An empty keyword therefore still hides events whose
                // Description is null.
                FilterKeyword(_keywordFilter);
            }
        }
        #endregion
        /// <summary>
        /// Removes any earlier date error first, so a valid pair clears a stale message. An error
        /// is stored, and false returned, only when both dates are given and From is later than To.
        /// </summary>
        private bool IsDateValid(DateTime? dateFrom, DateTime? dateTo)
        {
            if (_errors.ContainsKey("DateFilter"))
            {
                _errors.Remove("DateFilter");
            }

            if (dateFrom != null && dateTo != null && dateFrom > dateTo)
            {
                _errors["DateFilter"] = Application.Current.FindResource("DateFilterError").ToString();
                return false;
            }

            return true;
        }

        #region Filter Moethods

        private void FilterKeyword(string keyword)
        {
            // The lambda captures this call's keyword, so the filter keeps that value until it is
            // replaced.
            AddFilterAndRefresh("Keyword",
                eventItem => eventItem.Description != null && eventItem.Description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        public void RemoveFilter(string filterName)
        {
            // The dictionary change runs on the UI thread. The view is refreshed only when Remove
            // found a filter with that name.
            Application.Current.Dispatcher.Invoke(() => { if (filters.Remove(filterName)) { CollectionView.Refresh(); } });
        }

        /// <summary>
        /// Empties the keyword and drops every predicate, so the list shows all events again.
        /// </summary>
        private void ClearFilters()
        {
            // Writes the backing field instead of the property, so FilterKeyword is not called and
            // no "Keyword" predicate is added back. The null-conditional refresh skips the view
            // when none has been assigned.
            _keywordFilter = string.Empty;
            OnPropertyChanged(nameof(KeywordFilter));
            OnPropertyChanged(nameof(IsClearFilterEnabled));
            filters.Clear();
            CollectionView?.Refresh();
        }
        #endregion

        private void AddFilterAndRefresh(string name, Predicate<Event> predicate)
        {
            // The dictionary change and the refresh both run on the UI thread through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Removing first and then adding replaces the predicate. Dictionary.Add alone
                // would throw on a duplicate key.
                if (filters.ContainsKey(name))
                {
                    filters.Remove(name);
                }

                filters.Add(name, predicate);
                CollectionView.Refresh();
            });
        }

        #region Interface Implementation

        /// <summary>
        /// No object-level IDataErrorInfo error is reported. Errors come only through the indexer.
        /// </summary>
        public string Error => null;

        public string this[string propertyName]
        {
            get
            {
                // Both date inputs return the same shared message, so one From/To conflict marks
                // both fields.
                if (propertyName == "DateFromFilter" || propertyName == "DateToFilter")
                {
                    if (!_errors.ContainsKey("DateFilter"))
                    {
                        return null;
                    }

                    return _errors["DateFilter"];
                }

                return null;
            }
        }
        #endregion
        public override void Awake()
        {
            _isCancelRequested = false;
            // A fresh empty collection replaces the previous one, and the setter raises Events
            // only because the reference changes.
            Events = new ObservableCollection<Event>();

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Runs on the UI thread. CollectionView is not assigned in this method, so
                // ClearFilters refreshes only a view assigned earlier, if any.
                ClearFilters();
            });

            // The connection state is stored before the worker starts, because ReadData loads
            // nothing when IsDeviceConnected is false.
            var isConnected = _deviceHandler.IsConnected();
            IsDeviceConnected = isConnected;
            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// When the device is disconnected, no counters are read and the properties keep their last
        /// values. ReadDataCompleted still clears IsLoading.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            if (IsDeviceConnected)
            {
                LoadActiveEvents();
                IsLoading = false;
            }
        }

        /// <summary>
        /// An exception thrown in ReadData, such as one from the device read, arrives here as
        /// e.Error and its message is shown in a message box.
        /// </summary>
        private void ReadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsLoading = false;
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
        }

        public override void Initialize()
        {
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public void LoadData()
        {
            // The product is fetched once here for the counter reads. The device-type check below
            // fetches it again with its own GetProduct call.
            var productDto = ConstantsProperties.GetProduct();

            double OCRTime_tmp = Convert.ToDouble(productDto.OperationgTime);
            // Divides by 60 twice and keeps two decimals, rounding toward zero. Example: a value
            // of 7300 gives 7300/60/60 = 2.0277…, which becomes 2.02. ToString uses the current
            // culture, so the decimal separator can be a comma.
            OCRTime = Math.Round(OCRTime_tmp / 60 / 60, 2, MidpointRounding.ToZero).ToString();
            LtdTripCounter = productDto.LtdTripCounter;
            StdTripCounter = productDto.StdTripCounter;
            InstTripCounter = productDto.InstTripCounter;
            TestTripCounter = productDto.TestTripCounter;
            GndTripCounter = productDto.GndTripCounter;

            // Adds up the five trip counters. Example: Ltd 3, Std 1, Inst 0, Test 2, Gnd 1 gives
            // 7.
            SumCountersTripSection = (LtdTripCounter + StdTripCounter + InstTripCounter + TestTripCounter + GndTripCounter);

            // Both sections are hidden first, so a device that does not match the type check below
            // ends up with them hidden, even after an earlier load showed them.
            IsOnOffSectionVisible = false;
            IsAlarmSectionVisible = false;
           
            // An exact, case-sensitive string comparison. Any other device type skips the alarm
            // counters and leaves both sections hidden.
            if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
            {
                AxAbsoluteCounter = productDto.AxAbsoluteCounter;
                AxResettableCounter = productDto.AxResettableCounter;
                PreTripAlarmCounter = productDto.PreTripAlarmCounter;
                OptionalAlarmCounter = productDto.OptionalAlarmCounter;
                CustomAlarm1Counter = productDto.CustomAlarm1Counter;
                CustomAlarm2Counter = productDto.CustomAlarm2Counter;
                CustomAlarm3Counter = productDto.CustomAlarm3Counter;
                CustomAlarm4Counter = productDto.CustomAlarm4Counter;
                CustomAlarm5Counter = productDto.CustomAlarm5Counter;
                CustomAlarm6Counter = productDto.CustomAlarm6Counter;
                CustomAlarm7Counter = productDto.CustomAlarm7Counter;
                CustomAlarm8Counter = productDto.CustomAlarm8Counter;
                CustomAlarm9Counter = productDto.CustomAlarm9Counter;
                CustomAlarm10Counter = productDto.CustomAlarm10Counter;
                CustomAlarm11Counter = productDto.CustomAlarm11Counter;
                CustomAlarm12Counter = productDto.CustomAlarm12Counter;

                // Adds 14 counters. Example: pre-trip 2, optional 1 and custom 1 equal to 4 with
                // the other customs at 0 gives 7. AxAbsoluteCounter and AxResettableCounter are
                // not counted.
                SumCountersAlarmSection = (PreTripAlarmCounter + OptionalAlarmCounter + CustomAlarm1Counter + CustomAlarm2Counter + CustomAlarm3Counter + CustomAlarm4Counter + CustomAlarm5Counter + CustomAlarm6Counter + CustomAlarm7Counter + CustomAlarm8Counter + CustomAlarm9Counter + CustomAlarm10Counter + CustomAlarm11Counter + CustomAlarm12Counter);

                IsOnOffSectionVisible = true;
                IsAlarmSectionVisible = true;
            }

        }

        /// <summary>
        /// Here we can put the code that we want to fire when the page is closed from the application.
        /// </summary>
        public override void OnExit()
        {
            // CancelAsync only sets the worker's CancellationPending. The load itself stops at the
            // _isCancelRequested check in LoadActiveEvents, before the device read.
            _isCancelRequested = true;
            IsLoading = false;
            _readData.CancelAsync();
        }
        public override void ReloadData()
        {
        }

        /// <summary>
        /// Loads just the local variables (not the tab visual part) and aplies any logic that should be unloaded from memory when leaving the page.
        /// </summary>
        public override void ResetValues()
        {
        }

        /// <summary>
        /// Lets callers check whether the counter read is still running.
        /// </summary>
        public override bool IsBusyLoadingData() => _readData?.IsBusy ?? false;
    }
}
