/*
 * Backs the fourth commissioning check pop-up, which reads the energy device settings once at
 * construction and shows a warning text set by its owner. SecurityCheckPassed picks the check from
 * the product type. MCCB electronics or smart devices use IsMCCBReadyToProtect and ACB energy
 * devices use IsReadyToProtect, with both results also stored on the product. Any other type
 * passes when its LED status reads "ON". ThirdSecurityCheckPassed and FourthSecurityCheckPassed
 * constrain only ACB energy devices, and all other types pass them.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Braroren.Selneren.Common.Dependency;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ForthStepCommissioningVerificationViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _closeFromOkCommand;
        private string _warningText;

        public ICommand CloseFromOkCommand
        {
            get => _closeFromOkCommand;
            set
            {
                _closeFromOkCommand = value;
                OnPropertyChanged(nameof(CloseFromOkCommand));
            }
        }
        public string WarningText
        {
            get => _warningText;
            set
            {
                _warningText = value;
                OnPropertyChanged(nameof(WarningText));
            }
        }
        /// <summary>
        /// Goes through the property, so PropertyChanged is raised for WarningText.
        /// </summary>
        public void SetWarningText(string text)
        {
            WarningText = text;
        }
        public ForthStepCommissioningVerificationViewModel()
        {
            CloseFromOkCommand = new RelayCommand(x =>
            {
                ClosePopUp();
            });
            var _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();

            // Runs once per instance at construction, not on each Initialize.
            _deviceHandler.ReadDeviceSettingsValuesForEnergy();
        }
        private void ClosePopUp()
        {
           _mainWindowViewModel.ChangePopUpVisibility();
        }
        public override string Name => "ForthStepCommissioningVerificationViewModel";

        public override string Title => "ForthStepCommissioningVerificationViewModel";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
            // Raises the notification again without changing the value, so bound views re-read a
            // text that may have been set before they attached.
            OnPropertyChanged(nameof(WarningText));
        }
        public bool SecurityCheckPassed()
        {
            var _product = ConstantsProperties.GetProduct();
            // The result is written to ReadyToProtectStatus as well as returned, so later readers
            // of the product see the same answer.
            if (ProductService.IsProductMCCBElectronics(_product.DeviceType) || ProductService.IsProductMCCBSmart(_product.DeviceType))
            {
                _product.ReadyToProtectStatus = _deviceHandler.IsMCCBReadyToProtect();
                return _product.ReadyToProtectStatus;
            }
            if (ProductService.IsProductACBEnergy(_product.DeviceType))
            {
                _product.ReadyToProtectStatus = _deviceHandler.IsReadyToProtect();
                return _product.ReadyToProtectStatus;
            }
            // The LED status is read first. The comparison ignores case, so "on" also passes,
            // while a null LedStatus compares unequal and fails.
            _deviceHandler.ReadLedStatus();
            return String.Compare(_product.LedStatus, "ON", true, CultureInfo.CurrentCulture) == 0;
        }
        public bool ThirdSecurityCheckPassed()
        {
            var _product = ConstantsProperties.GetProduct();
            if (ProductService.IsProductACBEnergy(_product.DeviceType))
            {
                // Example: "thermal image" passes because case is ignored, but "Thermal image "
                // with a trailing space fails.
                if (string.Compare(_product.LCurveType, "Thermal image", true, CultureInfo.CurrentCulture) == 0)
                    return true;
                else return false;
            }
            return true;
        }
        public bool FourthSecurityCheckPassed()
        {
            var _product = ConstantsProperties.GetProduct();
            if (ProductService.IsProductACBEnergy(_product.DeviceType))
            {
                // Plain string equality: "0" passes, while "00", " 0" and null fail.
                if (_product.DualSettingsBankSelection == "0")
                    return true;
                else return false;
            }
            return true;
        }
        public override void OnExit()
        {
        }
    }
}
