/*
 * Maps C# identifiers to the exact text aliases of data items, commands, alarms and history
 * records, in groups such as identity, protection settings and their B bank, the
 * UV/OV/UF/OF/INBA/UNBA/Rp blocks, counters, logs, communication, resets and setting history. Each
 * member is a const string, so its value is copied into every compiled caller at build time, and a
 * changed value only takes effect once those callers are rebuilt. Some members share one text, and
 * others differ only by a suffix such as " v2" or " B" or by letter case. Under ordinal
 * comparison, identical text always compares equal, while any suffix or case difference gives a
 * separate key. The class holds no state and has no methods.
 */
namespace Braroren.Selneren.Common.ConstantsProperties
{
    /// <summary>
    /// Data aliases
    /// </summary>
    public static class ConstantsDataAliases
    {
        /// <summary>
        /// PortStateAx and AxPortState hold different texts, "Port state: AX" and "Ax Port State",
        /// so a lookup written with one never finds an entry keyed by the other.
        /// </summary>
        public const string PortStateAx = "Port state: AX";
        public const string AxPortState = "Ax Port State";
        public const string TripUnitType = "Trip unit type";
        public const string FrameSize = "Frame size";
        public const string NumberOfPoles = "Number of poles";
        public const string MaintenanceDateAndTime = "Maintenance Date and time";
        public const string OperatingTime = "Operating time";
        public const string LowBatteryStatus = "Low battery status";
        public const string MaintenanceIndicatorStatus = "Maintenance indicator status";
        /// <summary>
        /// This text contains " - ", while NominalRating further down holds "Nominal rating In";
        /// the two are distinct keys and are not interchangeable when matching.
        /// </summary>
        public const string NominalRatingCurrent = "Nominal rating - In";
        public const string PreTripAlarmStatus = "Pre Trip Alarm Status";
        public const string TripAlarmStatus = "Trip Alarm Status";
        /// <summary>
        /// LastCommissioning and DeviceName carry the generic texts "Custom Field 2" and "Custom
        /// Field 1", so matching happens on those texts and not on the member names. CustomField1
        /// further down differs from DeviceName only in the case of "field", which ordinal equality
        /// treats as a different string.
        /// </summary>
        public const string LastCommissioning = "Custom Field 2";
        public const string DeviceName = "Custom Field 1";
        public const string MaintenanceType = "Maintenance Type";
        public const string MaintenanceIndicatorEnable = "Maintenance indicator enable";
        public const string MaintenanceOperatingTimeEnable = "Maintenance operating time enable";
        public const string MaintenanceOperationCycleEnable = "Maintenance operation cycle enable";
        public const string MaintenanceTripEnable = "Maintenance trip enable";
        public const string MaintenanceOperatingTimeCountdown = "Maintenance operating time countdown";
        public const string MaintenanceOperationCycleCountdown = "Maintenance operation cycle countdown";
        public const string MaintenanceOperatingTimeThreshold = "Maintenance operating time threshold";
        public const string MaintenanceOperationCycleThreshold = "Maintenance operation cycle threshold";
        public const string ProductRange = "Product Range";
        public const string LedRtpGreenStatus = "Led RTP Green Status";

        /// <summary>
        /// These five counters use short upper-case forms such as "LTD Trip Counter"; the "Long
        /// trip counter" group further down holds separate texts, so each group matches only
        /// entries named exactly as it is.
        /// </summary>
        public const string LtdTripCounter = "LTD Trip Counter";
        public const string StdTripCounter = "STD Trip Counter";
        public const string InstTripCounter = "Inst Trip Counter";
        public const string GndTripCounter = "Gnd Trip Counter";
        /// <summary>
        /// The text begins "Al" with a lowercase l, unlike "AX resettable counter" further down;
        /// the case has to be kept exactly when the text is compared.
        /// </summary>
        public const string ALResettableCounter = "Al Resettable Counter";

        /// <summary>
        /// The member name says "Availablility" but the text reads "App - Feature Enable Bitfield";
        /// only the text takes part in matching.
        /// </summary>
        public const string AppFeatureAvailablilityBitField = "App - Feature Enable Bitfield";
        public const string AppBundleId = "App - Bundle ID";

        /// <summary>
        /// A-bank long-time and short-time settings: TimeTsd ends in " v2" while CurrentIsd does
        /// not, and Tsd further down holds plain "Tsd", so versioned and unversioned texts act as
        /// separate keys.
        /// </summary>
        public const string CurrentIr = "Ir";
        public const string TimeTr = "Tr";
        public const string IrFactor = "Ir Factor";
        public const string CurrentIsd = "Isd Factor";
        public const string TimeTsd = "Tsd v2";

        /// <summary>
        /// The short, instantaneous, ground and neutral blocks each have an alias whose text names
        /// the protection, such as "Short Protection", next to their setting aliases.
        /// </summary>
        public const string I2tShort = "I2T Short";
        public const string ShortProtectionActive = "Short Protection";

        /// <summary>
        /// CurrentIi holds "Ii Factor v2", while IiFactor further down holds the unversioned "Ii
        /// Factor"; the two never compare equal.
        /// </summary>
        public const string CurrentIi = "Ii Factor v2";
        public const string InstantaneousProtectionActive = "Instantaneous Protection";

        public const string CurrentIg = "Ig Factor";
        public const string TimeTg = "Tg v2";
        public const string I2tGround = "I2T Ground";
        public const string GroundProtectionActive = "Ground Protection";

