namespace Braroren.Selneren.UI.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using Braroren.Selneren.UI.DTOs;

    /// <summary>
    /// Converts BDD event to UI event.
    /// </summary>
    public class EventConvertor
    {
        /// <summary>
        /// Compared as an exact string against LogData and Tag, so only the text "0" counts as
        /// absent; values such as "0.0" or " 0" count as present.
        /// </summary>
        private const string ConstantStringZero = "0";

        /// <summary>
        /// Converts a list of library event.
        /// </summary>
        /// <param name="eventList">The event list.</param>
        /// <returns>New list of list which is converted in UI Event.</returns>
        public List<Event> ConvertLibraryEventToUiEvent(List<Common.DTOs.Data.LibraryEvent> eventList)
        {
            // Builds one Event for each entry whose machine, user and fine timestamps all parse,
            // so the result can be shorter than eventList. An empty input gives an empty list, and
            // a null input throws when the foreach starts.
            var convertedEventList = new List<Event>();

            foreach (var libraryEvent in eventList)
            {
                // Parsing with NumberStyles.Any and the invariant culture reads "90.5" as 90.5
                // whatever the user's locale is. A null or non-numeric string makes TryParse
                // return false and the entry is dropped.
                var sucessMachine = double.TryParse(libraryEvent.TimestampMachine, NumberStyles.Any, CultureInfo.InvariantCulture, out var machineTimestamp);
                var sucessUser = double.TryParse(libraryEvent.TimestampUser, NumberStyles.Any, CultureInfo.InvariantCulture, out var userTimestamp);
                var sucessFine = double.TryParse(libraryEvent.TimestampFine, NumberStyles.Any, CultureInfo.InvariantCulture, out var fineTimestamp);

                if (sucessMachine && sucessUser && sucessFine)
                {
                    // Each timestamp is seconds after this origin; for example, TimestampMachine
                    // "90" gives a Timestamp one minute and thirty seconds past it. Of the methods
                    // here, only this one sets FineTimestamp.
                    var origin = new DateTime(2000, 1, 1);
                    // IsStart is true only when LogStatus is exactly "1". The raw LogStatus is
                    // copied as well, so consumers can still see other values.
                    convertedEventList.Add(new Event
                    {
                        Timestamp = origin.AddSeconds(machineTimestamp),
                        Type = this.ConvertNameToEnum(libraryEvent.SectionName),
                        Description = libraryEvent.Name,
                        UserDate = origin.AddSeconds(userTimestamp),
                        FineTimestamp = origin.AddSeconds(fineTimestamp),
                        Data = libraryEvent.Details,
                        IsStart = libraryEvent.LogStatus == "1",
                        LogStatus = libraryEvent.LogStatus
                    });
                }
            }

            return convertedEventList;
        }

        /// <summary>
        /// Converts a list of library event.
        /// </summary>
        /// <param name="eventList">The event list.</param>
        /// <returns>New list of list which is converted in UI Event.</returns>
        public List<Event> ConvertMccbEventToUiEvent(List<Common.DTOs.Data.LibraryEvent> eventList)
        {
            // Only the machine and user timestamps must parse here. Events are produced only for
            // the TRIP, SETTINGS PROTECTION and ALARM sections, and any other SectionName matches
            // no case, so the entry is dropped. Every event produced has IsActive set to true, and
            // IsStart is not set.
            var convertedEventList = new List<Event>();

            foreach (var libraryEvent in eventList)
            {
                var sucessMachine = double.TryParse(libraryEvent.TimestampMachine, NumberStyles.Any, CultureInfo.InvariantCulture, out var machineTimestamp);
                var sucessUser = double.TryParse(libraryEvent.TimestampUser, NumberStyles.Any, CultureInfo.InvariantCulture, out var userTimestamp);

                if (sucessMachine && sucessUser)
                {
                    var origin = new DateTime(2000, 1, 1);

                    var description = string.Empty;
                    switch (libraryEvent.SectionName)
                    {
                        case "TRIP":
                            // These four branches cover every combination of LogData and Tag being
                            // "0", so the description is always assigned. Each non-zero value adds
                            // a localized part. For example, Name "Long", LogData "2.5" and Tag
                            // "400" give "Long", then the Duration text with [2.5] s, then the
                            // Current text with [400] A.
                            if (libraryEvent.LogData != ConstantStringZero && libraryEvent.Tag != ConstantStringZero)
                            {
                                // The keys "Duration" and "Current" must exist in the application
                                // resources, because FindResource throws when a key is not found.
                                description = $"{libraryEvent.Name} " +
                                                        $"{{ {Application.Current.FindResource("Duration")}:[{libraryEvent.LogData}] s }}; " +
                                                        $"{{ {Application.Current.FindResource("Current")}:[{libraryEvent.Tag}] A}}";
                            }
                            else if (libraryEvent.LogData != ConstantStringZero && libraryEvent.Tag == ConstantStringZero)
                            {
                                description = $"{libraryEvent.Name} " +
                                                        $"{{ {Application.Current.FindResource("Duration")}:[{libraryEvent.LogData}] s }} ";
                            }
                            else if (libraryEvent.LogData == ConstantStringZero && libraryEvent.Tag != ConstantStringZero)
                            {
                                description = $"{libraryEvent.Name} " +
                                                         $"{{ {Application.Current.FindResource("Current")}:[{libraryEvent.Tag}] A}}";
                            }
                            else if (libraryEvent.LogData == ConstantStringZero && libraryEvent.Tag == ConstantStringZero)
                            {
                                // When both values are "0", the description is just the bare name.
                                description = libraryEvent.Name;
                            }

                            convertedEventList.Add(new Event
                            {
                                Timestamp = origin.AddSeconds(machineTimestamp),
                                Type = this.ConvertNameToEnum(libraryEvent.SectionName),
                                Description = description,
                                UserDate = origin.AddSeconds(userTimestamp),
                                Data = libraryEvent.Details,
                                IsActive = true
                            });
                            break;
                        case "SETTINGS PROTECTION":
                            // For setting changes, Name itself is used as a resource key. The text
                            // shows its localized form, then the previous value; for example,
                            // LogData "0.8" gives the localized name followed by (previous
                            // text:[0.8]).
                            convertedEventList.Add(new Event
                            {
                                Timestamp = origin.AddSeconds(machineTimestamp),
                                Type = this.ConvertNameToEnum(libraryEvent.SectionName),
                                Description =
                                            $"{Application.Current.FindResource(libraryEvent.Name)}({Application.Current.FindResource("previous")}:[{libraryEvent.LogData}])",
                                UserDate = origin.AddSeconds(userTimestamp),
                                Data = libraryEvent.Details,
                                IsActive = true  // Active
                            });
                            break;
                        case "ALARM":
                            // Alarm events take their description from Details instead of Name, so
                            // Description and Data carry the same text.
                            convertedEventList.Add(new Event
                            {
                                Timestamp = origin.AddSeconds(machineTimestamp),
                                Type = this.ConvertNameToEnum(libraryEvent.SectionName),
                                Description = libraryEvent.Details,
                                Data = libraryEvent.Details,
                                UserDate = origin.AddSeconds(userTimestamp),
                                IsActive = true // Active
                            });
                            break;
                    }
                }
            }

            return convertedEventList;
        }

        /// <summary>
        /// Converts a list of library event.
        /// </summary>
        /// <param name="eventList">The event list.</param>
        /// <returns>New list of list which is converted in UI Event.</returns>
        public List<Event> ConvertMccbTripEventToUiEvent(List<Common.DTOs.Data.LibraryEvent> eventList)
        {
            // Unlike the method above, every entry whose machine and user timestamps parse becomes
            // an event, whatever its SectionName. The name is wrapped in square brackets, and a
            // semicolon follows it whenever duration or current parts are added.
            var convertedEventList = new List<Event>();

            foreach (var libraryEvent in eventList)
            {
                var description = string.Empty;
                var sucessMachine = double.TryParse(libraryEvent.TimestampMachine, NumberStyles.Any, CultureInfo.InvariantCulture, out var machineTimestamp);
                var sucessUser = double.TryParse(libraryEvent.TimestampUser, NumberStyles.Any, CultureInfo.InvariantCulture, out var userTimestamp);

                if (sucessMachine && sucessUser)
                {
                    // Makes the same four-way choice as the TRIP case above. For example, LogData
                    // "0" and Tag "250" give "[Name];" followed by the Current text with [250] A.
                    if (libraryEvent.LogData != ConstantStringZero && libraryEvent.Tag != ConstantStringZero)
                    {
                        description = $"[{libraryEvent.Name}];" +
                                                $"{{ {Application.Current.FindResource("Duration")}:[{libraryEvent.LogData}] s }}; " +
                                                $"{{ {Application.Current.FindResource("Current")}:[{libraryEvent.Tag}] A}}";
                    }
                    else if (libraryEvent.LogData != ConstantStringZero && libraryEvent.Tag == ConstantStringZero)
                    {
                        description = $"[{libraryEvent.Name}];" +
                                                $"{{ {Application.Current.FindResource("Duration")}:[{libraryEvent.LogData}] s }}";
                    }
                    else if (libraryEvent.LogData == ConstantStringZero && libraryEvent.Tag != ConstantStringZero)
                    {
                        description = $"[{libraryEvent.Name}];" +
                                                 $"{{ {Application.Current.FindResource("Current")}:[{libraryEvent.Tag}] A}}";
                    }
                    else if (libraryEvent.LogData == ConstantStringZero && libraryEvent.Tag == ConstantStringZero)
                    {
                        description = "[" + libraryEvent.Name + "]";
                    }

                    // Type still comes from SectionName through ConvertNameToEnum. A non-TRIP
                    // section here therefore gets its own type, or Alarm when the name is unknown.
                    var tripEvent = new Event
                    {
                        Timestamp = new DateTime(2000, 1, 1).AddSeconds(machineTimestamp),
                        Type = this.ConvertNameToEnum(libraryEvent.SectionName),
                        Description = description,
                        UserDate = new DateTime(2000, 1, 1).AddSeconds(userTimestamp),
                        Data = libraryEvent.Details,
                        IsActive = true  // Active
                    };

                    convertedEventList.Add(tripEvent);
                }
            }

            return convertedEventList;
        }

        /// <summary>
        /// Converts a list of library event.
        /// </summary>
        /// <param name="eventList">The event list.</param>
        /// <returns>New list of list which is converted in UI Event.</returns>
        public List<Event> ConvertLibraryEventToUiEvent(List<Common.DTOs.ActiveAlarm> eventList)
        {
            // Overload for active alarms. Nothing is filtered here: each alarm yields exactly one
            // event of type Alarm, marked active, with a localized description and a subtype taken
            // from the alarm value.
            var convertedEventList = new List<Event>();

            foreach (var libraryEvent in eventList)
            {
                var origin = new DateTime(2000, 1, 1);
                EventSubTypeEnum? subType;
                // The key is "ActiveAlarm" followed by the enum value's text, for example
                // ActiveAlarmLOW_BATTERY. Because FindResource throws on a missing key, every
                // AlarmEnum value that reaches here needs a matching resource.
                var activeAlarmString = Application.Current.FindResource($"ActiveAlarm{libraryEvent.Alarm}").ToString();
                // Four alarm kinds get a specific subtype, and every other AlarmEnum value falls
                // back to NormalAlarm.
                switch (libraryEvent.Alarm)
                {
                    case Common.DTOs.Enums.AlarmEnum.LOW_BATTERY:
                        subType = EventSubTypeEnum.LowBatteryAlarm;
                        break;
                    case Common.DTOs.Enums.AlarmEnum.PRETRIP_TRIP_IMMINENT:
                        subType = EventSubTypeEnum.PreTripAlarm;
                        break;
                    case Common.DTOs.Enums.AlarmEnum.MAINTENANCE_IMMINENT:
                        subType = EventSubTypeEnum.MaintenancePreAlarm;
                        break;
                    case Common.DTOs.Enums.AlarmEnum.TRIP_IMMINENT:
                        subType = EventSubTypeEnum.TripAlarm;
                        break;
                    default:
                        subType = EventSubTypeEnum.NormalAlarm;
                        break;
                }

                convertedEventList.Add(new Event
                {
                    Timestamp = origin.AddSeconds(Convert.ToDouble(libraryEvent.Timestamp)),
                    Type = Braroren.Selneren.UI.DTOs.EventType.Alarm,
                    SubType = subType,
                    Data = libraryEvent.Details,
                    Description = activeAlarmString,
                    IsActive = true  // Active
                });
            }

            return convertedEventList;
        }

        /// <summary>
        /// Matches section names by exact, case-sensitive string comparison. Both settings sections
        /// map to Setting, CUSTOM ALARM maps to Alarm like ALARM, and DEV maps to Undefined. Any
        /// unknown name, including null, falls through to Alarm.
        /// </summary>
        private EventType ConvertNameToEnum(string eventType)
        {
            switch (eventType)
            {
                case "ALARM":
                    return EventType.Alarm;
                case "ERROR":
                    return EventType.Error;
                case "OPERATION":
                    return EventType.Operation;
                case "PRODUCT TEST":
                    return EventType.ProductTest;
                case "SETTINGS PROTECTION":
                    return EventType.Setting;
                case "SETTINGS MEASURE":
                    return EventType.Setting;       // Measure
                case "CUSTOM ALARM":
                    return EventType.Alarm;
                case "TRIP":
                    return EventType.Trip;
                case "DEV":
                    return EventType.Undefined;
                case "DIAGNOSTIC":
                    return EventType.Diagnostic;
                default:
                    return EventType.Alarm; // Default;
            }
        }
    }
}
