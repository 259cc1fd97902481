/*
 * Backs a WPF diagnostics page that reads a device's event history on a BackgroundWorker and shows
 * it through a filterable collection view, while also hosting a counters view model. Awake resets
 * the cancel state, rebuilds Events and its default view, clears every filter and starts the
 * worker. The worker runs LoadEventsByCategory, which asks the device handler for one category at
 * a time and then calls LoadData to rebuild Events from the product's EventsFromDevice list on the
 * dispatcher. Filters are named predicates in a dictionary that FilterEvents combines with AND,
 * and each filter setter replaces or removes its entry and then refreshes the view. ExitHistory
 * stops a running load through a volatile flag that is checked between categories, and date range
 * errors reach the view through IDataErrorInfo.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Braroren.Selneren.UI.Converters;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// IDataErrorInfo reports the date range error to the bound date pickers, and Dispose releases
    /// the history worker.
    /// </summary>
    public class DiagnoseBasicViewModel : DiagnoseBaseViewModel, IDataErrorInfo, IDisposable
    {
        #region Private member

        private ObservableCollection<Event> _eventsList;
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Runs ReadData off the UI thread. Stopping a load relies on _isCancelRequested and the
        /// device handler's stop request, not on the worker's CancellationPending flag.
        /// </summary>
        private readonly BackgroundWorker _readData = new BackgroundWorker { WorkerSupportsCancellation = true };
        /// <summary>
        /// Volatile because ExitHistory writes it from the UI side while LoadEventsByCategory reads
        /// it on the worker thread between categories.
        /// </summary>
        private volatile bool _isCancelRequested;
        /// <summary>
        /// The event types whose checkboxes are ticked. While the list is empty, no type predicate
        /// is in the filter dictionary and every type is shown.
        /// </summary>
        private readonly List<EventType> _selectedEventTypesFilter = new List<EventType>();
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
        private readonly MainWindowViewModel _mainWindowViewModel;
        private ICommand _clearFiltersCommand;
        private ICommand _eraseHistoryCommand;
        private ICollectionView _collectionView;
        /// <summary>
        /// Keyed "EventType", "Keyword" and "Period". An event is visible only when every predicate
        /// returns true, and an empty dictionary shows all events.
        /// </summary>
        private readonly Dictionary<string, Predicate<Event>> filters = new Dictionary<string, Predicate<Event>>();
        private readonly EventConvertor _eventConverter;
        private readonly IDeviceHandler _deviceHandler;
        private bool _isDeviceConnected;
        /// <summary>
        /// False while LoadEventsByCategory is running. ExitHistory reads it to decide whether the
        /// device handler must be told to stop.
        /// </summary>
        private bool isLoadingFinished;
        private bool _isLoading;
        private bool _isCountersSelected;

        #endregion Private member

        /// <summary>
        /// Gets or sets the history collection view which supports live filtering.
        /// </summary>
        /// <value>
        /// The collection view.
        /// </value>
        public ICollectionView CollectionView
        {
            get
            {
                return _collectionView;
            }
            set
            {
                _collectionView = value;
                OnPropertyChanged(nameof(CollectionView));
            }
        }

        /// <summary>
        /// Defines if the loading of the event history is finished or not.
        /// </summary>
        public bool IsLoadingFinished
        {
            get
            {
                return isLoadingFinished;
            }
            set
            {
                isLoadingFinished = value;
                OnPropertyChanged(nameof(IsLoadingFinished));
            }
        }

        public DiagnoseAcbCountersViewModel DiagnoseAcbCountersViewModel { get; }

        public bool IsCountersSelected
        {
            get
            {
                return _isCountersSelected;
            }
            set
            {
                // Selecting the counters view first stops any running history read and then wakes
                // the counters view model. Deselecting only stores the value.
                if (value == true)
                {
                    ExitHistory();
                    DiagnoseAcbCountersViewModel.Awake();
                }

                _isCountersSelected = value;
                OnPropertyChanged(nameof(IsCountersSelected));
            }
        }

        public bool IsDeviceNotConnected => !IsDeviceConnected;

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Notifies only on a real change. IsDeviceNotConnected is computed, so it is
                // raised alongside, and the counters view model is kept in step with the same
                // state.
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;

                    OnPropertyChanged(nameof(IsDeviceConnected));
                    OnPropertyChanged(nameof(IsDeviceNotConnected));
                    DiagnoseAcbCountersViewModel.IsDeviceConnected = IsDeviceConnected;
                }
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DiagnoseBasicViewModel" /> class.
        /// </summary>
        public DiagnoseBasicViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;

            // Both MainWindowViewModel and the counters view model come from the global provider,
            // and GetRequiredService throws if either is not registered.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _eventConverter = new EventConvertor();

            ClearFiltersCommand = new RelayCommand(o =>
            {
                ClearFilters();
            }, null);

            EraseHistoryCommand = new RelayCommand(o =>
            {
                EraseHistory();
            }, null);

            // The handlers are wired once here, so every RunWorkerAsync call from Awake or
            // RefreshData goes through ReadData and then ReadDataCompleted.
            _readData.DoWork += ReadData;
            _readData.RunWorkerCompleted += ReadDataCompleted;
            // Starting as true means an ExitHistory call before any load does not send a stop
            // request to the device handler.
            IsLoadingFinished = true;

            DiagnoseAcbCountersViewModel = serviceProvider.GetRequiredService<DiagnoseAcbCountersViewModel>();
        }

        public void Dispose()
        {
            _readData.Dispose();
        }

        /// <summary>
        ///     Opens the 'Erase history' popup.
        /// </summary>
        private void EraseHistory()
        {
            // ChangePopUp's result is cast back to the erase popup. When the erase finishes, the
            // popup calls RefreshData to reload the history. The errors and trips options are
            // hidden here.
            var popup = (EraseEventsHistoryViewModel)_mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true, false);
            popup.SetEraseFinishedAction(RefreshData);
            popup.IsErrorsVisible = false;
            popup.IsTripsVisible = false;
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        ///     Reloads the popup view after hiding it.
        /// </summary>
        private void RefreshData()
        {
            // A reload requested while the worker is still busy is dropped, not queued.
            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        /// <summary>
        ///     Reads the events for every category and adds them to the observable list.
        /// </summary>
        private void LoadEventsByCategory()
        {
            // Runs on the worker thread. EventsFromDevice is reset first, so LoadData after each
            // ReadEvent rebuilds Events from whatever the list holds at that point.
            IsLoadingFinished = false;
            ConstantsProperties.GetProduct().EventsFromDevice = new List<LibraryEvent>();

            // The cancel flag is checked before each category. If the read returns early,
            // IsLoadingFinished stays false until Awake or a worker error sets it back to true.
            if (_isCancelRequested)
            {
                return;
            }

            _deviceHandler.ReadEvent("ALARM", 0);
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }

            _deviceHandler.ReadEvent("ERROR", 0);
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }

            _deviceHandler.ReadEvent("DIAGNOSTIC", 0);
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }

            _deviceHandler.ReadEvent("OPERATION", 0);
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }

            _deviceHandler.ReadEvent("SETTINGS PROTECTION", 0);
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }

            _deviceHandler.ReadEvent("PRODUCT TEST", 0);
            LoadData();

            if (_isCancelRequested)
            {
                return;
            }

            _deviceHandler.ReadEvent("TRIP", 0);
            LoadData();

            // Reached only when all seven categories were read without a cancel request.
            IsLoadingFinished = true;
        }

        /// <summary>
        ///     Filters the events based on the filters in the dictionary.
        /// </summary>
        /// <param name="obj">The event object.</param>
        /// <returns>true if the event matches all the filters; otherwise false</returns>
        private bool FilterEvents(object obj)
        {
            var eventItem = (Event)obj;
            // Aggregate starts at true, so an empty dictionary accepts every event, and && stops
            // calling predicates after the first false one. Example: with Alarm ticked and keyword
            // "temp", an Alarm event described "Temperature high" passes both predicates.
            return filters.Values.Aggregate(true, (prevValue, predicate) => prevValue && predicate(eventItem));
        }

        /// <summary>
        ///     Clear the filters of history.
        /// </summary>
        public ICommand ClearFiltersCommand
        {
            get
            {
                return _clearFiltersCommand;
            }

            set
            {
                _clearFiltersCommand = value;
                OnPropertyChanged(nameof(ClearFiltersCommand));
            }
        }

        /// <summary>
        ///     Erase the history events.
        /// </summary>
        public ICommand EraseHistoryCommand
        {
            get
            {
                return _eraseHistoryCommand;
            }

            set
            {
                _eraseHistoryCommand = value;
                OnPropertyChanged(nameof(EraseHistoryCommand));
            }
        }

        #region Overrides of ViewModelBase

        /// <summary>
        ///     The page name.
        /// </summary>
        public override string Name => nameof(DiagnoseBasicViewModel);

        /// <summary>
        ///     The title of the page.
        /// </summary>
        public override string Title => nameof(DiagnoseBasicViewModel);

        /// <summary>
        /// Gets or sets the events list.
        /// </summary>
        public ObservableCollection<Event> Events
        {
            get
            {
                return _eventsList;
            }

            set
            {
                // Reference comparison, so assigning the same collection instance raises no
                // notification.
                if (_eventsList == value)
                {
                    return;
                }

                _eventsList = value;
                OnPropertyChanged(nameof(Events));
            }
        }

        #endregion Overrides of ViewModelBase

        /// <summary>
        /// Gets or sets the keyword filter.
        /// </summary>
        public string KeywordFilter
        {
            get { return _keywordFilter; }

            set
            {
                // The keyword predicate is added for any value, including an empty string. An
                // empty keyword matches every event whose Description is non-null and hides events
                // with a null Description.
                _keywordFilter = value;
                OnPropertyChanged(nameof(KeywordFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterKeyword(_keywordFilter);
            }
        }

        /// <summary>
        /// Gets or sets the date from filter.
        /// </summary>
        public DateTime? DateFromFilter
        {
            get { return _dateFromFilter; }

            set
            {
                _dateFromFilter = value;
                OnPropertyChanged(nameof(DateFromFilter));

                // Only a valid range updates the Period predicate. An invalid one leaves the
                // previous predicate in place and stores the error. Raising the other date's name
                // makes its picker query the error indexer again.
                if (IsDateValid(value, DateToFilter))
                {
                    OnPropertyChanged(nameof(IsClearFilterEnabled));
                    OnPropertyChanged(nameof(DateToFilter));
                    FilterDate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the date to filter.
        /// </summary>
        public DateTime? DateToFilter
        {
            get { return _dateToFilter; }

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

        private bool IsDateValid(DateTime? dateFrom, DateTime? dateTo)
        {
            // The old error is removed first, so a range that has become valid clears it. Example:
            // from 10 March to 5 March stores the error and returns false. If either date is null,
            // the range counts as valid.
            if (_errors.ContainsKey(nameof(DateFilterRowData.DateFilter)))
            {
                _errors.Remove(nameof(DateFilterRowData.DateFilter));
            }

            if (dateFrom.HasValue && dateTo.HasValue && dateFrom > dateTo)
            {
                // The message comes from the application resource "DateFilterError". FindResource
                // throws if that resource is missing.
                _errors[nameof(DateFilterRowData.DateFilter)] = Application.Current.FindResource("DateFilterError").ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each type checkbox property maps to one EventType. Its setter updates the selected list
        /// through FilterType, which rebuilds the type predicate.
        /// </summary>
        public bool AlarmFilter
        {
            get { return _alarmsFilter; }

            set
            {
                _alarmsFilter = value;
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                OnPropertyChanged(nameof(AlarmFilter));
                FilterType(_alarmsFilter, EventType.Alarm);
            }
        }

        public bool TripsFilter
        {
            get { return _tripsFilter; }

            set
            {
                _tripsFilter = value;
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                OnPropertyChanged(nameof(TripsFilter));
                FilterType(_tripsFilter, EventType.Trip);
            }
        }

        public bool ProductTestsFilter
        {
            get { return _productTestsFilter; }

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
            get { return _errorsFilter; }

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
            get { return _operationsFilter; }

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
            get { return _diagnosticsFilter; }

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
            get { return _settingsFilter; }

            set
            {
                _settingsFilter = value;
                OnPropertyChanged(nameof(SettingsFilter));
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                FilterType(_settingsFilter, EventType.Setting);
            }
        }

        /// <summary>
        /// Updates the selected type list and then replaces or drops the "EventType" predicate to
        /// match it.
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
            if (!_selectedEventTypesFilter.Any())
            {
                RemoveFilter(nameof(EventRowData.EventType));
            }
            else
            {
                // The lambda reads the list at filter time, but it is re-added anyway so that
                // AddFilterAndRefresh refreshes the view. Example: with Alarm and Trip ticked,
                // only events of those two types remain.
                AddFilterAndRefresh(nameof(EventRowData.EventType), (eventItem) => _selectedEventTypesFilter.Contains(eventItem.Type));
            }
        }

        private void FilterKeyword(string keyword)
        {
            AddFilterAndRefresh(nameof(KeywordFilterRowData.Keyword), (eventItem) => eventItem.Description != null && eventItem.Description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Computed on every read, which is why each filter setter raises a change notification for
        /// it.
        /// </summary>
        public bool IsClearFilterEnabled
        {
            get
            {
                return
                    !string.IsNullOrEmpty(KeywordFilter) ||
                    DateFromFilter.HasValue ||
                    DateToFilter.HasValue ||
                    AlarmFilter ||
                    TripsFilter ||
                    ProductTestsFilter ||
                    ErrorsFilter ||
                    OperationsFilter ||
                    DiagnosticsFilter ||
                    SettingsFilter;
            }
        }

        /// <summary>
        /// The predicates read the date properties when the view refreshes, not when they are
        /// built. With both dates set, comparing UserDate.Date makes the end day inclusive: an
        /// event at 08:00 on 5 March passes a To date of 5 March 00:00. The From-only branch
        /// compares the full UserDate instead.
        /// </summary>
        private void FilterDate()
        {
            if (DateFromFilter != null && DateToFilter != null)
            {
                AddFilterAndRefresh("Period",
                    (eventItem) => eventItem.UserDate.Date >= DateFromFilter && eventItem.UserDate.Date <= DateToFilter);
            }
            else if (DateFromFilter != null && DateToFilter == null)
            {
                AddFilterAndRefresh("Period",
                         (eventItem) => eventItem.UserDate >= DateFromFilter);
            }
            else if (DateFromFilter == null && DateToFilter != null)
            {
                AddFilterAndRefresh("Period",
                         (eventItem) => eventItem.UserDate.Date <= DateToFilter);
            }
            else
            {
                RemoveFilter("Period");
            }
        }

        /// <summary>
        /// Removes the filter and refreshes the collection view.
        /// </summary>
        /// <param name="filterName">Name of the filter.</param>
        public void RemoveFilter(string filterName)
        {
            // Runs on the UI dispatcher because the view must refresh there. The view refreshes
            // only when a predicate was actually removed.
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (filters.Remove(filterName))
                {
                    CollectionView.Refresh();
                }
            });
        }

        /// <summary>
        ///     Clear all the filters of the history.
        /// </summary>
        private void ClearFilters()
        {
            // Each assignment runs its property setter, so every filter step refreshes the view in
            // turn.
            KeywordFilter = string.Empty;

            // Each date passes through a non-null value before null, so both setters run. They end
            // with the date error cleared and the Period predicate removed.
            DateFromFilter = DateTime.Now;
            DateFromFilter = null;
            DateToFilter = DateTime.Now;
            DateToFilter = null;

            AlarmFilter = false;
            TripsFilter = false;
            ProductTestsFilter = false;
            ErrorsFilter = false;
            OperationsFilter = false;
            DiagnosticsFilter = false;
            SettingsFilter = false;

            // The keyword setter above left a predicate for the empty string, and clearing the
            // dictionary removes it along with every other predicate, so the refresh shows all
            // events.
            filters.Clear();

            OnPropertyChanged(nameof(IsClearFilterEnabled));
            CollectionView.Refresh();
        }

        /// <summary>
        /// Invoke is synchronous, so the predicate is in place and the view is refreshed before the
        /// caller continues. A predicate already stored under the same name is replaced.
        /// </summary>
        private void AddFilterAndRefresh(string name, Predicate<Event> predicate)
        {
            ///The add/remove on the filter collection and the refresh method must remain on this order.
            ///Otherwise some wrong values will show on the view.
            ///This happens because the predicate is dirty on the moment of the refresh command.
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (filters.ContainsKey(name))
                {
                    filters.Remove(name);
                }

                filters.Add(name, predicate);
                CollectionView.Refresh();
            });
        }

        #region Implementation of IDataErrorInfo

        public string Error => null;

        public string this[string propertyName]
        {
            get
            {
                // Both date pickers report the one stored range error, so an invalid range marks
                // both of them.
                if (propertyName == nameof(DateFilterRowData.DateFromFilter) || propertyName == nameof(DateFilterRowData.DateToFilter))
                {
                    return _errors.ContainsKey(nameof(DateFilterRowData.DateFilter)) ? _errors[nameof(DateFilterRowData.DateFilter)] : null;
                }

                return null;
            }
        }

        #endregion Implementation of IDataErrorInfo

        /// <summary>
        ///     Reloads the history view after is displayed.
        /// </summary>
        public override void Awake()
        {
            // The handler's stop state and the local cancel flag are reset before the worker
            // starts. A flag left true by an earlier exit would make LoadEventsByCategory return
            // before reading anything.
            DiagnoseAcbCountersViewModel.OnExit();
            _deviceHandler.ResetStopReadingEvents();
            _isCancelRequested = false;

            IsLoadingFinished = true;
            // A new collection and default view are created on each Awake. The view is created and
            // its filter hooked on the UI dispatcher, and ClearFilters also runs there because it
            // refreshes the view.
            Events = new ObservableCollection<Event>();
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionView = CollectionViewSource.GetDefaultView(Events);
                CollectionView.Filter = FilterEvents;
            });

            Application.Current.Dispatcher.Invoke(ClearFilters);

            // The connection state is read before the worker starts, because ReadData reads
            // nothing when IsDeviceConnected is false.
            var isDeviceConnected = _deviceHandler.IsConnected();

            IsDeviceConnected = isDeviceConnected;

            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }

            // The field is set directly to skip the setter's ExitHistory call, which would cancel
            // the load that was just started.
            _isCountersSelected = false;
            OnPropertyChanged(nameof(IsCountersSelected));
        }

        /// <summary>
        /// Reload the diagnose page on the background.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            // Nothing is read when no device is connected; ReadDataCompleted then clears IsLoading.
            if (IsDeviceConnected)
            {
                LoadEventsByCategory();
                IsLoading = false;
            }
        }

        private void ReadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If ReadData threw, e.Error holds the exception. IsLoadingFinished is set back to
            // true so that a later ExitHistory does not send a stop request, and the message is
            // shown.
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

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public void LoadData()
        {
            // A null EventsFromDevice gives an empty list, which still clears Events below.
            var events = ConstantsProperties.GetProduct().EventsFromDevice != null ?
                _eventConverter.ConvertLibraryEventToUiEvent(ConstantsProperties.GetProduct().EventsFromDevice) :
                new List<Event>();

            // For each Id, the latest record by Timestamp and then FineTimestamp is found, and it
            // is marked active if it is a start record. Example: Id 7 with a start at 10:00 and a
            // later record at 10:05 is not marked, while a lone start is.
            foreach (var lastEvent in events.AsEnumerable().GroupBy(d => d.Id).Select(g => g.OrderByDescending(d => d.Timestamp).ThenByDescending(d => d.FineTimestamp).First()))
            {
                if (lastEvent.IsStart == true)
                {
                    lastEvent.IsActive = true;
                }
            }

            // Events is cleared and filled on the dispatcher, newest first. There is one Invoke
            // and one refresh per event, so the view fills in one item at a time.
            Application.Current.Dispatcher.Invoke(delegate { Events.Clear(); });
            foreach (var eventItem in events.OrderByDescending(e => e.Timestamp).ThenByDescending(d => d.FineTimestamp).ToList())
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    Events.Add(eventItem);
                    CollectionView.Refresh();
                });
            }
        }

        /// <summary>
        ///     Stops the events loading process.
        /// </summary>
        private void ExitHistory()
        {
            // A stop is signalled only while a category read is in progress. CancelAsync only sets
            // the worker's CancellationPending flag.
            IsLoading = false;

            if (!IsLoadingFinished)
            {
                _isCancelRequested = true;
                _deviceHandler.LoadingEventsStopRequested();
            }

            _readData.CancelAsync();
        }

        public override void OnExit()
        {
            ExitHistory();
            DiagnoseAcbCountersViewModel.OnExit();
        }

        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }

        public override bool IsBusyLoadingData()
        {
            // Reports whether the history worker is running.
            return _readData?.IsBusy ?? DiagnoseAcbCountersViewModel.IsBusyLoadingData();
        }
    }
}