        /// <summary>
        /// NeutralCoefficient carries " v2", while NeutralCoefficientFactor further down holds
        /// plain "Neutral coefficient".
        /// </summary>
        public const string NeutralCoefficient = "Neutral coefficient v2";
        public const string OutputContactModuleStatus = "Output contact module status";
        public const string NeutralProtectionActive = "Neutral Protection";
        /// <summary>
        /// The two knob-position texts differ only in their trailing digit, "Ir1" and "Ir2".
        /// </summary>
        public const string KnobPositionIr1 = "Knob position: Ir1";
        public const string KnobPositionIr2 = "Knob position: Ir2";
        public const string LogicalSelectivityShort = "Logical Selectivity Short";
        public const string LogicalSelectivityGround = "Logical Selectivity Ground";
        public const string LCurveType = "LTD curve setting";

        /// <summary>
        /// The text starts in lowercase ("rating plug IN"), so an ordinal comparison against
        /// "Rating plug IN" would not match.
        /// </summary>
        public const string RatingPlugIn = "rating plug IN";
        /// <summary>
        /// Range aliases come in Min/Max pairs for Ir, Isd factor, Ii factor and Ig factor. Only
        /// the Ir pair leaves out the word "Factor", and StartMode sits between its two halves.
        /// </summary>
        public const string IrValidRangeValueMax = "Ir Valid Range Value Max";
        public const string StartMode = "Start mode";
        public const string IrValidRangeValueMin = "Ir Valid Range Value Min";
        public const string IsdValidRangeValueMin = "Isd Factor Valid Range Value Min";
        public const string IsdValidRangeValueMax = "Isd Factor Valid Range Value Max";
        public const string IiValidRangeValueMin = "Ii Factor Valid Range Value Min";
        public const string IiValidRangeValueMax = "Ii Factor Valid Range Value Max";
        public const string IgValidRangeValueMin = "Ig Factor Valid Range Value Min";
        public const string IgValidRangeValueMax = "Ig Factor Valid Range Value Max";
        /// <summary>
        /// The unversioned texts "Tsd", "Ii Factor", "Tg" and "Neutral coefficient" exist alongside
        /// the " v2" texts defined above. Callers pick whichever member's text matches the entry
        /// they need, because the two sets never compare equal.
        /// </summary>
        public const string Tsd = "Tsd";
        public const string IiFactor = "Ii Factor";
        public const string Tg = "Tg";
        public const string NeutralCoefficientFactor = "Neutral coefficient";
        public const string NominalRating = "Nominal rating In";

        /// <summary>
        /// The UV, OV, UF, OF, INBA and UNBA blocks share one pattern: an Enable setting, an
        /// Inhibitable flag, a pickup setting and a time-delay setting. The UV block adds three
        /// more aliases and the UF block adds GridNominalFrequency.
        /// </summary>
        public const string UVEnableSetting = "UV Enable setting";
        public const string UVInhibitable = "UV Inhibitable";
        public const string UOVMonitoredVoltageSetting = "UOV Monitored Voltage setting";
        /// <summary>
        /// The text differs from ExternalNeutralCurrentSensorEnable further down only in "Voltage"
        /// versus "Current".
        /// </summary>
        public const string ExternalNeutralVoltageSensorEnable = "External Neutral Voltage Sensor Enable";
        public const string UVRMSPickupSetting = "UV RMS Pickup setting";
        public const string UVTimeDelaySetting = "UV Time delay setting";

        public const string OVEnableSetting = "OV Enable setting";
        public const string OVInhibitable = "OV Inhibitable";
        public const string OVRMSPickupSetting = "OV RMS Pickup setting";
        public const string OVTimeDelaySetting = "OV Time delay setting";

        public const string UFEnableSetting = "UF Enable setting";
        public const string UFInhibitable = "UF Inhibitable";
        public const string UFHzPickupSetting = "UF Hz Pickup setting";
        /// <summary>
        /// This text is identical to NetworkNominalFrequency further down, so both constants
        /// compare equal and address the same entry.
        /// </summary>
        public const string GridNominalFrequency = "Grid nominal frequency";
        public const string UFTimeDelaySetting = "UF Time delay setting";

        public const string OFEnableSetting = "OF Enable setting";
        public const string OFInhibitable = "OF Inhibitable";
        public const string OFHzPickupSetting = "OF Hz Pickup setting";
        public const string OFTimeDelaySetting = "OF Time delay setting";

        public const string INBAEnableSetting = "INBA Enable setting";
        public const string INBAInhibitable = "INBA Inhibitable";
        /// <summary>
        /// INBA and UNBA use a "Percent Pickup" alias where UV/OV use "RMS Pickup" and UF/OF use
        /// "Hz Pickup", so the pickup alias cannot be built from the block prefix alone.
        /// </summary>
        public const string INBAPercentPickupSetting = "INBA Percent Pickup setting";
        public const string INBATimeDelaySetting = "INBA Time delay setting";

        public const string UNBAEnableSetting = "UNBA Enable setting";
        public const string UNBAInhibitable = "UNBA Inhibitable";
        public const string UNBAPercentPickupSetting = "UNBA Percent Pickup setting";
        public const string UNBATimeDelaySetting = "UNBA Time delay setting";

