/// <summary>
/// Represents the view model for resetting counters on devices.
/// Inherits from <see cref="BaseViewModel"/>.
/// </summary>
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Keeps one selection flag per counter kind and two complementary flags for the device family,
    /// and turns a Reset click into a device-specific reset call behind a timed delete-animation
    /// popup.
    /// </summary>
    public class ResetOfCounterViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Supplied through SetResetFinishedAction and run once from the timer tick after a reset;
        /// it may stay null, so it is invoked with the null-conditional operator.
        /// </summary>
        private Action _resetFinishedAction;
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _cancelCommand;
        private ICommand _closeFromXCommand;
        private ICommand _resetCommand;
        private string _deviceType;
        private bool _customAlarmSelected;
        private bool _OACSelected;
        private bool _AXALSelected;
        private bool _energySelected;
        private bool _isPreTripAlarmOptionVisible;
        /// <summary>
        /// Kept as the exact opposite of IsMccbElectronicsConnected by SetDeviceType. Neither is
        /// derived from the other, so both setters must be called together to stay consistent.
        /// </summary>
        private bool _isNotMccbElectronicsConnected;
        private bool _isMccbElectronicsConnectec;
        private bool _preTripAlarmSelected;
        private bool _tripSelected;

        public ICommand SelectAllCommand { get; set; }

        public ICommand ResetCommand
        {
            get => _resetCommand;
            set
            {
                _resetCommand = value;
                OnPropertyChanged(nameof(ResetCommand));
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
        /// Every selection setter raises IsResetButtonEnabled as well as its own name, because that
        /// property is computed and has no setter of its own to announce changes.
        /// </summary>
        public bool EnergySelected
        {
            get => _energySelected;
            set
            {
                _energySelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged(nameof(EnergySelected));
            }
        }

        public bool OACSelected
        {
            get => _OACSelected;
            set
            {
                _OACSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged(nameof(OACSelected));
            }
        }

        public bool AXALSelected
        {
            get => _AXALSelected;
            set
            {
                _AXALSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged(nameof(AXALSelected));
            }
        }

        public bool TripSelected
        {
            get => _tripSelected;
            set
            {
                _tripSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged(nameof(TripSelected));
            }
        }

        public bool CustomAlarmSelected
        {
            get => _customAlarmSelected;
            set
            {
                _customAlarmSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged(nameof(CustomAlarmSelected));
            }
        }

        public bool PreTripAlarmSelected
        {
            get => _preTripAlarmSelected;
            set
            {
                _preTripAlarmSelected = value;
                OnPropertyChanged(nameof(IsResetButtonEnabled));
                OnPropertyChanged(nameof(PreTripAlarmSelected));
            }
        }

        /// <summary>
        /// Becomes true only in SetDeviceType, for MCCB smart, ACB energy and ACB basic devices,
        /// and is set back to false only by Initialize.
        /// </summary>
        public bool IsPreTripAlarmOptionVisible
        {
            get => _isPreTripAlarmOptionVisible;
            set
            {
                _isPreTripAlarmOptionVisible = value;
                OnPropertyChanged(nameof(IsPreTripAlarmOptionVisible));
            }
        }

        public bool IsNotMccbElectronicsConnected
        {
            get => _isNotMccbElectronicsConnected;
            set
            {
                _isNotMccbElectronicsConnected = value;
                OnPropertyChanged(nameof(IsNotMccbElectronicsConnected));
            }
        }

        public bool IsMccbElectronicsConnected
        {
            get => _isMccbElectronicsConnectec;
            set
            {
                _isMccbElectronicsConnectec = value;
                OnPropertyChanged(nameof(IsMccbElectronicsConnected));
            }
        }

        public string DeviceType
        {
            get => _deviceType;
            set
            {
                _deviceType = value;
                OnPropertyChanged(nameof(DeviceType));
            }
        }

        /// <summary>
        /// True when at least one counter is selected. For example, with only TripSelected true it
        /// is true, and with all six flags false the Reset button is disabled.
        /// </summary>
        public bool IsResetButtonEnabled =>
            EnergySelected ||
            OACSelected ||
            AXALSelected ||
            TripSelected ||
            CustomAlarmSelected ||
            PreTripAlarmSelected;

        public override string Name => "ResetOfCounterViewModel";

        public override string Title => "ResetOfCounterViewModel";

        /// <summary>
        /// Services come from the global provider, and GetRequiredService throws if a type is not
        /// registered. All four commands ignore their parameter, and Cancel and the X button share
        /// the same close path.
        /// </summary>
        public ResetOfCounterViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            ResetCommand = new RelayCommand((x) => ResetOfCounters());
            CancelCommand = new RelayCommand((x) => ClosePopUp());
            CloseFromXCommand = new RelayCommand((y) => ClosePopUp());
            SelectAllCommand = new RelayCommand((x) => SelectAll());
        }

        public override void Awake()
        {
            return;
        }

        /// <summary>
        /// Clears every selection and hides the pre-trip option, but leaves DeviceType and the MCCB
        /// electronics flags alone. SetDeviceType has to run after this, or the pre-trip option
        /// stays hidden.
        /// </summary>
        public override void Initialize()
        {
            EnergySelected = false;
            OACSelected = false;
            AXALSelected = false;
            TripSelected = false;
            CustomAlarmSelected = false;
            PreTripAlarmSelected = false;
            IsPreTripAlarmOptionVisible = false;
        }

        /// <summary>
        /// Only sets flags and never clears them. Trip is always selected; the other five are
        /// selected only for devices that are not MCCB electronics, whose reset call takes just the
        /// trip flag.
        /// </summary>
        private void SelectAll()
        {
            TripSelected = true;
            if (IsNotMccbElectronicsConnected)
            {
                EnergySelected = true;
                OACSelected = true;
                AXALSelected = true;
                CustomAlarmSelected = true;
                PreTripAlarmSelected = true;
            }
        }

        public override void OnExit()
        {
            return;
        }

        /// <summary>
        ///  Sets the reset finished action.        
        /// </summary>
        /// <param name="resetFinishedAction">The action to be executed when the reset is finished.</param>
        public void SetResetFinishedAction(Action resetFinishedAction)
        {
            // Each call replaces the previous callback, so only the most recent one runs when a
            // reset finishes.
            _resetFinishedAction = resetFinishedAction;
        }

        /// <summary>
        ///  Sets the device type.
        /// </summary>
        public void SetDeviceType()
        {
            // If GetProduct returns null, DeviceType becomes null, and the product checks below
            // decide from that null.
            DeviceType = ConstantsProperties.GetProduct()?.DeviceType;
            if (ProductService.IsProductMCCBSmart(DeviceType)
                || ProductService.IsProductACBEnergy(DeviceType)
                || ProductService.IsProductACBBasic(DeviceType))
            {
                // Nothing here sets the flag back to false, so a stale true from an earlier device
                // persists until Initialize runs.
                IsPreTripAlarmOptionVisible = true;
            }

            if (ProductService.IsProductMCCBElectronics(DeviceType))
            {
                // MCCB electronics returns early so the fallback assignments below cannot
                // overwrite these values.
                IsMccbElectronicsConnected = true;
                IsNotMccbElectronicsConnected = false;
                return;
            }

            // Every device type that is not MCCB electronics ends up here, including one the
            // checks above do not recognise.
            IsMccbElectronicsConnected = false;
            IsNotMccbElectronicsConnected = true;
        }

        /// <summary>
        /// Closes the pop-up window.
        /// </summary>
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Performs the reset of counters operation.
        /// </summary>
        private void ResetOfCounters()
        {
            // A new timer is created on each click. Its tick stops the timer first, so it fires
            // only once, about five seconds after Start. Because Tick runs on the same dispatcher
            // as this method, it cannot run before the reset call below returns.
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (sender, e) =>
            {
                dispatcherTimer.Stop();
                _resetFinishedAction?.Invoke();
                _mainWindowViewModel.ChangePopUpVisibility(null);
            };
            // TimeSpan(hours, minutes, seconds), so this is 5 seconds. Before the timer starts,
            // the popup is swapped to a new DeleteAnimationViewModel. The cast throws
            // InvalidCastException if ChangePopUp returns any other type.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            ((DeleteAnimationViewModel)_mainWindowViewModel.ChangePopUp(
                    new DeleteAnimationViewModel(), true, true))
                .SetButtonOption(ConfigurationResetAndEraseOption.EraseResetCount);
            dispatcherTimer.Start();
            // Each product check evaluates to true or false and becomes a key. Indexer assignments
            // overwrite earlier ones, so at most two entries remain. For an ACB energy device,
            // only that lambda is stored under true, and the other three checks overwrite each
            // other under false. If two checks were true, the later entry would win. None of the
            // lambdas runs until it is looked up.
            var resetStrategies = new Dictionary<bool, Action>
            {
                [ProductService.IsProductMCCBSmart(DeviceType)] = () =>
                    _deviceHandler.ResetOfCountersForMCCB(
                        energySelected: EnergySelected,
                        OACSelected,
                        AXALSelected,
                        tripSelected: TripSelected,
                        customAlarmSelected: CustomAlarmSelected,
                        preTripAlarmSelected: PreTripAlarmSelected),
                [ProductService.IsProductACBEnergy(DeviceType)] = () =>
                    _deviceHandler.ResetOfCountersForACBEnergy(
                        energySelected: EnergySelected,
                        OACSelected,
                        AXALSelected,
                        tripSelected: TripSelected,
                        customAlarmSelected: CustomAlarmSelected,
                        preTripAlarmSelected: PreTripAlarmSelected),
                [ProductService.IsProductACBBasic(DeviceType)] = () =>
                    _deviceHandler.ResetOfCountersForACBBasic(
                        energySelected: EnergySelected,
                        OACSelected,
                        AXALSelected,
                        tripSelected: TripSelected,
                        customAlarmSelected: CustomAlarmSelected,
                        preTripAlarmSelected: PreTripAlarmSelected),
                [ProductService.IsProductMCCBElectronics(DeviceType)] = () =>
                    _deviceHandler.ResetOfCountersForMCCBElectronics(TripSelected)
            };

            // When no check matched, only the false key exists, so the generic reset runs. That
            // reset receives no pre-trip flag.
            if (resetStrategies.TryGetValue(true, out var action))
            {
                action.Invoke();
            }
            else
            {
                _deviceHandler.ResetOfCounters(energySelected: EnergySelected, OACSelected, AXALSelected, tripSelected: TripSelected,
                    customAlarmSelected: CustomAlarmSelected);
            }
        }
    }
}
