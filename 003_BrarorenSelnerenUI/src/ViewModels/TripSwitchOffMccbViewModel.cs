using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// MCCB step asking the technician to switch the breaker off; the device type decides whether a
    /// reset step follows or the test ends in success.
    /// </summary>
    public class TripSwitchOffMccbViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel? _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;
        private readonly IDeviceHandler _deviceHandler;

        private MediaElement _mediaElementObject;
        private bool _nextButtonVisible;

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;
        public ICommand NavigateBack { get; set; }
        public ICommand NextTripCommand { get; set; }
        public ICommand CannotSwitchOffCommand { get; set; }

        public bool NextButtonVisible
        {
            get => _nextButtonVisible;
            set
            {
                _nextButtonVisible = value;
                OnPropertyChanged("NextButtonVisible");
            }
        }

        public MediaElement MediaElementObject
        {
            get => _mediaElementObject;
            set
            {
                _mediaElementObject = value;
                OnPropertyChanged("MediaElementObject");
            }
        }

        public override string Name => "TripSwitchOffMccbViewModel";
        public override string Title => "TripSwitchOffMccbViewModel";
        
        public TripSwitchOffMccbViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextTripCommand = new RelayCommand(x => { OnNextTrip(); });
            CannotSwitchOffCommand = new RelayCommand(x => { OnCannotSwitchOff(); });
            
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider?.GetRequiredService<IDeviceHandler>() ?? null!;
            _mainWindowViewModel = _serviceProvider?.GetRequiredService<MainWindowViewModel>() ?? null;
        }

        public override void Awake()
        {
            
        }

        /// <summary>
        /// Next is hidden on entry and shown 3 seconds later, so each visit gets a fresh 3-second
        /// wait.
        /// </summary>
        public override void Initialize()
        {
            NextButtonVisible = false;
            // A new timer is made on each Initialize; it stops itself after its first tick, so it
            // fires once.
            var timerVisibilityNextButton = new DispatcherTimer();
            timerVisibilityNextButton.Tick += (sender, e) =>
            {
                timerVisibilityNextButton.Stop();
                NextButtonVisible = true;
            };
            timerVisibilityNextButton.Interval = new TimeSpan(hours:0, minutes:0,seconds:3);
            timerVisibilityNextButton.Start();
        }

        public override void OnExit()
        {
            
        }

        private void OnNavigateBack(object obj)
        {
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke("TripMiddlePositionMccbViewModel");
            }
            else
            {
                NavigateEvent?.Invoke("TripMiddlePositionMccbViewModel");
            }
        }

        private void OnNextTrip()
        {
            var product = ConstantsProperties.GetProduct();
            // Only the exact strings "MCCB Energy" and "MCCB Energy AB" go through the reset step;
            // any other type, including null, goes straight to success.
            if (product.DeviceType == "MCCB Energy" || product.DeviceType == "MCCB Energy AB")
            {
                if (IsCommissioningSelected)
                {
                    NavigateEvent?.Invoke("TripResetMccbViewModel");
                }
                else
                {
                    NavigateEvent?.Invoke("TripResetMccbViewModel");
                }
            }
            else
            {
                // Records the success as the reset step does for the Energy types.
                ConstantsProperties.GetProduct().IsTrippingCommandTested = true;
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
        }

        private void OnCannotSwitchOff()
        {
            // Cannot-switch-off is treated as a failed trip command, not as an abort.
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
