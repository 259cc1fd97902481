/*
 * Reads alarm states, identification data, software version parts, trip and alarm counters and the
 * custom alarm history from the connected device through _deviceManager, and stores the results on
 * the shared product object returned by ProductProperties.GetProduct(). Each method builds a list
 * of parameter names, asks GetData or GetIndexedData for a dictionary keyed by those names, and
 * writes product fields only when every requested name came back. The DeviceType string on the
 * product decides which parameters are requested and how the answers are turned into alarms or
 * counters. The counters and history readers refresh DeviceType from "Trip unit type" first, while
 * the active-alarm reader relies on it already being set. Failures inside the read blocks are
 * logged rather than thrown, and the product keeps its earlier values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Interfaces;
using Braroren.Selneren.Product;
using Newtonsoft.Json;
using NLog;
using ProductProperties = Braroren.Selneren.Common.Constants.ConstantsProperties;

namespace Braroren.Selneren.Bll.Implementations
{
    /// <summary>
    /// Peripheral service to handle all data sent by devices
    /// </summary>
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Refreshes the product's ActiveAlarms list from the device in one read. The device type
        /// decides which names are requested and also which ActiveAlarm set is built from the
        /// answer, so the two must stay in step: every key read from results must have been
        /// requested for that type. DeviceType must already be set, because this method does not
        /// read "Trip unit type" itself.
        /// </summary>
        public void ReadActiveAlarmsForMccb()
        {
            // These nine names are requested for every device type. The first feeds the Ulpg
            // alarm, and the other eight are OR-ed into the single Ae alarm.
            var listParameters = new List<string>
            {
                "Trip Alarm Complex Status",
                "Software fault",
                "Hardware fault",
                "Internal voltage fault",
                "Current sensor phase N",
                "Current sensor phase 3",
                "Current sensor phase 2",
                "Current sensor phase 1",
                "Shunt trip"
            };

            // Energy, LSI and LSIG add the pre-trip and temperature statuses, which the Uo and Ap
            // alarms read. LSnI requests only the base nine names, which is all its two-entry
            // alarm list uses.
            if (ProductProperties.GetProduct().DeviceType == "MCCB Energy" || ProductProperties.GetProduct().DeviceType == "MCCB LSI" || ProductProperties.GetProduct().DeviceType == "MCCB LSIG")
            {
                listParameters.Add("Pre Trip Alarm Complex Status");
                listParameters.Add("Temperature Alarm Status");
            }

            // Only MCCB Energy asks for the twelve custom alarm flags, which become TkjA1 through
            // TkjA12. For that type the request holds 9 + 2 + 12 = 23 names.
            if (ProductProperties.GetProduct().DeviceType == "MCCB Energy")
            {
                listParameters.Add("Custom alarm 1");
                listParameters.Add("Custom alarm 2");
                listParameters.Add("Custom alarm 3");
                listParameters.Add("Custom alarm 4");
                listParameters.Add("Custom alarm 5");
                listParameters.Add("Custom alarm 6");
                listParameters.Add("Custom alarm 7");
                listParameters.Add("Custom alarm 8");
                listParameters.Add("Custom alarm 9");
                listParameters.Add("Custom alarm 10");
                listParameters.Add("Custom alarm 11");
                listParameters.Add("Custom alarm 12");
            }

            try
            {
                // The count check that follows makes the update all-or-nothing. A partial answer
                // leaves the previous ActiveAlarms untouched and is not logged.
                var results = _deviceManager.GetData(listParameters);
                if (results.Count == listParameters.Count)
                {
                    // Status values are compared as text, ignoring case under the current culture.
                    // Ulpg and Uo are active when their status reads "Active", and the others when
                    // their value reads "True". So "TRUE" or "active" also match, while "1" does
                    // not.
                    if (ProductProperties.GetProduct().DeviceType == "MCCB Energy")
                    {
                        ProductProperties.GetProduct().ActiveAlarms = new List<ActiveAlarm>
                        {
                            new ActiveAlarm
                            {
                                // Ae is a combined fault alarm that is active when any one of the
                                // eight fault flags reads true. For example, "Shunt trip" alone
                                // being "True" is enough.
                                Alarm = AlarmEnum.Ulpg,
                                IsActive = string.Compare(results["Trip Alarm Complex Status"].ToString(), "Active", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Ae,
                                IsActive = string.Compare(results["Software fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Hardware fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Internal voltage fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Current sensor phase N"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Current sensor phase 3"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Current sensor phase 2"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Current sensor phase 1"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Shunt trip"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Uo,
                                IsActive = string.Compare(results["Pre Trip Alarm Complex Status"].ToString(), "Active", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Ap,
                                IsActive = string.Compare(results["Temperature Alarm Status"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA1,
                                IsActive = string.Compare(results["Custom alarm 1"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA2,
                                IsActive = string.Compare(results["Custom alarm 2"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA3,
                                IsActive = string.Compare(results["Custom alarm 3"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA4,
                                IsActive = string.Compare(results["Custom alarm 4"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA5,
                                IsActive = string.Compare(results["Custom alarm 5"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA6,
                                IsActive = string.Compare(results["Custom alarm 6"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA7,
                                IsActive = string.Compare(results["Custom alarm 7"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA8,
                                IsActive = string.Compare(results["Custom alarm 8"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA9,
                                IsActive = string.Compare(results["Custom alarm 9"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA10,
                                IsActive = string.Compare(results["Custom alarm 10"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA11,
                                IsActive = string.Compare(results["Custom alarm 11"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.TkjA12,
                                IsActive = string.Compare(results["Custom alarm 12"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            }
                        }.ToList();
                    }

                    // LSI and LSIG get the same first four alarms as Energy, without the custom
                    // ones. They also tag Ulpg and Uo with a "%" unit.
                    if (ProductProperties.GetProduct().DeviceType == "MCCB LSI" || ProductProperties.GetProduct().DeviceType == "MCCB LSIG")
                    {
                        ProductProperties.GetProduct().ActiveAlarms = new List<ActiveAlarm>
                        {
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Ulpg,
                                IsActive = string.Compare(results["Trip Alarm Complex Status"].ToString(), "Active", true, CultureInfo.CurrentCulture) == 0,
                                Unit = "%"
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Ae,
                                IsActive = string.Compare(results["Software fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Hardware fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Internal voltage fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Current sensor phase N"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Current sensor phase 3"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Current sensor phase 2"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Current sensor phase 1"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Shunt trip"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Uo,
                                IsActive = string.Compare(results["Pre Trip Alarm Complex Status"].ToString(), "Active", true, CultureInfo.CurrentCulture) == 0,
                                Unit = "%"
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Ap,
                                IsActive = string.Compare(results["Temperature Alarm Status"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            }
                        }.ToList();
                    }

                    // LSnI gets only Ulpg and Ae. A device type string that matches none of the
                    // three branches, such as "MCCB Energy AB", keeps its previous ActiveAlarms
                    // list, yet LoadDataForActiveAlarms below still runs.
                    if (ProductProperties.GetProduct().DeviceType == "MCCB LSnI")
                    {
                        ProductProperties.GetProduct().ActiveAlarms = new List<ActiveAlarm>
                        {
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Ulpg,
                                IsActive = string.Compare(results["Trip Alarm Complex Status"].ToString(), "Active", true, CultureInfo.CurrentCulture) == 0,
                                Unit = "%"
                            },
                            new ActiveAlarm
                            {
                                Alarm = AlarmEnum.Ae,
                                IsActive = string.Compare(results["Software fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Hardware fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Internal voltage fault"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Current sensor phase N"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Current sensor phase 3"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Current sensor phase 2"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ||
                                           string.Compare(results["Current sensor phase 1"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 || string.Compare(results["Shunt trip"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                            }
                        }.ToList();
                    }
                    // This runs only after a complete read and after ActiveAlarms has been
                    // replaced for the known types, so it sees the fresh alarm states.
                    LoadDataForActiveAlarms();
                }
            }
            catch (Exception ex)
            {
                // A failed read or a missing key is logged here and not rethrown. ActiveAlarms
                // keeps its previous value, because each new list is assigned only after all of
                // its entries are built.
                LogManager.GetCurrentClassLogger().Error(ex);
            }
        }

        /// <summary>
        /// Fills the product's serial number, production date, software version parts and two
        /// identification strings. The six plain values come from one GetData call. The two
        /// identification strings come from the same indexed parameter, read once at index 0 and
        /// once at index 2.
        /// </summary>
        public void ReadAllIdentificationInformationsForMccb()
        {
            var listParameter = new List<string>();

            listParameter.Add("Serial number");
            listParameter.Add("Production Day");
            listParameter.Add("Production Year");
            listParameter.Add("Sw Version Major");
            listParameter.Add("Sw Version Minor");
            listParameter.Add("Sw Version Micro");

            try
            {
                var results = _deviceManager.GetData(listParameter);
                // Only a complete answer updates the six fields. A short answer skips them, but
                // the indexed reads below still run, since they sit in the same try block and
                // outside this check.
                if (results.Count == listParameter.Count)
                {
                    // The serial number falls back to "0", while the other fields fall back to
                    // ConstantDisplayNotApplicable. These fallbacks apply only when ToString
                    // returns null.
                    ProductProperties.GetProduct().SerialNumber = results["Serial number"].ToString() ?? "0";
                    ProductProperties.GetProduct().ProductionDay = results["Production Day"].ToString() ?? ConstantDisplayNotApplicable;
                    ProductProperties.GetProduct().ProductionYear = results["Production Year"].ToString() ?? ConstantDisplayNotApplicable;
                    ProductProperties.GetProduct().MajorVersion = results["Sw Version Major"].ToString() ?? ConstantDisplayNotApplicable;
                    ProductProperties.GetProduct().MinorVersion = results["Sw Version Minor"].ToString() ?? ConstantDisplayNotApplicable;
                    ProductProperties.GetProduct().MacroVersion = results["Sw Version Micro"].ToString() ?? ConstantDisplayNotApplicable;
                }

                // GetIndexedData takes the value names and a separate list of index parameters.
                // Here "Identification Field Index" selects which record the single
                // "Identification Field" name returns.
                var listParameterString = new List<string> { "Identification Field" };
                var listParameterIndexes = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Identification Field Index", 0) };
                var identificationField = _deviceManager.GetIndexedData(listParameterString, listParameterIndexes);
                // Both values are trimmed of trailing NUL characters.
                ProductProperties.GetProduct().ProductCodeId = identificationField.TryGetValue("Identification Field", out var temp) ? temp.ToString().TrimEnd('\0') : ConstantDisplayNotApplicable;

                // The same request is reused with index 2 to get the identification serial number;
                // index 1 is not read here.
                listParameterIndexes = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Identification Field Index", 2) };
                identificationField = _deviceManager.GetIndexedData(listParameterString, listParameterIndexes);
                ProductProperties.GetProduct().IdentificationFieldSerialNumber = identificationField.TryGetValue("Identification Field", out temp) ? temp.ToString().TrimEnd('\0') : ConstantDisplayNotApplicable;
            }
            catch (Exception e)
            {
                // An exception from either GetData or GetIndexedData stops the remaining reads in
                // this method. Fields already assigned keep their new values.
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Refreshes only the three software version parts, using the same all-or-nothing rule as
        /// the identification read. The serial number and identification fields are left unchanged.
        /// </summary>
        public void ReadProductVersionAllDevices()
        {
            var listParameter = new List<string>();
            listParameter.Add("Sw Version Major");
            listParameter.Add("Sw Version Minor");
            listParameter.Add("Sw Version Micro");

            try
            {
                var results = _deviceManager.GetData(listParameter);

                if (results.Count == listParameter.Count)
                {                   
                    ProductProperties.GetProduct().MajorVersion = results["Sw Version Major"].ToString() ?? ConstantDisplayNotApplicable;
                    ProductProperties.GetProduct().MinorVersion = results["Sw Version Minor"].ToString() ?? ConstantDisplayNotApplicable;
                    ProductProperties.GetProduct().MacroVersion = results["Sw Version Micro"].ToString() ?? ConstantDisplayNotApplicable;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Runs two independent reads: first the trip unit type, to refresh DeviceType, then the
        /// counters, whose list depends on that type. The order matters, because the Energy-only
        /// counters are requested and parsed only when the first step leaves DeviceType as "MCCB
        /// Energy".
        /// </summary>
        public void ReadAllCountersPageForMccb()
        {
            var listParameter = new List<string>();

            listParameter.Add("Trip unit type");

            Dictionary<string, object> results;

            try
            {
                results = _deviceManager.GetData(listParameter);
                if (results.Count == listParameter.Count)
                {
                    // DeviceTypes() maps the raw trip unit value to a device type string. An
                    // unknown value throws KeyNotFoundException, which is logged below and leaves
                    // DeviceType as it was, so the counter read still runs with the old type.
                    ProductProperties.GetProduct().DeviceType = ProductProperties.DeviceTypes()[results["Trip unit type"].ToString()];
                }
                results.Clear();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            // The same list object is cleared and refilled, so only the counter names are sent in
            // the second request.
            listParameter.Clear();
            listParameter.Add("Operating time");
            listParameter.Add("LTD Trip Counter");
            listParameter.Add("STD Trip Counter");
            listParameter.Add("Inst Trip Counter");
            listParameter.Add("Test Trip Counter");
            listParameter.Add("Gnd Trip Counter");
            // Energy adds sixteen more counters, giving 6 + 16 = 22 names. Other types request
            // only the six base values.
            if (ProductProperties.GetProduct().DeviceType == "MCCB Energy")
            {
                listParameter.Add("AX absolute counter");
                listParameter.Add("AX resettable counter");
                listParameter.Add("Pre Trip Alarm Counter");
                listParameter.Add("Optional Alarm Counter");
                listParameter.Add("Custom alarm 1 counter");
                listParameter.Add("Custom alarm 2 counter");
                listParameter.Add("Custom alarm 3 counter");
                listParameter.Add("Custom alarm 4 counter");
                listParameter.Add("Custom alarm 5 counter");
                listParameter.Add("Custom alarm 6 counter");
                listParameter.Add("Custom alarm 7 counter");
                listParameter.Add("Custom alarm 8 counter");
                listParameter.Add("Custom alarm 9 counter");
                listParameter.Add("Custom alarm 10 counter");
                listParameter.Add("Custom alarm 11 counter");
                listParameter.Add("Custom alarm 12 counter");
            }
            try
            {
                results = _deviceManager.GetData(listParameter);

                if (results.Count == listParameter.Count)
                {
                    // Operating time is stored as the raw text from the device, without parsing.
                    ProductProperties.GetProduct().OperationgTime = results["Operating time"].ToString();

                    // Each counter is parsed with NumberStyles.Any under the invariant culture. So
                    // "1,234" becomes 1234, " 7 " becomes 7 and "12.0" becomes 12, while "12.5" or
                    // empty text fails. A failed parse leaves that counter at its previous value,
                    // and the remaining counters still update.
                    if (int.TryParse(results["LTD Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var value)) ProductProperties.GetProduct().LtdTripCounter = value;
                    if (int.TryParse(results["STD Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().StdTripCounter = value;
                    if (int.TryParse(results["Inst Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().InstTripCounter = value;
                    if (int.TryParse(results["Test Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().TestTripCounter = value;
                    if (int.TryParse(results["Gnd Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().GndTripCounter = value;

                    // This check uses DeviceType as set by the first step, the same condition that
                    // built the request, so every key read here was requested.
                    if (ProductProperties.GetProduct().DeviceType == "MCCB Energy")
                    {
                        if (int.TryParse(results["AX absolute counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().AxAbsoluteCounter = value;
                        if (int.TryParse(results["AX resettable counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().AXResettableCounter = value;
                        if (int.TryParse(results["Pre Trip Alarm Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().PreTripAlarmCounter = value;
                        if (int.TryParse(results["Optional Alarm Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().OptionalAlarmCounter = value;
                        if (int.TryParse(results["Custom alarm 1 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm1Counter = value;
                        if (int.TryParse(results["Custom alarm 2 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm2Counter = value;
                        if (int.TryParse(results["Custom alarm 3 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm3Counter = value;
                        if (int.TryParse(results["Custom alarm 4 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm4Counter = value;
                        if (int.TryParse(results["Custom alarm 5 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm5Counter = value;
                        if (int.TryParse(results["Custom alarm 6 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm6Counter = value;
                        if (int.TryParse(results["Custom alarm 7 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm7Counter = value;
                        if (int.TryParse(results["Custom alarm 8 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm8Counter = value;
                        if (int.TryParse(results["Custom alarm 9 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm9Counter = value;
                        if (int.TryParse(results["Custom alarm 10 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm10Counter = value;
                        if (int.TryParse(results["Custom alarm 11 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm11Counter = value;
                        if (int.TryParse(results["Custom alarm 12 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) ProductProperties.GetProduct().CustomAlarm12Counter = value;
                    }
                }
            }
            catch (Exception e)
            {
                // A missing key or failed read is logged here. Counters assigned before the
                // failure keep their new values, and the rest keep their old ones.
                _logger.Error(e);
            }
        }
        
        /// <summary>
        /// Reads up to 40 custom alarm history slots from Energy devices and appends them to the
        /// product's event list. IsStopEventReadingRequested lets another caller cancel the read.
        /// It is checked on entry and before each slot, and reset to false when honoured, so one
        /// request stops one read.
        /// </summary>
        public void ReadAlarmsHistoryForMccb()
        {
            // A stop requested before the read starts is consumed here, and nothing is read or
            // added.
            if (IsStopEventReadingRequested)
            {
                IsStopEventReadingRequested = false;
                return;
            }

            List<string> listParameterString;

            Dictionary<string, object> results;

            var listParameterString1 = new List<string>();
            listParameterString1.Add("Trip unit type");

            var listAllReadEvents = new List<LibraryEvent>();
            var listParameterIndexes = new List<KeyValuePair<string, object>>();

            try
            {
                // As on the counters page, the device type is refreshed from "Trip unit type"
                // first. A failure is logged, and the history read continues with the previous
                // type.
                results = _deviceManager.GetData(listParameterString1);
                if (results.Count == listParameterString1.Count)
                {
                    ProductProperties.GetProduct().DeviceType = ProductProperties.DeviceTypes()[results["Trip unit type"].ToString()];
                }
                results.Clear();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            try
            {
                // Each slot is read as three values selected by "Custom alarm slot index". The
                // identifier is the alarm name, and the two timestamps are kept as raw text.
                listParameterString = new List<string>
                {
                    "Custom Alarm History Timestamp Machine", "Custom Alarm History Timestamp User", "Custom Alarm History Identifier"
                };

                // Only MCCB Energy and MCCB Energy AB take this branch. For other types no slots
                // are read, and the log below reports zero custom alarms.
                if (ProductProperties.GetProduct().DeviceType == "MCCB Energy" || ProductProperties.GetProduct().DeviceType == "MCCB Energy AB")
                {
                    bool isEmptySlot = false;
                    // Slots are numbered 1 to 40. Once a slot returns the identifier "0",
                    // isEmptySlot stays true and the remaining iterations read nothing. With slots
                    // 1 to 3 filled and slot 4 empty, four requests are made and three events are
                    // collected.
                    for (var eventsLibIndex = 1; eventsLibIndex <= 40; eventsLibIndex++)
                    {
                        if (!isEmptySlot)
                        {
                            if (IsStopEventReadingRequested)
                            {
                                IsStopEventReadingRequested = false;
                                // Stopping here returns before the AddRange below, so events
                                // already read in this call are not added.
                                return;
                            }
                            listParameterIndexes.Clear();
                            listParameterIndexes.Add(new KeyValuePair<string, object>("Custom alarm slot index", eventsLibIndex));
                            var tempresults = _deviceManager.GetIndexedData(listParameterString, listParameterIndexes);

                            // An incomplete answer for a slot is skipped without ending the scan,
                            // so the next slot is still read.
                            if (tempresults.Count == listParameterString.Count)
                            {
                                var name = tempresults["Custom Alarm History Identifier"].ToString();
                                if (name == "0")
                                {
                                    isEmptySlot = true;
                                }
                                else if (!string.IsNullOrEmpty(name))
                                {
                                    // The identifier becomes the event Name, which is also the key
                                    // for the details lookup below. SectionName is "ALARM" for
                                    // every entry built here.
                                    var tempEvent = new LibraryEvent
                                    {
                                        Name = name,
                                        TimestampMachine = tempresults["Custom Alarm History Timestamp Machine"].ToString(),
                                        TimestampUser = tempresults["Custom Alarm History Timestamp User"].ToString(),
                                        SectionName = "ALARM"
                                    };

                                    // Check if due to a correct initialisation, the file exist with these codes !
                                    if (ProductProperties.ActiveAlarmTableAMccb.TryGetValue(tempEvent.Name, out var details))
                                    {
                                        // When the name is not a key of ActiveAlarmTableAMccb,
                                        // Details stays unset and the event is still added.
                                        tempEvent.Details = details;
                                    }

                                    listAllReadEvents.Add(tempEvent);

                                }
                                else
                                {
                                    // An empty identifier is only logged. It is not treated as the
                                    // end of the history, so the scan continues with the next
                                    // slot.
                                    LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadAlarmsHistoryForMccb)");
                                }
                            }
                        }
                    }
                }

                // Events are appended to EventsFromDevice without clearing it first, so the list
                // holds what earlier reads left there plus this call's events. An exception during
                // the scan skips this line, so none of the slots read so far are added.
                ProductProperties.GetProduct().EventsFromDevice.AddRange(listAllReadEvents);

                _logger.Info($"ReadAlarmsHistoryForMccb -- We read {listAllReadEvents.Count}  custom alarms logs ");
            }
            catch (Exception e)
            {
                // A read failure ends the scan and is logged here; IsStopEventReadingRequested is
                // left unchanged.
                _logger.Error(e);
            }

        }

    }
}
