/*
 * Runs the trip-curve test screen for a connected breaker. The same code serves a commissioning
 * flow and a standalone testing flow, chosen by ConstantsProperties.IsCommissioningSelected.
 * Initialize builds the ordered test steps (L1, L2, L3, N, GF) and starts a BackgroundWorker,
 * whose DoWork runs TestCommissioningAsync to its end on the worker thread. That sequence reads
 * the device, works out every test current from the protection settings, and runs each step's
 * long-time, short-time, instantaneous or ground measurements through the RunTestFor*Async
 * helpers. UpdateTestUi folds the results into step statuses. Stop, back, skip and a failed device
 * call request cooperative cancellation through _isCancelRequested, and finished results are
 * written back to the product for the report commands.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ProductDto = Braroren.Selneren.Common.DTOs.ProductDto;
using ConstantsProperties = Braroren.Selneren.Common.Constants.ConstantsProperties;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Result cells are exposed as one TestItem property per phase and band, so the view can bind
    /// each cell directly. Step-level progress is carried by TestSteps, the *InProgress flags and
    /// TestCurveStatus, all updated from the worker while a run is active.
    /// </summary>
    public class CommissioningTestSecondScreenViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Runs the whole test sequence off the UI thread. Cancellation support is enabled so
        /// OnExit can call CancelAsync. RunWorkerAsync in Initialize throws while a previous DoWork
        /// is still running, so a new run needs the previous one to have returned.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker
        {
            WorkerSupportsCancellation = true
        };
        /// <summary>
        /// Read from the static DependencyInjection holder, not injected, and used only to resolve
        /// the main window view model.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Owner of the popup area; every popup here (report info, charge animation, LTD warning,
        /// lost connection) goes through ChangePopUp and ChangePopUpVisibility on it.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Single gateway to the breaker: reads settings, arms ports, runs each measurement and
        /// pauses or resumes the background jobs around a run.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Results of the measurements in the step now running. Each RunTestFor*Async helper
        /// appends its item here, and UpdateTestUi evaluates the list once the step ends and then
        /// clears it.
        /// </summary>
        private List<TestItem> _runningTests;
        /// <summary>
        /// All results of the current run, grown step by step by UpdateTestUi. At the end of the
        /// run it is stored on the product and then replaced by a fresh list.
        /// </summary>
        private List<TestItem> _completeListWithTests;
        /// <summary>
        /// Step now executing. It is null before the first Initialize and again after a run
        /// finishes; IsTestingNotStarted and HasTestingFailed are derived from it.
        /// </summary>
        private TestStepNameEnum? _inProgressStep;
        private readonly IDataService _dataService;
        private bool _isLTDInProgress;
        private bool _isSTDInProgress;
        private bool _isINSTInProgress;
        private bool _isGFInProgress;
        /// <summary>
        /// Set when a device call throws. It tells ReturnAndResetTestData to skip the device reset
        /// and the navigation, because the catch block has already navigated away and shown the
        /// lost-connection popup.
        /// </summary>
        private bool _isFromDisconnecting;
        /// <summary>
        /// Command properties bound by the view; each one is created once in the constructor and
        /// never replaced afterwards.
        /// </summary>
        public ICommand NextClickedEvent { get; set; }
        public ICommand ViewReportCommand { get; set; }
        public ICommand NavigateBack { get; set; }
        public ICommand StopTest { get; set; }
        public ICommand EndTestCommand { get; set; }
        /// <summary>
        /// True when no long-time test current below the instantaneous or short-time pickup could
        /// be found. The LTD measurement is then given a current of 0, and a warning popup appears
        /// before the first step.
        /// </summary>
        private bool _isLtdTestPointSkipped;
        private string _sProgressTimeLeft;
        /// <summary>
        /// Milliseconds left in the current estimate. UpdateTimeLeft subtracts 1000 on each timer
        /// tick, and GetProgressTimeLeft overwrites the value from every fresh estimate.
        /// </summary>
        private int _nProgressTimeLeft;
        private double _dProgressValue;
        private string _sCurrentTestTime;
        /// <summary>
        /// Text shown for the point now being measured, in the form I:&lt;current&gt;A, &lt;max
        /// trip time&gt;s.
        /// </summary>
        private string _currentTestInfo;
        /// <summary>
        /// Supplies per-test time estimates, the progress increment and the maximum for the
        /// progress bar. Initialize resets it with null arguments; the sequence restarts it with
        /// the connected device once it knows whether the LTD point is skipped.
        /// </summary>
        private readonly ProgressbarHandler _progressbarHandler;
        /// <summary>
        /// Calls UpdateTimeLeft every 1000 ms from TestStarted until TestExecuted stops it, so the
        /// remaining-time text counts down during a measurement.
        /// </summary>
        private readonly TimerTaskHandler _timeLeftUpdateTimer;
        /// <summary>
        /// Written from the UI thread (stop, back, skip) and from the catch blocks, and read by the
        /// worker between stages, hence volatile. Only Initialize sets it back to false.
        /// </summary>
        private volatile bool _isCancelRequested;

        /// <summary>
        /// Suffixes appended to the short-time and ground delay settings in the testing report when
        /// the setting text does not already mention i²t.
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";

        /// <summary>
        /// Marker for a disabled setting. It is compared exactly against the Ii, Isd, Ig and
        /// In_proc strings, and case-insensitively against the *ProtectionActive flags.
        /// </summary>
        private const string ConstantStringOff = "OFF";

        /// <summary>
        /// Report generator created once from the factory in the constructor and shared by the
        /// commissioning and the testing report paths.
        /// </summary>
        private readonly GeneratePdfReport _generatePdfReport;
        private TestItem _l1LTestResult;
        private TestItem _l1SLoTestResult;
        private TestItem _l1SHiTestResult;
        private TestItem _l1ILoTestResult;
        private TestItem _l1IHiTestResult;
        private TestItem _l2LTestResult;
        private TestItem _l2SHiTestResult;
        private TestItem _l2SLoTestResult;
        private TestItem _l2IHiTestResult;
        private TestItem _l2ILoTestResult;
        private TestItem _l3LTestResult;
        private TestItem _l3SHiTestResult;
        private TestItem _l3SLoTestResult;
        private TestItem _l3IHiTestResult;
        private TestItem _l3ILoTestResult;
        private TestItem _nLTestResult;
        private TestItem _nSHiTestResult;
        private TestItem _nSLoTestResult;
        private TestItem _nIHiTestResult;
        private TestItem _nILoTestResult;
        private TestItem _gFHiTestResult;
        private TestItem _gFLoTestResult;
        /// <summary>
        /// Per-point and per-step status shown in the view. ResetStatus clears it at the start of
        /// each run, and the Start* methods and UpdateTestUi set InProgress, Success or Error as
        /// points finish.
        /// </summary>
        private TestCurveStatus _testCurveStatus = new TestCurveStatus();
        /// <summary>
        /// Tells a user stop from other cancellations. Only when this is set does
        /// ReturnAndResetTestData mark the worker result cancelled, reset the device and leave the
        /// page.
        /// </summary>
        private bool _wasStopTestRequested;
        /// <summary>
        /// Set by StopTestCommand and cleared by ReturnAndResetTestData, so further stop clicks are
        /// ignored while the first stop is being handled.
        /// </summary>
        private bool _isExecuting;

        /// <summary>
        /// Bound so the view can show that the long-time point was left out of this run.
        /// </summary>
        public bool IsLtdTestPointSkipped { get => _isLtdTestPointSkipped; set { _isLtdTestPointSkipped = value; OnPropertyChanged(nameof(IsLtdTestPointSkipped)); } }

        public TestItem L1SLoTestResult { get => _l1SLoTestResult; set { _l1SLoTestResult = value; OnPropertyChanged(nameof(L1SLoTestResult)); } }
        public TestItem L1SHiTestResult { get => _l1SHiTestResult; set { _l1SHiTestResult = value; OnPropertyChanged(nameof(L1SHiTestResult)); } }

        public TestItem L1ILoTestResult { get => _l1ILoTestResult; set { _l1ILoTestResult = value; OnPropertyChanged(nameof(L1ILoTestResult)); } }
        public TestItem L1IHiTestResult { get => _l1IHiTestResult; set { _l1IHiTestResult = value; OnPropertyChanged(nameof(L1IHiTestResult)); } }
        public TestItem L1LTestResult { get => _l1LTestResult; set { _l1LTestResult = value; OnPropertyChanged(nameof(L1LTestResult)); } }

        public TestItem L2LTestResult { get => _l2LTestResult; set { _l2LTestResult = value; OnPropertyChanged(nameof(L2LTestResult)); } }
        public TestItem L2SHiTestResult { get => _l2SHiTestResult; set { _l2SHiTestResult = value; OnPropertyChanged(nameof(L2SHiTestResult)); } }
        public TestItem L2SLoTestResult { get => _l2SLoTestResult; set { _l2SLoTestResult = value; OnPropertyChanged(nameof(L2SLoTestResult)); } }

        public TestItem L2IHiTestResult { get => _l2IHiTestResult; set { _l2IHiTestResult = value; OnPropertyChanged(nameof(L2IHiTestResult)); } }
        public TestItem L2ILoTestResult { get => _l2ILoTestResult; set { _l2ILoTestResult = value; OnPropertyChanged(nameof(L2ILoTestResult)); } }

        public TestItem L3LTestResult { get => _l3LTestResult; set { _l3LTestResult = value; OnPropertyChanged(nameof(L3LTestResult)); } }
        public TestItem L3SHiTestResult { get => _l3SHiTestResult; set { _l3SHiTestResult = value; OnPropertyChanged(nameof(L3SHiTestResult)); } }
        public TestItem L3SLoTestResult { get => _l3SLoTestResult; set { _l3SLoTestResult = value; OnPropertyChanged(nameof(L3SLoTestResult)); } }

        public TestItem L3IHiTestResult { get => _l3IHiTestResult; set { _l3IHiTestResult = value; OnPropertyChanged(nameof(L3IHiTestResult)); } }
        public TestItem L3ILoTestResult { get => _l3ILoTestResult; set { _l3ILoTestResult = value; OnPropertyChanged(nameof(L3ILoTestResult)); } }

        public TestItem NLTestResult { get => _nLTestResult; set { _nLTestResult = value; OnPropertyChanged(nameof(NLTestResult)); } }
        public TestItem NSHiTestResult { get => _nSHiTestResult; set { _nSHiTestResult = value; OnPropertyChanged(nameof(NSHiTestResult)); } }
        public TestItem NSLoTestResult { get => _nSLoTestResult; set { _nSLoTestResult = value; OnPropertyChanged(nameof(NSLoTestResult)); } }

        public TestItem NIHiTestResult { get => _nIHiTestResult; set { _nIHiTestResult = value; OnPropertyChanged(nameof(NIHiTestResult)); } }
        public TestItem NILoTestResult { get => _nILoTestResult; set { _nILoTestResult = value; OnPropertyChanged(nameof(NILoTestResult)); } }

        public TestItem GFHiTestResult { get => _gFHiTestResult; set { _gFHiTestResult = value; OnPropertyChanged(nameof(GFHiTestResult)); } }
        public TestItem GFLoTestResult { get => _gFLoTestResult; set { _gFLoTestResult = value; OnPropertyChanged(nameof(GFLoTestResult)); } }

        /// <summary>
        /// Replacing the whole object raises a notification; the Start* methods and UpdateTestUi
        /// instead change its members in place.
        /// </summary>
        public TestCurveStatus TestCurveStatus { get => _testCurveStatus; set { _testCurveStatus = value; OnPropertyChanged(nameof(TestCurveStatus)); } }

        /// <summary>
        /// Wires the commands and the worker's DoWork handler. MainWindowViewModel must be
        /// registered in the static provider, or GetRequiredService throws here.
        /// </summary>
        public CommissioningTestSecondScreenViewModel(IDeviceHandler deviceHandler, IGeneratePdfReportFactory generatePdfReportFactory, IDataService dataService)
        {
            _deviceHandler = deviceHandler;
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextClickedEvent = new RelayCommand(x => OnNextClicked());
            EndTestCommand = new RelayCommand(x => EndTest());
            ViewReportCommand = new RelayCommand(x => GenerateReport());
            StopTest = new RelayCommand(x => StopTestCommand());
            // GetResult blocks the worker thread on the async sequence, so the worker stays busy
            // until the whole run, every awaited device call included, has ended. An exception
            // escaping the sequence is captured by the BackgroundWorker rather than thrown on the
            // UI thread.
            worker.DoWork += (s, e) => TestCommissioningAsync(s, e).GetAwaiter().GetResult();
            _dataService = dataService;
            _generatePdfReport = generatePdfReportFactory.Create();
            _sProgressTimeLeft = null;
            _nProgressTimeLeft = 0;
            _dProgressValue = 0;

            _progressbarHandler = new ProgressbarHandler();
            // The 1000 ms period matches the 1000 ms that UpdateTimeLeft subtracts on each tick.
            _timeLeftUpdateTimer = new TimerTaskHandler(UpdateTimeLeft, 1000);

            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        /// <summary>
        /// Disposes only the worker; it neither requests cancellation of a running sequence nor
        /// stops the time-left timer.
        /// </summary>
        public void Dispose()
        {
            worker.Dispose();
        }

        /// <summary>
        /// Generates the commissioning report for ConstantsProperties.DeviceSelected on a
        /// thread-pool thread. It then calls ChangePopUpVisibility(null) only while the popup is
        /// visible, the inverse of the show step in GeneratePdfReport, which closes the charge
        /// animation.
        /// </summary>
        public async Task GenerateReportAsync()
        {
            // The generator takes a list of products, so the selected device is wrapped in a
            // one-item list.
            await Task.Run(() => _generatePdfReport.GenerateReport(new List<ProductInformationItem>() { ConstantsProperties.DeviceSelected }));
            if (_mainWindowViewModel.PopUpVisibility)
               _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Action handed to the report-information popup. In commissioning mode the selected device
        /// is reported as it is. In testing mode a ProductInformationItem is built from
        /// GetProduct() with the settings reformatted for the report. Both paths show a
        /// ChargeAnimationViewModel popup and start generation without awaiting it, so this method
        /// returns at once and the popup closes when generation ends.
        /// </summary>
        private void GeneratePdfReport()
        {
            if (ConstantsProperties.IsCommissioningSelected)
            {
                _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel());
                if (!_mainWindowViewModel.PopUpVisibility)
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                // Not awaited, so GeneratePdfReport returns while the PDF is still being built.
                GenerateReportAsync();
            }
            else
            {
                ProductDto _productDeviceSelected = ConstantsProperties.GetProduct();
                // Only the fields the testing report needs are copied. CommissionedDeviceSettings
                // starts empty and is filled below according to the device family.
                ProductInformationItem _deviceCommissioned = new ProductInformationItem
                {
                    BomId = _productDeviceSelected.ProductCodeId,
                    ProductName = _productDeviceSelected.ProductName,
                    TestResults = _productDeviceSelected.TestResults,
                    DictionaryOfSettingsWithValues = new DictionaryOfSettingsWithValuesItem
                    {
                        In_A = _productDeviceSelected.In_A
                    },
                    NumberOfPoles = _productDeviceSelected.Poles,
                    ProductFamily = "",
                    TripCurveTestStatus = _productDeviceSelected.TripCurveTestStatus,
                    TripCommandStatus = _productDeviceSelected.TripCommandStatus,
                    ProductType = _productDeviceSelected.DeviceType,
                    CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem(),
                    IsTrippingCurveTested = _productDeviceSelected.IsTrippingCurveTested
                };

                // For ACB Energy devices each protection group is copied only when its
                // *ProtectionActive flag equals ON, compared case-insensitively. Any other value,
                // including null (which string.Compare orders before ON), writes OFF into both
                // fields of that group.
                if (ProductService.IsProductACBEnergy(_productDeviceSelected.DeviceType))
                {
                    if (string.Compare(_productDeviceSelected.NeutralProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                    {
                        _deviceCommissioned.CommissionedDeviceSettings.In_A = _productDeviceSelected.In_A;
                        _deviceCommissioned.CommissionedDeviceSettings.In_proc = _productDeviceSelected.In_proc;
                    }
                    else
                    {
                        _deviceCommissioned.CommissionedDeviceSettings.In_A = ConstantStringOff;
                        _deviceCommissioned.CommissionedDeviceSettings.In_proc = ConstantStringOff;
                    }

                    // Ground-fault delay: a Tg of 200 with I2tShort true becomes 200 ms,i²t ON,
                    // while a Tg that already contains i²t is copied unchanged. The i²t state for
                    // this group is read from I2tShort.
                    if (string.Compare(_productDeviceSelected.GroundProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                    {
                        var longtimei2t = _productDeviceSelected.I2tShort ? i2tOn : i2tOff;
                        if (!_productDeviceSelected.Tg.Contains("i²t"))
                            _deviceCommissioned.CommissionedDeviceSettings.Tg = _productDeviceSelected.Tg + " ms," + longtimei2t;
                        else
                            _deviceCommissioned.CommissionedDeviceSettings.Tg = _productDeviceSelected.Tg;
                        _deviceCommissioned.CommissionedDeviceSettings.Ig = _productDeviceSelected.Ig;
                    }
                    else
                    {
                        _deviceCommissioned.CommissionedDeviceSettings.Tg = ConstantStringOff;
                        _deviceCommissioned.CommissionedDeviceSettings.Ig = ConstantStringOff;
                    }

                    // Instantaneous protection has only the Ii value, written as OFF when the flag
                    // is not ON.
                    if (string.Compare(_productDeviceSelected.InstantaneousProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                        _deviceCommissioned.CommissionedDeviceSettings.Ii = _productDeviceSelected.Ii;
                    else
                        _deviceCommissioned.CommissionedDeviceSettings.Ii = ConstantStringOff;

                    // Short-time delay is formatted like Tg: a Tsd of 100 with I2tShort false
                    // gives 100 ms,i²t OFF.
                    if (string.Compare(_productDeviceSelected.ShortProtectionActive, "ON", true, CultureInfo.CurrentCulture) == 0)
                    {
                        var shortimei2t = _productDeviceSelected.I2tShort ? i2tOn : i2tOff;
                        if (!_productDeviceSelected.Tsd.Contains("i²t"))
                            _deviceCommissioned.CommissionedDeviceSettings.Tsd = _productDeviceSelected.Tsd + " ms," + shortimei2t;
                        else
                            _deviceCommissioned.CommissionedDeviceSettings.Tsd = _productDeviceSelected.Tsd;
                        _deviceCommissioned.CommissionedDeviceSettings.Isd = _productDeviceSelected.Isd;
                    }
                    else
                    {
                        _deviceCommissioned.CommissionedDeviceSettings.Tsd = ConstantStringOff;
                        _deviceCommissioned.CommissionedDeviceSettings.Isd = ConstantStringOff;
                    }
                }
                else if (ProductService.IsProductACBBasic(_productDeviceSelected.DeviceType))
                {
                    // ACB Basic devices get the raw setting values, with no ON/OFF check and no ms
                    // or i²t formatting.
                    _deviceCommissioned.CommissionedDeviceSettings.In_A = _productDeviceSelected.In_A;
                    _deviceCommissioned.CommissionedDeviceSettings.In_proc = _productDeviceSelected.In_proc;
                    _deviceCommissioned.CommissionedDeviceSettings.Isd = _productDeviceSelected.Isd;
                    _deviceCommissioned.CommissionedDeviceSettings.Tsd = _productDeviceSelected.Tsd;
                    _deviceCommissioned.CommissionedDeviceSettings.Ii = _productDeviceSelected.Ii;
                    _deviceCommissioned.CommissionedDeviceSettings.Ig = _productDeviceSelected.Ig;
                    _deviceCommissioned.CommissionedDeviceSettings.Tg = _productDeviceSelected.Tg;
                }
                // Long-time values are copied for every device family, including types that match
                // neither branch above.
                _deviceCommissioned.CommissionedDeviceSettings.Tr = _productDeviceSelected.Tr;
                _deviceCommissioned.CommissionedDeviceSettings.Ir1 = _productDeviceSelected.Ir1;
                _deviceCommissioned.CommissionedDeviceSettings.Ir2 = _productDeviceSelected.Ir2;
                _deviceCommissioned.CommissionedDeviceSettings.Ir_A = _productDeviceSelected.Ir_A;

                // The popup is shown only if hidden; GenerateTestingReportAsync closes it again
                // when the PDF is done.
                _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel());
                if (!_mainWindowViewModel.PopUpVisibility)
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                GenerateTestingReportAsync(_deviceCommissioned);
            }
        }

        /// <summary>
        /// Opens the report-information popup and registers GeneratePdfReport as its generate
        /// action, so the report is built only when the user confirms in that popup. The popup view
        /// model returned by ChangePopUp is cast back so the action can be set.
        /// </summary>
        private void GenerateReport()
        {
            var informationsForReportPopupViewModel = (InformationsForReportPopupViewModel)_mainWindowViewModel.ChangePopUp(new InformationsForReportPopupViewModel(_dataService));
            informationsForReportPopupViewModel.Awake();
            informationsForReportPopupViewModel.SetGenerateReportAction(GeneratePdfReport);
            if (!_mainWindowViewModel.PopUpVisibility)
                _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Testing-mode counterpart of GenerateReportAsync, using the TestingPdf requester for the
        /// item that GeneratePdfReport assembled.
        /// </summary>
        public async Task GenerateTestingReportAsync(ProductInformationItem item)
        {
            await Task.Run(() => _generatePdfReport.GenerateTestingReport(item, Common.DTOs.Enums.ReportRequesterEnum.TestingPdf));
            if (_mainWindowViewModel.PopUpVisibility)
                _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Testing mode always shows EndTest. Commissioning shows QuitCommissioning once
        /// HasTestingFailed is true, and Next otherwise. The value is computed on each read, so the
        /// sequence raises a change notification for it at the end of a run.
        /// </summary>
        public string EndTestingPhaseButtonText => !ConstantsProperties.IsCommissioningSelected ? Application.Current.FindResource("EndTest").ToString() : HasTestingFailed ? Application.Current.FindResource("QuitCommissioning").ToString() : Application.Current.FindResource("Next").ToString();

        /// <summary>
        /// Testing mode labels the button as viewing the full report and commissioning as
        /// generating one; both bind to GenerateReport.
        /// </summary>
        public string GenerateReportButtonText => !ConstantsProperties.IsCommissioningSelected ? Application.Current.FindResource("ViewFullReport").ToString() : Application.Current.FindResource("GenerateReport").ToString();

        /// <summary>
        /// Commissioning goes back to the enclosure page and testing to the testing start page. No
        /// device cleanup happens here.
        /// </summary>
        private void EndTest()
        {
            if (ConstantsProperties.IsCommissioningSelected)
            {
                NavigateEvent?.Invoke("CommissioningEnclosurePage");
            }
            else
            {
                NavigateEvent?.Invoke("TestingStartingPage");
            }
        }

        /// <summary>
        /// User stop: requests cancellation through OnExit and marks the stop as user-initiated.
        /// The worker notices _isCancelRequested at its next check and calls
        /// ReturnAndResetTestData, which clears IsExecuting again. While IsExecuting is set,
        /// further calls return at once.
        /// </summary>
        private void StopTestCommand()
        {
            if (IsExecuting)
            {
                return;
            }

            OnExit();
            _wasStopTestRequested = true;
            IsExecuting = true;
        }

        /// <summary>
        /// Called by the worker at every cancellation exit. It returns at once unless the user
        /// pressed stop, so skip and lost-connection cancellations leave e.Cancel false and do no
        /// reset here. For a user stop it resets the device and leaves the screen, unless a lost
        /// connection has already navigated away.
        /// </summary>
        private void ReturnAndResetTestData(DoWorkEventArgs e)
        {
            if (!_wasStopTestRequested)
                return;

            // Marks the worker's result as cancelled.
            e.Cancel = true;
            if (!_isFromDisconnecting)
            {
                // The testing values are reset and the log impact re-enabled before the ports are
                // released, and only then is the page left.
                _deviceHandler.ResetValuesForTesting();
                _deviceHandler.EnableLogImpact(true);
                _deviceHandler.SetThermalImage();
                _deviceHandler.ReleaseAllPorts();
                if (ConstantsProperties.IsCommissioningSelected)
                    NavigateEvent?.Invoke("CommissioningTestViewModel");
                else
                    NavigateEvent?.Invoke("TestingCurveChoicesPage");
            }
            // A stop can arrive mid-measurement while the time-left timer is still ticking, so it
            // is stopped here.
            _timeLeftUpdateTimer.StopTimer();
            IsExecuting = false;
            // Resumes the background jobs paused at the start of TestCommissioningAsync.
            _deviceHandler.StartCronJobsForTesting();
        }

        /// <summary>
        /// Also true after a run completes, because the sequence sets InProgressStep back to null.
        /// OnNavigateBack then navigates directly instead of stopping.
        /// </summary>
        public bool IsTestingNotStarted => !InProgressStep.HasValue;

        /// <summary>
        /// Constant false, exposed only for binding.
        /// </summary>
        public bool IsVisible => false;

        /// <summary>
        /// True while a run is going and also after a run where no step failed but some step did
        /// not reach Success, for example a step left NotStarted.
        /// </summary>
        public bool ShowTestingNowData => !HasTestingFailed && !HasTestingPassed;

        /// <summary>
        /// Reports only once no step is in progress, so a failing step does not change the UI
        /// mid-run. Reading this before Initialize has set TestSteps throws, since Any rejects a
        /// null source.
        /// </summary>
        public bool HasTestingFailed => InProgressStep == null && TestSteps.Any(s => s.Status == TestStepStatusEnum.Error);

        /// <summary>
        /// All returns true for an empty source; TestSteps is never empty after Initialize
        /// succeeds.
        /// </summary>
        public bool HasTestingPassed => TestSteps.All(s => s.Status == TestStepStatusEnum.Success);

        /// <summary>
        /// The four *InProgress flags exclude one another: setting one true sets the other three
        /// false through their setters, each raising its own notification. Setting a flag false
        /// touches only that flag, so the setters do not recurse without end.
        /// </summary>
        public bool IsLTDInProgress
        {
            get => _isLTDInProgress;
            set { _isLTDInProgress = value; if (_isLTDInProgress) { IsSTDInProgress = false; IsGFInProgress = false; IsINSTInProgress = false; } OnPropertyChanged(nameof(IsLTDInProgress)); }
        }
        public bool IsSTDInProgress
        {
            get => _isSTDInProgress;
            set { _isSTDInProgress = value; if (_isSTDInProgress) { IsLTDInProgress = false; IsGFInProgress = false; IsINSTInProgress = false; } OnPropertyChanged(nameof(IsSTDInProgress)); }
        }
        public bool IsINSTInProgress
        {
            get => _isINSTInProgress;
            set { _isINSTInProgress = value; if (_isINSTInProgress) { IsLTDInProgress = false; IsGFInProgress = false; IsSTDInProgress = false; } OnPropertyChanged(nameof(IsINSTInProgress)); }
        }
        public bool IsGFInProgress
        {
            get => _isGFInProgress;
            set { _isGFInProgress = value; if (_isGFInProgress) { IsLTDInProgress = false; IsINSTInProgress = false; IsSTDInProgress = false; } OnPropertyChanged(nameof(IsGFInProgress)); }
        }

        /// <summary>
        /// Also notifies IsTestingNotStarted, which is derived from this value.
        /// </summary>
        public TestStepNameEnum? InProgressStep
        {
            get => _inProgressStep;
            set { _inProgressStep = value; OnPropertyChanged(nameof(IsTestingNotStarted)); OnPropertyChanged(nameof(InProgressStep)); }
        }

        /// <summary>
        /// ProgressTimeLeft, ProgressValue, CurrentTestTime and CurrentTestInfo are written from
        /// the worker by TestStarted, the timer and the RunTestFor* helpers, and reset by
        /// Initialize.
        /// </summary>
        public string ProgressTimeLeft { get => _sProgressTimeLeft; set { _sProgressTimeLeft = value; OnPropertyChanged(nameof(ProgressTimeLeft)); } }

        public double ProgressValue { get => _dProgressValue; set { _dProgressValue = value; OnPropertyChanged(nameof(ProgressValue)); } }

        public string CurrentTestTime { get => _sCurrentTestTime; set { _sCurrentTestTime = value; OnPropertyChanged(nameof(CurrentTestTime)); } }

        public string CurrentTestInfo { get => _currentTestInfo; set { _currentTestInfo = value; OnPropertyChanged(nameof(CurrentTestInfo)); } }

        /// <summary>
        /// Mirrors a static setting for binding; no change notification is ever raised for it.
        /// </summary>
        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        /// <summary>
        /// Moves on once results are shown: commissioning continues to the trip page, and testing
        /// returns to its start page.
        /// </summary>
        public void OnNextClicked()
        {
            if (ConstantsProperties.IsCommissioningSelected)
                NavigateEvent?.Invoke("CommissioningTripPage");
            else
                NavigateEvent?.Invoke("TestingStartingPage");
        }

        /// <summary>
        /// Before a run starts, or after it has finished, back navigates to the previous page of
        /// the current flow. While a step is in progress it stops the test instead.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            if (ConstantsProperties.IsCommissioningSelected)
            {
                if (IsTestingNotStarted)
                    NavigateEvent?.Invoke("CommissioningTestViewModel");
                else
                    StopTestCommand();
            }
            else
            {
                if (IsTestingNotStarted)
                    NavigateEvent?.Invoke("TestingCurveChoicesPage");
                else
                    StopTestCommand();
            }
        }

        public override string Name => nameof(CommissioningTestSecondScreenViewModel);

        public override string Title => nameof(CommissioningTestSecondScreenViewModel);

        /// <summary>
        /// Steps built by Initialize, in the order L1, L2, L3, N, GF. The sequence looks steps up
        /// by name, so a step missing from this list is not run.
        /// </summary>
        public List<TestStep> TestSteps { get; set; }

        /// <summary>
        /// Nothing to prepare on wake; all per-run setup is done in Initialize.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// Resets all per-run state, builds TestSteps, points InProgressStep at the first step and
        /// starts the worker. It runs each time the screen is entered for a new run.
        /// </summary>
        public override void Initialize()
        {
            // Results, flags and progress are reset before the steps are built, so a reused screen
            // starts the second run clean.
            ResetTestResults();
            IsLtdTestPointSkipped = false;
            // The cancellation and stop flags of the previous run must be cleared before the
            // worker starts, or the new run would exit at its first check.
            _isCancelRequested = false;
            _wasStopTestRequested = false;
            IsExecuting = false;
            // Called with a null device and false to clear the handler; the sequence calls it
            // again with the connected device.
            _progressbarHandler.StartTesting(null, null, false);
            ProgressValue = 0;
            CurrentTestTime = "";
            ProgressTimeLeft = "";
            _nProgressTimeLeft = 0;
            _isFromDisconnecting = false;
            TestCurveStatus.L1LStartedStatus = TestStepStatusEnum.NotStarted;
            if (ConstantsProperties.IsCommissioningSelected)
            {
                // Commissioning always tests L1 to L3 and writes the matching choices into the
                // shared TestingCurveChoices, which the Start* methods read.
                _deviceHandler.ReadDataForTestingPage();
                TestSteps = new List<TestStep>();
                // IsLtdTestPointSkipped was reset above, so this always stores true; a later skip
                // changes only IsLtdTestPointSkipped.
                Common.ConstantsProperties.TestingCurveChoices.LtdSelected = !IsLtdTestPointSkipped;
                TestSteps.Add(new TestStep { Name = TestStepNameEnum.L1, Status = TestStepStatusEnum.NotStarted });
                Common.ConstantsProperties.TestingCurveChoices.L1IsSelected = true;
                TestSteps.Add(new TestStep { Name = TestStepNameEnum.L2, Status = TestStepStatusEnum.NotStarted });
                Common.ConstantsProperties.TestingCurveChoices.L2IsSelected = true;
                TestSteps.Add(new TestStep { Name = TestStepNameEnum.L3, Status = TestStepStatusEnum.NotStarted });
                Common.ConstantsProperties.TestingCurveChoices.L3IsSelected = true;
                // Substring checks on the product type: a type containing LI enables
                // instantaneous, and one containing LSI (which includes LSIG types) enables
                // short-time and instantaneous. These flags are only set true here, never cleared.
                if (ConstantsProperties.DeviceSelected.ProductType.Contains("LI"))
                {
                    Common.ConstantsProperties.TestingCurveChoices.InstSelected = true;
                }
                if (ConstantsProperties.DeviceSelected.ProductType.Contains("LSI"))
                {
                    Common.ConstantsProperties.TestingCurveChoices.StdSelected = true;
                    Common.ConstantsProperties.TestingCurveChoices.InstSelected = true;
                }
                // The N step is added only when the commissioned neutral setting is not exactly
                // OFF.
                if (ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.In_proc != ConstantStringOff)
                {
                    TestSteps.Add(new TestStep { Name = TestStepNameEnum.N, Status = TestStepStatusEnum.NotStarted });
                    Common.ConstantsProperties.TestingCurveChoices.NIsSelected = true;
                }
                // GF is added only for the two LSIG ACB types named here, and only when the
                // commissioned Ig is not OFF.
                if ((ConstantsProperties.DeviceSelected.ProductType == "ACB Sentinel Energy LSIG" | ConstantsProperties.DeviceSelected.ProductType == "ACB Sentinel LSIG") && ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ig != ConstantStringOff)
                {
                    TestSteps.Add(new TestStep { Name = TestStepNameEnum.GF, Status = TestStepStatusEnum.NotStarted });
                    Common.ConstantsProperties.TestingCurveChoices.GfSelected = true;
                }
            }
            else
            {
                TestSteps = new List<TestStep>();
                // Testing mode: when ground fault is the only band chosen, a single GF step is
                // created whatever the phase choices. Otherwise there is one step per selected
                // phase, with GF added when it was chosen.
                if (Common.ConstantsProperties.TestingCurveChoices.GfSelected && !Common.ConstantsProperties.TestingCurveChoices.LtdSelected && !Common.ConstantsProperties.TestingCurveChoices.StdSelected && !Common.ConstantsProperties.TestingCurveChoices.InstSelected)
                {
                    TestSteps.Add(new TestStep { Name = TestStepNameEnum.GF, Status = TestStepStatusEnum.NotStarted });
                }
                else
                {
                    if (Common.ConstantsProperties.TestingCurveChoices.L1IsSelected)
                    {
                        TestSteps.Add(new TestStep { Name = TestStepNameEnum.L1, Status = TestStepStatusEnum.NotStarted });
                    }
                    if (Common.ConstantsProperties.TestingCurveChoices.L2IsSelected)
                    {
                        TestSteps.Add(new TestStep { Name = TestStepNameEnum.L2, Status = TestStepStatusEnum.NotStarted });
                    }
                    if (Common.ConstantsProperties.TestingCurveChoices.L3IsSelected)
                    {
                        TestSteps.Add(new TestStep { Name = TestStepNameEnum.L3, Status = TestStepStatusEnum.NotStarted });
                    }
                    if (Common.ConstantsProperties.TestingCurveChoices.NIsSelected)
                    {
                        TestSteps.Add(new TestStep { Name = TestStepNameEnum.N, Status = TestStepStatusEnum.NotStarted });
                    }
                    if (Common.ConstantsProperties.TestingCurveChoices.GfSelected)
                    {
                        TestSteps.Add(new TestStep { Name = TestStepNameEnum.GF, Status = TestStepStatusEnum.NotStarted });
                    }
                }
            }
            // First throws on an empty list, so at least one phase or GF must be selected.
            // RunWorkerAsync then throws if the previous run's DoWork has not returned yet.
            InProgressStep = TestSteps.First().Name;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Requests cancellation and resumes the background jobs. The sequence keeps going until
        /// its next _isCancelRequested check; a measurement already sent to the device is awaited,
        /// not aborted by this method.
        /// </summary>
        public override void OnExit()
        {
            // Set before CancelAsync. The sequence checks this flag, not the worker's
            // CancellationPending.
            _isCancelRequested = true;
            worker.CancelAsync();
            _deviceHandler.StartCronJobsForTesting();
        }

        /// <summary>
        /// Busy flag used by StopTestCommand and notified to the view.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged("IsExecuting");
            }
        }

        /// <summary>
        /// Sets the device input ports for the protections a type has before testing. ACB Sentinel
        /// LI gets none, the LSI types listed get the short-time port, and the LSIG and MCCB Energy
        /// types get both the short-time and the ground port. A type in neither list gets no port
        /// change.
        /// </summary>
        private void RunSecurityChecks(ProductDto connectedDevice)
        {
            if (connectedDevice.DeviceType == "ACB Sentinel LI")
            {
                return;
            }

            if (connectedDevice.DeviceType == "ACB Sentinel LSI" || connectedDevice.DeviceType == "ACB Sentinel Energy LSI" || connectedDevice.DeviceType == "MCCB LSI Neutral" || connectedDevice.DeviceType == "MCCB LSI Plus" || connectedDevice.DeviceType == "MCCB LSI Plus AB" || connectedDevice.DeviceType == "MCCB LSI")
            {
                _deviceHandler.SetLspShortInputPortState();
            }

            if (connectedDevice.DeviceType == "ACB Sentinel LSIG" || connectedDevice.DeviceType == "ACB Sentinel Energy LSIG" ||
                connectedDevice.DeviceType == "MCCB LSIG" || connectedDevice.DeviceType == "MCCB Energy" || connectedDevice.DeviceType == "MCCB Energy AB")
            {
                _deviceHandler.SetLspShortInputPortState();
                _deviceHandler.SetLspGroundInputPortState();
            }
        }

        /// <summary>
        /// Test sequence run on the worker thread. It pauses the background jobs, reads the
        /// device's settings and firmware version, arms the ports and resets test values, then
        /// works out every test current from the settings and runs each step in TestSteps. Between
        /// stages it checks _isCancelRequested and, if set, hands over to ReturnAndResetTestData
        /// and returns. At the end it records the results on the product and restores logging,
        /// ports and background jobs.
        /// </summary>
        private async Task TestCommissioningAsync(object sender, DoWorkEventArgs e)
        {
            // Background jobs are paused for the length of the run. They are resumed on normal
            // completion, or by whichever path requested cancellation.
            _deviceHandler.StopCronJobsForTesting();
            _deviceHandler.ReadAllDataForHomePage();


            // Energy ACBs use a separate settings read; every other type uses the general one.
            ProductDto _connectedDevice = ConstantsProperties.GetProduct();
            if (_connectedDevice.DeviceType == "ACB Sentinel Energy LSI" || _connectedDevice.DeviceType == "ACB Sentinel Energy LSIG")
                _deviceHandler.ReadDeviceSettingsValuesForEnergy();
            else
                _deviceHandler.ReadAllDeviceSettingsValues();
            _deviceHandler.ReadProductVersionAllDevices();

            // Holds major, minor and macro only if all three parse. Otherwise it stays empty, and
            // every version test below needs Count >= 3, so an unparsable version never counts as
            // the early ACB Basic firmware.
            List<double> productVersion = new List<double>();
            double major;
            double minor;
            double macro;
            // Versions parse with the current culture, unlike the settings below, which parse with
            // the invariant culture.
            if (double.TryParse(_connectedDevice.MajorVersion, out major) && double.TryParse(_connectedDevice.MinorVersion, out minor) && double.TryParse(_connectedDevice.MacroVersion, out macro))
            {
                productVersion.Add(major);
                productVersion.Add(minor);
                productVersion.Add(macro);
            }

            // Both lists are recreated per run on the worker thread before any measurement adds to
            // them.
            _completeListWithTests = new List<TestItem>();
            _runningTests = new List<TestItem>();

            // Ports are set before the test limits are initialised and before the first
            // cancellation check.
            RunSecurityChecks(_connectedDevice);

            _deviceHandler.InitMinMaxValuesForTesting();

            // First cancellation point. A stop pressed while the device was being read ends the
            // run before log impact and the test values are changed.
            if (_isCancelRequested)
            {
                ReturnAndResetTestData(e);
                return;
            }
            // Turned off for the run and turned back on at the end, in ReturnAndResetTestData and
            // in SkipTestingClicked.
            _deviceHandler.EnableLogImpact(false);
            bool disableProtection = false;

            // ACB Basic firmware 1.x with a minor version below 2 (for example 1.1.x) is reset
            // with protection disabled. The RunTestFor* helpers use the same test to choose the
            // register names without v2.
            if (productVersion.Count >= 3 &&
                ProductService.IsProductACBBasic(_connectedDevice.DeviceType) &&
                Utils.IsDoubleEquals(productVersion[0], 1) &&
                productVersion[1] < 2)
            {
                disableProtection = true;
            }

            _deviceHandler.ResetValuesForTesting(disableProtection);
            _deviceHandler.SetThermalImage();
            _deviceHandler.ResetTrippingTime();
            if (_isCancelRequested)
            {
                ReturnAndResetTestData(e);
                return;
            }

            // Ir_A is the long-time pickup in amperes. _In_proc here comes from Rating, not from
            // the In_proc setting; the neutral code below parses In_proc separately.
            double _Ir_A = Utils.ConvertToDouble(_connectedDevice.Ir_A);
            double _In_proc = Utils.ConvertToDouble(_connectedDevice.Rating);
            // LTD test current: testing uses the chosen multiple of Ir_A, rounded to 2 decimals,
            // and commissioning starts at 6 x Ir_A. With Ir_A 400, commissioning gives 2400 A, and
            // a testing choice of 3 gives 1200 A.
            double _irMultiplied = !ConstantsProperties.IsCommissioningSelected ? Math.Round(_Ir_A * decimal.ToDouble(Common.ConstantsProperties.TestingCurveChoices.Ir), 2) : _Ir_A * 6;
            // _Ir is the multiple itself (6 in commissioning). It is later passed to
            // InitMinMaxValuesAgainForLongTimeProtection and used to scale the neutral LTD
            // current.
            double _Ir = !ConstantsProperties.IsCommissioningSelected ? Math.Round(decimal.ToDouble(Common.ConstantsProperties.TestingCurveChoices.Ir), 2) : 6;
            double _iiMinus20 = 0d;
            double _iiPlus20 = 0d;
            // The instantaneous band is Ii x rating ±20%: Ii 10 with a rating of 800 gives 6400 A
            // and 9600 A. With instantaneous protection OFF, Ii is zeroed, so both bounds are 0
            // and the Start* methods skip the instantaneous points; an unparsable Ii also leaves
            // both at 0.
            if (double.TryParse(_connectedDevice.Ii, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Ii))
            {
                if (string.Compare(_connectedDevice.InstantaneousProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                {
                    _Ii = 0;
                }
                _iiMinus20 = Math.Round(_Ii * _In_proc * 0.8, 2);
                _iiPlus20 = Math.Round(_Ii * _In_proc * 1.2, 2);
            }
            // Disabled when Ii is exactly OFF or when the active flag reads OFF in any letter
            // case.
            bool instIsEnabled = _connectedDevice.Ii == ConstantStringOff ? false : true;
            if (string.Compare(_connectedDevice.InstantaneousProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
            {
                instIsEnabled = false;
            }

            // Commissioning keeps the LTD current below the instantaneous pickup by stepping the
            // multiple down from 6 to 5, 4 and 3. Ir_A 800, Ii 4, rating 1000 gives a threshold of
            // 4000: 4800 and 4000 reach it, 3200 does not, so _Ir becomes 4. With Ii 2 (threshold
            // 2000) even 2400 reaches it, and the LTD point is skipped with current 0. An Ii that
            // does not parse but is not OFF leaves _Ii at 0, so the point is always skipped.
            if (ConstantsProperties.IsCommissioningSelected && instIsEnabled && _irMultiplied >= _Ii * _In_proc)
            {
                _irMultiplied = _Ir_A * 5;
                _Ir = 5;
                if (_irMultiplied >= _Ii * _In_proc)
                {
                    _irMultiplied = _Ir_A * 4;
                    _Ir = 4;
                    if (_irMultiplied >= _Ii * _In_proc)
                    {
                        _irMultiplied = _Ir_A * 3;
                        _Ir = 3;
                        if (_irMultiplied >= _Ii * _In_proc)
                        {
                            // Setting the bound flag here makes the warning popup appear before
                            // the first step.
                            IsLtdTestPointSkipped = true;
                            _irMultiplied = 0;
                            _Ir = 0;
                        }
                    }
                }
                // The device-side LTD limits are set up again for the chosen multiple, which is 0
                // when the point is skipped.
                _deviceHandler.InitMinMaxValuesAgainForLongTimeProtection(_Ir);
            }

            // Neutral currents stay 0, and the N points are skipped, unless the In_proc setting
            // parses.
            double _iNeutralIr = 0d;
            double _In_rated = 0d;
            double _isdMinus15N = 0d;
            double _isdPlus15N = 0d;
            double _iiMinus20Neutral = 0d;
            double _iiPlus20Neutral = 0d;
            // Parsed with the invariant culture; a value such as OFF fails to parse and leaves
            // every neutral current at 0.
            if (double.TryParse(_connectedDevice.In_proc, NumberStyles.Any, CultureInfo.InvariantCulture, out double _In_proc_n))
            {
                if (string.Compare(_connectedDevice.NeutralProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                {
                    _In_proc_n = 0;
                }
                // In_proc is a percentage of Ir_A: Ir_A 400 and In_proc 50 give 200 A. With
                // neutral protection OFF it becomes 0, which zeroes the neutral LTD and STD
                // currents.
                _In_rated = Math.Round(_Ir_A * (_In_proc_n / 100), 2);
                // Isd for the neutral band is parsed here, apart from the phase short-time
                // branches below.
                if (double.TryParse(_connectedDevice.Isd, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Isd))
                {
                    if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                    {
                        _Isd = 0;
                    }
                    // The neutral short-time band is Isd x neutral rating ±15%, worked out before
                    // the cap below. Isd 6 and 200 A give 1200 A, so 1020 A and 1380 A.
                    _isdMinus15N = Math.Round((_Isd * _In_rated) - ((_Isd * _In_rated * 15) / 100), 2);
                    _isdPlus15N = Math.Round((_Isd * _In_rated) + ((_Isd * _In_rated * 15) / 100), 2);
                }

                // The neutral rating is capped at the breaker rating before the LTD current is
                // worked out; 200 A x multiple 6 gives 1200 A.
                if (_In_rated > _In_proc)
                    _In_rated = _In_proc;
                _iNeutralIr = _In_rated * _Ir;
                // Neutral instantaneous points reuse the phase band, but only when In_proc parses;
                // otherwise they stay 0 and are skipped.
                _iiMinus20Neutral = _iiMinus20;
                _iiPlus20Neutral = _iiPlus20;
            }

            // Second cancellation point, before any popup or measurement.
            if (_isCancelRequested)
            {
                ReturnAndResetTestData(e);
                return;
            }

            // Dispatches by pole count, then by device type. The N step runs in either pole branch
            // whenever Initialize created it.
            if (_connectedDevice.Poles == DevicePolesNoEnum.Three)
            {
                if (_connectedDevice.DeviceType == "ACB Sentinel LI")
                {
                    // Shows the warning popup with SkipTestingClicked as its skip action. If the
                    // popup was hidden, the worker thread then waits until it closes. Choosing
                    // skip sets _isCancelRequested, so the L1 check below returns; closing the
                    // popup otherwise continues the run without the LTD point. If a popup was
                    // already visible, its content is replaced and there is no wait.
                    if (IsLtdTestPointSkipped)
                    {
                        TestingWarningPopUp testingWarningPopUp = (TestingWarningPopUp)_mainWindowViewModel.ChangePopUp(new TestingWarningPopUp());
                        testingWarningPopUp.SetSkipTestingAction(SkipTestingClicked);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility(null);
                            // Busy-waits on the worker thread until the popup closes; the UI
                            // thread, which closes it, stays free.
                            do
                            {
                            } while (_mainWindowViewModel.PopUpVisibility);

                        }
                    }

                    // Started only here because the estimate depends on whether the LTD point is
                    // skipped.
                    _progressbarHandler?.StartTesting(_deviceHandler, _connectedDevice, IsLtdTestPointSkipped);
                    // Every step follows the same pattern: look it up by name, check for
                    // cancellation, mark it InProgress, run its measurements, then let
                    // UpdateTestUi set its final status and move its results.
                    var ts = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L1);
                    if (ts != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        // Marked InProgress before the awaited call so the view shows the step as
                        // running.
                        ts.Status = TestStepStatusEnum.InProgress;
                        // Awaited, so steps and their points never overlap on the device.
                        await StartL1LiDeviceTesting(_irMultiplied, _connectedDevice, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts);
                    }
                    var ts1 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L2);
                    if (ts1 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts1.Status = TestStepStatusEnum.InProgress;
                        await StartL2LiDeviceTesting(_irMultiplied, _connectedDevice, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts1);
                    }
                    var ts2 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L3);
                    if (ts2 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts2.Status = TestStepStatusEnum.InProgress;
                        await StartL3LiDeviceTesting(_irMultiplied, _connectedDevice, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts2);
                    }
                    var ts3 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.N);
                    if (ts3 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts3.Status = TestStepStatusEnum.InProgress;
                        // The neutral step uses its own LTD current and the neutral copies of the
                        // instantaneous bounds.
                        await StartNLiDeviceTesting(_iNeutralIr, _connectedDevice, _iiMinus20Neutral, _iiPlus20Neutral, productVersion);
                        UpdateTestUi(ts3);
                    }
                }
                else if (_connectedDevice.DeviceType == "ACB Sentinel LSI" || _connectedDevice.DeviceType == "ACB Sentinel Energy LSI")
                {
                    // The short-time band is Isd x Ir_A ±15%: Isd 6 and Ir_A 400 give 2400 A, so
                    // 2040 A and 2760 A. It is zero when short-time protection is OFF or Isd does
                    // not parse.
                    double _isdMinus15 = 0d;
                    double _isdPlus15 = 0d;
                    if (double.TryParse(_connectedDevice.Isd, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Isd))
                    {
                        if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                        {
                            _Isd = 0;
                        }
                        _isdMinus15 = Math.Round((_Isd * _Ir_A) - ((_Isd * _Ir_A * 15) / 100), 2);
                        _isdPlus15 = Math.Round((_Isd * _Ir_A) + ((_Isd * _Ir_A * 15) / 100), 2);
                    }
                    // A disabled short-time protection places no limit on the LTD current.
                    bool shortIsEnabled = _connectedDevice.Isd == ConstantStringOff ? false : true;
                    if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                    {
                        shortIsEnabled = false;
                    }

                    // For LSI types the LTD current must also stay below the short-time pickup Isd
                    // x Ir_A, using the same 6-5-4-3 step-down and skip. The block is not entered
                    // if the instantaneous check already skipped the point. A non-zero neutral LTD
                    // current follows the chosen multiple, for example 200 A x 4 = 800 A.
                    if (ConstantsProperties.IsCommissioningSelected && shortIsEnabled && !IsLtdTestPointSkipped && _irMultiplied >= _Isd * _Ir_A)
                    {
                        _irMultiplied = _Ir_A * 5;
                        _Ir = 5;
                        // A neutral current that is already zero, from OFF or an unparsable
                        // In_proc, stays zero.
                        if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                            _iNeutralIr = _In_rated * _Ir;
                        if (_irMultiplied >= _Isd * _Ir_A)
                        {
                            _irMultiplied = _Ir_A * 4;
                            _Ir = 4;
                            if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                _iNeutralIr = _In_rated * _Ir;
                            if (_irMultiplied >= _Isd * _Ir_A)
                            {
                                _irMultiplied = _Ir_A * 3;
                                _Ir = 3;
                                if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                    _iNeutralIr = _In_rated * _Ir;
                                if (_irMultiplied >= _Isd * _Ir_A)
                                {
                                    IsLtdTestPointSkipped = true;
                                    _irMultiplied = 0;
                                    _Ir = 0;
                                    if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                        _iNeutralIr = _In_rated * _Ir;
                                }
                            }
                        }
                        // The LTD limits are set up again with the multiple chosen by this second
                        // step-down.
                        _deviceHandler.InitMinMaxValuesAgainForLongTimeProtection(_Ir);
                    }

                    // Same skip warning and wait as in the LI branch, covering a skip from either
                    // step-down.
                    if (IsLtdTestPointSkipped)
                    {
                        TestingWarningPopUp testingWarningPopUp = (TestingWarningPopUp)_mainWindowViewModel.ChangePopUp(new TestingWarningPopUp());
                        testingWarningPopUp.SetSkipTestingAction(SkipTestingClicked);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility(null);
                            do
                            {
                            } while (_mainWindowViewModel.PopUpVisibility);

                        }
                    }
                    _progressbarHandler?.StartTesting(_deviceHandler, _connectedDevice, IsLtdTestPointSkipped);
                    var ts = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L1);
                    if (ts != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts.Status = TestStepStatusEnum.InProgress;
                        await StartL1LsiDevicesTesting(_irMultiplied, _connectedDevice, _isdMinus15, _isdPlus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts);
                    }
                    var ts1 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L2);
                    if (ts1 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts1.Status = TestStepStatusEnum.InProgress;
                        await StartL2LsiDevicesTesting(_irMultiplied, _connectedDevice, _isdMinus15, _isdPlus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts1);
                    }
                    var ts2 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L3);
                    if (ts2 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts2.Status = TestStepStatusEnum.InProgress;
                        await StartL3LsiDevicesTesting(_irMultiplied, _connectedDevice, _isdMinus15, _isdPlus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts2);
                    }
                    var ts3 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.N);
                    if (ts3 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts3.Status = TestStepStatusEnum.InProgress;
                        // The neutral step uses the neutral short-time band, not the phase band.
                        await StartNLsiDevicesTesting(_iNeutralIr, _connectedDevice, _isdMinus15N, _isdPlus15N, _iiMinus20Neutral, _iiPlus20Neutral, productVersion);
                        UpdateTestUi(ts3);
                    }
                }
                else if (_connectedDevice.DeviceType == "ACB Sentinel LSIG" || _connectedDevice.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    double _isdPlus15 = 0d;
                    double _isdMinus15 = 0d;
                    if (double.TryParse(_connectedDevice.Isd, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Isd))
                    {
                        if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                        {
                            _Isd = 0;
                        }
                        // Here _isdPlus15 holds the lower (−15%) value and _isdMinus15 the upper
                        // one. The calls below pass _isdPlus15 first, so the lower current still
                        // goes to the Lo point.
                        _isdPlus15 = Math.Round((_Isd * _Ir_A) - ((_Isd * _Ir_A * 15) / 100), 2);
                        _isdMinus15 = Math.Round((_Isd * _Ir_A) + ((_Isd * _Ir_A * 15) / 100), 2);
                    }
                    // The ground-fault band is Ig x rating ±15%: Ig 0.5 with a rating of 800 gives
                    // 400 A, so 340 A and 460 A. It is zero when ground protection is OFF or Ig
                    // does not parse.
                    double _igMinus15 = 0d;
                    double _igPlus15 = 0d;
                    if (double.TryParse(_connectedDevice.Ig, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Ig))
                    {
                        if (string.Compare(_connectedDevice.GroundProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                        {
                            _Ig = 0;
                        }
                        // The ground band is based on the breaker rating, not on Ir_A.
                        _igMinus15 = Math.Round((_Ig * _In_proc) - ((_Ig * _In_proc * 15) / 100), 2);
                        _igPlus15 = Math.Round((_Ig * _In_proc) + ((_Ig * _In_proc * 15) / 100), 2);
                    }
                    bool shortIsEnabled = _connectedDevice.Isd == ConstantStringOff ? false : true;
                    if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                    {
                        shortIsEnabled = false;
                    }

                    // Same short-time step-down and neutral rescaling as the LSI branch.
                    if (ConstantsProperties.IsCommissioningSelected && shortIsEnabled && !IsLtdTestPointSkipped && _irMultiplied >= _Isd * _Ir_A)
                    {
                        _irMultiplied = _Ir_A * 5;
                        _Ir = 5;
                        if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                            _iNeutralIr = _In_rated * _Ir;
                        if (_irMultiplied >= _Isd * _Ir_A)
                        {
                            _irMultiplied = _Ir_A * 4;
                            _Ir = 4;
                            if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                _iNeutralIr = _In_rated * _Ir;
                            if (_irMultiplied >= _Isd * _Ir_A)
                            {
                                _irMultiplied = _Ir_A * 3;
                                _Ir = 3;
                                if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                    _iNeutralIr = _In_rated * _Ir;
                                if (_irMultiplied >= _Isd * _Ir_A)
                                {
                                    IsLtdTestPointSkipped = true;
                                    _irMultiplied = 0;
                                    _Ir = 0;
                                    if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                        _iNeutralIr = _In_rated * _Ir;
                                }
                            }
                        }
                        _deviceHandler.InitMinMaxValuesAgainForLongTimeProtection(_Ir);
                    }

                    if (IsLtdTestPointSkipped)
                    {
                        TestingWarningPopUp testingWarningPopUp = (TestingWarningPopUp)_mainWindowViewModel.ChangePopUp(new TestingWarningPopUp());
                        testingWarningPopUp.SetSkipTestingAction(SkipTestingClicked);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility(null);
                            do
                            {
                            } while (_mainWindowViewModel.PopUpVisibility);

                        }
                    }
                    _progressbarHandler?.StartTesting(_deviceHandler, _connectedDevice, IsLtdTestPointSkipped);
                    var ts = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L1);
                    if (ts != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts.Status = TestStepStatusEnum.InProgress;
                        // Arguments go lower then upper, matching the callee's _isdMinus15,
                        // _isdPlus15 parameters.
                        await StartL1LsiDevicesTesting(_irMultiplied, _connectedDevice, _isdPlus15, _isdMinus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts);
                    }
                    var ts1 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L2);
                    if (ts1 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts1.Status = TestStepStatusEnum.InProgress;
                        await StartL2LsiDevicesTesting(_irMultiplied, _connectedDevice, _isdPlus15, _isdMinus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts1);
                    }
                    var ts2 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L3);
                    if (ts2 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts2.Status = TestStepStatusEnum.InProgress;
                        await StartL3LsiDevicesTesting(_irMultiplied, _connectedDevice, _isdPlus15, _isdMinus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts2);
                    }
                    var ts3 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.N);
                    if (ts3 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts3.Status = TestStepStatusEnum.InProgress;
                        await StartNLsiDevicesTesting(_iNeutralIr, _connectedDevice, _isdMinus15N, _isdPlus15N, _iiMinus20Neutral, _iiPlus20Neutral, productVersion);
                        UpdateTestUi(ts3);
                    }
                    var ts5 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.GF);
                    if (ts5 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts5.Status = TestStepStatusEnum.InProgress;
                        // Ground fault runs last, after the neutral step.
                        await StartGFLsiDeviceTesting(_igMinus15, _igPlus15, _connectedDevice, productVersion);
                        UpdateTestUi(ts5);
                    }
                }
                else
                {
                    // Any other type with three poles runs no step, and the steps keep their
                    // NotStarted status.
                    NLog.LogManager.GetCurrentClassLogger().Info("This case should never happen (CommissioningTestSecondScreenViewModel - TestCommissioningAsync)");
                }
            }
            else if (_connectedDevice.Poles == DevicePolesNoEnum.Four)
            {
                // The four-pole branches do the same computations and calls as the three-pole
                // ones; only local variable names differ.
                if (_connectedDevice.DeviceType == "ACB Sentinel LI")
                {
                    if (IsLtdTestPointSkipped)
                    {
                        TestingWarningPopUp testingWarningPopUp = (TestingWarningPopUp)_mainWindowViewModel.ChangePopUp(new TestingWarningPopUp());
                        testingWarningPopUp.SetSkipTestingAction(SkipTestingClicked);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility(null);
                            do
                            {
                            } while (_mainWindowViewModel.PopUpVisibility);

                        }
                    }
                    _progressbarHandler?.StartTesting(_deviceHandler, _connectedDevice, IsLtdTestPointSkipped);
                    var ts = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L1);
                    if (ts != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts.Status = TestStepStatusEnum.InProgress;
                        await StartL1LiDeviceTesting(_irMultiplied, _connectedDevice, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts);
                    }
                    var ts1 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L2);
                    if (ts1 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts1.Status = TestStepStatusEnum.InProgress;
                        await StartL2LiDeviceTesting(_irMultiplied, _connectedDevice, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts1);
                    }
                    var ts2 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L3);
                    if (ts2 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts2.Status = TestStepStatusEnum.InProgress;
                        await StartL3LiDeviceTesting(_irMultiplied, _connectedDevice, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts2);
                    }
                    var ts3 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.N);
                    if (ts3 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts3.Status = TestStepStatusEnum.InProgress;
                        await StartNLiDeviceTesting(_iNeutralIr, _connectedDevice, _iiMinus20Neutral, _iiPlus20Neutral, productVersion);
                        UpdateTestUi(ts3);
                    }
                }
                else if (_connectedDevice.DeviceType == "ACB Sentinel LSI" || _connectedDevice.DeviceType == "ACB Sentinel Energy LSI")
                {
                    // Despite the ig names, these hold the short-time band from Isd: _igPlus15 is
                    // the lower value and is passed as the Lo current.
                    double _igPlus15 = 0d;
                    double _igMinus15 = 0d;
                    if (double.TryParse(_connectedDevice.Isd, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Isd))
                    {
                        if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                        {
                            _Isd = 0;
                        }
                        _igPlus15 = Math.Round((_Isd * _Ir_A) - ((_Isd * _Ir_A * 15) / 100), 2);
                        _igMinus15 = Math.Round((_Isd * _Ir_A) + ((_Isd * _Ir_A * 15) / 100), 2);
                    }
                    bool shortIsEnabled = _connectedDevice.Isd == ConstantStringOff ? false : true;
                    if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                    {
                        shortIsEnabled = false;
                    }

                    if (ConstantsProperties.IsCommissioningSelected && shortIsEnabled && !IsLtdTestPointSkipped && _irMultiplied >= _Isd * _Ir_A)
                    {
                        _irMultiplied = _Ir_A * 5;
                        _Ir = 5;
                        if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                            _iNeutralIr = _In_rated * _Ir;
                        if (_irMultiplied >= _Isd * _Ir_A)
                        {
                            _irMultiplied = _Ir_A * 4;
                            _Ir = 4;
                            if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                _iNeutralIr = _In_rated * _Ir;
                            if (_irMultiplied >= _Isd * _Ir_A)
                            {
                                _irMultiplied = _Ir_A * 3;
                                _Ir = 3;
                                if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                    _iNeutralIr = _In_rated * _Ir;
                                if (_irMultiplied >= _Isd * _Ir_A)
                                {
                                    IsLtdTestPointSkipped = true;
                                    _irMultiplied = 0;
                                    _Ir = 0;
                                    if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                        _iNeutralIr = _In_rated * _Ir;
                                }
                            }
                        }
                        _deviceHandler.InitMinMaxValuesAgainForLongTimeProtection(_Ir);
                    }

                    if (IsLtdTestPointSkipped)
                    {
                        TestingWarningPopUp testingWarningPopUp = (TestingWarningPopUp)_mainWindowViewModel.ChangePopUp(new TestingWarningPopUp());
                        testingWarningPopUp.SetSkipTestingAction(SkipTestingClicked);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility(null);
                            do
                            {
                            } while (_mainWindowViewModel.PopUpVisibility);

                        }
                    }
                    _progressbarHandler?.StartTesting(_deviceHandler, _connectedDevice, IsLtdTestPointSkipped);
                    var ts = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L1);
                    if (ts != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts.Status = TestStepStatusEnum.InProgress;
                        // Passes the short-time pair, lower first, to the S points of L1.
                        await StartL1LsiDevicesTesting(_irMultiplied, _connectedDevice, _igPlus15, _igMinus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts);
                    }
                    var ts1 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L2);
                    if (ts1 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts1.Status = TestStepStatusEnum.InProgress;
                        await StartL2LsiDevicesTesting(_irMultiplied, _connectedDevice, _igPlus15, _igMinus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts1);
                    }
                    var ts2 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L3);
                    if (ts2 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts2.Status = TestStepStatusEnum.InProgress;
                        await StartL3LsiDevicesTesting(_irMultiplied, _connectedDevice, _igPlus15, _igMinus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts2);
                    }
                    var ts3 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.N);
                    if (ts3 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts3.Status = TestStepStatusEnum.InProgress;
                        await StartNLsiDevicesTesting(_iNeutralIr, _connectedDevice, _isdMinus15N, _isdPlus15N, _iiMinus20Neutral, _iiPlus20Neutral, productVersion);
                        UpdateTestUi(ts3);
                    }
                }
                else if (_connectedDevice.DeviceType == "ACB Sentinel LSIG" || _connectedDevice.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    // Here _igMinus15 and _igPlus15 hold the short-time band from Isd, and
                    // _isdMinus15 and _isdPlus15 hold the ground band from Ig. The calls below
                    // pass each pair to the matching step.
                    double _igMinus15 = 0d;
                    double _igPlus15 = 0d;
                    if (double.TryParse(_connectedDevice.Isd, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Isd))
                    {
                        if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                        {
                            _Isd = 0;
                        }
                        _igMinus15 = Math.Round((_Isd * _Ir_A) - ((_Isd * _Ir_A * 15) / 100), 2);
                        _igPlus15 = Math.Round((_Isd * _Ir_A) + ((_Isd * _Ir_A * 15) / 100), 2);
                    }
                    double _isdMinus15 = 0;
                    double _isdPlus15 = 0;
                    if (double.TryParse(_connectedDevice.Ig, NumberStyles.Any, CultureInfo.InvariantCulture, out double _Ig))
                    {
                        if (string.Compare(_connectedDevice.GroundProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                        {
                            _Ig = 0;
                        }
                        // The ground band, Ig x rating ±15%, is stored in the isd-named variables.
                        _isdMinus15 = Math.Round((_Ig * _In_proc) - ((_Ig * _In_proc * 15) / 100), 2);
                        _isdPlus15 = Math.Round((_Ig * _In_proc) + ((_Ig * _In_proc * 15) / 100), 2);
                    }
                    bool shortIsEnabled = _connectedDevice.Isd == ConstantStringOff ? false : true;
                    if (string.Compare(_connectedDevice.ShortProtectionActive, ConstantStringOff, true, CultureInfo.CurrentCulture) == 0)
                    {
                        shortIsEnabled = false;
                    }

                    if (ConstantsProperties.IsCommissioningSelected && shortIsEnabled && !IsLtdTestPointSkipped && _irMultiplied >= _Isd * _Ir_A)
                    {
                        _irMultiplied = _Ir_A * 5;
                        _Ir = 5;
                        if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                            _iNeutralIr = _In_rated * _Ir;
                        if (_irMultiplied >= _Isd * _Ir_A)
                        {
                            _irMultiplied = _Ir_A * 4;
                            _Ir = 4;
                            if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                _iNeutralIr = _In_rated * _Ir;
                            if (_irMultiplied >= _Isd * _Ir_A)
                            {
                                _irMultiplied = _Ir_A * 3;
                                _Ir = 3;
                                if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                    _iNeutralIr = _In_rated * _Ir;
                                if (_irMultiplied >= _Isd * _Ir_A)
                                {
                                    IsLtdTestPointSkipped = true;
                                    _irMultiplied = 0;
                                    _Ir = 0;
                                    if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                                        _iNeutralIr = _In_rated * _Ir;
                                }
                            }
                        }
                        _deviceHandler.InitMinMaxValuesAgainForLongTimeProtection(_Ir);
                    }

                    if (IsLtdTestPointSkipped)
                    {
                        TestingWarningPopUp testingWarningPopUp = (TestingWarningPopUp)_mainWindowViewModel.ChangePopUp(new TestingWarningPopUp());
                        testingWarningPopUp.SetSkipTestingAction(SkipTestingClicked);
                        if (!_mainWindowViewModel.PopUpVisibility)
                        {
                            _mainWindowViewModel.ChangePopUpVisibility(null);
                            do
                            {
                            } while (_mainWindowViewModel.PopUpVisibility);

                        }
                    }
                    _progressbarHandler?.StartTesting(_deviceHandler, _connectedDevice, IsLtdTestPointSkipped);
                    var ts = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L1);
                    if (ts != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts.Status = TestStepStatusEnum.InProgress;
                        // The short-time pair in the ig-named variables goes to the S points.
                        await StartL1LsiDevicesTesting(_irMultiplied, _connectedDevice, _igMinus15, _igPlus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts);
                    }
                    var ts1 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L2);
                    if (ts1 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts1.Status = TestStepStatusEnum.InProgress;
                        await StartL2LsiDevicesTesting(_irMultiplied, _connectedDevice, _igMinus15, _igPlus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts1);
                    }
                    var ts2 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.L3);
                    if (ts2 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts2.Status = TestStepStatusEnum.InProgress;
                        await StartL3LsiDevicesTesting(_irMultiplied, _connectedDevice, _igMinus15, _igPlus15, _iiMinus20, _iiPlus20, productVersion);
                        UpdateTestUi(ts2);
                    }
                    var ts3 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.N);
                    if (ts3 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts3.Status = TestStepStatusEnum.InProgress;
                        await StartNLsiDevicesTesting(_iNeutralIr, _connectedDevice, _isdMinus15N, _isdPlus15N, _iiMinus20Neutral, _iiPlus20Neutral, productVersion);
                        UpdateTestUi(ts3);
                    }
                    var ts4 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.GF);
                    if (ts4 != null)
                    {
                        if (_isCancelRequested)
                        {
                            ReturnAndResetTestData(e);
                            return;
                        }

                        ts4.Status = TestStepStatusEnum.InProgress;
                        // The ground pair in the isd-named variables goes to the GF points.
                        await StartGFLsiDeviceTesting(_isdMinus15, _isdPlus15, _connectedDevice, productVersion);
                        UpdateTestUi(ts4);
                    }
                }
                else
                {
                    NLog.LogManager.GetCurrentClassLogger().Info("This case should never happen (CommissioningTestSecondScreenViewModel - TestCommissioningAsync)");
                }
            }
            else
            {
                // Pole counts other than three and four run no step.
                NLog.LogManager.GetCurrentClassLogger().Info("This case should never happen (CommissioningTestSecondScreenViewModel - TestCommissioningAsync)");
            }

            // Clearing the step marks the run as finished. HasTestingFailed can then report, and
            // IsTestingNotStarted becomes true again. The derived properties are notified
            // explicitly because they have no setters.
            InProgressStep = null;
            OnPropertyChanged(nameof(HasTestingFailed));
            OnPropertyChanged(nameof(HasTestingPassed));
            OnPropertyChanged(nameof(ShowTestingNowData));
            OnPropertyChanged(nameof(IsTestingNotStarted));
            OnPropertyChanged(nameof(EndTestingPhaseButtonText));

            // In commissioning, a cancellation here discards the results; testing mode stores them
            // first and checks only afterwards.
            if (ConstantsProperties.IsCommissioningSelected)
            {
                if (_isCancelRequested)
                {
                    ReturnAndResetTestData(e);
                    return;
                }
                // Results go to DeviceSelected in commissioning. A single result with Status false
                // fails the curve test.
                if (ConstantsProperties.DeviceSelected != null)
                    ConstantsProperties.DeviceSelected.TestResults = _completeListWithTests;
                ConstantsProperties.DeviceSelected.IsTrippingCurveTested = true;
                ConstantsProperties.DeviceSelected.IsIntegrityTested = false;
                // Only Status false counts as failed; a null Status does not.
                if (_completeListWithTests.Any(x => x.Status == false))
                {
                    ConstantsProperties.DeviceSelected.CommissionedStatus = new CommissionedStatus(Common.DTOs.Enums.CommissioningStatusEnum.NotLastCommissioned);
                    ConstantsProperties.DeviceSelected.TripCurveTestStatus = "Failed";
                    ConstantsProperties.GetProduct().TripCurveTestStatus = "Failed";
                    // The failure text joins each failed step as name: message, for example L1:
                    // <text>, N: <text>, using the ErrorMessage built in UpdateTestUi.
                    ConstantsProperties.DeviceSelected.CommissionedStatus.ErrorMessages =
                        new List<string> { string.Join(", ", TestSteps.Where(t => t.Status == TestStepStatusEnum.Error).Select(t => $"{t.Name}: {t.ErrorMessage}").ToArray()) };
                    ConstantsProperties.DeviceSelected.CommissionedStatus.LastCommissioningDate = DateTime.Now;
                }
                else
                {
                    // Success also covers a run where every point was skipped, since no result
                    // then has Status false.
                    ConstantsProperties.DeviceSelected.CommissionedStatus = new CommissionedStatus(Common.DTOs.Enums.CommissioningStatusEnum.LastCommissionedSuccess);
                    ConstantsProperties.DeviceSelected.TripCurveTestStatus = "Success";
                    ConstantsProperties.GetProduct().TripCurveTestStatus = "Success";
                }
            }
            else
            {
                // Testing mode records on the product from GetProduct(), and mirrors the pass or
                // fail text onto DeviceSelected when one exists.
                ConstantsProperties.GetProduct().IsTrippingCurveTested = true;
                ConstantsProperties.GetProduct().IsIntegrityTested = false;
                if (_completeListWithTests.Any(x => x.Status == false))
                {
                    if (ConstantsProperties.DeviceSelected != null)
                        ConstantsProperties.DeviceSelected.TripCurveTestStatus = "Failed";
                    ConstantsProperties.GetProduct().TripCurveTestStatus = "Failed";
                }
                else
                {
                    if (ConstantsProperties.DeviceSelected != null)
                        ConstantsProperties.DeviceSelected.TripCurveTestStatus = "Success";
                    ConstantsProperties.GetProduct().TripCurveTestStatus = "Success";
                }
                // Assigned even when the run was cancelled; the check below decides only the
                // cleanup.
                ConstantsProperties.GetProduct().TestResults = _completeListWithTests;
            }

            // A fresh list keeps the list just stored on the product from being changed by a later
            // run.
            _completeListWithTests = new List<TestItem>();
            // Logging impact and the ports are restored before the final cancellation check, so
            // both exit paths restore them.
            _deviceHandler.EnableLogImpact(true);
            _deviceHandler.ReleaseAllPorts();

            // Final cancellation point: a stop during the last step resets the device and leaves
            // through ReturnAndResetTestData.
            if (_isCancelRequested)
            {
                ReturnAndResetTestData(e);
            }
            else
            {
                // Normal completion resumes the background jobs paused at the start; on
                // cancellation, OnExit has already resumed them.
                _deviceHandler.StartCronJobsForTesting();
            }
        }
        /// <summary>
        /// L1 measurements for LI devices: the long-time point, then the instantaneous Lo and Hi
        /// points. Commissioning runs every band, while testing runs only the bands chosen in
        /// TestingCurveChoices, and a band whose current is zero is skipped. A point's status
        /// becomes Error when its result's Status is null or false, and Success otherwise. A null
        /// result (cancelled or failed call) leaves the point InProgress.
        /// </summary>
        private async Task StartL1LiDeviceTesting(double _irMultiplied, ProductDto _connectedDevice, double _iiMinus20, double _iiPlus20, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.L1;
            TestCurveStatus.L1StartedStatus = TestStepStatusEnum.InProgress;
            // In testing mode the band runs only when it was chosen; commissioning ignores the
            // choices.
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                // A current of zero means the step-down skipped the LTD point.
                if (!Utils.IsDoubleEquals(_irMultiplied, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.L1LStartedStatus = TestStepStatusEnum.InProgress;
                    L1LTestResult = await RunTestForPhase1Async(_irMultiplied, TestTargetEnum.LongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (L1LTestResult != null)
                        TestCurveStatus.L1LStartedStatus = !L1LTestResult.Status.HasValue || !L1LTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                // The band runs if either bound is non-zero, and both are zero when instantaneous
                // protection is OFF.
                if (!Utils.IsDoubleEquals(_iiMinus20, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.L1ILoStartedStatus = TestStepStatusEnum.InProgress;
                    // The lower point is always measured before the upper one.
                    L1ILoTestResult = await RunTestForPhase1Async(_iiMinus20, TestTargetEnum.InstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L1ILoTestResult != null)
                        TestCurveStatus.L1ILoStartedStatus = !L1ILoTestResult.Status.HasValue || !L1ILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L1IHiStartedStatus = TestStepStatusEnum.InProgress;
                    L1IHiTestResult = await RunTestForPhase1Async(_iiPlus20, TestTargetEnum.InstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L1IHiTestResult != null)
                        TestCurveStatus.L1IHiStartedStatus = !L1IHiTestResult.Status.HasValue || !L1IHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// Same as the L1 variant but measured on phase 2 through RunTestForPhase2Async, with the
        /// L2 result properties and statuses.
        /// </summary>
        private async Task StartL2LiDeviceTesting(double _irMultiplied, ProductDto _connectedDevice, double _iiMinus20, double _iiPlus20, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.L2;
            TestCurveStatus.L2StartedStatus = TestStepStatusEnum.InProgress;
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!Utils.IsDoubleEquals(_irMultiplied, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.L2LStartedStatus = TestStepStatusEnum.InProgress;
                    L2LTestResult = await RunTestForPhase2Async(_irMultiplied, TestTargetEnum.LongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (L2LTestResult != null)
                        TestCurveStatus.L2LStartedStatus = !L2LTestResult.Status.HasValue || !L2LTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (!Utils.IsDoubleEquals(_iiMinus20, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.L2ILoStartedStatus = TestStepStatusEnum.InProgress;
                    L2ILoTestResult = await RunTestForPhase2Async(_iiMinus20, TestTargetEnum.InstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L2ILoTestResult != null)
                        TestCurveStatus.L2ILoStartedStatus = !L2ILoTestResult.Status.HasValue || !L2ILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L2IHiStartedStatus = TestStepStatusEnum.InProgress;
                    L2IHiTestResult = await RunTestForPhase2Async(_iiPlus20, TestTargetEnum.InstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L2IHiTestResult != null)
                        TestCurveStatus.L2IHiStartedStatus = !L2IHiTestResult.Status.HasValue || !L2IHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// Same as the L1 variant, on phase 3 with the L3 result properties.
        /// </summary>
        private async Task StartL3LiDeviceTesting(double _irMultiplied, ProductDto _connectedDevice, double _iiMinus20, double _iiPlus20, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.L3;
            TestCurveStatus.L3StartedStatus = TestStepStatusEnum.InProgress;
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!Utils.IsDoubleEquals(_irMultiplied, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.L3LStartedStatus = TestStepStatusEnum.InProgress;
                    L3LTestResult = await RunTestForPhase3Async(_irMultiplied, TestTargetEnum.LongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (L3LTestResult != null)
                        TestCurveStatus.L3LStartedStatus = !L3LTestResult.Status.HasValue || !L3LTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (!Utils.IsDoubleEquals(_iiMinus20, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.L3ILoStartedStatus = TestStepStatusEnum.InProgress;
                    L3ILoTestResult = await RunTestForPhase3Async(_iiMinus20, TestTargetEnum.InstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L3ILoTestResult != null)
                        TestCurveStatus.L3ILoStartedStatus = !L3ILoTestResult.Status.HasValue || !L3ILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L3IHiStartedStatus = TestStepStatusEnum.InProgress;
                    L3IHiTestResult = await RunTestForPhase3Async(_iiPlus20, TestTargetEnum.InstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L3IHiTestResult != null)
                        TestCurveStatus.L3IHiStartedStatus = !L3IHiTestResult.Status.HasValue || !L3IHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// Neutral step for LI devices, using the neutral-specific targets. A zero neutral LTD
        /// current, as with neutral protection OFF, skips the long-time point.
        /// </summary>
        private async Task StartNLiDeviceTesting(double _iNeutralIr, ProductDto _connectedDevice, double _iiMinus20Neutral, double _iiPlus20Neutral, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.N;
            TestCurveStatus.NStartedStatus = TestStepStatusEnum.InProgress;

            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.NLStartedStatus = TestStepStatusEnum.InProgress;
                    NLTestResult = await RunTestForPhaseNAsync(_iNeutralIr, TestTargetEnum.NeutralLongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (NLTestResult != null)
                        TestCurveStatus.NLStartedStatus = !NLTestResult.Status.HasValue || !NLTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (!Utils.IsDoubleEquals(_iiMinus20Neutral, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20Neutral, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.NILoStartedStatus = TestStepStatusEnum.InProgress;
                    NILoTestResult = await RunTestForPhaseNAsync(_iiMinus20Neutral, TestTargetEnum.NeutralInstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (NILoTestResult != null)
                        TestCurveStatus.NILoStartedStatus = !NILoTestResult.Status.HasValue || !NILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.NIHiStartedStatus = TestStepStatusEnum.InProgress;
                    NIHiTestResult = await RunTestForPhaseNAsync(_iiPlus20Neutral, TestTargetEnum.NeutralInstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (NIHiTestResult != null)
                        TestCurveStatus.NIHiStartedStatus = !NIHiTestResult.Status.HasValue || !NIHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// L1 for LSI and LSIG devices: long-time, then short-time Lo and Hi, then instantaneous Lo
        /// and Hi. Each point goes through RunTestForPhase1Async, which returns null without
        /// measuring once cancellation has been requested.
        /// </summary>
        private async Task StartL1LsiDevicesTesting(double _irMultiplied, ProductDto _connectedDevice, double _isdMinus15, double _isdPlus15, double _iiMinus20, double _iiPlus20, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.L1;
            TestCurveStatus.L1StartedStatus = TestStepStatusEnum.InProgress;
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!Utils.IsDoubleEquals(_irMultiplied, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.L1LStartedStatus = TestStepStatusEnum.InProgress;
                    L1LTestResult = await RunTestForPhase1Async(_irMultiplied, TestTargetEnum.LongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (L1LTestResult != null)
                        TestCurveStatus.L1LStartedStatus = !L1LTestResult.Status.HasValue || !L1LTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            // In testing mode the short-time band runs only when StdSelected is set.
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.StdSelected)
            {
                // Skipped only when both bounds are zero, which happens when short-time protection
                // is OFF or Isd does not parse.
                if (!Utils.IsDoubleEquals(_isdMinus15, 0.0d) || !Utils.IsDoubleEquals(_isdPlus15, 0.0d))
                {
                    IsSTDInProgress = true;
                    TestCurveStatus.L1SLoStartedStatus = TestStepStatusEnum.InProgress;
                    L1SLoTestResult = await RunTestForPhase1Async(_isdMinus15, TestTargetEnum.ShortTimeDelayTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L1SLoTestResult != null)
                        TestCurveStatus.L1SLoStartedStatus = !L1SLoTestResult.Status.HasValue || !L1SLoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L1SHiStartedStatus = TestStepStatusEnum.InProgress;
                    L1SHiTestResult = await RunTestForPhase1Async(_isdPlus15, TestTargetEnum.ShortTimeDelayTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L1SHiTestResult != null)
                        TestCurveStatus.L1SHiStartedStatus = !L1SHiTestResult.Status.HasValue || !L1SHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsSTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (!Utils.IsDoubleEquals(_iiMinus20, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.L1ILoStartedStatus = TestStepStatusEnum.InProgress;
                    L1ILoTestResult = await RunTestForPhase1Async(_iiMinus20, TestTargetEnum.InstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L1ILoTestResult != null)
                        TestCurveStatus.L1ILoStartedStatus = !L1ILoTestResult.Status.HasValue || !L1ILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L1IHiStartedStatus = TestStepStatusEnum.InProgress;
                    L1IHiTestResult = await RunTestForPhase1Async(_iiPlus20, TestTargetEnum.InstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L1IHiTestResult != null)
                        TestCurveStatus.L1IHiStartedStatus = !L1IHiTestResult.Status.HasValue || !L1IHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// Phase 2 version of the LSI step, with the L2 result properties.
        /// </summary>
        private async Task StartL2LsiDevicesTesting(double _irMultiplied, ProductDto _connectedDevice, double _isdMinus15, double _isdPlus15, double _iiMinus20, double _iiPlus20, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.L2;
            TestCurveStatus.L2StartedStatus = TestStepStatusEnum.InProgress;

            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!Utils.IsDoubleEquals(_irMultiplied, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.L2LStartedStatus = TestStepStatusEnum.InProgress;
                    L2LTestResult = await RunTestForPhase2Async(_irMultiplied, TestTargetEnum.LongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (L2LTestResult != null)
                        TestCurveStatus.L2LStartedStatus = !L2LTestResult.Status.HasValue || !L2LTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.StdSelected)
            {
                if (!Utils.IsDoubleEquals(_isdMinus15, 0.0d) || !Utils.IsDoubleEquals(_isdPlus15, 0.0d))
                {
                    IsSTDInProgress = true;
                    TestCurveStatus.L2SLoStartedStatus = TestStepStatusEnum.InProgress;
                    L2SLoTestResult = await RunTestForPhase2Async(_isdMinus15, TestTargetEnum.ShortTimeDelayTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L2SLoTestResult != null)
                        TestCurveStatus.L2SLoStartedStatus = !L2SLoTestResult.Status.HasValue || !L2SLoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L2SHiStartedStatus = TestStepStatusEnum.InProgress;
                    L2SHiTestResult = await RunTestForPhase2Async(_isdPlus15, TestTargetEnum.ShortTimeDelayTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L2SHiTestResult != null)
                        TestCurveStatus.L2SHiStartedStatus = !L2SHiTestResult.Status.HasValue || !L2SHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsSTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (!Utils.IsDoubleEquals(_iiMinus20, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.L2ILoStartedStatus = TestStepStatusEnum.InProgress;
                    L2ILoTestResult = await RunTestForPhase2Async(_iiMinus20, TestTargetEnum.InstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L2ILoTestResult != null)
                        TestCurveStatus.L2ILoStartedStatus = !L2ILoTestResult.Status.HasValue || !L2ILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L2IHiStartedStatus = TestStepStatusEnum.InProgress;
                    L2IHiTestResult = await RunTestForPhase2Async(_iiPlus20, TestTargetEnum.InstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L2IHiTestResult != null)
                        TestCurveStatus.L2IHiStartedStatus = !L2IHiTestResult.Status.HasValue || !L2IHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// Phase 3 version of the LSI step, with the L3 result properties.
        /// </summary>
        private async Task StartL3LsiDevicesTesting(double _irMultiplied, ProductDto _connectedDevice, double _isdMinus15, double _isdPlus15, double _iiMinus20, double _iiPlus20, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.L3;
            TestCurveStatus.L3StartedStatus = TestStepStatusEnum.InProgress;
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!Utils.IsDoubleEquals(_irMultiplied, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.L3LStartedStatus = TestStepStatusEnum.InProgress;
                    L3LTestResult = await RunTestForPhase3Async(_irMultiplied, TestTargetEnum.LongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (L3LTestResult != null)
                        TestCurveStatus.L3LStartedStatus = !L3LTestResult.Status.HasValue || !L3LTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.StdSelected)
            {
                if (!Utils.IsDoubleEquals(_isdMinus15, 0.0d) || !Utils.IsDoubleEquals(_isdPlus15, 0.0d))
                {
                    IsSTDInProgress = true;
                    TestCurveStatus.L3SLoStartedStatus = TestStepStatusEnum.InProgress;
                    L3SLoTestResult = await RunTestForPhase3Async(_isdMinus15, TestTargetEnum.ShortTimeDelayTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L3SLoTestResult != null)
                        TestCurveStatus.L3SLoStartedStatus = !L3SLoTestResult.Status.HasValue || !L3SLoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L3SHiStartedStatus = TestStepStatusEnum.InProgress;
                    L3SHiTestResult = await RunTestForPhase3Async(_isdPlus15, TestTargetEnum.ShortTimeDelayTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L3SHiTestResult != null)
                        TestCurveStatus.L3SHiStartedStatus = !L3SHiTestResult.Status.HasValue || !L3SHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsSTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (!Utils.IsDoubleEquals(_iiMinus20, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.L3ILoStartedStatus = TestStepStatusEnum.InProgress;
                    L3ILoTestResult = await RunTestForPhase3Async(_iiMinus20, TestTargetEnum.InstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (L3ILoTestResult != null)
                        TestCurveStatus.L3ILoStartedStatus = !L3ILoTestResult.Status.HasValue || !L3ILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.L3IHiStartedStatus = TestStepStatusEnum.InProgress;
                    L3IHiTestResult = await RunTestForPhase3Async(_iiPlus20, TestTargetEnum.InstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (L3IHiTestResult != null)
                        TestCurveStatus.L3IHiStartedStatus = !L3IHiTestResult.Status.HasValue || !L3IHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// Neutral step for LSI and LSIG devices, with the neutral long-time, short-time and
        /// instantaneous targets.
        /// </summary>
        private async Task StartNLsiDevicesTesting(double _iNeutralIr, ProductDto _connectedDevice, double _isdMinus15N, double _isdPlus15N, double _iiMinus20Neutral, double _iiPlus20Neutral, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.N;
            TestCurveStatus.NStartedStatus = TestStepStatusEnum.InProgress;

            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.LtdSelected)
            {
                if (!Utils.IsDoubleEquals(_iNeutralIr, 0.0d))
                {
                    IsLTDInProgress = true;
                    TestCurveStatus.NLStartedStatus = TestStepStatusEnum.InProgress;
                    NLTestResult = await RunTestForPhaseNAsync(_iNeutralIr, TestTargetEnum.NeutralLongTimeDelayTripping, _connectedDevice.DeviceType, productVersion);
                    if (NLTestResult != null)
                        TestCurveStatus.NLStartedStatus = !NLTestResult.Status.HasValue || !NLTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsLTDInProgress = false;
                }
            }
            // The neutral short-time band comes from the neutral rating, so it is zero whenever
            // In_proc is OFF.
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.StdSelected)
            {
                if (!Utils.IsDoubleEquals(_isdMinus15N, 0.0d) || !Utils.IsDoubleEquals(_isdPlus15N, 0.0d))
                {
                    IsSTDInProgress = true;
                    TestCurveStatus.NSLoStartedStatus = TestStepStatusEnum.InProgress;
                    NSLoTestResult = await RunTestForPhaseNAsync(_isdMinus15N, TestTargetEnum.NeutralShortTimeDelayTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (NSLoTestResult != null)
                        TestCurveStatus.NSLoStartedStatus = !NSLoTestResult.Status.HasValue || !NSLoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.NSHiStartedStatus = TestStepStatusEnum.InProgress;
                    NSHiTestResult = await RunTestForPhaseNAsync(_isdPlus15N, TestTargetEnum.NeutralShortTimeDelayTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (NSHiTestResult != null)
                        TestCurveStatus.NSHiStartedStatus = !NSHiTestResult.Status.HasValue || !NSHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsSTDInProgress = false;
                }
            }
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.InstSelected)
            {
                if (!Utils.IsDoubleEquals(_iiMinus20Neutral, 0.0d) || !Utils.IsDoubleEquals(_iiPlus20Neutral, 0.0d))
                {
                    IsINSTInProgress = true;
                    TestCurveStatus.NILoStartedStatus = TestStepStatusEnum.InProgress;
                    NILoTestResult = await RunTestForPhaseNAsync(_iiMinus20Neutral, TestTargetEnum.NeutralInstantaneousTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (NILoTestResult != null)
                        TestCurveStatus.NILoStartedStatus = !NILoTestResult.Status.HasValue || !NILoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.NIHiStartedStatus = TestStepStatusEnum.InProgress;
                    NIHiTestResult = await RunTestForPhaseNAsync(_iiPlus20Neutral, TestTargetEnum.NeutralInstantaneousTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (NIHiTestResult != null)
                        TestCurveStatus.NIHiStartedStatus = !NIHiTestResult.Status.HasValue || !NIHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsINSTInProgress = false;
                }
            }
        }

        /// <summary>
        /// Ground-fault step: the Lo then Hi ground points, run in commissioning or when GF was
        /// chosen, and skipped when both currents are 0. IsSTDInProgress, not IsGFInProgress, is
        /// raised while the points run.
        /// </summary>
        private async Task StartGFLsiDeviceTesting(double _igMinus15, double _igPlus15, ProductDto _connectedDevice, List<double> productVersion)
        {
            InProgressStep = TestStepNameEnum.GF;
            TestCurveStatus.GFStartedStatus = TestStepStatusEnum.InProgress;
            if (ConstantsProperties.IsCommissioningSelected || Common.ConstantsProperties.TestingCurveChoices.GfSelected)
            {
                if (!Utils.IsDoubleEquals(_igMinus15, 0.0d) || !Utils.IsDoubleEquals(_igPlus15, 0.0d))
                {
                    IsSTDInProgress = true;
                    TestCurveStatus.GFLoStartedStatus = TestStepStatusEnum.InProgress;
                    GFLoTestResult = await RunTestForGroundAsync(_igMinus15, TestTargetEnum.GroundFaultTripping_Lower, _connectedDevice.DeviceType, productVersion);
                    if (GFLoTestResult != null)
                        TestCurveStatus.GFLoStartedStatus = !GFLoTestResult.Status.HasValue || !GFLoTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    TestCurveStatus.GFHiStartedStatus = TestStepStatusEnum.InProgress ;
                    GFHiTestResult = await RunTestForGroundAsync(_igPlus15, TestTargetEnum.GroundFaultTripping_Upper, _connectedDevice.DeviceType, productVersion);
                    if (GFHiTestResult != null)
                        TestCurveStatus.GFHiStartedStatus = !GFHiTestResult.Status.HasValue || !GFHiTestResult.Status.Value ? TestStepStatusEnum.Error : TestStepStatusEnum.Success;
                    IsSTDInProgress = false;
                }
            }
        }

        /// <summary>
        /// Skip action of the LTD warning popup: cancels the run, restores logging and ports, then
        /// goes to the trip page. _wasStopTestRequested stays false, so ReturnAndResetTestData
        /// neither resets nor navigates again.
        /// </summary>
        public void SkipTestingClicked()
        {
            // Set first, so the worker, still waiting on the popup, returns at its next check.
            _isCancelRequested = true;
            _deviceHandler.EnableLogImpact(true);
            _deviceHandler.ReleaseAllPorts();
            this.OnExit();
            NavigateEvent?.Invoke("CommissioningTripPage");
        }

        /// <summary>
        /// Sets a step's final status from the results collected during it, then moves those
        /// results into the run's complete list. No results, or only results with a null Status,
        /// leave the step NotStarted; any false Status makes it Error with a message; otherwise it
        /// is Success. Once cancellation has been requested nothing happens, and that step's
        /// results are not moved into the complete list.
        /// </summary>
        private void UpdateTestUi(TestStep ts)
        {
            if (_isCancelRequested)
                return;
            // All is true on an empty list, so a step whose points were all skipped ends as
            // NotStarted.
            if (_runningTests.All(x => x.Status == null))
            {
                ts.Status = TestStepStatusEnum.NotStarted;
            }
            else
            {
                if (_runningTests.Any(x => x.Status == false))
                {
                    ts.Status = TestStepStatusEnum.Error;
                    // The message starts with the localised Failed text, then one entry per failed
                    // point, for example " ; LTD : I : 2400A , 120s".
                    string testStr = Application.Current.FindResource("Failed").ToString();
                    foreach (var test in _runningTests)
                    {
                        if (test.Status == false)
                        {
                            var type = string.Empty;
                            // Neutral targets map to the same labels as the phase targets.
                            if (test.TargetName == TestTargetEnum.LongTimeDelayTripping || test.TargetName == TestTargetEnum.NeutralLongTimeDelayTripping)
                                type = "LTD";
                            else if (test.TargetName == TestTargetEnum.ShortTimeDelayTripping_Lower || test.TargetName == TestTargetEnum.NeutralShortTimeDelayTripping_Lower ||
                                test.TargetName == TestTargetEnum.ShortTimeDelayTripping_Upper || test.TargetName == TestTargetEnum.NeutralShortTimeDelayTripping_Upper)
                                type = "STD";
                            else if (test.TargetName == TestTargetEnum.InstantaneousTripping_Lower || test.TargetName == TestTargetEnum.InstantaneousTripping_Upper ||
                                test.TargetName == TestTargetEnum.NeutralInstantaneousTripping_Lower || test.TargetName == TestTargetEnum.NeutralInstantaneousTripping_Upper)
                                type = "INST";
                            else if (test.TargetName == TestTargetEnum.GroundFaultTripping_Lower || test.TargetName == TestTargetEnum.GroundFaultTripping_Upper)
                                type = "GF";
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (CommissioningTestSecondScreenViewModel - UpdateTestUi)");
                            }
                            testStr += $" ; {type} : I : {test.TargetValue}A , {test.TargetDelayInSeconds}s";
                        }
                    }
                    // TestCurveStatus carries the step-level status alongside TestStep.Status.
                    switch (ts.Name)
                    {
                        case TestStepNameEnum.L1:
                            TestCurveStatus.L1StartedStatus = TestStepStatusEnum.Error;
                            break;
                        case TestStepNameEnum.L2:
                            TestCurveStatus.L2StartedStatus = TestStepStatusEnum.Error;
                            break;
                        case TestStepNameEnum.L3:
                            TestCurveStatus.L3StartedStatus = TestStepStatusEnum.Error;
                            break;
                        case TestStepNameEnum.N:
                            TestCurveStatus.NStartedStatus = TestStepStatusEnum.Error;
                            break;
                        case TestStepNameEnum.GF:
                            TestCurveStatus.GFStartedStatus = TestStepStatusEnum.Error;
                            break;
                    }

                    // Stored on the step; the commissioning failure message at the end of the run
                    // joins these.
                    ts.ErrorMessage = testStr;
                }
                else
                {
                    // Reached when at least one result has Status true and none has Status false.
                    ts.Status = TestStepStatusEnum.Success;
                    switch (ts.Name)
                    {
                        case TestStepNameEnum.L1:
                            TestCurveStatus.L1StartedStatus = TestStepStatusEnum.Success;
                            break;
                        case TestStepNameEnum.L2:
                            TestCurveStatus.L2StartedStatus = TestStepStatusEnum.Success;
                            break;
                        case TestStepNameEnum.L3:
                            TestCurveStatus.L3StartedStatus = TestStepStatusEnum.Success;
                            break;
                        case TestStepNameEnum.N:
                            TestCurveStatus.NStartedStatus = TestStepStatusEnum.Success;
                            break;
                        case TestStepNameEnum.GF:
                            TestCurveStatus.GFStartedStatus = TestStepStatusEnum.Success;
                            break;
                    }
                }
            }
            // Must run for every completed step, because _completeListWithTests decides pass or
            // fail at the end of the run.
            _completeListWithTests.AddRange(_runningTests);
            // Cleared so the next step starts with an empty set.
            _runningTests.Clear();
        }

        /// <summary>
        /// Runs one ground-fault measurement, returning null without touching the device once
        /// cancellation was requested. Otherwise it starts the progress estimate, shows the current
        /// and maximum trip time (for example I:400A, 0.5s), picks the register names by firmware,
        /// sends the test to the device and records the result as phase G. Any exception is treated
        /// as a lost connection: the run is cancelled, the user is sent to the enclosure page with
        /// a warning popup, and null is returned.
        /// </summary>
        private async Task<TestItem> RunTestForGroundAsync(double value, TestTargetEnum target, string deviceType, List<double> productVersion)
        {
            if (!_isCancelRequested)
            {
                try
                {
                    TestStarted();
                    CurrentTestInfo = $"I:{value}{"A"}, {_deviceHandler.GetMaxTrippingTimeForTarget(target)}s";
                    string add = "RMS overdrive current: Phase G v2";
                    // Early ACB Basic firmware (major 1, minor below 2) uses the current register
                    // name without the v2 suffix.
                    if (productVersion.Count >= 3 &&
                        ProductService.IsProductACBBasic(deviceType) &&
                        Utils.IsDoubleEquals(productVersion[0], 1) &&
                        productVersion[1] < 2)
                    {
                        add = "RMS overdrive current: Phase G";
                    }
                    // The delay register name has no v2 variant; only the current name changes
                    // with firmware.
                    var item = await _deviceHandler.TestCommissioningAsync(add, "RMS overdrive delay: Phase G", value, target, deviceType, productVersion);
                    // Tags the stored result with the conductor it was measured on.
                    item.Phase = PhaseEnum.G;
                    // Collected for UpdateTestUi, which folds it into the step status once the
                    // step ends.
                    _runningTests.Add(item);
                    TestExecuted();
                    return item;
                }
                catch (Exception ex)
                {
                    // Logged at Trace level only.
                    LogManager.GetCurrentClassLogger().Trace(ex);
                    // Flags the cancellation as a disconnect, so ReturnAndResetTestData will not
                    // navigate a second time.
                    _isFromDisconnecting = true;
                    // OnExit sets _isCancelRequested, so the remaining helpers return null and the
                    // sequence exits at its next check.
                    OnExit();
                    _deviceHandler.StartCronJobsForTesting();
                    // Navigation and the popup must run on the UI thread, while this code runs on the
                    // worker.
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        NavigateEvent?.Invoke("CommissioningEnclosurePage");
                        ForthStepCommissioningVerificationViewModel forthStepCommissioningVerificationViewModel = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel());
                        forthStepCommissioningVerificationViewModel.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                        _mainWindowViewModel.ChangePopUpVisibility(true);
                    }));

                }
            }
            return null;
        }

        /// <summary>
        /// Phase 1 (R) counterpart of RunTestForGroundAsync, with the same cancellation check,
        /// register-name choice, result handling and lost-connection path.
        /// </summary>
        private async Task<TestItem> RunTestForPhase1Async(double value, TestTargetEnum target, string deviceType, List<double> productVersion)
        {
            if (!_isCancelRequested)
            {
                try
                {
                    TestStarted();
                    CurrentTestInfo = $"I:{value}{"A"}, {_deviceHandler.GetMaxTrippingTimeForTarget(target)}s";
                    string add = "RMS overdrive current: Phase 1 (R) v2";
                    if (productVersion.Count >= 3 &&
                        ProductService.IsProductACBBasic(deviceType) &&
                        Utils.IsDoubleEquals(productVersion[0], 1) &&
                        productVersion[1] < 2)
                    {
                        add = "RMS overdrive current: Phase 1 (R)";
                    }
                    var item = await _deviceHandler.TestCommissioningAsync(add, "RMS overdrive delay: Phase 1 (R)", value, target, deviceType, productVersion);
                    item.Phase = PhaseEnum.R;
                    _runningTests.Add(item);
                    TestExecuted();
                    return item;
                }
                catch (Exception ex)
                {
                    // Same lost-connection handling as the ground variant.
                    LogManager.GetCurrentClassLogger().Trace(ex);
                    _isFromDisconnecting = true;
                    OnExit();
                    _deviceHandler.StartCronJobsForTesting();
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        NavigateEvent?.Invoke("CommissioningEnclosurePage");
                        ForthStepCommissioningVerificationViewModel forthStepCommissioningVerificationViewModel = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel());
                        forthStepCommissioningVerificationViewModel.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                        _mainWindowViewModel.ChangePopUpVisibility(true);
                    }));
                }
            }
            return null;
        }

        /// <summary>
        /// Phase 2 (S) counterpart, with the same structure.
        /// </summary>
        private async Task<TestItem> RunTestForPhase2Async(double value, TestTargetEnum target, string deviceType, List<double> productVersion)
        {
            if (!_isCancelRequested)
            {
                try
                {
                    TestStarted();
                    CurrentTestInfo = $"I:{value}{"A"}, {_deviceHandler.GetMaxTrippingTimeForTarget(target)}s";
                    string add = "RMS overdrive current: Phase 2 (S) v2";
                    if (productVersion.Count >= 3 &&
                        ProductService.IsProductACBBasic(deviceType) &&
                        Utils.IsDoubleEquals(productVersion[0], 1) &&
                        productVersion[1] < 2)
                    {
                        add = "RMS overdrive current: Phase 2 (S)";
                    }
                    var item = await _deviceHandler.TestCommissioningAsync(add, "RMS overdrive delay: Phase 2 (S)", value, target, deviceType, productVersion);
                    item.Phase = PhaseEnum.S;
                    _runningTests.Add(item);
                    TestExecuted();
                    return item;
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Trace(ex);
                    _isFromDisconnecting = true;
                    OnExit();
                    _deviceHandler.StartCronJobsForTesting();
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        NavigateEvent?.Invoke("CommissioningEnclosurePage");
                        ForthStepCommissioningVerificationViewModel forthStepCommissioningVerificationViewModel = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel());
                        forthStepCommissioningVerificationViewModel.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                        _mainWindowViewModel.ChangePopUpVisibility(true);
                    }));
                }
            }
            return null;
        }

        /// <summary>
        /// Phase 3 (T) counterpart, with the same structure.
        /// </summary>
        private async Task<TestItem> RunTestForPhase3Async(double value, TestTargetEnum target, string deviceType, List<double> productVersion)
        {
            if (!_isCancelRequested)
            {
                try
                {
                    TestStarted();
                    CurrentTestInfo = $"I:{value}{"A"}, {_deviceHandler.GetMaxTrippingTimeForTarget(target)}s";
                    string add = "RMS overdrive current: Phase 3 (T) v2";
                    if (productVersion.Count >= 3 &&
                        ProductService.IsProductACBBasic(deviceType) &&
                        Utils.IsDoubleEquals(productVersion[0], 1) &&
                        productVersion[1] < 2)
                    {
                        add = "RMS overdrive current: Phase 3 (T)";
                    }
                    var item = await _deviceHandler.TestCommissioningAsync(add, "RMS overdrive delay: Phase 3 (T)", value, target, deviceType, productVersion);
                    item.Phase = PhaseEnum.T;
                    _runningTests.Add(item);
                    TestExecuted();
                    return item;
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Trace(ex);
                    _isFromDisconnecting = true;
                    OnExit();
                    _deviceHandler.StartCronJobsForTesting();
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        NavigateEvent?.Invoke("CommissioningEnclosurePage");
                        ForthStepCommissioningVerificationViewModel forthStepCommissioningVerificationViewModel = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel());
                        forthStepCommissioningVerificationViewModel.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                        _mainWindowViewModel.ChangePopUpVisibility(true);
                    }));
                }
            }
            return null;
        }

        /// <summary>
        /// Neutral counterpart; the neutral targets come from the calling Start*N* method.
        /// </summary>
        private async Task<TestItem> RunTestForPhaseNAsync(double value, TestTargetEnum target, string deviceType, List<double> productVersion)
        {
            if (!_isCancelRequested)
            {
                try
                {
                    TestStarted();
                    CurrentTestInfo = $"I:{value}{"A"}, {_deviceHandler.GetMaxTrippingTimeForTarget(target)}s";
                    string add = "RMS overdrive current: Phase N v2";
                    if (productVersion.Count >= 3 &&
                        ProductService.IsProductACBBasic(deviceType) &&
                        Utils.IsDoubleEquals(productVersion[0], 1) &&
                        productVersion[1] < 2)
                    {
                        add = "RMS overdrive current: Phase N";
                    }
                    var item = await _deviceHandler.TestCommissioningAsync(add, "RMS overdrive delay: Phase N", value, target, deviceType, productVersion);
                    item.Phase = PhaseEnum.N;
                    _runningTests.Add(item);
                    TestExecuted();
                    return item;
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Trace(ex);
                    _isFromDisconnecting = true;
                    OnExit();
                    _deviceHandler.StartCronJobsForTesting();
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        NavigateEvent?.Invoke("CommissioningEnclosurePage");
                        ForthStepCommissioningVerificationViewModel forthStepCommissioningVerificationViewModel = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel());
                        forthStepCommissioningVerificationViewModel.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                        _mainWindowViewModel.ChangePopUpVisibility(true);
                    }));
                }
            }
            return null;
        }

        /// <summary>
        /// Starts progress for one measurement: gets the estimated time for this test from the
        /// progress handler, adds its progress increment to ProgressValue, refreshes the time-left
        /// text and starts the 1 s countdown timer. TestExecuted stops the timer again.
        /// </summary>
        private void TestStarted()
        {
            if (ProductService.IsProductACBBasic(null))
            {
                _deviceHandler.SetAxPortState();
            }
            double value = 0d;
            // The out value is the estimated time for this test, shown as CurrentTestTime.
            _progressbarHandler?.TestStarted(out value);
            CurrentTestTime = value.ToString();
            // ProgressValue only grows here; Initialize sets it back to 0.
            ProgressValue += _progressbarHandler?.Value ?? 0;
            // A null handler falls back to a zero time span.
            ProgressTimeLeft = GetProgressTimeLeft(_progressbarHandler?.TimeEstimationToTestingCompletion ?? TimeSpan.Zero);
            // Ticks until TestExecuted stops it after the device call returns.
            _timeLeftUpdateTimer.StartTimer();
        }

        /// <summary>
        /// Marks the test done in the progress handler and stops the countdown; it is called only
        /// after a device call returns an item.
        /// </summary>
        private void TestExecuted()
        {
            _progressbarHandler?.TestExecuted();
            _timeLeftUpdateTimer.StopTimer();
        }

        /// <summary>
        /// Formats the remaining time as minutes, seconds and the localised time-left suffix, and
        /// stores the millisecond count for the countdown. 125000 ms gives 2 &lt;min&gt; 5
        /// &lt;sec&gt; &lt;time left&gt;, and 45000 ms gives 45 &lt;sec&gt; &lt;time left&gt; with
        /// a leading space. 120000 ms still shows 0 seconds, because minutes were written. Once
        /// ProgressValue reaches the maximum it returns an empty string and resets the count to 0.
        /// </summary>
        private string GetProgressTimeLeft(TimeSpan timeSpan)
        {
            var result = "";
            int nProgressTimeLeftInMilliseconds = 0;
            // A null handler makes this comparison false, which also gives the empty text.
            if (this.ProgressValue < _progressbarHandler?.ProgressbarMaximum)
            {
                nProgressTimeLeftInMilliseconds = Convert.ToInt32(timeSpan.TotalMilliseconds);
                // Floored minutes: 125000 ms is 2.08 minutes, so 2.
                int progressTimeLeft = Convert.ToInt32(Math.Floor(timeSpan.TotalMinutes));
                if (progressTimeLeft > 0)
                {
                    result = string.Format(CultureInfo.InvariantCulture, "{0} {1}", progressTimeLeft, Application.Current.FindResource("MinuteShort").ToString());
                }

                // Seconds component only (0 to 59), not the total number of seconds.
                progressTimeLeft = timeSpan.Seconds;
                if (result.Length > 0 || (result.Length == 0 && progressTimeLeft > 0))
                {
                    result += string.Format(CultureInfo.InvariantCulture, " {0} {1}", progressTimeLeft, Application.Current.FindResource("SecondShort").ToString());
                }

                // The suffix is appended whenever progress is below the maximum, even when no time
                // part was written.
                result += string.Format(CultureInfo.InvariantCulture, " {0}", Application.Current.FindResource("TimeLeft").ToString());
            }
            _nProgressTimeLeft = nProgressTimeLeftInMilliseconds;
            return result;
        }

        /// <summary>
        /// Timer callback, once per second: counts the stored milliseconds down by 1000 and
        /// reformats. Below zero the TimeSpan is negative, so the minute and second parts print
        /// nothing and only the suffix remains.
        /// </summary>
        private void UpdateTimeLeft(object sender, DoWorkEventArgs e)
        {
            _nProgressTimeLeft -= 1000;
            this.ProgressTimeLeft = GetProgressTimeLeft(new TimeSpan(0, 0, 0, 0, _nProgressTimeLeft));
        }

        /// <summary>
        /// Clears every bound result and the curve status so the view shows nothing left over from
        /// the previous run; Initialize calls it first.
        /// </summary>
        private void ResetTestResults()
        {
            TestCurveStatus.ResetStatus();
            L1LTestResult = null;
            L1SLoTestResult = null;
            L1SHiTestResult = null;
            L1ILoTestResult = null;
            L1IHiTestResult = null;
            L2LTestResult = null;
            L2SLoTestResult = null;
            L2SHiTestResult = null;
            L2ILoTestResult = null;
            L2IHiTestResult = null;
            L3LTestResult = null;
            L3SLoTestResult = null;
            L3SHiTestResult = null;
            L3ILoTestResult = null;
            L3IHiTestResult = null;
            NLTestResult = null;
            NSLoTestResult = null;
            NSHiTestResult = null;
            NILoTestResult = null;
            NIHiTestResult = null;
            GFLoTestResult = null;
            GFHiTestResult = null;
        }
    }
}
