/*
 * Runs the MCCB trip-test step reached from TripSwitchOffMccbViewModel. The user either confirms
 * the reset or reports that the test popup did not appear. Both outcomes mark the trip command as
 * tested. They write "Success" or "Failed" to the selected device in commissioning mode, or to the
 * product otherwise, then go to the matching result page. Back returns to
 * TripSwitchOffMccbViewModel in either mode.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TripResetMccbViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel? _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;
        private readonly IDeviceHandler _deviceHandler;

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;
        public ICommand NavigateBack { get; set; }
        public ICommand NextTripCommand { get; set; }
        public ICommand TestPopNotApperCommand { get; set; }

        public override string Name => "TripResetMccbViewModel";
        public override string Title => "TripResetMccbViewModel";
        
        public TripResetMccbViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextTripCommand = new RelayCommand(x => { OnNextTrip(); });
            TestPopNotApperCommand = new RelayCommand(x => { OnTestPopNotApper(); });
            
            _serviceProvider = DependencyInjection.ServiceProvider;
            // A null provider leaves both service fields null. An unregistered service makes
            // construction throw.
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
            // Both modes go back to the same page.
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke("TripSwitchOffMccbViewModel");
            }
            else
            {
                NavigateEvent?.Invoke("TripSwitchOffMccbViewModel");
            }
        }

        private void OnNextTrip()
        {
            // The status is written before NavigateEvent fires, so it is already set when the
            // navigation runs.
            ConstantsProperties.GetProduct().IsTrippingCommandTested = true;
            
            // Commissioning mode writes only the device status, and the product's
            // TripCommandStatus is left unchanged.
            if (ConstantsProperties.IsCommissioningSelected)
            {
                ConstantsProperties.DeviceSelected.TripCommandStatus = "Success";
            }
            else
            {
                ConstantsProperties.GetProduct().TripCommandStatus = "Success";
            }

            NavigateEvent?.Invoke("TripCmdSuccessPage");
        }

        private void OnTestPopNotApper()
        {
            // The failure path keeps IsTrippingCommandTested true, unlike the failure branch on
            // the OCR acknowledge page, which sets it to false.
            ConstantsProperties.GetProduct().IsTrippingCommandTested = true;
            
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
