using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.UI.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Event = Braroren.Selneren.UI.DTOs.Event;

namespace Braroren.Selneren.UI.ViewModels;

public class DiagnoseEnergyActiveAlarmViewModel : DiagnoseBaseViewModel, IDataErrorInfo, IDisposable
{
    #region Private Properties
    private System.Collections.ObjectModel.ObservableCollection<Event> _eventsList;
    private volatile bool _isCancelRequested = false;
    private string _keywordFilter;
    private DateTime? _dateFromFilter;
    private DateTime? _dateToFilter;
    private ICommand _clearFiltersCommand;
    private ICollectionView _collectionView;
    private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
    private readonly BackgroundWorker _readData = new BackgroundWorker() { WorkerSupportsCancellation = true };
    private readonly EventConvertor _eventConverter;
    private readonly IDeviceHandler _deviceHandler;
    private readonly Dictionary<string, Predicate<Event>> filters = new Dictionary<string, Predicate<Event>>();
    private bool _isDeviceConnected;
    private bool _isLoading = false;
    private ICommand _refreshPageCommand;

    public ICollectionView CollectionView
    {
        get => _collectionView;
        set
        {
            _collectionView = value;
            OnPropertyChanged(nameof(CollectionView));
        }
    }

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
    /// This is recomputed from the three filter values. Each setter, and ClearFilters, must raise
    /// its change so the button state stays current.
    /// </summary>
    public bool IsClearFilterEnabled => !string.IsNullOrEmpty(KeywordFilter) || DateFromFilter != null || DateToFilter != null;
    #endregion

    public DiagnoseEnergyActiveAlarmViewModel(IDeviceHandler deviceHandler)
    {
        _deviceHandler = deviceHandler;
        _eventConverter = new EventConvertor();

        ClearFiltersCommand = new RelayCommand(o => ClearFilters());
        RefreshPageCommand = new RelayCommand(o => RefreshPage());

        _readData.DoWork += ReadData;
        _readData.RunWorkerCompleted += ReadDataCompleted;
    }

    public void Dispose()
    {
        _readData.Dispose();
    }

    private void RefreshPage()
    {
        // BackgroundWorker throws if started while busy, so repeated refresh clicks are ignored.
        if (!_readData.IsBusy)
        {
            IsLoading = true;
            _readData.RunWorkerAsync();
        }
    }

    private void LoadActiveEvents()
    {
        // The device event list is reset before the cancellation check, so an exit during loading
        // still leaves it empty.
        ConstantsProperties.GetProduct().EventsFromDevice = new List<LibraryEvent>();

        // return before reading events from device
        if (_isCancelRequested)
        {
            return;
        }

        // This call runs on the BackgroundWorker thread. OnExit's CancelAsync only raises
        // CancellationPending, which is never checked here. _isCancelRequested is what stops the
        // read.
        _deviceHandler.ReadActiveAlarmsForEnergy();
        LoadData();
    }

    private bool FilterEvents(object obj)
    {
        var eventItem = (Event)obj;

        // All predicates must pass. An empty dictionary lets every event through.
        return filters.Values.Aggregate(true, (prevValue, predicate) => prevValue && predicate(eventItem));
    } 


    #region Properties

    /// <summary>
    /// Clear filter button
    /// </summary>
    public ICommand ClearFiltersCommand
    {
        get => _clearFiltersCommand;
        set
        {
            _clearFiltersCommand = value;
            OnPropertyChanged(nameof(ClearFiltersCommand));
        }
    }

    /// <summary>
    /// Refresh page button
    /// </summary>
    public ICommand RefreshPageCommand
    {
        get => _refreshPageCommand;
        set
        {
            _refreshPageCommand = value;
            OnPropertyChanged(nameof(RefreshPageCommand));
        }
    }


    public override string Name => "DiagnoseEnergyActiveAlarmViewModel";

    public override string Title => "DiagnoseEnergyActiveAlarmViewModel";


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
    /// Apply keyword filter text 
    /// </summary>
    public string KeywordFilter
    {
        get => _keywordFilter;
        set
        {
            _keywordFilter = value;
            OnPropertyChanged(nameof(KeywordFilter));
            OnPropertyChanged(nameof(IsClearFilterEnabled));
            FilterKeyword(_keywordFilter);
        }
    }