        /// <summary>
        /// Of the enable settings in these blocks, only this one carries " v2". The block has no
        /// pickup/delay pair; it uses a factor, a Pn setting and a Trp setting instead.
        /// </summary>
        public const string RpEnableSetting = "Rp Enable setting v2";
        public const string RpInhibitable = "Rp Inhibitable";
        public const string PrpFactor = "Prp Factor";
        /// <summary>
        /// PnSetting and NetworkPn further down share the text "Pn setting", so either constant
        /// keys the same entry.
        /// </summary>
        public const string PnSetting = "Pn setting";
        public const string TrpSetting = "Trp setting";

        public const string DualSettingsEnable = "Dual Settings Enable";
        public const string DualSettingsBankSelection = "Dual Settings Bank Selection";
        public const string DigitalInput = "Digital Input";

        /// <summary>
        /// Most B-bank texts are the matching A-bank text with " B" appended, e.g. "Ir Factor"
        /// becomes "Ir Factor B" and "Tsd v2" becomes "Tsd v2 B". CurrentIsdB holds "Isd Factor v2
        /// B" while CurrentIsd holds "Isd Factor", so removing the suffix from that one does not
        /// give the A-bank text.
        /// </summary>
        public const string IrFactorB = "Ir Factor B";
        public const string TimeTrB = "Tr B";
        public const string LCurveTypeB = "LTD curve setting B";

        public const string ShortProtectionActiveB = "Short Protection B";
        public const string CurrentIsdB = "Isd Factor v2 B";
        public const string TimeTsdB = "Tsd v2 B";
        public const string I2tShortB = "I2T Short B";

        public const string InstantaneousProtectionActiveB = "Instantaneous Protection B";
        public const string CurrentIiB = "Ii Factor v2 B";

        public const string GroundProtectionActiveB = "Ground Protection B";
        public const string CurrentIgB = "Ig Factor B";
        public const string TimeTgB = "Tg v2 B";
        public const string I2tGroundB = "I2T Ground B";

        /// <summary>
        /// These eighteen counter texts use lowercase after the first word. Near-duplicates such as
        /// "Trip test counter" here and "Test Trip Counter" further down are therefore separate
        /// keys.
        /// </summary>
        public const string LongTripCounter = "Long trip counter";
        public const string ShortTripCounter = "Short trip counter";
        public const string InstantaneousTripCounter = "Instantaneous trip counter";
        public const string GroundTripCounter = "Ground trip counter";
        public const string McrTripCounter = "MCR trip counter";
        public const string IoTripCounter = "IO trip counter";
        public const string TripTestCounter = "Trip test counter";
        public const string AutotestTripCounter = "Autotest trip counter";
        /// <summary>
        /// The OV, OF, INBA, UV, UF, UNBA, RP and OH counters keep their prefix in capitals,
        /// followed by " trip counter".
        /// </summary>
        public const string OVtripCounter = "OV trip counter";
        public const string OFtripCounter = "OF trip counter";
        public const string INBAtripCounter = "INBA trip counter";
        public const string UVtripCounter = "UV trip counter";
        public const string UFtripCounter = "UF trip counter";
        public const string UNBAtripCounter = "UNBA trip counter";
        public const string RPtripCounter = "RP trip counter";
        public const string OHtripCounter = "OH trip counter";
        public const string PreTripAlarm2Counter = "Pre-trip alarm 2 counter";
        public const string OutputContactCounter = "Output contact counter";

        /// <summary>
        /// A log entry is described by nine aliases: section id and anteriority, an id, two data
        /// fields, a status, and machine, user and fine timestamps.
        /// </summary>
        public const string LogSectionId = "Log section id";
        public const string LogSectionAnteriority = "Log section anteriority";
        public const string LogId = "Log Id";
        public const string LogData = "Log Data";
        public const string LogData2 = "Log Data 2";
        public const string LogStatus = "Log Status";
        public const string LogTimestampMachine = "Log Timestamp Machine";
        public const string LogTimestampUser = "Log Timestamp User";
        public const string LogTimestampFine = "Log Timestamp Fine";

        public const string LedStatusCommonLeds = "Led status common LEDs";
        public const string LedIndex = "LED index";
        /// <summary>
        /// BodyProductionDay and BodyProductionYear carry a "Body" prefix that ProductionDay and
        /// ProductionYear further down do not, so there are two distinct day/year pairs.
        /// </summary>
        public const string SerialNumber = "Serial number";
        public const string BodyIcu = "ICU";
        public const string BodyIcw = "ICW";
        public const string BodyProductionDay = "Body Production Day";
        public const string BodyProductionYear = "Body Production Year";
        /// <summary>
        /// The software version is held as three separate texts, major, minor and micro, each
        /// addressing its own entry.
        /// </summary>
        public const string SoftwareVersionMajor = "Sw Version Major";
        public const string SoftwareVersionMinor = "Sw Version Minor";
        public const string SoftwareVersionMicro = "Sw Version Micro";
        /// <summary>
        /// The member names are spelled "Identifiactyion", while the texts read "Identification
        /// Field" and "Identification Field Index"; code refers to the members as spelled.
        /// </summary>
        public const string IdentifiactyionField = "Identification Field";
        public const string IdentifiactyionFieldIndex = "Identification Field Index";
        public const string BodyPositionPortState = "Body position Port State";
        public const string ProductionYear = "Production Year";
        public const string ProductionDay = "Production Day";

