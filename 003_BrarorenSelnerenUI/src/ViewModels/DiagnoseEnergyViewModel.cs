/*
 * Hosts three diagnostic child view models (active alarms, event history and counters), resolved
 * from the global service provider, and switches between them as tabs. Selecting a tab through its
 * flag clears the other two flags, calls OnExit on the other two children and Awake on the chosen
 * one. Connection changes are pushed to all three children, and this model reports itself busy
 * while any child is loading.
 */
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Common.Dependency;
using System;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DiagnoseEnergyViewModel : DiagnoseBaseViewModel
    {
        private bool _isDeviceConnected;

        public DiagnoseEnergyActiveAlarmViewModel ActiveAlarmsViewModel { get; }
        public DiagnoseEnergyHistoryViewModel DiagnoseEnergyHistoryViewModel { get; }

        public DiagnoseAcbCountersViewModel DiagnoseAcbCountersViewModel { get; }
        public bool IsDeviceNotConnected => !IsDeviceConnected;

        private bool _isActiveAlarmsSelected;
        /// <summary>
        /// Only a true value triggers the switch. Setting the other flags false runs their setters
        /// with false, which just store and raise. Setting true on a tab that is already selected
        /// still calls Awake again.
        /// </summary>
        public bool IsActiveAlarmsSelected
        {
            get => _isActiveAlarmsSelected;
            set
            {
                if (value)
                {
                    IsHistorySelected = false;
                    IsCountersSelected = false;
                    DiagnoseEnergyHistoryViewModel.OnExit();
                    DiagnoseAcbCountersViewModel.OnExit();
                    ActiveAlarmsViewModel.Awake();
                }
                _isActiveAlarmsSelected = value;
                OnPropertyChanged(nameof(IsActiveAlarmsSelected));
            }
        }

        private bool _isCountersSelected;
        /// <summary>
        /// Setting false only stores the flag and raises the change.
        /// </summary>
        public bool IsCountersSelected
        {
            get => _isCountersSelected;
            set
            {
                if (value)
                {
                    IsHistorySelected = false;
                    // Both other flags are cleared. The alarms and history setters likewise
                    // clear the other two flags when their own tab is selected.
                    IsActiveAlarmsSelected = false;
                    ActiveAlarmsViewModel.OnExit();
                    DiagnoseEnergyHistoryViewModel.OnExit();
                    DiagnoseAcbCountersViewModel.Awake();
                }
                _isCountersSelected = value;
                OnPropertyChanged(nameof(IsCountersSelected));
            }
        }

        private bool _isHistorySelected;
        /// <summary>
        /// Selecting history calls its Awake, which clears the shown events and starts a new read
        /// if the worker is idle.
        /// </summary>
        public bool IsHistorySelected
        {
            get => _isHistorySelected;
            set
            {
                if (value)
                {
                    IsActiveAlarmsSelected = false;
                    IsCountersSelected = false;
                    ActiveAlarmsViewModel.OnExit();
                    DiagnoseAcbCountersViewModel.OnExit();
                    DiagnoseEnergyHistoryViewModel.Awake();
                }
                _isHistorySelected = value;
                OnPropertyChanged(nameof(IsHistorySelected));
            }
        }

        /// <summary>
        /// Children are updated only when the value actually changes, so repeating the same state
        /// sends nothing to them.
        /// </summary>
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
                    ActiveAlarmsViewModel.IsDeviceConnected = IsDeviceConnected;
                    DiagnoseEnergyHistoryViewModel.IsDeviceConnected = IsDeviceConnected;
                    DiagnoseAcbCountersViewModel.IsDeviceConnected = IsDeviceConnected;
                }
            }
        }

        /// <summary>
        /// The children are resolved once here and kept for the lifetime of this view model.
        /// </summary>
        public DiagnoseEnergyViewModel()
        {
            IServiceProvider services = DependencyInjection.ServiceProvider;
            ActiveAlarmsViewModel = services.GetRequiredService<DiagnoseEnergyActiveAlarmViewModel>();
            DiagnoseEnergyHistoryViewModel = services.GetRequiredService<DiagnoseEnergyHistoryViewModel>();
            DiagnoseAcbCountersViewModel = services.GetRequiredService<DiagnoseAcbCountersViewModel>();
        }

        public override string Name => "DiagnoseEnergyViewModel";

        public override string Title => "DiagnoseEnergyViewModel";

        /// <summary>
        /// Assigning the backing fields instead of the properties skips the setters' OnExit and
        /// Awake calls, so only the alarms child is woken. The three change notifications keep the
        /// tab bindings in sync.
        /// </summary>
        public override void Awake()
        {
            ActiveAlarmsViewModel.Awake();
            _isActiveAlarmsSelected = true;
            _isHistorySelected = false;
            _isCountersSelected = false;
            OnPropertyChanged(nameof(IsActiveAlarmsSelected));
            OnPropertyChanged(nameof(IsHistorySelected));
            OnPropertyChanged(nameof(IsCountersSelected));
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Exits all three children, whichever tab is selected.
        /// </summary>
        public override void OnExit()
        {
            ActiveAlarmsViewModel.OnExit();
            DiagnoseEnergyHistoryViewModel.OnExit();
            DiagnoseAcbCountersViewModel.OnExit();
        }

        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }

        /// <summary>
        /// True while any child is still loading.
        /// </summary>
        public override bool IsBusyLoadingData() => ActiveAlarmsViewModel.IsBusyLoadingData() || DiagnoseEnergyHistoryViewModel.IsBusyLoadingData() || DiagnoseAcbCountersViewModel.IsBusyLoadingData();
    }
}
