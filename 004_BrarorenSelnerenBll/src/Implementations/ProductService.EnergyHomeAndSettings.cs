/*
 * Reads named values from the device with _deviceManager.GetData and copies them onto the shared
 * product object returned by ConstantsProperties.GetProduct(), so callers read results from that
 * object rather than from return values. Each method builds a list of value names, requests them
 * in one call, and writes fields only when the returned dictionary has as many entries as names
 * were requested; otherwise nothing changes and nothing is logged. Flags arrive as objects and are
 * compared case-insensitively with "True" or "False", and numeric settings go through Utils
 * formatting helpers. Any exception is logged and swallowed, so a failure partway through leaves
 * the fields already assigned updated and the rest stale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Product;
using NLog;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        /// <summary>
        /// Fills the status, metering, counter and maintenance fields shown on the energy home
        /// page. An equal count does not prove that every name came back, so a missing key makes an
        /// indexer below throw KeyNotFoundException, which the catch logs after the earlier
        /// assignments have already been applied.
        /// </summary>
        public void ReadAllDataForHomePageForEnergy()
        {
            // Each name is also used as a dictionary key below, so spelling must match exactly. A
            // name added here also counts toward the count check even if it is never read.
            var valuesToRead = new List<string>
            {
                "Frame size",
                "Number of poles",
                "Nominal rating - In",
                "Custom field 1",
                "Ready-to-protect status",
                "Pre Trip Alarm Status",
                "Trip Alarm Status",
                "Port state: AX",
                "Dual Settings Bank Selection",
                "Communication Module RTU Status",
                "Communication Module IP Status",
                "Protection load rate: Phase 1",
                "Protection load rate: Phase 2",
                "Protection load rate: Phase 3",
                "Protection Current I1 v2",
                "Protection Current I2 v2",
                "Protection Current I3 v2",
                "AX resettable counter",
                "Total Trip Counter",
                "Operating time",
                "Maintenance Date and time",
                "Maintenance Type",
                "Maintenance indicator enable",
                "Maintenance operating time countdown",
                "Maintenance operation cycle countdown",
                "Custom Field 2",
                "Timestamp User"
            };
            try
            {
                var deviceData = _deviceManager.GetData(valuesToRead);
                // If the device returns fewer values than requested, the whole block is skipped
                // and the product keeps every previous value.
                if (deviceData.Count == valuesToRead.Count)
                {
                    // The raw frame size text is mapped through the FrameSizeDisplay table.
                    // Because this is the first assignment, a failure here leaves all home page
                    // fields unchanged.
                    ConstantsProperties.GetProduct().FrameSize = ConstantsProperties.FrameSizeDisplay()[deviceData["Frame size"].ToString()];
                    ConstantsProperties.GetProduct().Poles = DevicePolesNoConverter.ConvertToEnum(deviceData["Number of poles"]);
                    ConstantsProperties.GetProduct().Rating = deviceData["Nominal rating - In"].ToString();
                    // TrimEnd('\0') strips trailing NUL padding, so "Line A\0\0" becomes "Line A".
                    ConstantsProperties.GetProduct().CustomField1 = deviceData["Custom field 1"].ToString().TrimEnd('\0');
                    // The comparison ignores case, so "True" and "TRUE" both give true. Any other
                    // text, including "1", gives false. A null value throws on ToString and ends
                    // the block.
                    ConstantsProperties.GetProduct().ReadyToProtectStatus = string.Compare(deviceData["Ready-to-protect status"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    // TryGetValue lets a missing pre-trip entry fall back to ConstantDisplayOff
                    // instead of throwing. In the nested ternary, the symbol is ConstantDisplayOn
                    // only when the key is present and the value reads "True".
                    var preTripAlarmStatusPresent = deviceData.TryGetValue("Pre Trip Alarm Status", out var preTripAlarmStatusRead);
                    ConstantsProperties.GetProduct().PTASymbol = preTripAlarmStatusPresent ? string.Compare(preTripAlarmStatusRead.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? ConstantDisplayOn : ConstantDisplayOff : ConstantDisplayOff;
                    // tripStatusPresent is also used below as the gate for the three load rates
                    // and both counters, so those fields change only when this key was returned.
                    var tripStatusPresent = deviceData.TryGetValue("Trip Alarm Status", out var tripAlarmStatusRead);
                    ConstantsProperties.GetProduct().TripAlarmSymbol = tripStatusPresent ? string.Compare(tripAlarmStatusRead.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? ConstantDisplayOn : ConstantDisplayOff : ConstantDisplayOff;
                    ConstantsProperties.GetProduct().BreakerStatus = string.Compare(deviceData["Port state: AX"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().DualSettingsBankSelection = deviceData["Dual Settings Bank Selection"].ToString();
                    // The direct cast requires the stored object to be a boxed bool. A string such
                    // as "True" throws InvalidCastException.
                    ConstantsProperties.GetProduct().ModbusRTUStatus = (bool)deviceData["Communication Module RTU Status"];
                    ConstantsProperties.GetProduct().ModbusTCPStatus = (bool)deviceData["Communication Module IP Status"];
                    // d is shared as the out target for every integer parse below. When a parse
                    // fails, the matching property keeps its previous value.
                    var d = 0;
                    // NumberStyles.Any with the invariant culture accepts text such as " 85 ",
                    // "1,200" (read as 1200) or "85.0" (read as 85). Text with a nonzero fraction
                    // such as "85.5" fails, so the rate is not updated.
                    if (tripStatusPresent)
                        if (int.TryParse(deviceData["Protection load rate: Phase 1"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                            ConstantsProperties.GetProduct().ProtectionLoadRatePhase1 = d;
                    // Same gate and parsing rules as phase 1.
                    if (tripStatusPresent)
                        if (int.TryParse(deviceData["Protection load rate: Phase 2"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                            ConstantsProperties.GetProduct().ProtectionLoadRatePhase2 = d;
                    // Same gate and parsing rules as phase 1.
                    if (tripStatusPresent)
                        if (int.TryParse(deviceData["Protection load rate: Phase 3"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                            ConstantsProperties.GetProduct().ProtectionLoadRatePhase3 = d;
                    // Phase currents are stored as the device's text with no parsing or
                    // formatting.
                    ConstantsProperties.GetProduct().ProtectionCurrentI1v2 = deviceData["Protection Current I1 v2"].ToString();
                    ConstantsProperties.GetProduct().ProtectionCurrentI2v2 = deviceData["Protection Current I2 v2"].ToString();
                    ConstantsProperties.GetProduct().ProtectionCurrentI3v2 = deviceData["Protection Current I3 v2"].ToString();
                    // Counters use the same trip-status gate and integer parsing as the load
                    // rates, so a non-integer reading leaves the old count in place.
                    if (tripStatusPresent)
                        if (int.TryParse(deviceData["AX resettable counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                            ConstantsProperties.GetProduct().AXResettableCounter = d;
                    if (tripStatusPresent)
                        if (int.TryParse(deviceData["Total Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                            ConstantsProperties.GetProduct().TotalTripCounter = d;
                    // Operating time and the maintenance date are kept as raw text.
                    ConstantsProperties.GetProduct().OperationgTime = deviceData["Operating time"].ToString();
                    ConstantsProperties.GetProduct().LastMaintenance = deviceData["Maintenance Date and time"].ToString();
                    // The maintenance type text is converted to its enum form by
                    // ConvertMaintenanceType.
                    ConstantsProperties.GetProduct().MaintenanceType = ConvertMaintenanceType.GetEMaintenanceTypeFromString(deviceData["Maintenance Type"].ToString());
                    ConstantsProperties.GetProduct().MaintenanceIndicatorEnable = string.Compare(deviceData["Maintenance indicator enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().MaintenanceOperatingTimeCountdown = deviceData["Maintenance operating time countdown"].ToString();
                    ConstantsProperties.GetProduct().MaintenanceOperationCycleCountdown = deviceData["Maintenance operation cycle countdown"].ToString();
                    // The "Custom Field 2" value is stored as LastCommissioning after trailing NUL
                    // padding is removed.
                    ConstantsProperties.GetProduct().LastCommissioning = deviceData["Custom Field 2"].ToString().TrimEnd('\0') ?? "-";
                    ConstantsProperties.GetProduct().TimestampUser = deviceData["Timestamp User"].ToString();
                }
            }
            catch (Exception error)
            {
                // Errors are only logged, so a caller cannot tell whether the product was updated.
                _logger.Error(error);
            }
        }
        /// <summary>
        /// Reads the dual-settings flag, the digital input and both protection profiles so that
        /// switching between profile A and profile B can be offered.
        /// </summary>
        public void ReadDeviceSettingsForSwitchingProfilesCommands()
        {
            // Profile A values use the plain names and profile B values use the names ending in
            // "B".
            var valuesToRead = new List<string>
            {
                "Dual Settings Enable",
                "Digital Input",
                "Nominal rating - In",
                //Profile A
                "Ir Factor",
                "Isd Factor",
                "Ii Factor v2",
                "Ir",
                //Profile B
                "Ir Factor B",
                "Isd Factor v2 B",
                "Ii Factor v2 B"
            };
            try
            {
                var deviceData = _deviceManager.GetData(valuesToRead);
                if (deviceData.Count == valuesToRead.Count)
                {
                    // The digital input text is converted to its typed value by
                    // ConvertDigitalInput.
                    ConstantsProperties.GetProduct().DigitalInput = ConvertDigitalInput.GetDigitalInputTypeFromString(deviceData["Digital Input"].ToString());
                    ConstantsProperties.GetProduct().DualSettingsEnable = string.Compare(deviceData["Dual Settings Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().Rating = deviceData["Nominal rating - In"].ToString();
                    //PROFILE A
                    ConstantsProperties.GetProduct().Ir_A = Utils.ConvertToTwoFractionalDigitValue(deviceData["Ir"].ToString());
                    // Ir Factor is formatted to two fractional digits, like the absolute Ir value
                    // assigned just above it.
                    ConstantsProperties.GetProduct().Ir1 = Utils.ConvertToTwoFractionalDigitValue(deviceData["Ir Factor"].ToString());
                    // Isd and Ii factors are formatted to one fractional digit through Utils.
                    ConstantsProperties.GetProduct().Isd = Utils.ConvertToOneFractionalDigitValue(deviceData["Isd Factor"].ToString());
                    ConstantsProperties.GetProduct().Ii = Utils.ConvertToOneFractionalDigitValue(deviceData["Ii Factor v2"].ToString());
                    //PROFILE B
                    ConstantsProperties.GetProduct().IrFactorA = Utils.ConvertToTwoFractionalDigitValue(deviceData["Ir Factor B"].ToString());
                    // Profile B Isd and Ii values use the same one-digit formatting as profile A,
                    // so both profiles display alike.
                    ConstantsProperties.GetProduct().Isd_B = Utils.ConvertToOneFractionalDigitValue(deviceData["Isd Factor v2 B"].ToString());
                    ConstantsProperties.GetProduct().Ii_B = Utils.ConvertToOneFractionalDigitValue(deviceData["Ii Factor v2 B"].ToString());
                }
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }
        /// <summary>
        /// Reads the full set of protection settings for the energy device, including trip delays
        /// converted to seconds and the neutral coefficient.
        /// </summary>
        public void ReadDeviceSettingsValuesForEnergy()
        {
            var valuesToRead = new List<string>
            {
                "Nominal rating - In",

                "Ir Factor",
                "Tr",
                "LTD curve setting",
                "Short Protection",
                "Isd Factor",
                "Tsd v2",
                "I2T Short",
                "Logical Selectivity Short",
                "Instantaneous Protection",
                "Ii Factor v2",
                "Ground Protection",
                "Ig Factor",
                "Tg v2",
                "I2T Ground",
                "Logical Selectivity Ground",
                "Neutral Protection",
                "Neutral coefficient v2",
                "Ir",
                "Dual Settings Bank Selection"
            };
            try
            {
                var deviceData = _deviceManager.GetData(valuesToRead);
                if (deviceData.Count == valuesToRead.Count)
                {
                    ConstantsProperties.GetProduct().Rating = deviceData["Nominal rating - In"].ToString();
                    ConstantsProperties.GetProduct().Ir_A = Utils.ConvertToTwoFractionalDigitValue(deviceData["Ir"].ToString());
                    ConstantsProperties.GetProduct().Ir1 = Utils.ConvertToTwoFractionalDigitValue(deviceData["Ir Factor"].ToString());
                    ConstantsProperties.GetProduct().Tr = Utils.ConvertToOneFractionalDigitValue(deviceData["Tr"].ToString());
                    ConstantsProperties.GetProduct().LCurveType = deviceData["LTD curve setting"].ToString();
                    // Polarity is inverted here. Only "False", ignoring case, gives "OFF", and any
                    // other text, including empty, gives "ON".
                    ConstantsProperties.GetProduct().ShortProtectionActive = string.Compare(deviceData["Short Protection"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0 ? "OFF" : "ON";
                    ConstantsProperties.GetProduct().Isd = Utils.ConvertToOneFractionalDigitValue(deviceData["Isd Factor"].ToString());
                    // The delay is read as milliseconds. For example, "400" becomes
                    // TimeSpan.FromMilliseconds(400).TotalSeconds = 0.4. The raw text goes to Tsd.
                    // If parsing fails, both Tsd and TsdInSeconds keep their previous values.
                    if (double.TryParse(deviceData["Tsd v2"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var tripDelay))
                    {
                        var tripDelayTimeInSeconds = TimeSpan.FromMilliseconds(tripDelay).TotalSeconds;
                        ConstantsProperties.GetProduct().TsdInSeconds = tripDelayTimeInSeconds;
                        ConstantsProperties.GetProduct().Tsd = deviceData["Tsd v2"].ToString();
                    }
                    ConstantsProperties.GetProduct().I2tShort = string.Compare(deviceData["I2T Short"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    // With ?., a null value yields a null string. string.Compare(null, "True") is
                    // nonzero, so the result is "OFF" rather than an exception.
                    ConstantsProperties.GetProduct().ZsiStd = string.Compare(deviceData["Logical Selectivity Short"]?.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().InstantaneousProtectionActive = string.Compare(deviceData["Instantaneous Protection"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().Ii = Utils.ConvertToOneFractionalDigitValue(deviceData["Ii Factor v2"].ToString());
                    // The value is compared with ConstantDisplayOff instead of "True". A match
                    // gives "OFF", and anything else gives "ON".
                    ConstantsProperties.GetProduct().GroundProtectionActive = string.Compare(deviceData["Ground Protection"].ToString(), ConstantDisplayOff, true, CultureInfo.CurrentCulture) == 0 ? "OFF" : "ON";
                    ConstantsProperties.GetProduct().Ig = Utils.ConvertToOneFractionalDigitValue(deviceData["Ig Factor"].ToString());
                    // tripDelay is reused for the ground delay with the same conversion, so "200"
                    // gives TgInSeconds = 0.2.
                    if (double.TryParse(deviceData["Tg v2"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out tripDelay))
                    {
                        var tripDelayTimeInSeconds = TimeSpan.FromMilliseconds(tripDelay).TotalSeconds;
                        ConstantsProperties.GetProduct().TgInSeconds = tripDelayTimeInSeconds;
                        ConstantsProperties.GetProduct().Tg = deviceData["Tg v2"].ToString();
                    }
                    ConstantsProperties.GetProduct().I2tGround = string.Compare(deviceData["I2T Ground"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().ZsiG = string.Compare(deviceData["Logical Selectivity Ground"]?.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().NeutralProtectionActive = string.Compare(deviceData["Neutral Protection"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().DualSettingsBankSelection = deviceData["Dual Settings Bank Selection"].ToString();
                    // Empty text leaves In_proc unchanged. Non-empty text has its decimal
                    // separator replaced with the current culture's separator and is parsed with
                    // CurrentCulture. The parsed number is multiplied by ConstantDoubleHoundred.
                    // If parsing fails, In_proc is set to null.
                    var neutralProc = deviceData["Neutral coefficient v2"].ToString();
                    if (!string.IsNullOrEmpty(neutralProc))
                    {
                        neutralProc = Utils.ReplaceCurrentSeparatorWithCultureSeparator(neutralProc);
                        ConstantsProperties.GetProduct().In_proc = double.TryParse(neutralProc, NumberStyles.Any, CultureInfo.CurrentCulture, out var localizedNeutralProc) ? string.Format("{0}", localizedNeutralProc * ConstantDoubleHoundred) : null;
                    }
                }
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        /// <summary>
        /// Reads the single start mode value and stores it as raw text.
        /// </summary>
        public void ReadStartMode()
        {
            var valuesToRead = new List<string>()
            {
                "Start mode",
            };
            try
            {
                var deviceData = _deviceManager.GetData(valuesToRead);
                if (deviceData.Count == valuesToRead.Count)
                {
                    ConstantsProperties.GetProduct().StartMode = deviceData["Start mode"].ToString();
                }
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        /// <summary>
        /// Reads the upper limit for Ir together with the current Ir. Both are stored as raw text,
        /// without the two-digit formatting applied to Ir_A in the energy reads.
        /// </summary>
        public void ReadIrMax()
        {
            var valuesToRead = new List<string>()
            {
                "Ir Valid Range Value Max",
                "Ir"
            };
            try
            {
                var deviceData = _deviceManager.GetData(valuesToRead);
                if (deviceData.Count == valuesToRead.Count)
                {
                    ConstantsProperties.GetProduct().IrMax = deviceData["Ir Valid Range Value Max"].ToString();
                    ConstantsProperties.GetProduct().Ir_A = deviceData["Ir"].ToString();
                }
            }
            catch (Exception error)
            {
                _logger.Error(error);
            }
        }

        /// <summary>
        /// Reads the MCCB smart protection settings. For Ir, Isd, Ii and Ig, it reads the valid
        /// range minimum and maximum alongside the value, stored as raw text for range checks
        /// elsewhere.
        /// </summary>
        public void ReadDeviceSettingsValuesForMccbSmart()
        {
            var valuesToRead = new List<string>
            {
                "Frame size",
                "Nominal rating In",
                //Long Delay
                "Ir",
                "Ir Valid Range Value Max",
                "Ir Valid Range Value Min",
                "Tr",
                //Short Delay
                "Short Protection",
                "Isd Factor",
                "Isd Factor Valid Range Value Max",
                "Isd Factor Valid Range Value Min",
                "Tsd",
                "I2T Short",
                "Logical Selectivity Short",
                //Instantaneous
                "Ii Factor",
                "Ii Factor Valid Range Value Max",
                "Ii Factor Valid Range Value Min",
                //Ground Protection
                "Ground Protection",
                "Ig Factor",
                "Ig Factor Valid Range Value Min",
                "Ig Factor Valid Range Value Max",
                "Tg",
                "I2T Ground",
                "Logical Selectivity Ground",
                //Neutral Protection
                "Neutral Protection",
                "Neutral coefficient"
            };
            try
            {
                var deviceData = _deviceManager.GetData(valuesToRead);
                if (deviceData.Count == valuesToRead.Count)
                {
                    // Uses the same FrameSizeDisplay mapping as the energy home page read. Here it
                    // is the first assignment, so a failure leaves all fields unchanged.
                    ConstantsProperties.GetProduct().FrameSize = ConstantsProperties.FrameSizeDisplay()[deviceData["Frame size"].ToString()];
                    // This device uses "Nominal rating In" without the dash. The same value is
                    // also copied into In further down.
                    ConstantsProperties.GetProduct().Rating = deviceData["Nominal rating In"].ToString();
                    ConstantsProperties.GetProduct().Ir_A = deviceData["Ir"].ToString();
                    ConstantsProperties.GetProduct().IrMin = deviceData["Ir Valid Range Value Min"].ToString();
                    ConstantsProperties.GetProduct().IrMax = deviceData["Ir Valid Range Value Max"].ToString();
                    // Tr and Isd are formatted to one fractional digit. The range limits next to
                    // them keep the device's text.
                    ConstantsProperties.GetProduct().Tr = Utils.ConvertToOneFractionalDigitValue(deviceData["Tr"].ToString());
                    ConstantsProperties.GetProduct().ShortProtectionActive = string.Compare(deviceData["Short Protection"].ToString(), "False", true, CultureInfo.CurrentCulture) == 0 ? "OFF" : "ON";
                    ConstantsProperties.GetProduct().Isd = Utils.ConvertToOneFractionalDigitValue(deviceData["Isd Factor"].ToString());
                    ConstantsProperties.GetProduct().IsdMin = deviceData["Isd Factor Valid Range Value Min"].ToString();
                    ConstantsProperties.GetProduct().IsdMax = deviceData["Isd Factor Valid Range Value Max"].ToString();
                    // Tsd is overwritten only when non-empty and is kept as text. Unlike the
                    // energy read, no millisecond-to-second conversion is done.
                    if (!string.IsNullOrEmpty(deviceData["Tsd"].ToString()))
                    {
                        ConstantsProperties.GetProduct().Tsd = deviceData["Tsd"].ToString();
                    }
                    ConstantsProperties.GetProduct().I2tShort = string.Compare(deviceData["I2T Short"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().ZsiStd = string.Compare(deviceData["Logical Selectivity Short"]?.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().Ii = Utils.ConvertToOneFractionalDigitValue(deviceData["Ii Factor"].ToString());
                    ConstantsProperties.GetProduct().IiMin = deviceData["Ii Factor Valid Range Value Min"].ToString();
                    ConstantsProperties.GetProduct().IiMax = deviceData["Ii Factor Valid Range Value Max"].ToString();
                    var ground = deviceData["Ground Protection"].ToString();
                    // Ground protection counts as "ON" only when the value is "3P" or "4P",
                    // ignoring case. Any other text gives "OFF".
                    ConstantsProperties.GetProduct().GroundProtectionActive = string.Compare(ground, "4P", true, CultureInfo.CurrentCulture) == 0 || string.Compare(ground, "3P", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    // Ig uses two fractional digits here, while the energy read formats Ig with
                    // one.
                    ConstantsProperties.GetProduct().Ig = Utils.ConvertToTwoFractionalDigitValue(deviceData["Ig Factor"].ToString());
                    ConstantsProperties.GetProduct().IgMin = deviceData["Ig Factor Valid Range Value Min"].ToString();
                    ConstantsProperties.GetProduct().IgMax = deviceData["Ig Factor Valid Range Value Max"].ToString();
                    ConstantsProperties.GetProduct().Tg = deviceData["Tg"].ToString();
                    ConstantsProperties.GetProduct().I2tGround = string.Compare(deviceData["I2T Ground"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().ZsiG = string.Compare(deviceData["Logical Selectivity Ground"]?.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().NeutralProtectionActive = string.Compare(deviceData["Neutral Protection"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().In = deviceData["Nominal rating In"].ToString();
                    // The neutral coefficient is stored as raw text without separator replacement
                    // or scaling, unlike the energy variant. Empty text leaves the previous
                    // In_proc.
                    var neutralProc = deviceData["Neutral coefficient"].ToString();
                    if (!string.IsNullOrEmpty(neutralProc))
                    {
                        ConstantsProperties.GetProduct().In_proc = neutralProc;
                    }
                }
            }
            catch (Exception error)
            {
                // As in the other reads, the error is logged and fields assigned before the
                // failure keep their new values.
                _logger.Error(error);
            }
        }
    }
}
