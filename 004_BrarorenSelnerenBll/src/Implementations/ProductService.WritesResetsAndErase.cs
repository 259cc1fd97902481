/*
 * Reads settings from the device and writes them back through `_deviceManager`. Writes go out as
 * lists of name/value pairs, either through `SetData` or as the payload of a named `SendCommand`.
 * Reads request a fixed list of property names from `GetData` and copy the answers onto the shared
 * product object returned by `ConstantsProperties.GetProduct()`. They do so only when the answer
 * holds as many entries as were requested. Erase and reset methods send one named command per
 * selected flag, in a fixed order. `EditTimestampUser` chains into
 * `ResetMaintenanceDateForAcbEnergy`, which rewrites the maintenance indicator only on ACB energy
 * products.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using NLog;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Returns a finite value to use in place of an unbounded minimum or maximum for the given
        /// target. Some targets get a fixed 600 or 80. Others are taken from the entry that
        /// `_minMaxValues` holds for a related target, using its `Key` or its `Value`, sometimes
        /// multiplied by `ConstantDoubleISquareT`. A target not named in the switch returns 0.
        /// </summary>
        protected double GetMinOrMaxValueInsteadOfPositiveInfinite(TestTargetEnum target)
        {
            // Targets without a case keep this 0, which the final infinity check leaves unchanged.
            double value = 0;
            switch (target)
            {
                case TestTargetEnum.MinEvenTime:
                    value = 600d;
                    break;
                case TestTargetEnum.MaxEvenTime:
                    value = 600d;
                    break;
                case TestTargetEnum.MaxEvenPower:
                    // Built from the `Value` of the `MaxEvenTime` entry, not from this target's
                    // own entry. For example, a stored `Value` of 2 gives 2 ×
                    // `ConstantDoubleISquareT`. If that product is positive infinity, the check
                    // after the switch replaces it.
                    value = _minMaxValues[TestTargetEnum.MaxEvenTime].Value * ConstantDoubleISquareT;
                    break;
                case TestTargetEnum.MinEvenPower:
                    value = 80d;
                    break;
                case TestTargetEnum.MinEvenLongDelay:
                    // Uses the `Key` half of this target's own entry, and falls back to 80 only
                    // when that `Key` is positive infinity.
                    value = _minMaxValues[TestTargetEnum.MinEvenLongDelay].Key;
                    if (double.IsPositiveInfinity(value))
                    {
                        value = 80d;
                    }
                    break;
                case TestTargetEnum.MinOddTime:
                    value = 600d;
                    break;
                case TestTargetEnum.MaxOddTime:
                    value = 600d;
                    break;
                case TestTargetEnum.MaxOddPower:
                    // Unlike `MaxEvenPower`, this copies the `MaxOddTime` entry's `Value` without
                    // scaling it.
                    value = _minMaxValues[TestTargetEnum.MaxOddTime].Value;
                    break;
                case TestTargetEnum.MinOddTime2:
                    value = 600d;
                    break;
                case TestTargetEnum.MaxOddTime2:
                    // Reads the entry of `MinOddTime2` rather than this target's own entry, then
                    // scales it by `ConstantDoubleISquareT` as `MaxEvenPower` does.
                    value = _minMaxValues[TestTargetEnum.MinOddTime2].Value * ConstantDoubleISquareT;
                    break;
                case TestTargetEnum.MinOddPower2:
                    value = 80d;
                    break;
                case TestTargetEnum.MinOddLongDelay:
                    value = _minMaxValues[TestTargetEnum.MinOddLongDelay].Key;
                    if (double.IsPositiveInfinity(value))
                    {
                        value = 80d;
                    }
                    break;
            }
            // Catch-all for the three cases that copy a `_minMaxValues` value without their own
            // infinity check (`MaxEvenPower`, `MaxOddPower`, `MaxOddTime2`). Negative infinity and
            // NaN are not replaced.
            if (double.IsPositiveInfinity(value))
            {
                value = ConstantDoubleHoundred;
            }
            return value;
        }

        /// <summary>
        /// Writes the identifier together with an index of 0 in a single `SetData` call, so both
        /// fields travel together.
        /// </summary>
        public void SetConfigId(string id)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>{
                new KeyValuePair<string, object>
                    ("Identification Field", id),
                new KeyValuePair<string, object>
                    ("Identification Field Index", 0)
            };
            _deviceManager.SetData(elements);
        }

        public void SetLogicalSelectivityShort(string value)
        {
            // The value is compared with `ConstantDisplayOn`, ignoring case, under the current
            // culture. A match writes 1d and anything else writes 0d, including null, since
            // comparing null with a non-null string never yields 0.
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>{
                new KeyValuePair<string, object>
                    ("Logical Selectivity Short",  string.Compare(value, ConstantDisplayOn, true, CultureInfo.CurrentCulture) == 0 ? 1d : 0d)
            };
            _deviceManager.SetData(elements);
        }

        public void SetLogicalSelectivityGround(string value)
        {
            // Same on/off-to-1d/0d mapping as `SetLogicalSelectivityShort`, applied to the ground
            // field.
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>{
                new KeyValuePair<string, object>
                    ("Logical Selectivity Ground",  string.Compare(value, ConstantDisplayOn, true, CultureInfo.CurrentCulture) == 0 ? 1d : 0d)
            };
            _deviceManager.SetData(elements);
        }

        /// <summary>
        /// Stores the given string unchanged in the device field "Custom Field 2".
        /// </summary>
        public void SetLastCommissiong(string value)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();

            elements.Add(new KeyValuePair<string, object>("Custom Field 2", value));
            
            _deviceManager.SetData(elements);
        }

        public void SetCustomField1(string value)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();

            // The key is passed to `SetData` exactly as spelled here.
            elements.Add(new KeyValuePair<string, object>("Custom field 1", value));

            _deviceManager.SetData(elements);
        }

        public void SetDeviceName(string value)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();

            // Writes the name into the "Custom Field 1" device field.
            elements.Add(new KeyValuePair<string, object>("Custom Field 1", value));

            _deviceManager.SetData(elements);
        }

        /// <summary>
        /// Permet de récupérer les données des settings alarmes 
        /// </summary>
        public void ReadAllDataForSettingsAlarms()
        {
            //Lecture les paramètres d'alarmes à partir du produit.   
            List<string> properties = new List<string>();

            // All four names must come back from `GetData`, or the count check below skips every
            // assignment.
            properties.Add("Pre Trip Alarm Enable");
            properties.Add("Pre Trip Alarm Pickup Threshold");
            properties.Add("Pre Trip Alarm Pickup Timedelay");
            properties.Add("Autotest Protection");
            
            try
            {
                // The returned dictionary is indexed below by the same names that were requested.
                Dictionary<string, object> readData = _deviceManager.GetData(properties);

                // A partial answer is ignored as a whole, and the product keeps its earlier
                // values.
                if (readData.Count == properties.Count)
                {
                    // The boxed value's string form is matched against "True" ignoring case, so a
                    // boolean `true` becomes "ON" and any other value becomes "OFF". A null value
                    // throws here and is logged by the catch.
                    ConstantsProperties.GetProduct().PreTripAlarmEnable = string.Compare(readData["Pre Trip Alarm Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";

                    // Threshold and time delay are stored as the raw string form of whatever the
                    // device returned, with no unit conversion.
                    ConstantsProperties.GetProduct().PreTripAlarmPickupThreshold = readData["Pre Trip Alarm Pickup Threshold"].ToString();
                    ConstantsProperties.GetProduct().PreTripAlarmPickupTimedelay = readData["Pre Trip Alarm Pickup Timedelay"].ToString();
                    // Maps the device boolean to the display strings "Trip" (true) and "Alarm"
                    // (anything else).
                    ConstantsProperties.GetProduct().AutotestProtection = string.Compare(readData["Autotest Protection"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "Trip" : "Alarm";

                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. Assignments made before the failure
                // stay on the product.
                _logger.Error(ex);
            }
        }

        public void SetAutotestProtection(string value)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();

            // The string is sent as given. The read side maps the device value to "Trip" or
            // "Alarm", but no mapping is applied here.
            elements.Add(new KeyValuePair<string, object>("Autotest Protection", value));

            _deviceManager.SetData(elements);
        }

        /// <summary>
        /// Turns on every maintenance indicator option with the given thresholds, then resets the
        /// indicator status. Both thresholds are sent as decimal strings; for example,
        /// `operationCycles` = 5000 is sent as "5000".
        /// </summary>
        public void ResetPrealarmMaintenanceData(long yearSeconds, int operationCycles)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
            if (elements != null)
            {
                elements.Add(new KeyValuePair<string, object>("Maintenance indicator enable", 1));

                elements.Add(new KeyValuePair<string, object>("Maintenance operating time threshold",
                    yearSeconds.ToString()));
                elements.Add(new KeyValuePair<string, object>("Maintenance operating time enable", 1));

                elements.Add(
                    new KeyValuePair<string, object>("Maintenance operation cycle threshold", operationCycles.ToString()));
                elements.Add(new KeyValuePair<string, object>("Maintenance operation cycle enable", 1));

                elements.Add(new KeyValuePair<string, object>("Maintenance trip enable", 1));



                // The settings write is sent before the status reset. The reset command carries a
                // null payload.
                _deviceManager.SendCommand(elements, "Write operating settings Maintenance indicator");
                _deviceManager.SendCommand(null, "Reset operating status Reset maintenance indicator status");
            }

        }
        /// <summary>
        /// Records the maintenance type and its date through `SetData` rather than a command. The
        /// date is sent as the decimal string of `dateSeconds`.
        /// </summary>
        public void SaveMaintenanceSessionData(long dateSeconds, string maintenanceType)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
            if (elements != null)
            {
                elements.Add(new KeyValuePair<string, object>("Maintenance Type", maintenanceType));
                elements.Add(new KeyValuePair<string, object>("Maintenance Date and time", dateSeconds.ToString()));
                _deviceManager.SetData(elements);
            }
        }

        /// <summary>
        /// Refreshes only `TimestampUser` on the shared product.
        /// </summary>
        public void ReadTimestamp()
        {
            //Lecture les paramètres  à partir du produit.   
            List<string> properties = new List<string>
            {
                "Timestamp User"

            };
            try
            {
                // Any exception from the read or the assignment is swallowed without logging, so
                // the caller cannot tell a failed refresh from a successful one.
                var readData = _deviceManager.GetData(properties);

                if (readData.Count == properties.Count)
                {
                    ConstantsProperties.GetProduct().TimestampUser = readData["Timestamp User"].ToString();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Permet de récupérer les données des settings configurations 
        /// </summary>
        public void ReadAllDataForSettingsConfiguration()
        {
            //Lecture les paramètres de configuration  à partir du produit.   
            List<string> properties = new List<string>()
            {
                "Timestamp User", "Phase sequence", "External Neutral Voltage Sensor Enable", "External Neutral Current Sensor Enable",
                "Number of poles", "Calculation convention", "OnDemand duration", "OnDemand mode", "PF sign convention", 
                "Tariff Enable", "Output contact module status"
            };
            try
            {
                // Eleven properties are requested in one call, and all eleven must be answered for
                // any of them to be applied.
                var readData = _deviceManager.GetData(properties);

                if (readData.Count == properties.Count)
                {
                    // Assignments run in order. If one throws, the earlier ones stay applied and
                    // the later ones are skipped, because the catch below does nothing.
                    ConstantsProperties.GetProduct().TimestampUser = readData["Timestamp User"].ToString();
                    ConstantsProperties.GetProduct().PhaseSequence = PhaseSequenceConverter.ConvertToEnum(readData["Phase sequence"]);
                    // These are unboxing casts. The boxed value must be exactly a `bool` or a
                    // `decimal`; for example, a boxed double given to `(decimal)` throws
                    // `InvalidCastException`.
                    ConstantsProperties.GetProduct().TariffEnabled = (bool)readData["Tariff Enable"];
                    ConstantsProperties.GetProduct().DemandIntervalMode = DemandIntervalModeConverter.ConvertToEnum(readData["OnDemand mode"]);
                    // The duration must arrive boxed as a `decimal` for this cast to succeed.
                    ConstantsProperties.GetProduct().DemandIntervalDuration = (decimal)readData["OnDemand duration"];
                    ConstantsProperties.GetProduct().ExternalNeutralVoltageSensorEnable = (bool)readData["External Neutral Voltage Sensor Enable"];
                    ConstantsProperties.GetProduct().ExternalNeutralCurrentSensorEnable = (bool)readData["External Neutral Current Sensor Enable"];
                    ConstantsProperties.GetProduct().CalculationConvention = CalculationConventionConverter.ConvertToEnum(readData["Calculation convention"]);
                    ConstantsProperties.GetProduct().PowerFactorSign = PowerFactorSignConverter.ConvertToEnum(readData["PF sign convention"]);
                    ConstantsProperties.GetProduct().Poles = DevicePolesNoConverter.ConvertToEnum(readData["Number of poles"]);
                    // Only a value whose string form equals "False" (ignoring case) gives false. A
                    // null value makes the compare nonzero and so yields true.
                    ConstantsProperties.GetProduct().OutputContactModuleStatus = string.Compare(readData["Output contact module status"]?.ToString(), "False", true, CultureInfo.CurrentCulture) == 0 ? false : true;
                }
            }
            catch (Exception)
            {
               
            }
        }


        /// <summary>
        /// For each flag that is set, sends one "Reset Logs Reset Log Section" command per log
        /// section id, each with a fresh single-entry list. Trips use 14, product tests 11 and 12,
        /// alarms 1 and 2, errors 5 and 6, diagnostics 3 and 4, operations 9 and 10, and settings
        /// 13. There is no try block, so an exception from one command stops all later resets.
        /// </summary>
        public void EraseEventsHistory(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool productTests)
        {
            if (trips)
            {
                 List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 14));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (productTests)
            {
                // Product tests clear two sections, 11 then 12, each in its own command.
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>{new KeyValuePair<string, object>("Log section id", 11)};
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
                 
                 elements = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Log section id", 12) };
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (alarms)
            {
                 List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 1));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
				elements.Add(new KeyValuePair<string, object>("Log section id", 2));
				_deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (errors)
            {
                 List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 5));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();

				elements.Add(new KeyValuePair<string, object>("Log section id", 6));
				_deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (diagnostics)
            {
                 List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 3));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
				elements.Add(new KeyValuePair<string, object>("Log section id", 4));
				_deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (operations)
            {
                 List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 9));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
				elements.Add(new KeyValuePair<string, object>("Log section id", 10));
				_deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (settings)
            {
                 List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 13));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
        }

        /// <summary>
        /// Same sequence as `EraseEventsHistory` with extra section ids. Alarms add 22, errors add
        /// 24, diagnostics add 23 and 30, operations add 26, and settings add 27. `customAlarms`
        /// clears section 29. Sections are sent one per command, in the order written.
        /// </summary>
        public void EraseEventsHistoryForEnergy(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool customAlarms, bool productTests)
        {
            if (trips)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 14));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (productTests)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Log section id", 11) };
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Log section id", 12) };
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (alarms)
            {

                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 1));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 2));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                // Third alarm section, cleared after 1 and 2.
                elements.Add(new KeyValuePair<string, object>("Log section id", 22));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (errors)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 5));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();

                elements.Add(new KeyValuePair<string, object>("Log section id", 6));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();

                elements.Add(new KeyValuePair<string, object>("Log section id", 24));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (diagnostics)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 3));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 4));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 23));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                // Diagnostics here clear four sections: 3, 4, 23 and 30.
                elements.Add(new KeyValuePair<string, object>("Log section id", 30));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (operations)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 9));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 10));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 26));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (settings)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 13));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");

                elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 27));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
            if (customAlarms)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                elements.Add(new KeyValuePair<string, object>("Log section id", 29));
                _deviceManager.SendCommand(elements, "Reset Logs Reset Log Section");
            }
        }
        /// <summary>
        /// Uses dedicated erase commands instead of log section ids, each with an empty (not null)
        /// payload list.
        /// </summary>
        public void EraseEventsHistoryForMCCBSmart(bool trips, bool alarms)
        {
            if (trips)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                _deviceManager.SendCommand(elements, "Erase alarm history Trip events alarms: All");
            }
            if (alarms)
            {
                List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
                _deviceManager.SendCommand(elements, "Erase alarm history Custom alarms: All");
            }
        }

        /// <summary>
        /// Each selected counter is reset by its own payload-free command. `elements` stays null
        /// for every call. The commands are sent in parameter order, and flags that are false send
        /// nothing.
        /// </summary>
        public void ResetOfCounters(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm)
        {
            List<KeyValuePair<string, object>> elements = null;

            if (energy)
            {
                _deviceManager.SendCommand(elements, "Reset min/max Energy");
            }

            if (OAC)
            {
                // For this method the `OAC` flag targets the "Output contact" alarm counter.
                _deviceManager.SendCommand(elements, "Reset alarm counter Output contact");
            }

            if (AXAL)
            {
                _deviceManager.SendCommand(elements, "Reset counters Reset AX/AL counters");
            }

            if (trip)
            {
                _deviceManager.SendCommand(elements, "Reset Trip Counter Reset Trip Counter");
            }

            if (customAlarm)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter Custom alarm");
            }
        }

        /// <summary>
        /// Differs from `ResetOfCounters` in two ways: `OAC` sends the "Optional alarm" counter
        /// reset instead of "Output contact", and a `preTripAlarm` flag adds a sixth command.
        /// </summary>
        public void ResetOfCountersForMCCB(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm)
        {
            List<KeyValuePair<string, object>> elements = null;

            if (energy)
            {
                _deviceManager.SendCommand(elements, "Reset min/max Energy");
            }

            if (OAC)
            {
                // "Optional alarm" here, where the other counter-reset methods use "Output
                // contact".
                _deviceManager.SendCommand(elements, "Reset alarm counter Optional alarm");
            }

            if (AXAL)
            {
                _deviceManager.SendCommand(elements, "Reset counters Reset AX/AL counters");
            }

            if (trip)
            {
                _deviceManager.SendCommand(elements, "Reset Trip Counter Reset Trip Counter");
            }

            if (customAlarm)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter Custom alarm");
            }
            if (preTripAlarm)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter pre-trip alarm");
            }
        }

        /// <summary>
        /// Sends the same commands as `ResetOfCounters`, plus the pre-trip alarm counter reset as
        /// the last one.
        /// </summary>
        public void ResetOfCountersForACBEnergy(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm)
        {
            List<KeyValuePair<string, object>> elements = null;

            if (energy)
            {
                _deviceManager.SendCommand(elements, "Reset min/max Energy");
            }

            if (OAC)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter Output contact");
            }

            if (AXAL)
            {
                _deviceManager.SendCommand(elements, "Reset counters Reset AX/AL counters");
            }

            if (trip)
            {
                _deviceManager.SendCommand(elements, "Reset Trip Counter Reset Trip Counter");
            }

            if (customAlarm)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter Custom alarm");
            }

            if (preTripAlarm)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter pre-trip alarm");
            }
        }

        /// <summary>
        /// Its command set and order match `ResetOfCountersForACBEnergy` exactly.
        /// </summary>
        public void ResetOfCountersForACBBasic(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm)
        {
            List<KeyValuePair<string, object>> elements = null;

            if (energy)
            {
                _deviceManager.SendCommand(elements, "Reset min/max Energy");
            }

            if (OAC)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter Output contact");
            }

            if (AXAL)
            {
                _deviceManager.SendCommand(elements, "Reset counters Reset AX/AL counters");
            }

            if (trip)
            {
                _deviceManager.SendCommand(elements, "Reset Trip Counter Reset Trip Counter");
            }

            if (customAlarm)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter Custom alarm");
            }

            if (preTripAlarm)
            {
                _deviceManager.SendCommand(elements, "Reset alarm counter pre-trip alarm");
            }
        }

        /// <summary>
        /// Only the trip counter can be reset for this product family.
        /// </summary>
        public void ResetOfCountersForMCCBElectronics(bool trip)
        {
             List<KeyValuePair<string, object>> elements = null;

            if (trip)
            {
                _deviceManager.SendCommand(elements, "Reset Trip Counter Reset Trip Counter");
            }
        }

        /// <summary>
        /// Sends the user-settings factory reset with a null payload. Nothing is read back or
        /// confirmed here.
        /// </summary>
        public void FactoryReset()
        {
            List<KeyValuePair<string, object>> elements = null;

            _deviceManager.SendCommand(elements, "Factory reset User settings");
        }

        /// <summary>
        /// Writes the timestamp as a double, then calls `ResetMaintenanceDateForAcbEnergy`. That
        /// call does nothing unless the product is an ACB energy one.
        /// </summary>
        public void EditTimestampUser(double value)
        {
            List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();
            elements.Add(new KeyValuePair<string, object>("Timestamp User", value));
            _deviceManager.SetData(elements);
            ResetMaintenanceDateForAcbEnergy();
        }

        /// <summary>
        /// For ACB basic products only, refreshes the maintenance flag and both countdowns. It then
        /// resets the indicator status if the flag is set.
        /// </summary>
        public void RefreshMaintenanceDateForAcbBasic()
        {
            if (!IsProductACBBasic(null))
            {
                return;
            }
            //Lecture des valeurs liées à la maintenance
            List<string> properties = new List<string>
            {
                "Maintenance indicator enable","Maintenance operating time countdown", "Maintenance operation cycle countdown"
            };
            
            try
            {
                // Countdowns are stored as strings, while the enable flag becomes a bool by
                // comparing its text with "True".
                Dictionary<string, object> readData = _deviceManager.GetData(properties);


                if (readData.Count == properties.Count)
                {
                    ConstantsProperties.GetProduct().MaintenanceIndicatorEnable =
                        string.Compare(readData["Maintenance indicator enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;

                    ConstantsProperties.GetProduct().MaintenanceOperatingTimeCountdown =
                        readData["Maintenance operating time countdown"].ToString();
                    ConstantsProperties.GetProduct().MaintenanceOperationCycleCountdown =
                        readData["Maintenance operation cycle countdown"].ToString();
                }

                // This test runs even when the count check failed, so it can act on a flag left
                // over from an earlier read.
                if (ConstantsProperties.GetProduct().MaintenanceIndicatorEnable)
                {
                     // Only the status reset is sent. Unlike the ACB energy path, thresholds and
                     // enables are not rewritten.
                     _deviceManager.SendCommand(null,
                         "Reset operating status Reset maintenance indicator status");

                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// For ACB energy products only, reads the indicator flag and both thresholds. When the
        /// flag is set, it writes the same thresholds back with every enable set to 1 and then
        /// resets the indicator status. This is the same sequence as
        /// `ResetPrealarmMaintenanceData`, but with the device's current thresholds.
        /// </summary>
        public void ResetMaintenanceDateForAcbEnergy()
        {
            if (!IsProductACBEnergy(null))
            {
                return;
            }
            //Lecture des valeurs liées à la maintenance
            List<string> properties = new List<string>
            {
                "Maintenance indicator enable","Maintenance operating time threshold", "Maintenance operation cycle threshold"
            };
            try
            {
                Dictionary<string, object> readData = _deviceManager.GetData(properties);


                if (readData.Count == properties.Count)
                {
                    ConstantsProperties.GetProduct().MaintenanceIndicatorEnable =
                        string.Compare(readData["Maintenance indicator enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;

                    // Unboxing casts: the device must return the thresholds boxed as `decimal`,
                    // otherwise `InvalidCastException` is thrown and logged below.
                    ConstantsProperties.GetProduct().MaintenanceOperatingTimeThreshold = (decimal)readData["Maintenance operating time threshold"];
                    ConstantsProperties.GetProduct().MaintenanceOperationCycleThreshold =
                        (decimal)readData["Maintenance operation cycle threshold"];
                }

                // Evaluated outside the count check, so after an incomplete read it uses whatever
                // flag value the product already held.
                if (ConstantsProperties.GetProduct().MaintenanceIndicatorEnable)
                {
                    List<KeyValuePair<string, object>> elements = new List<KeyValuePair<string, object>>();

                    elements.Add(new KeyValuePair<string, object>("Maintenance indicator enable", 1));

                    elements.Add(new KeyValuePair<string, object>("Maintenance operating time threshold",
                        ConstantsProperties.GetProduct().MaintenanceOperatingTimeThreshold.ToString()));
                    elements.Add(new KeyValuePair<string, object>("Maintenance operating time enable", 1));

                    elements.Add(
                        new KeyValuePair<string, object>("Maintenance operation cycle threshold", ConstantsProperties.GetProduct().MaintenanceOperationCycleThreshold.ToString()));
                    elements.Add(new KeyValuePair<string, object>("Maintenance operation cycle enable", 1));

                    elements.Add(new KeyValuePair<string, object>("Maintenance trip enable", 1));

                    // The write comes before the reset, matching the order in
                    // `ResetPrealarmMaintenanceData`.
                    _deviceManager.SendCommand(elements, "Write operating settings Maintenance indicator");
                    _deviceManager.SendCommand(null, "Reset operating status Reset maintenance indicator status");

                }
            }
            catch (Exception ex)
            {
                // Failures from the read, the casts or either command are logged and not rethrown.
                _logger.Error(ex);
            }
        }

    }
}
