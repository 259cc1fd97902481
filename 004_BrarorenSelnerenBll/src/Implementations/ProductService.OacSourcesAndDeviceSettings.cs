/*
 * Reads protection, maintenance, trip-counter and output-contact source settings from the device
 * by name and copies them, converted to display strings, flags and numbers, onto the shared
 * product object from ConstantsProperties.GetProduct(). It also writes settings back and checks or
 * ends the connection. Each read method builds a list of setting names, asks
 * _deviceManager.GetData for them, then looks each value up by the same name string. All read
 * methods except ReadTripsCounters stop without changes when the returned count differs from the
 * requested count. Exceptions are logged rather than thrown, so a failure part-way leaves the
 * product with a mix of new and earlier values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using LibSolviZo.Models;
using NLog;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Ir1 knob (coarse long-time setting): knob position to the factor of In.
        /// </summary>
        private static readonly Dictionary<string, string> Ir1Values = new Dictionary<string, string>
        {
            { "0", "0.4" }, { "1", "0.5" }, { "2", "0.6" }, { "3", "0.7" }, { "4", "0.8" }, { "5", "0.9" }, { "6", "1" }
        };

        /// <summary>
        /// Ir2 knob (fine long-time setting): knob position to the factor applied on top of Ir1.
        /// </summary>
        private static readonly Dictionary<string, string> Ir2Values = new Dictionary<string, string>
        {
            { "0", "0.9" }, { "1", "0.92" }, { "2", "0.94" }, { "3", "0.96" }, { "4", "0.98" }, { "5", "1" }
        };

        /// <summary>
        /// Read the oac signal sources
        /// </summary>
        public void ReadOACsignalSource()
        {
            // The two names must match the keys used below exactly, because values are fetched
            // from the returned dictionary by these same strings.
            List<string> settingsNames = new List<string>
            {
                "Output contact source availability bit field",
                "Digital Input"
            };

            // Any exception from the device read or the conversions below is caught and logged, so
            // the caller sees a normal return either way.
            try
            {
                // The returned dictionary is keyed by setting name and is indexed by those names
                // in the steps below.
                var valuesDictionary = _deviceManager.GetData(settingsNames);
                // A short result returns before anything is written to the product, so both
                // DigitalInput and OacSignalSources keep their earlier values.
                if (valuesDictionary.Count != settingsNames.Count)
                {
                    return;
                }

                // DigitalInput is stored before the bit field is parsed because the digitalInput
                // flag below reads it back from the product. If the parse then fails, this new
                // DigitalInput stays while OacSignalSources is left unchanged.
                ConstantsProperties.GetProduct().DigitalInput =
                    ConvertDigitalInput.GetDigitalInputTypeFromString(valuesDictionary["Digital Input"].ToString());

                // The bit field is text parsed into a BigInteger with NumberStyles.Any and the
                // invariant culture. Text that does not parse ends the method with the source list
                // untouched.
                if (!BigInteger.TryParse(valuesDictionary["Output contact source availability bit field"].ToString(),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out var i))
                {
                    return;
                }

                // The flag is true only when the product has no digital input configured. It
                // becomes CanContactBehaviourBeLatching for every source from position 17 to 48.
                var digitalInput = ConstantsProperties.GetProduct().DigitalInput == DigitalInputEnum.NoDigitalInput;

                // Padding to 50 characters guarantees that indexes 0 to 49, all of which are read
                // below, exist even when the binary text is shorter. If the text is longer, the
                // padding adds nothing, and after the reversal the extra characters sit above
                // index 49, where nothing reads them.
                var value = Utils.BigIntToBinaryString(i).PadLeft(50, '0');
                // Reversing puts the last character of the padded text at index 0. For example, if
                // the helper returns "101", the padded and reversed string has '1' at index 0, '0'
                // at 1, '1' at 2 and '0' everywhere else.
                var charArray = value.ToCharArray();
                Array.Reverse(charArray);
                value = new string(charArray);
                // The whole list is replaced, not merged. Each of the 50 positions 0 to 49 is read
                // by exactly one entry, but the list order does not follow the position order.
                // IsAvailable is true when the character at that entry's position is '1'.
                ConstantsProperties.GetProduct().OacSignalSources = new List<OacSignalSource>
                {
                    new OacSignalSource
                    {
                        // Positions 0 to 16 are the first sixteen entries plus OAC_ALARM_SYS_LOST
                        // near the end. They are fixed as latching and never set
                        // CanContactBehaviourBeLatching. The final entry, at position 49, sets
                        // neither latching property.
                        Alarm = GroupAlarmSettingEnum.OAC_STATUS_CHANGE,
                        IsAvailable = value[16] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ERROR_SELF_TEST_INSTR,
                        IsAvailable = value[15] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ERROR_SELF_TEST_FACT_PARAM,
                        IsAvailable = value[14] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ERROR_CC,
                        IsAvailable = value[13] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_INTERNAL_PROTECTION,
                        IsAvailable = value[12] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_INTERNAL_COMM,
                        IsAvailable = value[11] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_BAD_SENSOR,
                        IsAvailable = value[1] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ASD,
                        IsAvailable = value[10] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_MODE_ZSI,
                        IsAvailable = value[9] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_MODE_MAINTENANCE,
                        IsAvailable = value[8] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_VIOLATION_W,
                        IsAvailable = value[7] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_IMBALANCE_V,
                        IsAvailable = value[6] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_N,
                        IsAvailable = value[5] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_G,
                        IsAvailable = value[4] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_I,
                        IsAvailable = value[3] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_S,
                        IsAvailable = value[2] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Ready_For_Short_Time_Protection,
                        IsAvailable = value[48] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Ready_For_Long_Time_Protection,
                        IsAvailable = value[47] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Ready_For_Ground_Fault_Protection,
                        IsAvailable = value[46] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Ready_For_Instantaneous_Protection,
                        IsAvailable = value[45] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Ready_For_Zone_Selective_Interlocking_Protection,
                        IsAvailable = value[44] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_43,
                        IsAvailable = value[43] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Trip_By_Long_Time_Protection,
                        IsAvailable = value[42] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Trip_By_Short_Time_Protection,
                        IsAvailable = value[41] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Trip_By_Ground_Fault_Protection,
                        IsAvailable = value[40] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Trip_By_Instantaneous_Protection,
                        IsAvailable = value[39] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_38,
                        IsAvailable = value[38] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_37,
                        IsAvailable = value[37] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_36,
                        IsAvailable = value[36] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_35,
                        IsAvailable = value[35] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_34,
                        IsAvailable = value[34] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_33,
                        IsAvailable = value[33] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_32,
                        IsAvailable = value[32] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Trip_By_Program_Lock,
                        IsAvailable = value[31] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_30,
                        IsAvailable = value[30] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.In_reserved_29,
                        IsAvailable = value[29] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Trip_By_MCR_Protection,
                        IsAvailable = value[18] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.Trip_By_IO_Protection,
                        IsAvailable = value[17] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_SYS_LOST,
                        IsAvailable = value[0] == '1',
                        IsContactBehaviourLatching = true
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_MEMORY,
                        IsAvailable = value[26] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_REO_MODBUS,
                        IsAvailable = value[22] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_PRACT_BDTST,
                        IsAvailable = value[21] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_REO_OacRating,
                        IsAvailable = value[24] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_RESET_ENERGY,
                        IsAvailable = value[28] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_UTEST,
                        IsAvailable = value[23] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_UCx,
                        IsAvailable = value[25] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_OACxIO,
                        IsAvailable = value[27] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_REO_BDSETYPE,
                        IsAvailable = value[19] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_ALARM_REO_BDNUMB,
                        IsAvailable = value[20] == '1',
                        CanContactBehaviourBeLatching = digitalInput
                    },
                    new OacSignalSource
                    {
                        Alarm = GroupAlarmSettingEnum.OAC_VIOLATION_MAINT_BLCK,
                        IsAvailable = value[49] == '1',
                    }
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Set data for protection settings
        /// </summary>
        /// <param name="settings"></param>
        public void SetDataForProtectionSettings(List<KeyValuePair<string, object>> settings)
        {
            // The caller's name and value pairs are passed straight to the device manager, with no
            // checking or conversion here.
            _deviceManager.SetData(settings);
        }

        /// <summary>
        /// Set the dual settings preference
        /// </summary>
        /// <param name="isEnabled"></param>
        public void SetDualSettingsEnable(bool isEnabled)
        {
            // The flag is sent as the integer 1 or 0 under this one setting name, not as a bool.
            var settings = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Dual Settings Enable", isEnabled ? 1 : 0)
            };

            // Only this single setting is written, through the same SetData path the protection
            // settings use.
            _deviceManager.SetData(settings);
        }

        /// <summary>
        /// Read the B setting given to the energy page
        /// </summary>
        public void ReadDeviceSettingsValuesForProfileBForEnergy()
        {
            // These names ask for the B profile of the long-time, short-time, instantaneous and
            // ground settings, plus the nominal rating shared with the other read.
            var settingsNames = new List<string> { "Nominal rating - In", "Ir Factor B", "Tr B", "LTD curve setting B" };
            settingsNames.Add("Short Protection B");
            settingsNames.Add("Isd Factor v2 B");
            settingsNames.Add("Tsd v2 B");
            settingsNames.Add("I2T Short B");
            settingsNames.Add("Instantaneous Protection B");
            settingsNames.Add("Ii Factor v2 B");
            settingsNames.Add("Ground Protection B");
            settingsNames.Add("Ig Factor B");
            settingsNames.Add("Tg v2 B");
            settingsNames.Add("I2T Ground B");

            try
            {
                // A setting whose value comes back null throws on ToString below. That exception
                // is caught and logged, and any fields assigned before it keep their new values.
                var valuesDictionary = _deviceManager.GetData(settingsNames);
                // If the count differs from the fourteen names requested, the method returns
                // before writing any B-profile field.
                if (valuesDictionary.Count != settingsNames.Count)
                {
                    return;
                }

                // Read from the array of data
                ConstantsProperties.GetProduct().Rating = valuesDictionary["Nominal rating - In"].ToString();
                // The B Ir factor is formatted to two fractional digits by the Utils helper and
                // stored in IrFactorA as the property is named.
                ConstantsProperties.GetProduct().IrFactorA = Utils.ConvertToTwoFractionalDigitValue(valuesDictionary["Ir Factor B"].ToString());
                // Tr B is reduced to one fractional digit by the Utils helper before it is stored.
                ConstantsProperties.GetProduct().Tr_B = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Tr B"].ToString());
                // The curve setting is stored as the raw device text, with no conversion.
                ConstantsProperties.GetProduct().LCurveTypeB = valuesDictionary["LTD curve setting B"].ToString();
                // Only the text "False", ignoring case, gives "OFF". Any other text, including an
                // empty string, gives "ON", which is the reverse of the instantaneous check below.
                ConstantsProperties.GetProduct().ShortProtectionActiveB = string.Compare(valuesDictionary["Short Protection B"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                    ? "OFF"
                    : "ON";
                // Isd B gets the same one-fractional-digit formatting as Tr B.
                ConstantsProperties.GetProduct().Isd_B = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Isd Factor v2 B"].ToString());
                // An empty Tsd B leaves the earlier Tsd_B value in place instead of clearing it.
                if (!string.IsNullOrEmpty(valuesDictionary["Tsd v2 B"].ToString()))
                {
                    ConstantsProperties.GetProduct().Tsd_B = valuesDictionary["Tsd v2 B"].ToString();
                }

                // I2tShortB is true only for the text "True", ignoring case. Every other value,
                // including empty, gives false.
                ConstantsProperties.GetProduct().I2tShortB = string.Compare(valuesDictionary["I2T Short B"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                // Here only "True" gives "ON" and every other value gives "OFF", so an unexpected
                // or empty value shows OFF, unlike the short-protection check above.
                ConstantsProperties.GetProduct().InstantaneousProtectionActiveB = string.Compare(valuesDictionary["Instantaneous Protection B"].ToString(), "True", true,
                    CultureInfo.CurrentCulture) == 0
                    ? "ON"
                    : "OFF";
                // Ii B is reduced to one fractional digit before it is stored.
                ConstantsProperties.GetProduct().Ii_B = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Ii Factor v2 B"].ToString());
                // Ground protection is compared with ConstantDisplayOff, not with "False". It is
                // "OFF" only on a case-insensitive match with that constant and "ON" otherwise.
                ConstantsProperties.GetProduct().GroundProtectionActiveB = string.Compare(valuesDictionary["Ground Protection B"].ToString(), ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0 ? "OFF" : "ON";
                // Ig B is formatted to one fractional digit.
                ConstantsProperties.GetProduct().Ig_B = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Ig Factor B"].ToString());
                // Tg B is stored as the raw device text, unlike Ig B just above.
                ConstantsProperties.GetProduct().Tg_B = valuesDictionary["Tg v2 B"].ToString();
                // As with I2T Short B, only "True", ignoring case, sets the flag.
                ConstantsProperties.GetProduct().I2tGroundB = string.Compare(valuesDictionary["I2T Ground B"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
            }
            catch (Exception ex)
            {
                // Only logs. Fields assigned before the failing line keep their new values.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Read all the settings once
        /// </summary>
        public void ReadAllDeviceSettingsValues()
        {
            // These names request the active (non-B) protection settings, the neutral settings,
            // the two Ir knob positions and both selectivity flags, nineteen names in all.
            var settingsNames = new List<string> { "Nominal rating - In", "Ir", "Tr", "Isd Factor", "Tsd v2", "I2T Short", "Short Protection" };
            settingsNames.Add("Ii Factor v2");
            settingsNames.Add("Instantaneous Protection");
            settingsNames.Add("Ig Factor");
            settingsNames.Add("Tg v2");
            settingsNames.Add("I2T Ground");
            settingsNames.Add("Ground Protection");
            settingsNames.Add("Neutral coefficient v2");
            settingsNames.Add("Neutral Protection");
            settingsNames.Add("Knob position: Ir1");
            settingsNames.Add("Knob position: Ir2");
            settingsNames.Add("Logical Selectivity Short");
            settingsNames.Add("Logical Selectivity Ground");

            try
            {
                // All values are fetched in one GetData call and then read from the dictionary by
                // name.
                var valuesDictionary = _deviceManager.GetData(settingsNames);
                if (valuesDictionary.Count != settingsNames.Count)
                {
                    // If any requested name is missing from the result by count, no product field
                    // is touched.
                    return;
                }

                // Read from the array of data
                ConstantsProperties.GetProduct().Rating = valuesDictionary["Nominal rating - In"].ToString();
                // Ir is stored as raw device text, unlike the formatted factors that follow.
                ConstantsProperties.GetProduct().Ir_A = valuesDictionary["Ir"].ToString();
                ConstantsProperties.GetProduct().Tr = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Tr"].ToString());
                ConstantsProperties.GetProduct().Isd = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Isd Factor"].ToString());
                // This "ON"/"OFF" text is the suffix for the Tsd display string built below, and
                // the same variable is reused later for the ground suffix.
                var i2T = string.Compare(valuesDictionary["I2T Short"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                    ? "ON"
                    : "OFF";
                // The boolean is worked out separately from the text above by the same
                // case-insensitive match with "True".
                ConstantsProperties.GetProduct().I2tShort =
                    string.Compare(valuesDictionary["I2T Short"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                // Tsd arrives in milliseconds. If it does not parse as a double under the
                // invariant culture, both TsdInSeconds and Tsd keep their earlier values.
                var tsd = valuesDictionary["Tsd v2"].ToString();
                if (double.TryParse(tsd, NumberStyles.Any, CultureInfo.InvariantCulture, out var tsdDoubleValue))
                {
                    // Example: "200" parses to 200 ms, which is 0.2 s. With I2T Short "True", Tsd
                    // becomes "0.20, i²t ON".
                    var timeSpan = TimeSpan.FromMilliseconds(tsdDoubleValue);
                    ConstantsProperties.GetProduct().TsdInSeconds = timeSpan.TotalSeconds;
                    ConstantsProperties.GetProduct().Tsd =
                        timeSpan.TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture) + ", i²t " + i2T;
                }

                // Short protection counts as off only for a non-empty value equal to "False",
                // ignoring case. It then replaces the formatted Isd with the upper-cased
                // ConstantDisplayOff.
                var shortProtection = valuesDictionary["Short Protection"].ToString();
                if (!string.IsNullOrEmpty(shortProtection) && string.Compare(shortProtection, "False", true, CultureInfo.CurrentCulture) == 0)
                {
                    ConstantsProperties.GetProduct().Isd = ConstantDisplayOff.ToUpper(CultureInfo.CurrentCulture);
                }

                // Ii is formatted first and overwritten just below when instantaneous protection
                // reads "False".
                ConstantsProperties.GetProduct().Ii = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Ii Factor v2"].ToString());
                var instantaneousProtection = valuesDictionary["Instantaneous Protection"].ToString();
                // An empty or any non-"False" value keeps the numeric Ii text.
                if (!string.IsNullOrEmpty(instantaneousProtection) && string.Compare(instantaneousProtection, "False", true, CultureInfo.CurrentCulture) == 0)
                {
                    ConstantsProperties.GetProduct().Ii = ConstantDisplayOff.ToUpper(CultureInfo.CurrentCulture);
                }

                // Ig is formatted first. The ground check below compares with ConstantDisplayOff,
                // not "False".
                ConstantsProperties.GetProduct().Ig = Utils.ConvertToOneFractionalDigitValue(valuesDictionary["Ig Factor"].ToString());
                var groundProtection = valuesDictionary["Ground Protection"].ToString();
                // A non-empty value equal to ConstantDisplayOff, ignoring case, replaces Ig with
                // its upper-cased form.
                if (!string.IsNullOrEmpty(groundProtection) && string.Compare(groundProtection, ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0)
                {
                    ConstantsProperties.GetProduct().Ig = ConstantDisplayOff.ToUpper(CultureInfo.CurrentCulture);
                }

                // The shared suffix is recomputed from I2T Ground. This is safe only because the
                // Tsd string was already built above.
                i2T = string.Compare(valuesDictionary["I2T Ground"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                    ? "ON"
                    : "OFF";
                ConstantsProperties.GetProduct().I2tGround =
                    string.Compare(valuesDictionary["I2T Ground"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                // Tg goes through the same millisecond-to-seconds conversion as Tsd. A value that
                // does not parse leaves TgInSeconds and Tg unchanged.
                if (double.TryParse(valuesDictionary["Tg v2"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var tgDoubleValue))
                {
                    // For example, "500" gives 0.5 s. With I2T Ground "False", Tg becomes "0.50,
                    // i²t OFF".
                    var timeSpan = TimeSpan.FromMilliseconds(tgDoubleValue);
                    ConstantsProperties.GetProduct().TgInSeconds = timeSpan.TotalSeconds;
                    ConstantsProperties.GetProduct().Tg =
                        timeSpan.TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture) + ", i²t " + i2T;
                }

                // An empty coefficient skips the whole block, leaving In_proc at its earlier value
                // unless neutral protection is off below.
                var neutral = valuesDictionary["Neutral coefficient v2"].ToString();
                if (!string.IsNullOrEmpty(neutral))
                {
                    // The separator is changed to the current culture's separator before parsing,
                    // because the parse below uses CurrentCulture rather than the invariant
                    // culture.
                    neutral = Utils.ReplaceCurrentSeparatorWithCultureSeparator(neutral);
                    var parse = double.TryParse(neutral, NumberStyles.Any, CultureInfo.CurrentCulture, out var neutralDoubleValue);
                    // A value that parses is multiplied by ConstantDoubleHoundred and stored as
                    // text. A value that does not parse sets In_proc to null.
                    ConstantsProperties.GetProduct().In_proc = parse ? $"{neutralDoubleValue * ConstantDoubleHoundred}" : null;
                }
                // Neutral protection is OFF only when the device text is "False", ignoring case.
                // Anything else shows "ON".
                ConstantsProperties.GetProduct().NeutralProtectionActive =
                    string.Compare(valuesDictionary["Neutral Protection"].ToString(), "False", true, CultureInfo.CurrentCulture) ==
                    0
                        ? ConstantDisplayOff.ToUpper(CultureInfo.CurrentCulture)
                        : "ON";
                // This check runs after the coefficient block, so OFF always wins over any
                // computed percentage in In_proc.
                if (ConstantsProperties.GetProduct().NeutralProtectionActive == ConstantDisplayOff.ToUpper(CultureInfo.CurrentCulture))
                {
                    ConstantsProperties.GetProduct().In_proc = ConstantDisplayOff.ToUpper(CultureInfo.CurrentCulture);
                }

                // The null-conditional gives null for a null value, and the IsNullOrEmpty checks
                // below then skip that knob.
                var resultIr1 = valuesDictionary["Knob position: Ir1"]?.ToString();
                var resultIr2 = valuesDictionary["Knob position: Ir2"]?.ToString();

                // A knob position found in Ir1Values is turned into its factor text and formatted
                // to two fractional digits. For example, position "3" maps to "0.7". An unknown or
                // empty position leaves Ir1 unchanged.
                if (!string.IsNullOrEmpty(resultIr1) && Ir1Values.TryGetValue(resultIr1, out var value))
                {
                    ConstantsProperties.GetProduct().Ir1 = Utils.ConvertToTwoFractionalDigitValue(value);
                }

                // The out variable from the Ir1 lookup is reused here. Ir2 is overwritten only
                // when its position is found in Ir2Values, for example "1" maps to "0.92".
                if (!string.IsNullOrEmpty(resultIr2) && Ir2Values.TryGetValue(resultIr2, out value))
                {
                    ConstantsProperties.GetProduct().Ir2 = Utils.ConvertToTwoFractionalDigitValue(value);
                }

                // A null value becomes a null string here, which never matches "True", so a
                // missing ground selectivity shows "OFF".
                ConstantsProperties.GetProduct().ZsiG = string.Compare(valuesDictionary["Logical Selectivity Ground"]?.ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                    ? "ON"
                    : "OFF";
                // The short-time selectivity uses the same rule: only "True", ignoring case, gives
                // "ON".
                ConstantsProperties.GetProduct().ZsiStd = string.Compare(valuesDictionary["Logical Selectivity Short"]?.ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                    ? "ON"
                    : "OFF";
            }
            catch (Exception ex)
            {
                // Only logs. Fields assigned before the failing step stay updated.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Read all the data needed by maintenance view model only once
        /// </summary>
        public void ReadAllDataForMaintenancePage()
        {
            // The trip unit type is fetched with the maintenance values because DeviceType is set
            // from it first below.
            var settingsNames =
                new List<string>
                {
                    "Maintenance Date and time",
                    "Maintenance Type",
                    "Maintenance indicator enable",
                    "Maintenance operating time countdown",
                    "Maintenance operation cycle countdown",
                    "Maintenance operating time threshold",
                    "Maintenance operation cycle threshold",
                    "Maintenance trip enable",
                    "Trip unit type"
                };

            try
            {
                // All nine values come from one GetData call, keyed by these names.
                var valuesDictionary = _deviceManager.GetData(settingsNames);
                // If the count differs, the method returns before any maintenance field is
                // changed.
                if (valuesDictionary.Count != settingsNames.Count)
                {
                    return;
                }

                // The device type is looked up by the raw trip unit text. Because it is assigned
                // first, an exception here leaves every maintenance field unchanged.
                ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[valuesDictionary["Trip unit type"].ToString()];
                ConstantsProperties.GetProduct().LastMaintenance = valuesDictionary["Maintenance Date and time"].ToString();
                // The maintenance type text is turned into its enum by ConvertMaintenanceType.
                ConstantsProperties.GetProduct().MaintenanceType =
                    ConvertMaintenanceType.GetEMaintenanceTypeFromString(valuesDictionary["Maintenance Type"].ToString());
                // The flag is true only for "True", ignoring case.
                ConstantsProperties.GetProduct().MaintenanceIndicatorEnable =
                    string.Compare(valuesDictionary["Maintenance indicator enable"].ToString(),
                        "True", true, CultureInfo.CurrentCulture) == 0;
                // Both countdowns are stored as raw device text.
                ConstantsProperties.GetProduct().MaintenanceOperatingTimeCountdown =
                    valuesDictionary["Maintenance operating time countdown"].ToString();
                ConstantsProperties.GetProduct().MaintenanceOperationCycleCountdown =
                    valuesDictionary["Maintenance operation cycle countdown"].ToString();
                // These are unboxing casts, so they succeed only when the stored object is a boxed
                // decimal. Any other type throws InvalidCastException, which is caught and logged,
                // and the fields already assigned above keep their new values.
                ConstantsProperties.GetProduct().MaintenanceOperatingTimeThreshold =
                    (decimal)valuesDictionary["Maintenance operating time threshold"];
                ConstantsProperties.GetProduct().MaintenanceOperationCycleThreshold =
                    (decimal)valuesDictionary["Maintenance operation cycle threshold"];
                // The unboxing cast needs a boxed bool. Any other type throws and is logged, after
                // all other maintenance fields have already been set.
                ConstantsProperties.GetProduct().MaintenanceTripEnable =
                    (bool)valuesDictionary["Maintenance trip enable"];

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Calculate in number of total trips
        /// </summary>
        public void ReadTripsCounters()
        {
            // Seven per-cause counters are requested, and their sum becomes the total.
            var settingsNames = new List<string>();
            settingsNames.Add("Long trip counter");
            settingsNames.Add("Short trip counter");
            settingsNames.Add("Instantaneous trip counter");
            settingsNames.Add("Ground trip counter");
            settingsNames.Add("MCR trip counter");
            settingsNames.Add("IO trip counter");
            settingsNames.Add("Autotest trip counter");

            try
            {
                // Unlike the other reads, there is no count check here. Whatever entries come back
                // are summed, so a missing counter lowers the total instead of stopping the
                // update.
                var valuesDictionary = _deviceManager.GetData(settingsNames);
                // Each value is turned into a double by Utils.ConvertToDouble and then added. For
                // example, counters 2, 1, 0, 0, 0, 0, 3 give 6. A null value throws on ToString
                // and is logged, leaving TotalTrips unchanged.
                var sum = valuesDictionary.Sum(valueDictionary => Utils.ConvertToDouble(valueDictionary.Value.ToString()));
                // The sum is stored as text using double.ToString with no format, so for example 6
                // is stored as "6".
                ConstantsProperties.GetProduct().TotalTrips = sum.ToString();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Get if the device is connected or not.
        /// </summary>
        /// <returns></returns>
        public bool? IsConnected()
        {
            // The nullable result from the device manager is returned unchanged.
            return _deviceManager.IsConnected();
        }

        /// <summary>
        /// Run the echo
        /// </summary>
        public void RunEcho()
        {
            try
            {
                // An echo exchange checks whether the link still answers.
                var response = _deviceManager.Echo();
                // The connection is dropped only when a response exists and reports failure. A
                // null response leaves the connection as it is.
                if (response != null && !response.Success)
                {
                    _deviceManager.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // An exception from Echo or Disconnect is only logged, so no disconnect follows an
                // echo that throws.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Force disconnection after some timeout is exhausted
        /// </summary>
        public void Disconnect()
        {
            // Passes straight to the device manager, with no exception handling here, unlike
            // RunEcho.
            _deviceManager.Disconnect();
        }
    }
}