    /// <summary>
    /// Filter date from
    /// </summary>
    public DateTime? DateFromFilter
    {
        get => _dateFromFilter;
        set
        {
            _dateFromFilter = value;

            OnPropertyChanged(nameof(DateFromFilter));

            // When the range is invalid (From later than To), the previous "Period" predicate
            // stays in force, so the list keeps its last valid filtering.
            var isValid = IsDateValid(value, DateToFilter);
            if (isValid)
            {
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                // The other date property is re-announced so its binding asks the indexer again
                // and loses the shared error once the range is valid.
                OnPropertyChanged(nameof(DateToFilter));
                FilterDate();
            }
        }
    }

    /// <summary>
    /// Filter date to
    /// </summary>
    public DateTime? DateToFilter
    {
        get => _dateToFilter;
        set
        {
            _dateToFilter = value;

            OnPropertyChanged(nameof(DateToFilter));

            var isValid = IsDateValid(DateFromFilter, value);
            if (isValid)
            {
                OnPropertyChanged(nameof(IsClearFilterEnabled));
                OnPropertyChanged(nameof(DateFromFilter));
                FilterDate();
            }
        }
    }

    /// <summary>
    /// Check if date filter is valid
    /// </summary>
    /// <param name="dateFrom"></param>
    /// <param name="dateTo"></param>
    /// <returns></returns>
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

    #endregion

    #region Filters

    /// <summary>
    /// Go through a list of descriptions and checks if it's containing the entered text.
    /// </summary>
    /// <param name="keyword"></param>
    private void FilterKeyword(string keyword)
    {
        AddFilterAndRefresh("Keyword", eventItem => eventItem.Description != null && eventItem.Description.Contains(keyword, StringComparison.OrdinalIgnoreCase));
    }


    /// <summary>
    /// Check date filters and how many are they.
    /// </summary>
    private void FilterDate()
    {
        //If both filters are used.
        if (DateFromFilter != null && DateToFilter != null)
        {
            // Only calendar days are compared against To, so the whole To day is included.
            AddFilterAndRefresh("Period", eventItem => eventItem.Timestamp.Date >= DateFromFilter
                                                                    && eventItem.Timestamp.Date <= DateToFilter);
            return;
        }

        //If only from filter is used.
        if (DateFromFilter != null && DateToFilter == null)
        {
            AddFilterAndRefresh("Period", eventItem => eventItem.Timestamp >= DateFromFilter);
            return;
        }

        //If only to filter is used.
        if (DateFromFilter == null && DateToFilter != null)
        {
            AddFilterAndRefresh("Period", eventItem => eventItem.Timestamp.Date <= DateToFilter);
            return;
        }
        //No filters are used, if there is no date filter in filters list, it will be removed.
        RemoveFilter("Period");
    }

