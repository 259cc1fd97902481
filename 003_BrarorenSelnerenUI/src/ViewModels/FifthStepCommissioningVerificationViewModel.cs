/*
 * Backs the fifth commissioning check pop-up, whose OK command only asks the shared main window
 * view model to change pop-up visibility. SecurityCheckPassed decides the check from the current
 * product: MCCB electronics and MCCB smart devices pass without touching the device. Every other
 * type first reads the breaker status through the device handler and passes only when that status
 * is false.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Windows.Input;
using Braroren.Selneren.Common.Dependency;

namespace Braroren.Selneren.UI.ViewModels
{
    public class FifthStepCommissioningVerificationViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _closeFromOkCommand;
        public ICommand CloseFromOkCommand
        {
            get => _closeFromOkCommand;
            set
            {
                _closeFromOkCommand = value;
                OnPropertyChanged(nameof(CloseFromOkCommand));
            }
        }
        public FifthStepCommissioningVerificationViewModel()
        {
            CloseFromOkCommand = new RelayCommand(x =>
            {
                ClosePopUp();
            });
            // Both dependencies come from the static provider, and a missing registration throws
            // at construction.
            var _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
        }
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        public override string Name => "FifthStepCommissioningVerificationViewModel";

        public override string Title => "FifthStepCommissioningVerificationViewModel";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
            
        }
        public bool SecurityCheckPassed()
        {
            var currentProduct = ConstantsProperties.GetProduct();
            // Example: a device type that is neither MCCB electronics nor MCCB smart enters this
            // branch and triggers a device read.
            if (!ProductService.IsProductMCCBElectronics(currentProduct.DeviceType) &&!ProductService.IsProductMCCBSmart(currentProduct.DeviceType))
            {
                _deviceHandler.ReadBreakerStatus();
                // The product is fetched again after ReadBreakerStatus instead of reusing
                // currentProduct, so the comparison sees whatever GetProduct returns after the
                // read.
                var product = ConstantsProperties.GetProduct();
                return product.BreakerStatus == false;
            }
            // MCCB electronics and smart devices skip the breaker read entirely.
            return true;
        }
        public override void OnExit()
        {
        }
    }
}
