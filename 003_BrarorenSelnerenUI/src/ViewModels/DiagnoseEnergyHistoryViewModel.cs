/*
 * Reads the device's event history on a background worker, one category at a time, and shows it
 * newest first in a filterable collection view. Awake creates a fresh Events collection and its
 * default view, sets FilterEvents as the view's filter and starts the worker. The worker runs
 * LoadEventsByCategory, which calls the device handler's ReadEvent for each category and then
 * LoadData, which rebuilds Events from the product's EventsFromDevice list. Filters are named
 * predicates in one dictionary: each filter property's setter replaces or removes its entry and
 * refreshes the view, and an event stays visible only if every predicate accepts it. OnExit raises
 * a cancel flag that the loading loop checks between categories. Because the worker runs off the
 * UI thread, changes to Events and the view are marshalled through the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// IDataErrorInfo is used only to report an inverted date range on the two date properties.
    /// </summary>
    public class DiagnoseEnergyHistoryViewModel : DiagnoseBaseViewModel, IDataErrorInfo, IDisposable
    {
        private System.Collections.ObjectModel.ObservableCollection<Event> _eventsList;
        /// <summary>
        /// Holds validation messages under the key "DateFilter". IsDateValid rewrites it on each
        /// date change, and the indexer reads it.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Set by OnExit and read by the worker thread between category reads, so it is volatile.
        /// </summary>
        private volatile bool _isCancelRequested;
        private string _keywordFilter;
        private DateTime? _dateFromFilter;
        private DateTime? _dateToFilter;
        private bool _alarmsFilter;
        private bool _tripsFilter;
        private bool _productTestsFilter;
        private bool _errorsFilter;
        private bool _operationsFilter;
        private bool _diagnosticsFilter;
        private bool _settingsFilter;
        /// <summary>
        /// Runs ReadData off the UI thread. Its IsBusy flag keeps Awake and RefreshData from
        /// starting a second concurrent load.
        /// </summary>
        private readonly BackgroundWorker _readData = new BackgroundWorker { WorkerSupportsCancellation = true };
        private readonly MainWindowViewModel _mainWindowViewModel;
        private ICommand _clearFiltersCommand;
        private ICommand _eraseHistoryCommand;
        private ICollectionView _collectionView;

        /// <summary>
        /// The event types whose boxes are checked. The "EventType" predicate passes an event only
        /// if its Type is in this list.
        /// </summary>
        private readonly List<EventType> _selectedEventTypesFilter = new List<EventType>();

        /// <summary>
        /// Active predicates keyed by "EventType", "Keyword" or "Period". Adding a predicate under
        /// an existing name replaces it.
        /// </summary>
        private readonly Dictionary<string, Predicate<Event>> filters = new Dictionary<string, Predicate<Event>>();
        private readonly EventConvertor _eventConverter;

        private readonly IDeviceHandler _deviceHandler;

        public System.ComponentModel.ICollectionView CollectionView
        {
            get => _collectionView;
            set
            {
                _collectionView = value;
                OnPropertyChanged(nameof(CollectionView));
            }
        }

        /// <summary>
        /// False while LoadEventsByCategory is running. OnExit reads it to decide whether the
        /// device handler must be told to stop reading.
        /// </summary>
        private bool isLoadingFinished;
        public bool IsLoadingFinished
        {
            get => isLoadingFinished;

            set
            {
                isLoadingFinished = value;
                OnPropertyChanged(nameof(IsLoadingFinished));
            }
        }

        private bool _isDeviceConnected;

        /// <summary>
        /// Has no setter of its own; IsDeviceConnected's setter raises the change for it.
        /// </summary>
        public bool IsDeviceNotConnected => !IsDeviceConnected;
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                    OnPropertyChanged(nameof(IsDeviceNotConnected));
                }
            }
        }

        /// <summary>
        /// Starts with IsLoadingFinished true, so an OnExit before any load sends no stop request
        /// to the device handler.
        /// </summary>
        public DiagnoseEnergyHistoryViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;

            IServiceProvider services = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = services.GetRequiredService<MainWindowViewModel>();

            _eventConverter = new EventConvertor();
            ClearFiltersCommand = new RelayCommand(o => ClearFilters());
            EraseHistoryCommand = new RelayCommand(o => EraseHistory());

            // Subscribed once here; the worker is reused for every load and released in Dispose.
            _readData.DoWork += ReadData;
            _readData.RunWorkerCompleted += ReadDataCompleted;
            IsLoadingFinished = true;
        }

        public void Dispose()
        {
            _readData.Dispose();
        }

        /// <summary>
        /// Opens the erase popup and passes RefreshData as its finish action, so the history is
        /// read again after an erase. The popup is configured with the errors and trips options
        /// hidden and the custom alarm option visible but unselected, and only then is it made
        /// visible.
        /// </summary>
        private void EraseHistory()
        {
            EraseEventsHistoryViewModel erasePopup = (EraseEventsHistoryViewModel)_mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true, false);
            erasePopup.SetEraseFinishedAction(RefreshData);
            erasePopup.IsErrorsVisible = false;
            erasePopup.IsTripsVisible = false;
            erasePopup.CustomAlarmSelected = false;
            erasePopup.IsCustomAlarmOptionVisible = true;

            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Does nothing while a load is running, so an erase that finishes mid-load does not start
        /// a second run.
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
        /// Reads nine categories in a fixed order, from ALARM to TRIP. After each read, LoadData
        /// redraws the list, so the view fills in while loading. The cancel flag is checked before
        /// every read. For example, if OnExit runs during the ALARM read, CUSTOM ALARM and all
        /// later categories are skipped. IsLoadingFinished then stays false until Awake or a worker
        /// error resets it.
        /// </summary>
        private void LoadEventsByCategory()
        {
            IsLoadingFinished = false;
            // The product's event list is emptied before the first read, so events from a previous
            // load are not shown again.
            ConstantsProperties.GetProduct().EventsFromDevice = new List<Common.DTOs.Data.LibraryEvent>();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("ALARM");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("CUSTOM ALARM");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("ERROR");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("DIAGNOSTIC");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("OPERATION");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("SETTINGS PROTECTION");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("SETTINGS MEASURE");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("PRODUCT TEST");
            LoadData();
            if (_isCancelRequested)
            {
                return;
            }
            _deviceHandler.ReadEvent("TRIP");
            LoadData();

            // Reached only when no cancellation happened before any of the reads.
            IsLoadingFinished = true;
        }

        /// <summary>
        /// Aggregate starts from true and ANDs every predicate, so with no filters every event is
        /// shown. Because of &amp;&amp;, once one predicate returns false the remaining ones are
        /// not called.
        /// </summary>
        private bool FilterEvents(object obj)
        {
            var eventDto = (Event)obj;
            return filters.Values.Aggregate(true, (prevValue, predicate) => prevValue && predicate(eventDto));
        }

        public ICommand ClearFiltersCommand
        {
            get => _clearFiltersCommand;
            set
            {
                _clearFiltersCommand = value;
                OnPropertyChanged(nameof(ClearFiltersCommand));
            }
        }

        public ICommand EraseHistoryCommand
        {
            get => _eraseHistoryCommand;
            set
            {
                _eraseHistoryCommand = value;
                OnPropertyChanged(nameof(EraseHistoryCommand));
            }
        }

        public override string Name => "DiagnoseEnergyHistoryViewModel";

        public override string Title => "DiagnoseEnergyHistoryViewModel";

        public System.Collections.ObjectModel.ObservableCollection<Event> Events
        {
            get => _eventsList;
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
        /// Every set installs the "Keyword" predicate, even for an empty string. That predicate
        /// still hides events whose Description is null.
        /// </summary>
        public string KeywordFilter
        {
            get => _keywordFilter;
            set
            {
                _keywordFilter = value;
                OnPropertyChanged(nameof(KeywordFilter));
                FilterKeyword(_keywordFilter);
                OnPropertyChanged(nameof(IsClearFilterEnabled));
            }
        }

        /// <summary>
        /// The value is always stored, but the filter is reapplied only when the range is valid. An
        /// inverted range keeps the previous "Period" predicate and leaves the error for the
        /// indexer. Raising DateToFilter as well makes bindings on the other date field read its
        /// error again.
        /// </summary>
        public DateTime? DateFromFilter
        {
            get => _dateFromFilter;
            set
            {
                _dateFromFilter = value;
                OnPropertyChanged(nameof(DateFromFilter));
                if (IsDateValid(value, DateToFilter))
                {
                    OnPropertyChanged(nameof(IsClearFilterEnabled));
                    OnPropertyChanged(nameof(DateToFilter));
                    FilterDate();
                }
            }
        }

        /// <summary>
        /// Mirrors DateFromFilter, with the roles of the two dates swapped.
        /// </summary>
        public DateTime? DateToFilter
        {
            get => _dateToFilter;
            set
            {
                _dateToFilter = value;
                OnPropertyChanged(nameof(DateToFilter));
                if (IsDateValid(DateFromFilter, value))
                {
                    OnPropertyChanged(nameof(IsClearFilterEnabled));
                    OnPropertyChanged(nameof(DateFromFilter));
                    FilterDate();
                }
            }
        }


        /// <summary>
        /// Clears the previous error on every call. It fails only when both dates are set and From
        /// is later than To. For example, From on day 10 and To on day 5 stores the
        /// "DateFilterError" resource text and returns false. Equal dates, or either date missing,
        /// count as valid.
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

        public bool AlarmFilter
        {
            get => _alarmsFilter;
            set
            {
                _alarmsFilter = value;
                OnPropertyChanged(nameof(AlarmFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterType(_alarmsFilter, EventType.Alarm);
            }
        }

        public bool TripsFilter
        {
            get => _tripsFilter;
            set
            {
                _tripsFilter = value;
                OnPropertyChanged(nameof(TripsFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterType(_tripsFilter, EventType.Trip);
            }
        }

        public bool ProductTestsFilter
        {
            get => _productTestsFilter;
            set
            {
                _productTestsFilter = value;
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                OnPropertyChanged(nameof(ProductTestsFilter));
                FilterType(_productTestsFilter, EventType.ProductTest);
            }
        }

        public bool ErrorsFilter
        {
            get => _errorsFilter;
            set
            {
                _errorsFilter = value;
                OnPropertyChanged(nameof(ErrorsFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterType(_errorsFilter, EventType.Error);
            }
        }

        public bool OperationsFilter
        {
            get => _operationsFilter;
            set
            {
                _operationsFilter = value;
                OnPropertyChanged(nameof(OperationsFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterType(_operationsFilter, EventType.Operation);
            }
        }

        public bool DiagnosticsFilter
        {
            get => _diagnosticsFilter;
            set
            {
                _diagnosticsFilter = value;
                OnPropertyChanged(nameof(DiagnosticsFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterType(_diagnosticsFilter, EventType.Diagnostic);
            }
        }

        public bool SettingsFilter
        {
            get => _settingsFilter;
            set
            {
                _settingsFilter = value;
                OnPropertyChanged(nameof(SettingsFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterType(_settingsFilter, EventType.Setting);
            }
        }

        /// <summary>
        /// Checking a box adds its type and unchecking removes one occurrence; the "EventType"
        /// predicate is then rebuilt.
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

        /// <summary>
        /// An empty selection removes the predicate, so no checked boxes means every type is shown,
        /// not none.
        /// </summary>
        private void RefreshEventTypeFilter()
        {
            if (!_selectedEventTypesFilter.Any())
            {
                RemoveFilter("EventType");
                return;
            }

            AddFilterAndRefresh("EventType",
              (eventItem) => _selectedEventTypesFilter.Contains(eventItem.Type));
        }

        /// <summary>
        /// Case-insensitive substring match on Description.
        /// </summary>
        private void FilterKeyword(string keyword)
        {
            AddFilterAndRefresh("Keyword",
                (eventItem) => eventItem.Description != null && eventItem.Description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// With both dates set, the comparison uses UserDate.Date, so an event at 14:00 on the To
        /// day still passes. With only From set, the full UserDate is compared, including the time.
        /// With only To set, the date part is compared. With neither set, the "Period" predicate is
        /// removed.
        /// </summary>
        private void FilterDate()
        {
            if (DateFromFilter != null && DateToFilter != null)
            {
                AddFilterAndRefresh("Period",
                          (eventItem) => eventItem.UserDate.Date >= DateFromFilter && eventItem.UserDate.Date <= DateToFilter);
                return;
            }

            if (DateFromFilter != null && DateToFilter == null)
            {
                AddFilterAndRefresh("Period",
                          (eventItem) => eventItem.UserDate >= DateFromFilter);
                return;
            }

            if (DateFromFilter == null && DateToFilter != null)
            {
                AddFilterAndRefresh("Period",
                          (eventItem) => eventItem.UserDate.Date <= DateToFilter);
                return;
            }

            RemoveFilter("Period");
        }

        /// <summary>
        /// Runs on the dispatcher and refreshes the view only when an entry was actually removed.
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
        /// Each setter resets its own state and raises its change. filters.Clear then also drops
        /// the empty-keyword predicate that KeywordFilter = string.Empty installed, before a single
        /// final refresh.
        /// </summary>
        private void ClearFilters()
        {
            KeywordFilter = string.Empty;
            DateFromFilter = DateTime.Now; DateFromFilter = null;
            DateToFilter = DateTime.Now; DateToFilter = null;
            AlarmFilter = false;
            TripsFilter = false;
            ProductTestsFilter = false;
            ErrorsFilter = false;
            OperationsFilter = false;
            DiagnosticsFilter = false;
            SettingsFilter = false;
            filters.Clear();

            OnPropertyChanged(nameof(IsClearFilterEnabled));
            CollectionView.Refresh();
        }

        /// <summary>
        /// Dispatcher.Invoke runs synchronously, so the predicate is active and the view refreshed
        /// by the time this returns.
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
        /// True when any filter input is non-empty; each filter setter raises this property's
        /// change.
        /// </summary>
        public bool IsClearFilterEnabled => !string.IsNullOrEmpty(KeywordFilter) ||
            DateFromFilter != null ||
            DateToFilter != null ||
            AlarmFilter ||
            TripsFilter ||
            ProductTestsFilter ||
            ErrorsFilter ||
            OperationsFilter ||
            DiagnosticsFilter ||
            SettingsFilter;
        /// <summary>
        /// Null means there is no object-level error; errors are reported per property through the
        /// indexer.
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Both date properties report the same "DateFilter" message, so both fields show the error
        /// together.
        /// </summary>
        public string this[string propertyName] =>
       propertyName switch
       {
           nameof(DateToFilter) => !_errors.ContainsKey("DateFilter") ? null : _errors["DateFilter"],
           nameof(DateFromFilter) => !_errors.ContainsKey("DateFilter") ? null : _errors["DateFilter"],
           _ => null
       };

        /// <summary>
        /// Resets the device handler's stop request and the cancel flag left by a previous OnExit.
        /// A new collection drops the events shown last time. Its view is created on the
        /// dispatcher, and the connection state is read once here, before the worker starts.
        /// </summary>
        public override void Awake()
        {
            _deviceHandler.ResetStopReadingEvents();
            _isCancelRequested = false;
            IsLoadingFinished = true;
            Events = new System.Collections.ObjectModel.ObservableCollection<Event>();
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionView = CollectionViewSource.GetDefaultView(Events);
                CollectionView.Filter = FilterEvents;
            });
            bool isConnected = _deviceHandler.IsConnected();
            IsDeviceConnected = isConnected;
            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// When disconnected, nothing is read; ReadDataCompleted then clears IsLoading.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            if (IsDeviceConnected)
            {
                LoadEventsByCategory();
                IsLoading = false;
            }
        }


        /// <summary>
        /// When the worker throws, LoadEventsByCategory has left IsLoadingFinished false. Setting
        /// it back to true stops a later OnExit from sending a stop request for a load that is no
        /// longer running.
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

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Converts the product's events, or uses an empty list when none exist. It then marks an
        /// event active when it is the latest record for its Id, by Timestamp then FineTimestamp,
        /// and IsStart is true. For example, Id 7 with a start at t1 and another record at t2 &gt;
        /// t1 stays inactive, while a lone start is marked active. Events is then cleared and
        /// refilled newest first, with one dispatcher call and view refresh per item.
        /// </summary>
        public void LoadData()
        {
            List<Event> events = ConstantsProperties.GetProduct().EventsFromDevice != null ? _eventConverter.ConvertLibraryEventToUiEvent(ConstantsProperties.GetProduct().EventsFromDevice) : new List<Event>();

            foreach (var lastEvent in events.AsEnumerable().GroupBy(d => d.Id).Select(g => g.OrderByDescending(d => d.Timestamp).ThenByDescending(d => d.FineTimestamp).First()).Where(event1 => event1.IsStart == true))
            {
                lastEvent.IsActive = true;
            }

            Application.Current.Dispatcher.Invoke(() => Events.Clear());
            foreach (Event eventItem in events.OrderByDescending(e => e.Timestamp).ThenByDescending(d => d.FineTimestamp))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Events.Add(eventItem);
                    CollectionView.Refresh();
                });
            }
        }

        /// <summary>
        /// A stop request goes to the device handler only while a load is still in progress. The
        /// cancel flag makes LoadEventsByCategory return at its next check.
        /// </summary>
        public override void OnExit()
        {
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

        /// <summary>
        /// Reports the worker's IsBusy, so the parent can tell whether this tab is still reading.
        /// </summary>
        public override bool IsBusyLoadingData() => _readData?.IsBusy ?? false;
    }
}
