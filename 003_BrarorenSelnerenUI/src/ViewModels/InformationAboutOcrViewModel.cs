/*
 * Shows identification data for the connected trip unit and keeps watching the connection while
 * the page is open. Awake resolves services from the static service provider and asks the device
 * handler to read identification data, using the read method that matches the product's device
 * type. It then copies the product description from ConstantsProperties.GetProduct into bindable
 * properties, formatting the capacities, the version and the production date. It also sets
 * visibility flags and row heights for each device family and starts a one-second DispatcherTimer.
 * Each tick runs ReloadData on a BackgroundWorker; when the connection state has changed,
 * ReloadData shows a disconnect popup, returns to the device preview and stops the timer.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Page view model whose values are filled by Awake, not by the constructor, so its properties
    /// stay null or zero until Awake or Initialize runs.
    /// </summary>
    public class InformationAboutOcrViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Production years arrive as a number added to this base, so a stored year of "23" becomes
        /// 2023.
        /// </summary>
        private const int BaseProductionYear = 2000;
        private string _deviceInfo;
        private string _serialNumber;
        private string _macroVersion;
        private string _minorVersion;
        private string _majorVersion;
        private int _productionYear;
        private int _productionDay;
        private string _breakingCapacity;
        private string _ratedShortTimeWithstandCurrent;
        private string _version;
        private string _tripUnitType;
        private string _productionDate;
        private string _identificationFieldSerialNumber;
        private string _productCodeId;
        private string _customField1;
        private string _customField2;
        private string _bodySensorValue;
        private ICommand _navigateBack;
        private ICommand _editConfigIdCommand;
        private ICommand _editCustomField1Command;
        private ICommand _editCustomField2Command;
        private MainWindowViewModel _mainWindowViewModel;
        private IDeviceHandler _deviceHandler;
        private bool _isDeviceConnected;
        private bool _isBodySensorVisible;
        /// <summary>
        /// Runs ReloadData off the UI thread; Awake attaches the handler and CronJob starts each
        /// run.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Created by InitDispatcher inside Awake, so calling OnExit before Awake would hit a null
        /// reference on Stop.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        private bool _isNotMccbDeviceVisible;
        private bool _customFieldVisibility;

        /// <summary>
        /// Row heights are kept as strings: Awake sets "48" and "70" for rows that are shown and
        /// "0" for rows it hides.
        /// </summary>
        private string _heightHidingRow;
        private string _heightHidingBigRow;
        private string _heightHidingRowBodySensor;
        private string _heightHidingBigRowBodySensor;
        private string _bundleSelection;
        /// <summary>
        /// Text keys passed to the text provider; AppBundleId values "0" to "4" select BundleId0 to
        /// BundleId4, and any other value selects BundleIdNotCompatible.
        /// </summary>
        public const string BundleId0 = "BundleIdStandard";
        public const string BundleId1 = "BundleIdMeterPlus";
        public const string BundleId2 = "BundleIdHarmonics";
        public const string BundleId3 = "BundleIdAdvanced";
        public const string BundleId4 = "BundleIdUltimate";
        public const string BundleIdNotCompatible = "BundleIdNotCompatible";
        private ITextProvider _textProvider;
        private bool _isOcrEnergyDeviceConnected;


        /// <summary>
        /// Only wires the commands; device data is loaded later by Awake.
        /// </summary>
        public InformationAboutOcrViewModel()
        {
            EditConfigIdCommand = new RelayCommand(x => { EditConfigIdClick(); }, null);
            EditCustomField1Command = new RelayCommand(x => { EditCustomField1Click(); }, null);
            EditCustomField2Command = new RelayCommand(x => { EditCustomField2Click(); }, null);
            NavigateBack = new RelayCommand(x => { NavigateBackClick(); }, null);
        }


        /// <summary>
        /// Raises PropertyChanged only on a real change, unlike the other setters in this class,
        /// which raise it on every assignment.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged("IsDeviceConnected");
                }
            }
        }
        public bool IsBodySensorVisible
        {
            get { return _isBodySensorVisible; }
            set
            {
                _isBodySensorVisible = value;
                OnPropertyChanged("IsBodySensorVisible");
            }
        }
        public bool CustomFieldVisibility
        {
            get { return _customFieldVisibility; }
            set
            {
                _customFieldVisibility = value;
                OnPropertyChanged("CustomFieldVisibility");
            }
        }
        public string DeviceInfo
        {
            get => _deviceInfo;
            set { _deviceInfo = value; OnPropertyChanged("DeviceInfo"); }
        }
        public string SerialNumber
        {
            get => _serialNumber;
            set { _serialNumber = value; OnPropertyChanged("SerialNumber"); }
        }
        public string MacroVersion
        {
            get => _macroVersion;
            set { _macroVersion = value; OnPropertyChanged("MacroVersion"); }
        }
        public string MinorVersion
        {
            get => _minorVersion;
            set { _minorVersion = value; OnPropertyChanged("MinorVersion"); }
        }
        public string MajorVersion
        {
            get => _majorVersion;
            set { _majorVersion = value; OnPropertyChanged("MajorVersion"); }
        }

        public string Version
        {
            get => _version;
            set { _version = value; OnPropertyChanged("Version"); }
        }

        public string TripUnitType
        {
            get => _tripUnitType;
            set { _tripUnitType = value; OnPropertyChanged("TripUnitType"); }
        }

        public int ProductionYear
        {
            get => _productionYear;
            set { _productionYear = value; OnPropertyChanged("ProductionYear"); }
        }
        public int ProductionDay
        {
            get => _productionDay;
            set
            {
                _productionDay = value; OnPropertyChanged("ProductionDay");
            }
        }
        public string ProductionDate
        {
            get => _productionDate;
            set { _productionDate = value; OnPropertyChanged("ProductionDate"); }
        }

        public string BreakingCapacity
        {
            get => _breakingCapacity;
            set { _breakingCapacity = value; OnPropertyChanged("BreakingCapacity"); }
        }
        public string RatedShortTimeWithstandCurrent
        {
            get => _ratedShortTimeWithstandCurrent;
            set { _ratedShortTimeWithstandCurrent = value; OnPropertyChanged("RatedShortTimeWithstandCurrent"); }
        }
        public string IdentificationFieldSerialNumber
        {
            get => _identificationFieldSerialNumber;
            set { _identificationFieldSerialNumber = value; OnPropertyChanged("IdentificationFieldSerialNumber"); }
        }
        public string ProductCodeId
        {
            get => _productCodeId;
            set { _productCodeId = value; OnPropertyChanged("ProductCodeId"); }
        }
        public string CustomField1
        {
            get => _customField1;
            set { _customField1 = value; OnPropertyChanged("CustomField1"); }
        }
        public string CustomField2
        {
            get => _customField2;
            set { _customField2 = value; OnPropertyChanged("CustomField2"); }
        }
        public string BodySensorValue
        {
            get => _bodySensorValue;
            set { _bodySensorValue = value; OnPropertyChanged("BodySensorValue"); }
        }
        public string BundleSelection
        {
            get => _bundleSelection;
            set { _bundleSelection = value; OnPropertyChanged("BundleSelection"); }
        }

        public string BrarorenHomePage => "https://www.manufacturer.example/";

        public ICommand NavigateBack
        {
            get => _navigateBack;
            set { _navigateBack = value; OnPropertyChanged("NavigateBack"); }
        }

        public ICommand EditCustomField1Command
        {
            get => _editCustomField1Command;
            set { _editCustomField1Command = value; OnPropertyChanged("EditCustomField1Command"); }
        }
        public ICommand EditConfigIdCommand
        {
            get => _editConfigIdCommand;
            set { _editConfigIdCommand = value; OnPropertyChanged("EditConfigIdCommand"); }
        }
        public ICommand EditCustomField2Command
        {
            get => _editCustomField2Command;
            set { _editCustomField2Command = value; OnPropertyChanged("EditCustomField2Command"); }
        }
        public bool IsNotMccbDeviceVisible
        {
            get => _isNotMccbDeviceVisible;
            set { _isNotMccbDeviceVisible = value; OnPropertyChanged("IsNotMccbDeviceVisible"); }
        }
        public bool IsOcrEnergyDeviceConnected
        {
            get => _isOcrEnergyDeviceConnected;
            set { _isOcrEnergyDeviceConnected = value; OnPropertyChanged("IsOcrEnergyDeviceConnected"); }
        }
        public string HeightHidingRow
        {
            get => _heightHidingRow;
            set { _heightHidingRow = value; OnPropertyChanged("HeightHidingRow"); }
        }
        public string HeightHidingBigRow
        {
            get => _heightHidingBigRow;
            set { _heightHidingBigRow = value; OnPropertyChanged("HeightHidingBigRow"); }
        }
        public string HeightHidingRowBodySensor
        {
            get => _heightHidingRowBodySensor;
            set { _heightHidingRowBodySensor = value; OnPropertyChanged("HeightHidingRowBodySensor"); }
        }
        public string HeightHidingBigRowBodySensor
        {
            get => _heightHidingBigRowBodySensor;
            set { _heightHidingBigRowBodySensor = value; OnPropertyChanged("HeightHidingBigRowBodySensor"); }
        }

        public override string Name
        {
            get { return nameof(InformationAboutOcrViewModel); }
        }

        public override string Title
        {
            get { return nameof(InformationAboutOcrViewModel); }
        }

        /// <summary>
        /// Resets the layout flags and heights to their defaults first, so a repeated call starts
        /// from the same state before the device-type branches override them.
        /// </summary>
        public override void Awake()
        {
            IsBodySensorVisible = false;
            HeightHidingRowBodySensor = "0";
            HeightHidingBigRowBodySensor = "0";
            IsNotMccbDeviceVisible = true;
            CustomFieldVisibility = true;
            IsOcrEnergyDeviceConnected = false;
            HeightHidingRow = "48";
            HeightHidingBigRow = "70";
            // Services come from the static provider here, so Awake needs
            // DependencyInjection.ServiceProvider to be built before it runs.
            IServiceProvider serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _textProvider = serviceProvider.GetRequiredService<ITextProvider>();
            IsDeviceConnected = _deviceHandler.IsConnected();


            // ACB Sentinel Energy types get the energy-specific read and show the body sensor rows
            // at 48/70. They also set IsOcrEnergyDeviceConnected, which later enables the bundle
            // text.
            if (ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSI" || ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSIG")
            {                
                _deviceHandler.ReadAllIdentificationInformationsForEnergy();
                IsBodySensorVisible = true;
                HeightHidingRowBodySensor = "48";
                HeightHidingBigRowBodySensor = "70";
                IsOcrEnergyDeviceConnected = true;
            }
            else if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" 
                  || ConstantsProperties.GetProduct().DeviceType == "MCCB LSnI" 
                  || ConstantsProperties.GetProduct().DeviceType == "MCCB LSI"  
                  || ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG")
            {
                _deviceHandler.ReadAllIdentificationInformationsForMccb();
                // Of the four MCCB types let through by the outer check, only MCCB LSnI fails this
                // test, so it skips the custom-field read and hides the custom fields; the other
                // three read them.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB"
                    || ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG" || ConstantsProperties.GetProduct().DeviceType == "MCCB LSI"
                    || ConstantsProperties.GetProduct().DeviceType == "MCCB LSI Neutral" || ConstantsProperties.GetProduct().DeviceType == "MCCB LSI Plus" 
                    || ConstantsProperties.GetProduct().DeviceType == "MCCB LSI Plus AB")
                {
                    _deviceHandler.ReadCustomFieldsForMccb();
                }
                else
                {
                    CustomFieldVisibility = false;  
                }
                
                // MCCB devices clear the non-MCCB flag and collapse the regular rows to height
                // "0".
                IsNotMccbDeviceVisible = false;
                HeightHidingRow = "0";
                HeightHidingBigRow = "0";
            }
            else
            {
                 // Any other device type takes the generic identification read.
                 _deviceHandler.ReadAllIdentificationInformations();
            }          
            
            var productInfo = ConstantsProperties.GetProduct();
            if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" 
                || ConstantsProperties.GetProduct().DeviceType == "MCCB LSnI" 
                || ConstantsProperties.GetProduct().DeviceType == "MCCB LSI" 
                 || ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG")
            {
                // The MCCB form lists range, device type, pole text and rating, so a rating of 250
                // ends in "In: 250 A". Other devices lead with the frame size and leave out the
                // device type. ExtendedEnumConverter turns Poles into display text using the
                // current culture.
                DeviceInfo =  $"{ConstantsProperties.GetProduct().ProductRange}, {productInfo.DeviceType}, {new ExtendedEnumConverter().Convert(ConstantsProperties.GetProduct().Poles, ConstantsProperties.GetProduct().Poles.GetType(), null, System.Globalization.CultureInfo.CurrentCulture)}, In: {ConstantsProperties.GetProduct().Rating} A";
            }
            else
            {
                DeviceInfo = $"{ConstantsProperties.GetProduct().FrameSize}, {new ExtendedEnumConverter().Convert(ConstantsProperties.GetProduct().Poles, ConstantsProperties.GetProduct().Poles.GetType(), null, System.Globalization.CultureInfo.CurrentCulture)}, In: {ConstantsProperties.GetProduct().Rating} A";
            }

            // Units are appended as text; a null value yields just " A", because string
            // concatenation treats null as empty.
            BreakingCapacity = productInfo.BreakingCapacity + " A";
            RatedShortTimeWithstandCurrent = productInfo.RatedShortTimeWithstandCurrent + " A 1s";
            IdentificationFieldSerialNumber = productInfo.IdentificationFieldSerialNumber;

            // A handler is attached on every Awake call; CronJob is what actually runs the worker.
            _worker.DoWork += ReloadData;

            InitDispatcher();

            // Both parts must be present and must not be the "N/A" or "KO" markers; any other
            // non-numeric text would make Convert.ToInt32 throw FormatException.
            if (productInfo.ProductionYear != null && productInfo.ProductionYear != "N/A" && productInfo.ProductionYear != "KO" && productInfo.ProductionDay != null && productInfo.ProductionDay != "N/A" && productInfo.ProductionDay != "KO")
            {
                ProductionDay = Convert.ToInt32(productInfo.ProductionDay);
                ProductionYear = BaseProductionYear + Convert.ToInt32(productInfo.ProductionYear);

                // Adds the day count to 1 January of the computed year: year "23" and day "45"
                // give 2023-01-01 plus 45 days, which is 15 February 2023, shown in the current
                // culture's long date format.
                DateTime now = new DateTime(ProductionYear, 1, 1);
                now = now.AddDays(ProductionDay);
                ProductionDate = now.ToLongDateString();
            }
            else
            {
                ProductionDate = "N/A";
            }

            // Only the ACB Sentinel Energy branch sets this flag, so for other devices
            // BundleSelection keeps its previous value.
            if (IsOcrEnergyDeviceConnected)
            {
                string bundleValue;
                switch(ConstantsProperties.GetProduct().AppBundleId)
                {
                    case "0": 
                        bundleValue = _textProvider.GetText(BundleId0);
                        break;
                    case "1": 
                        bundleValue = _textProvider.GetText(BundleId1); 
                        break;
                    case "2": 
                        bundleValue = _textProvider.GetText(BundleId2); 
                        break;
                    case "3": 
                        bundleValue = _textProvider.GetText(BundleId3); 
                        break;
                    case "4": 
                        bundleValue = _textProvider.GetText(BundleId4); 
                        break;
                    default: 
                        bundleValue = _textProvider.GetText(BundleIdNotCompatible); 
                        break;
                }
                BundleSelection = bundleValue;
            }
            TripUnitType = productInfo.DeviceType;
            SerialNumber = ConstantsProperties.GetProduct().SerialNumber;
            MinorVersion = productInfo.MinorVersion;
            MacroVersion = productInfo.MacroVersion;
            MajorVersion = productInfo.MajorVersion;
            // Builds, for example, "v1.2.3" from major 1, minor 2 and macro 3; the char '.' is
            // concatenated as text because the left operand is already a string.
            Version = "v" + MajorVersion + '.' + MinorVersion + '.' + MacroVersion;
            ProductCodeId = productInfo.ProductCodeId;
            BodySensorValue = productInfo.BodySensor;
            CustomField1 = productInfo.CustomField1;
            // CustomField2 displays the product's LastCommissioning value.
            CustomField2 = productInfo.LastCommissioning;

            // Polling starts only after every displayed field has been filled.
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Initialize performs the same full load as Awake.
        /// </summary>
        public override void Initialize()
        {
            Awake();
        }

        /// <summary>
        /// Stops polling when the page is left; the worker and its handler remain until Dispose.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer.Stop();
        }

        public void NavigateBackClick()
        {
            _mainWindowViewModel.DevicePreviewClick();
        }

        /// <summary>
        /// ChangePopUp's return value is cast back, so it must be an EditConfigIdViewModel or the
        /// cast throws InvalidCastException. The popup then gets its option, is set again and is
        /// made visible; the two custom-field handlers follow the same steps with their own option
        /// names.
        /// </summary>
        public void EditConfigIdClick()
        {
            EditConfigIdViewModel popup = (EditConfigIdViewModel)_mainWindowViewModel.ChangePopUp(new EditConfigIdViewModel());
            popup.SetOption("ConfigID");
            _mainWindowViewModel.ChangePopUp(popup);
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        public void EditCustomField1Click()
        {
            EditConfigIdViewModel popup = (EditConfigIdViewModel)_mainWindowViewModel.ChangePopUp(new EditConfigIdViewModel());
            popup.SetOption("CustomField1");
            _mainWindowViewModel.ChangePopUp(popup);
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        public void EditCustomField2Click()
        {
            EditConfigIdViewModel popup = (EditConfigIdViewModel)_mainWindowViewModel.ChangePopUp(new EditConfigIdViewModel());
            popup.SetOption("CustomField2");
            _mainWindowViewModel.ChangePopUp(popup);
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Runs on a worker thread. If the state differs from the last recorded one, the device has
        /// connected or disconnected since the previous tick, so the disconnect popup is shown, the
        /// view returns to the device preview and polling stops.
        /// </summary>
        private void ReloadData(object sender, DoWorkEventArgs e)
        {
            bool? isDeviceConnected = _deviceHandler.IsConnected();
            if (isDeviceConnected.HasValue)
            {
                if (isDeviceConnected.Value != IsDeviceConnected)
                {
                    _mainWindowViewModel.ChangePopUp(new DisconnectPopupViewModel());
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                    _mainWindowViewModel.DevicePreviewClick();
                    _dispatcherTimer.Stop();
                }
                // Stored after the comparison so that the next tick compares against this value.
                IsDeviceConnected = isDeviceConnected.Value;
            }
        }
        /// <summary>
        /// The timer gets a one-second interval here, but it is started only at the end of Awake.
        /// </summary>
        private void InitDispatcher()
        {
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += CronJob;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        /// <summary>
        /// Ticks that arrive while ReloadData is still running are dropped rather than queued,
        /// because RunWorkerAsync on a busy worker throws InvalidOperationException.
        /// </summary>
        private void CronJob(object sender, EventArgs e)
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Releases only the worker; the timer is stopped by OnExit or ReloadData.
        /// </summary>
        public void Dispose()
        {
            _worker.Dispose();
        }
    }
}