    /// <summary>
    /// Remove filter from collection.
    /// It is used only for date filter in which we have from and to filter,
    /// but we are using only one filter in it.
    /// </summary>
    public void RemoveFilter(string filterName)
    {
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            if (filters.Remove(filterName))
            {
                CollectionView.Refresh();
            }
        }));
    }


    /// <summary>
    /// Clear all filters.
    /// </summary>
    private void ClearFilters()
    {
        // Each date is set to a value and then to null so its setter always fires, even when it is
        // already null. This re-runs IsDateValid, which drops a stale "DateFilter" error, and
        // notifies both date bindings.
        KeywordFilter = string.Empty;
        DateFromFilter = DateTime.Now;
        DateFromFilter = null;
        DateToFilter = DateTime.Now;
        DateToFilter = null;

        // Setting KeywordFilter to empty still installs a "Keyword" predicate, and that predicate
        // rejects events with a null Description. Clearing the dictionary here brings those events
        // back into view.
        filters.Clear();
        OnPropertyChanged(nameof(IsClearFilterEnabled));
        CollectionView.Refresh();
    }

    /// <summary>
    /// If filter name already exists we remove it from filter and then
    /// we add a new value in order to support two filters in one.
    /// Refresh the collection view.
    /// </summary>
    /// <param name="name" type="string">It is used to determine
    /// the name of filter.</param>
    /// <param name="predicate" type="System.Predicate&lt;Event&gt;">
    /// It a function used to filter.</param>
    private void AddFilterAndRefresh(string name, Predicate<Event> predicate)
    {
        // The dictionary is read and written only on the dispatcher thread, the same thread where
        // CollectionView runs FilterEvents. CollectionView must be assigned before any filter is
        // set.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            // The name is the key, so there is at most one predicate per name. For "Period", a new
            // date combination replaces the old one.
            if (filters.ContainsKey(name))
            {
                filters.Remove(name);
            }
                
            filters.Add(name, predicate);
            CollectionView.Refresh();
        }));
    }
    #endregion


    public string Error => null;

    /// <summary>
    /// Get error for a property.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public string this[string propertyName]
    {
        get
        {
            // Both date properties report the same range error, so both pickers show it together.
            if (propertyName == nameof(DateFromFilter) || propertyName == nameof(DateToFilter))
            {
                if (_errors.ContainsKey("DateFilter"))
                {
                    return _errors["DateFilter"];
                }
            }
            return null;
        }
    }

    public override void Awake()
    {
        // The flag is reset so a screen re-entered after OnExit can read again.
        _isCancelRequested = false;
        // A fresh collection is created each time the screen is entered. It is then cleared on the
        // dispatcher thread.
        Events = new System.Collections.ObjectModel.ObservableCollection<Event>();
        Application.Current.Dispatcher.Invoke(() =>
        {
            CollectionView = CollectionViewSource.GetDefaultView(Events);
            CollectionView.Filter = FilterEvents;
        });

        // update events clear
        Application.Current.Dispatcher.Invoke(ClearEvents);
            
        var isConnected = _deviceHandler.IsConnected();
        IsDeviceConnected = isConnected;
        // start reading events from device
        if (_readData.IsBusy)
        {
            return;
        }

        IsLoading = true;
        _readData.RunWorkerAsync();
    }

    private void ReadData(object sender, DoWorkEventArgs e)
    {
        if (IsDeviceConnected)
        {
            LoadActiveEvents();
            IsLoading = false;
        }
    }

    /// <summary>
    /// This also runs when ReadData skipped the read because no device was connected. The list is
    /// rebuilt from the stored ActiveAlarms only when its count differs from what is shown.
    /// </summary>
    private void ReadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // search changes
        var activeAlarms = ConstantsProperties.GetProduct().ActiveAlarms.Where(a => a.IsActive).ToList();
        if (activeAlarms.Count() != Events.Count())
        {
            LoadData();
        }

        IsLoading = false;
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
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    /// <summary>
    /// This can be called from the worker thread. Every change to Events is therefore marshalled to
    /// the dispatcher, because the collection is bound to the view.
    /// </summary>
    public void LoadData()
    {
        // Filter active alarms for energy
        var activeAlarms = ConstantsProperties.GetProduct().ActiveAlarms.Where(a => a.IsActive).ToList();

        foreach (var alarm in activeAlarms)
        {
            // Energy active alarm
            if (alarm.Details.Contains("RULE A"))
            {
                var alarmOperator = string.Empty;
                if (alarm.CustomAlarmIndex is not null)
                {
                    // The threshold is read from the device for each alarm. If it cannot be
                    // parsed, the "[Data]" placeholder is replaced with an empty string.
                    var pickupLevel = Utils.TryConvertToDecimal(_deviceHandler.ReadCustomAlarmForIndex(alarm.CustomAlarmIndex.Value).PickupThreshold, out var isParsed);
                    var alarmInfo = string.Empty;
                    if (alarm.NotificationData2 is not null)
                    {
                        ConstantsProperties.ActiveAlarmTableA?.TryGetValue(alarm.NotificationData2, out alarmInfo);
                    }
                    if (isParsed)
                    {
                        // Alarms listed as over-alarms get "> threshold", and all others get "<
                        // threshold". For example, a threshold of 50 gives "> 50" or "< 50".
                        alarmOperator = ConstantsProperties.ListOfOverAlarmsOnOption2().Contains(alarm.NotificationData2) ? $"> {pickupLevel}" : $"< {pickupLevel}";
                    }
                    // If there is no table entry for NotificationData2, or the table is null,
                    // Details becomes empty.
                    alarm.Details = (alarmInfo ?? string.Empty).Replace("[Data]", alarmOperator);
                }
            }
        }

        var events = _eventConverter.ConvertLibraryEventToUiEvent(activeAlarms);
        // Check if all the events are active in the GUI (which have only one entry in the list))
        foreach (var lastEvent in events.AsEnumerable().GroupBy(d => d.Id).Select(g => g.First()).Where(lastEvent => lastEvent.IsStart == true))
        {
            lastEvent.IsActive = true;
        }

        // clear gui table and add the newly filled one
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            Events.Clear();
        }));
        foreach (var eventItem in events)
        {
            // Each add refreshes the view, so filters apply as items arrive.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Events.Add(eventItem);
                CollectionView.Refresh();
            }));
        }
    }

    private void ClearEvents()
    {
        Events.Clear();
    }

    public override void OnExit()
    {
        _isCancelRequested = true;
        IsLoading = false;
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
        return _readData?.IsBusy ?? false;
    }

}
