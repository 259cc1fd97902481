/*
 * Reads the protection-setting change history and the trip history of a circuit-breaker trip unit
 * through `_deviceManager` and appends the results to the shared product's `EventsFromDevice` list
 * as `LibraryEvent` entries. Both public methods first refresh `DeviceType` from the "Trip unit
 * type" value, because that string decides which history sections are read. The settings reader
 * then queries one section at a time, using `GetHistoryDataForMccb` to pick the first of five
 * history slots that returns every requested register. Both readers check
 * `IsStopEventReadingRequested` between device reads; a stop request clears the flag and returns
 * before anything is appended. Errors are logged through `_logger` rather than passed to the
 * caller.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Product;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Collects up to twelve settings-history events in a local list and appends them to the
        /// product in one call at the end. Which sections are read depends on `DeviceType`, which
        /// is refreshed first. Each section follows the same steps: build the register list, check
        /// for a stop request, fetch a complete slot, skip it when a timestamp reads "0", then add
        /// an event.
        /// </summary>
        public void ReadSettingsHistoryForMccb()
        {
            // A stop request made before reading starts is consumed here, so the next call reads
            // normally.
            if (IsStopEventReadingRequested)
            {
                IsStopEventReadingRequested = false;
                return;
            }
            // `registers` is reused and cleared for every section, while `indexData` is used only
            // for the trip unit type read.
            var registers = new List<string>();
            var indexData = new List<string>();

            #region Read Trip unit type

            // The device type is read first because the Tr, Tsd, I2T Short, Ii, Ground, I2T
            // Ground, Ig, Tg and logical-selectivity sections are chosen by comparing `DeviceType`
            // strings.
            indexData.Add("Trip unit type");

            // Events gather here and reach the product only at the end, so a stop or an exception
            // part-way discards every section already read.
            var eventList = new List<LibraryEvent>();
            try
            {
                // The result is used only when one value comes back for each requested name; on a
                // shorter result `DeviceType` keeps whatever value it already had.
                var data = _deviceManager.GetData(indexData);
                if (data.Count == indexData.Count)
                {
                    // The raw trip unit value is turned into a device-type string through the
                    // `DeviceTypes()` table; an exception from this lookup is logged below and the
                    // previous `DeviceType` stays in use.
                    ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[data["Trip unit type"].ToString()];
                }
                data.Clear();
            }
            catch (Exception e)
            {
                // A failure here does not stop the history read, which then proceeds with the old
                // `DeviceType`.
                _logger.Error(e);
            }


            #endregion Read Trip unit type

            #region 1. Get settings Ir

            // One try block covers every section, so an exception in any device read, including
            // one rethrown by `GetHistoryDataForMccb`, skips all remaining sections and the final
            // append.
            try
            {
                //Ir history
                registers.Add("Ir Setting History Timestamp Machine");
                registers.Add("Ir Setting History Timestamp User");
                // The first two names are the slot's timestamps and the third is the setting value
                // stored with them; the event below reads all three keys back out of the returned
                // dictionary.
                registers.Add("Setting History Ir");

                // The stop check sits after the register list is built but before the device is
                // queried, and returning here drops the events collected so far.
                if (IsStopEventReadingRequested)
                {
                    IsStopEventReadingRequested = false;
                    return;
                }

                // Returns the first of slots 1 to 5 whose read has all three values, or null when
                // none does; a null result simply adds no Ir event.
                var usedSlotData = GetHistoryDataForMccb(registers);
                if (usedSlotData != null)
                {
                    // The timestamps are compared as strings, so the device's raw values are
                    // converted with `ToString()` before the checks.
                    string timeStampMachine = usedSlotData["Ir Setting History Timestamp Machine"].ToString();
                    string timeStampUser = usedSlotData["Ir Setting History Timestamp User"].ToString();
                    // A slot whose machine or user timestamp reads exactly "0" produces no event.
                    if (timeStampMachine != "0" && timeStampUser != "0")
                    {
                        // Only an empty timestamp string reaches the else branch, because "0" was
                        // already filtered out above.
                        if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                        {
                            // The setting value goes into `LogData` and both timestamps are stored
                            // as the strings read; `SectionName` groups all settings entries under
                            // the same heading.
                            eventList.Add(new LibraryEvent
                            {
                                Name = "SettingHistoryIr",
                                LogData = usedSlotData["Setting History Ir"].ToString(),
                                TimestampMachine = usedSlotData["Ir Setting History Timestamp Machine"].ToString(),
                                TimestampUser = usedSlotData["Ir Setting History Timestamp User"].ToString(),
                                SectionName = "SETTINGS PROTECTION"
                            });
                        }
                        else
                        {
                            // This branch writes to a logger obtained from `LogManager` rather
                            // than `_logger`, and no event is added.
                            LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                        }
                    }
                }
                #endregion Get settings Ir

                #region 2. Get settings Tr

                // On an "MCCB LSnI" unit the Tr, Tsd, I2T Short and Ii sections inside this block
                // are skipped, while Ir, short protection and Isd are read for every device type.
                if (ConstantsProperties.GetProduct().DeviceType != "MCCB LSnI")
                {
                    // Clearing is required because `GetHistoryDataForMccb` accepts a slot only
                    // when its result count equals this list's count; leftover Ir names would
                    // raise the count to six and no slot could match.
                    registers.Clear();

                    #region Add registers

                    //Tr history
                    registers.Add("Tr Setting History Timestamp Machine");
                    registers.Add("Tr Setting History Timestamp User");
                    registers.Add("Setting History Tr");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    // `usedSlotData` is reassigned for each section, so a null here cannot leave
                    // the Ir slot's values in place.
                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Tr Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Tr Setting History Timestamp User"].ToString();
                        // Same rule as for Ir: a "0" machine or user timestamp means this Tr slot
                        // produces no event.
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The event name is a fixed string per section, independent of the
                                // register names that were read.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryTr",
                                    LogData = usedSlotData["Setting History Tr"].ToString(),
                                    TimestampMachine = usedSlotData["Tr Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Tr Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }

                #endregion Get settings Tr

                #region 3. Get settings Tsd

                    // Tsd follows the same steps as Tr and is also skipped on "MCCB LSnI" units.
                    registers.Clear();

                    #region Add registers

                    //Tsd history
                    registers.Add("Tsd Setting History Timestamp Machine");
                    registers.Add("Tsd Setting History Timestamp User");
                    registers.Add("Setting History Tsd");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Tsd Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Tsd Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The Tsd value is stored as `LogData`, together with the
                                // timestamps from the same slot.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryTsd",
                                    LogData = usedSlotData["Setting History Tsd"].ToString(),
                                    TimestampMachine = usedSlotData["Tsd Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Tsd Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }

                #endregion Get settings Tsd

                #region 4. Get settings with IndexData I2T Short

                    // I2T Short history is still inside the block that excludes "MCCB LSnI".
                    registers.Clear();

                    #region Add registers

                    //I2T Short history
                    registers.Add("I2T Short Setting History Timestamp Machine");
                    registers.Add("I2T Short Setting History Timestamp User");
                    registers.Add("Setting History I2T Short");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    // The slot search restarts at slot 1 for each section, so different sections
                    // can come from different slot numbers.
                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["I2T Short Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["I2T Short Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The event name is used exactly as written and must match
                                // whatever consumes `EventsFromDevice`.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryI2TShort",
                                    LogData = usedSlotData["Setting History I2T Short"].ToString(),
                                    TimestampMachine = usedSlotData["I2T Short Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["I2T Short Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }

                #endregion Get settings with IndexData I2T Short

                #region 5. Get settings with IndexData Ii

                    // Ii is the last section skipped for "MCCB LSnI"; the closing brace of that
                    // device-type block follows it.
                    registers.Clear();

                    #region Add registers

                    //Ii history
                    registers.Add("Ii Setting History Timestamp Machine");
                    registers.Add("Ii Setting History Timestamp User");
                    // The value register is named "Setting History Ii Factor", and the same key is
                    // read back for `LogData` below.
                    registers.Add("Setting History Ii Factor");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Ii Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Ii Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The event records the Ii factor value from the matched slot.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryIiFactor",
                                    LogData = usedSlotData["Setting History Ii Factor"].ToString(),
                                    TimestampMachine = usedSlotData["Ii Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Ii Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }
                }

                #endregion Get settings with IndexData Ii

                #region 6. Get settings with IndexData Isd

                // Runs for every device type, because it sits after the block that excludes "MCCB
                // LSnI".
                registers.Clear();

                #region Add registers

                //Isd History
                registers.Add("Short Setting History Timestamp Machine");
                registers.Add("Short Setting History Timestamp User");
                // This region produces two events: short protection here and the Isd factor in the
                // second read below.
                registers.Add("Setting History Short Protection");

                if (IsStopEventReadingRequested)
                {
                    IsStopEventReadingRequested = false;
                    return;
                }

                #endregion Add registers

                // A null result adds no short-protection event, and the Isd read below still runs.
                usedSlotData = GetHistoryDataForMccb(registers);
                if (usedSlotData != null)
                {
                    string timeStampMachine = usedSlotData["Short Setting History Timestamp Machine"].ToString();
                    string timeStampUser = usedSlotData["Short Setting History Timestamp User"].ToString();
                    if (timeStampMachine != "0" && timeStampUser != "0")
                    {
                        if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                        {
                            // Short protection is stored under its own name even though it shares
                            // a region with the Isd factor.
                            eventList.Add(new LibraryEvent
                            {
                                Name = "SettingHistoryShortProtection",
                                LogData = usedSlotData["Setting History Short Protection"].ToString(),
                                TimestampMachine = usedSlotData["Short Setting History Timestamp Machine"].ToString(),
                                TimestampUser = usedSlotData["Short Setting History Timestamp User"].ToString(),
                                SectionName = "SETTINGS PROTECTION"
                            });
                        }
                        else
                        {
                            LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                        }
                    }
                }

                // The list is cleared again before the second read of this region.
                registers.Clear();

                #region Add registers

                //Isd History
                registers.Add("Isd Setting History Timestamp Machine");
                registers.Add("Isd Setting History Timestamp User");
                registers.Add("Setting History Isd Factor");

                if (IsStopEventReadingRequested)
                {
                    IsStopEventReadingRequested = false;
                    return;
                }

                #endregion Add registers

                // Isd has its own slot search, so it can be found in a different slot from the
                // short-protection entry above.
                usedSlotData = GetHistoryDataForMccb(registers);
                if (usedSlotData != null)
                {
                    string timeStampMachine = usedSlotData["Isd Setting History Timestamp Machine"].ToString();
                    string timeStampUser = usedSlotData["Isd Setting History Timestamp User"].ToString();
                    if (timeStampMachine != "0" && timeStampUser != "0")
                    {
                        if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                        {
                            // The Isd factor value is stored as `LogData`.
                            eventList.Add(new LibraryEvent
                            {
                                Name = "SettingHistoryIsdFactor",
                                LogData = usedSlotData["Setting History Isd Factor"].ToString(),
                                TimestampMachine = usedSlotData["Isd Setting History Timestamp Machine"].ToString(),
                                TimestampUser = usedSlotData["Isd Setting History Timestamp User"].ToString(),
                                SectionName = "SETTINGS PROTECTION"
                            });
                        }
                        else
                        {
                            LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                        }
                    }
                }

                #endregion Get settings with IndexData Isd

                #region 7. Get settings with IndexData Ig

                // Ground history is read for three device types: "MCCB Energy", "MCCB Energy AB"
                // and "MCCB LSIG"; for every other type nothing is queried.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB" || ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG")
                {

                    registers.Clear();

                    registers.Add("Ground Setting History Timestamp Machine");
                    registers.Add("Ground Setting History Timestamp User");
                    registers.Add("Setting History Ground Protection");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    // The stop check above still applies even when only this gated section is left
                    // to run.
                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Ground Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Ground Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The ground protection setting is recorded with its own
                                // timestamps.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryGroundProtection",
                                    LogData = usedSlotData["Setting History Ground Protection"].ToString(),
                                    TimestampMachine = usedSlotData["Ground Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Ground Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }
                }
                #endregion Get settings with IndexData Ig

                #region 8. Get settings with IndexData I2T Ground

                // Uses the same three device types as the Ground section.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB" || ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG")
                {

                    registers.Clear();

                    #region Add registers

                    registers.Add("I2T Ground Setting History Timestamp Machine");
                    registers.Add("I2T Ground Setting History Timestamp User");
                    registers.Add("Setting History I2T Ground");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["I2T Ground Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["I2T Ground Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The event name is used exactly as written.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryI2tGroundt",
                                    LogData = usedSlotData["Setting History I2T Ground"].ToString(),
                                    TimestampMachine = usedSlotData["I2T Ground Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["I2T Ground Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }
                }
                #endregion Get settings with IndexData I2T Ground

                #region 9. Get settings with IndexData Ig Factor

                // From here to the end, sections are read only for "MCCB Energy" and "MCCB Energy
                // AB"; an "MCCB LSIG" unit stops after I2T Ground.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB")
                {

                    registers.Clear();

                    #region Add registers

                    //Ig history
                    registers.Add("Ig Setting History Timestamp Machine");
                    registers.Add("Ig Setting History Timestamp User");
                    registers.Add("Setting History Ig Factor");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Ig Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Ig Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The Ig factor value is stored as `LogData`.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryIgFactor",
                                    LogData = usedSlotData["Setting History Ig Factor"].ToString(),
                                    TimestampMachine = usedSlotData["Ig Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Ig Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }
                }

                #endregion Get settings with IndexData Ig Factor

                #region 10. Get settings with IndexData Tg

                // Tg uses the same two device types as Ig.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB")
                {

                    registers.Clear();
                    #region Add registers

                    //Tg history
                    registers.Add("Tg Setting History Timestamp Machine");
                    registers.Add("Tg Setting History Timestamp User");
                    registers.Add("Setting History Tg");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Tg Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Tg Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The Tg setting value and its slot timestamps make up this event.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryTg",
                                    LogData = usedSlotData["Setting History Tg"].ToString(),
                                    TimestampMachine = usedSlotData["Tg Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Tg Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }
                }

                #endregion Get settings with IndexData Tg

                #region 11. Get settings with IndexData Logsel Short

                // The logical-selectivity sections are read only for the two Energy types.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB")
                {
                    registers.Clear();

                    #region Add registers

                    //Logsel Short history
                    registers.Add("Logsel Short Setting History Timestamp Machine");
                    registers.Add("Logsel Short Setting History Timestamp User");
                    registers.Add("Setting History Logical Selectivity Short");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Logsel Short Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Logsel Short Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The event name spells out "LogicalSelectivity", while the
                                // register names use the shorter "Logsel" prefix.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryLogicalSelectivityShort",
                                    LogData = usedSlotData["Setting History Logical Selectivity Short"].ToString(),
                                    TimestampMachine = usedSlotData["Logsel Short Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Logsel Short Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }
                }

                #endregion Get settings with IndexData Logsel Short

                #region 12. Get settings with IndexData Logsel Ground

                // This is the last gated section; after it, all collected settings events are
                // appended.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB")
                {

                    registers.Clear();

                    #region Add registers

                    //Logsel Ground history
                    registers.Add("Logsel Ground Setting History Timestamp Machine");
                    registers.Add("Logsel Ground Setting History Timestamp User");
                    registers.Add("Setting History Logical Selectivity Ground");

                    if (IsStopEventReadingRequested)
                    {
                        IsStopEventReadingRequested = false;
                        return;
                    }

                    #endregion Add registers

                    usedSlotData = GetHistoryDataForMccb(registers);
                    if (usedSlotData != null)
                    {
                        string timeStampMachine = usedSlotData["Logsel Ground Setting History Timestamp Machine"].ToString();
                        string timeStampUser = usedSlotData["Logsel Ground Setting History Timestamp User"].ToString();
                        if (timeStampMachine != "0" && timeStampUser != "0")
                        {
                            if (!string.IsNullOrEmpty(timeStampMachine) && !string.IsNullOrEmpty(timeStampUser))
                            {
                                // The event name is used exactly as written.
                                eventList.Add(new LibraryEvent
                                {
                                    Name = "SettingHistoryLogicalSelectivityGroundt",
                                    LogData = usedSlotData["Setting History Logical Selectivity Ground"].ToString(),
                                    TimestampMachine = usedSlotData["Logsel Ground Setting History Timestamp Machine"].ToString(),
                                    TimestampUser = usedSlotData["Logsel Ground Setting History Timestamp User"].ToString(),
                                    SectionName = "SETTINGS PROTECTION"
                                });
                            }
                            else
                            {
                                LogManager.GetCurrentClassLogger().Info("This case should never happen (ProductService - ReadSettingsHistoryForMccb)");
                            }
                        }
                    }
                }

                #endregion Get settings with IndexData Logsel Ground
                // Reached only when no stop request and no exception happened, so the product gets
                // either every collected settings event or none.
                ConstantsProperties.GetProduct().EventsFromDevice.AddRange(eventList);
                // The count covers only this call's settings events, not the whole
                // `EventsFromDevice` list.
                _logger.Info($"ReadSettingsHistoryForMccb -- We read {eventList.Count}  settings logs ");

            }
            catch (Exception e)
            {
                // Logging here keeps the exception from the caller, and the local `eventList` is
                // discarded.
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Searches history slots 1 to 5 in order and returns the first result whose entry count
        /// equals `indexData.Count`. Example: if slot 1 returns two of three values and slot 2
        /// returns all three, slot 2's dictionary is returned and slots 3 to 5 are never queried.
        /// Returns null when no slot matches; device exceptions propagate to the caller.
        /// </summary>
        private Dictionary<string, object> GetHistoryDataForMccb(List<string> indexData)
        {
            try
            {
                // One filter list is reused, so it is cleared before each slot so that only one
                // slot index is sent.
                var filter = new List<KeyValuePair<string, object>>();
                // Only five slots are tried; a matching entry in a higher slot is never found.
                for (int i = 1; i <= 5; i++)
                {
                    filter.Clear();
                    // The slot index is passed to `GetIndexedData` as a filter key paired with the
                    // loop counter.
                    filter.Add(new KeyValuePair<string, object>("History slot index", i));

                    var data = _deviceManager.GetIndexedData(indexData, filter);
                    // A complete read ends the search at once; a partial read moves on to the next
                    // slot.
                    if (data.Count == indexData.Count)
                        return data;
                }
            }
            catch (Exception e)
            {
                // The exception is rethrown instead of handled, so the caller's catch decides what
                // happens.
                throw e;
            }

            // Null means none of the five slots returned a full set of values; callers treat it as
            // "no event for this section".
            return null;
        }

        /// <summary>
        /// Reads up to ten trip-history slots, for "MCCB Energy" and "MCCB Energy AB" only, and
        /// appends one event per fully read slot. Like the settings reader, it refreshes
        /// `DeviceType` first and adds events only at the end.
        /// </summary>
        public void ReadTripHistoryForMccb()
        {
            // A pending stop request is consumed before any device access.
            if (IsStopEventReadingRequested)
            {
                IsStopEventReadingRequested = false;
                return;
            }
            var indexData = new List<string>();

            #region Read Trip unit type

            // The device type is re-read here, so this method works the same whether or not the
            // settings reader ran first.
            indexData.Add("Trip unit type");

            var eventList = new List<LibraryEvent>();
            try
            {
                var data = _deviceManager.GetData(indexData);
                if (data.Count == indexData.Count)
                {
                    // A failed lookup is logged below and the previous `DeviceType` is kept, which
                    // decides whether trips are read at all.
                    ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[data["Trip unit type"].ToString()];
                }
                data.Clear();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            #endregion Read Trip unit type

            #region Read Trips

            // Five values are read for each trip slot; a slot counts as usable only if all five
            // come back.
            var indexedData = new List<string>()
            {
                 // Trip history     
                 "history trip event alarm id",
                 "history trip event time machine",
                 "history trip event time user",
                 "history trip event duration",
                 "history trip event current"
            };

            // The filter is shared across loop iterations and cleared before each read.
            var filter = new List<KeyValuePair<string, object>>();

            try
            {
                // For any other device type no trips are read, and the append below adds nothing
                // and logs a count of zero.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" || ConstantsProperties.GetProduct().DeviceType == "MCCB Energy AB")
                {
                    // Unlike `GetHistoryDataForMccb`, which stops at the first complete slot, this
                    // loop reads all ten trip slots and keeps every complete one.
                    for (int index = 1; index <= 10; index++)
                    {
                        // The stop check runs once per slot, so a request between slots returns
                        // and discards every trip already collected.
                        if (IsStopEventReadingRequested)
                        {
                            IsStopEventReadingRequested = false;
                            return;
                        }
                        filter.Clear();
                        // Each slot is selected with the "trip event slot index" filter key,
                        // numbered from 1.
                        filter.Add(new KeyValuePair<string, object>("trip event slot index", index));

                        // An exception from this read leaves the loop and is logged, and no trips
                        // are appended.
                        var data = _deviceManager.GetIndexedData(indexedData, filter);
                        // A slot that returns fewer than five values is skipped without logging,
                        // and the loop moves on to the next index.
                        if (data.Count == indexedData.Count)
                        {
                            // Unlike the settings history, trip entries have no timestamp check,
                            // so a slot with "0" timestamps still becomes an event. The alarm id
                            // becomes the event name, the duration LogData and the current Tag.
                            eventList.Add(new LibraryEvent
                            {
                                Name = data["history trip event alarm id"].ToString(),
                                TimestampMachine = data["history trip event time machine"].ToString(),
                                TimestampUser = data["history trip event time user"].ToString(),
                                LogData = data["history trip event duration"].ToString(),
                                Tag = data["history trip event current"].ToString(),
                                SectionName = "TRIP"
                            });
                        }
                    }
                }
                // Trip events go into the same `EventsFromDevice` list as the settings events,
                // told apart by their "TRIP" section name.
                ConstantsProperties.GetProduct().EventsFromDevice.AddRange(eventList);
                _logger.Info($"ReadTripHistoryForMccb -- We read {eventList.Count}  trips logs ");
            }
            catch (Exception e)
            {
                // Exceptions from the trip read are logged and not passed to the caller.
                _logger.Error(e);
            }

            #endregion Read Trips


        }

    }
}
