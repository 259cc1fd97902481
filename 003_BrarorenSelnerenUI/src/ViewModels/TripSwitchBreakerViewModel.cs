/*
 * Runs the first trip-test step, where the user is asked to switch the breaker on. Each command
 * only navigates, choosing a commissioning or testing page name from the shared
 * IsCommissioningSelected flag. No trip command status is written here, so the abort path leaves
 * the product and device records as they were. Constructing the view model also raises the shared
 * IsIsConnectedRunning flag.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TripSwitchBreakerViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel? _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;
        private readonly IDeviceHandler _deviceHandler;
        
        public ICommand NavigateBack { get; set; }
        public ICommand NextTripCommand { get; set; }
        public ICommand CannotSwitchBreaketOnCommand { get; set; }
        
        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        public override string Name => "TripSwitchBreakerViewModel";
        public override string Title => "TripSwitchBreakerViewModel";
        
        public TripSwitchBreakerViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextTripCommand = new RelayCommand(x => { OnNextTrip(); });
            CannotSwitchBreaketOnCommand = new RelayCommand(x => { OnCannotSwitchBreaketOn(); });
            
            _serviceProvider = DependencyInjection.ServiceProvider;
            // A null provider leaves the service fields null. GetRequiredService throws if a
            // service is not registered.
            _deviceHandler = _serviceProvider?.GetRequiredService<IDeviceHandler>() ?? null!;
            // Set on every construction, and nothing in this class sets it back to false.
            ConstantsProperties.IsIsConnectedRunning = true;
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
            // Commissioning mode goes back to CommissioningTripPage, and testing mode to
            // TestingStartingPage.
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke("CommissioningTripPage");
            }
            else
            {
                NavigateEvent?.Invoke("TestingStartingPage");
            }
        }

        private void OnNextTrip()
        {
            // The next page differs by mode: a commissioning page or a testing page for the
            // breaker-on step.
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke("CommissioningTripCircuitBreakerOnPage");
            }
            else
            {
                NavigateEvent?.Invoke("TestingTripCircuitBreakerOnPage");
            }
        }

        private void OnCannotSwitchBreaketOn()
        {
            // Leads to an aborted page rather than TripCmdFailedPage, and no failure status is
            // recorded.
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke("CommissioningTripCmdAbortedPage");
            }
            else
            {
                NavigateEvent?.Invoke("TestingTripCmdAbortedPage");
            }
            
        }
    }
}
