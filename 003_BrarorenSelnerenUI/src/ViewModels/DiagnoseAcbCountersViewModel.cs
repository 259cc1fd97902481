/*
 * Gathers a device's trip, alarm, DO and maintenance counters into bindable properties and
 * refreshes them on a background worker. Awake and RefreshPageCommand both start the same
 * BackgroundWorker. Its ReadData handler calls the device handler's read methods and then
 * LoadData. LoadData copies values from ConstantsProperties.GetProduct() into properties and works
 * out the section totals and maintenance texts. ReadDataCompleted runs after each pass to clear
 * IsLoading and show any exception message. OnExit sets a volatile flag that makes a pass skip the
 * device reads if it has not reached them yet, and Awake clears that flag again.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Converters;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DiagnoseAcbCountersViewModel : DiagnoseBaseViewModel, IDisposable
    {
        /// <summary>
        /// Written by Awake and OnExit and read on the worker thread in LoadCounterData, hence
        /// volatile; true makes a pass skip every device read.
        /// </summary>
        private volatile bool _isCancelRequested;
        private string _ocrTime;
        private int _ltdTripCounter;
        private int _stdTripCounter;
        private int _instTripCounter;
        private int _testTripCounter;
        private int _gndTripCounter;
        private int _axAbsoluteCounter;
        private int _axResettableCounter;
        private int _preTripAlarmCounter;
        private int _preTripAlarm2Counter;
        private int _customAlarm1Counter;
        private int _customAlarm2Counter;
        private int _customAlarm3Counter;
        private int _customAlarm4Counter;
        private int _customAlarm5Counter;
        private int _customAlarm6Counter;
        private int _customAlarm7Counter;
        private int _customAlarm8Counter;
        private int _customAlarm9Counter;
        private int _customAlarm10Counter;
        private int _customAlarm11Counter;
        private int _customAlarm12Counter;
        /// <summary>
        /// Trip total over the eight base trip counters, plus eight more for the two Sentinel
        /// Energy device types; LoadData recomputes it on each pass.
        /// </summary>
        private int _sumCountersTripSection;
        private int _sumCountersAlarmSection;
        /// <summary>
        /// Section visibility flags; LoadData resets all three to false on each pass and turns them
        /// on only for the Sentinel Energy device types.
        /// </summary>
        private bool _isOnOffSectionVisibile;
        private bool _isTripSectionVisible;
        private bool _isAlarmSectionVisible;

        private readonly IDeviceHandler _deviceHandler;

        private bool _isDeviceConnected;
        private bool _isLoading;
        /// <summary>
        /// One worker serves both Awake and the refresh command, so at most one read runs at a
        /// time; cancellation support lets OnExit call CancelAsync.
        /// </summary>
        private readonly BackgroundWorker _readData = new BackgroundWorker { WorkerSupportsCancellation =true};
        private ICommand _refreshPageCommand;
        private int _ioTripCounter;
        private int _mcrTripCounter;
        private int _autotestTripCounter;
        /// <summary>
        /// These extended trip counters are filled only for the two Sentinel Energy device types;
        /// for other devices they keep the last value set, initially 0.
        /// </summary>
        private int oVtripCounter;
        private int oFtripCounter;
        private int iNBAtripCounter;
        private int uVtripCounter;
        private int uFtripCounter;
        private int uNBAtripCounter;
        private int rPtripCounter;
        private int oHtripCounter;
        private int totalTripCounter;
        private int _sumOacCountersSection;
        private int dO1Counter;
        private int dO5Counter;
        private int dO4Counter;
        private int dO3Counter;
        private int dO2Counter;
        /// <summary>
        /// SinceLastMaintenance and MaintenanceOperatingTimeCountdown stay null until their source
        /// strings parse; LoadData sets the other two maintenance texts on every pass.
        /// </summary>
        private string _sinceLastMaintenance;
        private string _toNextMaintenance;
        private string _maintenanceOperatingTimeCountdown;
        private string _lastMaintenace;

        /// <summary>
        /// Hours of operation as text, e.g. "2.77" for 10000 seconds; every setter in this class
        /// except IsDeviceConnected raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public string OCRTime
        {
            get { return _ocrTime; }
            set
            {
                _ocrTime = value;
                this.OnPropertyChanged(nameof(OCRTime));
            }
        }

        public int LtdTripCounter
        {
            get { return _ltdTripCounter; }
            set
            {
                _ltdTripCounter = value;
                this.OnPropertyChanged(nameof(LtdTripCounter));
            }
        }

        public int StdTripCounter
        {
            get { return _stdTripCounter; }
            set
            {
                _stdTripCounter = value;
                this.OnPropertyChanged(nameof(StdTripCounter));
            }
        }

        public int InstTripCounter
        {
            get { return _instTripCounter; }
            set
            {
                _instTripCounter = value;
                this.OnPropertyChanged(nameof(InstTripCounter));
            }
        }

        public int TestTripCounter
        {
            get { return _testTripCounter; }
            set
            {
                _testTripCounter = value;
                this.OnPropertyChanged(nameof(TestTripCounter));
            }
        }

        public int GndTripCounter
        {
            get { return _gndTripCounter; }
            set
            {
                _gndTripCounter = value;
                this.OnPropertyChanged(nameof(GndTripCounter));
            }
        }

        public int McrTripCounter
        {
            get { return _mcrTripCounter; }
            set
            {
                _mcrTripCounter = value;
                this.OnPropertyChanged(nameof(McrTripCounter));
            }
        }

        public int IoTripCounter
        {
            get { return _ioTripCounter; }
            set
            {
                _ioTripCounter = value;
                this.OnPropertyChanged(nameof(IoTripCounter));
            }
        }

        public int AutotestTripCounter
        {
            get { return _autotestTripCounter; }
            set
            {
                _autotestTripCounter = value;
                this.OnPropertyChanged(nameof(AutotestTripCounter));
            }
        }

        public int AxAbsoluteCounter
        {
            get { return _axAbsoluteCounter; }
            set
            {
                _axAbsoluteCounter = value;
                this.OnPropertyChanged(nameof(AxAbsoluteCounter));
            }
        }

        public int AxResettableCounter
        {
            get { return _axResettableCounter; }
            set
            {
                _axResettableCounter = value;
                this.OnPropertyChanged(nameof(AxResettableCounter));
            }
        }

        public int PreTripAlarmCounter
        {
            get { return _preTripAlarmCounter; }
            set
            {
                _preTripAlarmCounter = value;
                this.OnPropertyChanged(nameof(PreTripAlarmCounter));
            }
        }

        public int PreTripAlarm2Counter
        {
            get { return _preTripAlarm2Counter; }
            set
            {
                _preTripAlarm2Counter = value;
                this.OnPropertyChanged(nameof(PreTripAlarm2Counter));
            }
        }

        public int CustomAlarm1Counter
        {
            get { return _customAlarm1Counter; }
            set
            {
                _customAlarm1Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm1Counter));
            }
        }

        public int CustomAlarm2Counter
        {
            get { return _customAlarm2Counter; }
            set
            {
                _customAlarm2Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm2Counter));
            }
        }

        public int CustomAlarm3Counter
        {
            get { return _customAlarm3Counter; }
            set
            {
                _customAlarm3Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm3Counter));
            }
        }

        public int CustomAlarm4Counter
        {
            get { return _customAlarm4Counter; }
            set
            {
                _customAlarm4Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm4Counter));
            }
        }

        public int CustomAlarm5Counter
        {
            get { return _customAlarm5Counter; }
            set
            {
                _customAlarm5Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm5Counter));
            }
        }

        public int CustomAlarm6Counter
        {
            get { return _customAlarm6Counter; }
            set
            {
                _customAlarm6Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm6Counter));
            }
        }

        public int CustomAlarm7Counter
        {
            get { return _customAlarm7Counter; }
            set
            {
                _customAlarm7Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm7Counter));
            }
        }

        public int CustomAlarm8Counter
        {
            get { return _customAlarm8Counter; }
            set
            {
                _customAlarm8Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm8Counter));
            }
        }

        public int CustomAlarm9Counter
        {
            get { return _customAlarm9Counter; }
            set
            {
                _customAlarm9Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm9Counter));
            }
        }

        public int CustomAlarm10Counter
        {
            get { return _customAlarm10Counter; }
            set
            {
                _customAlarm10Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm10Counter));
            }
        }

        public int CustomAlarm11Counter
        {
            get { return _customAlarm11Counter; }
            set
            {
                _customAlarm11Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm11Counter));
            }
        }

        public int CustomAlarm12Counter
        {
            get { return _customAlarm12Counter; }
            set
            {
                _customAlarm12Counter = value;
                this.OnPropertyChanged(nameof(CustomAlarm12Counter));
            }
        }

        /// <summary>
        /// Public setter, but LoadData overwrites it on each pass with the section sum.
        /// </summary>
        public int SumCountersTripSection
        {
            get { return _sumCountersTripSection; }
            set
            {
                _sumCountersTripSection = value;
                this.OnPropertyChanged(nameof(SumCountersTripSection));
            }
        }

        public int SumCountersAlarmSection
        {
            get { return _sumCountersAlarmSection; }
            set
            {
                _sumCountersAlarmSection = value;
                this.OnPropertyChanged(nameof(SumCountersAlarmSection));
            }
        }

        /// <summary>
        /// Private setter: only LoadData changes the DO counters.
        /// </summary>
        public int DO1Counter
        {
            get => dO1Counter;
            private set
            {
                dO1Counter = value;
                this.OnPropertyChanged(nameof(DO1Counter));
            }
        }

        public int DO2Counter
        {
            get => dO2Counter;
            private set
            {
                dO2Counter = value;
                this.OnPropertyChanged(nameof(DO2Counter));
            }
        }

        public int DO3Counter
        {
            get => dO3Counter;
            private set
            {
                dO3Counter = value;
                this.OnPropertyChanged(nameof(DO3Counter));
            }
        }

        public int DO4Counter
        {
            get => dO4Counter;
            private set
            {
                dO4Counter = value;
                this.OnPropertyChanged(nameof(DO4Counter));
            }
        }

        public int DO5Counter
        {
            get => dO5Counter;
            private set
            {
                dO5Counter = value;
                this.OnPropertyChanged(nameof(DO5Counter));
            }
        }

        public int SumOacCountersSection
        {
            get { return _sumOacCountersSection; }
            set
            {
                _sumOacCountersSection = value;
                this.OnPropertyChanged(nameof(SumOacCountersSection));
            }
        }

        public bool IsOnOffSectionVisible
        {
            get { return _isOnOffSectionVisibile; }
            set
            {
                _isOnOffSectionVisibile = value;
                this.OnPropertyChanged(nameof(IsOnOffSectionVisible));
            }
        }

        public bool IsTripSectionVisible
        {
            get { return _isTripSectionVisible; }
            set
            {
                _isTripSectionVisible = value;
                this.OnPropertyChanged(nameof(IsTripSectionVisible));
            }
        }

        public bool IsAlarmSectionVisible
        {
            get { return _isAlarmSectionVisible; }
            set
            {
                _isAlarmSectionVisible = value;
                this.OnPropertyChanged(nameof(IsAlarmSectionVisible));
            }
        }

        /// <summary>
        /// Computed from IsDeviceConnected and never stored; its change notification comes from
        /// that property's setter.
        /// </summary>
        public bool IsDeviceNotConnected => !IsDeviceConnected;

        public bool IsDeviceConnected
        {
            get { return _isDeviceConnected; }
            set
            {
                // Notifies only on a real change, and raises both names because
                // IsDeviceNotConnected has no setter of its own.
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    this.OnPropertyChanged(nameof(IsDeviceConnected));
                    this.OnPropertyChanged(nameof(IsDeviceNotConnected));
                }
            }
        }

        public DiagnoseAcbCountersViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;
            // The command parameter is ignored; each execution goes through RefreshPage's busy
            // check.
            this.RefreshPageCommand = new RelayCommand(o => this.RefreshPage());

            // DoWork runs ReadData on a thread-pool thread; RunWorkerCompleted runs
            // ReadDataCompleted after it, on the UI thread when the worker was started from there.
            _readData.DoWork += this.ReadData;
            _readData.RunWorkerCompleted += this.ReadDataCompleted;
        }

        public void Dispose()
        {
           _readData.Dispose();
        }

        private void RefreshPage()
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so a
            // refresh during a running pass is ignored instead.
            if (!_readData.IsBusy)
            {
                // Set before starting so the view shows loading at once; ReadData or
                // ReadDataCompleted clears it.
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        private void LoadCounterData()
        {
            // Checked once, before any device call; a pass already past this point finishes its
            // reads and LoadData even after OnExit.
            if (_isCancelRequested)
            {
                return;
            }

            // Both device reads run before LoadData, which takes its values from the product
            // object returned by ConstantsProperties.GetProduct(), not from these calls. An
            // exception from either call skips LoadData and reaches ReadDataCompleted as e.Error.
            _deviceHandler.ReadAllCountersPageForAcb();
            _deviceHandler.ReadOacCounters();
            LoadData();
        }

        public ICommand RefreshPageCommand
        {
            get { return _refreshPageCommand; }
            set
            {
                _refreshPageCommand = value;
                OnPropertyChanged(nameof(RefreshPageCommand));
            }
        }

        /// <summary>
        /// Name and Title return the same fixed text.
        /// </summary>
        public override string Name =>  "DiagnoseAcbCountersViewModel";

        public override string Title => "DiagnoseAcbCountersViewModel";

        public override void Awake()
        {
            // Clears a cancel left by an earlier OnExit so that entering the page again reads
            // data.
            _isCancelRequested = false;
            // This class sets IsDeviceConnected only here. RefreshPage reuses this value, so a
            // later refresh follows the connection state seen on entry.
            var isConnected = _deviceHandler.IsConnected();
            IsDeviceConnected = isConnected;

            // Same busy guard as RefreshPage: while a pass is still running, no new one starts and
            // the running pass supplies the data.
            if (!_readData.IsBusy)
            {
                IsLoading = true;
                _readData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the background thread. If no device is connected nothing is read;
        /// ReadDataCompleted then clears IsLoading.
        /// </summary>
        private void ReadData(object sender, DoWorkEventArgs e)
        {
            // Awake sets IsDeviceConnected before it starts the worker, so this check sees the
            // state read on entry.
            if (IsDeviceConnected)
            {
                LoadCounterData();
                // Clears loading as soon as the values are in; ReadDataCompleted sets it to false
                // again afterwards.
                IsLoading = false;
            }
        }

        private void ReadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after every pass, whether it read data, skipped the reads or threw.
            IsLoading = false;
            if (e.Error != null)
            {
                // e.Error holds any exception thrown inside ReadData, e.g. from the device handler
                // or from a conversion in LoadData. Only its message is shown, and properties set
                // before the throw keep their new values.
                MessageBox.Show(e.Error.Message);
            }
        }

        /// <summary>
        /// Empty: all loading starts in Awake.
        /// </summary>
        public override void Initialize()
        {
        }

        public bool IsLoading
        {
            get => _isLoading;

            set
            {
                _isLoading = value;
                this.OnPropertyChanged(nameof(IsLoading));
            }
        }

        public int OVtripCounter
        {
            get => oVtripCounter;
            private set
            {
                oVtripCounter = value;
                this.OnPropertyChanged(nameof(OVtripCounter));
            }
        }

        public int OFtripCounter
        {
            get => oFtripCounter;
            private set
            {
                oFtripCounter = value;
                this.OnPropertyChanged(nameof(OFtripCounter));
            }
        }

        public int INBAtripCounter
        {
            get => iNBAtripCounter;
            private set
            {
                iNBAtripCounter = value;
                this.OnPropertyChanged(nameof(INBAtripCounter));
            }
        }

        public int UVtripCounter
        {
            get => uVtripCounter;
            private set
            {
                uVtripCounter = value;
                this.OnPropertyChanged(nameof(UVtripCounter));
            }
        }

        public int UFtripCounter
        {
            get => uFtripCounter;
            private set
            {
                uFtripCounter = value;
                this.OnPropertyChanged(nameof(UFtripCounter));
            }
        }

        public int UNBAtripCounter
        {
            get => uNBAtripCounter;
            private set
            {
                uNBAtripCounter = value;
                this.OnPropertyChanged(nameof(UNBAtripCounter));
            }
        }

        public int RPtripCounter
        {
            get => rPtripCounter;
            private set
            {
                rPtripCounter = value;
                this.OnPropertyChanged(nameof(RPtripCounter));
            }
        }

        public int OHtripCounter
        {
            get => oHtripCounter;
            private set
            {
                oHtripCounter = value;
                this.OnPropertyChanged(nameof(OHtripCounter));
            }
        }

        public int TotalTripCounter
        {
            get => totalTripCounter;
            private set
            {
                totalTripCounter = value;
                this.OnPropertyChanged(nameof(TotalTripCounter));
            }
        }

        public string SinceLastMaintenance
        {
            get => _sinceLastMaintenance;
            private set
            {
                _sinceLastMaintenance = value;
                this.OnPropertyChanged(nameof(SinceLastMaintenance));
            }
        }

        public string ToNextMaintenance
        {
            get => _toNextMaintenance;
            private set
            {
                _toNextMaintenance = value;
                this.OnPropertyChanged(nameof(ToNextMaintenance));
            }
        }

        public string MaintenanceOperatingTimeCountdown
        {
            get => _maintenanceOperatingTimeCountdown;
            private set
            {
                _maintenanceOperatingTimeCountdown = value;
                this.OnPropertyChanged(nameof(MaintenanceOperatingTimeCountdown));
            }
        }

        public string LastMaintenace
        {
            get => _lastMaintenace;
            private set
            {
                _lastMaintenace = value;
                this.OnPropertyChanged(nameof(LastMaintenace));
            }
        }

        public void LoadData()
        {
            // Reads the timestamp first; everything after it takes values from the product object
            // returned by GetProduct.
            this._deviceHandler.ReadTimestamp();
            var product = ConstantsProperties.GetProduct();

            var operatingSeconds = Convert.ToDouble(product.OperationgTime);
            // Converts seconds to hours, rounds to two decimals toward zero and formats with the
            // current culture: 10000 s gives 2.777…, shown as 2.77, and 9000 s gives 2.5.
            OCRTime = (Math.Round((operatingSeconds/60/60), 2, MidpointRounding.ToZero)).ToString();

            LtdTripCounter = product.LtdTripCounter;
            StdTripCounter = product.StdTripCounter;
            InstTripCounter = product.InstTripCounter;
            TestTripCounter = product.TestTripCounter;
            GndTripCounter = product.GndTripCounter;
            McrTripCounter = product.McrTripCounter;
            IoTripCounter = product.IoTripCounter;
            AutotestTripCounter = product.AutotestTripCounter;
            // Base trip total over eight counters, e.g. 3 LTD plus 1 STD and 0 for the rest gives
            // 4; the Sentinel Energy branch adds to this value later.
            SumCountersTripSection = LtdTripCounter + StdTripCounter + InstTripCounter + TestTripCounter + GndTripCounter + McrTripCounter + IoTripCounter + AutotestTripCounter;

            PreTripAlarmCounter = product.PreTripAlarmCounter;
            // Starts the alarm total with a single counter; the Sentinel Energy branch adds
            // thirteen more.
            SumCountersAlarmSection = PreTripAlarmCounter;

            var mct = Convert.ToInt32(product.MaintenanceOperationCycleThreshold);
            // The countdown is parsed with the invariant culture; with threshold 10000 and
            // countdown 7500, SinceLastMaintenance becomes "2500" and ToNextMaintenance "7500".
            if (int.TryParse(product.MaintenanceOperationCycleCountdown, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var mocc))
            {
                SinceLastMaintenance = (mct - mocc).ToString();
            }
            // Runs even when parsing failed. Then mocc is 0 and shows as "0", while
            // SinceLastMaintenance keeps its earlier value.
            ToNextMaintenance = mocc.ToString();

            // Device times below are counts of seconds added to this base date.
            var baseTime = new DateTime(2000, 01, 01);
            // Null or "0" counts as no recorded maintenance and shows the MaintenanceTypeOther
            // resource. Otherwise, e.g., 86400 gives the day after baseTime as a short date,
            // followed by the maintenance type text.
            if (product.LastMaintenance != null && product.LastMaintenance != "0")
            {
                LastMaintenace = $"{baseTime.AddSeconds(Convert.ToDouble(product.LastMaintenance)).ToShortDateString()} - {MaintenanceTypeConverter.GetEMaintenanceTypeAsString(product.MaintenanceType)}";
            }
            else
            {
                LastMaintenace = $"{Application.Current.FindResource("MaintenanceTypeOther")}";
            }

            // The countdown text is left unchanged when the countdown string does not parse.
            if (double.TryParse(product.MaintenanceOperatingTimeCountdown, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var mott))
            {
                var tmp = DateTime.Now;
                // For ACB Basic devices with a parseable user timestamp, the estimate counts from
                // baseTime plus TimestampUser seconds instead of the PC's current time. For
                // example, a countdown of 172800 puts the date two days after that start.
                if (ProductService.IsProductACBBasic(product.DeviceType) && double.TryParse(product.TimestampUser, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var t))
                {
                    tmp = new DateTime(2000, 01, 01);
                    tmp = tmp.AddSeconds(t);
                }
                MaintenanceOperatingTimeCountdown = $"{tmp.AddSeconds(mott).ToShortDateString()} - estimated";
            }

            DO1Counter = product.DO1Counter;
            DO2Counter = product.DO2Counter;
            DO3Counter = product.DO3Counter;
            DO4Counter = product.DO4Counter;
            DO5Counter = product.DO5Counter;
            SumOacCountersSection = DO1Counter + DO2Counter + DO3Counter + DO4Counter + DO5Counter;

            // Counter values are always updated independent of device status (running or stopped for all device types)
            // Not visible sections are not updated (e.g. trip, alarm sections for ACB Sentinel Basic)
            IsOnOffSectionVisible = false;
            IsTripSectionVisible = false;
            IsAlarmSectionVisible = false;
            // Only these two DeviceType strings show the trip, alarm and on/off sections and read
            // the extended counters.
            if (ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSI" || ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSIG")
			{
                IsTripSectionVisible = true;

                OVtripCounter = product.OVtripCounter;
                OFtripCounter = product.OFtripCounter;
                INBAtripCounter = product.INBAtripCounter;
                UVtripCounter = product.UVtripCounter;
                UFtripCounter = product.UFtripCounter;
                UNBAtripCounter = product.UNBAtripCounter;
                RPtripCounter = product.RPtripCounter;
                OHtripCounter = product.OHtripCounter;
                // TotalTripCounter is taken from the device as is and is not added into
                // SumCountersTripSection.
                TotalTripCounter = product.TotalTripCounter;
                // Adds the eight extended trip counters to the base total computed above.
                SumCountersTripSection = SumCountersTripSection + OVtripCounter + OFtripCounter + INBAtripCounter + UVtripCounter + UFtripCounter + UNBAtripCounter + RPtripCounter + OHtripCounter;

                // The two Ax counters are shown but not counted in either section total.
                AxAbsoluteCounter = product.AxAbsoluteCounter;
                AxResettableCounter = product.AxResettableCounter;
                PreTripAlarm2Counter = product.PreTripAlarm2Counter;
                CustomAlarm1Counter = product.CustomAlarm1Counter;
                CustomAlarm2Counter = product.CustomAlarm2Counter;
                CustomAlarm3Counter = product.CustomAlarm3Counter;
                CustomAlarm4Counter = product.CustomAlarm4Counter;
                CustomAlarm5Counter = product.CustomAlarm5Counter;
                CustomAlarm6Counter = product.CustomAlarm6Counter;
                CustomAlarm7Counter = product.CustomAlarm7Counter;
                CustomAlarm8Counter = product.CustomAlarm8Counter;
                CustomAlarm9Counter = product.CustomAlarm9Counter;
                CustomAlarm10Counter = product.CustomAlarm10Counter;
                CustomAlarm11Counter = product.CustomAlarm11Counter;
                CustomAlarm12Counter = product.CustomAlarm12Counter;
                // Adds PreTripAlarm2 and the twelve custom alarm counters to the PreTripAlarm
                // value set above.
                SumCountersAlarmSection = SumCountersAlarmSection + PreTripAlarm2Counter+CustomAlarm1Counter+CustomAlarm2Counter+CustomAlarm3Counter+CustomAlarm4Counter+CustomAlarm5Counter+CustomAlarm6Counter+CustomAlarm7Counter+CustomAlarm8Counter+CustomAlarm9Counter+CustomAlarm10Counter+CustomAlarm11Counter+CustomAlarm12Counter;
                
                // Set after the values are filled, so the sections appear with this pass's
                // counters.
                IsOnOffSectionVisible = true;
                IsAlarmSectionVisible = true;
            }
            
        }

        public override void OnExit()
        {
            // The flag is set first so a pass not yet at its device reads skips them; CancelAsync
            // only sets CancellationPending, which ReadData does not consult.
            _isCancelRequested = true;
            // Cleared right away instead of waiting for ReadDataCompleted.
            IsLoading = false;
            _readData.CancelAsync();
        }

        /// <summary>
        /// Empty; data is read through Awake or RefreshPageCommand.
        /// </summary>
        public override void ReloadData() { }

        public override void ResetValues() { }

        public override bool IsBusyLoadingData()
        {
            // True while a pass is running; false if there is no worker.
            return _readData?.IsBusy ?? false;
        }
    }
}
