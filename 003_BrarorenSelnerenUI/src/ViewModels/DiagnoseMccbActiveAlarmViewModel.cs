/*
 * Shows the device's currently active alarms as a filterable list. Awake empties the list, builds
 * a default collection view over it with FilterEvents as the filter, clears the filters, records
 * whether the device is connected and starts the background worker. RefreshPageCommand starts the
 * same worker, but only when it is idle. On the worker thread, ReadData asks the device handler to
 * read the active alarms, and LoadData then turns the product's active alarm entries into UI
 * events and adds them to Events through the dispatcher. Filters are named predicates kept in one
 * dictionary, and FilterEvents combines them with AND.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.DTOs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DiagnoseMccbActiveAlarmViewModel : DiagnoseBaseViewModel, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Backing list for Events. Awake replaces it with a new empty collection and LoadData
        /// fills it.
        /// </summary>
        private ObservableCollection<Event> _eventsList;
        /// <summary>
        /// Error messages keyed by name. IsDateValid writes the "DateFilter" entry and the indexer
        /// reads it back for the two date property names.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Runs ReadData off the UI thread. Both Awake and RefreshPage check IsBusy before starting
        /// it, so a second run never begins while one is in progress.
        /// </summary>
        private readonly BackgroundWorker _readData = new BackgroundWorker() { WorkerSupportsCancellation = true };
        /// <summary>
        /// OnExit sets this flag and Awake clears it. It is volatile because the worker thread
        /// reads it in LoadActiveEvents while the UI thread writes it.
        /// </summary>
        private volatile bool _isCancelRequested;

        private string _keywordFilter;

        private ICommand _clearFiltersCommand;

        private ICollectionView _collectionView;
        /// <summary>
        /// Named predicates that FilterEvents combines with AND. Adding a predicate under an
        /// existing name replaces the old one, so each keyword change swaps the single "Keyword"
        /// entry.
        /// </summary>
        private readonly Dictionary<string, Predicate<Event>> filters = new Dictionary<string, Predicate<Event>>();
        private readonly EventConvertor _eventConverter;
        private readonly IDeviceHandler _deviceHandler;
        private bool _isDeviceConnected;
        private bool _isLoading;
        private ICommand _refreshPageCommand;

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
                // Notifications for both properties fire only when the value actually changes.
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

        public DiagnoseMccbActiveAlarmViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;
            _eventConverter = new EventConvertor();
            ClearFiltersCommand = new RelayCommand(o =>
            {
                ClearFilters();
            });

            RefreshPageCommand = new RelayCommand(o =>
            {
                RefreshPage();
            });
            // The handlers are attached once here, and the same worker instance is reused for
            // every Awake and refresh.
            _readData.DoWork += ReadData;
            _readData.RunWorkerCompleted += ReadDataCompleted;
        }

        public void Dispose()
        {
            _readData.Dispose();
        }

        /// <summary>
        /// Skips the request while a read is running, because RunWorkerAsync throws
        /// InvalidOperationException on a busy worker.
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
        /// Runs on the worker thread. EventsFromDevice is reset before the cancel check, so the
        /// product list is emptied even when the page has already been left.
        /// </summary>
        private void LoadActiveEvents()
        {
            //Reset the event list
            ConstantsProperties.GetProduct().EventsFromDevice = new List<LibraryEvent>();

            if (_isCancelRequested)
            {
                return;
            }
            
            // Read the events from device
            _deviceHandler.ReadActiveAlarmsForMccb();
            // LoadData reads the product's ActiveAlarms, so it comes after the device read.
            LoadData();
        }

        private bool FilterEvents(object obj)
        {
            // The cast holds because the view is built over Events. Aggregate starts from true, so
            // an empty filter set lets every event through. Once a predicate fails, && skips
            // calling the remaining predicates.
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
        public override string Name => nameof(DiagnoseMccbActiveAlarmViewModel);
        /// <summary>
        /// How the tab will be called on the application.
        /// </summary>
        public override string Title => nameof(DiagnoseMccbActiveAlarmViewModel);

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

                // Every set, including a set to empty, reinstalls the "Keyword" predicate. An
                // empty keyword still hides events whose Description is null, because "".Contains
                // check only runs on non-null text.
                FilterKeyword(_keywordFilter);
            }
        }
        #endregion
        /// <summary>
        /// Removes any earlier date error, then stores one only when both dates are present and
        /// From is later than To. In that case it stores the text of the "DateFilterError" resource
        /// and returns false.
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
            // The lambda captures the keyword argument, so the filter keeps the value passed at
            // this call.
            AddFilterAndRefresh("Keyword",
                eventItem => eventItem.Description != null && eventItem.Description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        public void RemoveFilter(string filterName)
        {
            // The dictionary change runs on the UI thread, and the view is refreshed only when a
            // filter with that name was actually removed.
            Application.Current.Dispatcher.Invoke(() => { if (filters.Remove(filterName)) { CollectionView.Refresh(); } });
        }

        private void ClearFilters()
        {
            // Setting the property adds a "Keyword" predicate through FilterKeyword. The Clear on
            // the next line removes it, so no filters are left.
            KeywordFilter = string.Empty;
            filters.Clear();
            OnPropertyChanged(nameof(IsClearFilterEnabled));
            // CollectionView must already exist here. Awake assigns it just before calling this
            // method.
            CollectionView.Refresh();
        }

        #endregion

        private void AddFilterAndRefresh(string name, Predicate<Event> predicate)
        {
            // Dispatcher.Invoke runs the dictionary change and the refresh on the UI thread, so
            // callers on other threads can use this method.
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
        /// No object-level IDataErrorInfo error is reported. Errors come only through the indexer
        /// below.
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
            Events = new ObservableCollection<Event>();

            // CollectionView must be created before ClearFilters runs, because ClearFilters
            // refreshes it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionView = CollectionViewSource.GetDefaultView(Events);
                CollectionView.Filter = FilterEvents;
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
        /// When the device is disconnected, no data is read. ReadDataCompleted still clears
        /// IsLoading.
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
        /// An exception thrown inside ReadData arrives here as e.Error and its message is shown to
        /// the user.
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
            // Only alarms whose IsActive is set are converted.
            List<ActiveAlarm> activeAlarmsList = ConstantsProperties.GetProduct().ActiveAlarms.Where(a => a.IsActive).ToList();

            List<Event> eventsList = activeAlarmsList != null ? _eventConverter.ConvertLibraryEventToUiEvent(activeAlarmsList) : new List<Event>();

            // Mark the first event of each kind as active when it is a start event
            foreach (var lastEvent in eventsList.AsEnumerable()
                .GroupBy(d => d.Id)
                .Select(g => g.First())
                .Where(lastEvent => lastEvent.IsStart == true))
            {
                // Only the first event of each Id group is checked. Example: two events with Id 7
                // ordered start then end mark the start as active, but ordered end then start mark
                // neither.
                lastEvent.IsActive = true;
            }

            // The bound collection is changed only through the dispatcher, and it is cleared
            // before the new items are added.
            Application.Current.Dispatcher.Invoke(() => { Events.Clear(); });

            foreach (var eventItem in eventsList)
            {
                // Each event gets its own dispatcher call, followed by a refresh, so the list
                // grows one item at a time.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Events.Add(eventItem);
                    CollectionView.Refresh();
                });
            }
        }

        /// <summary>
        /// Here we can put the code that we want to fire when the page is closed from the application.
        /// </summary>
        public override void OnExit()
        {
            // CancelAsync only sets the worker's CancellationPending. The load itself stops at the
            // _isCancelRequested check in LoadActiveEvents.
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
        /// Lets callers check whether a read is still running.
        /// </summary>
        public override bool IsBusyLoadingData() => _readData?.IsBusy ?? false;
    }
}
