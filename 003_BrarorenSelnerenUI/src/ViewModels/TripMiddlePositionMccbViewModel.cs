/*
 * Runs the MCCB trip-test step where the user confirms the middle position or reports that the
 * breaker cannot reach it. Next always moves on to TripSwitchOffMccbViewModel. The failure command
 * marks the trip command as tested and "Failed", then shows TripCmdFailedPage. Back always returns
 * to CommissioningTripCircuitBreakerOnPage. Services come from the static DependencyInjection
 * provider in the constructor.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TripMiddlePositionMccbViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel? _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;
        private readonly IDeviceHandler _deviceHandler;

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;
        public ICommand NavigateBack { get; set; }
        public ICommand NextTripCommand { get; set; }
        public ICommand CannotBeOnMiddlePositionCommand { get; set; }

        public override string Name => "TripMiddlePositionMccbViewModel";
        public override string Title => "TripMiddlePositionMccbViewModel";
        
        public TripMiddlePositionMccbViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextTripCommand = new RelayCommand(x => { OnNextTrip(); });
            CannotBeOnMiddlePositionCommand = new RelayCommand(x => { OnCannotBeOnMiddlePosition(); });
            
            _serviceProvider = DependencyInjection.ServiceProvider;
            // If ServiceProvider is null, the ?. operator yields null and the field stays null. If
            // the service is not registered, GetRequiredService throws.
            _deviceHandler = _serviceProvider?.GetRequiredService<IDeviceHandler>() ?? null!;
            _mainWindowViewModel = _serviceProvider?.GetRequiredService<MainWindowViewModel>() ?? null;
        }

        public override void Awake()
        {
            
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
            
        }

        private void OnNavigateBack(object obj)
        {
            // The ?.Invoke call does nothing when no handler is attached to NavigateEvent.
            NavigateEvent?.Invoke("CommissioningTripCircuitBreakerOnPage");
        }

        private void OnNextTrip()
        {
            // Both branches raise the same page name, so the mode does not change the next step
            // here.
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke("TripSwitchOffMccbViewModel");
            }
            else
            {
                NavigateEvent?.Invoke("TripSwitchOffMccbViewModel");
            }
        }

        private void OnCannotBeOnMiddlePosition()
        {
            ConstantsProperties.GetProduct().IsTrippingCommandTested = true;
            
            // In commissioning mode only the selected device gets the status, and the product's
            // TripCommandStatus is left as it was.
            if (ConstantsProperties.IsCommissioningSelected)
            {
                ConstantsProperties.DeviceSelected.TripCommandStatus = "Failed";
            }
            else
            {
                ConstantsProperties.GetProduct().TripCommandStatus = "Failed";
            }
            
            NavigateEvent?.Invoke("TripCmdFailedPage");
        }
    }
}
