/*
 * Backs the pop-up where the user picks which completed tests of the connected product go into a
 * report. On construction and again on each Awake, it reads the device type and decides which
 * optional checkboxes (ZSI, OAC, PTA) are shown. It then enables each checkbox from the product's
 * recorded test results and clears every selection. When the view-report command fires,
 * GenerateReport copies the selections onto the shared product object from ConstantsProperties and
 * hands off to the callback given through SetGenerateReportAction. The close command only asks the
 * main window view model to change pop-up visibility.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SelectTestForReportViewModel : BaseViewModel
    {
        public ICommand ViewReportCommand { get; set; }

        /// <summary>
        /// Enabled flags allow a checkbox only when the product records that test as done; Reset
        /// sets them.
        /// </summary>
        private bool _isTripCurveEnabled;
        private bool _isTripCommandEnabled;
        private bool _isZsiEnabled;
        private bool _isOacEnabled;
        private bool _isPtaEnabled;
        /// <summary>
        /// Visibility flags hide checkboxes for tests the device type doesn't offer;
        /// SetTestingOptionsVisibility sets them.
        /// </summary>
        private bool _isOacVisible;
        private bool _isZsiVisible;
        private bool _isPtaVisible;
        /// <summary>
        /// Selected flags hold the user's choice; Reset clears them all and GenerateReport copies
        /// them onto the product.
        /// </summary>
        private bool _tripCurveSelected;
        private bool _tripCommandTestSelected;
        private bool _oACSelected;
        private bool _zsiSelected;
        private bool _ptaSelected;
        private readonly ITextProvider _textProvider;
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Run at the end of GenerateReport and null until SetGenerateReportAction is called, so
        /// that call must come before the view-report command is used.
        /// </summary>
        private Action _generateReport;
        private string _testTrippingCurveLabel;
        private ICommand _closeFromXCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public SelectTestForReportViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;

            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _textProvider = serviceProvider.GetRequiredService<ITextProvider>();
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            // This runs before Reset because it is the step that calls ReadDeviceType; Reset then
            // reads the product's DeviceType without reading the device again.
            SetTestingOptionsVisibility();

            CloseFromXCommand = new RelayCommand((y) => { ClosePopUp(); }, null);

            ViewReportCommand = new RelayCommand((x) => { GenerateReport(); }, null);

            Reset();
        }

        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged("CloseFromXCommand");
            }
        }

        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        public bool IsZsiVisible
        {
            get => _isZsiVisible;
            set
            {
                _isZsiVisible = value;
                OnPropertyChanged("IsZsiVisible");
            }
        }

        public bool IsOacVisible
        {
            get => _isOacVisible;
            set
            {
                _isOacVisible = value;
                OnPropertyChanged("IsOacVisible");
            }
        }

        public bool IsPtaVisible
        {
            get => _isPtaVisible;
            set
            {
                _isPtaVisible = value;
                OnPropertyChanged("IsPtaVisible");
            }
        }

        /// <summary>
        /// The selection setters raise change notification, so changing these from code (as
        /// Reset does) also moves a checkbox that is already shown.
        /// </summary>
        public bool TripCurveSelected
        {
            get => _tripCurveSelected;
            set
            {
                _tripCurveSelected = value;
                OnPropertyChanged("TripCurveSelected");
            }
        }

        public bool TripCommandTestSelected
        {
            get => _tripCommandTestSelected;
            set
            {
                _tripCommandTestSelected = value;
                OnPropertyChanged("TripCommandTestSelected");
            }
        }

        public bool ZsiSelected
        {
            get => _zsiSelected;
            set
            {
                _zsiSelected = value;
                OnPropertyChanged("ZsiSelected");
            }
        }

        public bool OACSelected
        {
            get => _oACSelected;
            set
            {
                _oACSelected = value;
                OnPropertyChanged("OACSelected");
            }
        }

        public bool PtaSelected
        {
            get => _ptaSelected;
            set
            {
                _ptaSelected = value;
                OnPropertyChanged("PtaSelected");
            }
        }

        public bool IsTripCurveEnabled
        {
            get => _isTripCurveEnabled;
            set
            {
                _isTripCurveEnabled = value;
                OnPropertyChanged("IsTripCurveEnabled");
            }
        }

        public bool IsTripCommandEnabled
        {
            get => _isTripCommandEnabled;
            set
            {
                _isTripCommandEnabled = value;
                OnPropertyChanged("IsTripCommandEnabled");
            }
        }

        public bool IsZsiEnabled
        {
            get => _isZsiEnabled;
            set
            {
                _isZsiEnabled = value;
                OnPropertyChanged("IsZsiEnabled");
            }
        }

        public bool IsOacEnabled
        {
            get => _isOacEnabled;
            set
            {
                _isOacEnabled = value;
                OnPropertyChanged("IsOacEnabled");
            }
        }

        public bool IsPtaEnabled
        {
            get => _isPtaEnabled;
            set
            {
                _isPtaEnabled = value;
                OnPropertyChanged("IsPtaEnabled");
            }
        }

        public override string Name { get => "SelectTestForReportViewModel"; }
        public override string Title { get => "SelectTestForReportViewModel"; }

        public string TestTrippingCurveLabel
        {
            get => _testTrippingCurveLabel;
            set
            {
                _testTrippingCurveLabel = value;
                OnPropertyChanged("TestTrippingCurveLabel");
            }
        }

        /// <summary>
        /// Calling this again replaces the previously stored callback.
        /// </summary>
        public void SetGenerateReportAction(Action generateReport)
        {
            _generateReport = generateReport;
        }

        /// <summary>
        /// For MCCB Smart and MCCB Electronics devices the trip-curve checkbox stands for the
        /// integrity test, so its value goes to IsIntegrityTestedSelected and the tripping-curve
        /// flag is forced false. For example, an MCCB Smart device with TripCurveSelected true ends
        /// with IsTrippingCurveTestedSelected false and IsIntegrityTestedSelected true. Every other
        /// device type gets the reverse.
        /// </summary>
        private void GenerateReport()
        {
            var connectedProduct = ConstantsProperties.GetProduct();

            if (ProductService.IsProductMCCBSmart(connectedProduct.DeviceType) ||
                ProductService.IsProductMCCBElectronics(connectedProduct.DeviceType))
            {
                connectedProduct.IsTrippingCurveTestedSelected = false;
                connectedProduct.IsIntegrityTestedSelected = TripCurveSelected;
            }
            else
            {
                connectedProduct.IsTrippingCurveTestedSelected = TripCurveSelected;
                connectedProduct.IsIntegrityTestedSelected = false;
            }

            connectedProduct.IsTrippingCommandTestedSelected = TripCommandTestSelected;
            connectedProduct.IsZsiTestedSelected = ZsiSelected;
            connectedProduct.IsOacTestedSelected = OACSelected;
            connectedProduct.IsPtaTestedSelected = PtaSelected;
            // Set on every call, marking the report as started from this testing page.
            connectedProduct.IsReportFromTestingPage = true;

            _generateReport();
        }

        /// <summary>
        /// MCCB Electronics hides ZSI, OAC and PTA outright. Otherwise ZSI shows for the four
        /// listed ACB Sentinel type strings or an MCCB Smart device, OAC shows when the product
        /// reports an output contact module or is MCCB Smart, and PTA shows only for MCCB Smart.
        /// For example, "ACB Sentinel LSI" without a contact module shows ZSI only.
        /// </summary>
        private void SetTestingOptionsVisibility()
        {
            _deviceHandler.ReadDeviceType();

            var connectedProduct = ConstantsProperties.GetProduct();

            if (ProductService.IsProductMCCBElectronics(connectedProduct.DeviceType))
            {
                IsZsiVisible = false;
                IsOacVisible = false;
                IsPtaVisible = false;
            }
            else
            {
                // The type strings are compared exactly, so any difference in case or spacing
                // leaves ZSI hidden.
                IsZsiVisible = (connectedProduct.DeviceType == "ACB Sentinel LSI"
                                || connectedProduct.DeviceType == "ACB Sentinel Energy LSI"
                                || connectedProduct.DeviceType == "ACB Sentinel LSIG"
                                || connectedProduct.DeviceType == "ACB Sentinel Energy LSIG"
                                || ProductService.IsProductMCCBSmart(connectedProduct.DeviceType));

                IsOacVisible = connectedProduct.OutputContactModuleStatus || ProductService.IsProductMCCBSmart(connectedProduct.DeviceType);

                IsPtaVisible = ProductService.IsProductMCCBSmart(connectedProduct.DeviceType);
            }
        }

        public override void Initialize()
        {
            
        }

        public override void OnExit()
        {
            
        }

        /// <summary>
        /// Repeats the constructor's steps each time the pop-up wakes, so visibility, enabled flags
        /// and selections follow the product at that moment and no earlier choice carries over.
        /// </summary>
        public override void Awake()
        {
            SetTestingOptionsVisibility();
            Reset();
        }

        /// <summary>
        /// ACB Energy and ACB Basic get the trip-curve text and MCCB Smart and MCCB Electronics get
        /// the device-integrity text; any other type keeps whatever label it had before.
        /// </summary>
        private void Reset()
        {
            var connectedProduct = ConstantsProperties.GetProduct();

            if (ProductService.IsProductACBEnergy(connectedProduct.DeviceType) || ProductService.IsProductACBBasic(connectedProduct.DeviceType))
            {
                TestTrippingCurveLabel = _textProvider.GetText("TestTheTripCurve");
            }
            
            if (ProductService.IsProductMCCBSmart(connectedProduct.DeviceType) ||
                ProductService.IsProductMCCBElectronics(connectedProduct.DeviceType))
            {
                TestTrippingCurveLabel = _textProvider.GetText("TestDeviceIntegrity");
            }

            IsTripCommandEnabled = connectedProduct.IsTrippingCommandTested;
            // One checkbox covers both tests, so it is enabled if either the tripping curve or the
            // integrity test is recorded as done.
            IsTripCurveEnabled = connectedProduct.IsTrippingCurveTested || connectedProduct.IsIntegrityTested;
            IsZsiEnabled = connectedProduct.IsZsiTested;
            IsOacEnabled = connectedProduct.IsOacTested;
            IsPtaEnabled = connectedProduct.IsPtaTested;

            // Every selection goes back to false, so nothing ticked for an earlier report stays
            // ticked.
            TripCommandTestSelected = false;
            TripCurveSelected = false;
            ZsiSelected = false;
            OACSelected = false;
            PtaSelected = false;
        }
    }
}
