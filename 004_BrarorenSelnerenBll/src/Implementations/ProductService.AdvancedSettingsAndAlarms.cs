/*
 * Reads protection, alarm and dual-settings values from the connected device through
 * _deviceManager and stores them, as display strings, booleans, enums or seconds, on the shared
 * product object returned by ConstantsProperties.GetProduct(). Each read method builds a list of
 * data names, asks for them in one GetData call, and assigns fields only when the result has as
 * many entries as names were requested; an exception is logged and swallowed, so fields assigned
 * before it keep their new values and the rest keep their old ones. The MCCB settings reader works
 * in two phases: it stores trip unit type and pole count first, then uses them to choose extra
 * names. ReadAlarmsValueForMccb also relies on DeviceType having been stored beforehand. The
 * single write method sends the bank selection without a try/catch.
 */
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs.Converters;

namespace Braroren.Selneren.Bll.Implementations
{
    /// <summary>
    /// The complete Product class should be smart, devices specific and hide all the
    /// complexity from upper layers
    /// </summary>
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Ir1 knob of MCCBs: for each nominal rating In (A), the Ir1 current in amperes at each
        /// knob position (0.4, 0.5 ... 1 times In).
        /// </summary>
        private static readonly Dictionary<string, List<string>> Ir1ValuesMCCB =
            new[] { 16, 25, 32, 40, 50, 63, 80, 100, 125, 160, 200, 250, 320, 400, 500, 630 }.ToDictionary(
                rating => rating.ToString(CultureInfo.InvariantCulture),
                rating => new[] { 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 }.Select(factor => (rating * factor).ToString(CultureInfo.InvariantCulture)).ToList());

        /// <summary>
        /// Ir2 knob of MCCBs (fine setting): knob position to the factor applied on top of Ir1.
        /// </summary>
        private static readonly Dictionary<string, string> Ir2ValuesMCCB = new Dictionary<string, string>
        {
            { "0", "0.9" }, { "1", "0.92" }, { "2", "0.94" }, { "3", "0.96" }, { "4", "0.98" }, { "5", "1" }
        };

