/*
 * Reads identification, status and event data from a connected device through the injected device
 * manager and writes the results onto the shared product object returned by
 * ConstantsProperties.GetProduct(). Event reading walks a fixed list of categories and, after each
 * one, stops early if the device is disconnected or a stop was requested through two flags that
 * the stop and reset methods set and clear together. Only a complete pass ends with FilterEvents,
 * which derives ImportantEvents from the gathered events. Identification reads fetch a batch of
 * named values and copy them only when every requested name came back, then read the indexed
 * Identification Field at indexes 0 and 2. Most read methods log and swallow exceptions, leaving
 * unassigned product fields as they were; ReadBreakerStatus lets them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Helpers;
using Braroren.Selneren.Product;
using NLog;

namespace Braroren.Selneren.Bll.Implementations
{
    /// <summary>
    /// Executes and launches all the test needs to accomplished some specific test
    /// </summary>
    public partial class ProductService : IProductService
    {
        private const char ConstantCharOne = '1';
        private const char ConstantCharZero = '0';
        private const string ConstantStringZero = "0";

        private const double ConstantDoubleZero = 0;
        private const double ConstantDoubleThousand = 1000;
        private const double ConstantDoubleISquareT = 1.83;
        private const double ConstantDoubleHoundred = 100;
        private const double ConstantDoubleSix = 6;
        private const double ConstantDoubleFifteen = 15;

        private const double ConstantDoubleZeroDotEight = 0.8;
        private const double ConstantDoubleOneDotTwo = 1.2;

        /// <summary>
        /// Display values written into product fields: N/A stands for a value that was not
        /// returned, and On/Off shows status flags.
        /// </summary>
        private const string ConstantDisplayNotApplicable = "N/A";
        private const string ConstantDisplayOn = "On";
        private const string ConstantDisplayOff = "Off";
        private const string ConstantDisplayEnable = "Enable";
        private const string ConstantDisplayDisable = "Disable";

        private const int ConstantIntZero = 0;

        /// <summary>
        /// Exposed through the AdditionalTestTime property, which returns this constant, so the
        /// value is fixed at 100 for the life of the process.
        /// </summary>
        private const int ConstantAdditionalTestTime = 100;
        private const int ConstantAdditionalOneSecondTime = 1000;

        private const int ConstantMaximumWaitingTimeForShortAndInst = 2000;
        
        /// <summary>
        /// Length of the application feature availability bit field; the bit index constants below
        /// address positions inside it.
        /// </summary>
        private const int ConstantAppFeatureAvailablilityBitFieldLength = 31;

        /// <summary>
        /// PMDIII, THDV and THDI all use bit 0, so a check on any of them reads the same bit; the
        /// remaining indexes run from 1 to 9, well inside the 31-bit field length.
        /// </summary>
        private const int ConstantPMDIIIBitIndex = 0;
        private const int ConstantTHDVBitIndex = 0;
        private const int ConstantTHDIBitIndex = 0;
        private const int ConstantHarmonicsBitIndex = 1;
        private const int ConstantMultitariffCounterBitIndex = 2 ;
        private const int ConstantUVnbaBitIndex = 3;
        private const int ConstantDipSwellBitIndex = 4;
        private const int ConstantUVOVProtectionBitIndex = 5;
        private const int ConstantUFOFProtectionBitIndex = 6;
        private const int ConstantInbaUnbaProtectionBitIndex = 7;
        private const int ConstantReversePowerProtectionBitIndex = 8;
        private const int ConstantOverheatingProtectionBitIndex = 9;

        private const string ConstantNoTripSuperiorSign = ">";
        private const double ConstantNoTripMinValue = 0;
        
        /// <summary>
        /// Every device read in this part of the class goes through this manager; it is readonly,
        /// so it stays as set by the constructor.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        private readonly IBusinessService _businessService;

        /// <summary>
        /// logger
        /// </summary>
        readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stores the Min-Max values used on tests pass or fail evaluation
        /// key : target
        /// value : Min-Max
        /// </summary>
        private Dictionary<TestTargetEnum, KeyValuePair<double, double>> _minMaxValues;

        /// <summary>
        /// additional test time used while retrieving the execution duration time
        /// </summary>
        public int AdditionalTestTime => ConstantAdditionalTestTime;

        /// <summary>
        /// execution time holder
        /// </summary>
        List<string> ExecutionTimes = new List<string>();
        
        /// <summary>
        /// Stop flags for event reading. The two stop methods set both flags, and
        /// ResetStopReadingEvents and both full-read methods clear both, so the flags always agree
        /// after any of these calls. The full reads test only _isStopReadingCategoriesRequested.
        /// </summary>
        private bool _isStopReadingCategoriesRequested = false;
        private bool IsStopEventReadingRequested = false;
       
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceManager"></param>
        /// <param name="businessService"></param>        
        public ProductService(
            IDeviceManager deviceManager, 
            IBusinessService businessService)
        {
            // Arguments are stored as given; a null device manager is only noticed when a read
            // method first calls it.
            _deviceManager = deviceManager;
            _businessService = businessService;
        }

        public void StopReadingEvents()
        {
            // Requests cancellation of a full event read; the read methods notice it at their next
            // check, which comes after the category currently being read.
            IsStopEventReadingRequested = true;
            _isStopReadingCategoriesRequested = true;
        }

        public void ResetStopReadingEvents()
        {
            // Clears a pending stop so that a later read is not cancelled at once. The full-read
            // methods also clear both flags when they start.
            IsStopEventReadingRequested = false;
            _isStopReadingCategoriesRequested = false;
        }

        /// <summary>
        /// Reads and gets all the event from device
        /// <param name="offset"></param>
        /// </summary>
        public bool ReadAllEventDataFromLibrary(int offset = 0)
        {
            // Clearing both flags here discards any stop requested before this call, so only a
            // stop issued while the read is running can cancel it.
            IsStopEventReadingRequested = false;
            _isStopReadingCategoriesRequested = false;

            // The event list is replaced rather than appended to, so events from an earlier read
            // never mix with this one; the execution time list is reset in the same way.
            ConstantsProperties.GetProduct().EventsFromDevice = new List<LibraryEvent>();
            ExecutionTimes = new List<string>();
            // Categories are read in a fixed order of seven. After each one the method returns
            // false if the device is no longer connected or a stop was requested. An early return
            // leaves whatever events were gathered so far unfiltered and does not update
            // ImportantEvents.
            ReadEvent("ALARM", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("ERROR", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("DIAGNOSTIC", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("OPERATION", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("SETTINGS PROTECTION", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("PRODUCT TEST", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("TRIP", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }            

            // Filter events
            FilterEvents();

            // Reached only when all seven categories were read without a disconnect or a stop, and
            // after ImportantEvents has been rebuilt.
            return true;
        }

        /// <summary>
        /// Reads and gets all the event from device
        /// </summary>
        public bool ReadAllEventDataFromLibraryForEnergy(int offset = 0)
        {
            // Same reset, check and filter sequence as ReadAllEventDataFromLibrary.
            IsStopEventReadingRequested = false;
            _isStopReadingCategoriesRequested = false;

            ConstantsProperties.GetProduct().EventsFromDevice = new List<LibraryEvent>();
            ExecutionTimes = new List<string>();

            ReadEvent("ALARM", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("ERROR", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("DIAGNOSTIC", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("OPERATION", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("SETTINGS PROTECTION", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            // SETTINGS MEASURE and CUSTOM ALARM are read only in this variant, after SETTINGS
            // PROTECTION, which brings the pass to nine categories before PRODUCT TEST and TRIP.
            ReadEvent("SETTINGS MEASURE", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("CUSTOM ALARM", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }
            ReadEvent("PRODUCT TEST", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            ReadEvent("TRIP", offset);
            if (IsConnected() != true || _isStopReadingCategoriesRequested == true)
            {
                return false;
            }

            // Filter events
            FilterEvents();

            // True only when all nine categories were read and the events were filtered.
            return true;
        }

       
        /// <summary>
        /// Filter casual events and essential events
        /// casual events stored on EventsFromDevivce, essential events stored on ImportantEvents
        /// </summary>
        private void FilterEvents()
        {
            // Any exception is logged with its message only, and ImportantEvents then keeps its
            // previous value if the failure happens before the assignment.
            try
            {
                // Tags are matched with ordinal, case-sensitive equality against each event's Tag.
                // Because membership is tested with Any, a tag listed twice has no extra effect.
                List<string> importantEvents = new List<string>
                {
                    "EV_ERR_039",
                    "EV_ALM_009",
                    "EV_TRI_014",
                    "EV_ERR_034",
                    "EV_ERR_036",
                    "EV_ERR_033",
                    "EV_ERR_027",
                    "EV_ERR_026",
                    "EV_TRI_015",
                    "EV_TRI_043",
                    "EV_TRI_044",
                    "EV_TRI_045",
                    "EV_TRI_046",
                    "EV_TRI_040",
                    "EV_TRI_041",
                    "EV_TRI_042",
                    "EV_TRI_037",
                    "EV_TRI_038",
                    "EV_TRI_039",
                    "EV_TRI_026",
                    "EV_TRI_036",
                    "EV_TRI_035",
                    "EV_TRI_029",
                    "EV_TRI_030",
                    "EV_TRI_031",
                    "EV_TRI_032",
                    "EV_TRI_033",
                    "EV_TRI_034",
                    "EV_TRI_022",
                    "EV_TRI_023",
                    "EV_TRI_024",
                    "EV_TRI_025",
                    "EV_TRI_027",
                    "EV_TRI_028",
                    "EV_TRI_009",
                    "EV_TRI_020",
                    "EV_TRI_021",
                    "EV_TRI_010",
                    "EV_TRI_011",
                    "EV_TRI_012",
                    "EV_TRI_013",
                    "EV_TRI_006",
                    "EV_TRI_007",
                    "EV_TRI_008",
                    "EV_TRI_001",
                    "EV_TRI_002",
                    "EV_TRI_003",
                    "EV_TRI_004",
                    "EV_ALM_013",
                    "EV_ALM_012",
                    "EV_ERR_016",
                    "EV_ERR_015",
                    "EV_ERR_014",
                    "EV_ERR_013",
                    "EV_ERR_012",
                    "EV_ERR_011",
                    "EV_ERR_010",
                    "EV_ERR_009",
                    "EV_ERR_008",
                    "EV_ERR_007",
                    "EV_ERR_006",
                    "EV_ERR_005",
                    "EV_ERR_004",
                    "EV_ERR_003",
                    "EV_ERR_002",
                    "EV_ERR_001",
                    "EV_ALM_025",
                    "EV_ALM_024",
                    "EV_ALM_023",
                    "EV_ALM_007",
                    "EV_ALM_006",
                    "EV_ALM_005",
                    "EV_ALM_004",
                    "EV_ALM_003",
                    "EV_ALM_002",
                    "EV_ALM_001",
                    "EV_ERR_005",
                    "EV_ERR_042",
                    "EV_ERR_043",
                    "EV_ERR_036"
                };

                var allEvents = ConstantsProperties.GetProduct().EventsFromDevice;
                _logger.Info( $@"filter all events count {allEvents.Count}");
                // Keeps matching events in their original order in a new list and leaves
                // EventsFromDevice itself untouched. For example, events tagged EV_ALM_001,
                // EV_OTHER and EV_TRI_014 give a two-element list. Each event is checked against
                // the whole tag list in turn.
                var events = allEvents.Where(e => importantEvents.Any(i => i.Equals(e.Tag))).ToList();
                ConstantsProperties.GetProduct().ImportantEvents = events;
                _logger.Info($@"filter important events count {events.Count}");
            }

            catch (Exception e1)
            {
                _logger.Error( e1.Message);
            }
        }

        /// <summary>
        /// stop event reading
        /// </summary>
        public void LoadingEventsStopRequested()
        {
            IsStopEventReadingRequested = true;
            _isStopReadingCategoriesRequested = true;
        }


        /// <summary>
        /// Reads device led status
        /// </summary>
        public void ReadLedStatus()
        {
            try
            {
                // Read Led status
                List<string> datasToGet = new List<string>() { "Led status common LEDs" };
                // Indexed read of the common LED status at LED index 0. The value is stored in its
                // string form without interpretation.
                List<KeyValuePair<string, object>> indexes = new List<KeyValuePair<string, object>>()
                {
                    new KeyValuePair<string, object>("LED index", 0)
                };
                var ledStatus = _deviceManager.GetIndexedData(datasToGet, indexes);
                if (ledStatus.TryGetValue("Led status common LEDs", out object value) == true)
                {
                    ConstantsProperties.GetProduct().LedStatus = value.ToString();
                }
                else
                {
                    // If the device returns no entry under this key, the status shows Off rather
                    // than keeping the previous value.
                    ConstantsProperties.GetProduct().LedStatus = ConstantDisplayOff;
                }

                // Read Trip Alarm Status and Pre Trip Alarm Status
                datasToGet = new List<string>() { "Pre Trip Alarm Status", "Trip Alarm Status" };
                // Both alarm statuses come from one batch request. Each is compared with True
                // ignoring case, so true or TRUE shows On, and any other value, including False,
                // shows Off.
                var statuses = _deviceManager.GetData(datasToGet);
                if (statuses.TryGetValue("Pre Trip Alarm Status", out value) == true)
                {
                    ConstantsProperties.GetProduct().PTASymbol = string.Compare(value.ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayOn
                        : ConstantDisplayOff;
                }
                else
                {
                    ConstantsProperties.GetProduct().PTASymbol = ConstantDisplayOff;
                }

                if (statuses.TryGetValue("Trip Alarm Status", out value) == true)
                {
                    ConstantsProperties.GetProduct().TripAlarmSymbol = string.Compare(value.ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayOn
                        : ConstantDisplayOff;
                }
                else
                {
                    ConstantsProperties.GetProduct().TripAlarmSymbol = ConstantDisplayOff;
                }

                               
            }
            catch (Exception e1)
            {
                // After an exception, fields assigned before the failure keep their new values and
                // the later ones keep their old values.
                _logger.Error(e1);
            }
        }

        /// <summary>
        /// Reads device serial number
        /// </summary>
        /// 
        public void ReadSerialNumber()
        {
            List<string> datasToGet = new List<string>();
            datasToGet.Add("Serial number");
            try
            {
                Dictionary<string, object> result = _deviceManager.GetData(datasToGet);
                // SerialNumber is updated only when the result has as many entries as were
                // requested, which here is exactly one; otherwise the previous serial number
                // stays.
                if (result.Count == datasToGet.Count)
                {
                    ConstantsProperties.GetProduct().SerialNumber = result["Serial number"].ToString() ?? "0";
                }
            }
            catch (Exception e1)
            {
                LogManager.GetCurrentClassLogger().Error(e1);
            }           
        }

        /// <summary>
        /// Reads the product code ID
        /// </summary>
        public void ReadProductCodeId()
        {
            List<string> datasToGet = new List<string> { "Identification Field" };
            List<KeyValuePair<string, object>> indexes = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("Identification Field Index", 0)
            };

            try
            {
                var identificationField = _deviceManager.GetIndexedData(datasToGet, indexes);
                // The count is compared with indexes.Count rather than datasToGet.Count. Both are
                // one here, so any single-entry result passes, and an empty result leaves
                // ProductCodeId unchanged.
                if (identificationField.Count == indexes.Count)
                {
                    if (identificationField.TryGetValue("Identification Field", out object value) == true)
                    {
                        // Trailing NUL characters are trimmed, so a value padded to a fixed width
                        // such as "AB12\0\0" becomes "AB12".
                        ConstantsProperties.GetProduct().ProductCodeId = value.ToString().TrimEnd('\0');
                    }
                    else
                    {
                        // Reached only when the single returned entry sits under a different key.
                        ConstantsProperties.GetProduct().ProductCodeId = ConstantDisplayNotApplicable;                        
                    }
                    
                }
            }
            catch (Exception e1)
            {
                LogManager.GetCurrentClassLogger().Error(e1);
            }
        }

        /// <summary>
        /// read Custom field for mccb
        /// </summary>
        public void ReadCustomFieldsForMccb()
        {
            var parameters = new List<string>();
            parameters.Add("Custom field 1");
            parameters.Add("Custom Field 2");
            try
            {
                var result = _deviceManager.GetData(parameters);
                // Both custom fields are copied only when both came back. The indexer lookups use
                // the same spellings as the request, "Custom field 1" and "Custom Field 2", which
                // differ in letter case.
                if (result.Count == parameters.Count)
                {
                    ConstantsProperties.GetProduct().CustomField1 = result["Custom field 1"].ToString().TrimEnd('\0');

                    // The second custom field is stored as LastCommissioning, with its NUL padding
                    // trimmed.
                    ConstantsProperties.GetProduct().LastCommissioning = result["Custom Field 2"].ToString().TrimEnd('\0') ?? "-";                   
                }
            }
            catch (Exception e1)
            {
                _logger.Error(e1);
            }
        }
        /// <summary>
        /// Read Device Identification information and update solution constant
        /// </summary>
        public void ReadAllIdentificationInformations()
        {
            // Ten values are requested in one call.
            var parameters = new List<string>();
            parameters.Add("Serial number");
            parameters.Add("ICU");
            parameters.Add("Body Production Day");
            parameters.Add("ICW");
            parameters.Add("Body Production Year");
            parameters.Add("Sw Version Major");
            parameters.Add("Sw Version Minor");
            parameters.Add("Sw Version Micro");
            parameters.Add("Custom field 1");
            parameters.Add("Custom Field 2");
            

            try
            {
                var result = _deviceManager.GetData(parameters);
                // Product fields are copied only when all ten values came back, so a partial
                // answer changes none of them.
                if (result.Count == parameters.Count)
                {
                    ConstantsProperties.GetProduct().SerialNumber = result["Serial number"].ToString() ?? "0";
                    ConstantsProperties.GetProduct().BreakingCapacity = result["ICU"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().ProductionDay = result["Body Production Day"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().RatedShortTimeWithstandCurrent = result["ICW"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().ProductionYear = result["Body Production Year"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().MajorVersion = result["Sw Version Major"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().MinorVersion = result["Sw Version Minor"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().MacroVersion = result["Sw Version Micro"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().CustomField1 = result["Custom field 1"].ToString().TrimEnd('\0');
                    ConstantsProperties.GetProduct().LastCommissioning = result["Custom Field 2"].ToString().TrimEnd('\0') ?? "-";
                }

                // The indexed reads below run even when the batch above was incomplete, so the
                // product code ID and the identification serial number can change independently of
                // the other fields.
                var datasToGet = new List<string> { "Identification Field" };
                var indexes = new List<KeyValuePair<string, object>>()
                {
                    new KeyValuePair<string, object>("Identification Field Index", 0)
                };

                var identificationField = _deviceManager.GetIndexedData(datasToGet, indexes);
                if (identificationField.TryGetValue("Identification Field", out object valueCode) == true)
                {
                    ConstantsProperties.GetProduct().ProductCodeId = valueCode.ToString().TrimEnd('\0');
                }
                else
                {
                    ConstantsProperties.GetProduct().ProductCodeId = ConstantDisplayNotApplicable;
                }

                // The value read at index 2 of the same Identification Field is stored as
                // IdentificationFieldSerialNumber, using the same name list with a new index list.
                indexes = new List<KeyValuePair<string, object>>()
                {
                    new KeyValuePair<string, object>("Identification Field Index", 2)
                };
                
                var identificationSerialNumber = _deviceManager.GetIndexedData(datasToGet, indexes);
                if (identificationSerialNumber.TryGetValue("Identification Field", out object value) == true)
                {
                    ConstantsProperties.GetProduct().IdentificationFieldSerialNumber = value.ToString().TrimEnd('\0');
                }
                else
                {
                    ConstantsProperties.GetProduct().IdentificationFieldSerialNumber = ConstantDisplayNotApplicable;
                }
                
            }
            catch (Exception e1)
            {
                // An exception skips the remaining reads. Fields already assigned keep their new
                // values and the rest keep their old ones.
                _logger.Error(e1);
            }
        }

        /// <summary>
        /// Read Device Identification information and update solution constant for Energy
        /// </summary>
        public void ReadAllIdentificationInformationsForEnergy()
        {
            // Same flow as ReadAllIdentificationInformations, with Body position Port State and
            // App - Bundle ID added to the batch, making twelve names.
            var parameters = new List<string>();
            parameters.Add("Serial number");
            parameters.Add("ICU");
            parameters.Add("Body Production Day");
            parameters.Add("ICW");
            parameters.Add("Body Production Year");
            parameters.Add("Sw Version Major");
            parameters.Add("Sw Version Minor");
            parameters.Add("Sw Version Micro");
            parameters.Add("Body position Port State");
            parameters.Add("Custom field 1");
            parameters.Add("Custom Field 2");
            parameters.Add("App - Bundle ID");


            try
            {
                var result = _deviceManager.GetData(parameters);
                // All twelve values must be returned before any field is copied. BodySensor and
                // AppBundleId are set only in this variant.
                if (result.Count == parameters.Count)
                {
                    ConstantsProperties.GetProduct().SerialNumber = result["Serial number"].ToString() ?? "0";
                    ConstantsProperties.GetProduct().BreakingCapacity = result["ICU"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().ProductionDay = result["Body Production Day"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().RatedShortTimeWithstandCurrent = result["ICW"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().ProductionYear = result["Body Production Year"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().MajorVersion = result["Sw Version Major"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().MinorVersion = result["Sw Version Minor"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().MacroVersion = result["Sw Version Micro"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().BodySensor = result["Body position Port State"].ToString() ?? ConstantDisplayNotApplicable;
                    ConstantsProperties.GetProduct().CustomField1 = result["Custom field 1"].ToString().TrimEnd('\0');
                    ConstantsProperties.GetProduct().LastCommissioning = result["Custom Field 2"].ToString().TrimEnd('\0') ?? "-";
                    ConstantsProperties.GetProduct().AppBundleId = result["App - Bundle ID"].ToString() ?? ConstantDisplayNotApplicable;

                }


                // As in the non-energy variant, the product code ID is read at index 0 whether or
                // not the batch succeeded.
                var datasToGet = new List<string> { "Identification Field" };
                var indexes = new List<KeyValuePair<string, object>>()
                {
                    new KeyValuePair<string, object>("Identification Field Index", 0)
                };

                var identificationField = _deviceManager.GetIndexedData(datasToGet, indexes);
                if (identificationField.TryGetValue("Identification Field", out object valueCode) == true)
                {
                    ConstantsProperties.GetProduct().ProductCodeId = valueCode.ToString().TrimEnd('\0');
                }
                else
                {
                    ConstantsProperties.GetProduct().ProductCodeId = ConstantDisplayNotApplicable;
                }

                // Index 2 supplies IdentificationFieldSerialNumber, and N/A is stored when its key
                // is missing.
                indexes = new List<KeyValuePair<string, object>>()
                {
                    new KeyValuePair<string, object>("Identification Field Index", 2)
                };

                var identificationSerialNumber = _deviceManager.GetIndexedData(datasToGet, indexes);
                if (identificationSerialNumber.TryGetValue("Identification Field", out object value) == true)
                {
                    ConstantsProperties.GetProduct().IdentificationFieldSerialNumber = value.ToString().TrimEnd('\0');
                }
                else
                {
                    ConstantsProperties.GetProduct().IdentificationFieldSerialNumber = ConstantDisplayNotApplicable;
                }

            }
            catch (Exception e1)
            {
                // After an exception, the fields copied before the failure keep their new values.
                _logger.Error(e1);
            }
        }

        /// <summary>
        /// Read the Breaker Status
        /// </summary>
        public void ReadBreakerStatus()
        {
            List<string> datasToGet = new List<string> { "Port state: AX" };
            // This call is not wrapped in try, so an exception from GetData reaches the caller and
            // BreakerStatus is left unchanged.
            var status = _deviceManager.GetData(datasToGet);

            // BreakerStatus is false when the key is missing. Otherwise it is true only when the
            // value equals True ignoring case; for example, "TRUE" gives true and "1" gives false.
            ConstantsProperties.GetProduct().BreakerStatus =
                status.TryGetValue("Port state: AX", out object value) == true
                    ? string.Compare(value.ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                    : false;
        }
    }
}
