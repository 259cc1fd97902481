/*
 * Drives the commissioning screen for one enclosure: it lists the enclosure's devices from the
 * selected project, polls the connection state every two seconds and marks which listed device
 * matches the connected one. Picking a device starts a chain of verification popups, first to
 * seventh step, each swapped in through the main window view model; a passed step opens the next
 * one, and a failed one stays on screen. The last step navigates to a settings page that depends
 * on whether the device needs a plug. A separate popup flow lets the user pick devices and build a
 * PDF report on a worker thread while an animation popup is shown.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningEnclosureViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Built in Initialize as a materialized list, so the IsDeviceLinked flags set on its items
        /// stay on the same objects the view binds to.
        /// </summary>
        private IEnumerable<DeviceEnclosureItem> _deviceList;
        private ProductInformationItem _selectedDevice;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly GeneratePdfReport _generatePdfReport;
        private readonly DispatcherTimer _dispatcherTimer;
        private bool _isDeviceConnected;
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// True only between opening the report popup and its close callback.
        /// </summary>
        private bool _isGenerateReportViewActive;
        private ObservableCollection<DeviceReportItem> _reportItems;
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Non-null only while the report popup is open; IsIncludedInReportPropertyChanged uses it
        /// to enable or disable that popup's generate button.
        /// </summary>
        private GenerateReportViewModel _generateReportViewModel;
        private string _notes;
        /// <summary>
        /// Written by the third step popup through its callback and read when that popup closes, to
        /// decide whether the fourth step follows.
        /// </summary>
        private bool _shouldContinueAfterThirdStepVerification;
        private readonly IDeveloperHelper _developerHelper;
        private readonly IDataService _dataService;

        public event EventHandler OnEnclosureNavigateBack;

        public CommissioningEnclosureViewModel(IDataService dataService)
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            DeviceClickedEventList = new RelayCommand(DeviceClickedEventListClick);
            GenerateReportCommand = new RelayCommand(ShowGenerateReportView);
            // Everything except the data service is resolved from the shared container, so the
            // container must be built before this view model is created.
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            ConstantsProperties.IsIsConnectedRunning = true;
            _dataService = dataService;
            // The timer only starts the worker, and the worker does the blocking connection read,
            // so the UI thread never waits on the device.
            _worker.DoWork += ReloadData;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
            ReportItems = new ObservableCollection<DeviceReportItem>();
            // Subscribed before any item is added, so every item added in Initialize gets its
            // PropertyChanged handler attached.
            ReportItems.CollectionChanged += ItemsCollectionChanged;
            var generateReportFactory = serviceProvider.GetRequiredService<IGeneratePdfReportFactory>();
            _generatePdfReport = generateReportFactory.Create();
            _developerHelper = serviceProvider.GetRequiredService<IDeveloperHelper>();
        }

        public ICommand GenerateReportCommand { get; set; }
        public ICommand DeviceClickedEventList { get; set; }
        public ICommand NavigateBack { get; set; }
        public ICommand SecondPopUpCommand { get; set; }
        public ICommand Test { get; set; }
        public string CommissionedNumber { get; set; }
        public IEnumerable<DeviceEnclosureItem> DeviceList
        {
            get => _deviceList;
            set
            {
                _deviceList = value;
                OnPropertyChanged(nameof(DeviceList));
            }
        }
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Work happens only when the state changes, so the two-second poll repeating the
                // same value reads nothing from the device.
                if (value != _isDeviceConnected)
                {
                    if (value)
                    {
                        _deviceHandler.ReadDeviceType();
                        _deviceHandler.ReadSerialNumber();
                        _deviceHandler.ReadProductCodeId();
                        // The Read calls above fill the shared product that GetProduct returns, so
                        // they must run first.
                        var deviceDto = ConstantsProperties.GetProduct();

                        // The listed MCCB types and MCCB Smart use the MCCB home-page read; all
                        // other types use the general one.
                        if (deviceDto.DeviceType == "MCCB LSIG"
                                 || deviceDto.DeviceType == "MCCB LSnI"
                                 || deviceDto.DeviceType == "MCCB LSI"
                                 || deviceDto.DeviceType == "MCCB LSI Neutral"
                                 || deviceDto.DeviceType == "MCCB LSI Plus"
                                 || deviceDto.DeviceType == "MCCB LSI Plus AB"
                                 || ProductService.IsProductMCCBSmart())
                        {
                            _deviceHandler.ReadAllDataForHomePageForMccb();
                        }
                        else
                        {
                            _deviceHandler.ReadAllDataForHomePage();
                        }

                        // An unread product returns before the backing field is set, so the state
                        // stays disconnected and the next poll that reports true runs all these
                        // reads again.
                        if (string.IsNullOrEmpty(deviceDto.DeviceType) && deviceDto.Poles == Common.DTOs.Enums.DevicePolesNoEnum.NotInitialized && string.IsNullOrEmpty(deviceDto.Rating))
                        {
                            return;
                        }

                        if (DeviceList != null)
                        {
                            foreach (var d in DeviceList)
                            {
                                // Linking is by serial number, so at most the devices sharing the
                                // connected serial are marked; all others are cleared.
                                d.IsDeviceLinked = d.Device.SerialNumber == deviceDto.SerialNumber;
                            }
                        }
                    }
                    else
                    {
                        if (DeviceList != null)
                        {
                            foreach (var d in DeviceList)
                            {
                                d.IsDeviceLinked = false;
                            }
                        }
                    }

                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                    // While a verification popup is open, the flow restarts as the link changes:
                    // connecting resumes at the second step, disconnecting goes back to the first.
                    // The report popup is left alone.
                    if (_mainWindowViewModel.PopUpVisibility && _mainWindowViewModel.CurrentPopUp.GetType() != typeof(GenerateReportViewModel))
                    {
                        if (_isDeviceConnected)
                        {
                            DoSecondSecurityCheck();
                        }
                        else
                        {
                            PassesFirstSecurityCheck();
                        }
                    }
                }
            }
        }

        public bool IsGenerateReportViewActive
        {
            get => _isGenerateReportViewActive;
            private set
            {
                _isGenerateReportViewActive = value;
                OnPropertyChanged(nameof(IsGenerateReportViewActive));
            }
        }

        public string LevelNames => ConstantsProperties.SelectedEnclosureLevelNames;
        public override string Name => "CommissioningEnclosureViewModel";
        public string Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                if (ConstantsProperties.SelectedBrarorenCadProject != null)
                {
                    ConstantsProperties.SelectedBrarorenCadProject.Notes = _notes;
                }
                OnPropertyChanged(nameof(Notes));
            }
        }
        public ObservableCollection<DeviceReportItem> ReportItems
        {
            get => _reportItems;
            set
            {
                _reportItems = value;
                OnPropertyChanged(nameof(ReportItems));
            }
        }
        public ProductInformationItem SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }
        public override string Title => nameof(CommissioningEnclosureViewModel);


        /// <summary>
        /// Disposes only the worker; the timer is stopped in OnExit.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }

        private void ShowGenerateReportView(object obj)
        {
            // The field is set before the flags are reset, so each reset that raises
            // PropertyChanged updates this popup's generate button.
            _generateReportViewModel = (GenerateReportViewModel)_mainWindowViewModel.ChangePopUp(new GenerateReportViewModel(GenerateReportViewClosedEvent, GenerateReportForSelectedDevices), true, true);

            // Every device starts unselected each time the report popup opens.
            ReportItems.ToList().ForEach(r => r.IsIncludedInReport = false);

            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
                IsGenerateReportViewActive = true;
            }
        }

        private void GenerateReportViewClosedEvent()
        {
            IsGenerateReportViewActive = false;
            _generateReportViewModel = null;

            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        /// <summary>
        /// Closes the device selection popup and opens the information popup, handing it
        /// GeneratePdfReport as the action to run once the details are entered.
        /// </summary>
        private void GenerateReportForSelectedDevices()
        {
            GenerateReportViewClosedEvent();
            _mainWindowViewModel.ChangePopUpVisibility();
            var informationPopup = (InformationsForReportPopupViewModel)_mainWindowViewModel.ChangePopUp(new InformationsForReportPopupViewModel(_dataService), true, true);
            informationPopup.Awake();
            informationPopup.SetGenerateReportAction(GeneratePdfReport);

            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        private void GeneratePdfReport()
        {
            // The selection is copied to a list before the popups change, so the report gets the
            // devices ticked at this moment.
            var devices = ReportItems
                .Where(d => d.IsIncludedInReport)
                .Select(d => d.DeviceEnclosureItem.Device);

            var selectedDevices = devices.ToList();

            GenerateReportViewClosedEvent();
            // The animation popup stays visible until GenerateReportAsync finishes and hides it.
            _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);

            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }

            GenerateReportAsync(selectedDevices);
        }

        private async Task GenerateReportAsync(IEnumerable<ProductInformationItem> devicesToBeIncludedInReport)
        {
            // The PDF is built on a thread-pool thread; the code after the await resumes on the
            // calling context, which is the UI thread when called from a command.
            await Task.Run(() =>
            {
                _generatePdfReport.GenerateReport(devicesToBeIncludedInReport.ToList());
            });

            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        private void CronJob(object sender, EventArgs e)
        {
            // A read slower than the two-second interval makes the next tick skip instead of
            // starting a second read.
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            // A null result means the state could not be read, so the last known state is kept.
            // This handler runs on a BackgroundWorker thread, so the IsDeviceConnected setter and
            // everything it calls are dispatched to the UI thread.
            bool? connected = _deviceHandler.IsConnected();
            if (connected != null)
            {
                Application.Current.Dispatcher.Invoke(() => IsDeviceConnected = (bool)connected);
            }
        }
        /// <summary>
        /// Invoked with the clicked list item; a null parameter does nothing.
        /// </summary>
        private void DeviceClickedEventListClick(object obj)
        {
            if (obj == null)
            {
                return;
            }

            var deviceEnclosure = (DeviceEnclosureItem)obj;
            // Stored globally before the checks, because IsPlugNeeded in each step reads the
            // product type of this selection.
            ConstantsProperties.DeviceSelected = deviceEnclosure.Device;
            DoFirstSecurityCheck();
        }

        /// <summary>
        /// Opens the first step popup for a device that was disconnected while another step was
        /// showing.
        /// </summary>
        private bool PassesFirstSecurityCheck()
        {
            var firstStep = (FirstStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new FirstStepCommissioningVerificationViewModel(NavigateEvent), true, true);
            firstStep.SetIsCommissioningWithoutConnectionLinkVisible(true);
            return firstStep.SecurityCheckPassed();
        }

        private void DoFirstSecurityCheck()
        {
            var firstStep = (FirstStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new FirstStepCommissioningVerificationViewModel(NavigateEvent), true, true);
            firstStep.SetIsCommissioningWithoutConnectionLinkVisible(true);
            // A device that needs no plug skips past this check, and the second step's check,
            // whatever their results.
            if (firstStep.SecurityCheckPassed() || !ProductService.IsPlugNeeded(ConstantsProperties.DeviceSelected?.ProductType))
            {
                DoSecondSecurityCheck();
            }
            else
            {
                // On failure the step's popup is only made visible and the chain stops there until
                // the user or a connection change moves it on.
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        private void DoSecondSecurityCheck()
        {
            var secondStep = (SecondStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new SecondStepCommissioningVerificationViewModel(), true, true);
            if (secondStep.SecurityCheckPassed() || !ProductService.IsPlugNeeded(ConstantsProperties.DeviceSelected?.ProductType))
            {
                DoThirdSecurityCheck();
            }
            else
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        private void DoThirdSecurityCheck()
        {
            // Unlike the other steps, the last argument is false, and the popup can also continue
            // the chain later through its close event.
            var thirdStep = (ThirdStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ThirdStepCommissioningVerificationViewModel(SetShouldContinueAfterThirdStepVerification), true, false);
            // ChangePopUp hands back the popup kept from the first device picked, so the handler
            // is taken off before it is added: one close runs the fourth step once.
            thirdStep.CloseRequest -= ThirdStepCommissioningVerificationOnCloseRequest;
            thirdStep.CloseRequest += ThirdStepCommissioningVerificationOnCloseRequest;

            // A check that fails now can still lead to the fourth step when the popup closes with
            // the continue flag set.
            if (thirdStep.SecurityCheckPassed())
            {
                DoFourthSecurityCheck();
            }
            else
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        private void DoFourthSecurityCheck()
        {
            var forthStep = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
            // The warning text differs between commissioning and testing mode.
            var warning = ConstantsProperties.IsCommissioningSelected ? Application.Current.FindResource("ReadyToProtectWarning") : Application.Current.FindResource("ReadyToProtectWarningTesting");
            forthStep.SetWarningText(warning.ToString());
            // When the development workaround is enabled, this popup's check result is not
            // consulted and the chain goes on.
            if (_developerHelper.DevelopmentWorkaroundEnabled || forthStep.SecurityCheckPassed())
            {
                DoFifthSecurityCheck();
            }
            else
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        private void DoFifthSecurityCheck()
        {
            var fifthStep = (FifthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new FifthStepCommissioningVerificationViewModel(), true, true);
            if (_developerHelper.DevelopmentWorkaroundEnabled || fifthStep.SecurityCheckPassed())
            {
                DoSixSecurityCheck();
            }
            else
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        /// <summary>
        /// Reuses the fourth step popup type with a different warning and its
        /// ThirdSecurityCheckPassed check.
        /// </summary>
        private void DoSixSecurityCheck()
        {
            var sixStep = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
            var warning = Application.Current.FindResource("LtdDifferentError");
            sixStep.SetWarningText(warning.ToString());
            if (sixStep.ThirdSecurityCheckPassed())
            {
                DoSevenSecurityCheck();
            }
            else
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        /// <summary>
        /// Reuses the fourth step popup type once more, with FourthSecurityCheckPassed as the last
        /// check before navigation.
        /// </summary>
        private void DoSevenSecurityCheck()
        {
            var sevenStep = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel(), true, true);
            var warning = Application.Current.FindResource("ProfileBSelected");
            sevenStep.SetWarningText(warning.ToString());
            if (sevenStep.FourthSecurityCheckPassed())
            {
                // MCCB electronics and MCCB Smart devices get one more warning popup, which
                // navigates through its callback; other devices navigate at once.
                if (ProductService.IsProductMCCBElectronics() || ProductService.IsProductMCCBSmart())
                {
                    _mainWindowViewModel.ChangePopUp(new CommissioningWarningViewModel(NavigateToCommissioningDeviceSettingsPage), true, true);
                    if (!_mainWindowViewModel.PopUpVisibility)
                    {
                        _mainWindowViewModel.ChangePopUpVisibility();
                    }
                }
                else
                {
                    NavigateToCommissioningDeviceSettingsPage();
                }
            }
            else
            {
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
            }
        }

        private void NavigateToCommissioningDeviceSettingsPage()
        {
            if (_mainWindowViewModel.PopUpVisibility)
                _mainWindowViewModel.ChangePopUpVisibility();
            // Stops polling before leaving, so the timer does not keep driving this view model's
            // setter and popups after navigation.
            OnExit();
            // Devices that need a plug go to the connected settings page; the rest go to the page
            // for commissioning without a connection.
            if (ProductService.IsPlugNeeded(ConstantsProperties.DeviceSelected?.ProductType))
            {
                NavigateEvent.Invoke("CommissioningDeviceSettingsPage");
            }
            else
            {
                NavigateEvent.Invoke("CommissioningNoConnectionDeviceSettingsPage");
            }
        }

        private void ThirdStepCommissioningVerificationOnCloseRequest(object sender, EventArgs e)
        {
            // Closing without the flag set leaves the chain stopped at the third step.
            if (_shouldContinueAfterThirdStepVerification)
            {
                DoFourthSecurityCheck();
            }
        }

        private void OnNavigateBack(object obj)
        {
            // Listeners are told before polling stops and the page changes.
            OnEnclosureNavigateBack.Invoke(obj, EventArgs.Empty);
            OnExit();
            NavigateEvent.Invoke("CommissioningProjectLocationPage");
        }

        private void SetShouldContinueAfterThirdStepVerification(bool shouldContinue)
        {
            _shouldContinueAfterThirdStepVerification = shouldContinue;
        }

        public override void Initialize()
        {
            // Keeps only products whose location matches the selected enclosure, wrapping each in
            // a new list item with no link yet.
            DeviceList = ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.
                Where(x => x.IdentifierLocationOfProduct == ConstantsProperties.SelectedEnclosureIdentifier).
                Select(d => new DeviceEnclosureItem
                {
                    Device = d
                }).
                ToList();
            // Reflects the state before this call; a connection found later is linked by the
            // IsDeviceConnected setter on a poll.
            if (IsDeviceConnected)
            {
                _deviceHandler.ReadSerialNumber();
                _deviceHandler.ReadProductCodeId();
                foreach (var device in DeviceList)
                {
                    device.IsDeviceLinked = (device.Device.SerialNumber == ConstantsProperties.GetProduct().SerialNumber);
                }
            }
            // One report item is built per listed device, in the same order, and each Add raises
            // CollectionChanged so its handler is attached.
            ReportItems.Clear();
            DeviceList.Select(d => new DeviceReportItem
            {
                DeviceEnclosureItem = d
            }).ToList().ForEach(d => ReportItems.Add(d));

            // Counts devices whose status is Yes or YesSameSettings over all devices: for example
            // 2 such devices among 5 listed gives "2/5".
            CommissionedNumber = $"{DeviceList.Count(x => x.Device.CommissionedStatus.Status == Common.DTOs.Enums.CommissioningStatusEnum.Yes || x.Device.CommissionedStatus.Status == Common.DTOs.Enums.CommissioningStatusEnum.YesSameSettings)}/{DeviceList.Count ()}";
            // Going through the setter also writes the same value back to the project, keeping the
            // two in step.
            Notes = ConstantsProperties.SelectedBrarorenCadProject.Notes;

            // MCCB Smart devices use their own settings read; all others use the energy settings
            // read.
            if (ProductService.IsProductMCCBSmart())
            {
                _deviceHandler.ReadDeviceSettingsValuesForMccbSmart();
            }
            else
            {
                _deviceHandler.ReadDeviceSettingsValuesForEnergy();
            }
        }

        /// <summary>
        /// Keeps exactly the items held in ReportItems subscribed, so ticking or unticking any of
        /// them updates the report button.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    ((INotifyPropertyChanged)newItem).PropertyChanged += IsIncludedInReportPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((INotifyPropertyChanged)oldItem).PropertyChanged -= IsIncludedInReportPropertyChanged;
                }
            }
        }

        private void IsIncludedInReportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Outside the report popup the changes are ignored; inside it, the button is enabled
            // while at least one device is ticked.
            if (_generateReportViewModel != null)
            {
                _generateReportViewModel.IsGenerateReportButtonEnabled = ReportItems.Any(i => i.IsIncludedInReport);
            }
        }
        public override void Awake()
        {
            // Read once here, so the list and any popup reflect the state at once instead of after
            // the first two-second tick.
            var connected = _deviceHandler.IsConnected();
            IsDeviceConnected = connected;
            _dispatcherTimer.Start();
            ConstantsProperties.IsIsConnectedRunning = true;
        }
        /// <summary>
        /// Pairs with Awake; the flag is cleared here and set again on the next Awake.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsIsConnectedRunning = false;
        }
    }
}
