/*
 * Chooses which of three alarm sub-view-models to show, based on the connected product's device
 * type. Initialize runs Init, which selects the energy, MCCB or basic child and calls Initialize
 * and then Awake on it. IsDeviceConnected must already be true, or nothing is selected. Exit
 * confirmation is passed only to the energy or MCCB child, while OnExit and OnPageUnloaded reach
 * all three children. The group-alarm accessors always work on the energy child, whichever child
 * is selected.
 */
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsAlarmsViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Computed from IsDeviceConnected, so that setter raises this property's notification too.
        /// </summary>
        public bool IsDeviceNotConnected => !IsDeviceConnected;

        private bool _isDeviceConnected;
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Assigning the current value again raises no notifications.
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged("IsDeviceConnected");
                    OnPropertyChanged("IsDeviceNotConnected");
                }
            }
        }

        public override void Awake() { }


        /// <summary>
        /// The three children are resolved once in the constructor and never replaced;
        /// SelectedViewModel always points at one of them or stays null.
        /// </summary>
        public SettingsAlarmsBasicViewModel BasicViewModel { get; }
        public SettingsAlarmsEnergyViewModel EnergyViewModel { get; }
        public SettingsAlarmsMccbViewModel MccbViewModel { get; }

        private AlarmBaseViewModel _selectedViewModel;

        /// <summary>
        /// No equality check, so every assignment notifies, including the three Is*DeviceConnected
        /// flags, which are computed from this value.
        /// </summary>
        public AlarmBaseViewModel SelectedViewModel
        {
            get => _selectedViewModel;
            set
            {
                _selectedViewModel = value;
                OnPropertyChanged("SelectedViewModel");
                OnPropertyChanged("IsBasicDeviceConnected");
                OnPropertyChanged("IsEnergyDeviceConnected");
                OnPropertyChanged("IsMccbDeviceConnected");
            }
        }

        /// <summary>
        /// Reference comparisons: while SelectedViewModel is null (before the first connected Init)
        /// all three flags are false, and at most one can be true.
        /// </summary>
        public bool IsBasicDeviceConnected => SelectedViewModel == BasicViewModel;
        public bool IsEnergyDeviceConnected => SelectedViewModel == EnergyViewModel;
        public bool IsMccbDeviceConnected => SelectedViewModel == MccbViewModel;

        /// <summary>
        /// Initialize the view
        /// </summary>
        private void Init()
        {
            // When disconnected, Init changes nothing, so a previously selected child stays
            // selected.
            if (IsDeviceConnected)
            {
                var product = ConstantsProperties.GetProduct();
                // Exact, case-sensitive string matches; any device type not in the energy or MCCB
                // lists falls through to the basic child.
                if (product.DeviceType == "ACB Sentinel Energy LSI" || product.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    SelectedViewModel = EnergyViewModel;
                    EnergyViewModel.Initialize();
                    EnergyViewModel.Awake();
                }
                else if (product.DeviceType == "MCCB LSIG"
                    || product.DeviceType == "MCCB LSnI" || product.DeviceType == "MCCB LSI"
                    || product.DeviceType == "MCCB LSI Neutral" || product.DeviceType == "MCCB LSI Plus"
                    || product.DeviceType == "MCCB LSI Plus AB" || product.DeviceType == "MCCB Energy")
                {
                    SelectedViewModel = MccbViewModel;
                    MccbViewModel.Initialize();
                    MccbViewModel.Awake();
                }
                else
                {
                    SelectedViewModel = BasicViewModel;
                    BasicViewModel.Initialize();
                    BasicViewModel.Awake();
                }
            }
        }

        /// <summary>
        /// Show dialog to confirm before exiting page if there is unsaved modification
        /// Returns true if there were unsaved modification and dialog confirmation is displayed
        /// Returns false if there is no unsaved modification and dialog confirmation is not displayed
        /// </summary>
        /// <param name="changeViewAfterConfirmation"></param>
        /// <returns></returns>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            // && binds tighter than ||, so this is true only when connected, the selected child's
            // exact runtime type is energy or MCCB, and that child's own ShowExitConfirmation
            // returned true. Short-circuiting means a child is asked only when the type matches. A
            // basic selection always returns false, meaning no dialog was shown.
            return IsDeviceConnected && SelectedViewModel != null && SelectedViewModel.GetType() == typeof(SettingsAlarmsEnergyViewModel) && EnergyViewModel.ShowExitConfirmation(changeViewAfterConfirmation)
                    || IsDeviceConnected && SelectedViewModel != null && SelectedViewModel.GetType() == typeof(SettingsAlarmsMccbViewModel) && MccbViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
        }

        public SettingsAlarmsViewModel()
        {
            // Dependencies come from the static container rather than constructor parameters; each
            // child is whatever the container returns for its type.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            BasicViewModel = serviceProvider.GetRequiredService<SettingsAlarmsBasicViewModel>();
            EnergyViewModel = serviceProvider.GetRequiredService<SettingsAlarmsEnergyViewModel>();
            MccbViewModel = serviceProvider.GetRequiredService<SettingsAlarmsMccbViewModel>();
        }

        /// <summary>
        /// Same forwarding as OnExit: every child is told to exit, selected or not.
        /// </summary>
        public void OnPageUnloaded()
        {
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbViewModel.OnExit();
        }

        public override void OnExit()
        {
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbViewModel.OnExit();
        }

        public override void Initialize()
        {
            Init();
            // ChangePopUpVisibility toggles, so it is called only when a popup is visible, to
            // close it after the page initializes.
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        /// <summary>
        /// name of the view model, not breaker`s alarm name
        /// </summary>
        public override string Name
        {
            get
            {
                return "SettingsAlarmsViewModel";
            }
        }

        public override string Title
        {
            get
            {
                return "SettingsAlarmsViewModel";
            }
        }

        /// <summary>
        /// Group alarms are read and written directly on the energy child, whatever
        /// SelectedViewModel is.
        /// </summary>
        internal List<GroupAlarmSetting> GetGroupAlarms()
        {
            return EnergyViewModel.GroupAlarms;
        }

        internal void SetGroupAlarms(List<GroupAlarmSetting> alarms)
        {
            EnergyViewModel.GroupAlarms = alarms;
        }

        internal void SetViewGroupAlarmAction(Action viewGroupAlarm)
        {
            EnergyViewModel.SetViewGroupAlarmAction(viewGroupAlarm);
        }
    }
}
