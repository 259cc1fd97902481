/*
 * Runs the OCR trip-test step where the user reports whether the popup closed. Next records the
 * trip command outcome on the shared product, and in commissioning mode also on the selected
 * device, then navigates by page name through NavigateEvent. The choice is held in two bound
 * flags. Setting either flag to true also sets IsRadioButtonSelected. Initialize clears all three
 * flags, and the back target depends on the shared commissioning flag.
 */
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Common.Constants;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TripCloseOcrAcknowledgePopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Only InitSelections sets this back to false, because the choice setters only ever set it
        /// to true.
        /// </summary>
        private bool _isRadioButtonSelected;
        private bool _acknowledgePopupAlreadyClosed;
        private bool _acknowledgePopupDidntClose;
        
        public ICommand NavigateBack { get; set; }
        public ICommand NextClickedEvent { get; set; }
        
        public bool AcknowledgePopupAlreadyClosed
        {
            get => _acknowledgePopupAlreadyClosed;
            set
            {
                _acknowledgePopupAlreadyClosed = value;
                // A false value leaves IsRadioButtonSelected unchanged. This setter also never
                // clears AcknowledgePopupDidntClose, so both flags can be true at once, and
                // OnNextClicked then takes the success branch.
                if (_acknowledgePopupAlreadyClosed)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(AcknowledgePopupAlreadyClosed));
            }
        }

        public bool AcknowledgePopupDidntClose
        {
            get => _acknowledgePopupDidntClose;
            set
            {
                _acknowledgePopupDidntClose = value;
                if (_acknowledgePopupDidntClose)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(AcknowledgePopupDidntClose));
            }
        }

        /// <summary>
        /// Read from shared static state on every get, and no change notification is raised for it
        /// here.
        /// </summary>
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

        public override string Name => "TripCloseOcrAcknowledgePopupViewModel";

        public override string Title => "TripCloseOcrAcknowledgePopupViewModel";

        public TripCloseOcrAcknowledgePopupViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);

            NextClickedEvent = new RelayCommand(x
                => { OnNextClicked(); });
            // Because both values are false, the setters do not touch IsRadioButtonSelected, which
            // keeps its default of false.
            AcknowledgePopupDidntClose = false;
            AcknowledgePopupAlreadyClosed = false;
        }

        private void OnNextClicked()
        {
            // Marked tested before branching. The failure branch undoes this, but the no-choice
            // branch leaves it true.
            ConstantsProperties.GetProduct().IsTrippingCommandTested = true;

            if (AcknowledgePopupAlreadyClosed)
            {
                if (ConstantsProperties.IsCommissioningSelected)
                {
                    // In commissioning mode the same status goes to both the selected device and
                    // the product. Example: AlreadyClosed true and commissioning on gives
                    // "Success" on both, then the reset page.
                    ConstantsProperties.DeviceSelected.TripCommandStatus = "Success";
                    ConstantsProperties.GetProduct().TripCommandStatus = "Success";
                    NavigateEvent("TripResetOcrCircuitBreakerViewModel");
                }
                else
                {
                    ConstantsProperties.GetProduct().TripCommandStatus = "Success";
                    NavigateEvent("TripResetOcrCircuitBreakerViewModel");
                }
            }
            else if (AcknowledgePopupDidntClose)
            {
                // The failure path resets the tested mark set at the top, so a failed acknowledge
                // leaves the product untested.
                ConstantsProperties.GetProduct().IsTrippingCommandTested = false;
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
                // Reached when Next fires with neither choice set. Only this log line is written
                // and the page does not change.
                LogManager.GetCurrentClassLogger().Info(
                    "This case should never happen (TripCloseOcrAcknowledgePopupViewModel - OnNextClicked)");
            }
            
        }

        /// <summary>
        /// In testing mode this returns to TestingStartingPage, and in commissioning mode to
        /// CommissioningTripPage.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            if (!ConstantsProperties.IsCommissioningSelected)
            {
                NavigateEvent("TestingStartingPage");
            }
            else
            {
                NavigateEvent("CommissioningTripPage");
            }
        }

        private void InitSelections()
        {
            AcknowledgePopupDidntClose = false;
            AcknowledgePopupAlreadyClosed = false;
            // This must be cleared explicitly, since setting the two choices to false never lowers
            // it.
            IsRadioButtonSelected = false;
        }

        public override void Initialize()
        {
            // Clears any choice left from an earlier use of this instance.
            InitSelections();
        }

        public override void Awake()
        {
            
        }

        public override void OnExit()
        {
            
        }
    }
}
