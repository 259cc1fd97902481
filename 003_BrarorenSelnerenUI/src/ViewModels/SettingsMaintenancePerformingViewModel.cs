/*
 * Backs the pop-up where the user records a maintenance session as preventive, corrective or
 * other, for the settings maintenance page that created it. The three radio results feed
 * IsSaveToBreakerButtonEnabled, and each setter announces that property again so the enabled state
 * follows every change. Saving shows a synchronisation pop-up and writes the current time, as
 * seconds since 1 January 2000, with the chosen type to the device. Five seconds later a one-shot
 * timer hides the pop-up and calls CommandSaveToBreakerCompleted on the page. Cancel and the close
 * cross only hide the pop-up.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows.Input;
using System.Windows.Threading;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsMaintenancePerformingViewModel : BaseViewModel
    {
        private ICommand _saveToBreakerCommand;
        private ICommand _cancelCommand;
        private ICommand _closeFromXCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private readonly SettingsMaintenanceBaseViewModel _settingsMaintenanceViewModel;
        private bool _radioMaintenanceTypePreventiveResult;
        private bool _radioMaintenanceTypeCorrectiveResult;
        private bool _radioMaintenanceTypeOtherResult;

        public bool RadioMaintenanceTypePreventiveResult
        {
            get => _radioMaintenanceTypePreventiveResult;
            set
            {
                _radioMaintenanceTypePreventiveResult = value;
                OnPropertyChanged("RadioMaintenanceTypePreventiveResult");
                OnPropertyChanged("IsSaveToBreakerButtonEnabled");
            }
        }

        public bool RadioMaintenanceTypeCorrectiveResult
        {
            get => _radioMaintenanceTypeCorrectiveResult;
            set
            {
                _radioMaintenanceTypeCorrectiveResult = value;
                OnPropertyChanged("RadioMaintenanceTypeCorrectiveResult");
                OnPropertyChanged("IsSaveToBreakerButtonEnabled");
            }
        }

        public bool RadioMaintenanceTypeOtherResult
        {
            get => _radioMaintenanceTypeOtherResult;
            set
            {
                _radioMaintenanceTypeOtherResult = value;
                OnPropertyChanged("RadioMaintenanceTypeOtherResult");
                OnPropertyChanged("IsSaveToBreakerButtonEnabled");
            }
        }

        /// <summary>
        /// True when at least one maintenance type is chosen; it has no field of its own, so the
        /// three radio setters raise its change notification.
        /// </summary>
        public bool IsSaveToBreakerButtonEnabled
        {
            get => RadioMaintenanceTypePreventiveResult || RadioMaintenanceTypeCorrectiveResult ||
                   RadioMaintenanceTypeOtherResult;
        }

        public ICommand SaveToBreakerCommand
        {
            get => _saveToBreakerCommand;
            set
            {
                _saveToBreakerCommand = value;
                OnPropertyChanged("SaveToBreakerCommand");
            }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged("CloseFromXCommand");
            }
        }

        /// <summary>
        /// The parent page's Name is appended so each page gets its own pop-up; it is read without
        /// a null check, so the parent must be set whenever Name is read.
        /// </summary>
        public override string Name
        {
            get => "SettingsMaintenancePerformingViewModel" + _settingsMaintenanceViewModel.Name;
        }
        public override string Title { get => "SettingsMaintenancePerformingViewModel"; }

        public SettingsMaintenancePerformingViewModel(SettingsMaintenanceBaseViewModel settingsMaintenanceViewModel)
        {
            // Set through the properties, so change notification for the save button is raised
            // already during construction.
            RadioMaintenanceTypePreventiveResult = false;
            RadioMaintenanceTypeCorrectiveResult = false;
            RadioMaintenanceTypeOtherResult = false;

            _settingsMaintenanceViewModel = settingsMaintenanceViewModel;

            CancelCommand = new RelayCommand((x) => { CancelButtonClick(); }, null);
            CloseFromXCommand = new RelayCommand((x) => { CancelButtonClick(); }, null);
            SaveToBreakerCommand = new RelayCommand((x) => { SaveToBreakerButtonClick(); }, null);

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
        }

        /// <summary>
        /// Clears all three choices each time the pop-up is initialised, so the save button starts
        /// disabled.
        /// </summary>
        public override void Initialize()
        {
            RadioMaintenanceTypePreventiveResult = false;
            RadioMaintenanceTypeCorrectiveResult = false;
            RadioMaintenanceTypeOtherResult = false;
        }

        private void CancelButtonClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility(false);
        }

        /// <summary>
        /// The synchronisation pop-up is shown and the five-second timer started before the device
        /// call; the object ChangePopUp returns is cast back to set the maintenance title.
        /// </summary>
        private void SaveToBreakerButtonClick()
        {
            var dispatcherTimer = new DispatcherTimer();

            dispatcherTimer.Tick += (sender, e) =>
            {
                dispatcherTimer.Stop();
                _mainWindowViewModel.ChangePopUpVisibility(false);
                _settingsMaintenanceViewModel.CommandSaveToBreakerCompleted();
            };

            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);

            var maintenanceProcessControl =
                _mainWindowViewModel.ChangePopUp(new SettingsMaintenancePerformingSynchronisationViewModel(), true, true);

            ((SettingsMaintenancePerformingSynchronisationViewModel)maintenanceProcessControl)
                .SetTitleForMaintenance();

            dispatcherTimer.Start();

            _deviceHandler.SaveMaintenanceSessionData(ConvertCurrentDateToSeconds(),
                ConvertMaintenanceType.GetMaintenanceTypeFromEnum(GetMaintenanceType()));
        }

        /// <summary>
        /// Seconds from midnight on 1 January 2000 to the local current time; for example,
        /// 2000-01-02 00:00:00 gives 86400. Convert.ToInt64 rounds fractional seconds to the
        /// nearest whole number, with ties going to the even value.
        /// </summary>
        protected long ConvertCurrentDateToSeconds()
        {
            var originDate = new DateTime(2000, 1, 1);
            return Convert.ToInt64((DateTime.Now - originDate).TotalSeconds);
        }

        /// <summary>
        /// Get the user entered maintenance type
        /// </summary>
        
        protected EMaintenanceType GetMaintenanceType()
        {
            // Checked in the order preventive, corrective, other, so the first true flag wins.
            // With none set, the result is -1 cast to EMaintenanceType, which matches none of the
            // three chosen values, and an info line is logged instead of throwing.
            var maintenanceType = (EMaintenanceType) (-1);

            if (RadioMaintenanceTypePreventiveResult)
            {
                maintenanceType = EMaintenanceType.Preventive;
            }
            else if (RadioMaintenanceTypeCorrectiveResult)
            {
                maintenanceType = EMaintenanceType.Corrective;
            }
            else if (RadioMaintenanceTypeOtherResult)
            {
                maintenanceType = EMaintenanceType.Other;
            }
            else
            {
                LogManager.GetCurrentClassLogger().Info("This case should never happen (SettingsMaintenancePerformingViewModel - GetMaintenanceType)");
            }

            return maintenanceType;
        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
