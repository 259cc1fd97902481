/*
 * Runs the three-step integrity test screen for a connected product: ready to protect (RtP),
 * protection function (PF) and electronic hardware (EH). It works in both standalone testing and
 * commissioning mode. Initialize resets the bound state and starts a BackgroundWorker whose
 * handler reads device data, then runs the steps in order, each with a fixed delay, while it
 * updates progress, step icons and result flags for the view. Two cancellation signals are shared
 * between the UI and the steps: a CancellationTokenSource, cancelled by the stop and back
 * commands, interrupts the running delay, and the _isCancelRequested flag, set by OnExit, is
 * checked before each step. A one-second timer refreshes the remaining time and, when the device
 * link drops, leaves the page and shows a warning popup. When the steps finish, the results go
 * into the shared product state and into the title and button text, and the report commands build
 * a PDF behind a popup.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.Constants;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NLog;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TestingIntegrityViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Suffixes that GeneratePdfReport appends to the ground and short-delay settings of MCCB
        /// Smart products, chosen by the I2tGround and I2tShort flags.
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";

        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        private readonly IDataService _dataService;
        private readonly ITextProvider _textProvider;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private ProgressbarHandler _progressbarHandler;
        private ProductDto _connectedDevice;
        /// <summary>
        /// Created fresh in each Initialize. Its token is passed to every step delay, so cancelling
        /// it ends the running delay with a TaskCanceledException.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly GeneratePdfReport _generatePdfReport;

        private string _testProgressTitle;
        private string _sProgressTimeLeft;
        private double _dProgressValue;
        private string _sCurrentTestTime;
        private bool _isExecuting;

        /// <summary>
        /// _runningTests holds the items for the current step. UpdateTestUi moves them into
        /// _completeListWithTests and clears them once the step's status is set.
        /// </summary>
        private List<TestItem> _runningTests;
        private List<TestItem> _completeListWithTests;

        /// <summary>
        /// Volatile because it is written by OnExit from the UI thread or the timer callback and
        /// read by the step sequence running off the UI thread.
        /// </summary>
        private volatile bool _isCancelRequested;
        /// <summary>
        /// Set together with the cancel flag in OnExit. ReturnAndResetTestData returns without
        /// doing anything unless this is set.
        /// </summary>
        private bool _wasStopTestRequested;

        /// <summary>
        /// Remaining time in milliseconds. UpdateTimeLeft lowers it by 1000 on each timer tick.
        /// </summary>
        private int _nProgressTimeLeft;
        /// <summary>
        /// Set only when a step fails with an exception other than cancellation. It stops
        /// ReturnAndResetTestData from resetting values and releasing ports on the device.
        /// </summary>
        private bool _isFromDisconnecting;

        private TestStepNameEnum? _inProgressStep;
        /// <summary>
        /// Calls UpdateTimeLeft every 1000 ms while started. TestStarted starts it, and
        /// TestExecuted, ReturnAndResetTestData and a lost link stop it.
        /// </summary>
        private readonly TimerTaskHandler _timeLeftUpdateTimer;
        /// <summary>
        /// Its DoWork is wired to TestCommissioningAsync in the constructor. CancelAsync only works
        /// because WorkerSupportsCancellation is set here.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker() { WorkerSupportsCancellation = true };

        private bool _isRtPInProgress; // Icone in progress pour RtP
        private bool _isPFInProgress; // Icone in progress pour PF
        private bool _isEHInProgress; // Icone in progress pour EH
        private bool? _isPFSuccessful; // Couleur de l'icone pour le Protection Function
        private bool? _isEHSuccessful; // Couleur de l'icone pour le Electronic hardware
        private bool? _isRtPSuccessful; // Couleur l'icone pour le ready to protect
        private bool _isTestFailed;
        private bool _isReportButtonVisible = true;
        private string _endTestingButtonText;

        /// <summary>
        /// Read from shared static state on each access, so navigation targets and button text
        /// follow the current mode rather than the mode at construction.
        /// </summary>
        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;
        public List<TestStep> TestSteps { get; set; }
        public ICommand NavigateBack { get; set; }
        public ICommand ViewReportCommand { get; set; }
        public ICommand StopTestCommand { get; set; }
        public override string Name => "TestingIntegrityViewModel";
        public override string Title => "TestingIntegrityViewModel";
        public bool IsDeviceEnergy { get; set; }
       
        #region Bounded Properties
        public string TestProgressTitle
        {
            get
            {
                return _testProgressTitle;
            }
            set
            {
                _testProgressTitle = value;
                OnPropertyChanged(nameof(TestProgressTitle));
            }
        }

        public double ProgressValue
        {
            get
            {
                return _dProgressValue;
            }
            set
            {
                _dProgressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public string ProgressTimeLeft
        {
            get
            {
                return _sProgressTimeLeft;
            }
            set
            {
                _sProgressTimeLeft = value;
                OnPropertyChanged(nameof(ProgressTimeLeft));
            }
        }

        public string CurrentTestTime
        {
            get
            {
                return _sCurrentTestTime;
            }
            set
            {
                _sCurrentTestTime = value;
                OnPropertyChanged(nameof(CurrentTestTime));
            }
        }

        public bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
            set
            {
                _isExecuting = value;
                OnPropertyChanged(nameof(IsExecuting));
            }
        }

        public TestStepNameEnum? InProgressStep
        {
            get
            {
                return _inProgressStep;
            }
            set
            {
                _inProgressStep = value;
                OnPropertyChanged(nameof(InProgressStep));
            }
        }

        public bool IsRtPInProgress
        {
            get
            {
                return _isRtPInProgress;
            }
            set
            {
                _isRtPInProgress = value;
                OnPropertyChanged(nameof(IsRtPInProgress));
            }
        }

        public bool IsPFInProgress
        {
            get
            {
                return _isPFInProgress;
            }
            set
            {
                _isPFInProgress = value;
                OnPropertyChanged(nameof(IsPFInProgress));
            }
        }

        public bool IsEHInProgress
        {
            get
            {
                return _isEHInProgress;
            }
            set
            {
                _isEHInProgress = value;
                OnPropertyChanged(nameof(IsEHInProgress));
            }
        }

        /// <summary>
        /// Tri-state result: null means not yet decided. UpdateTestResults counts null as a pass,
        /// and only an explicit false fails the test.
        /// </summary>
        public bool? IsRtPSuccessful
        {
            get
            {
                return _isRtPSuccessful;
            }
            set
            {
                _isRtPSuccessful = value;
                OnPropertyChanged(nameof(IsRtPSuccessful));
            }
        }

        public bool? IsPFSuccessful
        {
            get
            {
                return _isPFSuccessful;
            }
            set
            {
                _isPFSuccessful = value;
                OnPropertyChanged(nameof(IsPFSuccessful));
            }
        }

        public bool? IsEHSuccessful
        {
            get
            {
                return _isEHSuccessful;
            }
            set
            {
                _isEHSuccessful = value;
                OnPropertyChanged(nameof(IsEHSuccessful));
            }
        }

        public bool IsTestFailed
        {
            get
            {
                return _isTestFailed;
            }
            set
            {
                _isTestFailed = value;
                OnPropertyChanged(nameof(IsTestFailed));
            }
        }

        public bool IsReportButtonVisible
        {
            get
            {
                return _isReportButtonVisible;
            }
            set
            {
                _isReportButtonVisible = value;
                OnPropertyChanged(nameof(IsReportButtonVisible));
            }
        }

        public string EndTestingButtonText
        {
            get
            {
                return _endTestingButtonText;
            }
            set
            {
                _endTestingButtonText = value;
                OnPropertyChanged(nameof(EndTestingButtonText));
            }
        }
        #endregion

        /// <summary>
        /// Only the text provider, data service and report factory are injected. The device handler
        /// and main window view model come from the static service provider.
        /// </summary>
        public TestingIntegrityViewModel(ITextProvider textProvider, IGeneratePdfReportFactory generatePdfReportFactory, IDataService dataService)
        {
            // GetRequiredService throws if IDeviceHandler or MainWindowViewModel is not
            // registered, so construction fails early instead of at first use.
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            _textProvider = textProvider;
            _connectedDevice = ConstantsProperties.GetProduct();
            NavigateBack = new RelayCommand(OnNavigateBack);
            StopTestCommand = new RelayCommand(x => OnStopTestClicked());
            ViewReportCommand = new RelayCommand(x => GenerateReport());

            _dataService = dataService;
            _generatePdfReport = generatePdfReportFactory.Create();
            // The worker is created once per view model, so this subscription happens once. Each
            // Initialize reruns the same handler.
            worker.DoWork += TestCommissioningAsync;
            _sProgressTimeLeft = null;
            _nProgressTimeLeft = 0;
            _dProgressValue = 0;
            _progressbarHandler = new ProgressbarHandler();
            // The callback signature matches DoWorkEventArgs, but UpdateTimeLeft ignores both
            // arguments.
            _timeLeftUpdateTimer = new TimerTaskHandler(UpdateTimeLeft, 1000);
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        /// <summary>
        /// _cancellationTokenSource is null until Initialize has run, so the null-conditional
        /// covers a view model that was disposed without being shown.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource?.Dispose();
            _timeLeftUpdateTimer.Dispose();
            worker.Dispose();
        }

        /// <summary>
        /// The order matters: the flags, the step list and a fresh token source must all be in
        /// place before RunWorkerAsync, because the handler reads them right away.
        /// </summary>
        public override void Initialize()
        {
            TestProgressTitle = _textProvider.GetText("TestInProgress");
            _deviceHandler.StartCronJobsForTesting();
            // Replaces the handler made in the constructor so progress from an earlier run does
            // not carry over. It is primed here with null device and product and false flags, then
            // restarted with real values in TestCommissioningAsync.
            _progressbarHandler = new ProgressbarHandler();
            var productDto = ConstantsProperties.GetProduct();
            // Exact string match on two device type names. Any other type, including differently
            // cased text, leaves IsDeviceEnergy false.
            IsDeviceEnergy = productDto.DeviceType == "ACB Sentinel Energy LSI"
                            || productDto.DeviceType == "ACB Sentinel Energy LSIG";
            _isCancelRequested = false;
            _wasStopTestRequested = false;
            IsExecuting = true;
            IsTestFailed = false;
            _progressbarHandler.StartTesting(null, null, false, false);

            ProgressValue = 0;
            CurrentTestTime = string.Empty;
            ProgressTimeLeft = string.Empty;
            _sProgressTimeLeft = null;
            _nProgressTimeLeft = 0;
            _dProgressValue = 0;
            _isFromDisconnecting = false;
            // The list order is RtP, PF, EH. TestCommissioningAsync looks each one up by name, so
            // a step missing from this list is simply skipped.
            TestSteps = new List<TestStep>();
            TestSteps.Add(new TestStep() { Name = TestStepNameEnum.RtP, Status = TestStepStatusEnum.NotStarted });
            TestSteps.Add(new TestStep() { Name = TestStepNameEnum.PF, Status = TestStepStatusEnum.NotStarted });
            TestSteps.Add(new TestStep() { Name = TestStepNameEnum.EH, Status = TestStepStatusEnum.NotStarted });
            // Shows RtP as the current step before the worker has started, so the view never shows
            // no current step.
            InProgressStep = TestSteps.First().Name;
            _cancellationTokenSource = new CancellationTokenSource();
            // BackgroundWorker throws InvalidOperationException if it is still busy. Calling
            // Initialize again only works once the previous DoWork call has returned.
            worker.RunWorkerAsync();
        }

        public override void Awake()
        {
        }


        /// <summary>
        /// Sets the cancel flag that is checked before each step, and keeps the device cron jobs
        /// running, as the curve test's OnExit does, so the connection poll goes on once the page
        /// is left.
        /// </summary>
        public override void OnExit()
        {
            _isCancelRequested = true;
            _wasStopTestRequested = true;
            worker.CancelAsync();
            _deviceHandler.StartCronJobsForTesting();
        }

        /// <summary>
        /// Hides the report button before a commissioning run. UpdateTestResults shows it again
        /// only when a commissioning test fails.
        /// </summary>
        public void SetupCommissioningTest()
        {
            IsReportButtonVisible = false;
        }

        /// <summary>
        /// Cancelling the token only while executing ends the running delay. OnTestFailed then sees
        /// the TaskCanceledException and calls OnExit, which stops the later steps.
        /// </summary>
        private void OnStopTestClicked()
        {
            if (IsExecuting)
            {
                _cancellationTokenSource.Cancel();
            }
            // Navigation targets: in commissioning, a finished test goes to the trip page and a
            // running one to the commissioning integrity page; otherwise both go to the testing
            // start page.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (IsCommissioningSelected)
                {
                    if (!IsExecuting)
                    {
                        NavigateEvent?.Invoke(CommissioningNavigationPage.CommissioningTripPage);
                        return;
                    }
                    NavigateEvent?.Invoke(nameof(CommissioningTestIntegrityViewModel));
                    return;
                }
                NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
            });
        }

        /// <summary>
        /// Same cancellation as the stop command, but commissioning always returns to the integrity
        /// page, whether or not the test is still running.
        /// </summary>
        private void OnNavigateBack(object obj)
        {
            if (IsExecuting)
            {
                _cancellationTokenSource.Cancel();
            }

            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke(nameof(CommissioningTestIntegrityViewModel));
                return;
            }
            NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
        }

        /// <summary>
        /// Timer callback that does two jobs: it counts the displayed remaining time down, and it
        /// detects a lost device connection.
        /// </summary>
        private void UpdateTimeLeft(object sender, DoWorkEventArgs e)
        {
            // Starting from 0 after Initialize, the first tick gives -1000 ms. GetProgressTimeLeft
            // turns any value under one minute, negative ones included, into the under-a-minute
            // text.
            _nProgressTimeLeft -= 1000;
            ProgressTimeLeft = GetProgressTimeLeft(new TimeSpan(0, 0, 0, 0, _nProgressTimeLeft));
            // If there is no device handler, the ?? true treats the link as connected, so only an
            // explicit false from IsConnected leaves the page.
            if (_deviceHandler?.IsConnected() ?? true)
            {
                return;
            }
            // On a lost link this stops the worker, leaves the page, and shows
            // the "LostConnection" warning popup. Navigation and the popup go through the
            // dispatcher because this callback does not run on the UI thread.
            OnExit();
            _timeLeftUpdateTimer.StopTimer();
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (IsCommissioningSelected)
                {
                    NavigateEvent?.Invoke(nameof(CommissioningTestIntegrityViewModel));
                    return;
                }
                NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
            });
            Application.Current.Dispatcher.Invoke(() =>
            {
                var popup = (ForthStepCommissioningVerificationViewModel) _mainWindowViewModel
                    .ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
                popup.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                _mainWindowViewModel.ChangePopUpVisibility(true);
            });
            
        }

        /// <summary>
        /// Called by the step sequence when it sees the cancel flag before a step. It puts the
        /// device back to its normal settings only after a stop request.
        /// </summary>
        private void ReturnAndResetTestData(DoWorkEventArgs e)
        {
            if (!_wasStopTestRequested)
            {
                return;
            }
            e.Cancel = true;
            // After a failure other than cancellation the link is treated as lost, so the device
            // is not sent the reset, log-impact, thermal-image and port-release calls.
            if (!_isFromDisconnecting)
            {
                _deviceHandler.ResetValuesForTesting(false);
                _deviceHandler.EnableLogImpact(true);
                _deviceHandler.SetThermalImage();
                _deviceHandler.ReleaseAllPorts();
            }

            // Stops the countdown and clears IsExecuting, so the stop button then navigates away
            // instead of cancelling again.
            _timeLeftUpdateTimer.StopTimer();
            IsExecuting = false;
        }


        /// <summary>
        /// As an async void DoWork handler, this returns to the BackgroundWorker at its first
        /// await. The remaining steps then continue on the thread the awaited delay resumes on, not
        /// on the UI thread.
        /// </summary>
        private async void TestCommissioningAsync(object sender, DoWorkEventArgs e)
        {
            IsRtPSuccessful = null;
            IsPFSuccessful = null;
            IsEHSuccessful = null;
            EndTestingButtonText = _textProvider.GetText("Stop");

            // Loads the home page data and reloads the product, so the later settings reads and
            // ReadyToProtectCheck work on the current device object.
            _deviceHandler.ReadAllDataForHomePage();
            _connectedDevice = ConstantsProperties.GetProduct();

            // Only the first matching product family has its settings read. A product that matches
            // none of the four checks skips this read.
            if (ProductService.IsProductACBEnergy())
            {
                _deviceHandler.ReadDeviceSettingsValuesForEnergy();
            }
            else if (ProductService.IsProductACBBasic())
            {
                _deviceHandler.ReadAllDeviceSettingsValues();
            }
            else if (ProductService.IsProductMCCBSmart())
            {
                _deviceHandler.ReadDeviceSettingsValuesForMccbSmart();
            }
            else if (ProductService.IsProductMCCBElectronics())
            {
                _deviceHandler.ReadDeviceSettingsValuesForMCCB();
            }

            // Fresh lists for each run, so items from an earlier run are never added to this one's
            // results.
            _completeListWithTests = new List<TestItem>();
            _runningTests = new List<TestItem>();
            // Restarts the progress handler with the real device and product. The null-conditional
            // matters only if the handler is missing.
            _progressbarHandler?.StartTesting(_deviceHandler, _connectedDevice, true, true);

            // Each of the three blocks follows the same pattern: check the cancel flag, mark the
            // step in progress, run its delay, clear the icon, set the status, then record the
            // choice in the shared testing-curve flags.
            TestStep testStep = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.RtP);
            if (testStep != null)
            {
                // This check runs between steps. A stop during a delay is first handled by
                // OnTestFailed, which sets the flag, so the next block's check is what ends the
                // run.
                if (_isCancelRequested)
                {
                    ReturnAndResetTestData(e);
                    return;
                }

                testStep.Status = TestStepStatusEnum.InProgress;
                InProgressStep = TestStepNameEnum.RtP;
                IsRtPInProgress = true;
                // 20 000 ms for RtP, against 10 000 ms for PF and EH. The value reaches Task.Delay
                // through Convert.ToInt32.
                await RunTestForPhaseRtPAsync(20000, _cancellationTokenSource.Token);
                IsRtPInProgress = false;

                // Returns early when cancel was requested, so a stopped step keeps its InProgress
                // status and its pending items.
                UpdateTestUi(testStep);
                // The choice flag is set even when the step failed or was cancelled during its
                // delay, because it only depends on reaching this line.
                Braroren.Selneren.Common.ConstantsProperties.TestingCurveChoices.ReadyToProtectSelected = true;
            }

            TestStep testStep2 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.PF);
            if (testStep2 != null)
            {
                if (_isCancelRequested)
                {
                    ReturnAndResetTestData(e);
                    return;
                }
                testStep2.Status = TestStepStatusEnum.InProgress;
                InProgressStep = TestStepNameEnum.PF;
                IsPFInProgress = true;
                await RunTestForPhasePFAsync(10000, _cancellationTokenSource.Token);
                IsPFInProgress = false;

                UpdateTestUi(testStep2);
                Braroren.Selneren.Common.ConstantsProperties.TestingCurveChoices.ProtectionFunctionSelected = true;

            }

            TestStep testStep3 = TestSteps.FirstOrDefault(x => x.Name == TestStepNameEnum.EH);
            if (testStep3 != null)
            {
                if (_isCancelRequested)
                {
                    ReturnAndResetTestData(e);
                    return;
                }
                testStep3.Status = TestStepStatusEnum.InProgress;
                InProgressStep = TestStepNameEnum.EH;
                IsEHInProgress = true;
                await RunTestForPhaseEHAsync(10000, _cancellationTokenSource.Token);
                IsEHInProgress = false;

                UpdateTestUi(testStep3);

                Braroren.Selneren.Common.ConstantsProperties.TestingCurveChoices.ElectronicHardwareSelected = true;
            }
            // Replaces the collected items with an empty list once all three steps have run.
            _completeListWithTests = new List<TestItem>();
            IsExecuting = false;

            // Commissioning writes the results to the selected device entry. In every other case,
            // including commissioning with no selected device, they go to the current product.
            if (ConstantsProperties.IsCommissioningSelected && ConstantsProperties.DeviceSelected != null)
            {
                ConstantsProperties.DeviceSelected.TripCurveTestStatus = "Done";
                ConstantsProperties.DeviceSelected.IsIntegrityTested = true;
                ConstantsProperties.DeviceSelected.IsTrippingCurveTested = false;

            }
            else
            {
                ConstantsProperties.GetProduct().TripCurveTestStatus = "Done";
                ConstantsProperties.GetProduct().IsTrippingCurveTested = false;
                ConstantsProperties.GetProduct().IsIntegrityTested = true;
            }

            // Runs only when the sequence ends normally. A cancelled run returns from inside a
            // step block and never updates the title or button text.
            UpdateTestResults();
        }

        /// <summary>
        /// The three phase methods share a shape: skip if cancelled, start the progress display,
        /// wait the given time, record success, stop the timer. Any exception is passed to
        /// OnTestFailed instead of being thrown.
        /// </summary>
        private async Task RunTestForPhaseRtPAsync(double value, CancellationToken cancellationToken)
        {
            // A cancel that arrives between the caller's check and this one returns at once,
            // without starting the timer or changing the result.
            if (_isCancelRequested)
            {
                return;
            }

            try
            {
                TestStarted();

                // When the token is cancelled this throws TaskCanceledException, so the success
                // flag is not set and the result stays null.
                await Task.Delay(Convert.ToInt32(value), cancellationToken);

                // RtP is the only step whose result comes from the device. PF and EH are set to
                // true once their delay finishes.
                IsRtPSuccessful = ReadyToProtectCheck();

                TestExecuted();
            }
            catch (Exception ex)
            {
                OnTestFailed(ex);
            }
        }

        private async Task RunTestForPhasePFAsync(double value, CancellationToken cancellationToken)
        {
            if (_isCancelRequested)
            {
                return;
            }

            try
            {
                TestStarted();

                await Task.Delay(Convert.ToInt32(value), cancellationToken);

                // Set without reading the device, so PF fails only by being cancelled or by an
                // exception, and both of those leave the result null.
                IsPFSuccessful = true;
                TestExecuted();
            }
            catch (Exception ex)
            {
                OnTestFailed(ex);
            }
        }

        /// <summary>
        /// Same flow as the PF phase, for the electronic hardware step.
        /// </summary>
        private async Task RunTestForPhaseEHAsync(double value, CancellationToken cancellationToken)
        {
            if (_isCancelRequested)
            {
                return;
            }

            try
            {
                TestStarted();

                await Task.Delay(Convert.ToInt32(value), cancellationToken);

                IsEHSuccessful = true;
                TestExecuted();
            }
            catch (Exception ex)
            {
                OnTestFailed(ex);
            }
        }

        /// <summary>
        /// Writes the device's ready-to-protect answer onto the shared product object as well as
        /// returning it, so later screens and reports see the same value.
        /// </summary>
        private bool ReadyToProtectCheck()
        {
            _connectedDevice.ReadyToProtectStatus = _deviceHandler.IsMCCBReadyToProtect();
            return _connectedDevice.ReadyToProtectStatus;
        }

        /// <summary>
        /// Handles every exception from the phases. OnExit runs first in all cases, so the cancel
        /// flag is already set when control returns to the step sequence.
        /// </summary>
        private void OnTestFailed(Exception e)
        {
            LogManager.GetCurrentClassLogger().Trace(e);

            // Stops the worker before deciding how to report the failure, so no
            // further step starts.
            OnExit();
            // A user cancel only stops the progress timer here. The caller then ends the run
            // through the cancel flag and ReturnAndResetTestData.
            if (e is TaskCanceledException)
            {
                TestExecuted();
                return;
            }
            // Any other exception is treated as a lost connection. It suppresses the device reset,
            // leaves the page and shows the LostConnection popup, the same as UpdateTimeLeft does.
            _isFromDisconnecting = true;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (IsCommissioningSelected)
                {
                    NavigateEvent?.Invoke(nameof(CommissioningTestIntegrityViewModel));
                    return;
                }
                NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
            });
            Application.Current.Dispatcher.Invoke(() =>
            {
                var popup = (ForthStepCommissioningVerificationViewModel) _mainWindowViewModel
                    .ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
                popup.SetWarningText(Application.Current.FindResource("LostConnection").ToString());
                _mainWindowViewModel.ChangePopUpVisibility(true);
            });
        }

        /// <summary>
        /// Summarises the three results. For example, RtP false with PF and EH true gives
        /// IsTestFailed true, the failed title, and in commissioning a visible report button.
        /// </summary>
        private void UpdateTestResults()
        {
            // Each term is true only for an explicit false, so results left at null never fail the
            // test.
            IsTestFailed = !(IsRtPSuccessful == true || IsRtPSuccessful == null) ||
                           !(IsPFSuccessful == true || IsPFSuccessful == null) ||
                           !(IsEHSuccessful == true || IsEHSuccessful == null);
            // The title text comes from the text provider with " !" appended, for both outcomes.
            TestProgressTitle = IsTestFailed == false 
                ? _textProvider.GetText("TestSucceeded") + " !"
                : _textProvider.GetText("TestFailed") + " !";
            ProgressTimeLeft = string.Empty;
            EndTestingButtonText = IsCommissioningSelected
                ? _textProvider.GetText("Next")
                : _textProvider.GetText("Quit");
            // Outside commissioning the report button is left as it is. In commissioning it is
            // shown only on failure and never hidden here.
            if (!IsCommissioningSelected)
            {
                return;
            }
            if (IsTestFailed)
            {
                IsReportButtonVisible = true;
            }
        }

        /// <summary>
        /// Called at the start of each phase. It adds the handler's current value to ProgressValue,
        /// so progress builds up across the three steps.
        /// </summary>
        private void TestStarted()
        {
            double estimation = 0;
            // estimation keeps its 0 starting value when the handler is null, so CurrentTestTime
            // then shows "0".
            _progressbarHandler?.TestStarted(out estimation);
            CurrentTestTime = estimation.ToString();
            ProgressValue = ProgressValue + (_progressbarHandler?.Value ?? 0);
            ProgressTimeLeft = GetProgressTimeLeft(_progressbarHandler?.TimeEstimationToTestingCompletion ?? new TimeSpan());
            // Starts the one-second countdown and connection watch for the duration of the phase.
            _timeLeftUpdateTimer.StartTimer();
        }

        /// <summary>
        /// Stops the countdown at the end of each phase, on a normal finish or on cancellation.
        /// </summary>
        private void TestExecuted()
        {
            _progressbarHandler?.TestExecuted();
            _timeLeftUpdateTimer.StopTimer();
        }

        /// <summary>
        /// Sets the step status from the items collected for it, then moves those items into the
        /// full list.
        /// </summary>
        private void UpdateTestUi(TestStep ts)
        {
            if (_isCancelRequested)
            {
                return;
            }
            // All returns true on an empty list, so a step with no items, or with no decided item,
            // is marked NotStarted.
            if (_runningTests.All(x => x.Status == null))
            {
                ts.Status = TestStepStatusEnum.NotStarted;
            }
            else
            {
                // One explicit false is enough to mark the whole step as Error. Otherwise at least
                // one item passed and none failed, which gives Success.
                if (_runningTests.Any(x => x.Status == false))
                {
                    ts.Status = TestStepStatusEnum.Error;

                    // The message starts with the localized "Failed" resource, and each failed
                    // item adds one segment to it.
                    string sMessage = Application.Current.FindResource("Failed").ToString();
                    foreach (TestItem test in _runningTests)
                    {
                        if (test.Status == false)
                        {
                            string error = string.Empty;
                            if (test.TargetName == TestTargetEnum.LTPickup ||
                                test.TargetName == TestTargetEnum.LTPickup_Energy)
                            {
                                error = "LTD";
                            } else if (test.TargetName == TestTargetEnum.STPickup ||
                                       test.TargetName == TestTargetEnum.STPickup_Energy ||
                                       test.TargetName == TestTargetEnum.LTTime || 
                                       test.TargetName == TestTargetEnum.LTTime_Enery)
                            {
                                error = "STD";
                            } else if (test.TargetName == TestTargetEnum.InstantaneousMin || 
                                       test.TargetName == TestTargetEnum.InstantaneousMax ||
                                       test.TargetName == TestTargetEnum.InstantaneousMin_Energy ||
                                       test.TargetName == TestTargetEnum.InstantaneousMax_Energy)
                            {
                                error = "INST";
                            } else if (test.TargetName == TestTargetEnum.GFAlarm || test.TargetName == TestTargetEnum.Ig)
                            {
                                error = "GF";
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen " +
                                                                        "(CommissioningTestSecondScreenViewModel - UpdateTestUi)");
                            }
                            // For example, a failed LTPickup item with TargetValue 400 and a delay
                            // of 2.5 adds " ; LTD : I : 400A , 2.5s". A target that matches no
                            // branch adds a segment with an empty label.
                            sMessage += string.Format(" ; {0} : I : {1}A , {2}s", error, test.TargetValue, test.TargetDelayInSeconds);
                        }
                    }
                    ts.ErrorMessage = sMessage;
                }
                else
                {
                    ts.Status = TestStepStatusEnum.Success;
                }
            }
            // Items are moved only when the method gets this far, so the early return on cancel
            // leaves them in _runningTests.
            _completeListWithTests.AddRange(_runningTests);
            _runningTests.Clear();
        }

        /// <summary>
        /// Rounds a duration to whole minutes for display, and uses a localized under-a-minute text
        /// below one minute.
        /// </summary>
        private string GetProgressTimeLeft(TimeSpan timeSpan)
        {
            // Floor of TotalMinutes: 2 min 45 s gives 2.75, so val is 2. A negative span gives a
            // value of 0 or below.
            var val = Convert.ToInt32(Math.Floor(timeSpan.TotalMinutes));

            if (val > 0)
            {
                // Rounds up only above 30 seconds: 2 min 45 s shows "3", while 2 min 30 s stays
                // "2".
                if (timeSpan.Seconds > 30)
                {
                    ++val;
                }

                return val.ToString();
            }

            // Used for any span under one minute, including zero and negative spans.
            return $"< 1 {_textProvider.GetText("MinuteShort")}";
        }

        /// <summary>
        /// Opens the report information popup and hands it GeneratePdfReport as the callback that
        /// builds the PDF once the user confirms.
        /// </summary>
        private void GenerateReport()
        {
            var vm = (InformationsForReportPopupViewModel)_mainWindowViewModel.ChangePopUp(
                new InformationsForReportPopupViewModel(_dataService), true, true);
            vm.Awake();
            // Awake runs before the callback is set, so the popup is ready before it can call
            // GeneratePdfReport.
            vm.SetGenerateReportAction(GeneratePdfReport);

            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
            // MCCB products are marked as integrity tested when the report popup opens, whatever
            // the test result and even if no report is generated.
            if (ProductService.IsProductMCCBSmart() || ProductService.IsProductMCCBElectronics())
            {
                ConstantsProperties.GetProduct().IsIntegrityTested = true;
            }
        }

        /// <summary>
        /// Shows the loading animation popup, then starts PDF generation without awaiting it. Each
        /// async method hides the popup itself once it finishes.
        /// </summary>
        private void GeneratePdfReport()
        {
            // Commissioning reports use the selected device entry directly. Standalone testing
            // first copies the product into a new report item.
            if (ConstantsProperties.IsCommissioningSelected)
            {
                _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
                GenerateReportAsync();
            }
            else
            {
                // The base fields are filled in for every product. Commissioned settings are added
                // only for the two MCCB families, and other products keep an empty settings
                // object.
                var productDto = ConstantsProperties.GetProduct();
                var item = new ProductInformationItem
                {
                    BomId = productDto.ProductCodeId,
                    ProductName = productDto.ProductName,
                    TestResults = productDto.TestResults,
                    DictionaryOfSettingsWithValues = new DictionaryOfSettingsWithValuesItem()
                    {
                        In_A = productDto.In_A
                    },
                    NumberOfPoles = productDto.Poles,
                    ProductFamily = productDto.ProductRange,
                    TripCurveTestStatus = productDto.TripCurveTestStatus,
                    TripCommandStatus = productDto.TripCommandStatus,
                    ProductType = productDto.DeviceType,
                    CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem(),
                    IsIntegrityTested = productDto.IsIntegrityTested

                };

                // MCCB Smart formats its ground and short-delay times with an i²t suffix. MCCB
                // Electronics copies its values unchanged.
                if (ProductService.IsProductMCCBSmart())
                {
                    item.CommissionedDeviceSettings.Ir_A = productDto.Ir_A;
                    item.CommissionedDeviceSettings.IrMax = productDto.IrMax;
                    item.CommissionedDeviceSettings.Tr = productDto.Tr;
                    var str = productDto.I2tGround
                        ? i2tOn
                        : i2tOff;
                    // For example, Tg "100" with I2tGround set becomes "100 ms,i²t ON". A value
                    // that already contains "i²t" is copied as it is.
                    if (!productDto.Tg.Contains("i²t")) //only processing not giving type in Config
                    {
                        item.CommissionedDeviceSettings.Tg = $"{productDto.Tg} ms" + "," + str;
                    }
                    else
                    {
                        item.CommissionedDeviceSettings.Tg = productDto.Tg;
                    }
                    item.CommissionedDeviceSettings.Ig = productDto.Ig;
                    item.CommissionedDeviceSettings.Ii = productDto.Ii;

                    var str2 = productDto.I2tShort
                        ? i2tOn
                        : i2tOff;
                    // Same rule for the short delay: Tsd "50" with I2tShort unset becomes "50
                    // ms,i²t OFF".
                    if (!productDto.Tsd.Contains("i²t")) //only processing not giving type in Config
                    {
                        item.CommissionedDeviceSettings.Tsd = $"{productDto.Tsd} ms" + "," + str2;
                    }
                    else
                    {
                        item.CommissionedDeviceSettings.Tsd = productDto.Tsd;
                    }
                    item.CommissionedDeviceSettings.Isd = productDto.Isd;
                    item.CommissionedDeviceSettings.In = productDto.In;
                    item.CommissionedDeviceSettings.In_proc = productDto.In_proc;
                }
                else if (ProductService.IsProductMCCBElectronics())
                {
                    item.CommissionedDeviceSettings.Isd = productDto.Isd;
                    item.CommissionedDeviceSettings.Tsd = productDto.Tsd;
                    item.CommissionedDeviceSettings.Ii = productDto.Ii;
                    item.CommissionedDeviceSettings.Ig = productDto.Ig;
                    item.CommissionedDeviceSettings.Tg = productDto.Tg;
                    item.CommissionedDeviceSettings.Tr = productDto.Tr;
                    item.CommissionedDeviceSettings.Ir1 = productDto.Ir1;
                    item.CommissionedDeviceSettings.Ir2 = productDto.Ir2;
                    item.CommissionedDeviceSettings.Ir_A = productDto.Ir_A;
                    item.CommissionedDeviceSettings.In = productDto.In;
                    item.CommissionedDeviceSettings.In_proc = productDto.In_proc;

                }

                // Visibility is changed only when the popup is hidden, and the report methods
                // change it only when it is shown, so the two calls pair up around the generation.
                _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
                // Not awaited, so GeneratePdfReport returns to the popup's action right away while
                // the PDF is built.
                GenerateTestingReportAsync(item);
            }
        }

        /// <summary>
        /// Builds the commissioning report for the selected device on the thread pool, so the UI
        /// thread stays free while the animation popup is shown.
        /// </summary>
        public async Task GenerateReportAsync()
        {
            await Task.Run(() =>
            {
                // The list always holds exactly the one selected device entry.
                _generatePdfReport.GenerateReport(new List<ProductInformationItem>()
                {
                    ConstantsProperties.DeviceSelected
                });
            });
            // Runs after generation on the context that called this method, and closes the
            // animation popup only if it is still shown.
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }

        /// <summary>
        /// Standalone counterpart of GenerateReportAsync: it builds the prepared item as a testing
        /// report off the UI thread, then closes the popup.
        /// </summary>
        public async Task GenerateTestingReportAsync(ProductInformationItem item)
        {
            await Task.Run(() =>
            {
                _generatePdfReport.GenerateTestingReport(item, ReportRequesterEnum.TestingReport);
            });
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }
    }
}
