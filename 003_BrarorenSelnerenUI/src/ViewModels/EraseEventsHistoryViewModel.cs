/*
 * Backs the pop-up where the user picks which kinds of device event history to erase, with the
 * option to save them to a file first. Eight *Selected flags hold the choice. Eight visibility
 * flags limit what Initialize and SelectAll allow, and the computed IsEraseButtonEnabled is true
 * while any selection is set. The erase command swaps in a delete animation pop-up and waits five
 * seconds on a dispatcher timer. It then runs the save and the product-specific erase on a
 * background thread, and only after that work ends are the two finish callbacks invoked and null
 * passed to ChangePopUpVisibility.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class EraseEventsHistoryViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Resolved from the service provider in the constructor; used both to show the delete
        /// animation pop-up and to pass null to ChangePopUpVisibility when the flow ends or is
        /// cancelled.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Created directly rather than taken from the container, and only used when
        /// SaveToFileBeforeErase is set at erase time.
        /// </summary>
        private readonly IEventSaverHelper _eventSaverHelper;
        private ICommand _eraseCommand;
        /// <summary>
        /// Two separate finish callbacks, each set by its own setter and each invoked only if not
        /// null after the erase completes, so two callers can be notified independently.
        /// </summary>
        private Action _eraseFinishedAction;
        private Action _eraseFinishedActionForConfigurationPage;

        private bool _alarmsSelected;
        private bool _customAlarmSelected;
        private bool _diagnosticsSelected;
        private bool _errorsSelected;
        private bool _operationsSelected;
        private bool _settingsSelected;
        private bool _tripsSelected;
        private bool _productTestsSelected;

        /// <summary>
        /// Visibility flags decide which categories SelectAll may tick; after Initialize every one
        /// is true except the custom alarm option.
        /// </summary>
        private bool _isAlarmsVisible;
        private bool _isCustomAlarmOpionVisible;
        private bool _isDiagnosticsVisible;
        private bool _isErrorsVisible;
        private bool _isOperationsVisible;
        private bool _isSettingsVisible;
        private bool _isProductTestsVisible;
        private bool _isTripsVisible;
        private ICommand _cancelCommand;
        private ICommand _closeFromXCommand;

        #endregion

        #region Constructors

        public EraseEventsHistoryViewModel()
        {
            // CancelCommand and CloseFromXCommand both lead to ClosePopUp, and the command
            // parameter is ignored by every command here.
            EraseCommand = new RelayCommand((x) => EraseHistory());
            CancelCommand = new RelayCommand((x) => ClosePopUp());
            SelectAllCommand = new RelayCommand((x) => SelectAll());
            CloseFromXCommand = new RelayCommand((y) => ClosePopUp());

            // Needs the static service provider to be built before this view model is created;
            // GetRequiredService throws if MainWindowViewModel or IDeviceHandler is not
            // registered.
            var diContainer = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = diContainer.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = diContainer.GetRequiredService<IDeviceHandler>();
            _eventSaverHelper = new EventSaverHelper();
        }

        #endregion Constructors

        #region Properties

        public ICommand EraseCommand
        {
            get => _eraseCommand;
            set
            {
                _eraseCommand = value;
                OnPropertyChanged(nameof(EraseCommand));
            }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }


        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged(nameof(CloseFromXCommand));
            }
        }

        /// <summary>
        /// Unlike the other commands this is an auto-property, so replacing it sends no change
        /// notification.
        /// </summary>
        public ICommand SelectAllCommand { get; set; }

        public bool AlarmsSelected
        {
            get => _alarmsSelected;
            set
            {
                _alarmsSelected = value;
                // IsEraseButtonEnabled has no setter of its own, so each *Selected setter raises
                // its notification to make the view re-read it.
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(AlarmsSelected));
            }
        }

        public bool CustomAlarmSelected
        {
            get => _customAlarmSelected;
            set
            {
                _customAlarmSelected = value;
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(CustomAlarmSelected));
            }
        }

        public bool ErrorsSelected
        {
            get => _errorsSelected;
            set
            {
                _errorsSelected = value;
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(ErrorsSelected));
            }
        }

        public bool DiagnosticsSelected
        {
            get => _diagnosticsSelected;
            set
            {
                _diagnosticsSelected = value;
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(DiagnosticsSelected));
            }
        }

        public bool IsAlarmsVisible
        {
            get => _isAlarmsVisible;
            set
            {
                _isAlarmsVisible = value;
                OnPropertyChanged("IsAlarmsVisible");
            }
        }

        public bool IsCustomAlarmOptionVisible
        {
            get => _isCustomAlarmOpionVisible;
            set
            {
                _isCustomAlarmOpionVisible = value;
                OnPropertyChanged("IsCustomAlarmOptionVisible");
            }
        }

        public bool IsDiagnosticsVisible
        {
            get => _isDiagnosticsVisible;
            set
            {
                _isDiagnosticsVisible = value;
                OnPropertyChanged("IsDiagnosticsVisible");
            }
        }

        /// <summary>
        /// Recomputed on every read: true while at least one of the eight selections is set, e.g.
        /// only AlarmsSelected true gives true, while all false, as after Initialize, gives false.
        /// </summary>
        public bool IsEraseButtonEnabled => TripsSelected || AlarmsSelected || ErrorsSelected || DiagnosticsSelected || OperationsSelected || SettingsSelected || CustomAlarmSelected || ProductTestsSelected;

        public bool IsErrorsVisible
        {
            get => _isErrorsVisible;
            set
            {
                _isErrorsVisible = value;
                OnPropertyChanged("IsErrorsVisible");
            }
        }

        public bool IsOperationsVisible
        {
            get => _isOperationsVisible;
            set
            {
                _isOperationsVisible = value;
                OnPropertyChanged("IsOperationsVisible");
            }
        }

        public bool IsSettingsVisible
        {
            get => _isSettingsVisible;
            set
            {
                _isSettingsVisible = value;
                OnPropertyChanged("IsSettingsVisible");
            }
        }

        public bool IsProductTestsVisible
        {
            get => _isProductTestsVisible;
            set
            {
                _isProductTestsVisible = value;
                OnPropertyChanged(nameof(IsProductTestsVisible));
            }
        }

        public bool IsTripsVisible
        {
            get => _isTripsVisible;
            set
            {
                _isTripsVisible = value;
                OnPropertyChanged("IsTripsVisible");
            }
        }

        public override string Name => nameof(EraseEventsHistoryViewModel);

        public bool OperationsSelected
        {
            get => _operationsSelected;
            set
            {
                _operationsSelected = value;
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(OperationsSelected));
            }
        }

        public bool SettingsSelected
        {
            get => _settingsSelected;
            set
            {
                _settingsSelected = value;
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(SettingsSelected));
            }
        }

        /// <summary>
        /// Read inside the background task at erase time; as an auto-property it raises no change
        /// notification, so changes made from code are not pushed to the view.
        /// </summary>
        public bool SaveToFileBeforeErase { get; set; }

        public override string Title => nameof(EraseEventsHistoryViewModel);

        public bool TripsSelected
        {
            get => _tripsSelected;
            set
            {
                _tripsSelected = value;
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(TripsSelected));
            }
        }

        public bool ProductTestsSelected
        {
            get => _productTestsSelected;
            set
            {
                _productTestsSelected = value;
                OnPropertyChanged(nameof(IsEraseButtonEnabled));
                OnPropertyChanged(nameof(ProductTestsSelected));
            }
        }

        #endregion Properties

        #region Methods

        public override void Awake()
        {

        }

        public void SetEraseFinishedAction(Action eraseFinishedAction)
        {
            _eraseFinishedAction = eraseFinishedAction;
        }

        public void SetEraseFinishedActionForConfigurationPage(Action eraseFinishedActionForConfigurationPage)
        {
            _eraseFinishedActionForConfigurationPage = eraseFinishedActionForConfigurationPage;
        }

        /// <summary>
        /// Restores defaults each time the pop-up is set up: the visibility flags are set first,
        /// then every selection is cleared, which also drives IsEraseButtonEnabled to false.
        /// </summary>
        public override void Initialize()
        {
            IsAlarmsVisible = true;
            IsCustomAlarmOptionVisible = false;
            IsDiagnosticsVisible = true;
            IsErrorsVisible = true;
            IsOperationsVisible = true;
            IsSettingsVisible = true;
            IsTripsVisible = true;
            IsProductTestsVisible = true;
            TripsSelected = false;
            ProductTestsSelected = false;
            AlarmsSelected = false;
            ErrorsSelected = false;
            DiagnosticsSelected = false;
            OperationsSelected = false;
            SettingsSelected = false;
            CustomAlarmSelected = false;
        }

        /// <summary>
        /// Copies each visibility flag into its selection, so hidden categories stay unselected;
        /// after Initialize this ticks seven categories and leaves CustomAlarmSelected false.
        /// </summary>
        private void SelectAll()
        {
            TripsSelected = IsTripsVisible;
            ProductTestsSelected = IsProductTestsVisible;
            AlarmsSelected = IsAlarmsVisible;
            ErrorsSelected = IsErrorsVisible;
            DiagnosticsSelected = IsDiagnosticsVisible;
            OperationsSelected = IsOperationsVisible;
            SettingsSelected = IsSettingsVisible;
            CustomAlarmSelected = IsCustomAlarmOptionVisible;
        }

        public override void OnExit()
        {
        }

        private void ClosePopUp() => _mainWindowViewModel.ChangePopUpVisibility(null);

        /// <summary>
        /// Runs on a thread-pool thread so the save and device calls do not block the dispatcher;
        /// the selection properties are read from that thread when each call runs.
        /// </summary>
        private async Task EraseHistoryAsync()
        {
            await Task.Run(() =>
            {
                string deviceType = string.Empty;

                if (SaveToFileBeforeErase)
                {
                    _eventSaverHelper.Save(TripsSelected, AlarmsSelected, ErrorsSelected,
                        DiagnosticsSelected, OperationsSelected, SettingsSelected, CustomAlarmSelected, ProductTestsSelected);
                }

                // Null-conditional: if GetProduct returns null, deviceType is null and is passed
                // on as such to both product checks.
                deviceType = ConstantsProperties.GetProduct()?.DeviceType;

                // Keyed by the result of each product check; the indexer overwrites a repeated
                // key, so the Energy entry wins when both checks give the same value. Example:
                // MCCB true and ACB false gives {true: MCCB, false: Energy} and the MCCB erase
                // runs, while both false leaves no true key and the generic erase below runs.
                var methodsMap = new Dictionary<bool, Action>
                {
                    [ProductService.IsProductMCCBSmart(deviceType)] = () => _deviceHandler.EraseEventsHistoryForMCCBSmart(TripsSelected, AlarmsSelected),
                    [ProductService.IsProductACBEnergy(deviceType)] = () => _deviceHandler.EraseEventsHistoryForEnergy(TripsSelected, AlarmsSelected, ErrorsSelected,
                    DiagnosticsSelected, OperationsSelected, SettingsSelected, CustomAlarmSelected, ProductTestsSelected),
                };

                // Returning after the specific erase keeps the generic erase from also running.
                if (methodsMap.TryGetValue(true, out Action method))
                {
                    method();
                    return;
                }

                // Path for any other product; CustomAlarmSelected is not passed here, and the MCCB
                // path above passes only trips and alarms.
                _deviceHandler.EraseEventsHistory(TripsSelected, AlarmsSelected, ErrorsSelected,
                    DiagnosticsSelected, OperationsSelected, SettingsSelected, ProductTestsSelected);
            });
        }

        private void EraseHistory()
        {
            // A new timer per click; the Tick handler stops it first, so it fires once, five
            // seconds after Start.
            DispatcherTimer myDispatchTimer = new DispatcherTimer();
            myDispatchTimer.Tick += async (sender, e) =>
            {
                myDispatchTimer.Stop();
                // The Tick handler runs on the dispatcher thread, so after this await the
                // callbacks and the pop-up call resume on that thread; if the erase throws, they
                // are not reached.
                await EraseHistoryAsync();
                _eraseFinishedAction?.Invoke();
                _eraseFinishedActionForConfigurationPage?.Invoke();
                _mainWindowViewModel.ChangePopUpVisibility(null);
            };
            myDispatchTimer.Interval = new TimeSpan(0, 0, 5);
            // Shows the delete animation before the timer starts; the as cast yields null if
            // ChangePopUp returns another type, and the next line would then throw.
            var deleteAnimationViewModel = _mainWindowViewModel.ChangePopUp(new DeleteAnimationViewModel(), true, true) as DeleteAnimationViewModel;
            deleteAnimationViewModel.SetButtonOption(ConfigurationResetAndEraseOption.EraseAnimationButton);
            myDispatchTimer.Start();
        }
        #endregion Methods
    }
}