        public const string LogImpactEnable = "LogImpact enable";
        /// <summary>
        /// Each of the five channels, Phase 1 (R), 2 (S), 3 (T), N and G, has three aliases: an
        /// older current text, the same text plus " v2", and a delay. For example, "RMS overdrive
        /// current: Phase 1 (R)" and "RMS overdrive current: Phase 1 (R) v2" are different keys.
        /// </summary>
        public const string RmsOverdrivePhase1CurrentOld = "RMS overdrive current: Phase 1 (R)";
        public const string RmsOverdrivePhase1Current = "RMS overdrive current: Phase 1 (R) v2";
        public const string RmsOverdrivePhase1Delay = "RMS overdrive delay: Phase 1 (R)";
        public const string RmsOverdrivePhase2CurrentOld = "RMS overdrive current: Phase 2 (S)";
        public const string RmsOverdrivePhase2Current = "RMS overdrive current: Phase 2 (S) v2";
        public const string RmsOverdrivePhase2Delay = "RMS overdrive delay: Phase 2 (S)";
        public const string RmsOverdrivePhase3CurrentOld = "RMS overdrive current: Phase 3 (T)";
        public const string RmsOverdrivePhase3Current = "RMS overdrive current: Phase 3 (T) v2";
        public const string RmsOverdrivePhase3Delay = "RMS overdrive delay: Phase 3 (T)";
        public const string RmsOverdriveNeutralCurrentOld = "RMS overdrive current: Phase N";
        public const string RmsOverdriveNeutralCurrent = "RMS overdrive current: Phase N v2";
        public const string RmsOverdriveNeutralDelay = "RMS overdrive delay: Phase N";
        public const string RmsOverdriveGroundCurrentOld = "RMS overdrive current: Phase G";
        public const string RmsOverdriveGroundCurrent = "RMS overdrive current: Phase G v2";
        public const string RmsOverdriveGroundDelay = "RMS overdrive delay: Phase G";
        public const string ThermalImageOverdriveValue = "Thermal image overdrive value";

        /// <summary>
        /// The Lsp short and ground pairs appear here as input port states and again further down
        /// as output port states; their texts differ only in "Input" versus "Output".
        /// </summary>
        public const string LspShortInputPortState = "Lsp Short Input Port State";
        public const string LspGroundInputPortState = "Lsp Ground Input Port State";

        public const string OutputContactState = "Output contact state";
        public const string OutputContactIndex = "Output contact index";
        public const string OapPortState = "Oap Port State";
        public const string PapPortState = "Pap Port State";
        public const string LspShortOutputPortState = "Lsp Short Output Port State";
        public const string LspGroundOutputPortState = "Lsp Ground Output Port State";
        public const string TrippingTime = "Tripping time";

        /// <summary>
        /// The text repeats itself, "Trip test Trip test", and has to be matched in full, as does
        /// the doubled text of ResetTripCounter further down.
        /// </summary>
        public const string TripTest = "Trip test Trip test";
        /// <summary>
        /// Pre-trip alarm 1 and 2 each have enable, pickup threshold and pickup time-delay aliases;
        /// the second set inserts " 2" after "Alarm".
        /// </summary>
        public const string PreTripAlarmEnable = "Pre Trip Alarm Enable";
        public const string PreTripAlarmPickupThreshold = "Pre Trip Alarm Pickup Threshold";
        public const string PreTripAlarmPickupTimedelay = "Pre Trip Alarm Pickup Timedelay";
        public const string AutotestProtection = "Autotest Protection";
        public const string TimestampUser = "Timestamp User";
        public const string ResetLogsResetLogSection = "Reset Logs Reset Log Section";
        public const string PreTripAlarm2Enable = "Pre Trip Alarm 2 Enable";
        public const string PreTripAlarm2PickupThreshold = "Pre Trip Alarm 2 Pickup Threshold";
        public const string PreTripAlarm2PickupTimedelay = "Pre Trip Alarm 2 Pickup Timedelay";

        public const string DipEnableSetting = "Dip Enable Setting";
        public const string DipFactorSetting = "Dip Factor Setting";
        public const string SwellEnableSetting = "Swell Enable Setting";
        public const string SwellFactorSetting = "Swell Factor Setting";
        /// <summary>
        /// This text is identical to NetworkNominalVoltage further down, so both constants address
        /// the same entry.
        /// </summary>
        public const string GridNominalPhaseToPhaseVoltage = "Grid nominal phase to phase voltage";

        /// <summary>
        /// The text itself reads "availablility", while OutputContactSourceAvailabilityBitField
        /// further down reads "availability"; the two words are not interchangeable in lookups.
        /// </summary>
        public const string GeneralAlarmSourceAvailablilityBitField = "General alarm source availablility bit field";
        public const string GeneralHighAlarmSettings = "General high alarm settings";

        public const string OutputContactSourceAvailabilityBitField = "Output contact source availability bit field";
        public const string OutputContactSourceSetting = "Output Contact Source Setting";
        public const string OutputContactModeSetting = "Output Contact Mode Setting";
        public const string OutputContactPulseDurationSetting = "Output Contact Pulse Duration Setting";

