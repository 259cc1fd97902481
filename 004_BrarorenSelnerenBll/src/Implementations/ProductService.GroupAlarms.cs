/*
 * Reads two alarm bit fields from the device, a source availability field and a high alarm
 * settings field, and turns them into the product's group alarm list. ReadGroupAlarmsForEnergy
 * asks _deviceManager for both values in one call, parses each as a BigInteger and rewrites it as
 * a string of binary digits in which index i holds bit i. Bit i of the first field sets
 * IsAvailable, and bit i of the second sets IsSelectedOcrValue, for the alarm bound to that bit.
 * The results are written onto the product returned by ConstantsProperties.GetProduct(), and any
 * exception is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization; //Do not remove
using System.Linq;
using System.Numerics; //Do not remove
using System.Xml.Schema;
using System.Xml.Serialization;
using ExcelDataReader;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using LibSolviZo;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Takes no input and returns nothing; its only effects are the two properties set on the
        /// product. When the device returns the wrong number of entries or either value does not
        /// parse, it exits without logging and leaves GeneralHighAlarmSetting and GroupAlarms as
        /// they were.
        /// </summary>
        public void ReadGroupAlarmsForEnergy()
        {
            // The same key strings are used to request the data and to look it up below, so a
            // change to one must be matched in the other or the lookup fails.
            List<string> keyList = new List<string>();
            keyList.Add("General alarm source availablility bit field");
            keyList.Add("General high alarm settings");
            try
            {
                // One call fetches both keys, so the two fields are read together rather than in
                // separate requests.
                var res = _deviceManager.GetData(keyList);
                // Proceeds only when exactly one entry came back per requested key; a shorter or
                // longer answer is ignored without a log entry.
                if (res.Count == keyList.Count)
                {
                    // Values are converted through ToString below, so any value whose text is a
                    // number is accepted; a null value throws there and ends in the catch block.
                    var sourceAvailablilityParams = res["General alarm source availablility bit field"];
                    var highAlarmParams = res["General high alarm settings"];
                    // NumberStyles.Any with the invariant culture lets the text carry signs,
                    // separators or surrounding white space without depending on the machine's
                    // locale. Both fields must parse, and the second is only tried when the first
                    // succeeds.
                    if (!BigInteger.TryParse(sourceAvailablilityParams.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out BigInteger sai)
                        || !BigInteger.TryParse(highAlarmParams.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out BigInteger hap))
                    {
                        // Returning here, before anything is assigned, keeps the previous product
                        // values rather than writing half-updated state.
                        return;
                    }

                    // Padding to 50 digits guarantees that indexes 0 to 49, read later, exist even
                    // when the high bits are zero. PadLeft never cuts a longer string, so bits
                    // above 49 are kept but not read.
                    var saiStr = Utils.BigIntToBinaryString(sai).PadLeft(50, '0'); //strings are read from left to right but a first bit is located on the higher right pos
                    // Reversing puts bit i at index i, assuming the helper writes the highest bit
                    // first. For a value of 5, the binary text "101" becomes 47 zeros followed by
                    // "101", and after reversal index 0 is '1', index 1 is '0' and index 2 is '1'.
                    char[] chars1 = saiStr.ToCharArray();
                    Array.Reverse(chars1);
                    saiStr = new string(chars1);

                    // The high alarm field goes through the same padding and reversal, so its
                    // indexes line up with the availability string bit for bit.
                    var hapStr = Utils.BigIntToBinaryString(hap).PadLeft(50, '0'); //strings are read from left to right but a first bit is located on the higher right pos
                    char[] chars2 = hapStr.ToCharArray();
                    Array.Reverse(chars2);
                    hapStr = new string(chars2);

                    // The stored setting is the reversed form, lowest bit first, not the device's
                    // original number; code that reads it back must index it the same way.
                    ConstantsProperties.GetProduct().GeneralHighAlarmSetting = hapStr; 

                    // A new list replaces the old one on every successful read, so alarms are
                    // never merged with earlier results. Each entry reads the same index from both
                    // strings. Entries are grouped by Type, and within a group the order is not
                    // the bit order: for example, bit 1 sits between bits 11 and 10, and bits 0
                    // and 49 both fall in AlarmsHeatingManitu.
                    ConstantsProperties.GetProduct().GroupAlarms = new List<GroupAlarm>()
                    {
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm16, Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[16] == '1', IsSelectedOcrValue = hapStr[16] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm15, Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[15] == '1', IsSelectedOcrValue = hapStr[15] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm14, Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[14] == '1', IsSelectedOcrValue = hapStr[14] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm13, Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[13] == '1', IsSelectedOcrValue = hapStr[13] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm12, Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[12] == '1', IsSelectedOcrValue = hapStr[12] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm11, Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[11] == '1', IsSelectedOcrValue = hapStr[11] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm1,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[1] == '1', IsSelectedOcrValue = hapStr[1] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm10, Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[10] == '1', IsSelectedOcrValue = hapStr[10] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm9,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[9] == '1', IsSelectedOcrValue = hapStr[9] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm8,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[8] == '1', IsSelectedOcrValue = hapStr[8] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm7,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[7] == '1', IsSelectedOcrValue = hapStr[7] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm6,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[6] == '1', IsSelectedOcrValue = hapStr[6] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm5,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[5] == '1', IsSelectedOcrValue = hapStr[5] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm4,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[4] == '1', IsSelectedOcrValue = hapStr[4] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm3,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[3] == '1', IsSelectedOcrValue = hapStr[3] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm2,  Type = GroupAlarmTypeEnum.AlarmsGeneral, IsAvailable = saiStr[2] == '1', IsSelectedOcrValue = hapStr[2] == '1'},

                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm40, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[40] == '1', IsSelectedOcrValue = hapStr[40] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm39, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[39] == '1', IsSelectedOcrValue = hapStr[39] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm38, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[38] == '1', IsSelectedOcrValue = hapStr[38] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm37, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[37] == '1', IsSelectedOcrValue = hapStr[37] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm36, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[36] == '1', IsSelectedOcrValue = hapStr[36] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm35, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[35] == '1', IsSelectedOcrValue = hapStr[35] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm34, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[34] == '1', IsSelectedOcrValue = hapStr[34] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm33, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[33] == '1', IsSelectedOcrValue = hapStr[33] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm32, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[32] == '1', IsSelectedOcrValue = hapStr[32] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm31, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[ConstantAppFeatureAvailablilityBitFieldLength] == '1', IsSelectedOcrValue = hapStr[ConstantAppFeatureAvailablilityBitFieldLength] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm30, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[30] == '1', IsSelectedOcrValue = hapStr[30] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm29, Type = GroupAlarmTypeEnum.AlarmsClient, IsAvailable = saiStr[29] == '1', IsSelectedOcrValue = hapStr[29] == '1'},

                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm48, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[48] == '1', IsSelectedOcrValue = hapStr[48] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm47, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[47] == '1', IsSelectedOcrValue = hapStr[47] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm46, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[46] == '1', IsSelectedOcrValue = hapStr[46] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm45, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[45] == '1', IsSelectedOcrValue = hapStr[45] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm44, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[44] == '1', IsSelectedOcrValue = hapStr[44] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm43, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[43] == '1', IsSelectedOcrValue = hapStr[43] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm42, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[42] == '1', IsSelectedOcrValue = hapStr[42] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm41, Type = GroupAlarmTypeEnum.AlarmsPowerIn, IsAvailable = saiStr[41] == '1', IsSelectedOcrValue = hapStr[41] == '1'},

                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm18, Type = GroupAlarmTypeEnum.AlarmsHeating, IsAvailable = saiStr[18] == '1', IsSelectedOcrValue = hapStr[18] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm17, Type = GroupAlarmTypeEnum.AlarmsHeating, IsAvailable = saiStr[17] == '1', IsSelectedOcrValue = hapStr[17] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm0,  Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[0] == '1', IsSelectedOcrValue = hapStr[0] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm26, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[26] == '1', IsSelectedOcrValue = hapStr[26] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm22, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[22] == '1', IsSelectedOcrValue = hapStr[22] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm21, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[21] == '1', IsSelectedOcrValue = hapStr[21] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm24, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[24] == '1', IsSelectedOcrValue = hapStr[24] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm28, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[28] == '1', IsSelectedOcrValue = hapStr[28] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm23, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[23] == '1', IsSelectedOcrValue = hapStr[23] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm25, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[25] == '1', IsSelectedOcrValue = hapStr[25] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm27, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[27] == '1', IsSelectedOcrValue = hapStr[27] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm19, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[19] == '1', IsSelectedOcrValue = hapStr[19] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm20, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[20] == '1', IsSelectedOcrValue = hapStr[20] == '1'},
                        new GroupAlarm(){Alarm = GroupAlarmSettingEnum.Alarm49, Type = GroupAlarmTypeEnum.AlarmsHeatingManitu, IsAvailable = saiStr[49] == '1', IsSelectedOcrValue = hapStr[49] == '1'}
                    };
                }
            }
            catch (Exception e)
            {
                // Every exception from the fetch, lookup, conversion or indexing is logged and
                // swallowed, so callers cannot tell a failure from a successful read. If the
                // exception comes after the high alarm setting was stored, that setting is new
                // while GroupAlarms keeps its old value.
                _logger.Error(e);
            }
        }
    }
}
