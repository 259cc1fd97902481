/*
 * Backs the page shown when the trip command failed, in both commissioning and testing mode. Quit
 * in commissioning mode marks ConstantsProperties.DeviceSelected as NotVerified, with a localized
 * error message and the current time, before returning to the enclosure page. The report command
 * opens an InformationsForReportPopupViewModel whose action shows a charge animation and builds a
 * PDF on a thread-pool thread. In commissioning mode the PDF covers the selected device. In
 * testing mode a ProductInformationItem is first built from the current product. For the two ACB
 * Sentinel Energy types, each switched-off protection is shown as "OFF" and the time delays get an
 * i²t label. QuitButtonText and Back also depend on the mode and on the product.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Bll;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Reflection.Emit;
using System.Windows.Controls;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Constants;
using System.Globalization;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTripCmdFailedViewModel : BaseViewModel
    {
        /// <summary>
        /// Written in place of a setting's values when its protection is not active.
        /// </summary>
        private const string ConstantStringOff = "OFF";
        /// <summary>
        /// Appended to a time delay together with its unit; the text contains "i²t", which the
        /// Contains checks look for, so a value that already carries the label is not labelled
        /// twice.
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";
        private readonly GeneratePdfReport _generatePdfReport;
        private readonly IDataService _dataService;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public ICommand QuitCommissioningCommand { get; set; }
        public ICommand NavigateBack { get; set; }
        public ICommand GenerateCommissioningReportCommand { get; set; }

        /// <summary>
        /// Same wiring as the aborted page: the factory and data service are injected, while the
        /// main window view model comes from the static provider.
        /// </summary>
        public CommissioningTripCmdFailedViewModel(IGeneratePdfReportFactory generatePdfReportFactory,IDataService dataService)
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            QuitCommissioningCommand = new RelayCommand((x) => OnQuitCommissioning());
            GenerateCommissioningReportCommand = new RelayCommand(OnGenerateCommissioningReport);
            _generatePdfReport = generatePdfReportFactory.Create();

            _dataService = dataService;

            IServiceProvider serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        /// <summary>
        /// The tripping flag is cleared on leaving in both modes; in commissioning mode the device
        /// status is recorded first.
        /// </summary>
        private void OnQuitCommissioning()
        {
            if (!ConstantsProperties.IsCommissioningSelected)
            {
                NavigateEvent.Invoke(TestingNavigationPage.TestingStartingPage);
                ConstantsProperties.IsTriping = false;
                return;
            }
            else
            {
                // An existing status object is reused and only its Status changes; its other
                // fields remain until they are overwritten below.
                if (ConstantsProperties.DeviceSelected.CommissionedStatus == null)
                    ConstantsProperties.DeviceSelected.CommissionedStatus = new Common.DTOs.Data.CommissionedStatus(Common.DTOs.Enums.CommissioningStatusEnum.NotVerified);
                else
                    ConstantsProperties.DeviceSelected.CommissionedStatus.Status = Common.DTOs.Enums.CommissioningStatusEnum.NotVerified;

                // Replaces any earlier messages with a single localized one; FindResource throws
                // if the key is missing.
                ConstantsProperties.DeviceSelected.CommissionedStatus.ErrorMessages = new List<string> { Application.Current.FindResource("CommisioningTripCannotBeAcknowledged").ToString() };
                // Local time, taken when Quit is pressed.
                ConstantsProperties.DeviceSelected.CommissionedStatus.LastCommissioningDate = DateTime.Now;
            }
            NavigateEvent.Invoke(CommissioningNavigationPage.CommissioningEnclosurePage);
            ConstantsProperties.IsTriping = false;
        }
        /// <summary>
        /// Built on each read from the resource for the current mode; Initialize raises its change
        /// notification so the button text follows a mode switch between visits.
        /// </summary>
        public string QuitButtonText 
        {
            get { 
                if (ConstantsProperties.IsCommissioningSelected)
                    return Application.Current.FindResource("QuitCommissioning").ToString();
                else
                    return Application.Current.FindResource("QuitBreakerTrip").ToString();
            }
        }

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        /// <summary>
        /// MCCB Electronics and Smart products go to the switch-breaker page. Other products go to
        /// the OCR reset page if the tripping command was tested, and otherwise to the close-OCR
        /// acknowledge page.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            var product = ConstantsProperties.GetProduct();
            if (ProductService.IsProductMCCBElectronics(product.DeviceType) ||
                    ProductService.IsProductMCCBSmart(product.DeviceType))
            {
                NavigateEvent.Invoke(TestingNavigationPage.TripSwitchBreakerPage);

            }
            else if (ConstantsProperties.GetProduct().IsTrippingCommandTested)
            {
                NavigateEvent.Invoke(CommissioningNavigationPage.TripResetOcrCircuitBreakerViewModel);
                return;
            }
            else
            {
                NavigateEvent.Invoke(CommissioningNavigationPage.TripCloseOcrAcknowledgePopupViewModel);
                return;
            }

        }
        /// <summary>
        /// Same flow as the testing report below, but it reports the selected device with the plain
        /// GenerateReport call.
        /// </summary>
        public async Task GenerateReportAsync()
        {
            await Task.Run(()=> { _generatePdfReport.GenerateReport(new List<DTOs.ProductInformationItem> { ConstantsProperties.DeviceSelected}); });
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }
        /// <summary>
        /// A new report popup is created on each click; Awake is called on it directly, and
        /// GeneratePdfReport is registered to run when the user confirms.
        /// </summary>
        private void OnGenerateCommissioningReport(object obj)
        {
            InformationsForReportPopupViewModel informationsForReportPopupViewModelNew = (InformationsForReportPopupViewModel)_mainWindowViewModel.ChangePopUp(new InformationsForReportPopupViewModel(_dataService), true, true);
            informationsForReportPopupViewModelNew.Awake();
            informationsForReportPopupViewModelNew.SetGenerateReportAction(() => GeneratePdfReport());
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }
        /// <summary>
        /// Both branches show the charge animation popup and then start an async report without
        /// waiting for it.
        /// </summary>
        private void GeneratePdfReport()
        {
            if (ConstantsProperties.IsCommissioningSelected)
            {
                _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
                GenerateReportAsync();
            }
            else
            {
                // ProductName and ProductFamily are left empty, and the main settings dictionary
                // carries only In_A.
                var productDto = ConstantsProperties.GetProduct();
                var productInformationItem = new ProductInformationItem()
                {
                    BomId = productDto.ProductCodeId,
                    ProductName = "",
                    TestResults = productDto.TestResults,
                    DictionaryOfSettingsWithValues = new DictionaryOfSettingsWithValuesItem
                    {
                        In_A = productDto.In_A
                    },
                    NumberOfPoles = productDto.Poles,
                    ProductFamily = "",
                    TripCurveTestStatus = productDto.TripCurveTestStatus,
                    TripCommandStatus = productDto.TripCommandStatus,
                    ProductType = productDto.DeviceType,
                    IsTrippingCommandTested = productDto.IsTrippingCommandTested,
                };
                // The commissioned settings are built separately from the main settings
                // dictionary.
                productInformationItem.CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem();
                // Exact, case-sensitive match on the device type; any other type takes the else
                // branch and copies all values unchanged.
                if (productDto.DeviceType == "ACB Sentinel Energy LSI" || productDto.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    // The comparison ignores case, so "on" or "On" count as active; any other
                    // value, including null, gives the OFF branch.
                    if (string.Compare(productDto.NeutralProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0) 
                    {
                        productInformationItem.CommissionedDeviceSettings.In_A = productDto.In_A;
                        productInformationItem.CommissionedDeviceSettings.In_proc = productDto.In_proc;
                    }
                    else
                    {
                        productInformationItem.CommissionedDeviceSettings.In_A = ConstantStringOff;
                        productInformationItem.CommissionedDeviceSettings.In_proc = ConstantStringOff;
                    }
                    if (string.Compare(productDto.GroundProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0) 
                    {
                        // The ground-fault label is taken from the I2tShort flag, the same flag
                        // the short-time branch uses.
                        string i2tStatusGroundFault = productDto.I2tShort ? i2tOn : i2tOff;
                        // For example, Tg "100" with I2tShort true becomes "100 ms,i²t ON", while
                        // a Tg that already contains "i²t" is kept as it is.
                        if (!productDto.Tg.Contains("i²t"))
                        {
                            productInformationItem.CommissionedDeviceSettings.Tg = productDto.Tg + " ms," + i2tStatusGroundFault;
                        }
                        else
                        {
                            productInformationItem.CommissionedDeviceSettings.Tg = productDto.Tg;
                        }
                        // Ig is copied only when ground protection is active; otherwise it is set
                        // to OFF with Tg.
                        productInformationItem.CommissionedDeviceSettings.Ig = productDto.Ig;
                    }
                    else
                    {
                        productInformationItem.CommissionedDeviceSettings.Tg = ConstantStringOff;
                        productInformationItem.CommissionedDeviceSettings.Ig = ConstantStringOff;
                    }
                    // Only Ii depends on the instantaneous flag; there is no time delay to label.
                    if (string.Compare(productDto.InstantaneousProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0) 
                    {
                        productInformationItem.CommissionedDeviceSettings.Ii = productDto.Ii;
                    }
                    else
                    {
                        productInformationItem.CommissionedDeviceSettings.Ii = ConstantStringOff;
                    }
                    // For example, Tsd "200" with I2tShort false becomes "200 ms,i²t OFF"; Isd is
                    // copied unchanged.
                    if (string.Compare(productDto.ShortProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0) 
                    {
                        string i2tStatusShortTrip = productDto.I2tShort ? i2tOn : i2tOff;
                        if (!productDto.Tsd.Contains("i²t"))
                        {
                            productInformationItem.CommissionedDeviceSettings.Tsd = productDto.Tsd + " ms," + i2tStatusShortTrip;
                        }
                        else
                        {
                            productInformationItem.CommissionedDeviceSettings.Tsd = productDto.Tsd;
                        }
                        productInformationItem.CommissionedDeviceSettings.Isd = productDto.Isd;
                    }
                    else
                    {
                        productInformationItem.CommissionedDeviceSettings.Tsd = ConstantStringOff;
                        productInformationItem.CommissionedDeviceSettings.Isd = ConstantStringOff;
                    }
                }
                else
                {
                    // Other device types copy these values with no OFF substitution and no i²t
                    // label.
                    productInformationItem.CommissionedDeviceSettings.In_A = productDto.In_A;
                    productInformationItem.CommissionedDeviceSettings.In_proc = productDto.In_proc;
                    productInformationItem.CommissionedDeviceSettings.Isd = productDto.Isd;
                    productInformationItem.CommissionedDeviceSettings.Tsd = productDto.Tsd;
                    productInformationItem.CommissionedDeviceSettings.Ii = productDto.Ii;
                    productInformationItem.CommissionedDeviceSettings.Ig = productDto.Ig;
                    productInformationItem.CommissionedDeviceSettings.Tg = productDto.Tg;

                }
                // The long-time settings are copied for every device type, whatever the protection
                // flags say.
                productInformationItem.CommissionedDeviceSettings.Tr = productDto.Tr;
                productInformationItem.CommissionedDeviceSettings.Ir1 = productDto.Ir1;
                productInformationItem.CommissionedDeviceSettings.Ir2 = productDto.Ir2;
                productInformationItem.CommissionedDeviceSettings.Ir_A = productDto.Ir_A;
                _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
                GenerateTestingReportAsync(productInformationItem);
            }
        }
        /// <summary>
        /// Tags the report with ReportRequesterEnum.FailedCommissionigTest and hides the popup once
        /// the background generation has finished.
        /// </summary>
        public async Task GenerateTestingReportAsync(ProductInformationItem item)
        {
            await Task.Run(()=> { _generatePdfReport.GenerateTestingReport(item, ReportRequesterEnum.FailedCommissionigTest); });
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }


        public override string Name => "CommissioningTripCmdFailedViewModel";

        public override string Title => "CommissioningTripCmdFailedViewModel";

        public override void Awake()
        {
        }
        /// <summary>
        /// Only refreshes the quit button text; the page holds no other state to reset.
        /// </summary>
        public override void Initialize()
        {
            OnPropertyChanged(nameof(QuitButtonText));
        }
        public override void OnExit()
        {
        }
    }
}