        /// <summary>
        /// Event labels: member names run the words together (Longtimedelaytrip, Customalarm1),
        /// while the texts keep the spaces. Twelve custom alarms, numbered 1 to 12, follow the trip
        /// labels.
        /// </summary>
        public const string Longtimedelaytrip = "Long time delay trip";
        public const string Shorttimedelaytrip = "Short time delay trip";
        public const string Instantaneoustrip = "Instantaneous trip";
        public const string Groundfaulttrip = "Ground fault trip";
        public const string Instantaneousoverridetrip = "Instantaneous override trip";
        public const string Makingcurrentreleasetrip = "Making current release trip";
        public const string Undervoltagetrip = "Undervoltage trip";
        public const string Overvoltagetrip = "Overvoltage trip";
        public const string Underfrequencytrip = "Underfrequency trip";
        public const string Overfrequencyprotectiontrip = "Overfrequency protection trip";
        public const string Reversepowerprotectiontrip = "Reverse power protection trip";
        public const string Phasebalancevoltagetrip = "Phase balance voltage trip";
        public const string Phasebalancecurrenttrip = "Phase balance current trip";
        public const string Overheatingtrip = "Overheating trip";
        public const string Testtrip = "Test trip";
        public const string Autotesttrip = "Autotest trip";
        public const string Customalarm1 = "Custom alarm 1";
        public const string Customalarm2 = "Custom alarm 2";
        public const string Customalarm3 = "Custom alarm 3";
        public const string Customalarm4 = "Custom alarm 4";
        public const string Customalarm5 = "Custom alarm 5";
        public const string Customalarm6 = "Custom alarm 6";
        public const string Customalarm7 = "Custom alarm 7";
        public const string Customalarm8 = "Custom alarm 8";
        public const string Customalarm9 = "Custom alarm 9";
        public const string Customalarm10 = "Custom alarm 10";
        public const string Customalarm11 = "Custom alarm 11";
        public const string Customalarm12 = "Custom alarm 12";
        public const string Undervoltagealarm = "Undervoltage alarm";
        public const string Overvoltagealarm = "Overvoltage alarm";
        public const string Underfrequencyalarm = "Underfrequency alarm";
        public const string Overfrequencyalarm = "Overfrequency alarm";
        public const string Reversepoweralarm = "Reverse power alarm";
        public const string Phasebalancecurrentalarm = "Phase balance current alarm";
        public const string Phasebalancevoltagealarm = "Phase balance voltage alarm";
        public const string Overheatingalarm = "Overheating alarm";
        public const string Autotestalarm = "Autotest alarm";
        public const string Prealarmformaintenance = "Pre alarm for maintenance";
        public const string Lowbatteryalarm = "Low battery alarm";
        public const string Overtemperaturealarm = "Over temperature alarm";
        public const string ExternalINconductorerror = "External IN conductor error";
        public const string Bprotectionsettingoperation = "B protection setting operation";
        /// <summary>
        /// Matching uses the text exactly as written here, "inhied" included.
        /// </summary>
        public const string Advancedprotectioninhiedoperation = "Advanced protection inhied operation";
        public const string ACBclosedoperation = "ACB closed operation";
        public const string ACBopenedoperation = "ACB opened operation";
        public const string Pretripalarm1 = "Pre trip alarm 1";
        public const string Pretripalarm2 = "Pre trip alarm 2";
        public const string Overloadalarm = "Overload alarm";
        public const string Nosourceselected = "No source selected";
        public const string Generalhighalarm = "General high alarm";

        /// <summary>
        /// Custom alarm limits come as pickup and drop-out pairs, each with a threshold alias and a
        /// delay-threshold alias.
        /// </summary>
        public const string CustomAlarmPickupThreshold = "Custom alarm pickup threshold";
        public const string CustomAlarmPickupDelayThreshold = "Custom alarm pickup delay threshold";
        public const string CustomAlarmDropOutThreshold = "Custom alarm drop-out threshold";
        public const string CustomAlarmDropOutDelayThreshold = "Custom alarm drop-out delay threshold";

        public const string CustomAlarmIndex = "Custom alarm index";
        public const string CustomAlarmEnable = "Custom alarm enable";
        public const string CustomAlarmIdentifier = "Custom alarm identifier";
        public const string CustomAlarmPriority = "Custom alarm priority";

        /// <summary>
        /// The texts name consecutive 32-bit ranges, eight fields spanning 0-255. For example,
        /// index 70 falls in the "64-95" field, ActiveAlarmBitField3, at offset 70 - 64 = 6.
        /// </summary>
        public const string ActiveAlarmBitField1 = "Active alarm bit field 0-31";
        public const string ActiveAlarmBitField2 = "Active alarm bit field 32-63";
        public const string ActiveAlarmBitField3 = "Active alarm bit field 64-95";
        public const string ActiveAlarmBitField4 = "Active alarm bit field 96-127";
        public const string ActiveAlarmBitField5 = "Active alarm bit field 128-159";
        public const string ActiveAlarmBitField6 = "Active alarm bit field 160-191";
        public const string ActiveAlarmBitField7 = "Active alarm bit field 192-223";
        public const string ActiveAlarmBitField8 = "Active alarm bit field 224-255";

        public const string NotificationExternalId = "Notification external id";
        public const string NotificationTimestamp = "Notification timestamp";
        public const string NotificationData1 = "Notification data 1";
        public const string NotificationData2 = "Notification data 2";
        /// <summary>
        /// Both erase texts end in ": All", which is part of the key.
        /// </summary>
        public const string EraseAlarmHistoryTripEventsAlarms = "Erase alarm history Trip events alarms: All";
        public const string EraseAlarmHistoryCustomAlarms = "Erase alarm history Custom alarms: All";