        /// <summary>
        /// Requests every undervoltage, overvoltage, frequency, unbalance and reverse-power setting
        /// in one batch, so a single missing name discards the whole set.
        /// </summary>
        public void ReadAdvancedSettingsValuesForEnergy()
        {
            var readDataNames = new List<string>
            {
                "UV Enable setting",
                "UV Inhibitable",
                "UOV Monitored Voltage setting",
                "External Neutral Voltage Sensor Enable",
                "UV RMS Pickup setting",
                "UV Time delay setting",
                "OV Enable setting",
                "OV Inhibitable",
                "OV RMS Pickup setting",
                "OV Time delay setting",
                "UF Enable setting",
                "UF Inhibitable",
                "UF Hz Pickup setting",
                "Grid nominal frequency",
                "UF Time delay setting",
                "OF Enable setting",
                "OF Inhibitable",
                "OF Hz Pickup setting",
                "OF Time delay setting",
                "INBA Enable setting",
                "INBA Inhibitable",
                "INBA Percent Pickup setting",
                "INBA Time delay setting",
                "UNBA Enable setting",
                "UNBA Inhibitable",
                "UNBA Percent Pickup setting",
                "UNBA Time delay setting",
                "Rp Enable setting v2",
                "Rp Inhibitable",
                "Prp Factor",
                "Pn setting",
                "Trp setting"
            };
            try
            {
                var readData = _deviceManager.GetData(readDataNames);
                // A partial result is ignored as a whole: no field is assigned unless the entry
                // count matches the request.
                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().UVEnableSetting = readData["UV Enable setting"].ToString();
                    // Only the text "False", in any letter case, maps to ConstantDisplayDisable;
                    // any other text, including an empty string, maps to ConstantDisplayEnable.
                    // The same rule is used for every Inhibitable field below.
                    ConstantsProperties.GetProduct().UVInhibitable =
                        string.Compare(readData["UV Inhibitable"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayDisable
                        : ConstantDisplayEnable;
                    ConstantsProperties.GetProduct().UOVMonitoredVoltageSetting = readData["UOV Monitored Voltage setting"].ToString();
                    // Becomes true only for "True" in any letter case; anything else, empty
                    // included, gives false.
                    ConstantsProperties.GetProduct().ExternalNeutralVoltageSensorEnable =
                        string.Compare(readData["External Neutral Voltage Sensor Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().UVRMSPickupSetting = readData["UV RMS Pickup setting"].ToString();
                    // Time delays, frequencies and factors go through the one-decimal converter,
                    // while enable and pickup values are copied as raw text.
                    ConstantsProperties.GetProduct().UVTimeDelaySetting = Utils.ConvertToOneFractionalDigitValue(readData["UV Time delay setting"].ToString());
                    ConstantsProperties.GetProduct().OVEnableSetting = readData["OV Enable setting"].ToString();
                    ConstantsProperties.GetProduct().OVInhibitable =
                        string.Compare(readData["OV Inhibitable"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayDisable
                        : ConstantDisplayEnable;
                    ConstantsProperties.GetProduct().OVRMSPickupSetting = readData["OV RMS Pickup setting"].ToString();
                    ConstantsProperties.GetProduct().OVTimeDelaySetting = Utils.ConvertToOneFractionalDigitValue(readData["OV Time delay setting"].ToString());
                    ConstantsProperties.GetProduct().UFEnableSetting = readData["UF Enable setting"].ToString();
                    ConstantsProperties.GetProduct().UFInhibitable =
                        string.Compare(readData["UF Inhibitable"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayDisable
                        : ConstantDisplayEnable;
                    ConstantsProperties.GetProduct().UFHzPickupSetting = Utils.ConvertToOneFractionalDigitValue(readData["UF Hz Pickup setting"].ToString());
                    ConstantsProperties.GetProduct().GridNominalFrequency = Utils.ConvertToOneFractionalDigitValue(readData["Grid nominal frequency"].ToString());
                    ConstantsProperties.GetProduct().UFTimeDelaySetting = Utils.ConvertToOneFractionalDigitValue(readData["UF Time delay setting"].ToString());
                    ConstantsProperties.GetProduct().OFEnableSetting = readData["OF Enable setting"].ToString();
                    ConstantsProperties.GetProduct().OFInhibitable =
                        string.Compare(readData["OF Inhibitable"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayDisable
                        : ConstantDisplayEnable;
                    ConstantsProperties.GetProduct().OFHzPickupSetting = Utils.ConvertToOneFractionalDigitValue(readData["OF Hz Pickup setting"].ToString());
                    ConstantsProperties.GetProduct().OFTimeDelaySetting = Utils.ConvertToOneFractionalDigitValue(readData["OF Time delay setting"].ToString());
                    ConstantsProperties.GetProduct().INBAEnableSetting = readData["INBA Enable setting"].ToString();
                    ConstantsProperties.GetProduct().INBAInhibitable =
                        string.Compare(readData["INBA Inhibitable"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayDisable
                        : ConstantDisplayEnable;
                    ConstantsProperties.GetProduct().INBAPercentPickupSetting = readData["INBA Percent Pickup setting"].ToString();
                    ConstantsProperties.GetProduct().INBATimeDelaySetting = Utils.ConvertToOneFractionalDigitValue(readData["INBA Time delay setting"].ToString());
                    ConstantsProperties.GetProduct().UNBAEnableSetting = readData["UNBA Enable setting"].ToString();
                    ConstantsProperties.GetProduct().UNBAInhibitable =
                        string.Compare(readData["UNBA Inhibitable"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayDisable
                        : ConstantDisplayEnable;
                    ConstantsProperties.GetProduct().UNBAPercentPickupSetting = readData["UNBA Percent Pickup setting"].ToString();
                    ConstantsProperties.GetProduct().UNBATimeDelaySetting = Utils.ConvertToOneFractionalDigitValue(readData["UNBA Time delay setting"].ToString());
                    // The lookup key must match the literal in the request list character for
                    // character, including the suffix, or the indexer will not find it.
                    ConstantsProperties.GetProduct().RpEnableSetting = readData["Rp Enable setting v2"].ToString();
                    ConstantsProperties.GetProduct().RpInhibitable =
                        string.Compare(readData["Rp Inhibitable"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0
                        ? ConstantDisplayDisable
                        : ConstantDisplayEnable;
                    ConstantsProperties.GetProduct().PrpFactor = Utils.ConvertToOneFractionalDigitValue(readData["Prp Factor"].ToString());
                    ConstantsProperties.GetProduct().PnSetting = readData["Pn setting"].ToString();
                    ConstantsProperties.GetProduct().TrpSetting = Utils.ConvertToOneFractionalDigitValue(readData["Trp setting"].ToString());
                }
            }
            catch (Exception e)
            {
                // Calling ToString on a null value also ends up here, after the fields before it
                // have already been overwritten.
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Reads the dual-settings switch, the active bank and the digital input type in one batch;
        /// DualSettingsEnable is true only for "True" in any letter case.
        /// </summary>
        public void ReadValueForCreatingProfileBForEnergy()
        {
            var readDataNames = new List<string>
            {
                "Dual Settings Enable",
                "Dual Settings Bank Selection",
                "Digital Input"
            };
            try
            {
                var readData = _deviceManager.GetData(readDataNames);
                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().DualSettingsEnable =
                        string.Compare(readData["Dual Settings Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().DualSettingsBankSelection = readData["Dual Settings Bank Selection"].ToString();
                    // The digital input text is turned into its enum by ConvertDigitalInput rather
                    // than stored as a string.
                    ConstantsProperties.GetProduct().DigitalInput = ConvertDigitalInput.GetDigitalInputTypeFromString(readData["Digital Input"].ToString());
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// The first request fixes DeviceType and Poles; the second request depends on them, so the
        /// order of the two phases cannot be swapped.
        /// </summary>
        public void ReadDeviceSettingsValuesForMCCB()
        {
            var readDataNames = new List<string>
            {
                "Number of poles",
                "Trip unit type",
            };
            Dictionary<string, object> readData;
            try
            {
                readData = _deviceManager.GetData(readDataNames);
                if (readData.Count == readDataNames.Count)
                {
                    // If this phase fails or returns too few entries, the checks further down use
                    // whatever DeviceType and Poles were stored earlier.
                    ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[readData["Trip unit type"].ToString()];
                    ConstantsProperties.GetProduct().Poles = DevicePolesNoConverter.ConvertToEnum(readData["Number of poles"]);
                }

                readData.Clear();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            // The same list is reused for the second request, so it must be emptied first or the
            // phase-one names would be asked for again.
            readDataNames.Clear();
            readDataNames.Add("Nominal rating In");
            readDataNames.Add("Ir");
            readDataNames.Add("Knob position: Ir1");
            readDataNames.Add("Knob position: Ir2");
            readDataNames.Add("Tr");
            readDataNames.Add("Short Protection");
            readDataNames.Add("Isd Factor");
            readDataNames.Add("Tsd");
            readDataNames.Add("Instantaneous Protection");
            readDataNames.Add("Ii Factor");
            readDataNames.Add("I2T Short");
            readDataNames.Add("I2T Ground");

            // Ground names are requested only for this device type, and the read block guarded by
            // the same condition is the only place they are looked up; the two conditions must
            // stay identical.
            if (ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG")
            {
                readDataNames.Add("Ground Protection");
                readDataNames.Add("Ig Factor");
                readDataNames.Add("Tg");
            }

            // Neutral names are added for four-pole devices only, matching the guarded read block
            // further down.
            if (ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.Four)
            {
                readDataNames.Add("Neutral Protection");
                readDataNames.Add("Neutral coefficient");
            }

            try
            {
                readData = _deviceManager.GetData(readDataNames);

                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().Rating = readData["Nominal rating In"].ToString();
                    ConstantsProperties.GetProduct().Ir_A = readData["Ir"].ToString();
                    // The null-conditional call turns a null knob value into null, which the empty
                    // checks below skip, instead of throwing like the plain ToString calls on
                    // other fields.
                    var ir1Knob = readData["Knob position: Ir1"]?.ToString();
                    var ir2Knob = readData["Knob position: Ir2"]?.ToString();
                    var nominalRating = readData["Nominal rating In"].ToString();
                    if (!string.IsNullOrEmpty(nominalRating))
                    {
                        // The knob position is used as an index into the list for the rating; with
                        // rating "100" and knob "2" the value is "60". A position outside 0 to 6
                        // throws, the catch logs it, and every later field in this block keeps its
                        // old value.
                        if (Ir1ValuesMCCB.TryGetValue(nominalRating, out var values) && !string.IsNullOrEmpty(ir1Knob) &&
                            int.TryParse(ir1Knob, NumberStyles.Any, CultureInfo.InvariantCulture, out var valueIndex))
                        {
                            ConstantsProperties.GetProduct().Ir1 = Utils.ConvertToTwoFractionalDigitValue(values[valueIndex]);
                        }
                    }

                    // Ir2 is looked up independently of the rating, so it is set even when Ir1
                    // could not be resolved.
                    if (!string.IsNullOrEmpty(ir2Knob))
                    {
                        if (Ir2ValuesMCCB.TryGetValue(ir2Knob, out var value))
                        {
                            ConstantsProperties.GetProduct().Ir2 = Utils.ConvertToTwoFractionalDigitValue(value);
                        }
                    }
                    ConstantsProperties.GetProduct().Tr = Utils.ConvertToOneFractionalDigitValue(readData["Tr"].ToString());

                    // Any value except "False" counts as active, so an empty reading gives "ON";
                    // the instantaneous flag below uses the opposite test, where only "True" gives
                    // "ON".
                    ConstantsProperties.GetProduct().ShortProtectionActive = string.Compare(readData["Short Protection"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0 ? "OFF" : "ON";
                    // Isd holds either the converted factor or the literal "OFF", so
                    // ShortProtectionActive must be assigned first.
                    ConstantsProperties.GetProduct().Isd = ConstantsProperties.GetProduct().ShortProtectionActive == "ON" ? Utils.ConvertToOneFractionalDigitValue(readData["Isd Factor"].ToString()) : "OFF";
                    // An empty Tsd reading leaves both Tsd and TsdInSeconds unchanged.
                    if (!string.IsNullOrEmpty(readData["Tsd"].ToString()))
                    {
                        // Tsd is read as milliseconds and stored again in seconds, so "400" gives
                        // 0.4; if parsing fails, TsdInSeconds keeps its old value while the raw
                        // Tsd text is still stored.
                        if (double.TryParse(readData["Tsd"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var tsdValue))
                        {
                            var tsdInSeconds = TimeSpan.FromMilliseconds(tsdValue).TotalSeconds;
                            ConstantsProperties.GetProduct().TsdInSeconds = tsdInSeconds;
                        }

                        ConstantsProperties.GetProduct().Tsd = readData["Tsd"].ToString();
                    }

                    // Both I2t flags are true only for "True" in any letter case.
                    ConstantsProperties.GetProduct().I2tShort =
                        string.Compare(readData["I2T Short"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().I2tGround =
                        string.Compare(readData["I2T Ground"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;

                    ConstantsProperties.GetProduct().InstantaneousProtectionActive = string.Compare(readData["Instantaneous Protection"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    // Like Isd, Ii carries either the converted factor or "OFF", depending on the
                    // flag set just before it.
                    ConstantsProperties.GetProduct().Ii = ConstantsProperties.GetProduct().InstantaneousProtectionActive == "ON" ? Utils.ConvertToOneFractionalDigitValue(readData["Ii Factor"].ToString()) : "OFF";

                    if (ConstantsProperties.GetProduct().DeviceType == "MCCB LSIG")
                    {
                        // Ground protection is compared against ConstantDisplayOff rather than
                        // "False": a matching reading gives "OFF" and anything else gives "ON".
                        ConstantsProperties.GetProduct().GroundProtectionActive = string.Compare(readData["Ground Protection"].ToString(), ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0 ? "OFF" : "ON";
                        ConstantsProperties.GetProduct().Ig = ConstantsProperties.GetProduct().GroundProtectionActive == "OFF" ? "OFF" : Utils.ConvertToOneFractionalDigitValue(readData["Ig Factor"].ToString());
                        // Tg text is stored without an empty check, unlike Tsd; TgInSeconds
                        // changes only when parsing succeeds, for example "200" gives 0.2.
                        ConstantsProperties.GetProduct().Tg = readData["Tg"].ToString();
                        if (double.TryParse(readData["Tg"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var tgValue))
                        {
                            var tgInSeconds = TimeSpan.FromMilliseconds(tgValue).TotalSeconds;
                            ConstantsProperties.GetProduct().TgInSeconds = tgInSeconds;
                        }
                    }

                    if (ConstantsProperties.GetProduct().Poles == DevicePolesNoEnum.Four)
                    {
                        // Only "True" in any letter case turns neutral protection "ON".
                        ConstantsProperties.GetProduct().NeutralProtectionActive = string.Compare(readData["Neutral Protection"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                        var inProcAsString = readData["Neutral coefficient"].ToString();
                        // An empty coefficient leaves In_proc unchanged.
                        if (!string.IsNullOrEmpty(inProcAsString))
                        {
                            // The separator is normalised before parsing with the current culture,
                            // and string.Format also writes the number in the current culture.
                            inProcAsString = Utils.ReplaceCurrentSeparatorWithCultureSeparator(inProcAsString);
                            var successConvert = double.TryParse(inProcAsString, NumberStyles.Any, CultureInfo.CurrentCulture, out var inProcAsDouble);
                            // In_proc gets the number only when parsing succeeds and protection is
                            // on; for a coefficient of 1 with protection off, it becomes "OFF".
                            ConstantsProperties.GetProduct().In_proc = successConvert && ConstantsProperties.GetProduct().NeutralProtectionActive == "ON" ? string.Format("{0}", inProcAsDouble) : "OFF";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Re-reads only the active bank, for example after SetDualSettingsBankSelectionForEnergy
        /// has changed it.
        /// </summary>
        public void ReadDualSettingsBankSelectionForEnergy()
        {
            var readDataNames = new List<string>
            {
                "Dual Settings Bank Selection"
            };
            try
            {
                var readData = _deviceManager.GetData(readDataNames);
                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().DualSettingsBankSelection = readData["Dual Settings Bank Selection"].ToString();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// There is no try/catch here, so any exception from SetData reaches the caller. The stored
        /// DualSettingsBankSelection is not updated; ReadDualSettingsBankSelectionForEnergy reads
        /// the new value back.
        /// </summary>
        public void SetDualSettingsBankSelectionForEnergy(int value)
        {
            var writeData = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Dual Settings Bank Selection", value)
            };
            _deviceManager.SetData(writeData);
        }

        /// <summary>
        /// Reads enable, threshold and time delay for both pre-trip alarms and stores each as raw
        /// text without conversion.
        /// </summary>
        public void ReadAlarmsValueForEnergy()
        {
            var readDataNames = new List<string>
            {
                "Pre Trip Alarm Enable",
                "Pre Trip Alarm Pickup Threshold",
                "Pre Trip Alarm Pickup Timedelay",
                "Pre Trip Alarm 2 Enable",
                "Pre Trip Alarm 2 Pickup Threshold",
                "Pre Trip Alarm 2 Pickup Timedelay"
            };
            try
            {
                var readData = _deviceManager.GetData(readDataNames);
                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().PreTripAlarmEnable = readData["Pre Trip Alarm Enable"].ToString();
                    ConstantsProperties.GetProduct().PreTripAlarmPickupThreshold = readData["Pre Trip Alarm Pickup Threshold"].ToString();
                    ConstantsProperties.GetProduct().PreTripAlarmPickupTimedelay = readData["Pre Trip Alarm Pickup Timedelay"].ToString();
                    ConstantsProperties.GetProduct().PreTripAlarm2Enable = readData["Pre Trip Alarm 2 Enable"].ToString();
                    ConstantsProperties.GetProduct().PreTripAlarm2PickupThreshold = readData["Pre Trip Alarm 2 Pickup Threshold"].ToString();
                    ConstantsProperties.GetProduct().PreTripAlarm2PickupTimedelay = readData["Pre Trip Alarm 2 Pickup Timedelay"].ToString();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Only the enable flag is read for "MCCB LSnI"; threshold and time delay are requested and
        /// assigned only for other types. This relies on DeviceType from
        /// ReadDeviceSettingsValuesForMCCB.
        /// </summary>
        public void ReadAlarmsValueForMccb()
        {
            var readDataNames = new List<string>
            {
                "Pre Trip Alarm Enable"
            };
            if (ConstantsProperties.GetProduct().DeviceType != "MCCB LSnI")
            {
                readDataNames.Add("Pre Trip Alarm Pickup Threshold");
                readDataNames.Add("Pre Trip Alarm Pickup Timedelay");
            }

            try
            {
                var readData = _deviceManager.GetData(readDataNames);
                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().PreTripAlarmEnable = readData["Pre Trip Alarm Enable"].ToString();
                    // This condition must match the one used when building the request, or the
                    // lookups would ask for names that were never requested.
                    if (ConstantsProperties.GetProduct().DeviceType != "MCCB LSnI")
                    {
                        ConstantsProperties.GetProduct().PreTripAlarmPickupThreshold = readData["Pre Trip Alarm Pickup Threshold"].ToString();
                        ConstantsProperties.GetProduct().PreTripAlarmPickupTimedelay = readData["Pre Trip Alarm Pickup Timedelay"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Dip and swell settings are read together with the nominal phase-to-phase voltage, and
        /// all five are stored as raw text.
        /// </summary>
        public void ReadDIPandSwellAlarmsForEnergy()
        {
            var readDataNames = new List<string>
            {
                "Dip Enable Setting",
                "Dip Factor Setting",
                "Swell Enable Setting",
                "Swell Factor Setting",
                "Grid nominal phase to phase voltage"
            };
            try
            {
                var readData = _deviceManager.GetData(readDataNames);
                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().DipEnableSetting = readData["Dip Enable Setting"].ToString();
                    ConstantsProperties.GetProduct().DipFactorSetting = readData["Dip Factor Setting"].ToString();
                    ConstantsProperties.GetProduct().SwellEnableSetting = readData["Swell Enable Setting"].ToString();
                    ConstantsProperties.GetProduct().SwellFactorSetting = readData["Swell Factor Setting"].ToString();
                    ConstantsProperties.GetProduct().GridNominalPhaseToPhaseVoltage = readData["Grid nominal phase to phase voltage"].ToString(); 
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Only "True" in any letter case gives "Trip"; any other value, empty included, gives
        /// "Alarm".
        /// </summary>
        public void ReadHardwareAlarmsForEnergy()
        {
            var readDataNames = new List<string>
            {
                "Autotest Protection"
            };
            try
            {
                var readData = _deviceManager.GetData(readDataNames);
                if (readData.Count == readDataNames.Count)
                {
                    ConstantsProperties.GetProduct().AutotestProtection =
                        string.Compare(readData["Autotest Protection"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0
                        ? "Trip"
                        : "Alarm";
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
