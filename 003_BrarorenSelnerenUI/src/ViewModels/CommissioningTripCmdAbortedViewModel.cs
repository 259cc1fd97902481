/*
 * Backs the page shown when the trip command was aborted, offering quit, back and a report. The
 * report command opens an InformationsForReportPopupViewModel and registers GeneratePdfReport as
 * its action. In commissioning mode that action swaps in a charge animation popup and builds the
 * PDF for ConstantsProperties.DeviceSelected on a thread-pool thread, then hides the popup. Quit
 * and Back pick their targets from the commissioning/testing mode, and Back also checks the
 * product type.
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

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTripCmdAbortedViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once per instance through the injected factory and reused for every report.
        /// </summary>
        private readonly GeneratePdfReport _generatePdfReport;
        private readonly IDataService _dataService;
        private readonly MainWindowViewModel _mainWindowViewModel;
        

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;
        public ICommand QuitCommissioningCommand { get; set; }
        public ICommand NavigateBack { get; set; }
        public ICommand GenerateCommissioningReportCommand { get; set; }

        /// <summary>
        /// The factory and data service are injected, while the main window view model is fetched
        /// from the static service provider.
        /// </summary>
        public CommissioningTripCmdAbortedViewModel(IGeneratePdfReportFactory generatePdfReportFactory, IDataService dataService)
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
        /// Commissioning returns to the enclosure page; testing returns to the starting page.
        /// </summary>
        private void OnQuitCommissioning()
        {
            if (IsCommissioningSelected)
            {
                NavigateEvent.Invoke(CommissioningNavigationPage.CommissioningEnclosurePage);
                return;
            }
            NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
        }

        /// <summary>
        /// MCCB Electronics and Smart products go to the switch-breaker page whatever the mode;
        /// other products go to the second trip page of the current mode.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            var product = ConstantsProperties.GetProduct();
            if (ProductService.IsProductMCCBElectronics(product.DeviceType) ||
                    ProductService.IsProductMCCBSmart(product.DeviceType))
            {
                NavigateEvent(TestingNavigationPage.TripSwitchBreakerPage);

            }
            else if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke(CommissioningNavigationPage.CommissioningTripSecondPage);
                return;
            }
            else
            {
                NavigateEvent?.Invoke(TestingNavigationPage.TestingTripSecondPage);
                return;
            }

        }
        /// <summary>
        /// The report is built inside Task.Run so the UI thread stays free while the animation
        /// shows; afterwards the popup is hidden if it is still visible.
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
        /// A new report popup is created on each click, and Awake is called on it directly before
        /// the action is registered and the popup is shown.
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
        /// Outside commissioning mode the action does nothing, so no report is produced in testing
        /// mode.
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
                // The call returns at its first await, so the method exits while the report is
                // still being produced.
                GenerateReportAsync();
            }
        }

        public override string Name => "CommissioningTripCmdAbortedViewModel";

        public override string Title => "CommissioningTripCmdAbortedViewModel";

        public override void Awake()
        {
        }
        public override void Initialize()
        {
        }
        public override void OnExit()
        {
        }
    }
}
