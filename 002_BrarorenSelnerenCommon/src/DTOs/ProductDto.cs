/*
 * Gathers one device's descriptive values, maintenance data, protection and network settings,
 * counters, alarms, event lists and test flags into a single mutable object that does nothing but
 * store them. Every property either wraps a private backing field with a plain get and set or is
 * an auto-property. Values are therefore kept exactly as assigned, with no conversion, range check
 * or change notification. Many numeric-looking settings are strings, while counters are ints and a
 * few thresholds are decimals, so callers parse values themselves. Five lists start empty and four
 * start null. Two counter properties share one backing field.
 */
using System.Collections.Generic;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;

namespace Braroren.Selneren.Common.DTOs
{
    public class ProductDto
    {
        /// <summary>
        /// Only EventsFromDevice gets a list here; ImportantEvents, CustomAlarmList,
        /// HistoryEventsForMccb and TestResults stay null until a caller assigns them, so readers
        /// must check before iterating.
        /// </summary>
        public ProductDto()
        {
            EventsFromDevice = new List<LibraryEvent>();
        }

        private List<LibraryEvent> _eventsFromDevice;
        private List<LibraryEvent> _importantEvents;
        /// <summary>
        /// The setter stores the given reference with no null check, so assigning null replaces the
        /// constructor's empty list and later Add calls on it would throw.
        /// </summary>
        public List<LibraryEvent> EventsFromDevice
        {
            get
            {
                return _eventsFromDevice;
            }
            set
            {
                _eventsFromDevice = value;
            }
        }

        /// <summary>
        /// Kept in its own field; nothing in this class fills it from EventsFromDevice or keeps the
        /// two lists in step.
        /// </summary>
        public List<LibraryEvent> ImportantEvents
        {
            get
            {
                return _importantEvents;
            }
            set
            {
                _importantEvents = value;
            }
        }

