/*
 * Backs the third commissioning step, which checks that the connected device matches the device
 * selected in the project. Initialize builds the labels from ConstantsProperties.DeviceSelected,
 * fetches the connected product, and looks up the project entry whose serial number equals the
 * product's; it then clears both radio choices. SecurityCheckPassed compares that entry with the
 * selected device. ClosePopUp acts on the user's go-back or stay choice and reports the outcome
 * through the callback given to the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ThirdStepCommissioningVerificationViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly Action<bool> _setShouldContinue;
        private ICommand _closeFromOkCommand;
        private bool _radioButtonGoBackResult;
        private bool _radioButtonStayResult;
        private string _deviceConnected;
        private string _deviceSelected;
        private string _radioTextLabel;
        /// <summary>
        /// Both are filled by Initialize; PreviousCommissionedDevice stays null when no project
        /// entry has the connected product's serial number.
        /// </summary>
        private ProductDto ConnectedProduct { get; set; }
        private ProductInformationItem PreviousCommissionedDevice { get; set; }

        public ICommand CloseFromOkCommand
        {
            get => _closeFromOkCommand;
            set
            {
                _closeFromOkCommand = value;
                OnPropertyChanged("CloseFromOkCommand");
            }
        }

        public bool RadioButtonGoBackResult
        {
            get => _radioButtonGoBackResult;
            set
            {
                _radioButtonGoBackResult = value;
                OnPropertyChanged("RadioButtonGoBackResult");
            }
        }
        public bool RadioButtonStayResult
        {
            get => _radioButtonStayResult;
            set
            {
                _radioButtonStayResult = value;
                OnPropertyChanged("RadioButtonStayResult");
            }
        }

        public string RadioTextLabel
        {
            get => _radioTextLabel;
            set
            {
                _radioTextLabel = value;
                OnPropertyChanged("RadioTextLabel");
            }
        }

        public string DeviceConnectedLabel
        {
            get => _deviceConnected;
            set
            {
                _deviceConnected = value;
                OnPropertyChanged("DeviceConnectedLabel");
            }
        }

        public string DeviceSelectedLabel
        {
            get => _deviceSelected;
            set
            {
                _deviceSelected = value;
                OnPropertyChanged("DeviceSelectedLabel");
            }
        }

        public override string Name { get => "ThirdStepCommissioningVerificationViewModel"; }
        public override string Title { get => "ThirdStepCommissioningVerificationViewModel"; }

        public ThirdStepCommissioningVerificationViewModel(Action<bool> setShouldContinue)
        {
            CloseFromOkCommand = new RelayCommand((x) => { ClosePopUp(); }, null);

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            _setShouldContinue = setShouldContinue;

            RadioButtonGoBackResult = false;
            RadioButtonStayResult = false;
        }

        /// <summary>
        /// Go back hides the pop-up and returns without calling the callback. Stay clears the
        /// matched entry's serial number and resets its commissioned status, so a later lookup by
        /// that serial no longer finds it; it then hides the pop-up and reports true. With neither
        /// chosen, the pop-up is not hidden and false is reported. Both of the last two paths end
        /// with RaiseCloseRequest.
        /// </summary>
        private void ClosePopUp()
        {
            if (RadioButtonGoBackResult)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
                return;
            }

            if (RadioButtonStayResult)
            {
                if (PreviousCommissionedDevice != null)
                {
                    PreviousCommissionedDevice.SerialNumber = null;
                    PreviousCommissionedDevice.CommissionedStatus.ResetStatus();
                }
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            _setShouldContinue(RadioButtonStayResult);
            RaiseCloseRequest();
        }

        /// <summary>
        /// Fails only when the selected device and the matched entry both have a product name, the
        /// entry has a serial number, and either the names differ or both serial number and
        /// location identifier differ. For example, the same name with a different serial and the
        /// same location passes, while the same name with a different serial and location fails. If
        /// any of the three values is null the check passes.
        /// </summary>
        public bool SecurityCheckPassed()
        {
            if (ConstantsProperties.DeviceSelected?.ProductName != null &&
                PreviousCommissionedDevice?.ProductName != null &&
                PreviousCommissionedDevice?.SerialNumber != null)
            {
                if (PreviousCommissionedDevice.ProductName != ConstantsProperties.DeviceSelected.ProductName ||
                    (PreviousCommissionedDevice.SerialNumber != ConstantsProperties.DeviceSelected.SerialNumber &&
                     PreviousCommissionedDevice.IdentifierLocationOfProduct != ConstantsProperties.DeviceSelected.IdentifierLocationOfProduct))
                {
                    return false;
                }
            }
            return true;
        }

        public override void Awake()
        {
            
        }

        /// <summary>
        /// DeviceSelected and SelectedBrarorenCadProject are used without null checks, so both must
        /// be set before Initialize runs. The resource text is passed to string.Format with the
        /// selected product name as its only argument.
        /// </summary>
        public override void Initialize()
        {
            DeviceSelectedLabel = ConstantsProperties.DeviceSelected.ProductName + " " + ConstantsProperties.DeviceSelected.ProductLabel;
            var stringFromResourceMessage = Application.Current.FindResource("ThrirdStepVerificationRadioButtonText2").ToString();
            RadioTextLabel = string.Format(stringFromResourceMessage, ConstantsProperties.DeviceSelected.ProductName);
            ConnectedProduct = ConstantsProperties.GetProduct();
            PreviousCommissionedDevice = ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.FirstOrDefault(
                    x => x.SerialNumber == ConnectedProduct.SerialNumber);
            // Without a matching entry, DeviceConnectedLabel keeps its previous value.
            if (PreviousCommissionedDevice != null)
            {
                DeviceConnectedLabel = PreviousCommissionedDevice.ProductName + " " + PreviousCommissionedDevice.ProductLabel;
            }
            RadioButtonStayResult = false;
            RadioButtonGoBackResult = false;
        }

        public override void OnExit()
        {

        }
    }
}
