/*
 * Runs the OCR trip-test step reached from TripCloseOcrAcknowledgePopupViewModel when the popup
 * was reported closed. The user picks whether the reset was done or the breaker did not trip. Next
 * writes "Success" or "Failed" to the product, and in commissioning mode also to the selected
 * device, then shows TripCmdSuccessPage or TripCmdFailedPage. It uses the same flag pattern as the
 * acknowledge page: either choice set to true raises IsRadioButtonSelected, and Initialize clears
 * all three.
 */
using System.Windows.Input;
using Braroren.Selneren.Common.Constants;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TripResetOcrCircuitBreakerViewModel : BaseViewModel
    {
        /// <summary>
        /// Lowered only by InitSelections, because the choice setters can only raise it.
        /// </summary>
        private bool _isRadioButtonSelected;
        private bool _resetCircuitAlreadyDone;
        private bool _resetCircuitDidNotTrip;

        public ICommand NextClickedEvent { get; set; }
        public ICommand NavigateBack { get; set; }
        
        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;
        
        public bool IsRadioButtonSelected
        {
            get => _isRadioButtonSelected;
            set
            {
                _isRadioButtonSelected = value;
                OnPropertyChanged(nameof(IsRadioButtonSelected));
            }
        }

        public bool ResetCircuitAlreadyDone
        {
            get => _resetCircuitAlreadyDone;
            set
            {
                _resetCircuitAlreadyDone = value;
                // A false value does not lower IsRadioButtonSelected. This setter also leaves
                // ResetCircuitDidNotTrip untouched, so both flags can be true together.
                if (_resetCircuitAlreadyDone)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(ResetCircuitAlreadyDone));
            }
        }

        public bool ResetCircuitDidNotTrip
        {
            get => _resetCircuitDidNotTrip;
            set
            {
                _resetCircuitDidNotTrip = value;
                if (_resetCircuitDidNotTrip)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(ResetCircuitDidNotTrip));
            }
        }
        public override string Name => "TripResetOcrCircuitBreakerViewModel";
        public override string Title => "TripResetOcrCircuitBreakerViewModel";

        public TripResetOcrCircuitBreakerViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);

            NextClickedEvent = new RelayCommand(x
                => { OnNextClicked(); });
            
            // These setters run with false, so IsRadioButtonSelected keeps its default of false.
            ResetCircuitDidNotTrip = false;
            ResetCircuitAlreadyDone = false;
        }

        public override void Awake()
        {
        }

        public override void Initialize()
        {
            // Clears any choice made on an earlier use of this instance.
            InitSelections();
        }

        private void InitSelections()
        {
            ResetCircuitAlreadyDone = false;
            ResetCircuitDidNotTrip = false;
            // Set explicitly because clearing the two choices never lowers it.
            IsRadioButtonSelected = false;
        }

        public override void OnExit()
        {
        }

        private void OnNextClicked()
        {
            // Unlike the acknowledge page, the failure branch here keeps this flag true.
            ConstantsProperties.GetProduct().IsTrippingCommandTested = true;
            
            // The success flag is tested first, so if both flags are true the result is recorded
            // as "Success".
            if (ResetCircuitAlreadyDone)
            {
                
                if (ConstantsProperties.IsCommissioningSelected)
                {
                    // Commissioning mode writes the same status to both the device and the product
                    // before navigating.
                    ConstantsProperties.DeviceSelected.TripCommandStatus = "Success";
                    ConstantsProperties.GetProduct().TripCommandStatus = "Success";
                    NavigateEvent("TripCmdSuccessPage");
                }
                else
                {
                    ConstantsProperties.GetProduct().TripCommandStatus = "Success";
                    NavigateEvent("TripCmdSuccessPage");
                }
                
            }
            else if (ResetCircuitDidNotTrip)
            {
                
                if (ConstantsProperties.IsCommissioningSelected)
                {
                    ConstantsProperties.DeviceSelected.TripCommandStatus = "Failed";
                    ConstantsProperties.GetProduct().TripCommandStatus = "Failed";
                    NavigateEvent("TripCmdFailedPage");
                }
                else
                {
                    ConstantsProperties.GetProduct().TripCommandStatus = "Failed";
                    NavigateEvent("TripCmdFailedPage");
                }
                
            }
            else
            {
                // Reached only when neither choice is set. Nothing is navigated, but the tested
                // flag set above remains true.
                LogManager.GetCurrentClassLogger().Info(
                    "This case should never happen (TripResetOcrCircuitBreakerViewModel - OnNextClicked)");
            }
        }

        private void OnNavigateBack(object obj)
        {
            // Both modes return to the acknowledge page.
            if (!ConstantsProperties.IsCommissioningSelected)
            {
                NavigateEvent("TripCloseOcrAcknowledgePopupViewModel");
            }
            else
            {
                NavigateEvent("TripCloseOcrAcknowledgePopupViewModel");
            }
        }
    }
}