        private string _deviceType;
        /// <summary>
        /// Free text; nothing here checks it against FrameSize, Poles or ProductRange.
        /// </summary>
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
            }
        }

        private string _frameSize;
        public string FrameSize
        {
            get
            {
                return _frameSize;
            }
            set
            {
                _frameSize = value;
            }
        }

        /// <summary>
        /// Auto-property holding the enum as given; a new instance carries the enum's default value
        /// until a caller sets it.
        /// </summary>
        public DevicePolesNoEnum Poles { get; set; }

        /// <summary>
        /// Backs Topology; the separately declared Topoligy auto-property further down has its own
        /// storage, so setting one leaves the other unchanged.
        /// </summary>
        private string _topology;
        public string Topology
        {
            get
            {
                return _topology;
            }
            set
            {
                _topology = value;
            }
        }

        /// <summary>
        /// The field name differs from the property it backs: Rating reads and writes
        /// _nominalRating, and RatingPlugIN further down is a separate value.
        /// </summary>
        private string _nominalRating;
        public string Rating
        {
            get
            {
                return _nominalRating;
            }
            set
            {
                _nominalRating = value;
            }
        }

        /// <summary>
        /// Kept as text; no date parsing or format check happens here, so any string is accepted.
        /// </summary>
        private string _lastMaintenance;
        public string LastMaintenance
        {
            get
            {
                return _lastMaintenance;
            }
            set
            {
                _lastMaintenance = value;
            }
        }


        /// <summary>
        /// ConvertMaintenanceType turns this value into display text and back; kInvalid becomes an
        /// empty string there.
        /// </summary>
        private EMaintenanceType _maintenanceType;
        public EMaintenanceType MaintenanceType
        {
            get
            {
                return _maintenanceType;
            }
            set
            {
                _maintenanceType = value;
            }
        }

        /// <summary>
        /// This boolean is kept apart from the MaintenanceIndicator string further down, and
        /// nothing here derives one from the other.
        /// </summary>
        private bool _maintenanceIndicatorEnable;
        public bool MaintenanceIndicatorEnable
        {
            get
            {
                return _maintenanceIndicatorEnable;
            }
            set
            {
                _maintenanceIndicatorEnable = value;
            }
        }

        /// <summary>
        /// The two countdowns are strings while the matching thresholds below are decimals, so
        /// comparing them needs parsing by the caller; no code here recomputes a countdown from its
        /// threshold.
        /// </summary>
        private string _maintenanceOperatingTimeCountdown;
        public string MaintenanceOperatingTimeCountdown
        {
            get
            {
                return _maintenanceOperatingTimeCountdown;
            }
            set
            {
                _maintenanceOperatingTimeCountdown = value;
            }
        }

        private string _maintenanceOperationCycleCountdown;
        public string MaintenanceOperationCycleCountdown
        {
            get
            {
                return _maintenanceOperationCycleCountdown;
            }
            set
            {
                _maintenanceOperationCycleCountdown = value;
            }
        }

        /// <summary>
        /// Both thresholds read 0 on a new instance, which looks the same as a threshold a caller
        /// set to zero.
        /// </summary>
        public decimal MaintenanceOperatingTimeThreshold { get; set; }
        public decimal MaintenanceOperationCycleThreshold { get; set; }
        /// <summary>
        /// Defaults to false, like every bool property of this class, since none has an
        /// initializer.
        /// </summary>
        public bool MaintenanceTripEnable { get; set; }

        private string _operationgTime;
        /// <summary>
        /// Stored as text exactly as supplied; no unit or number format is enforced.
        /// </summary>
        public string OperationgTime
        {
            get
            {
                return _operationgTime;
            }
            set
            {
                _operationgTime = value;
            }
        }

        /// <summary>
        /// A new instance reports false here until a caller sets the state.
        /// </summary>
        private bool _breakerStatus;
        public bool BreakerStatus
        {
            get
            {
                return _breakerStatus;
            }
            set
            {
                _breakerStatus = value;
            }
        }

        /// <summary>
        /// SerialNumber and IdentificationFieldSerialNumber have separate fields, so writing one
        /// does not update the other.
        /// </summary>
        private string _serialNumber;
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }

        private string _ratedShortTimeWithstandCurrent;
        public string RatedShortTimeWithstandCurrent
        {
            get
            {
                return _ratedShortTimeWithstandCurrent;
            }
            set
            {
                _ratedShortTimeWithstandCurrent = value;
            }
        }

        private string _breakingCapacity;
        public string BreakingCapacity
        {
            get
            {
                return _breakingCapacity;
            }
            set
            {
                _breakingCapacity = value;
            }
        }

        /// <summary>
        /// Day and year are separate strings with no combined date value, so each must be set on
        /// its own.
        /// </summary>
        private string _productionDay;
        public string ProductionDay
        {
            get
            {
                return _productionDay;
            }
            set
            {
                _productionDay = value;
            }
        }

        private string _productionYear;
        public string ProductionYear
        {
            get
            {
                return _productionYear;
            }
            set
            {
                _productionYear = value;
            }
        }

        /// <summary>
        /// Major, minor and macro version parts are three separate strings; nothing here joins them
        /// or compares versions.
        /// </summary>
        private string _majorVersion;
        public string MajorVersion
        {
            get
            {
                return _majorVersion;
            }
            set
            {
                _majorVersion = value;
            }
        }

        private string _minorVersion;
        public string MinorVersion
        {
            get
            {
                return _minorVersion;
            }
            set
            {
                _minorVersion = value;
            }
        }

        private string _macroVersion;
        public string MacroVersion
        {
            get
            {
                return _macroVersion;
            }
            set
            {
                _macroVersion = value;
            }
        }

        private string _identificationFieldSerialNumber;
        public string IdentificationFieldSerialNumber
        {
            get
            {
                return _identificationFieldSerialNumber;
            }
            set
            {
                _identificationFieldSerialNumber = value;
            }
        }

        private string _productCodeId;
        public string ProductCodeId
        {
            get
            {
                return _productCodeId;
            }
            set
            {
                _productCodeId = value;
            }
        }

        private string _customField1;
        public string CustomField1
        {
            get
            {
                return _customField1;
            }
            set
            {
                _customField1 = value;
            }
        }

        /// <summary>
        /// Plain flag, false on a new instance; LedRtpGreenStatus further down is stored
        /// independently of it.
        /// </summary>
        private bool _readyToProtectStatus;
        public bool ReadyToProtectStatus
        {
            get
            {
                return _readyToProtectStatus;
            }
            set
            {
                _readyToProtectStatus = value;
            }
        }
        /// <summary>
        /// Backs CustomAlarmList, which starts null; the twelve CustomAlarmNCounter ints are
        /// separate fields and are not derived from this list.
        /// </summary>
        private List<CustomAlarmInfo> _customAlarms;
        public List<CustomAlarmInfo> CustomAlarmList
        {
            get
            {
                return _customAlarms;
            }
            set
            {
                _customAlarms = value;
            }
        }

        private string _maintenanceIndicator;
        public string MaintenanceIndicator
        {
            get
            {
                return _maintenanceIndicator;
            }
            set
            {
                _maintenanceIndicator = value;
            }
        }

        /// <summary>
        /// Stored as text, so any numeric use needs parsing by the caller.
        /// </summary>
        private string _battery;
        public string Battery
        {
            get
            {
                return _battery;
            }
            set
            {
                _battery = value;
            }
        }

        /// <summary>
        /// Symbol strings are stored as given; PtaStatus further down is a different property with
        /// its own storage.
        /// </summary>
        private string _PTASymbol;
        public string PTASymbol
        {
            get
            {
                return _PTASymbol;
            }
            set
            {
                _PTASymbol = value;
            }
        }

        private string _tripAlarmSymbol;
        public string TripAlarmSymbol
        {
            get
            {
                return _tripAlarmSymbol;
            }
            set
            {
                _tripAlarmSymbol = value;
            }
        }

        /// <summary>
        /// Text like LastMaintenance; the two are stored independently and nothing orders or
        /// compares them.
        /// </summary>
        private string _lastCommissioning;
        public string LastCommissioning
        {
            get
            {
                return _lastCommissioning;
            }
            set
            {
                _lastCommissioning = value;
            }
        }

        private string _ratingPlugIN;
        public string RatingPlugIN
        {
            get
            {
                return _ratingPlugIN;
            }
            set
            {
                _ratingPlugIN = value;
            }
        }

        /// <summary>
        /// This enable value is a string rather than a bool, so the caller decides which text means
        /// enabled; PreTripAlarmEnable further down is also a string.
        /// </summary>
        private string _preTripAlarm2Enable;
        public string PreTripAlarm2Enable
        {
            get
            {
                return _preTripAlarm2Enable;
            }
            set
            {
                _preTripAlarm2Enable = value;
            }
        }

        /// <summary>
        /// Threshold and delay are text, so no numeric range is checked when they are set.
        /// </summary>
        private string _preTripAlarm2PickupThreshold;
        public string PreTripAlarm2PickupThreshold
        {
            get
            {
                return _preTripAlarm2PickupThreshold;
            }
            set
            {
                _preTripAlarm2PickupThreshold = value;
            }
        }

        private string _preTripAlarm2PickupTimedelay;
        public string PreTripAlarm2PickupTimedelay
        {
            get
            {
                return _preTripAlarm2PickupTimedelay;
            }
            set
            {
                _preTripAlarm2PickupTimedelay = value;
            }
        }

        /// <summary>
        /// Dip and swell settings are four independent strings; the IsDipSwellEnabled bool near the
        /// end is stored separately and is not consulted here.
        /// </summary>
        private string _dipEnableSetting;
        public string DipEnableSetting
        {
            get
            {
                return _dipEnableSetting;
            }
            set
            {
                _dipEnableSetting = value;
            }
        }

        private string _dipFactorSetting;
        public string DipFactorSetting
        {
            get
            {
                return _dipFactorSetting;
            }
            set
            {
                _dipFactorSetting = value;
            }
        }

        private string _swellEnableSetting;
        public string SwellEnableSetting
        {
            get
            {
                return _swellEnableSetting;
            }
            set
            {
                _swellEnableSetting = value;
            }
        }

        private string _swellFactorSetting;
        public string SwellFactorSetting
        {
            get
            {
                return _swellFactorSetting;
            }
            set
            {
                _swellFactorSetting = value;
            }
        }

        /// <summary>
        /// Text value kept apart from the NetworkNominalVoltage enum further down; setting one does
        /// not change the other.
        /// </summary>
        private string _gridNominalPhaseToPhaseVoltage;
        public string GridNominalPhaseToPhaseVoltage
        {
            get
            {
                return _gridNominalPhaseToPhaseVoltage;
            }
            set
            {
                _gridNominalPhaseToPhaseVoltage = value;
            }
        }

        /// <summary>
        /// Status and enable are separate strings, so a reader cannot infer one from the other.
        /// </summary>
        private string _bluetoothStatus;
        public string BluetoothStatus
        {
            get
            {
                return _bluetoothStatus;
            }
            set
            {
                _bluetoothStatus = value;
            }
        }

        private string _bluetoothEnable;
        public string BluetoothEnable
        {
            get
            {
                return _bluetoothEnable;
            }
            set
            {
                _bluetoothEnable = value;
            }
        }

        /// <summary>
        /// Timeout enable and delay are independent strings; a delay stays stored whatever the
        /// enable text holds.
        /// </summary>
        private string _BLETimeoutEnable;
        public string BLETimeoutEnable
        {
            get
            {
                return _BLETimeoutEnable;
            }
            set
            {
                _BLETimeoutEnable = value;
            }
        }

        private string _BLETimeoutDelay;
        public string BLETimeoutDelay
        {
            get
            {
                return _BLETimeoutDelay;
            }
            set
            {
                _BLETimeoutDelay = value;
            }
        }

        private string _externalWritingAuthorization;
        public string ExternalWritingAuthorization
        {

            get
            {
                return _externalWritingAuthorization;
            }
            set
            {
                _externalWritingAuthorization = value;
            }
        }

        private string _displayPassword;
        public string DisplayPassword
        {
            get
            {
                return _displayPassword;
            }
            set
            {
                _displayPassword = value;
            }
        }

        private string _bodySensor;
        public string BodySensor
        {
            get
            {
                return _bodySensor;
            }
            set
            {
                _bodySensor = value;
            }
        }

        private string _productRange;
        public string ProductRange
        {
            get
            {
                return _productRange;
            }
            set
            {
                _productRange = value;
            }
        }

        /// <summary>
        /// This bool is kept apart from the LedStatus string further down.
        /// </summary>
        private bool _ledRtpGreenStatus;
        public bool LedRtpGreenStatus
        {
            get
            {
                return _ledRtpGreenStatus;
            }
            set
            {
                _ledRtpGreenStatus = value;
            }
        }

        private bool _springChargePortState;
        public bool SpringChargePortState
        {
            get
            {
                return _springChargePortState;
            }
            set
            {
                _springChargePortState = value;
            }
        }

        /// <summary>
        /// The trip counters are plain ints that default to 0; the setters accept any value,
        /// negatives included, and nothing here increments them or sums them into TotalTripCounter
        /// or TotalTrips.
        /// </summary>
        private int _ltdTripCounter;
        public int LtdTripCounter
        {
            get
            {
                return _ltdTripCounter;
            }
            set
            {
                _ltdTripCounter = value;
            }
        }

        private int _stdTripCounter;
        public int StdTripCounter
        {
            get
            {
                return _stdTripCounter;
            }
            set
            {
                _stdTripCounter = value;
            }
        }

        private int _instTripCounter;
        public int InstTripCounter
        {
            get
            {
                return _instTripCounter;
            }
            set
            {
                _instTripCounter = value;
            }
        }

        private int _gndTripCounter;
        public int GndTripCounter
        {
            get
            {
                return _gndTripCounter;
            }
            set
            {
                _gndTripCounter = value;
            }
        }

        /// <summary>
        /// Shared backing field: both AXResettableCounter and AxResettableCounter read and write
        /// it, so setting either changes both; for example, AXResettableCounter = 5 makes
        /// AxResettableCounter return 5.
        /// </summary>
        private int _axResettableCounter;
        public int AXResettableCounter
        {
            get
            {
                return _axResettableCounter;
            }
            set
            {
                _axResettableCounter = value;
            }
        }

        /// <summary>
        /// ALResettableCounter has its own field and is not linked to the AX counters.
        /// </summary>
        private int _aLResettableCounter;
        public int ALResettableCounter
        {
            get
            {
                return _aLResettableCounter;
            }
            set
            {
               _aLResettableCounter = value;
            }
        }

        private int _testTripCounter;
        public int TestTripCounter
        {
            get
            {
                return _testTripCounter;
            }
            set
            {
                _testTripCounter = value;
            }
        }

        /// <summary>
        /// The absolute count has its own field, apart from _axResettableCounter, so changing the
        /// resettable value leaves this one as it was.
        /// </summary>
        private int _axAbsoluteCounter;
        public int AxAbsoluteCounter
        {
            get
            {
                return _axAbsoluteCounter;
            }
            set
            {
                _axAbsoluteCounter = value;
            }
        }

        /// <summary>
        /// A second property over _axResettableCounter, the same field AXResettableCounter uses;
        /// code that sets both keeps only the last write.
        /// </summary>
        public int AxResettableCounter
        {
            get
            {
                return _axResettableCounter;
            }
            set
            {
                _axResettableCounter = value;
            }
        }

        /// <summary>
        /// Stored apart from PreTripAlarm2Counter further down; neither counter updates the other.
        /// </summary>
        private int _preTripAlarmCounter;
        public int PreTripAlarmCounter
        {
            get
            {
                return _preTripAlarmCounter;
            }
            set
            {
                _preTripAlarmCounter = value;
            }
        }

        private int _optionalAlarmCounter;
        public int OptionalAlarmCounter
        {
            get
            {
                return _optionalAlarmCounter;
            }
            set
            {
                _optionalAlarmCounter = value;
            }
        }

        /// <summary>
        /// The twelve custom alarm counters, numbered 1 to 12, each have their own field and no
        /// array, so a thirteenth would need a new field and property.
        /// </summary>
        private int _customAlarm1Counter;
        public int CustomAlarm1Counter
        {
            get
            {
                return _customAlarm1Counter;
            }
            set
            {
                _customAlarm1Counter = value;
            }
        }

        private int _customAlarm2Counter;
        public int CustomAlarm2Counter
        {
            get
            {
                return _customAlarm2Counter;
            }
            set
            {
                _customAlarm2Counter = value;
            }
        }

        private int _customAlarm3Counter;
        public int CustomAlarm3Counter
        {
            get
            {
                return _customAlarm3Counter;
            }
            set
            {
                _customAlarm3Counter = value;
            }
        }

        private int _customAlarm4Counter;
        public int CustomAlarm4Counter
        {
            get
            {
                return _customAlarm4Counter;
            }
            set
            {
                _customAlarm4Counter = value;
            }
        }

        private int _customAlarm5Counter;
        public int CustomAlarm5Counter
        {
            get
            {
                return _customAlarm5Counter;
            }
            set
            {
                _customAlarm5Counter = value;
            }
        }

        private int _customAlarm6Counter;
        public int CustomAlarm6Counter
        {
            get
            {
                return _customAlarm6Counter;
            }
            set
            {
                _customAlarm6Counter = value;
            }
        }

        private int _customAlarm7Counter;
        public int CustomAlarm7Counter
        {
            get
            {
                return _customAlarm7Counter;
            }
            set
            {
                _customAlarm7Counter = value;
            }
        }

        private int _customAlarm8Counter;
        public int CustomAlarm8Counter
        {
            get
            {
                return _customAlarm8Counter;
            }
            set
            {
                _customAlarm8Counter = value;
            }
        }

        private int _customAlarm9Counter;
        public int CustomAlarm9Counter
        {
            get
            {
                return _customAlarm9Counter;
            }
            set
            {
                _customAlarm9Counter = value;
            }
        }

        private int _customAlarm10Counter;
        public int CustomAlarm10Counter
        {
            get
            {
                return _customAlarm10Counter;
            }
            set
            {
                _customAlarm10Counter = value;
            }
        }

        private int _customAlarm11Counter;
        public int CustomAlarm11Counter
        {
            get
            {
                return _customAlarm11Counter;
            }
            set
            {
                _customAlarm11Counter = value;
            }
        }

        private int _customAlarm12Counter;
        public int CustomAlarm12Counter
        {
            get
            {
                return _customAlarm12Counter;
            }
            set
            {
                _customAlarm12Counter = value;
            }
        }

        /// <summary>
        /// Null on a new instance, unlike EventsFromDevice; it is a third event list, independent
        /// of the other two.
        /// </summary>
        private List<LibraryEvent> _historyEventsForMccb;
        public List<LibraryEvent> HistoryEventsForMccb
        {
            get
            {
                return _historyEventsForMccb;
            }
            set
            {
                _historyEventsForMccb = value;
            }
        }

        public string LedStatus { get; set; }

        /// <summary>
        /// In_A and In are separate strings; nothing here converts between them.
        /// </summary>
        public string In_A { get; set; }
        public string In { get; set; }

        public string Ir_A { get; set; }
        /// <summary>
        /// Each Max/Min pair is stored as given; no code checks that a value lies between its Min
        /// and Max or that Min does not exceed Max.
        /// </summary>
        public string IrMax { get; set; }
        public string IrMin { get; set; }

        public string IsdMax { get; set; }
        public string IsdMin { get; set; }

        public string IiMax { get; set; }
        public string IiMin { get; set; }

        public string IgMax { get; set; }
        public string IgMin { get; set; }

        /// <summary>
        /// Ir1, Ir2 and IrFactorA are independent strings, and none is computed from Ir_A.
        /// </summary>
        public string Ir1 { get; set; }
        public string Ir2 { get; set; }
        public string IrFactorA { get; set; }

        public string Tr { get; set; }
        public string Tr_B { get; set; }

        public string ShortProtectionActive { get; set; }
        public string InstantaneousProtectionActive { get; set; }
        public string GroundProtectionActive { get; set; }
        public string NeutralProtectionActive { get; set; }

        public string LCurveType { get; set; }

        /// <summary>
        /// Properties ending in B or _B form a second set stored apart from the unsuffixed ones;
        /// nothing copies values between the two sets.
        /// </summary>
        public string ShortProtectionActiveB { get; set; }
        public string InstantaneousProtectionActiveB { get; set; }
        public string GroundProtectionActiveB { get; set; }

        public string LCurveTypeB { get; set; }

        /// <summary>
        /// Setting values are kept as text, so units and number formats are left to the code that
        /// fills and reads them.
        /// </summary>
        public string Isd { get; set; }
        public string Tsd { get; set; }
        public string Ii { get; set; }
        public string Ig { get; set; }
        public string Tg { get; set; }

        public string Isd_B { get; set; }
        public string Tsd_B { get; set; }
        public string Ii_B { get; set; }
        public string Ig_B { get; set; }
        public string Tg_B { get; set; }

        /// <summary>
        /// These doubles are kept apart from the Tg and Tsd strings; nothing here derives seconds
        /// from that text, so the caller must set both.
        /// </summary>
        public double TgInSeconds { get; set; }
        public double TsdInSeconds { get; set; }

        public string In_proc { get; set; }

        public string StartMode { get; set; }

        /// <summary>
        /// ZsiStd and ZsiG are stored apart from ZsiStatus further down.
        /// </summary>
        public string ZsiStd { get; set; }
        public string ZsiG { get; set; }

        /// <summary>
        /// TotalTrips is text while TotalTripCounter further down is an int; they are separate and
        /// can hold different values.
        /// </summary>
        public string TotalTrips { get; set; }

        /// <summary>
        /// The I2t flags for the first set and the B set are four independent bools, all false on a
        /// new instance.
        /// </summary>
        public bool I2tShort { get; set; }
        public bool I2tGround { get; set; }

        public bool I2tShortB { get; set; }
        public bool I2tGroundB { get; set; }

        public bool OutputContactModuleStatus { get; set; }

        // pre-trip alarm and autotest
        public string PreTripAlarmEnable { get; set; }
        public string PreTripAlarmPickupThreshold { get; set; }
        public string PreTripAlarmPickupTimedelay { get; set; }

        public string AutotestProtection { get; set; }

        // user timestamp
        public string TimestampUser { get; set; }

        // general high alarm setting

        public string GeneralHighAlarmSetting { get; set; }

        // group alarms
        public List<ActiveAlarm> ActiveAlarms { get; set; } = new List<ActiveAlarm>();
        /// <summary>
        /// Like ActiveAlarms above, this list starts empty so it can be iterated without a null
        /// check, though the setter still accepts null.
        /// </summary>
        public List<GroupAlarm> GroupAlarms { get; set; } = new List<GroupAlarm>();
        /// <summary>
        /// Each OacSignalSource added here starts with CanContactBehaviourBeLatching true and its
        /// other flags false.
        /// </summary>
        public List<OacSignalSource> OacSignalSources { get; set; } = new List<OacSignalSource>();
        /// <summary>
        /// Empty on a new instance; OacSettings and OacSignalSources are separate lists, and
        /// nothing here pairs their entries.
        /// </summary>
        public List<OacSetting> OacSettings { get; set; } = new List<OacSetting>();

        // test results
        public List<TestItem> TestResults { get; set; }

        // trip curve test status
        public string TripCurveTestStatus { get; set; }

        // product name
        public string ProductName { get; set; }

        // trip test command status
        public string TripCommandStatus { get; set; }

        // ZSI status
        public string ZsiStatus { get; set; }

        // OAC status & PTA Status
        public string OacStatus { get; set; }
        public string PtaStatus { get; set; }

        #region Missing from Testing Page

        // dual setting
        public bool DualSettingsEnable { get; set; }
        /// <summary>
        /// The bank selection is stored even when DualSettingsEnable is false; nothing here clears
        /// it.
        /// </summary>
        public string DualSettingsBankSelection { get; set; }

        // digital input
        public DigitalInputEnum DigitalInput { get; set; }

        // voltage protection
        public string UVEnableSetting { get; set; }
        /// <summary>
        /// Enable and inhibitable values here are strings, not bools, while the two external sensor
        /// enables below are bools.
        /// </summary>
        public string UVInhibitable { get; set; }
        public string UOVMonitoredVoltageSetting { get; set; }
        public bool ExternalNeutralVoltageSensorEnable { get; set; }
        public bool ExternalNeutralCurrentSensorEnable { get; set; }
        public string UVRMSPickupSetting { get; set; }
        public string UVTimeDelaySetting { get; set; }

        public string OVEnableSetting { get; set; }
        public string OVInhibitable { get; set; }
        public string OVRMSPickupSetting { get; set; }
        public string OVTimeDelaySetting { get; set; }

        // frequency protection
        public string UFEnableSetting { get; set; }
        /// <summary>
        /// GridNominalFrequency text is kept apart from the NetworkNominalFrequency enum, and
        /// neither updates the other.
        /// </summary>
        public string UFInhibitable { get; set; }
        public string UFHzPickupSetting { get; set; }
        public string GridNominalFrequency { get; set; }

        public string UFTimeDelaySetting { get; set; }

        public string OFEnableSetting { get; set; }
        public string OFInhibitable { get; set; }
        public string OFHzPickupSetting { get; set; }
        public string OFTimeDelaySetting { get; set; }

        // unbalance protection
        public string INBAEnableSetting { get; set; }
        /// <summary>
        /// Each block of enable, inhibitable, pickup and delay strings is independent; nothing here
        /// clears a block's other values when its enable text says off.
        /// </summary>
        public string INBAInhibitable { get; set; }
        public string INBAPercentPickupSetting { get; set; }
        public string INBATimeDelaySetting { get; set; }

        public string UNBAEnableSetting { get; set; }
        public string UNBAInhibitable { get; set; }
        public string UNBAPercentPickupSetting { get; set; }
        public string UNBATimeDelaySetting { get; set; }

        // reverse power
        public string RpEnableSetting { get; set; }
        /// <summary>
        /// All four reverse-power values are strings with no numeric check on assignment.
        /// </summary>
        public string RpInhibitable { get; set; }
        public string PrpFactor { get; set; }
        public string PnSetting { get; set; }
        public string TrpSetting { get; set; }

        // generic network settings
        public PhaseSequenceEnum PhaseSequence { get; set; }
        public CalculationConventionEnum CalculationConvention { get; set; }
        /// <summary>
        /// Decimal that is 0 on a new instance; no range is enforced.
        /// </summary>
        public decimal DemandIntervalDuration { get; set; }

        /// <summary>
        /// Own storage, separate from Topology and its _topology field.
        /// </summary>
        public string Topoligy { get; set; }
        public string OptionalAlarmStatus { get; set; }
        public string OptionalAlarmAssignment { get; set; }
        public string OptionalAlarmMode { get; set; }
        /// <summary>
        /// The enum properties hold their default values until set; no check ties them to the
        /// related string settings.
        /// </summary>
        public DemandIntervalModeEnum DemandIntervalMode { get; set; }
        public PowerFactorSignEnum PowerFactorSign { get; set; }
        public bool TariffEnabled { get; set; }

        public NetworkNominalVoltageEnum NetworkNominalVoltage { get; set; }
        public NetworkNominalFrequencyEnum NetworkNominalFrequency { get; set; }
        public NetworkPowerSignConventionEnum PowerSignConvention { get; set; }

        // inhibition settings
        public bool InhibitEnable { get; set; }
        /// <summary>
        /// InhibitEnable and InhibitStatus are separate flags; neither is derived from the other.
        /// </summary>
        public bool InhibitStatus { get; set; }

        // modbus communication
        public bool ModbusRTUStatus { get; set; }
        public bool ModbusTCPStatus { get; set; }

        /// <summary>
        /// Any int is accepted; the address range is not checked here.
        /// </summary>
        public int ModbusRTUAddress { get; set; }
        public ModbusBaudEnum ModbusBaud { get; set; }
        public ModbusParityEnum ModbusParity { get; set; }
        public ModbusAddressModeEnum ModbusAllocationMode { get; set; }
        /// <summary>
        /// Address, netmask and gateway are plain strings with no IP parsing, so malformed text is
        /// stored as given.
        /// </summary>
        public string ModbusIpAddress { get; set; }
        public string ModbusIpNetmask { get; set; }
        public string ModbusGatewayAddress { get; set; }
        /// <summary>
        /// Any int is accepted, including values outside the TCP port range of 0 to 65535.
        /// </summary>
        public int ModbusTcpPort { get; set; }

        // load balance settings
        public int ProtectionLoadRatePhase1 { get; set; }
        public int ProtectionLoadRatePhase2 { get; set; }
        public int ProtectionLoadRatePhase3 { get; set; }

        /// <summary>
        /// Held as strings, unlike the int load rates above.
        /// </summary>
        public string ProtectionCurrentI1v2 { get; set; }
        public string ProtectionCurrentI2v2 { get; set; }
        public string ProtectionCurrentI3v2 { get; set; }

        // additional trip counters
        public int TotalTripCounter { get; set; }
        /// <summary>
        /// These counters are auto-properties at 0 on a new instance; DO1Counter to DO5Counter are
        /// five separate values with no collection over them.
        /// </summary>
        public int McrTripCounter { get; set; }
        public int IoTripCounter { get; set; }
        public int AutotestTripCounter { get; set; }
        public int PreTripAlarm2Counter { get; set; }
        public int OVtripCounter { get; set; }
        public int OFtripCounter { get; set; }
        public int INBAtripCounter { get; set; }
        public int UVtripCounter { get; set; }
        public int UFtripCounter { get; set; }
        public int UNBAtripCounter { get; set; }
        public int RPtripCounter { get; set; }
        public int OHtripCounter { get; set; }
        public int DO1Counter { get; set; }
        public int DO2Counter { get; set; }
        public int DO3Counter { get; set; }
        public int DO4Counter { get; set; }
        public int DO5Counter { get; set; }

        // test statuses
        public bool IsIntegrityTested { get; set; }
        /// <summary>
        /// Test flags are all false on a new instance, and nothing here sets them from TestResults.
        /// </summary>
        public bool IsTrippingCurveTested { get; set; }
        public bool IsTrippingCommandTested { get; set; }
        public bool IsZsiTested { get; set; }
        public bool IsOacTested { get; set; }
        public bool IsPtaTested { get; set; }

        // selected test statuses
        public bool IsTrippingCurveTestedSelected { get; set; }
        /// <summary>
        /// Selection flags are stored apart from the matching tested flags above, so selecting a
        /// test does not mark it tested.
        /// </summary>
        public bool IsIntegrityTestedSelected { get; set; }
        public bool IsTrippingCommandTestedSelected { get; set; }
        public bool IsZsiTestedSelected { get; set; }
        public bool IsOacTestedSelected { get; set; }
        public bool IsPtaTestedSelected { get; set; }

        // differentiates between report from testing or monitor page
        public bool IsReportFromTestingPage { get; set; }
        #endregion Missing from Testing Page

        // testing notes
        public string TestingNotes { get; set; }

        // mccb features delta
        public bool IsPMDIIIEnabled { get; set; }

        /// <summary>
        /// Feature flags, all false on a new instance, and not linked in this class to settings
        /// with similar names; for example, IsDipSwellEnabled does not read DipEnableSetting.
        /// </summary>
        public bool IsTHDVEnabled { get; set; }
        public bool IsTHDIEnabled { get; set; }
        public bool IsHarmonicsEnabled { get; set; }
        public bool IsMultitariffCounterEnabled { get; set; }
        public bool IsUVnbaEnabled { get; set; }
        public bool IsDipSwellEnabled { get; set; }
        public bool IsUVOVProtectionEnabled { get; set; }
        public bool IsUFOFProtectionEnabled { get; set; }
        public bool IsInbaUnbaProtectionEnabled { get; set; }
        public bool IsReversePowerProtectionEnabled { get; set; }
        public bool IsOverheatingProtectionEnabled { get; set; }

        /// <summary>
        /// Free text with no format check.
        /// </summary>
        public string AppBundleId { get; set; }
    }
}
