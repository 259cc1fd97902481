/*
 * Holds one process-wide set of static values: the log category names, plus fixed lookup tables
 * keyed by those names. The tables give the sections of each category with a Size and a numeric
 * id, map raw values to display labels, and list multipliers and format strings for scaling raw
 * numbers. Each table is built by a private Init method the first time its public accessor finds
 * the backing field null; that same dictionary then goes to every later caller. A lookup goes by
 * category name first, then by a LogId string within that category. The rest is settable session
 * state and small code-to-display-name maps, with no logic beyond lazy creation.
 */
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.UI.DTOs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Braroren.Selneren.Common.Constants
{
    /// <summary>
    /// Every member is static, so each value exists once per process. A table built here, or a
    /// property set anywhere, is seen by every other caller that reads it.
    /// </summary>
    public static class ConstantsProperties
    {
        /// <summary>
        /// These names are the outer keys of every table below, so a lookup must use these exact
        /// strings. The default string comparer is ordinal and case-sensitive: "Alarm" finds
        /// nothing where "ALARM" is stored. As public const values they are copied into calling
        /// assemblies at compile time, so a changed value reaches those assemblies only after they
        /// are rebuilt. CUSTOM ALARM is a key only in the Energy section table and the two
        /// calculation tables, not in the base section table.
        /// </summary>
        public const string ConstantLogCategoryNameCustomAlarm = "CUSTOM ALARM";
        public const string ConstantLogCategoryNameAlarm = "ALARM";
        public const string ConstantLogCategoryNameError = "ERROR";
        public const string ConstantLogCategoryNameDiagnostic = "DIAGNOSTIC";
        /// <summary>
        /// DEV sections carry ids 15 and 16, the highest ids in the base section table.
        /// </summary>
        public const string ConstantLogCategoryNameDev = "DEV";
        /// <summary>
        /// INTERNAL FAULT has the largest Size in both section tables, 200 per section, and no
        /// MEAS_ section in either.
        /// </summary>
        public const string ConstantLogCategoryNameInternalFault = "INTERNAL FAULT";
        public const string ConstantLogCategoryNameOperation = "OPERATION";
        /// <summary>
        /// SETTINGS PROTECTION and SETTINGS MEASURE are separate keys whose interpretation lists
        /// reuse LogId numbers with different labels. LogId "4" lists Thermal image to I2t under
        /// protection, but L1L2L3 or L1L3L2 under measure.
        /// </summary>
        public const string ConstantLogCategoryNameSettingsProtection = "SETTINGS PROTECTION";
        /// <summary>
        /// TRIP is the only category whose section is named BODY_TRIP rather than PROT_, BATT_ or
        /// MEAS_. It is also the only key in the MsbLsb table.
        /// </summary>
        public const string ConstantLogCategoryNameTrip = "TRIP";
        public const string ConstantLogCategoryNameSettingsMeasure = "SETTINGS MEASURE";
        /// <summary>
        /// PRODUCT TEST sections have Size 10, the same as the single SETTINGS MEASURE section and
        /// the smallest in either table.
        /// </summary>
        public const string ConstantLogCategoryNameProductTest = "PRODUCT TEST";
        
        /// <summary>
        /// "F" has no precision digit, so the decimal count comes from the formatting culture's
        /// NumberDecimalDigits; under the invariant culture, 1.5 prints as "1.50". These two fields
        /// are static strings, not const. They are only read inside the Init methods, which run
        /// after static field initialization has set them.
        /// </summary>
        private static string FixedPointFormatSpecifier = "F";
        /// <summary>
        /// "F1" always gives one decimal, rounding the rest: 12.34 prints as "12.3" and 7 as "7.0".
        /// </summary>
        private static string OneDigitFixedPointFormatSpecifier = "F1";


        /// <summary>
        /// Backing field for EventSectionSize(); null until that method first runs, then the base
        /// table for the rest of the process.
        /// </summary>
        private static Dictionary<string, List<EventSectionSize>> _eventSectionSize;
        /// <summary>
        /// Backing field for EventSectionSizeForEnergy(). It is a separate dictionary from
        /// _eventSectionSize, so changes to one never show up in the other.
        /// </summary>
        private static Dictionary<string, List<EventSectionSize>> _eventSectionSizeEnergy;
        /// <summary>
        /// Backing field for EventSectionDataInterpretations(), filled by
        /// InitSectionDataInterpretations on first access.
        /// </summary>
        private static Dictionary<string, List<EventDataInterpretation>> _eventSectionDataInterpretations;
        /// <summary>
        /// Backing field for EventSectionDataCalculations(). It shares the CUSTOM ALARM key with
        /// the table below but holds different entries under it.
        /// </summary>
        private static Dictionary<string, List<EventDataCalculation>> _eventSectionDataCalculations;
        /// <summary>
        /// Holds only a CUSTOM ALARM key. Nothing in this class merges it with
        /// _eventSectionDataCalculations, so the caller decides which of the two to consult.
        /// </summary>
        private static Dictionary<string, List<EventDataCalculation>> _eventSectionDataCalculationsForMccbCustomAlarms;
        /// <summary>
        /// Keyed by an int alarm bit rather than by category name. It is the only table here whose
        /// outer key is not one of the category constants.
        /// </summary>
        private static Dictionary<int, ActiveAlarmDataCalculation> _activeAlarmDataCalculations;

        /// <summary>
        /// Backing field for EventSectionDataErrorNumbers(). Only three category keys are ever
        /// added.
        /// </summary>
        private static Dictionary<string, List<string>> _eventSectionDataErrorNumbers;
        /// <summary>
        /// Backing field for EventSectionDataMsbLsb(); holds a single TRIP key once built.
        /// </summary>
        private static Dictionary<string, List<string>> _eventSectionDataMsbLsb;
        /// <summary>
        /// Assigned only inside GetProduct, so once created the ProductDto is never replaced for
        /// the life of the process.
        /// </summary>
        private static ProductDto _prod;
        /// <summary>
        /// Unlike the other backing fields, this one can be replaced from outside through
        /// SetCommissioningProjectList, including with null.
        /// </summary>
        private static Dictionary<string, BrarorenCadProject> _loadedProjects;
        /// <summary>
        /// Created on first call to ListOfOverAlarmsOnOption2 and never reassigned afterwards.
        /// </summary>
        private static List<string> _listOfOverAlarmsOnOption2;

        /// <summary>
        /// Unit suffix texts. As public const values they are compiled into callers, so changing
        /// one needs those callers rebuilt.
        /// </summary>
        public const String ConstantMillisecondsUnit = "ms";
        public const String ConstantSecondsUnit = "s";
        public const String ConstantAmperesUnit = "A";
        
        /// <summary>
        /// Recomputed on every read: the per-user local application data folder with two fixed
        /// folder names appended. Path.Join only combines text, so the folder need not exist and is
        /// not created here.
        /// </summary>
        public static string RessourcesLocalApplicationDataFolder
        {
            get => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Braroren", "Braroren Power setup");
        }

        /// <summary>
        /// The folder above joined with the file name ApplicationSettings.json. Each read rebuilds
        /// the string, and opening, creating or writing the file is left entirely to callers.
        /// </summary>
        public static string AppSettingsLocalApplicationDataFolderFile
        {
            get => Path.Join(RessourcesLocalApplicationDataFolder, "ApplicationSettings.json");
        }

        /// <summary>
        /// Plain auto-properties holding process-wide flags. Nothing in this class reads or writes
        /// them, so their meaning rests on the code that sets them, and each starts false.
        /// </summary>
        public static bool IsIsConnectedRunning { get; set; }

        public static bool IsGetDataRunning { get; set; }

        /// <summary>
        /// No initializer, so HasConnected and IsTriping start at the bool default, false, like the
        /// explicitly initialized flags below.
        /// </summary>
        public static bool HasConnected { get; set; }
        public static bool IsTriping { get; set; }
        /// <summary>
        /// "= false" repeats the default for bool, so these four flags behave exactly like the ones
        /// above without an initializer.
        /// </summary>
        public static bool IsProtectionSettingsDone { get; set; } = false;
        public static bool IsCompleteTripCurveTestDone { get; set; } = false;
        public static bool IsTripCommandDone { get; set; } = false;
        public static bool IsCommissioningResultSuccessful { get; set; } = false;
        /// <summary>
        /// Until assigned this holds default(DateTime), DateTime.MinValue. A reader cannot tell
        /// "never set" from that value without a separate flag.
        /// </summary>
        public static DateTime CommissioningDate { get; set; }
        /// <summary>
        /// Null until some caller assigns it. Nothing in this class reads it, and the format
        /// strings above are applied elsewhere with whatever culture that code chooses.
        /// </summary>
        public static CultureInfo SystemsCulture { get; set; }

        /// <summary>
        /// Null until set. It is independent of UserInformationForReport further down; setting one
        /// leaves the other unchanged.
        /// </summary>
        public static UserProfile CurrentUserProfile { get; set; }

        /// <summary>
        /// Creates one ProductDto on the first call and hands out that same instance on every later
        /// call. Changes any caller makes to it are therefore visible to all, and there is no way
        /// to swap in a different instance.
        /// </summary>
        public static ProductDto GetProduct()
        {
            if (_prod == null)
            {
                _prod = new ProductDto();
            }

            return _prod;
        }
        /// <summary>
        /// SoftwareVersion and SoftwareLanguage are null until assigned. Nothing in this class
        /// derives them.
        /// </summary>
        public static ApplicationVersion SoftwareVersion { get; set; }
        public static ApplicationLanguage SoftwareLanguage { get; set; }
        /// <summary>
        /// The only string property with a default; it stays "EN" until a caller assigns another
        /// value.
        /// </summary>
        public static string SelectedLanguage { get; set; } = "EN";
        public static bool IsCommissioningSelected { get; set; }
        /// <summary>
        /// Starts false and is never changed inside this class.
        /// </summary>
        public static bool ShouldDisplayChapter7 { get; set; } = false;
        /// <summary>
        /// Null until set, like every reference-typed property here that lacks an initializer.
        /// </summary>
        public static ProductInformationItem DeviceSelected { get; set; }
        public static string SelectedEnclosureLevelNames { get; set; }
        public static int SelectedEnclosureIdentifier { get; set; }
        /// <summary>
        /// A single chosen project. It is separate from the dictionary returned by
        /// CommissioningProjectList: setting this does not add it there, and replacing that
        /// dictionary does not clear this.
        /// </summary>
        public static BrarorenCadProject SelectedBrarorenCadProject { get; set; }
        /// <summary>
        /// Null until assigned. It is not built from the category constants above, so the two can
        /// list different categories.
        /// </summary>
        public static List<EventCategory> EventCategoryList { get; set; }
        /// <summary>
        /// These three dictionaries are null until assigned, and nothing in this class fills them.
        /// Callers must set them before reading entries.
        /// </summary>
        public static Dictionary<string, string> ActiveAlarmDetails { get; set; }
        public static Dictionary<string, string> ActiveAlarmTableA { get; set; }
        public static Dictionary<string, string> ActiveAlarmTableAMccb { get; set; }
        public static bool UserSoftwareUpdateOption { get; set; }

        /// <summary>
        /// Returns the base section table, building it on first call, and the same dictionary
        /// instance every time after. A caller that adds or removes entries changes it for
        /// everyone. It has no SETTINGS MEASURE or CUSTOM ALARM key: indexing with those throws
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<string, List<EventSectionSize>> EventSectionSize()
        {
            // The null check is the only guard: the table is built when the field is null and
            // reused otherwise.
            if (_eventSectionSize == null)
            {
                InitSectionSize();
            }
            return _eventSectionSize;
        }
 
        /// <summary>
        /// Same lazy pattern for the larger table: every category of the base table plus SETTINGS
        /// MEASURE and CUSTOM ALARM, with extra MEAS_ sections in ALARM, DIAGNOSTIC, ERROR and
        /// OPERATION. The two tables are distinct objects built by separate methods.
        /// </summary>
        public static Dictionary<string, List<EventSectionSize>> EventSectionSizeForEnergy()
        {
            if (_eventSectionSizeEnergy == null)
            {
                InitSectionSizeForEnergy();
            }
            return _eventSectionSizeEnergy;
        }

        /// <summary>
        /// Builds eleven categories. Dictionary.Add throws ArgumentException on a repeated key, so
        /// each category may be added once; to give it another section, extend its list instead.
        /// LogSectionId values are unique across the whole table: 1 to 16, then 22, 23, 24, 26, 27,
        /// 29 and 30. Ids 17 to 21, 25 and 28 are unused.
        /// </summary>
        private static void InitSectionSizeForEnergy()
        {
            // The field is assigned before any Add runs. If a later Add threw, the field would
            // keep a partly filled table, and the accessor's null check would return that on every
            // later call.
            _eventSectionSizeEnergy = new Dictionary<string, List<EventSectionSize>>();

            // ALARM gains MEAS_ALARM, id 22, beside the PROT_ and BATT_ sections with ids 1 and 2.
            // All three have Size 75, so the category's Sizes sum to 225, against 150 in the base
            // table.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameAlarm,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_ALARM", Size = 75, LogSectionId = 1 },
                    new EventSectionSize() { Name = "BATT_ALARM", Size = 75, LogSectionId = 2 },
                    new EventSectionSize() { Name = "MEAS_ALARM", Size = 75, LogSectionId = 22 }
                });

            // The only category with four sections, each of Size 20. MEAS_BT_DIAGNOSTIC takes id
            // 30, apart from the other MEAS_ ids in the 22 to 29 range.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameDiagnostic,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_DIAGNOSTIC", Size = 20, LogSectionId = 3 },
                    new EventSectionSize() { Name = "BATT_DIAGNOSTIC", Size = 20, LogSectionId = 4 },
                    new EventSectionSize() { Name = "MEAS_DIAGNOSTIC", Size = 20, LogSectionId = 23 },
                    new EventSectionSize() { Name = "MEAS_BT_DIAGNOSTIC", Size = 20,  LogSectionId = 30 }
                });

            // MEAS_ERROR takes id 24; the PROT_ and BATT_ entries match the base table exactly.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameError,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_ERROR", Size = 30, LogSectionId = 5 },
                    new EventSectionSize() { Name = "BATT_ERROR", Size = 30, LogSectionId = 6 },
                    new EventSectionSize() { Name = "MEAS_ERROR", Size = 30, LogSectionId = 24 }
                });

            // Identical to the base table's entry: two sections of Size 200 and no MEAS_ section.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameInternalFault,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_INTERNAL_FAULT", Size = 200, LogSectionId = 7 },
                    new EventSectionSize() { Name = "BATT_INTERNAL_FAULT", Size = 200, LogSectionId = 8 }
                });

            // MEAS_OPERATION takes id 26. No section in either table uses id 25.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameOperation,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_OPERATION", Size = 75, LogSectionId = 9 },
                    new EventSectionSize() { Name = "BATT_OPERATION", Size = 75, LogSectionId = 10 },
                    new EventSectionSize() { Name = "MEAS_OPERATION", Size = 75, LogSectionId = 26 }
                });

            // Same two sections as the base table, ids 11 and 12.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameProductTest,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_PRODUCT_TEST", Size = 10, LogSectionId = 11 },
                    new EventSectionSize() { Name = "BATT_PRODUCT_TEST", Size = 10, LogSectionId = 12 }
                });

            // List order does not follow id order: DEV's ids 15 and 16 come before SETTINGS
            // PROTECTION's 13 and TRIP's 14. Find a section by LogSectionId, not by position.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameDev,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_DEV", Size = 100, LogSectionId = 15 },
                    new EventSectionSize() { Name = "BATT_DEV", Size = 100, LogSectionId = 16 }
                });

            // A single section with id 13 and Size 50, the same as the base table.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameSettingsProtection,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_SETTINGS_PROTECTION", Size = 50, LogSectionId = 13 }
                });

            // Present only in this table: one section, id 27, Size 10.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameSettingsMeasure,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "MEAS_SETTINGS_MEASURE", Size = 10, LogSectionId = 27 }
                });

            // BODY_TRIP keeps id 14 and Size 50 in both tables.
            _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameTrip,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "BODY_TRIP", Size = 50, LogSectionId = 14 }
                });
            
              // Present only in this table: MEAS_CUSTOM_ALARM with id 29 and Size 75.
              _eventSectionSizeEnergy.Add(
                ConstantLogCategoryNameCustomAlarm,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "MEAS_CUSTOM_ALARM", Size = 75, LogSectionId = 29 }
                });
        }

        /// <summary>
        /// Builds nine categories with PROT_ and BATT_ sections only, using ids 1 to 16 with none
        /// skipped. Every entry equals the same-named entry in the Energy table. Changing a shared
        /// section's Size or id therefore means editing both methods, or the two tables drift
        /// apart.
        /// </summary>
        private static void InitSectionSize()
        {
            _eventSectionSize = new Dictionary<string, List<EventSectionSize>>();

            // Two sections of Size 75 each, ids 1 and 2. The Energy version adds a third.
            _eventSectionSize.Add(
                ConstantLogCategoryNameAlarm,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_ALARM", Size = 75, LogSectionId = 1 },
                    new EventSectionSize() { Name = "BATT_ALARM", Size = 75, LogSectionId = 2 }
                });

            // DIAGNOSTIC here has two sections of Size 20. The Energy version has four.
            _eventSectionSize.Add(
                ConstantLogCategoryNameDiagnostic,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_DIAGNOSTIC", Size = 20, LogSectionId = 3 },
                    new EventSectionSize() { Name = "BATT_DIAGNOSTIC", Size = 20, LogSectionId = 4 }
                });

            _eventSectionSize.Add(
                ConstantLogCategoryNameError,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_ERROR", Size = 30, LogSectionId = 5 },
                    new EventSectionSize() { Name = "BATT_ERROR", Size = 30, LogSectionId = 6 }
                });

            _eventSectionSize.Add(
                ConstantLogCategoryNameInternalFault,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_INTERNAL_FAULT", Size = 200, LogSectionId = 7 },
                    new EventSectionSize() { Name = "BATT_INTERNAL_FAULT", Size = 200, LogSectionId = 8 }
                });

            _eventSectionSize.Add(
                ConstantLogCategoryNameOperation,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_OPERATION", Size = 75, LogSectionId = 9 },
                    new EventSectionSize() { Name = "BATT_OPERATION", Size = 75, LogSectionId = 10 }
                });

            _eventSectionSize.Add(
                ConstantLogCategoryNameProductTest,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_PRODUCT_TEST", Size = 10, LogSectionId = 11 },
                    new EventSectionSize() { Name = "BATT_PRODUCT_TEST", Size = 10, LogSectionId = 12 }
                });

            _eventSectionSize.Add(
                ConstantLogCategoryNameDev,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_DEV", Size = 100, LogSectionId = 15 },
                    new EventSectionSize() { Name = "BATT_DEV", Size = 100, LogSectionId = 16 }
                });

            // SETTINGS PROTECTION and TRIP each hold a single section, ids 13 and 14, identical to
            // the Energy table.
            _eventSectionSize.Add(
                ConstantLogCategoryNameSettingsProtection,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "PROT_SETTINGS_PROTECTION", Size = 50, LogSectionId = 13 }
                });

            _eventSectionSize.Add(
                ConstantLogCategoryNameTrip,
                new List<EventSectionSize>()
                {
                    new EventSectionSize() { Name = "BODY_TRIP", Size = 50, LogSectionId = 14 }
                });
        }

        /// <summary>
        /// Returns, per category, a list pairing each LogId with a map from a raw value as text to
        /// the label to show. The table is built once on first call. LogId and raw value are both
        /// strings compared by ordinal equality, so a raw 1 must be looked up as "1"; "01" or "1.0"
        /// finds nothing.
        /// </summary>
        public static Dictionary<string, List<EventDataInterpretation>> EventSectionDataInterpretations()
        {
            if (_eventSectionDataInterpretations == null)
            {
                InitSectionDataInterpretations();
            }
            return _eventSectionDataInterpretations;
        }

        /// <summary>
        /// Six categories get entries. TRIP, DEV, INTERNAL FAULT, PRODUCT TEST and CUSTOM ALARM
        /// have none, so callers must expect those keys to be missing. Each category holds a List,
        /// not a dictionary, so nothing enforces unique LogIds within it; keep them unique by hand.
        /// </summary>
        private static void InitSectionDataInterpretations()
        {
            _eventSectionDataInterpretations = new Dictionary<string, List<EventDataInterpretation>>();

            // Mostly two-state maps (0 Off, 1 On) and three-state maps (0 Off, 1 Alarm, 2 Trip).
            // LogId "4" is the widest, with seven values from 0 to 6. LogId "38" starts at "1" and
            // has no "0" entry, so a raw 0 there has no label.
            _eventSectionDataInterpretations.Add(
                ConstantLogCategoryNameSettingsProtection,
                new List<EventDataInterpretation>()
                {
                    new EventDataInterpretation() { LogId = "1", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "4", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Thermal image" }, { "1", "SI I0.02t" }, { "2", "VI It" }, { "3", "EI I2t" }, { "4", "EI I3t" }, { "5", "HVF I4t" }, { "6", "I2t" } } },
                    new EventDataInterpretation() { LogId = "5", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "8", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "9", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "11", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "12", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "14", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "15", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Ground Off" }, { "1", "Ground 3P" }, { "2", "Ground 4P" } } },
                    new EventDataInterpretation() { LogId = "18", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "19", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "24", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "25", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "27", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "28", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "29", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "30", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "31", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "positive" }, { "1", "negative" } } },
                    new EventDataInterpretation() { LogId = "32", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "33", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "34", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "Alarm" }, { "2", "Trip" } } },
                    new EventDataInterpretation() { LogId = "35", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "38", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "1", "3F3W" }, { "2", "3F4W" } } },
                    new EventDataInterpretation() { LogId = "39", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Remote Reset" }, { "1", "Tariff" }, { "2", "Inhibit" }, { "3", "Dual protection" } } },
                    new EventDataInterpretation() { LogId = "42", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Alarm only" }, { "1", "Trip" } } },
                }
                );

            // Reuses LogId numbers that also appear under SETTINGS PROTECTION, with different
            // labels. Raw "1" under LogId "5" reads Vector here, while the protection table gives
            // On. LogId "12" has five values, 0 to 4.
            _eventSectionDataInterpretations.Add(
                ConstantLogCategoryNameSettingsMeasure,
                new List<EventDataInterpretation>()
                {
                    new EventDataInterpretation() { LogId = "2", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "positive" }, { "1", "negative" } } },
                    new EventDataInterpretation() { LogId = "3", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "IEEE" }, { "1", "IEC" } } },
                    new EventDataInterpretation() { LogId = "4", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "L1L2L3" }, { "1", "L1L3L2" } } },
                    new EventDataInterpretation() { LogId = "5", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Arithmetic" }, { "1", "Vector" } } },
                    new EventDataInterpretation() { LogId = "6", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "fix" }, { "1", "sliding" }, { "2", "bus sync" } } },
                    new EventDataInterpretation() { LogId = "10", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "11", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Off" }, { "1", "On" } } },
                    new EventDataInterpretation() { LogId = "12", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Standard" }, { "1", "Meter Plus" }, { "2", "Harmonics" }, { "3", "Advanced" }, { "4", "Ultimate" } } },
                });

            // All three LogIds here share the same INACTIVE, WARN, ACTIVE three-state map, which
            // OPERATION LogId "1" also uses.
            _eventSectionDataInterpretations.Add(
                ConstantLogCategoryNameAlarm,
                new List<EventDataInterpretation>()
                {
                    new EventDataInterpretation() { LogId = "12", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "INACTIVE" }, { "1", "WARN" }, { "2", "ACTIVE" } } },
                    new EventDataInterpretation() { LogId = "13", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "INACTIVE" }, { "1", "WARN" }, { "2", "ACTIVE" } } },
                    new EventDataInterpretation() { LogId = "24", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "INACTIVE" }, { "1", "WARN" }, { "2", "ACTIVE" } } }
                });

            // LogId "20" maps 0 to 8 onto nine knob names, and LogId "22" maps 0 to 5 onto six
            // button names. Raw values outside those ranges have no label.
            _eventSectionDataInterpretations.Add(
                ConstantLogCategoryNameError,
                new List<EventDataInterpretation>()
                {
                    new EventDataInterpretation() { LogId = "20", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Knob Ir1" }, { "1", "Knob Ir2" }, { "2", "Knob tr" }, { "3", "Knob Isd" }, { "4", "Knob tsd" }, { "5", "Knob Ii" }, { "6", "Knob Ig" }, { "7", "Knob tg" }, { "8", "Knob N" } } },
                    new EventDataInterpretation() { LogId = "22", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "Left button" }, { "1", "Right button" }, { "2", "Up button" }, { "3", "Down button" }, { "4", "Home button" }, { "5", "Ok button" } } }
                });

            // OPERATION has a single entry, LogId "1", with the three-state INACTIVE, WARN, ACTIVE
            // map.
            _eventSectionDataInterpretations.Add(
                ConstantLogCategoryNameOperation,
                new List<EventDataInterpretation>()
                {
                    new EventDataInterpretation() { LogId = "1", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "INACTIVE" }, { "1", "WARN" }, { "2", "ACTIVE" } } }
                });

            // The keys of LogId "6" line up with LogSectionId values in the section tables. 1 and
            // 2 label the PROT_ and BATT_ ALARM sections as Alarm #1 and #2. 22 labels MEAS_ALARM
            // as Alarm #3, 27 labels MEAS_SETTINGS_MEASURE as Settings #2, 29 labels
            // MEAS_CUSTOM_ALARM as Alarm #4, and 30 labels MEAS_BT_DIAGNOSTIC as Diagnostic #4.
            // Keys 17 to 21 read None. A section id added or renumbered there needs a matching
            // label here.
            _eventSectionDataInterpretations.Add(
                ConstantLogCategoryNameDiagnostic,
                new List<EventDataInterpretation>()
                {
                    new EventDataInterpretation() { LogId = "6", RealDataAndWhatToDisplay = new Dictionary<string, string>() { { "0", "None" }, { "1", "Alarm #1" }, { "2", "Alarm #2" }, { "3", "Diagnostic #1" },
                        { "4", "Diagnostic #2" }, { "5", "Error #1" }, { "6", "Error #2" }, { "7", "Internal Fault #1" }, { "8", "Internal Fault #2" }, { "9", "Operation #1" }, { "10", "Operation #2" },
                        { "11", "Product Test #1" }, { "12", "Product Test #2" }, { "13", "Settings #1" }, { "14", "Trip #1" }, { "15", "Dev #1" }, { "16", "Dev #2" }, { "17", "None" },
                        { "18", "None" }, { "19", "None" }, { "20", "None" }, { "21", "None" }, { "22", "Alarm #3" }, { "23", "Diagnostic #3" }, { "24", "Error #3" }, { "25", "Internal Fault #3" },
                        { "26", "Operation #3" }, { "27", "Settings #2" }, { "28", "Dev #3" }, { "29", "Alarm #4" }, { "30", "Diagnostic #4" }, { "31", "Internal Fault #4" }, { "32", "History #1" }, { "33", "History #2" } }
                    }
                });
        }

        /// <summary>
        /// Per category, a list pairing a LogId with a multiplier for its raw value and, for some
        /// entries, a .NET numeric format string. A raw 123 under ALARM LogId "3" becomes 12.3,
        /// which "F1" renders as "12.3". Built once on first call and shared like the other tables.
        /// </summary>
        public static Dictionary<string, List<EventDataCalculation>> EventSectionDataCalculations()
        {
            if (_eventSectionDataCalculations == null)
            {
                InitSectionDataCalculations();
            }
            return _eventSectionDataCalculations;
        }

        /// <summary>
        /// Five categories: ALARM, ERROR, SETTINGS PROTECTION, TRIP and CUSTOM ALARM. Multipliers
        /// are doubles, so a product such as 3 × 0.1 comes out as 0.30000000000000004. A format
        /// string rounds that away when applied; entries without one have no StringFormat set.
        /// </summary>
        private static void InitSectionDataCalculations()
        {
            _eventSectionDataCalculations = new Dictionary<string, List<EventDataCalculation>>();

            // LogIds "3" and "4" format with "F1". LogId "5" uses the same 0.1 multiplier but sets
            // no format string.
            _eventSectionDataCalculations.Add(
                ConstantLogCategoryNameAlarm,
                new List<EventDataCalculation>()
                {
                    new EventDataCalculation() { LogId = "3", MultiplierToApplyToData = 0.1, StringFormat = OneDigitFixedPointFormatSpecifier },
                    new EventDataCalculation() { LogId = "4", MultiplierToApplyToData = 0.1, StringFormat = OneDigitFixedPointFormatSpecifier },
                    new EventDataCalculation() { LogId = "5", MultiplierToApplyToData = 0.1 }
                });


            // 0.015625 is exactly 1/64 and exactly representable as a double, so the product has
            // no rounding error: raw 320 gives exactly 5.
            _eventSectionDataCalculations.Add(
                ConstantLogCategoryNameError,
                new List<EventDataCalculation>()
                {
                    new EventDataCalculation() { LogId = "21", MultiplierToApplyToData = 0.015625 }
                });

            // LogId "2" scales by 0.0001 and formats with "F": raw 12345 becomes 1.2345 and prints
            // "1.23" under a culture with two default decimals. LogIds "6" and "10" halve the raw
            // value, so raw 7 gives 3.5, shown "3.5". LogId "16" turns raw 1234 into 12.34, shown
            // "12.3".
            _eventSectionDataCalculations.Add(
                ConstantLogCategoryNameSettingsProtection,
                new List<EventDataCalculation>()
                {
                    new EventDataCalculation() { LogId = "2", MultiplierToApplyToData = 0.0001, StringFormat = FixedPointFormatSpecifier},
                    new EventDataCalculation() { LogId = "3", MultiplierToApplyToData = 0.001, StringFormat = OneDigitFixedPointFormatSpecifier },
                    new EventDataCalculation() { LogId = "6", MultiplierToApplyToData = 0.5, StringFormat = OneDigitFixedPointFormatSpecifier },
                    new EventDataCalculation() { LogId = "10", MultiplierToApplyToData = 0.5, StringFormat = OneDigitFixedPointFormatSpecifier },
                    new EventDataCalculation() { LogId = "16", MultiplierToApplyToData = 0.01, StringFormat = OneDigitFixedPointFormatSpecifier },
                    new EventDataCalculation() { LogId = "37", MultiplierToApplyToData = 0.5 }
                });

            // None of these entries has a format string. The TRIP LogIds here (22, 35, 36), in the
            // MsbLsb table (1 to 4) and in the error-number table (14) do not overlap.
            _eventSectionDataCalculations.Add(
                ConstantLogCategoryNameTrip,
                new List<EventDataCalculation>()
                {
                    new EventDataCalculation() { LogId = "22", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "35", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "36", MultiplierToApplyToData = 0.1 }
                });

            // LogIds "17" to "38" halve the raw value. "83" to "94", "104", "105" and "130" to
            // "133" scale by 0.01, and "95" to "103" plus "134" by 0.1. The list is not in numeric
            // order, so search by LogId rather than by position. No entry sets a StringFormat.
            _eventSectionDataCalculations.Add(
                ConstantLogCategoryNameCustomAlarm,
                new List<EventDataCalculation>()
                {
                    new EventDataCalculation() { LogId = "17", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "18", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "19", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "20", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "21", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "22", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "23", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "24", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "25", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "26", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "27", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "28", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "29", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "30", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "31", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "32", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "33", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "34", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "35", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "36", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "37", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "38", MultiplierToApplyToData = 0.5 },
                    new EventDataCalculation() { LogId = "83", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "84", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "85", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "86", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "87", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "88", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "89", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "90", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "91", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "92", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "93", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "94", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "130", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "131", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "132", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "133", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "95", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "96", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "97", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "98", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "99", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "100", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "101", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "102", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "103", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "134", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "104", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "105", MultiplierToApplyToData = 0.01 }
                });

        }

        /// <summary>
        /// Lazy accessor for a separate table that is not merged with or backed by the general one.
        /// LogIds 17 to 38 appear in both with different multipliers, 0.1 here and 0.5 there, so
        /// raw 100 becomes 10 or 50 depending on which accessor the caller picks.
        /// </summary>
        public static Dictionary<string, List<EventDataCalculation>> EventSectionDataCalculationsForMccbCustomAlarms()
        {
            if (_eventSectionDataCalculationsForMccbCustomAlarms == null)
            {
                InitSectionDataCalculationsForMccbCustomAlarms();
            }
            return _eventSectionDataCalculationsForMccbCustomAlarms;
        }

        /// <summary>
        /// Scaling used instead of the general CUSTOM ALARM entries when the device is an MCCB. Log
        /// ids 1 to 82 and 95 to 121 scale by 0.1, and 83 to 94 and 104 to 105 by 0.01, so raw 5000
        /// becomes 500 or 50.
        /// </summary>
        private static void InitSectionDataCalculationsForMccbCustomAlarms()
        {
            // A single CUSTOM ALARM key. LogIds 130 to 133 are listed between 94 and 95 and scale
            // by 0.01. "134", present in the general table, has no entry here, and no LogId from
            // 122 to 129 appears in either table.
            _eventSectionDataCalculationsForMccbCustomAlarms = new Dictionary<string, List<EventDataCalculation>>();

            _eventSectionDataCalculationsForMccbCustomAlarms.Add(
                ConstantLogCategoryNameCustomAlarm,
                new List<EventDataCalculation>()
                {
                    new EventDataCalculation() { LogId = "1", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "2", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "3", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "4", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "5", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "6", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "7", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "8", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "9", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "10", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "11", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "12", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "13", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "14", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "15", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "16", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "17", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "18", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "19", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "20", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "21", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "22", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "23", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "24", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "25", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "26", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "27", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "28", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "29", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "30", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "31", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "32", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "33", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "34", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "35", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "36", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "37", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "38", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "39", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "40", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "41", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "42", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "43", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "44", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "45", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "46", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "47", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "48", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "49", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "50", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "51", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "52", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "53", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "54", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "55", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "56", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "57", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "58", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "59", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "60", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "61", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "62", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "63", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "64", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "65", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "66", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "67", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "68", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "69", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "70", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "71", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "72", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "73", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "74", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "75", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "76", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "77", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "78", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "79", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "80", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "81", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "82", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "83", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "84", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "85", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "86", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "87", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "88", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "89", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "90", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "91", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "92", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "93", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "94", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "130", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "131", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "132", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "133", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "95", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "96", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "97", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "98", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "99", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "100", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "101", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "102", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "103", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "104", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "105", MultiplierToApplyToData = 0.01 },
                    new EventDataCalculation() { LogId = "106", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "107", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "108", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "109", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "110", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "111", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "112", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "113", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "114", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "115", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "116", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "117", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "118", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "119", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "120", MultiplierToApplyToData = 0.1 },
                    new EventDataCalculation() { LogId = "121", MultiplierToApplyToData = 0.1 }
                });
        }

        /// <summary>
        /// Keyed by an int alarm bit instead of a category name and LogId string; each value
        /// repeats its key in AlarmBit. Only bits 5, 6, 7 and 191 have entries, so other bits need
        /// TryGetValue or ContainsKey. Indexing them directly throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, ActiveAlarmDataCalculation> ActiveAlarmDataCalculations()
        {
            if (_activeAlarmDataCalculations == null)
            {
                InitActiveAlarmDataCalculations();
            }
            return _activeAlarmDataCalculations;
        }

        private static void InitActiveAlarmDataCalculations()
        {
            // The collection initializer calls Add for each pair, so a repeated key throws here
            // just as an explicit Add would. Keep AlarmBit equal to its key when adding entries.
            // Bit 5 scales by 0.01 with "F", so raw 1234 prints "12.34" under two default
            // decimals. Bits 6, 7 and 191 scale by 0.1 with "F1", so raw 1234 prints "123.4".
            _activeAlarmDataCalculations = new Dictionary<int, ActiveAlarmDataCalculation>()
            {
                {
                    5,
                    new ActiveAlarmDataCalculation() { AlarmBit = 5, MultiplierToApplyToData = 0.01, StringFormat = FixedPointFormatSpecifier }
                },
                {
                    6,
                    new ActiveAlarmDataCalculation() { AlarmBit = 6, MultiplierToApplyToData = 0.1, StringFormat = OneDigitFixedPointFormatSpecifier }

                },
                {
                    7,
                    new ActiveAlarmDataCalculation() { AlarmBit = 7, MultiplierToApplyToData = 0.1, StringFormat = OneDigitFixedPointFormatSpecifier }

                },
                {
                    191,
                    new ActiveAlarmDataCalculation() { AlarmBit = 191, MultiplierToApplyToData = 0.1, StringFormat = OneDigitFixedPointFormatSpecifier }

                }
            };
        }


        /// <summary>
        /// Per category, a list of LogId strings; only ALARM, OPERATION and TRIP have keys.
        /// Membership in a List&lt;string&gt; compares whole strings, so "057" does not match "57",
        /// and each Contains call scans the list.
        /// </summary>
        public static Dictionary<string, List<string>> EventSectionDataErrorNumbers()
        {
            if (_eventSectionDataErrorNumbers == null)
            {
                InitSectionDataErrorNumbers();
            }
            return _eventSectionDataErrorNumbers;
        }
        /// <summary>
        /// Adds ALARM with "9", OPERATION with "57" to "59", and TRIP with "14". As elsewhere, a
        /// category added twice would make Add throw on the first access.
        /// </summary>
        private static void InitSectionDataErrorNumbers()
        {
            _eventSectionDataErrorNumbers = new Dictionary<string, List<string>>();

            _eventSectionDataErrorNumbers.Add(
                ConstantLogCategoryNameAlarm,
                new List<string>()
                {
                    "9"
                });

            _eventSectionDataErrorNumbers.Add(
                ConstantLogCategoryNameOperation,
                new List<string>()
                {
                    "57", "58", "59"
                });
            
            _eventSectionDataErrorNumbers.Add(
                ConstantLogCategoryNameTrip,
                new List<string>()
                {
                    "14"
                });
        }

        /// <summary>
        /// Only TRIP has a key, holding LogIds "1" to "4". Every other category is absent, so
        /// callers need ContainsKey or TryGetValue before reading.
        /// </summary>
        public static Dictionary<string, List<string>> EventSectionDataMsbLsb()
        {
            if (_eventSectionDataMsbLsb == null)
            {
                InitSectionDataMsbLsb();
            }
            return _eventSectionDataMsbLsb;
        }
        /// <summary>
        /// Builds the single TRIP entry. Adding another category means a separate Add with its own
        /// key.
        /// </summary>
        private static void InitSectionDataMsbLsb()
        {
            _eventSectionDataMsbLsb = new Dictionary<string, List<string>>();

            _eventSectionDataMsbLsb.Add(
                ConstantLogCategoryNameTrip,
                new List<string>()
                {
                    "1", "2", "3", "4"
                });
        }

        /// <summary>
        /// Builds a new dictionary on every call, so callers may change their copy without
        /// affecting anyone else, at the cost of one allocation per call. "LSIR" and "LS0I" both
        /// map to "MCCB LSnI", so turning that display name back into a code is ambiguous.
        /// </summary>
        public static Dictionary<string, string> DeviceTypes()
        {
            return new Dictionary<string, string>()
            {
                {"BASIC_LI", "ACB Sentinel LI" },
                {"BASIC_LSI", "ACB Sentinel LSI" },
                {"BASIC_LSIG", "ACB Sentinel LSIG" },
                {"LSIR", "MCCB LSnI" },
                {"ENERGY_LSI", "ACB Sentinel Energy LSI" },
                {"ENERGY_LSIG", "ACB Sentinel Energy LSIG" },
                {"LS0I", "MCCB LSnI" },
                {"LSI", "MCCB LSI" },
                {"LSIG", "MCCB LSIG" },
                {"SMART", "MCCB Energy" }
            };
        }

        /// <summary>
        /// Also rebuilt per call. "Frame 0" to "Frame 3" get new display names, while the P codes
        /// map to themselves. A key not listed throws with the indexer, so an unknown frame has no
        /// fallback name here.
        /// </summary>
        public static Dictionary<string, string> FrameSizeDisplay()
        {
            return new Dictionary<string, string>()
            {
                {"Frame 0", "ACB HW1" },
                {"Frame 1", "ACB HW2" },
                {"Frame 2", "ACB HW4" },
                {"Frame 3", "ACB HW6" },
                {"P1", "P1" },
                {"P2", "P2" },
                {"P3", "P3" },
                {"P4", "P4" },
                {"P4 lite", "P4 lite" }
            };
        }

        /// <summary>
        /// Rebuilt per call. "H3+" gains a prefix in its display text, while "HW+" maps to itself.
        /// </summary>
        public static Dictionary<string, string> ProductRange()
        {
            return new Dictionary<string, string>()
            {
                {"H3+", "MCCB H3+" },
                {"HW+", "HW+" },
            };
        }

        /// <summary>
        /// Returns the shared project dictionary, creating an empty one on the first call or after
        /// SetCommissioningProjectList stored null. Callers get the live object, so adding to it
        /// changes what every later call returns.
        /// </summary>
        public static Dictionary<string, BrarorenCadProject> CommissioningProjectList()
        {
            if (_loadedProjects == null)
            {
                _loadedProjects = new Dictionary<string, BrarorenCadProject>();
            }

            return _loadedProjects;
        }

        /// <summary>
        /// Built once and shared; holds number strings that are not in numeric order, with "134"
        /// between "97" and "98". Because it is a List, Contains checks exact text and scans
        /// element by element. A caller that adds to it changes it for every later caller.
        /// </summary>
        public static List<string> ListOfOverAlarmsOnOption2()
        {
            if (_listOfOverAlarmsOnOption2 == null)
            {
                _listOfOverAlarmsOnOption2 = new List<string>()
                {
                    "1","2","3","4","5","10","11","12","13","14","15","17","18","19","20","25","26","27","28","29","31","32","33","34","39","40","41","42","43","44","45","46","51","52","53","54","59","60","61","62","67","68","69","70","75","76","77","78","95","96","97","134","98","99","100","101","102","103","104","106","107","108","109","110","116","118","120"
                };
            }
            return _listOfOverAlarmsOnOption2;
        }
        /// <summary>
        /// Replaces the shared dictionary with the caller's own object, which later calls hand out
        /// as is, so edits through either reference affect the same dictionary. Passing null makes
        /// the next CommissioningProjectList call create a fresh empty one.
        /// </summary>
        public static void SetCommissioningProjectList(Dictionary<string, BrarorenCadProject> value)
        {
            _loadedProjects = value;
        }

        /// <summary>
        /// Independent of CurrentUserProfile; it is null until set here or through
        /// SetUserInfoForReport.
        /// </summary>
        public static UserProfile UserInformationForReport { get; set; }
        
        /// <summary>
        /// Same effect as assigning UserInformationForReport directly: it stores the reference
        /// given, null included, and later changes to that object show through the property.
        /// </summary>
        public static void SetUserInfoForReport(UserProfile up)
        {
            UserInformationForReport = up;
        }
    }
}