        public const string ExternalNeutralCurrentSensorEnable = "External Neutral Current Sensor Enable";

        public const string PhaseSequence = "Phase sequence";
        public const string CalculationConvention = "Calculation convention";
        public const string OnDemandDuration = "OnDemand duration";
        public const string OnDemandMode = "OnDemand mode";
        public const string PFSignConvention = "PF sign convention";
        public const string TariffEnable = "Tariff Enable";

        /// <summary>
        /// The upper-case forms "PHASE SEQ", "CALC CONVENTION" and "SIGN CONVENTION" differ from
        /// the sentence-case aliases just above in both wording and case, so they key separate
        /// entries.
        /// </summary>
        public const string PhaseSEQ = "PHASE SEQ";
        public const string CalcConvention = "CALC CONVENTION";
        public const string SignConvention = "SIGN CONVENTION";
        /// <summary>
        /// The three Network* members reuse texts already held by GridNominalPhaseToPhaseVoltage,
        /// GridNominalFrequency and PnSetting. As equal const strings, they compare equal to those
        /// members and address the same entries.
        /// </summary>
        public const string NetworkNominalVoltage = "Grid nominal phase to phase voltage";
        public const string NetworkNominalFrequency = "Grid nominal frequency";
        public const string NetworkPn = "Pn setting";
        public const string PowerSignConvention = "Power sign";

        /// <summary>
        /// The texts say "IP" where the member names say TCP, e.g. ModbusTCPStatus holds
        /// "Communication Module IP Status". ModbusAddress holds "Modbus Slave Adress" exactly as
        /// shown, so lookups need each text verbatim.
        /// </summary>
        public const string ModbusRTUStatus = "Communication Module RTU Status";
        public const string ModbusTCPStatus = "Communication Module IP Status";
        public const string ModbusAddress = "Modbus Slave Adress";
        public const string ModbusBaudrate = "Modbus Baudrate";
        public const string ModbusParity = "Modbus Parity";
        public const string ModbusAllocationMode = "Modbus IP Allocation Mode";
        public const string ModbusIPAddress = "Modbus IP Address";
        public const string ModbusNetmask = "Modbus IP Netmask";
        public const string ModbusGatewayAddress = "Modbus IP Gateway Address";
        public const string ModbusTcpPort = "Modbus IP TCP Security Port";

        /// <summary>
        /// BluetoothStatus and BluetoothEnable differ in the case of their second word, "status"
        /// versus "Enable".
        /// </summary>
        public const string BluetoothStatus = "Bluetooth status";
        public const string BluetoothEnable = "Bluetooth Enable";
        public const string BLETimeoutEnable = "BLE Timeout Enable";
        public const string BLETimeoutDelay = "BLE Timeout Delay";
        public const string ExternalWritingAuthorization = "External Writing Authorization";

        public const string OverdrivePortRelease = "Overdrive port Release";

        public const string MaintenanceResetTrippingTime = "Maintenance Reset tripping time";
        public const string CommandMaintenanceWriteOperatingSettingsIndicator = "Write operating settings Maintenance indicator";
        public const string CommandMaintenanceResetIndicatorStatus = "Reset operating status Reset maintenance indicator status";

        /// <summary>
        /// CommandOpen maps to the SH-coil I/O action text and CommandClose to the CC-coil text, so
        /// matching relies on those texts rather than the words open and close.
        /// </summary>
        public const string CommandOpen = "I/O actions Drive SH Coils";
        public const string CommandClose = "I/O actions Drive CC Coil";

        /// <summary>
        /// The reset texts start with a group phrase such as "Reset min/max", "Reset alarm counter"
        /// or "Factory reset", followed by the item name. ResetMinMaxPowerFactor's item is
        /// "Fundamental power factor", and the demand resets say "OnDemand current" and "OnDemand
        /// power".
        /// </summary>
        public const string ResetMinMaxEnergy = "Reset min/max Energy";
        public const string ResetOutputContactCounter = "Reset alarm counter Output contact";
        public const string ResetCountersResetAXALCounters = "Reset counters Reset AX/AL counters";
        public const string ResetTripCounter = "Reset Trip Counter Reset Trip Counter";
        public const string ResetCustomAlarmCounter = "Reset alarm counter Custom alarm";
        public const string FactoryResetUserSettings = "Factory reset User settings";
        public const string ResetAlarmCounterOptionalAlarm = "Reset alarm counter Optional alarm";
        public const string ResetAlarmCounterPreTripAlarm = "Reset alarm counter pre-trip alarm";
        public const string ResetMinMaxCurrent = "Reset min/max Current";
        public const string ResetMinMaxVoltage = "Reset min/max Voltage";
        public const string ResetMinMaxPower = "Reset min/max Power";
        public const string ResetMinMaxPowerFactor = "Reset min/max Fundamental power factor";
        public const string ResetMinMaxTHD = "Reset min/max THD";
        public const string ResetMinMaxFrequency = "Reset min/max Frequency";
        public const string ResetMinMaxIDemand = "Reset min/max OnDemand current";
        public const string ResetMinMaxPDemand = "Reset min/max OnDemand power";

