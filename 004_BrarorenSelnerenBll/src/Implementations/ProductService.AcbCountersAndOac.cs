/*
 * Reads breaker counters, output contact counters and settings, and active alarm notification data
 * from the device through _deviceManager, and writes the results onto the shared product object
 * from ConstantsProperties.GetProduct(). ReadAllCountersPageForAcb does two reads in order: the
 * trip unit type read sets DeviceType, and DeviceType then decides whether the extended counter
 * set is requested and stored. The indexed reads loop over output contact indexes 0 to 4, or over
 * each active alarm's numeric id, and request one small property set per index. Integer counters
 * are written only when their text parses, so a failed parse keeps the earlier value. Exceptions
 * are logged and not rethrown, so callers get no failure signal.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Fills the counters page for the breaker. The first read must finish before the second
        /// list is built, because the DeviceType it stores selects which counters are requested. If
        /// the first read fails, the DeviceType left from an earlier call is used.
        /// </summary>
        public void ReadAllCountersPageForAcb()
        {
            List<string> propertyNames = new List<string>
            {
                "Trip unit type"
            };

            try
            {
                var device = _deviceManager.GetData(propertyNames);

                // The product is updated only when every requested name came back. A partial
                // result changes nothing.
                if (device.Count == propertyNames.Count)
                {
                    // The device's trip unit text is mapped to a device type name through
                    // ConstantsProperties.DeviceTypes(). Any exception from this read or lookup is
                    // logged below, and the method goes on to the counter read.
                    ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[device["Trip unit type"].ToString()];
                }

                device.Clear();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }

            // The same list object is reused for the second request, so it is cleared first to
            // drop the trip unit name.
            propertyNames.Clear();
            propertyNames.Add("Operating time");
            propertyNames.Add("LTD Trip Counter");
            propertyNames.Add("STD Trip Counter");
            propertyNames.Add("Inst Trip Counter");
            propertyNames.Add("Test Trip Counter");
            propertyNames.Add("Gnd Trip Counter");
            propertyNames.Add("MCR trip counter");
            propertyNames.Add("IO trip counter");
            propertyNames.Add("Autotest trip counter");
            propertyNames.Add("Pre Trip Alarm Counter");
            propertyNames.Add("Maintenance Date and time");
            propertyNames.Add("Maintenance operating time countdown");
            propertyNames.Add("Maintenance operation cycle threshold");
            propertyNames.Add("Maintenance operation cycle countdown");

            // The extended counters are requested only for these two device type names. The same
            // test is repeated after the read, so that keys which were never requested are never
            // indexed.
            if (ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSIG" || ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSI")
            {
                propertyNames.Add("AX absolute counter");
                propertyNames.Add("AX resettable counter");
                propertyNames.Add("OV trip counter");
                propertyNames.Add("OF trip counter");
                propertyNames.Add("INBA trip counter");
                propertyNames.Add("UV trip counter");
                propertyNames.Add("UF trip counter");
                propertyNames.Add("UNBA trip counter");
                propertyNames.Add("RP trip counter");
                propertyNames.Add("OH trip counter");
                propertyNames.Add("Total Trip Counter");
                propertyNames.Add("Pre-trip alarm 2 counter");
                propertyNames.Add("Custom alarm 1 counter");
                propertyNames.Add("Custom alarm 2 counter");
                propertyNames.Add("Custom alarm 3 counter");
                propertyNames.Add("Custom alarm 4 counter");
                propertyNames.Add("Custom alarm 5 counter");
                propertyNames.Add("Custom alarm 6 counter");
                propertyNames.Add("Custom alarm 7 counter");
                propertyNames.Add("Custom alarm 8 counter");
                propertyNames.Add("Custom alarm 9 counter");
                propertyNames.Add("Custom alarm 10 counter");
                propertyNames.Add("Custom alarm 11 counter");
                propertyNames.Add("Custom alarm 12 counter");
            }

            try
            {
                var device = _deviceManager.GetData(propertyNames);

                // A single missing entry, for example one absent custom alarm counter, skips every
                // assignment below, including the basic counters.
                if (device.Count == propertyNames.Count)
                {
                    // Operating time and the maintenance date and countdown values are stored as
                    // the device's text, with no parsing.
                    ConstantsProperties.GetProduct().OperationgTime = device["Operating time"].ToString();
                    // One intValue is shared by all parses. Each field is assigned only inside its
                    // own successful TryParse, so a stale value never leaks into another field.
                    int intValue;
                    // NumberStyles.Any with the invariant culture accepts group separators and a
                    // decimal point with zero fractional digits. For example, "1,234" gives 1234
                    // and "12.0" gives 12, but "12.5" fails and leaves LtdTripCounter unchanged.
                    if (int.TryParse(device["LTD Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().LtdTripCounter = intValue;
                    }
                    if (int.TryParse(device["STD Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().StdTripCounter = intValue;
                    }
                    if (int.TryParse(device["Inst Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().InstTripCounter = intValue;
                    }
                    if (int.TryParse(device["Test Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().TestTripCounter = intValue;
                    }
                    if (int.TryParse(device["Gnd Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().GndTripCounter = intValue;
                    }
                    if (int.TryParse(device["MCR trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().McrTripCounter = intValue;
                    }
                    if (int.TryParse(device["IO trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().IoTripCounter = intValue;
                    }
                    if (int.TryParse(device["Autotest trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().AutotestTripCounter = intValue;
                    }
                    if (int.TryParse(device["Pre Trip Alarm Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                    {
                        ConstantsProperties.GetProduct().PreTripAlarmCounter = intValue;
                    }
                    ConstantsProperties.GetProduct().LastMaintenance = device["Maintenance Date and time"].ToString();
                    ConstantsProperties.GetProduct().MaintenanceOperatingTimeCountdown = device["Maintenance operating time countdown"].ToString();
                    ConstantsProperties.GetProduct().MaintenanceOperationCycleCountdown = device["Maintenance operation cycle countdown"].ToString();
                    // This is an unboxing cast, so the stored object must be a boxed decimal. Any
                    // other type throws InvalidCastException, which jumps to the catch below. The
                    // fields assigned above keep their new values, and the extended counters are
                    // skipped.
                    ConstantsProperties.GetProduct().MaintenanceOperationCycleThreshold = (Decimal)device["Maintenance operation cycle threshold"];

                    // The same DeviceType test as before the read, so every key indexed in this
                    // block was part of the request.
                    if (ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSIG" || ConstantsProperties.GetProduct().DeviceType == "ACB Sentinel Energy LSI")
                    {
                        if (int.TryParse(device["AX absolute counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().AxAbsoluteCounter = intValue;
                        }
                        if (int.TryParse(device["AX resettable counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().AXResettableCounter = intValue;
                        }
                        if (int.TryParse(device["Pre-trip alarm 2 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().PreTripAlarm2Counter = intValue;
                        }
                        if (int.TryParse(device["OV trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().OVtripCounter = intValue;
                        }
                        if (int.TryParse(device["OF trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().OFtripCounter = intValue;
                        }
                        if (int.TryParse(device["INBA trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().INBAtripCounter = intValue;
                        }
                        if (int.TryParse(device["UV trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().UVtripCounter = intValue;
                        }
                        if (int.TryParse(device["UF trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().UFtripCounter = intValue;
                        }
                        if (int.TryParse(device["UNBA trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().UNBAtripCounter = intValue;
                        }
                        if (int.TryParse(device["RP trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().RPtripCounter = intValue;
                        }
                        if (int.TryParse(device["OH trip counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().OHtripCounter = intValue;
                        }
                        if (int.TryParse(device["Total Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().TotalTripCounter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 1 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm1Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 2 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm2Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 3 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm3Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 4 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm4Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 5 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm5Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 6 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm6Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 7 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm7Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 8 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm8Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 9 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm9Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 10 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm10Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 11 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm11Counter = intValue;
                        }
                        if (int.TryParse(device["Custom alarm 12 counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
                        {
                            ConstantsProperties.GetProduct().CustomAlarm12Counter = intValue;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception ends the method after logging. Fields set before the throw keep
                // their new values.
                _logger.Error(exception);
                return;
            }
        }

        /// <summary>
        /// Reads the usage counter of each of the five output contacts and stores it in DO1Counter
        /// to DO5Counter.
        /// </summary>
        public void ReadOacCounters()
        {
            try
            {
                var propertyNames = new List<string>()
                {
                    "Output contact counter"
                };

                // The list is replaced with an empty one here only when none exists, and nothing is added in this loop.
                ConstantsProperties.GetProduct().OacSettings = ConstantsProperties.GetProduct().OacSettings ?? new List<OacSetting>();

                // Output contact indexes run from 0 to 4. Each index is a separate device request.
                for (int i = 0; i < 5; i++)
                {
                    var dataIndex = new List<KeyValuePair<string, object>>()
                    {
                        new KeyValuePair<string, object>("Output contact index", i)
                    };

                    // The index pair selects which contact the "Output contact counter" value
                    // belongs to.
                    var deviceData = _deviceManager.GetIndexedData(propertyNames, dataIndex);

                    var oacSetting = new OacSetting();
                    oacSetting.OacType = (OacEnum)i;

                    // If the key is missing or the text is not an integer, that contact's counter
                    // keeps its earlier value, and the loop moves to the next index.
                    if (deviceData.TryGetValue("Output contact counter", out var counterValue) && int.TryParse(counterValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var intValue))
                    {
                        // Index 0 maps to DO1Counter, and so on up to index 4 mapping to
                        // DO5Counter. The list is one-based while the device index is zero-based.
                        switch (i)
                        {
                            case 0:
                                ConstantsProperties.GetProduct().DO1Counter = intValue;
                                break;
                            case 1:
                                ConstantsProperties.GetProduct().DO2Counter = intValue;
                                break;
                            case 2:
                                ConstantsProperties.GetProduct().DO3Counter = intValue;
                                break;
                            case 3:
                                ConstantsProperties.GetProduct().DO4Counter = intValue;
                                break;
                            case 4:
                                ConstantsProperties.GetProduct().DO5Counter = intValue;
                                break;
                            default: break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception stops the loop. Contacts already read keep their new counter
                // values.
                _logger.Error(exception);
                return;
            }
        }

        /// <summary>
        /// Fills the timestamp, the two notification data values and the details text for each
        /// alarm already flagged active. Data 1 is scaled and formatted using the per-alarm or
        /// custom alarm calculation tables.
        /// </summary>
        private void LoadDataForActiveAlarms()
        {
            try
            {
                var propertyNames = new List<string>()
                {
                    "Notification timestamp",
                    "Notification data 1",
                    "Notification data 2"
                };

                var activeAlarmDataCalculations = ConstantsProperties.ActiveAlarmDataCalculations();

                // Only alarms with IsActive already true are visited. This method reads alarm data
                // but does not decide which alarms are active.
                foreach (var alarm in ConstantsProperties.GetProduct().ActiveAlarms.Where(a => a.IsActive))
                {
                    alarm.IsActive = true;

                    string details = string.Empty;
                    // Details templates are keyed by the alarm's integer value as a string. If the
                    // dictionary is null, the call is skipped and details stays empty.
                    ConstantsProperties.ActiveAlarmDetails?.TryGetValue(((int)alarm.Alarm).ToString(), out details);
                    // A failed TryGetValue sets details to null, so it is reset to empty to keep
                    // the Replace call below valid.
                    details = details ?? string.Empty;

                    // The alarm's integer value selects the notification record on the device.
                    var dataIndex = new List<KeyValuePair<string, object>>()
                    {
                        new KeyValuePair<string, object>("Notification external id", (int)alarm.Alarm)
                    };

                    var deviceData = _deviceManager.GetIndexedData(propertyNames, dataIndex);

                    if (deviceData.TryGetValue("Notification timestamp", out var cellValue))
                    {
                        alarm.Timestamp = cellValue.ToString();
                    }

                    // Data 2 is read before data 1 because the custom alarm lookup below matches
                    // LogId against NotificationData2. A blank value or "0" is stored as null.
                    if (deviceData.TryGetValue("Notification data 2", out cellValue))
                    {
                        string cellText = cellValue.ToString();
                        alarm.NotificationData2 = string.IsNullOrWhiteSpace(cellText) || cellText == "0" ? null : cellText;
                    }

                    if (deviceData.TryGetValue("Notification data 1", out cellValue))
                    {
                        string cellText = cellValue.ToString();

                        // This parse uses the current culture, unlike the other parses in this
                        // class. Non-numeric text skips scaling and is used as it stands.
                        if (double.TryParse(cellText, out var thisValue))
                        {
                            // Example: with a multiplier of 0.1 and data 1234, the product is
                            // 123.4. It is rounded to 6 decimals and then formatted with the
                            // entry's StringFormat in the invariant culture.
                            if (activeAlarmDataCalculations.TryGetValue((int)alarm.Alarm, out var dataCalculation))
                            {
                                cellText = Math.Round(dataCalculation.MultiplierToApplyToData * thisValue, 6).ToString(dataCalculation.StringFormat, CultureInfo.InvariantCulture);
                            }

                            // When a custom alarm entry's LogId equals NotificationData2, its
                            // result replaces any per-alarm result. This is because it recomputes
                            // from the raw thisValue and runs second.
                            if (ConstantsProperties.EventSectionDataCalculations().ContainsKey("CUSTOM ALARM") && ConstantsProperties.EventSectionDataCalculations()["CUSTOM ALARM"].Any(e => e.LogId == alarm.NotificationData2))
                            {
                                var eventDataCalculation = ConstantsProperties.EventSectionDataCalculations()["CUSTOM ALARM"].FirstOrDefault(e => e.LogId == alarm.NotificationData2);
                                cellText = Math.Round(eventDataCalculation.MultiplierToApplyToData * thisValue, 6).ToString(eventDataCalculation.StringFormat, CultureInfo.InvariantCulture);
                            }                           
                        }

                        // The final text, scaled or raw, is substituted for the "[Data1]"
                        // placeholder in the details template.
                        details = details.Replace("[Data1]", cellText);

                        // After substitution, only details equal to exactly "RULE A" keep a "0"
                        // data value. Every other alarm turns "0", like blank text, into null.
                        if (details == "RULE A")
                        {
                            alarm.NotificationData1 = string.IsNullOrWhiteSpace(cellText) ? null : cellText;
                        }
                        else
                        {
                            alarm.NotificationData1 = string.IsNullOrWhiteSpace(cellText) || cellText == "0" ? null : cellText;
                        }
                    }

                    // Details are assigned even when data 1 is missing. In that case any "[Data1]"
                    // placeholder stays in the text.
                    alarm.Details = details;                   
                }
            }
            catch (Exception exception)
            {
                // An exception ends processing for the remaining alarms. Alarms already handled
                // keep their updated fields.
                LogManager.GetCurrentClassLogger().Error(exception);
                return;
            }
        }

        /// <summary>
        /// Returns null when the text is not an integer. Otherwise the bit string from Utils is
        /// left-padded with '0' to at least 32 characters and then reversed. For example, a helper
        /// result of "101" becomes 29 zeros followed by "101", and then "101" followed by 29 zeros.
        /// Longer strings are not cut to 32 characters.
        /// </summary>
        private string GetBinaryBitsForActiveAlarms(string activeAlarms)
        {
            BigInteger bigInteger;

            if (!BigInteger.TryParse(activeAlarms, NumberStyles.Any, CultureInfo.InvariantCulture, out bigInteger))
            {
                return null;
            }

            char[] reverseBinaryString = Utils.BigIntToBinaryString(bigInteger).PadLeft(32, '0').ToCharArray();
            Array.Reverse(reverseBinaryString);
            return new string(reverseBinaryString);
        }

        /// <summary>
        /// Rebuilds OacSettings from scratch with one entry per output contact, in index order 0 to
        /// 4. Each entry holds the contact's source, mode and pulse duration.
        /// </summary>
        public void ReadOacConfigurations()
        {
            try
            {
                var propertyNames = new List<string>()
                {
                    "Output Contact Source Setting",
                    "Output Contact Mode Setting",
                    "Output Contact Pulse Duration Setting"
                };

                // Replacing the list drops every earlier entry, so after a successful call the
                // list holds exactly five settings.
                ConstantsProperties.GetProduct().OacSettings = new List<OacSetting>();

                for (int i = 0; i < 5; i++)
                {
                    var dataIndex = new List<KeyValuePair<string, object>>()
                    {
                        new KeyValuePair<string, object>("Output contact index", i)
                    };

                    var deviceData = _deviceManager.GetIndexedData(propertyNames, dataIndex);

                    var oacSetting = new OacSetting();
                    // The loop index is cast straight to OacEnum, so entry order and OacType both
                    // follow the device index.
                    oacSetting.OacType = (OacEnum)i;

                    // The integer is cast to GroupAlarmSettingEnum without a range check. A
                    // missing or non-integer value leaves SignalSource at its default.
                    if (deviceData.TryGetValue("Output Contact Source Setting", out var cellValue) && int.TryParse(cellValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var intValue))
                    {
                        oacSetting.SignalSource = (GroupAlarmSettingEnum)intValue;
                    }

                    // The mode is kept as the device's text. It is null when the key is absent.
                    oacSetting.ContactBehaviour = deviceData.TryGetValue("Output Contact Mode Setting", out cellValue) ? cellValue.ToString() : null;
                    // The pulse duration text goes through Utils.ConvertToOneFractionalDigitValue.
                    // It is null when the key is absent.
                    oacSetting.PulseDuration = deviceData.TryGetValue("Output Contact Pulse Duration Setting", out cellValue) ? Utils.ConvertToOneFractionalDigitValue(cellValue.ToString()) : null;

                    // Each entry is added even when some of its fields were missing, so the list
                    // position still matches the contact index.
                    ConstantsProperties.GetProduct().OacSettings.Add(oacSetting);
                }
            }
            catch (Exception exception)
            {
                // An exception leaves OacSettings holding only the entries for indexes completed
                // before the failure.
                _logger.Error(exception);
                return;
            }
        }
    }
}
