/*
 * Backs the page shown after a successful trip command. In commissioning mode Next goes to the
 * completed page; in testing mode it returns to the starting page. Back returns to the MCCB
 * switch-off page or the OCR reset page, depending on the product type.
 */
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.Bll;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using System.Windows;
using System.Reflection.Emit;
using System.Windows.Controls;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Constants;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTripCmdSuccessViewModel : BaseViewModel
    {
        public ICommand NavigateBack { get; set; }
        public ICommand NavigateNext { get; set; }

        public CommissioningTripCmdSuccessViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NavigateNext = new RelayCommand((x) => OnNavigateNext());
        }
        /// <summary>
        /// Read from the resource on each access; the class raises no change notification for it,
        /// so the view gets whatever value is current when it reads the property.
        /// </summary>
        public string NextButtonText
        {
            get
            {
                // The commissioning flow continues with "Next", while testing shows a quit label
                // because its Next ends the trip test.
                if (ConstantsProperties.IsCommissioningSelected)
                    return Application.Current.FindResource("Next").ToString();
                else

                    return Application.Current.FindResource("QuitBreakerTrip").ToString();
            }
        }

        /// <summary>
        /// Both modes clear the tripping flag set by the countdown, which holds back the device
        /// handler's connection poll; testing returns to the start page.
        /// </summary>
        private void OnNavigateNext()
        {
            if (!ConstantsProperties.IsCommissioningSelected)
            {
                NavigateEvent.Invoke(TestingNavigationPage.TestingStartingPage);
                ConstantsProperties.IsTriping = false;
                return;
            }
            NavigateEvent.Invoke(CommissioningNavigationPage.CommissioningCompletedPage);
            ConstantsProperties.IsTriping = false;
        }

        /// <summary>
        /// Unlike the back handlers of the failed and aborted pages, the target here depends only
        /// on the product type, not on the mode.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            var product = ConstantsProperties.GetProduct();
            if (ProductService.IsProductMCCBElectronics(product.DeviceType) ||
                    ProductService.IsProductMCCBSmart(product.DeviceType))
            {
                NavigateEvent.Invoke(CommissioningNavigationPage.TripSwitchOffMccbViewModel);

            }
            else
            {
                NavigateEvent.Invoke(CommissioningNavigationPage.TripResetOcrCircuitBreakerViewModel);
            }            
        }

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        /// <summary>
        /// The name and title are the same fixed class-name string.
        /// </summary>
        public override string Name => "CommissioningTripCmdSuccessViewModel";

        public override string Title => "CommissioningTripCmdSuccessViewModel";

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