        /// <summary>
        /// Three factory-reset texts cover display, webserver and panel display passwords,
        /// alongside DisplayPassword and a value/index pair.
        /// </summary>
        public const string FactoryresetDisplayPassword = "Factory reset Display Password";
        public const string DisplayPassword = "Display Password";
        public const string FactoryresetWebserverPassword = "Factory reset Webserver Password";
        public const string FactoryresetPanelDisplayPassword = "Factory reset Panel Display Password";
        public const string PasswordValue = "Password Value";
        public const string PasswordIndex = "Password Index";

        /// <summary>
        /// InhibitEnable carries the text "Inhibit Status" and InhibitStatus carries "Inhibit
        /// Setting"; the text, not the member name, decides which entry a lookup reaches.
        /// </summary>
        public const string InhibitEnable = "Inhibit Status";
        public const string InhibitStatus = "Inhibit Setting";
        /// <summary>
        /// This text differs from DeviceName's "Custom Field 1" only in the lowercase "f", so the
        /// two are separate keys under ordinal comparison.
        /// </summary>
        public const string CustomField1 = "Custom field 1";

        public const string ReadyToProtectStatus = "Ready-to-protect status";
        public const string ProtectionLoadRatePhase1 = "Protection load rate: Phase 1";
        public const string ProtectionLoadRatePhase2 = "Protection load rate: Phase 2";
        public const string ProtectionLoadRatePhase3 = "Protection load rate: Phase 3";
        /// <summary>
        /// The three protection-current texts end in " v2"; the load-rate texts just above have no
        /// version suffix.
        /// </summary>
        public const string ProtectionCurrentI1v2 = "Protection Current I1 v2";
        public const string ProtectionCurrentI2v2 = "Protection Current I2 v2";
        public const string ProtectionCurrentI3v2 = "Protection Current I3 v2";

        /// <summary>
        /// AXResettableCounter and AxAbsoluteCounter further down are two different counter texts,
        /// "AX resettable counter" and "AX absolute counter".
        /// </summary>
        public const string AXResettableCounter = "AX resettable counter";
        public const string TotalTripCounter = "Total Trip Counter";
        public const string TripAlarmComplexStatus = "Trip Alarm Complex Status";
        public const string PreTripAlarmComplexStatus = "Pre Trip Alarm Complex Status";
        public const string TemperatureAlarmStatus = "Temperature Alarm Status";
        public const string SoftwareFault = "Software fault";
        public const string HardwareFault = "Hardware fault";
        public const string InternalVoltageFault = "Internal voltage fault";
        public const string CurrentSensorPhaseN = "Current sensor phase N";
        public const string CurrentSensorPhase3 = "Current sensor phase 3";
        public const string CurrentSensorPhase2 = "Current sensor phase 2";
        public const string CurrentSensorPhase1 = "Current sensor phase 1";

        public const string ShuntTrip = "Shunt trip";
        public const string SpringChargePortState = "Spring charge up Port State";
        public const string AxAbsoluteCounter = "AX absolute counter";
        public const string TestTripCounter = "Test Trip Counter";
        public const string PreTripAlarmCounter = "Pre Trip Alarm Counter";
        public const string OptionalAlarmCounter = "Optional Alarm Counter";
        /// <summary>
        /// Each of these twelve texts is the matching Customalarm text with " counter" appended,
        /// e.g. "Custom alarm 1" becomes "Custom alarm 1 counter".
        /// </summary>
        public const string CustomAlarm1Counter = "Custom alarm 1 counter";
        public const string CustomAlarm2Counter = "Custom alarm 2 counter";
        public const string CustomAlarm3Counter = "Custom alarm 3 counter";
        public const string CustomAlarm4Counter = "Custom alarm 4 counter";
        public const string CustomAlarm5Counter = "Custom alarm 5 counter";
        public const string CustomAlarm6Counter = "Custom alarm 6 counter";
        public const string CustomAlarm7Counter = "Custom alarm 7 counter";
        public const string CustomAlarm8Counter = "Custom alarm 8 counter";
        public const string CustomAlarm9Counter = "Custom alarm 9 counter";
        public const string CustomAlarm10Counter = "Custom alarm 10 counter";
        public const string CustomAlarm11Counter = "Custom alarm 11 counter";
        public const string CustomAlarm12Counter = "Custom alarm 12 counter";

        public const string Topology = "Topology";

        /// <summary>
        /// Custom alarm history uses its own slot index alias plus machine timestamp, user
        /// timestamp and identifier aliases.
        /// </summary>
        public const string CustomAlarmSlotIndex = "Custom alarm slot index";
        public const string CustomAlarmHistoryTimestampMachine = "Custom Alarm History Timestamp Machine";
        public const string CustomAlarmHistoryTimestampUser = "Custom Alarm History Timestamp User";
        public const string CustomAlarmHistoryIdentifier = "Custom Alarm History Identifier";
        /// <summary>
        /// From here, each setting has three aliases: "&lt;name&gt; Setting History Timestamp
        /// Machine", "&lt;name&gt; Setting History Timestamp User" and a "Setting History
        /// &lt;name&gt;" text.
        /// </summary>
        public const string HistorySlotIndex = "History slot index";
        public const string IrSettingHistoryTimestampMachine = "Ir Setting History Timestamp Machine";
        public const string IrSettingHistoryTimestampUser = "Ir Setting History Timestamp User";
        public const string SettingHistoryIr = "Setting History Ir";

        public const string TrSettingHistoryTimestampMachine = "Tr Setting History Timestamp Machine";
        public const string TrSettingHistoryTimestampUser = "Tr Setting History Timestamp User";
        public const string SettingHistoryTr = "Setting History Tr";

