using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    /// <summary>
    /// Entry screen for open or close. It shows a missing-accessories warning on arrival and checks
    /// the spring charge before the countdown.
    /// </summary>
    public class CommandsOpenCloseViewModel : BaseViewModel
    {
        /// <summary>
        /// Dependency injection.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Start button command.
        /// </summary>
        public ICommand StartClickedEvent { get; set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public CommandsOpenCloseViewModel()
        {
            // Created outside the container, so services come from the static service provider.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            NavigateBack = new RelayCommand(OnNavigateBack);
            StartClickedEvent = new RelayCommand((x) => OnStartClicked());
        }
        
        /// <summary>
        /// The spring charge state is read from the device before starting, and the result lands in
        /// the shared product.
        /// </summary>
        private void OnStartClicked()
        {
            _deviceHandler.ReadSpringChargePortState();
            // A discharged spring shows a warning popup and blocks the countdown.
            if (!ConstantsProperties.GetProduct().SpringChargePortState)
            {
                // ChangePopUp returns the popup, so it is cast back to set its warning text.
                var popup =
                    (ForthStepCommissioningVerificationViewModel) _mainWindowViewModel.ChangePopUp(
                        new ForthStepCommissioningVerificationViewModel(), true, true);
                popup.SetWarningText(Application.Current.FindResource("SpringDischarged").ToString());
                
                _mainWindowViewModel.ChangePopUpVisibility(true);
            }
            else
            {
                // With the spring charged, a confirmation popup is shown, and its callback starts
                // the countdown.
                _mainWindowViewModel.ChangePopUp(new AdvertiseBeforeOpenCloseViewModel(OnClose), true, true);
                _mainWindowViewModel.ChangePopUpVisibility(true);
            }
        }

        private void OnClose()
        {
            NavigateEvent.Invoke("CommandOpenCloseStartCountdownPage");
        }

        /// <summary>
        /// Method executed upon the click of the "Navigate back" button.
        /// </summary>
        /// <param name="obj">Unused.</param>
        private void OnNavigateBack(object obj)
        {
            NavigateEvent.Invoke("CommandsStartingPage");
        }

        /// <summary>
        /// Navigate back button command.
        /// </summary>
        public ICommand NavigateBack { get; set; }

        /// <summary>
        /// Property getter override for the "Name" property.
        /// </summary>
        public override string Name => "CommandsOpenCloseViewModel";

        /// <summary>
        /// Property getter override for the "Title" property.
        /// </summary>
        public override string Title => "CommandsOpenCloseViewModel";

        private bool _isOpen;
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }

        /// <summary>
        /// Method executed on the initialization of the view.
        /// </summary>
        public override void Initialize()
        {
            var product = ConstantsProperties.GetProduct();

            var isOpen = !product.BreakerStatus;
            // Unlike the other screens, IsOpen here equals BreakerStatus, so it is true when the
            // breaker is closed.
            IsOpen = !isOpen;
            
            // The accessories warning opens on every Initialize. Its callback returns to the
            // starting page.
            _mainWindowViewModel.ChangePopUp(new OpenCloseCommandWarningViewModel(MissingAccessories), true, true);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        private void MissingAccessories()
        {
            // The popup is hidden before navigating away, so it does not stay over the next page.
            _mainWindowViewModel.ChangePopUpVisibility(null);
            NavigateEvent.Invoke("CommandsStartingPage");
        }

        /// <summary>
        /// Method executed upon the awake of the view.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// Method executed on the deinitialization of the view.
        /// </summary>
        public override void OnExit()
        {
        }
    }
}
