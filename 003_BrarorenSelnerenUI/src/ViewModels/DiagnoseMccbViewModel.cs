/*
 * Hosts three diagnostic tabs, for active alarms, history and counters, whose view models it
 * resolves from the static service provider. Selecting a tab through its property deselects the
 * other two, exits their view models and wakes the chosen one. Awake here selects the alarms tab
 * by default. The connection state set here is copied to all three children, and this view model
 * counts as busy while any child is loading.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DiagnoseMccbViewModel : DiagnoseBaseViewModel
    {
        private bool _isDeviceConnected;
        private bool _isActiveAlarmsSelected;
        private bool _isHistorySelected;
        private bool _isCountersSelected;

        public bool IsDeviceNotConnected
        {
            get => !IsDeviceConnected;
        }
        public DiagnoseMccbActiveAlarmViewModel ActiveAlarmsViewModel { get; }

        public DiagnoseMccbHistoryViewModel DiagnoseMccbHistoryViewModel { get; }

        public DiagnoseMccbCountersViewModel DiagnoseMccbCountersViewModel { get; }

        public bool IsActiveAlarmsSelected
        {
            get => _isActiveAlarmsSelected;
            // Setting true clears the other two flags through their setters. Those calls pass
            // false, so they run no Awake or OnExit, and only the alarms tab is woken. Setting
            // false only clears the flag and does not exit the tab.
            set
            {
                if (value)
                {
                    IsHistorySelected = false;
                    IsCountersSelected = false;
                    DiagnoseMccbHistoryViewModel.OnExit();
                    DiagnoseMccbCountersViewModel.OnExit();
                    this.ActiveAlarmsViewModel.Awake();
                }
                _isActiveAlarmsSelected = value;
                OnPropertyChanged("IsActiveAlarmsSelected");
            }
        }

        public bool IsHistorySelected
        {
            get => _isHistorySelected;
            // Same pattern as IsActiveAlarmsSelected; setting true on an already selected tab
            // calls the history Awake again, which starts a new read only if its worker is idle.
            set
            {
                if (value)
                {
                    IsActiveAlarmsSelected = false;
                    IsCountersSelected = false;
                    ActiveAlarmsViewModel.OnExit();
                    DiagnoseMccbCountersViewModel.OnExit();
                    DiagnoseMccbHistoryViewModel.Awake();
                }
                _isHistorySelected = value;
                OnPropertyChanged("IsHistorySelected");
            }
        }

        public bool IsCountersSelected
        {
            get => _isCountersSelected;
            set
            {
                if (value)
                {
                    IsHistorySelected = false;
                    IsActiveAlarmsSelected = false;
                    ActiveAlarmsViewModel.OnExit();
                    DiagnoseMccbHistoryViewModel.OnExit();
                    DiagnoseMccbCountersViewModel.Awake();
                }
                _isCountersSelected = value;
                OnPropertyChanged("IsCountersSelected");
            }
        }

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            // Children are updated only when the value changes, so a child set directly to another
            // value keeps it until the parent's value changes.
            set
            {
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged("IsDeviceConnected");
                    OnPropertyChanged("IsDeviceNotConnected");
                    ActiveAlarmsViewModel.IsDeviceConnected = IsDeviceConnected;
                    DiagnoseMccbHistoryViewModel.IsDeviceConnected = IsDeviceConnected;
                    DiagnoseMccbCountersViewModel.IsDeviceConnected = IsDeviceConnected;
                }
            }
        }

        /// <summary>
        /// Children are resolved here, so the selection setters and IsDeviceConnected can reach
        /// them as soon as construction ends.
        /// </summary>
        public DiagnoseMccbViewModel()
        {
            IServiceProvider serviceProvider = DependencyInjection.ServiceProvider;
            ActiveAlarmsViewModel = serviceProvider.GetRequiredService<DiagnoseMccbActiveAlarmViewModel>();
            DiagnoseMccbHistoryViewModel = serviceProvider.GetRequiredService<DiagnoseMccbHistoryViewModel>();
            DiagnoseMccbCountersViewModel = serviceProvider.GetRequiredService<DiagnoseMccbCountersViewModel>();
        }

        public override string Name => "DiagnoseMccbViewModel";

        public override string Title => "DiagnoseMccbViewModel";


        public override void Awake()
        {
            DiagnoseMccbHistoryViewModel.OnExit();
            DiagnoseMccbCountersViewModel.OnExit();
            ActiveAlarmsViewModel.Awake();
            // Backing fields are set directly to avoid the setter, which would call OnExit on the
            // other tabs again and Awake on the alarms tab a second time.
            _isActiveAlarmsSelected = true;
            _isHistorySelected = false;
            _isCountersSelected = false;
            OnPropertyChanged("IsActiveAlarmsSelected");
            OnPropertyChanged("IsHistorySelected");
            OnPropertyChanged("IsCountersSelected");
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Exits every child, whichever tab is selected, and leaves the selection flags unchanged.
        /// </summary>
        public override void OnExit()
        {
            ActiveAlarmsViewModel.OnExit();
            DiagnoseMccbHistoryViewModel.OnExit();
            DiagnoseMccbCountersViewModel.OnExit();
        }

        public override void ReloadData()
        {
        }

        public override void ResetValues()
        {
        }

        public override bool IsBusyLoadingData()
        {
            // Busy if any child reports busy; evaluation stops at the first child that does.
            return ActiveAlarmsViewModel.IsBusyLoadingData() || DiagnoseMccbHistoryViewModel.IsBusyLoadingData() || DiagnoseMccbCountersViewModel.IsBusyLoadingData();
        }
    }
}