        public const string ShortSettingHistoryTimestampMachine = "Short Setting History Timestamp Machine";
        public const string ShortSettingHistoryTimestampUser = "Short Setting History Timestamp User";
        public const string SettingHistoryShortProtection = "Setting History Short Protection";

        public const string IsdSettingHistoryTimestampMachine = "Isd Setting History Timestamp Machine";
        public const string IsdSettingHistoryTimestampUser = "Isd Setting History Timestamp User";
        public const string SettingHistoryIsdFactor = "Setting History Isd Factor";

        public const string TsdSettingHistoryTimestampMachine = "Tsd Setting History Timestamp Machine";
        public const string TsdSettingHistoryTimestampUser = "Tsd Setting History Timestamp User";
        public const string SettingHistoryTsd = "Setting History Tsd";

        public const string I2TShortSettingHistoryTimestampMachine = "I2T Short Setting History Timestamp Machine";
        public const string I2TShortSettingHistoryTimestampUser = "I2T Short Setting History Timestamp User";
        public const string SettingHistoryI2TShort = "Setting History I2T Short";

        public const string IiSettingHistoryTimestampMachine = "Ii Setting History Timestamp Machine";
        public const string IiSettingHistoryTimestampUser = "Ii Setting History Timestamp User";
        public const string SettingHistoryIiFactor = "Setting History Ii Factor";

        public const string GroundSettingHistoryTimestampMachine = "Ground Setting History Timestamp Machine";
        public const string GroundSettingHistoryTimestampUser = "Ground Setting History Timestamp User";
        public const string SettingHistoryGroundProtection = "Setting History Ground Protection";

        public const string IgSettingHistoryTimestampMachine = "Ig Setting History Timestamp Machine";
        public const string IgSettingHistoryTimestampUser = "Ig Setting History Timestamp User";
        public const string SettingHistoryIgFactor = "Setting History Ig Factor";

        public const string TgSettingHistoryTimestampMachine = "Tg Setting History Timestamp Machine";
        public const string TgSettingHistoryTimestampUser = "Tg Setting History Timestamp User";
        public const string SettingHistoryTg = "Setting History Tg";

        public const string NeutralSettingHistoryTimestampMachine = "Neutral Setting History Timestamp Machine";
        public const string NeutralSettingHistoryTimestampUser = "Neutral Setting History Timestamp User";
        public const string SettingHistoryNeutralProtection = "Setting History Neutral Protection";

        /// <summary>
        /// The timestamp texts abbreviate the name to "Neutral Coeff", while the history text
        /// spells "Neutral Coefficient", so the three texts cannot be built from one shared name.
        /// </summary>
        public const string NeutralCoefficientSettingHistoryTimestampMachine = "Neutral Coeff Setting History Timestamp Machine";
        public const string NeutralCoefficientSettingHistoryTimestampUser = "Neutral Coeff Setting History Timestamp User";
        public const string SettingHistoryNeutralCoefficient = "Setting History Neutral Coefficient";

        /// <summary>
        /// The logical-selectivity timestamps use "Logsel", while the history texts spell "Logical
        /// Selectivity".
        /// </summary>
        public const string LogselShortSettingHistoryTimestampMachine = "Logsel Short Setting History Timestamp Machine";
        public const string LogselShortSettingHistoryTimestampUser = "Logsel Short Setting History Timestamp User";
        public const string SettingHistoryLogicalSelectivityShort = "Setting History Logical Selectivity Short";

        public const string LogselGroundSettingHistoryTimestampMachine = "Logsel Ground Setting History Timestamp Machine";
        public const string LogselGroundSettingHistoryTimestampUser = "Logsel Ground Setting History Timestamp User";
        /// <summary>
        /// The member name ends in "Groundt", as does SettingHistoryI2tGroundt below, but both
        /// texts end in "Ground"; code refers to the members as spelled.
        /// </summary>
        public const string SettingHistoryLogicalSelectivityGroundt = "Setting History Logical Selectivity Ground";

        public const string I2tGroundSettingHistoryTimestampMachine = "I2T Ground Setting History Timestamp Machine";
        public const string I2tGroundSettingHistoryTimestampUser = "I2T Ground Setting History Timestamp User";
        public const string SettingHistoryI2tGroundt = "Setting History I2T Ground";


        /// <summary>
        /// The trip-event history texts are all lowercase. The member HistoryTripEventTimeMachin is
        /// spelled without the final "e", while its text reads "time machine".
        /// </summary>
        public const string tripEventSlotIndex = "trip event slot index";
        public const string HistoryTripEventAlarmID = "history trip event alarm id";
        public const string HistoryTripEventTimeMachin = "history trip event time machine";
        public const string HistoryTripEventTimeUser = "history trip event time user";
        public const string HistoryTripEventDuration = "history trip event duration";
        public const string HistoryTripEventCurrent = "history trip event current";

        /// <summary>
        /// The optional-alarm status, assignment and mode texts go with OptionalAlarmCounter and
        /// ResetAlarmCounterOptionalAlarm defined above.
        /// </summary>
        public const string OptionalAlarmStatus = "Optional Alarm Status";
        public const string OptionalAlarmAssignment = "Optional Alarm Assignment";
        public const string OptionalAlarmMode = "Optional Alarm Mode";
    }
}
