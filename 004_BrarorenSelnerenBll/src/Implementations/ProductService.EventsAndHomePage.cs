/*
 * Reads event logs and summary values from the connected device through _deviceManager and stores
 * the results on the shared product object returned by ConstantsProperties.GetProduct(). ReadEvent
 * walks each log section configured for an event tab and requests one indexed entry per position.
 * It turns each entry into a LibraryEvent by filling its details template through the
 * ConstantsProperties lookup tables, then appends the batch to EventsFromDevice. The other public
 * methods each request a fixed list of named values in one GetData call and copy them onto the
 * product only when every requested name came back. Errors in those methods are logged, not
 * rethrown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Product;
using Braroren.Selneren.Common.DTOs;
using NLog;
using System.Windows;
using Braroren.Selneren.Common.DTOs.Data;
using System.Globalization;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : Interfaces.IProductService
    {
        /// <summary>
        /// Reads one event tab. The IsStopEventReadingRequested flag is checked on entry, before
        /// each section and before each device request, and is cleared when it is honoured so the
        /// next call starts fresh. An early return discards every event gathered so far, because
        /// the append to EventsFromDevice only runs at the end. A nonzero offset caps how many
        /// entries each section reads.
        /// </summary>
        public void ReadEvent(string eventTabName, int offset = 0)
        {
            if (IsStopEventReadingRequested)
            {
                IsStopEventReadingRequested = false;
                return;
            }
            // Names of the indexed fields requested for every log entry; later steps index into
            // the result with these same strings.
            var listWhatToRead = new List<string>();
            listWhatToRead.Add("Log Id");
            listWhatToRead.Add("Log Data");
            listWhatToRead.Add("Log Data 2");
            listWhatToRead.Add("Log Status");
            listWhatToRead.Add("Log Timestamp Machine");
            listWhatToRead.Add("Log Timestamp User");
            listWhatToRead.Add("Log Timestamp Fine");

            var listIndexedDataRequestParameters = new List<KeyValuePair<string, object>>();

            // Section sizes come from a separate table for energy devices. An unknown tab name
            // yields a default pair with a null Value, so nothing is read and an empty list is
            // appended.
            var eventSectionSizeData = IsProductACBEnergy(ConstantsProperties.GetProduct().DeviceType)
                ? ConstantsProperties.EventSectionSizeForEnergy()
                    .FirstOrDefault(x => x.Key == eventTabName)
                : ConstantsProperties.EventSectionSize()
                    .FirstOrDefault(x => x.Key == eventTabName);

            var listLibraryEvents = new List<LibraryEvent>();
            if (eventSectionSizeData.Value != null)
            {
                foreach (EventSectionSize eventSectionSize in eventSectionSizeData.Value)
                {
                    //Check the available data size
                    int sectionSize = Convert.ToInt32(eventSectionSize.Size);

                    // Offset only ever shrinks the count: with a section size of 50, an offset of
                    // 10 reads positions 0 to 9, and an offset of 80 still reads 50. A negative
                    // offset is also smaller than the size, so the loop below runs zero times.
                    if (offset != 0 && offset < sectionSize)
                    {
                        sectionSize = offset;
                    }

                    // A lost connection is handled the same way as a stop request, so one check
                    // covers both cases.
                    if (IsConnected() != true)
                    {
                        IsStopEventReadingRequested = true;
                    }
                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    // Declared inside the section loop, so it resets for each section. Once set,
                    // the remaining positions of that section are skipped without any device
                    // request.
                    bool isCheckStopAlarm = false;
                    //Provide section index in the event tab 
                    for (int i = 0; i < sectionSize; i++)
                    {
                        if (!isCheckStopAlarm)
                        {
                            // The parameter list is reused and must be cleared, or requests would
                            // carry the previous position's pairs.
                            listIndexedDataRequestParameters.Clear();
                            listIndexedDataRequestParameters.Add(
                                new KeyValuePair<string, object>("Log section id", eventSectionSize.LogSectionId));
                            // Anteriority is the loop index, so position 0 is requested first,
                            // then 1, and so on up to sectionSize minus one.
                            listIndexedDataRequestParameters.Add(new KeyValuePair<string, object>("Log section anteriority", i));

                            if (IsConnected() != true)
                            {
                                IsStopEventReadingRequested = true;
                            }
                            if (IsStopEventReadingRequested)
                            {
                                IsStopEventReadingRequested = false;
                                return;
                            }

                            Dictionary<string, object> indexedData =
                                _deviceManager.GetIndexedData(listWhatToRead, listIndexedDataRequestParameters);

                            // An entry without a "Log Id" key is skipped silently.
                            if (indexedData.ContainsKey("Log Id"))
                            {
                                var eventLogId = indexedData["Log Id"].ToString();

                                //Filter out the events
                                if (eventLogId == "0")
                                {
                                    // A Log Id of "0" ends this section: it is not turned into an
                                    // event and no further positions are requested.
                                    isCheckStopAlarm = true;
                                }
                                else if (!string.IsNullOrEmpty(eventLogId))
                                {
                                    // These three values are read without a key check, so
                                    // GetIndexedData must return them whenever it returns "Log
                                    // Id".
                                    var logStatus = indexedData["Log Status"].ToString();
                                    var logData = indexedData["Log Data"].ToString();
                                    var logData2 = indexedData["Log Data 2"].ToString();

                                    // The details text is a template holding placeholders such as
                                    // [Data1], [Data2], [Data1.1] or [Data]. Every formatting step
                                    // below runs only when a template exists, so events without
                                    // one get raw data and null or empty details.
                                    var eventDetails = GetEventDetails(eventTabName, eventLogId);
                                    
                                    if (!string.IsNullOrEmpty(eventDetails))
                                    {
                                        // Step one maps raw codes to display text through
                                        // RealDataAndWhatToDisplay, for both data fields. It runs
                                        // before the numeric steps, so a value replaced by
                                        // non-numeric text fails their TryParse and is left alone.
                                        if (ConstantsProperties.EventSectionDataInterpretations()
                                                .ContainsKey(eventTabName)
                                            && ConstantsProperties.EventSectionDataInterpretations()[eventTabName]
                                                .Any(e => e.LogId == eventLogId))
                                        {
                                            // Only exact string keys match, so a raw "1" is
                                            // replaced but "1.0" is not.
                                            if (ConstantsProperties.EventSectionDataInterpretations()[eventTabName]
                                                    .FirstOrDefault(e => e.LogId == eventLogId).RealDataAndWhatToDisplay
                                                .ContainsKey(logData))
                                            {
                                                logData = ConstantsProperties.EventSectionDataInterpretations()[eventTabName]
                                                    .FirstOrDefault(e => e.LogId == eventLogId).RealDataAndWhatToDisplay[
                                                        logData];
                                            }

                                            if (ConstantsProperties.EventSectionDataInterpretations()[eventTabName]
                                                    .FirstOrDefault(e => e.LogId == eventLogId).RealDataAndWhatToDisplay
                                                .ContainsKey(logData2))
                                            {
                                                logData2 = ConstantsProperties.EventSectionDataInterpretations()[eventTabName]
                                                    .FirstOrDefault(e => e.LogId == eventLogId).RealDataAndWhatToDisplay[
                                                        logData2];
                                            }
                                        }


                                        // Step two scales numbers. For example, a multiplier of
                                        // 0.1 and raw data "1234" give 123.4 after rounding to six
                                        // decimals, which is then formatted with the entry's
                                        // StringFormat in invariant culture.
                                        if (ConstantsProperties.EventSectionDataCalculations().ContainsKey(eventTabName)
                                            && ConstantsProperties.EventSectionDataCalculations()[eventTabName]
                                                .Any(e => e.LogId == eventLogId))
                                        {
                                            var eventDataCalculation = ConstantsProperties.EventSectionDataCalculations()[
                                                    eventTabName]
                                                .FirstOrDefault(e => e.LogId == eventLogId);

                                            if (double.TryParse(logData, NumberStyles.Any,
                                                CultureInfo.InvariantCulture, out var valueData))
                                            {
                                                logData = (Math.Round(
                                                        eventDataCalculation
                                                            .MultiplierToApplyToData * valueData, 6))
                                                    .ToString(eventDataCalculation.StringFormat, CultureInfo.InvariantCulture);
                                            }

                                            // The second field of CUSTOM ALARM events is not
                                            // scaled, because it holds an alarm index that is used
                                            // further down as a resource key suffix.
                                            if (double.TryParse(logData2, NumberStyles.Any,
                                                    CultureInfo.InvariantCulture, out var valueData2)
                                                && eventTabName != "CUSTOM ALARM")
                                            {
                                                logData2 = (Math.Round(
                                                        eventDataCalculation
                                                            .MultiplierToApplyToData * valueData2, 6))
                                                    .ToString(eventDataCalculation.StringFormat, CultureInfo.InvariantCulture);
                                            }
                                        }

                                        // Step three zero-pads codes listed as error numbers.
                                        // Values below 10 get two leading zeros (7 becomes "007").
                                        // Values below ConstantDoubleHoundred get one (42 becomes
                                        // "042" when 42 is below that constant). Other values are
                                        // written plainly.
                                        if (ConstantsProperties.EventSectionDataErrorNumbers().ContainsKey(eventTabName)
                                            && ConstantsProperties.EventSectionDataErrorNumbers()[eventTabName]
                                                .Any(e => e == eventLogId))
                                        {
                                            if (double.TryParse(logData, NumberStyles.Any,
                                                CultureInfo.InvariantCulture, out var valueData))
                                            {
                                                if (valueData < 10)
                                                {
                                                    logData = string.Format("00{0}", valueData)
                                                        .ToString(CultureInfo.InvariantCulture);
                                                }
                                                else if (valueData < ConstantDoubleHoundred)
                                                {
                                                    logData = string.Format("0{0}", valueData)
                                                        .ToString(CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    logData = valueData
                                                        .ToString(CultureInfo.InvariantCulture);
                                                }
                                            }

                                            // The same padding rule is applied independently to
                                            // the second data field.
                                            if (double.TryParse(logData2, NumberStyles.Any,
                                                CultureInfo.InvariantCulture, out var valueData2))
                                            {
                                                if (valueData2 < 10)
                                                {
                                                    logData2 = string.Format("00{0}", valueData2)
                                                        .ToString(CultureInfo.InvariantCulture);
                                                }
                                                else if (valueData2 < ConstantDoubleHoundred)
                                                {
                                                    logData2 = string.Format("0{0}", valueData2)
                                                        .ToString(CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    logData2 = valueData2
                                                        .ToString(CultureInfo.InvariantCulture);
                                                }
                                            }
                                        }

                                        // Step four splits a 32-bit value into its high and low
                                        // 16-bit halves and fills [Data1.1] and [Data1.2]. For
                                        // example, 131075 gives msb 2 and Lsb 3. The [Data1] and
                                        // [Data2] replacements still run afterwards.
                                        if (ConstantsProperties.EventSectionDataMsbLsb().ContainsKey(eventTabName) &&
                                            ConstantsProperties.EventSectionDataMsbLsb()[eventTabName]
                                                .Any(e => e == eventLogId)
                                            && double.TryParse(logData, NumberStyles.Any,
                                                CultureInfo.InvariantCulture, out var valueDataMsbLsb))
                                        {
                                            // Convert.ToInt32 rounds a fractional double to the
                                            // nearest integer, with ties going to the even number.
                                            int m_student = Convert.ToInt32(valueDataMsbLsb);
                                            int msb = m_student / 65536;
                                            int Lsb = m_student % 65536;
                                            eventDetails = eventDetails.Replace("[Data1.1]",
                                                msb.ToString(CultureInfo.InvariantCulture));
                                            eventDetails = eventDetails.Replace("[Data1.2]",
                                                Lsb.ToString(CultureInfo.InvariantCulture));
                                        }

                                        if (eventTabName == "CUSTOM ALARM"
                                            && double.TryParse(logData2, NumberStyles.Any, CultureInfo.InvariantCulture,
                                                out var valueDataTwo))
                                        {
                                            // The custom alarm index is shifted by one before it
                                            // is displayed and used as a resource key, so a raw
                                            // "3" becomes "4". This happens only inside the
                                            // details branch, so without a template the raw value
                                            // is used below.
                                            valueDataTwo += 1;
                                            logData2 = valueDataTwo
                                                .ToString(CultureInfo.InvariantCulture);
                                        }

                                        if (eventTabName == "CUSTOM ALARM")
                                        {
                                            var dataToShow = string.Empty;
                                            // The comparison sign depends on both the list and the
                                            // status. A listed id with status "1", or an unlisted
                                            // id with status "0", shows "> value", and every other
                                            // combination shows "< value". For example, a listed
                                            // id with status "0" and data 42 shows "< 42".
                                            if ((ConstantsProperties.ListOfOverAlarmsOnOption2().Contains(eventLogId) &&
                                                 logStatus == "1")
                                                || (!ConstantsProperties.ListOfOverAlarmsOnOption2().Contains(eventLogId) &&
                                                    logStatus == "0"))
                                            {
                                                dataToShow = "> " + logData;
                                            }
                                            else
                                            {
                                                dataToShow = "< " + logData;
                                            }

                                            eventDetails = eventDetails.Replace("[Data]", dataToShow);
                                        }
                                        else
                                        {
                                            // Replace leaves the template unchanged when a
                                            // placeholder is absent, so templates may use either
                                            // field, both or neither.
                                            eventDetails = eventDetails.Replace("[Data1]", logData);
                                            eventDetails = eventDetails.Replace("[Data2]", logData2);
                                        }

                                    }

                                    var eventName = string.Empty;

                                    if (eventTabName == "CUSTOM ALARM")
                                    {
                                        // Custom alarm names are WPF resources keyed by the
                                        // adjusted index, such as ActiveAlarmCustomalarm4.
                                        // FindResource throws when no such key exists, and nothing
                                        // here catches that.
                                        eventName = Application.Current.FindResource("ActiveAlarmCustomalarm" + logData2)
                                            .ToString();
                                    }
                                    else
                                    {
                                        eventName = GetEventName(eventTabName, eventLogId);
                                    }


                                    // Timestamps are copied as returned by the device, with no
                                    // parsing. Only LogData is stored; logData2 appears only
                                    // through the details text.
                                    listLibraryEvents.Add(new LibraryEvent
                                    {
                                        LogData = logData,
                                        LogStatus = logStatus,
                                        Name = eventName,
                                        TimestampMachine = indexedData["Log Timestamp Machine"].ToString(),
                                        TimestampUser = indexedData["Log Timestamp User"].ToString(),
                                        SectionName = eventTabName,
                                        TimestampFine = indexedData["Log Timestamp Fine"].ToString(),
                                        Tag = GetEventTag(eventTabName, eventLogId),
                                        Details = eventDetails
                                    });
                                }
                                else
                                {
                                    // An empty, non-null Log Id is logged and produces no event;
                                    // reading moves on to the next position.
                                    LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadEvent)");
                                }
                            }
                        }
                    }
                }
            }

            // Appends without clearing, so events from earlier calls and other tabs stay in the
            // list.
            ConstantsProperties.GetProduct().EventsFromDevice.AddRange(listLibraryEvents);
        }

        /// <summary>
        /// Looks up the first category whose TabName matches, then the first event with that LogId.
        /// The tab must exist in EventCategoryList, because only the event lookup is
        /// null-conditional; an unknown LogId returns null.
        /// </summary>
        private string GetEventName(string tabName, string value)
        {
            return ConstantsProperties.EventCategoryList
                .FirstOrDefault(x => x.TabName == tabName)
                .EventList
                .FirstOrDefault(x => x.LogId == value)?.EventName;
        }

        /// <summary>
        /// Uses the same two-step lookup as GetEventName but returns the event's Tag.
        /// </summary>
        private string GetEventTag(string tabName, string value)
        {
            return ConstantsProperties.EventCategoryList
                .FirstOrDefault(x => x.TabName == tabName)
                .EventList
                .FirstOrDefault(x => x.LogId == value)?.Tag;
        }

        /// <summary>
        /// For CUSTOM ALARM tabs, a matching key in ActiveAlarmTableA takes priority. Otherwise the
        /// template comes from the category list's ToDisplayInData, or is null for an unknown
        /// LogId.
        /// </summary>
        private string GetEventDetails(string tabName, string value)
        {
            if (tabName == "CUSTOM ALARM" && ConstantsProperties.ActiveAlarmTableA != null &&
                ConstantsProperties.ActiveAlarmTableA.Any(a => a.Key == value))
            {
                return ConstantsProperties.ActiveAlarmTableA?.FirstOrDefault(a => a.Key == value).Value;
            }

            return ConstantsProperties.EventCategoryList
                .FirstOrDefault(x => x.TabName == tabName)
                .EventList
                .FirstOrDefault(x => x.LogId == value)?.ToDisplayInData;
        }

        /// <summary>
        /// Reads the trip unit type, pole count, protection switches and output contact state that
        /// the testing page needs, in a single GetData call.
        /// </summary>
        public void ReadDataForTestingPage()
        {
            var listWhatToRead = new List<string>
            {
                "Trip unit type",
                "Number of poles",
                "Short Protection",
                "Instantaneous Protection",
                "Ground Protection",
                "Neutral Protection",
                "Output contact module status"
            };

            try
            {
                var dico = _deviceManager.GetData(listWhatToRead);

                // A partial reply changes nothing. The count check makes sure every key indexed
                // below is present.
                if (dico.Count == listWhatToRead.Count)
                {
                    // DeviceType is assigned first. An unknown trip unit string throws from the
                    // dictionary indexer, which skips every later assignment and leaves the error
                    // to be logged.
                    ConstantsProperties.GetProduct().DeviceType =
                        ConstantsProperties.DeviceTypes()[dico["Trip unit type"]?.ToString()];
                    ConstantsProperties.GetProduct().Poles =
                        Common.DTOs.Converters.DevicePolesNoConverter.ConvertToEnum(dico["Number of poles"]);
                    // Comparisons ignore case. A protection is only ever set to "OFF" here, never
                    // back on, so the values left by an earlier read stay when the device reports
                    // the protection as active.
                    if (string.Compare(dico["Short Protection"]?.ToString(), "False",
                        true, CultureInfo.CurrentCulture) == 0)
                    {
                        ConstantsProperties.GetProduct().Isd = "OFF";
                    }
                    if (string.Compare(dico["Instantaneous Protection"]?.ToString(), "False",
                        true, CultureInfo.CurrentCulture) == 0)
                    {
                        ConstantsProperties.GetProduct().Ii = "OFF";
                    }
                    // Ground protection is reported with "Off" rather than "False", so it is
                    // compared against that text.
                    if (string.Compare(dico["Ground Protection"]?.ToString(), "Off",
                        true, CultureInfo.CurrentCulture) == 0)
                    {
                        ConstantsProperties.GetProduct().Ig = "OFF";
                    }
                    if (string.Compare(dico["Neutral Protection"]?.ToString(), "False",
                        true, CultureInfo.CurrentCulture) == 0)
                    {
                        ConstantsProperties.GetProduct().In_proc = "OFF";
                    }
                    // Any value other than "False", ignoring case, counts as present. A null value
                    // also gives true, because Compare with null is nonzero.
                    ConstantsProperties.GetProduct().OutputContactModuleStatus = string.Compare(dico["Output contact module status"]?.ToString(), "False",
                        true, CultureInfo.CurrentCulture) != 0;
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
        }

        /// <summary>
        /// Refreshes only DeviceType, mapping the device's trip unit string through DeviceTypes. An
        /// unknown string is logged through the catch and leaves the previous type in place.
        /// </summary>
        public void ReadDeviceType()
        {
            var listWhatToRead = new List<string>
            {
                "Trip unit type"
            };

            try
            {
                var dico = _deviceManager.GetData(listWhatToRead);

                if (dico.Count == listWhatToRead.Count)
                {
                    // Unlike ReadDataForTestingPage, this line has no null-conditional, so a null
                    // value raises an exception that the catch logs.
                    ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[dico["Trip unit type"].ToString()];
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Refreshes ProductRange by mapping the reported "Product Range" string through the
        /// ProductRange table. Unmatched strings and read errors are only logged.
        /// </summary>
        public void ReadProductRange()
        {
            var listWhatToRead = new List<string>
            {
                "Product Range"
            };

            try
            {
                var dico = _deviceManager.GetData(listWhatToRead);

                if (dico.Count == listWhatToRead.Count)
                {
                    ConstantsProperties.GetProduct().ProductRange =
                        ConstantsProperties.ProductRange()[dico["Product Range"].ToString()];
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Gathers everything the home page shows in one GetData call of nineteen names. If any
        /// name is missing from the reply, nothing is written.
        /// </summary>
        public void ReadAllDataForHomePage()
        {
            var listWhatToRead = new List<string>
            {
                "Port state: AX",
                "Trip unit type",
                "Frame size",
                "Number of poles",
                "Maintenance Date and time",
                "Operating time",
                "Low battery status",
                "Maintenance indicator status",
                "Nominal rating - In",
                "Custom Field 2",
                "Custom Field 1",
                "Maintenance Type",
                "rating plug IN",
                "Protection load rate: Phase 1",
                "Protection load rate: Phase 2",
                "Protection load rate: Phase 3",
                "Protection Current I1 v2",
                "Protection Current I2 v2",
                "Protection Current I3 v2"
            };

            try
            {
                var dico = _deviceManager.GetData(listWhatToRead);

                if (dico.Count == listWhatToRead.Count)
                {
                    // The AX port state decides BreakerStatus: true only for "True", ignoring
                    // case.
                    ConstantsProperties.GetProduct().BreakerStatus =
                        string.Compare(dico["Port state: AX"].ToString(), "True",
                            true, CultureInfo.CurrentCulture) == 0;
                    // The dictionary lookups for device type and frame size throw on unknown
                    // strings. Because assignments run in order, the fields above stay updated
                    // while every field below keeps its old value.
                    ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[dico["Trip unit type"].ToString()];
                    ConstantsProperties.GetProduct().FrameSize = ConstantsProperties.FrameSizeDisplay()[dico["Frame size"].ToString()];
                    ConstantsProperties.GetProduct().Poles =
                        Common.DTOs.Converters.DevicePolesNoConverter.ConvertToEnum(dico["Number of poles"]);
                    ConstantsProperties.GetProduct().LastMaintenance = dico["Maintenance Date and time"].ToString();
                    ConstantsProperties.GetProduct().OperationgTime = dico["Operating time"].ToString();
                    // The low battery flag and the maintenance flag are turned into the display
                    // constants ConstantDisplayOn or ConstantDisplayOff rather than stored as
                    // booleans.
                    ConstantsProperties.GetProduct().Battery =
                        string.Compare(dico["Low battery status"].ToString(), "True", true, CultureInfo.CurrentCulture) ==
                        0
                            ? ConstantDisplayOn
                            : ConstantDisplayOff;
                    ConstantsProperties.GetProduct().MaintenanceIndicator =
                        string.Compare(dico["Maintenance indicator status"].ToString(), "True", true,
                            CultureInfo.CurrentCulture) == 0
                            ? ConstantDisplayOn
                            : ConstantDisplayOff;
                    ConstantsProperties.GetProduct().Rating = dico["Nominal rating - In"].ToString();
                    // Custom fields may carry trailing NUL padding from fixed-length storage, so
                    // it is trimmed before display.
                    ConstantsProperties.GetProduct().LastCommissioning = dico["Custom Field 2"].ToString().TrimEnd('\0') ?? "-";
                    ConstantsProperties.GetProduct().ProductName = dico["Custom Field 1"].ToString().TrimEnd('\0') ?? "-";
                    ConstantsProperties.GetProduct().MaintenanceType =
                        ConvertMaintenanceType.GetEMaintenanceTypeFromString(dico["Maintenance Type"]
                            .ToString());
                    ConstantsProperties.GetProduct().RatingPlugIN = dico["rating plug IN"].ToString();
                    // Load rates are written only when they parse as integers. A failed parse
                    // keeps the previous value, and one out variable is reused across all three
                    // phases.
                    if (int.TryParse(dico["Protection load rate: Phase 1"].ToString(), NumberStyles.Any,
                        CultureInfo.InvariantCulture, out int value))
                    {
                        ConstantsProperties.GetProduct().ProtectionLoadRatePhase1 = value;
                    }

                    if (int.TryParse(dico["Protection load rate: Phase 2"].ToString(), NumberStyles.Any,
                        CultureInfo.InvariantCulture, out value))
                    {
                        ConstantsProperties.GetProduct().ProtectionLoadRatePhase2 = value;
                    }

                    if (int.TryParse(dico["Protection load rate: Phase 3"].ToString(), NumberStyles.Any,
                        CultureInfo.InvariantCulture, out value))
                    {
                        ConstantsProperties.GetProduct().ProtectionLoadRatePhase3 = value;
                    }

                    // The phase currents are stored as returned text, with no parsing or scaling.
                    ConstantsProperties.GetProduct().ProtectionCurrentI1v2 = dico["Protection Current I1 v2"].ToString();
                    ConstantsProperties.GetProduct().ProtectionCurrentI2v2 = dico["Protection Current I2 v2"].ToString();
                    ConstantsProperties.GetProduct().ProtectionCurrentI3v2 = dico["Protection Current I3 v2"].ToString();
                }
            }
            catch (Exception e)
            {
                // Any failure is logged with the exception details, and the product keeps whatever
                // was assigned before the failure.
                _logger.Error(e);
            }
        }
    }
}
