/*
 * Shows device event history as a filterable list and reloads it on a background worker. Awake
 * builds a fresh Events collection and a filtered view over it, then starts the worker. The worker
 * asks the device handler for alarm, setting and trip history in turn, and after each read
 * LoadData rebuilds Events from the product's EventsFromDevice. Each filter property stores a
 * named predicate in one shared dictionary, and the view shows only events that pass every stored
 * predicate; alarm and trip filters take effect only when the product's DeviceType is "MCCB
 * Energy". OnExit raises a volatile cancel flag that the worker checks between reads, and erasing
 * history opens a popup that calls RefreshData when it ends.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.DTOs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using IServiceProvider = System.IServiceProvider;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.Constants;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DiagnoseMccbHistoryViewModel : DiagnoseBaseViewModel, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Holds validation messages keyed by rule name; only "DateFilter" is written, by
        /// IsDateValid, and the indexer returns it for both date properties.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Runs ReadData off the UI thread; it is started only when not busy, so at most one load
        /// runs at a time for this instance.
        /// </summary>
        private readonly BackgroundWorker _readData = new BackgroundWorker() { WorkerSupportsCancellation = true };
        private ObservableCollection<Event> _eventsList;
        /// <summary>
        /// Event types whose checkbox is on; the "EventType" predicate reads this list at each view
        /// refresh, so later changes to it affect the next refresh.
        /// </summary>
        private readonly List<EventType> _selectedEventTypesFilter = new List<EventType>();
        /// <summary>
        /// Named predicates ("EventType", "Keyword", "Period") that FilterEvents combines with AND;
        /// adding an existing name replaces its predicate. The dictionary outlives Awake, so
        /// filters set earlier still apply to the next load.
        /// </summary>
        private readonly Dictionary<string, Predicate<Event>> filters = new Dictionary<string, Predicate<Event>>();
        /// <summary>
        /// Written on the UI thread by OnExit and read by the worker between device reads, hence
        /// volatile so the worker sees the change.
        /// </summary>
        private volatile bool _isCancelRequested;
        private string _keywordFilter;
        private DateTime? _dateFromFilter;
        private DateTime? _dateToFilter;
        private bool _alarmsFilter;
        private bool _tripsFilter;
        private bool _settingsFilter;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private ICommand _clearFiltersCommand;
        private ICommand _eraseHistoryCommand;
        private ICollectionView _collectionView;
        private readonly EventConvertor _eventConverter;
        private readonly IDeviceHandler _deviceHandler;
        private bool _isDeviceConnected;
        /// <summary>
        /// Starts true and is false while LoadEventsByCategory is in progress; OnExit uses it to
        /// decide whether to ask the device handler to stop.
        /// </summary>
        bool isLoadingFinished;
        private bool _isLoading;
        private bool _isAlarmsFilterVisible;
        private bool _isTripFilterVisible;

        public ICommand ClearFiltersCommand
        {
            get => _clearFiltersCommand;
            set
            {
                _clearFiltersCommand = value;
                OnPropertyChanged("ClearFiltersCommand");
            }
        }

        public ICommand EraseHistoryCommand
        {
            get => _eraseHistoryCommand;
            set
            {
                _eraseHistoryCommand = value;
                OnPropertyChanged("EraseHistoryCommand");
            }
        }

        public bool AlarmFilter
        {
            get => _alarmsFilter;
            // The checkbox state is stored and announced for every product, but the type filter
            // changes only for "MCCB Energy", the same condition under which SetFiltersVisibility
            // shows this checkbox.
            set
            {
                _alarmsFilter = value;
                OnPropertyChanged("AlarmFilter");
                OnPropertyChanged("IsClearFilterEnabled");
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
                {
                    FilterType(_alarmsFilter, EventType.Alarm);
                }
            }
        }

        public DateTime? DateFromFilter
        {
            get { return _dateFromFilter; }
            set
            {
                _dateFromFilter = value;
                OnPropertyChanged("DateFromFilter");
                // Only a valid pair re-announces DateToFilter, so an error shown on it for the
                // earlier invalid pair is re-read and cleared; an invalid pair leaves the period
                // filter as it was.
                if (IsDateValid(value, DateToFilter))
                {
                    OnPropertyChanged("IsClearFilterEnabled");
                    OnPropertyChanged("DateToFilter");
                    FilterDate();
                }
            }
        }

        public DateTime? DateToFilter
        {
            get { return _dateToFilter; }
            set
            {
                _dateToFilter = value;
                OnPropertyChanged("DateToFilter");
                if (IsDateValid(DateFromFilter, value))
                {
                    OnPropertyChanged("IsClearFilterEnabled");
                    OnPropertyChanged("DateFromFilter");
                    FilterDate();
                }
            }
        }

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
                OnPropertyChanged("Events");
            }
        }

        public string Error { get => null; }

        public bool IsAlarmsFilterVisible
        {
            get
            {
                return _isAlarmsFilterVisible;
            }
            set
            {
                _isAlarmsFilterVisible = value;
                OnPropertyChanged("IsAlarmsFilterVisible");
            }
        }

        public bool IsClearFilterEnabled
        {
            // True while any filter input holds a value, with an empty keyword counting as none;
            // it has no field, so each input's setter announces it.
            get
            {
                return !string.IsNullOrEmpty(KeywordFilter) ||
                       DateFromFilter.HasValue ||
                       DateToFilter.HasValue ||
                       AlarmFilter ||
                       TripsFilter ||
                       SettingsFilter;
            }
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged("IsDeviceConnected");
                    OnPropertyChanged("IsDeviceNotConnected");
                }
            }
        }

        public bool IsDeviceNotConnected
        {
            get => !IsDeviceConnected;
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

        public bool IsLoadingFinished
        {
            get => isLoadingFinished;
            set
            {
                isLoadingFinished = value;
                OnPropertyChanged("IsLoadingFinished");
            }
        }

        public bool IsTripsFilterVisible
        {
            get
            {
                return _isTripFilterVisible;
            }
            set
            {
                _isTripFilterVisible = value;
                OnPropertyChanged("IsTripsFilterVisible");
            }
        }

        public string KeywordFilter
        {
            get { return _keywordFilter; }
            set
            {
                _keywordFilter = value;
                OnPropertyChanged("KeywordFilter");
                // The keyword predicate is installed even for an empty string, which then keeps
                // every event with a non-null Description, since any string contains the empty
                // string.
                FilterKeyword(_keywordFilter);
                OnPropertyChanged("IsClearFilterEnabled");
            }
        }

        public override string Name => "DiagnoseMccbHistoryViewModel";

        public ICollectionView CollectionView
        {
            get => _collectionView;
            set
            {
                _collectionView = value;
                OnPropertyChanged("CollectionView");
            }
        }

        public bool SettingsFilter
        {
            get { return _settingsFilter; }
            set
            {
                _settingsFilter = value;
                OnPropertyChanged("SettingsFilter");
                OnPropertyChanged("IsClearFilterEnabled");
                FilterType(_settingsFilter, EventType.Setting);
            }
        }

        public bool TripsFilter
        {
            get => _tripsFilter;
            set
            {
                _tripsFilter = value;
                OnPropertyChanged("TripsFilter");
                OnPropertyChanged("IsClearFilterEnabled");
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
                {
                    FilterType(_tripsFilter, EventType.Trip);
                }
            }
        }

        public override string Title => "DiagnoseMccbHistoryViewModel";

        /// <summary>
        /// MainWindowViewModel comes from the static service provider, not the constructor.
        /// IsLoadingFinished starts true so that an OnExit before any load does not ask the device
        /// to stop.
        /// </summary>
        public DiagnoseMccbHistoryViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;
            IServiceProvider serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _eventConverter = new EventConvertor();
            ClearFiltersCommand = new RelayCommand(o => { ClearFilters(); }, null);
            EraseHistoryCommand = new RelayCommand(o => { EraseHistory(); }, null);
            _readData.DoWork += ReadData;
            _readData.RunWorkerCompleted += ReadDataCompleted;
            IsLoadingFinished = true;
        }

        public void Dispose()
        {
            _readData.Dispose();
        }

        /// <summary>
        /// Opens the erase popup through the main window and gives it RefreshData to call when
        /// erasing ends. It sets every listed category option of the popup to hidden before making
        /// the popup visible.
        /// </summary>
        private void EraseHistory()
        {
            EraseEventsHistoryViewModel eraseEventHistoryViewModel = (EraseEventsHistoryViewModel)_mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true, false);
            eraseEventHistoryViewModel.SetEraseFinishedAction(RefreshData);
            eraseEventHistoryViewModel.IsErrorsVisible = false;
            eraseEventHistoryViewModel.IsTripsVisible = false;
            eraseEventHistoryViewModel.IsCustomAlarmOptionVisible = false;
            eraseEventHistoryViewModel.IsDiagnosticsVisible = false;
            eraseEventHistoryViewModel.IsOperationsVisible = false;
            eraseEventHistoryViewModel.IsSettingsVisible = false;
            eraseEventHistoryViewModel.IsProductTestsVisible = false;
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Restarts the load only when the worker is idle; a call during a running load is dropped,
        /// not queued.
        /// </summary>
        private void RefreshData()
        {
            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread. EventsFromDevice is reset once here, not between reads, so
        /// each LoadData converts whatever the product holds after that read.
        /// </summary>
        private void LoadEventsByCategory()
        {
            IsLoadingFinished = false;
            ConstantsProperties.GetProduct().EventsFromDevice = new List<Common.DTOs.Data.LibraryEvent>();

            // Cancellation is checked only between reads; an early return leaves IsLoadingFinished
            // false. A read already running is left to the device handler, which OnExit notifies
            // through LoadingEventsStopRequested.
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadAlarmsHistoryForMccb();
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadSettingsHistoryForMccb();
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadTripHistoryForMccb();
            LoadData();

            IsLoadingFinished = true;
        }

        /// <summary>
        /// Aggregate starts from true, so with no stored filters every event is shown; &amp;&amp;
        /// skips calling the remaining predicates for an item once one fails.
        /// </summary>
        private bool FilterEvents(object obj)
        {
            Event item = (Event)obj;

            // use Linq to aggregate over collection of predicates (filters)
            return filters.Values.Aggregate(true, (prevValue, predicate) => prevValue && predicate(item));
        }

        /// <summary>
        /// The previous date error is removed first, so the stored error reflects only the latest
        /// pair; a range with either end missing is valid.
        /// </summary>
        private bool IsDateValid(DateTime? dateFrom, DateTime? dateTo)
        {
            if (_errors.ContainsKey("DateFilter"))
            {
                _errors.Remove("DateFilter");
            }

            if (dateFrom.HasValue && dateTo.HasValue)
            {
                if (dateFrom > dateTo)
                {
                    _errors["DateFilter"] = Application.Current.FindResource("DateFilterError").ToString();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checking adds the type and unchecking removes one occurrence of it; the type predicate
        /// is then reinstalled or dropped.
        /// </summary>
        private void FilterType(bool isChecked, EventType eventType)
        {
            if (isChecked)
            {
                _selectedEventTypesFilter.Add(eventType);
            }
            else
            {
                _selectedEventTypesFilter.Remove(eventType);
            }

            RefreshEventTypeFilter();
        }

        private void RefreshEventTypeFilter()
        {
            // An empty selection removes the filter rather than installing a predicate that would
            // hide every event.
            if (!_selectedEventTypesFilter.Any())
            {
                RemoveFilter("EventType");
            }
            else
            {
                AddFilterAndRefresh("EventType", eventItem => _selectedEventTypesFilter.Contains(eventItem.Type));
            }
        }

        private void FilterKeyword(string keyword)
        {
            AddFilterAndRefresh("Keyword", eventItem => eventItem.Description != null && eventItem.Description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// With both ends set, only the calendar date of UserDate is compared, so any time on the
        /// To day passes. With only From set, the full UserDate is compared against From; with
        /// neither set, the period filter is removed.
        /// </summary>
        private void FilterDate()
        {
            if (DateFromFilter != null && DateToFilter != null)
            {
                AddFilterAndRefresh("Period", eventItem => eventItem.UserDate.Date >= DateFromFilter && eventItem.UserDate.Date <= DateToFilter);
            }
            else if (DateFromFilter != null && DateToFilter == null)
            {
                AddFilterAndRefresh("Period", eventItem => eventItem.UserDate >= DateFromFilter);
            }
            else if (DateFromFilter == null && DateToFilter != null)
            {
                AddFilterAndRefresh("Period", eventItem => eventItem.UserDate.Date <= DateToFilter);
            }
            else
            {
                RemoveFilter("Period");
            }
        }

        /// <summary>
        /// Runs on the dispatcher because the view reads the filters dictionary during Refresh and
        /// belongs to the UI thread; Refresh happens only if a filter of that name was present.
        /// </summary>
        public void RemoveFilter(string filterName)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (filters.Remove(filterName))
                {
                    CollectionView.Refresh();
                }
            });
        }

        /// <summary>
        /// Each date is set to Now and then null. The null assignment always passes IsDateValid, so
        /// it clears any stored date error and removes the period filter. Alarm and trip are reset
        /// only for "MCCB Energy", matching their setters.
        /// </summary>
        private void ClearFilters()
        {
            KeywordFilter = string.Empty;
            DateFromFilter = DateTime.Now;
            DateFromFilter = null;
            DateToFilter = DateTime.Now;
            DateToFilter = null;
            if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
            {
                AlarmFilter = false;
                TripsFilter = false;
            }
            SettingsFilter = false;
            // Setting KeywordFilter to empty above installs a keyword predicate, so clearing the
            // dictionary here is what leaves no predicates at all.
            filters.Clear();
            OnPropertyChanged("IsClearFilterEnabled");
            CollectionView.Refresh();
        }

        /// <summary>
        /// Replaces any predicate stored under the same name, then refreshes the view, all on the
        /// dispatcher so the caller's thread does not matter.
        /// </summary>
        private void AddFilterAndRefresh(string name, Predicate<Event> predicate)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (filters.ContainsKey(name))
                {
                    filters.Remove(name);
                }

                filters.Add(name, predicate);
                CollectionView.Refresh();
            });
        }

        /// <summary>
        /// IDataErrorInfo lookup: both date properties report the same stored range error, and
        /// every other property reports none.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == "DateFromFilter" || propertyName == "DateToFilter")
                {
                    if (_errors.ContainsKey("DateFilter"))
                    {
                        return _errors["DateFilter"];
                    }
                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// The handler's stop state and the cancel flag are reset before the worker starts, so a
        /// previous OnExit does not abort the new load. A new Events collection and filtered view
        /// are created on each call; the view is built on the UI thread.
        /// </summary>
        public override void Awake()
        {
            _deviceHandler.ResetStopReadingEvents();
            _isCancelRequested = false;
            IsLoadingFinished = true;
            bool isConnected = _deviceHandler.IsConnected();
            Events = new ObservableCollection<Event>();
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionView = CollectionViewSource.GetDefaultView(Events);
                CollectionView.Filter = FilterEvents;
            });
            Application.Current.Dispatcher.Invoke(SetFiltersVisibility);
            IsDeviceConnected = isConnected;

            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        private void SetFiltersVisibility()
        {
            if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
            {
                IsAlarmsFilterVisible = true;
                IsTripsFilterVisible = true;
            }
            else
            {
                IsAlarmsFilterVisible = false;
                IsTripsFilterVisible = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread; it does not read CancellationPending, so stopping depends on
        /// _isCancelRequested and the device handler.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            // When no device is connected, nothing is read; ReadDataCompleted then clears IsLoading.
            if (IsDeviceConnected)
            {
                LoadEventsByCategory();
                IsLoading = false;
            }
            
        }

        /// <summary>
        /// Raised after ReadData ends; an exception thrown by the device reads arrives in e.Error.
        /// On error IsLoadingFinished is set back to true, because LoadEventsByCategory did not
        /// reach its last step.
        /// </summary>
        private void ReadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsLoading = false;
            if (e.Error != null)
            {
                IsLoadingFinished = true;
                MessageBox.Show(e.Error.Message);
            }
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Rebuilds Events from all events currently held by the product, converted to UI events; a
        /// null source gives an empty list and so empties the view.
        /// </summary>
        public void LoadData()
        {
            List<Event> mccbEventsList = ConstantsProperties.GetProduct().EventsFromDevice == null ? new List<Event>() : _eventConverter.ConvertMccbEventToUiEvent(ConstantsProperties.GetProduct().EventsFromDevice);

            // For each Id, takes the newest record by Timestamp, then FineTimestamp, and marks it
            // active if that record is a start. Example: Id 5 with a start at t=10 and an end at
            // t=20 has the end as newest, so nothing is marked; Id 7 with only a start at t=30 has
            // that start marked active.
            foreach (Event lastEvent in mccbEventsList.AsEnumerable().
                GroupBy(d => d.Id).
                Select(g => g.OrderByDescending(d => d.Timestamp).ThenByDescending(d => d.FineTimestamp).First()).
                Where(d => d.IsStart == true))
            {
                 lastEvent.IsActive = true;
            }

            // Events is bound to the UI, so the clear and each add run on the dispatcher. Items go
            // in newest first, and the view refreshes after each add so the list fills as it
            // grows.
            Application.Current.Dispatcher.Invoke(() => { Events.Clear(); });

            foreach (Event eventItem in mccbEventsList.OrderByDescending(e => e.Timestamp).ThenByDescending(d => d.FineTimestamp))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Events.Add(eventItem);
                    CollectionView.Refresh();
                });
            }
        }

        public override void OnExit()
        {
            // IsLoading is cleared at once, but the device is asked to stop only while a load is
            // in progress. CancelAsync only sets the worker's CancellationPending flag.
            IsLoading = false;
            if (!IsLoadingFinished)
            {
                _isCancelRequested = true;
                _deviceHandler.LoadingEventsStopRequested();
            }
            _readData.CancelAsync();

        }

        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }

        public override bool IsBusyLoadingData()
        {
            // Busy only while the worker's ReadData or its completion has not yet finished.
            return _readData?.IsBusy ?? false;
        }
    }
}
