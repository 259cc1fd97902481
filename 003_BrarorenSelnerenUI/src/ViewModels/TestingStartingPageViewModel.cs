/*
 * Runs the testing start page. Connection polling works in three steps: a two-second
 * DispatcherTimer starts a BackgroundWorker, the worker checks the connection, and it passes the
 * result back to the IsDeviceConnected setter on the UI thread. When the connection changes, that
 * setter reloads the shared product from ConstantsProperties, resets its tested flags, sets which
 * test options are shown, and either resumes an open security-check popup flow or navigates. The
 * select command routes the chosen test through chained security-check popups to a test page.
 * Report generation runs through a test-selection popup and then an information popup, and ends by
 * building a report item from the shared product and rendering the PDF off the UI thread. Awake
 * starts the polling timer and OnExit stops it.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// IDisposable covers only the background worker; the timer is stopped by OnExit, not by
    /// Dispose.
    /// </summary>
    public class TestingStartingPageViewModel : BaseViewModel, IDisposable
    {
        #region Fields
        private readonly ITextProvider _textProvider;
        private readonly IDeviceHandler _deviceHandler;
        private readonly IDeveloperHelper _developerHelper;
        /// <summary>
        /// Ticks on the UI thread every two seconds. Each tick starts _worker unless it is still
        /// busy, so only one connection check runs at a time.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Last connection state that was accepted. The setter stores a new value only on a real
        /// transition, and only after the device type was read successfully.
        /// </summary>
        private bool _isDeviceConnected;
        private string _notes;
        /// <summary>
        /// Runs ReloadData for each timer tick, so the blocking IsConnected call stays off the UI
        /// thread.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private readonly GeneratePdfReport _generatePdfReport;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Written into a report setting when that protection is not active on an ACB Energy
        /// device.
        /// </summary>
        private const string ConstantStringOff = "OFF";
        /// <summary>
        /// Appended to a Tg or Tsd report value that does not already mention i²t, giving for
        /// example "100 ms,i²t ON".
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";
        private readonly IDataService _dataService;
        private bool _isRadioButtonSelected;
        /// <summary>
        /// Set by SetTestingOptionsVisibility, and the MCCB flag also by CheckIfBreakerIsOpen.
        /// While both are false, for example before any device type is read, the tripping-curve
        /// branch and the connected trip-command branch of OnSelectClicked do nothing.
        /// </summary>
        private bool _isMCCBDevice;
        private bool _isACBDevice;
        private bool _tripCommand;
        private bool _testTrippingCurve;
        private bool _oacTesting;
        private bool _zsiTesting;
        private bool _isZsiOptionVisible;
        private bool _ptaTesting;
        private bool _isOacOptionVisible;
        private bool _isPTAOptionVisible;
        private string _testTrippingCurveInfoLabel;
        private string _testTrippingCurveLabel;
        #endregion Fields

        /// <summary>
        /// Chooses between the commissioning and testing variants of warning texts and trip pages.
        /// </summary>
        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        #region Commands
        public ICommand GenerateReportCommand { get; set; }
        /// <summary>
        /// The note is copied to the shared product only when one exists; otherwise it lives only
        /// in _notes.
        /// </summary>
        public string Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                if (ConstantsProperties.GetProduct() != null)
                {
                    ConstantsProperties.GetProduct().TestingNotes = _notes;
                }
                OnPropertyChanged(nameof(Notes));
            }
        }
        public ICommand SelectClickedEvent { get; set; }
        public bool IsDeviceConnected

        {
            get => _isDeviceConnected;
            set
            {
                // The poll sets this every two seconds, so repeating the current value must do
                // nothing; only a change reloads data, changes popups or navigates.
                if (value != _isDeviceConnected)
                {
                    if (value)
                    {
                        // The product is fetched after these reads, so the resets and checks below
                        // see whatever the reads stored in the shared product.
                        _deviceHandler.ReadDeviceType();
                        _deviceHandler.ReadDataForTestingPage();
                        var dataReadFromDevice = ConstantsProperties.GetProduct();
                        // A newly connected device starts with no test marked done, so
                        // IsGenerateReportEnable reads false until a test sets a flag again.
                        dataReadFromDevice.IsTrippingCurveTested = default;
                        dataReadFromDevice.IsIntegrityTested = default;
                        dataReadFromDevice.IsTrippingCommandTested = default;
                        dataReadFromDevice.IsZsiTested = default;
                        dataReadFromDevice.IsOacTested = default;
                        dataReadFromDevice.IsPtaTested = default;


                        // With an empty type the method returns before _isDeviceConnected is
                        // stored or notified. The state stays disconnected, and the next poll that
                        // reports a connection repeats the reads. The tested flags are already
                        // cleared by then.
                        if (string.IsNullOrEmpty(dataReadFromDevice.DeviceType))
                        {
                            return;
                        }
                        SetTestingOptionsVisibility(dataReadFromDevice);

                    }
                    else
                    {
                        // On disconnect only the three option visibilities are hidden; the labels
                        // and device-kind flags keep their last values.
                        IsZsiOptionVisible = false;
                        IsOacOptionVisible = false;
                        IsPTAOptionVisible = false;
                    }

                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));

                    // An open popup means the change belongs to a popup flow, so the flow is
                    // continued here instead of navigating.
                    if (_mainWindowViewModel?.PopUpVisibility ?? false)
                    {
                        if (_isDeviceConnected)
                        {
                            // On reconnect the popup is toggled off first. A curve test then
                            // resumes with the second to fourth checks; any other selection goes
                            // to the breaker-state check.
                            _mainWindowViewModel.ChangePopUpVisibility(null);
                            if (TestTrippingCurve)
                            {
                                DoOtherSecurityChecks();
                                return;
                            }

                            CheckIfBreakerIsOpen();
                            return;
                        }

                        if (TestTrippingCurve)
                        {
                            // PassesFirstSecurityCheck assigns its result back to
                            // IsDeviceConnected, which re-enters this setter. A false result is
                            // ignored because false is already stored; a true result runs the
                            // connected branch nested inside this call.
                            PassesFirstSecurityCheck();
                            return;
                        }

                        _mainWindowViewModel?.ChangePopUp(new CommissioningTripDeviceDisconnectedViewModel(), true, true);
                        return;
                    }
                    // A disconnect with no popup open reloads the testing start page.
                    if (!_isDeviceConnected)
                    {
                        NavigateEvent("TestingStartingPage");
                    }
                }
            }
        }
        public bool IsRadioButtonSelected
        {
            get => _isRadioButtonSelected;
            set
            {
                _isRadioButtonSelected = value;
                OnPropertyChanged(nameof(IsRadioButtonSelected));
            }
        }
        /// <summary>
        /// Selecting any of the five options sets IsRadioButtonSelected, but clearing one never
        /// clears it, so Awake resets it explicitly.
        /// </summary>
        public bool TripCommand
        {
            get => _tripCommand;
            set
            {
                _tripCommand = value;
                if (_tripCommand)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(TripCommand));
            }
        }
        public bool TestTrippingCurve
        {
            get => _testTrippingCurve;
            set
            {
                _testTrippingCurve = value;

                if (_testTrippingCurve)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(TestTrippingCurve));
            }
        }
        public bool OACTesting
        {
            get => _oacTesting;
            set
            {
                _oacTesting = value;
                if (_oacTesting)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(OACTesting));
            }
        }
        public bool ZsiTesting
        {
            get => _zsiTesting;
            set
            {
                _zsiTesting = value;
                if (_zsiTesting)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(ZsiTesting));
            }
        }
        /// <summary>
        /// The ZSI, OAC and PTA visibilities are set together by SetTestingOptionsVisibility and
        /// cleared together on disconnect.
        /// </summary>
        public bool IsZsiOptionVisible
        {
            get => _isZsiOptionVisible;
            set
            {
                _isZsiOptionVisible = value;
                OnPropertyChanged(nameof(IsZsiOptionVisible));
            }
        }
        public bool IsOacOptionVisible
        {
            get => _isOacOptionVisible;
            set
            {
                _isOacOptionVisible = value;
                OnPropertyChanged(nameof(IsOacOptionVisible));
            }
        }
        public bool PTATesting
        {
            get => _ptaTesting;
            set
            {
                _ptaTesting = value;
                if (_ptaTesting)
                {
                    IsRadioButtonSelected = true;
                }
                OnPropertyChanged(nameof(PTATesting));
            }
        }
        public bool IsPTAOptionVisible
        {
            get => _isPTAOptionVisible;
            set
            {
                _isPTAOptionVisible = value;
                OnPropertyChanged(nameof(IsPTAOptionVisible));
            }
        }
        #endregion Commands

        #region Constructor
        /// <summary>
        /// The timer and worker are wired here but not started; Awake starts polling. The pdf
        /// generator is created once per view model from the factory.
        /// </summary>
        public TestingStartingPageViewModel(
       IGeneratePdfReportFactory generatePdfReportFactory,
       IDataService dataService,
       ITextProvider textProvider)
        {
            var provider = DependencyInjection.ServiceProvider;
            _deviceHandler = provider.GetRequiredService<IDeviceHandler>();
            _textProvider = textProvider;
            _dataService = dataService;
            SelectClickedEvent = new RelayCommand(x => OnSelectClicked());
            // These calls go through the setters, and since none of them is true they leave
            // IsRadioButtonSelected at its default of false.
            TestTrippingCurve = false;
            TripCommand = false;
            ZsiTesting = false;
            OACTesting = false;
            PTATesting = false;
            _developerHelper = provider.GetRequiredService<IDeveloperHelper>();
            _mainWindowViewModel = provider.GetRequiredService<MainWindowViewModel>();
            // The flag is marked running before the timer starts. Awake still starts it because it
            // also checks _dispatcherTimer.IsEnabled.
            ConstantsProperties.IsIsConnectedRunning = true;
            _worker.DoWork += ReloadData;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
            // The ACB wording is the default until a connected MCCB switches both labels to the
            // integrity texts.
            TestTrippingCurveLabel = _textProvider.GetText("TestTrippingCurve");
            TestTrippingCurveInfoLabel = _textProvider.GetText("TestTrippingCurveInfo");
            GenerateReportCommand = new RelayCommand(ShowGenerateReportView);
            _generatePdfReport = generatePdfReportFactory.Create();
        }
        /// <summary>
        /// Opens the first check popup with its commissioning-without-connection link hidden. The
        /// popup result is stored in IsDeviceConnected, running that setter, and is also returned.
        /// </summary>
        private bool PassesFirstSecurityCheck()
        {
            var firstCheckView = (FirstStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new FirstStepCommissioningVerificationViewModel(), true, true);
            firstCheckView.SetIsCommissioningWithoutConnectionLinkVisible(false);
            return IsDeviceConnected = firstCheckView.SecurityCheckPassed();
        }

        /// <summary>
        /// The warning text is picked by commissioning or testing mode and shown in a fourth-step
        /// popup before its result is read.
        /// </summary>
        private bool PassesSecondSecurityCheck()
        {
            var secondCheckView = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
            secondCheckView.SetWarningText(ConstantsProperties.IsCommissioningSelected
                ? Application.Current.FindResource("ReadyToProtectWarning").ToString()
                : Application.Current.FindResource("ReadyToProtectWarningTesting").ToString());
            return secondCheckView.SecurityCheckPassed();
        }

        /// <summary>
        /// The third and fourth checks reuse the fourth-step popup type with their own warning
        /// resources and their own pass methods.
        /// </summary>
        private bool PassesThirdSecurityCheck()
        {
            var thirdCheckView = _mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
            ((ForthStepCommissioningVerificationViewModel)thirdCheckView).SetWarningText(Application.Current.FindResource("LtdDifferentError").ToString());
            return ((ForthStepCommissioningVerificationViewModel)thirdCheckView).ThirdSecurityCheckPassed();
        }

        private bool PassesFourthSecurityCheck()
        {
            var thirdCheckView = _mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
            ((ForthStepCommissioningVerificationViewModel)thirdCheckView).SetWarningText(Application.Current.FindResource("ProfileBSelected").ToString());
            return ((ForthStepCommissioningVerificationViewModel)thirdCheckView).FourthSecurityCheckPassed();
        }
        #endregion Constructor

        #region Properties
        public override string Name { get => "TestingStartingPageViewModel"; }
        public override string Title { get => "TestingStartingPageViewModel"; }
        public string TestTrippingCurveLabel
        {
            get => _testTrippingCurveLabel;
            set
            {
                _testTrippingCurveLabel = value;
                OnPropertyChanged(nameof(TestTrippingCurveLabel));
            }
        }
        public string TestTrippingCurveInfoLabel
        {
            get => _testTrippingCurveInfoLabel;
            set
            {
                _testTrippingCurveInfoLabel = value;
                OnPropertyChanged(nameof(TestTrippingCurveInfoLabel));
            }
        }
        /// <summary>
        /// Recomputed on every read from the six tested flags, true if any one is set. Bindings see
        /// a change only when the property is notified, which this code does in Awake.
        /// </summary>
        public bool IsGenerateReportEnable
        {
            get => ConstantsProperties.GetProduct().IsOacTested
                    || ConstantsProperties.GetProduct().IsZsiTested
                    || ConstantsProperties.GetProduct().IsTrippingCurveTested
                    || ConstantsProperties.GetProduct().IsTrippingCommandTested
                    || ConstantsProperties.GetProduct().IsPtaTested
                    || ConstantsProperties.GetProduct().IsIntegrityTested;
        }
        #endregion Properties

        #region Methods
        public override void Initialize() { }

        /// <summary>
        /// The setter reads device data only on a transition, so when the state was already
        /// connected the reads here are the only refresh. When both run, the device is read twice.
        /// </summary>
        public override void Awake()
        {
            var isConnected = _deviceHandler.IsConnected();

            IsDeviceConnected = isConnected;
            if (IsDeviceConnected)
            {
                _deviceHandler.ReadDeviceType();
                _deviceHandler.ReadDataForTestingPage();
                var dataReadFromDevice = ConstantsProperties.GetProduct();
                SetTestingOptionsVisibility(dataReadFromDevice);
            }
            else
            {
                // Without a device, the shared product's tested flags are cleared so no earlier
                // result enables the report button.
                ConstantsProperties.GetProduct().IsTrippingCurveTested = default;
                ConstantsProperties.GetProduct().IsIntegrityTested = default;
                ConstantsProperties.GetProduct().IsTrippingCommandTested = default;
                ConstantsProperties.GetProduct().IsZsiTested = default;
                ConstantsProperties.GetProduct().IsOacTested = default;
                ConstantsProperties.GetProduct().IsPtaTested = default;
            }
            // Polling restarts if the timer is stopped or if OnExit cleared the shared running
            // flag.
            if (!_dispatcherTimer.IsEnabled || !ConstantsProperties.IsIsConnectedRunning)
            {
                _dispatcherTimer.Start();
                ConstantsProperties.IsIsConnectedRunning = true;
            }

            // Every visit starts with no option chosen and the select button disabled. The report
            // button state is then refreshed from the flags.
            IsRadioButtonSelected = false;
            TripCommand = false;
            TestTrippingCurve = false;
            ZsiTesting = false;
            OACTesting = false;
            PTATesting = false;
            OnPropertyChanged(nameof(IsGenerateReportEnable));
        }

        /// <summary>
        /// Polling stops and the shared running flag is cleared, so the next Awake starts the timer
        /// again.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsIsConnectedRunning = false;
        }

      
        /// <summary>
        /// Second report step, run by the test-selection popup: it opens the information popup and
        /// registers GeneratePdfReport as that popup's final action.
        /// </summary>
        public void GenerateReport()
        {
            var vm = (InformationsForReportPopupViewModel)_mainWindowViewModel.ChangePopUp(new InformationsForReportPopupViewModel(_dataService), true, true);
            vm.Awake();
            vm.SetGenerateReportAction(GeneratePdfReport);

            // Makes sure the newly set popup is shown if it is currently hidden.
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }

        /// <summary>
        /// Builds the report item from the shared product. Common fields are copied directly.
        /// CommissionedDeviceSettings starts empty and is filled by device family, so a family not
        /// matched below leaves it empty. The PDF is rendered on a pool thread, and afterwards the
        /// popup is closed if it is still visible.
        /// </summary>
        public async Task GenerateReportAsync()
        {
            ProductDto dataReadFromDevice = ConstantsProperties.GetProduct();
            ProductInformationItem item = new ProductInformationItem
            {
                BomId = dataReadFromDevice.ProductCodeId,
                ProductName = dataReadFromDevice.ProductName,
                TestResults = dataReadFromDevice.TestResults,
                DictionaryOfSettingsWithValues = new DictionaryOfSettingsWithValuesItem
                {
                    In_A = dataReadFromDevice.In_A,
                },
                NumberOfPoles = dataReadFromDevice.Poles,
                ProductFamily = "",
                TripCurveTestStatus = dataReadFromDevice.TripCurveTestStatus,
                TripCommandStatus = dataReadFromDevice.TripCommandStatus,
                ProductType = dataReadFromDevice.DeviceType,
                CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem(),
                ZsiStatus = dataReadFromDevice.ZsiStatus,
                OacStatus = dataReadFromDevice.OacStatus,
                PtaStatus = dataReadFromDevice.PtaStatus,
                IsTrippingCommandTested = dataReadFromDevice.IsTrippingCommandTested,
                IsTrippingCurveTested = dataReadFromDevice.IsTrippingCurveTested,
                IsOacTested = dataReadFromDevice.IsOacTested,
                IsZsiTested = dataReadFromDevice.IsZsiTested,
                IsPtaTested = dataReadFromDevice.IsPtaTested,
                IsIntegrityTested = dataReadFromDevice.IsIntegrityTested
            };

            // These family checks take no argument, unlike SetTestingOptionsVisibility, which
            // passes the device type explicitly.
            if (ProductService.IsProductACBEnergy())
            {
                // Case-insensitive, so "on" also counts as active. A null flag compares lower than
                // "ON" and takes the OFF branch.
                if (string.Compare(dataReadFromDevice.NeutralProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                {
                    item.CommissionedDeviceSettings.In_A = dataReadFromDevice.In_A;
                    item.CommissionedDeviceSettings.In_proc = dataReadFromDevice.In_proc;
                }
                else
                {
                    item.CommissionedDeviceSettings.In_A = ConstantStringOff;
                    item.CommissionedDeviceSettings.In_proc = ConstantStringOff;
                }

                if (string.Compare(dataReadFromDevice.GroundProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                {
                    // A ground value without i²t gets the unit and the i²t state appended. For
                    // example, Tg "100" with I2tGround true becomes "100 ms,i²t ON". A value that
                    // already contains i²t is copied unchanged.
                    var i2tGroundSettingStatus = dataReadFromDevice.I2tGround
                       ? i2tOn
                       : i2tOff;
                    if (!dataReadFromDevice.Tg.Contains("i²t"))
                        item.CommissionedDeviceSettings.Tg = dataReadFromDevice.Tg + " ms," + i2tGroundSettingStatus;
                    else
                        item.CommissionedDeviceSettings.Tg = dataReadFromDevice.Tg;
                    item.CommissionedDeviceSettings.Ig = dataReadFromDevice.Ig;
                }
                else
                {
                    item.CommissionedDeviceSettings.Tg = ConstantStringOff;
                    item.CommissionedDeviceSettings.Ig = ConstantStringOff;
                }

                if (string.Compare(dataReadFromDevice.InstantaneousProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                {
                    item.CommissionedDeviceSettings.Ii = dataReadFromDevice.Ii;
                }
                else
                {
                    item.CommissionedDeviceSettings.Ii = ConstantStringOff;
                }

                if (string.Compare(dataReadFromDevice.ShortProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                {
                    var i2tShortSettingStatus = dataReadFromDevice.I2tShort
                        ? i2tOn
                        : i2tOff;
                    if (!dataReadFromDevice.Tsd.Contains("i²t"))
                        item.CommissionedDeviceSettings.Tsd = dataReadFromDevice.Tsd + " ms," + i2tShortSettingStatus;
                    else
                        item.CommissionedDeviceSettings.Tsd = dataReadFromDevice.Tsd;
                    item.CommissionedDeviceSettings.Isd = dataReadFromDevice.Isd;
                }
                else
                {
                    item.CommissionedDeviceSettings.Tsd = ConstantStringOff;
                    item.CommissionedDeviceSettings.Isd = ConstantStringOff;
                }

                // The Tr and Ir values are copied whatever the protection flags say.
                item.CommissionedDeviceSettings.Tr = dataReadFromDevice.Tr;
                item.CommissionedDeviceSettings.Ir1 = dataReadFromDevice.Ir1;
                item.CommissionedDeviceSettings.Ir2 = dataReadFromDevice.Ir2;
                item.CommissionedDeviceSettings.Ir_A = dataReadFromDevice.Ir_A;
            }
            else if (ProductService.IsProductACBBasic())
            {
                // ACB Basic copies the raw values with no ON/OFF gating and no i²t suffix.
                item.CommissionedDeviceSettings.In_A = dataReadFromDevice.In_A;
                item.CommissionedDeviceSettings.In_proc = dataReadFromDevice.In_proc;
                item.CommissionedDeviceSettings.Isd = dataReadFromDevice.Isd;
                item.CommissionedDeviceSettings.Tsd = dataReadFromDevice.Tsd;
                item.CommissionedDeviceSettings.Ii = dataReadFromDevice.Ii;
                item.CommissionedDeviceSettings.Ig = dataReadFromDevice.Ig;
                item.CommissionedDeviceSettings.Tg = dataReadFromDevice.Tg;
                item.CommissionedDeviceSettings.Tr = dataReadFromDevice.Tr;
                item.CommissionedDeviceSettings.Ir1 = dataReadFromDevice.Ir1;
                item.CommissionedDeviceSettings.Ir2 = dataReadFromDevice.Ir2;
                item.CommissionedDeviceSettings.Ir_A = dataReadFromDevice.Ir_A;
            }
            else if (ProductService.IsProductMCCBSmart())
            {
                // MCCB Smart always applies the ground and short-time i²t formatting, with no
                // active-flag checks.
                item.CommissionedDeviceSettings.Ir_A = dataReadFromDevice.Ir_A;
                item.CommissionedDeviceSettings.IrMax = dataReadFromDevice.IrMax;
                item.CommissionedDeviceSettings.Tr = dataReadFromDevice.Tr;
                var i2tGroundSettingStatus = dataReadFromDevice.I2tGround
                    ? i2tOn
                    : i2tOff;
                if (!dataReadFromDevice.Tg.Contains("i²t"))
                    item.CommissionedDeviceSettings.Tg = dataReadFromDevice.Tg + " ms," + i2tGroundSettingStatus;
                else
                    item.CommissionedDeviceSettings.Tg = dataReadFromDevice.Tg;
                item.CommissionedDeviceSettings.Ig = dataReadFromDevice.Ig;
                item.CommissionedDeviceSettings.Ii = dataReadFromDevice.Ii;
                var i2tShortSettingStatus = dataReadFromDevice.I2tShort
                    ? i2tOn
                    : i2tOff;
                if (!dataReadFromDevice.Tsd.Contains("i²t"))
                    item.CommissionedDeviceSettings.Tsd = dataReadFromDevice.Tsd + " ms," + i2tShortSettingStatus;
                else
                    item.CommissionedDeviceSettings.Tsd = dataReadFromDevice.Tsd;
                item.CommissionedDeviceSettings.Isd = dataReadFromDevice.Isd;
                item.CommissionedDeviceSettings.In_proc = dataReadFromDevice.In_proc;
                item.CommissionedDeviceSettings.In = dataReadFromDevice.In;
            }
            else if (ProductService.IsProductMCCBElectronics())
            {
                // MCCB Electronics copies the raw values like ACB Basic and adds In.
                item.CommissionedDeviceSettings.Isd = dataReadFromDevice.Isd;
                item.CommissionedDeviceSettings.Tsd = dataReadFromDevice.Tsd;
                item.CommissionedDeviceSettings.Ii = dataReadFromDevice.Ii;
                item.CommissionedDeviceSettings.Ig = dataReadFromDevice.Ig;
                item.CommissionedDeviceSettings.Tg = dataReadFromDevice.Tg;
                item.CommissionedDeviceSettings.Tr = dataReadFromDevice.Tr;
                item.CommissionedDeviceSettings.Ir1 = dataReadFromDevice.Ir1;
                item.CommissionedDeviceSettings.Ir2 = dataReadFromDevice.Ir2;
                item.CommissionedDeviceSettings.Ir_A = dataReadFromDevice.Ir_A;
                item.CommissionedDeviceSettings.In_proc = dataReadFromDevice.In_proc;
                item.CommissionedDeviceSettings.In = dataReadFromDevice.In;
            }

            // Rendering runs on a pool thread so the loading popup stays responsive. The await
            // resumes on the calling context before the popup is closed.
            await Task.Run(() =>
            {
                _generatePdfReport.GenerateTestingReport(item, ReportRequesterEnum.None);
            });
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }

        /// <summary>
        /// Returns true when a breaker status was obtained, which needs a handler and a non-null
        /// product. bIsOpen is the inverse of BreakerStatus, so true means closed. On a false
        /// return bIsOpen stays false.
        /// </summary>
        public static bool IsBreakerOpen(IDeviceHandler _deviceHandler, out bool bIsOpen)
        {
            bool bCommOK = false;
            bIsOpen = false;
            if (_deviceHandler != null)
            {
                _deviceHandler.ReadBreakerStatus();
                ProductDto productDto = ConstantsProperties.GetProduct();
                if (productDto != null)
                {
                    bIsOpen = !productDto.BreakerStatus;
                    bCommOK = true;
                }
            }				
			return bCommOK;
        }

        /// <summary>
        /// Only the worker is released; the timer keeps its Tick handler until OnExit stops it.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }

        /// <summary>
        /// First report step: the test-selection popup gets GenerateReport as its action. The chain
        /// runs from test selection to the information popup to GeneratePdfReport.
        /// </summary>
        private void ShowGenerateReportView(object obj)
        {
            var vm = (SelectTestForReportViewModel)_mainWindowViewModel.ChangePopUp(new SelectTestForReportViewModel(), true, true);
            vm.Awake();
            vm.SetGenerateReportAction(GenerateReport);

            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }
        /// <summary>
        /// async void because it is run as a popup action; every exception from the awaited report
        /// is caught inside, so none escapes to the caller.
        /// </summary>
        private async void GeneratePdfReport()
        {
            // The loading animation replaces the information popup while the report is built.
            _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
            // The report finishes and closes the popup later; a failure closes it, and is logged
            // and shown.
            try
            {
                await GenerateReportAsync();
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                if (_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Labels switch only for a recognised MCCB or ACB type; any other type keeps the previous
        /// labels.
        /// </summary>
        private void SetTestingOptionsVisibility(ProductDto connectedDevice)
        {
            _isMCCBDevice = ProductService.IsProductMCCBElectronics(connectedDevice.DeviceType) || ProductService.IsProductMCCBSmart(connectedDevice.DeviceType);
            _isACBDevice = ProductService.IsProductACBBasic(connectedDevice.DeviceType) || ProductService.IsProductACBEnergy(connectedDevice.DeviceType);
            if (_isMCCBDevice)
            {
                TestTrippingCurveLabel = _textProvider.GetText("TestDeviceIntegrity");
                TestTrippingCurveInfoLabel = _textProvider.GetText("TestDeviceIntegrityInfo");
            }
            if (_isACBDevice)
            {
                TestTrippingCurveLabel = _textProvider.GetText("TestTrippingCurve");
                TestTrippingCurveInfoLabel = _textProvider.GetText("TestTrippingCurveInfo");
            }
            // ZSI is offered for exactly four ACB Sentinel type strings, or when the parameterless
            // MCCB Smart check is true.
            IsZsiOptionVisible =
                connectedDevice.DeviceType == "ACB Sentinel LSI" ||
                connectedDevice.DeviceType == "ACB Sentinel Energy LSI" ||
                connectedDevice.DeviceType == "ACB Sentinel LSIG" ||
                connectedDevice.DeviceType == "ACB Sentinel Energy LSIG" ||
                ProductService.IsProductMCCBSmart();
            // OAC needs the output contact module or an MCCB Smart device; PTA is offered only for
            // MCCB Smart.
            IsOacOptionVisible = connectedDevice.OutputContactModuleStatus || ProductService.IsProductMCCBSmart();
            IsPTAOptionVisible = ProductService.IsProductMCCBSmart();
        }

        /// <summary>
        /// Runs the second, third and fourth checks in that order. The first one that fails ends
        /// the flow with the popup left visible. Only when all pass does the advertise popup open,
        /// with GoNextClicked as its next action.
        /// </summary>
        private void DoOtherSecurityChecks()
        {
            if (!PassesSecondSecurityCheck())
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
                return;
            }

            if (!PassesThirdSecurityCheck())
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
                return;
            }

            if (!PassesFourthSecurityCheck())
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
                return;
            }
            var advertisePopup = (AdvertiseBeforeTestViewModel)_mainWindowViewModel.ChangePopUp(new AdvertiseBeforeTestViewModel(), true, true);
            advertisePopup.SetGoNextAction(GoNextClicked);

            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }
        /// <summary>
        /// Reads all setting values from the device before moving on to the curve choices page.
        /// </summary>
        private void GoNextClicked()
        {
            _deviceHandler.ReadAllDeviceSettingsValues();
            NavigateEvent("TestingCurveChoicesPage");
        }
        private void CronJob(object sender, EventArgs e)
        {
            // A busy worker means the previous check, including any popup flow running inside the
            // setter, has not finished, so this tick is skipped.
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs on the worker thread; the IsDeviceConnected setter, with any popups and navigation
        /// it triggers, is dispatched to the UI thread.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            bool isConnected = _deviceHandler.IsConnected();
            // Invoke blocks the worker until the setter returns, so the worker stays busy for the
            // whole UI-side reaction.
            Application.Current.Dispatcher.Invoke(() => IsDeviceConnected = isConnected);
        }
        /// <summary>
        /// The first set option wins, in this order: curve test, trip command, OAC, ZSI, PTA.
        /// </summary>
        private void OnSelectClicked()
        {
            if (TestTrippingCurve)
            {
                if (_isMCCBDevice)
                {
                    // MCCB devices need the first and second checks before the integrity page. If
                    // the second check fails, the popup is forced visible instead of toggled.
                    if (!PassesFirstSecurityCheck())
                    {
                        _mainWindowViewModel.ChangePopUpVisibility(null);
                        return;
                    }
                    if (!PassesSecondSecurityCheck())
                    {
                        _mainWindowViewModel?.ChangePopUpVisibility(true);
                        return;
                    }
                    NavigateEvent?.Invoke("TestingIntegrityPage");
                }
                else if (_isACBDevice)
                {
                    // ACB devices pass the first check here; DoOtherSecurityChecks then runs the
                    // remaining three.
                    if (!PassesFirstSecurityCheck())
                    {
                        _mainWindowViewModel.ChangePopUpVisibility(null);
                        return;
                    }
                    DoOtherSecurityChecks();
                }
            }
            else if (TripCommand)
            {
                // The connection is checked directly here instead of trusting _isDeviceConnected,
                // which can lag the poll by up to two seconds.
                if (_deviceHandler != null && _deviceHandler.IsConnected())
                {
                    if (_isMCCBDevice)
                    {
                        NavigateEvent?.Invoke("TripSwitchBreakerPage");
                    }
                    else if (_isACBDevice)
                    {
                        CheckIfBreakerIsOpen();                        
                    }
                }
                else
                {
                    // Without a connection the first check popup is shown with its link hidden and
                    // forced visible. Its result is not used here; the flow continues when the
                    // connection setter sees a reconnect.
                    var firstCheckView = (FirstStepCommissioningVerificationViewModel)_mainWindowViewModel?.ChangePopUp(new FirstStepCommissioningVerificationViewModel(), true, true);
                    if (firstCheckView != null) firstCheckView.SetIsCommissioningWithoutConnectionLinkVisible(false);
                    _mainWindowViewModel?.ChangePopUpVisibility(true);
                }
            }
            else if (OACTesting)
            {
                NavigateEvent?.Invoke("OacTestPage");
            }
            else if (ZsiTesting)
            {
                NavigateEvent?.Invoke("ZsiTestPage");
            }
            else if (PTATesting)
            {
                NavigateEvent?.Invoke("PtaTestPage");
            }
            else
            {
                // Reached only when Select runs with no option set.
                LogManager.GetCurrentClassLogger().Info("This case should never happen (TestingStartingPageViewModel - OnSelectClicked)");
            }
        }
        /// <summary>
        /// _isMCCBDevice is refreshed from the shared product before branching. If the breaker
        /// status cannot be read, the method does nothing.
        /// </summary>
        private void CheckIfBreakerIsOpen()
        {
            bool bIsOpen;
            ProductDto productDto = ConstantsProperties.GetProduct();
            _isMCCBDevice = ProductService.IsProductMCCBElectronics(productDto.DeviceType) || ProductService.IsProductMCCBSmart(productDto.DeviceType);
            if (IsBreakerOpen(_deviceHandler, out bIsOpen))
            {
                // MCCB devices return to this page. An open ACB breaker leads to the second trip
                // page for the current mode, unless DevelopmentWorkaroundEnabled is set. A closed
                // breaker, or the workaround, leads to the breaker-on page.
                if (_isMCCBDevice)
                {
                    NavigateEvent?.Invoke("TestingStartingPage");
                }
                else if (bIsOpen && !_developerHelper.DevelopmentWorkaroundEnabled)
                {
                    if (IsCommissioningSelected)
                    {
                        NavigateEvent?.Invoke("CommissioningTripSecondPage");
                    }
                    else
                    {
                        NavigateEvent?.Invoke("TestingTripSecondPage");
                    }
                }
                else
                {
                    NavigateEvent?.Invoke("CommissioningTripCircuitBreakerOnPage");
                }
            }
        }
        #endregion Methods
    }
}
