/*
 * Reads device registers through _deviceManager and copies the decoded values into the shared
 * product object returned by ConstantsProperties.GetProduct(). For active alarms, eight alarm
 * bit-field registers become binary strings that are joined in register order, and selected
 * character positions become ActiveAlarm entries before LoadDataForActiveAlarms runs. For feature
 * availability, one bitfield register is parsed as a BigInteger, and its low ten bits set feature
 * flags. For the MCCB home page, the trip unit type is read first because the register list for
 * the second read depends on the DeviceType it sets. Exceptions raised during the device reads and
 * decoding are logged and not rethrown.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using static Braroren.Selneren.Common.Utils;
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
        /// Rebuilds the product's ActiveAlarms list from the alarm bit-field registers and then
        /// calls LoadDataForActiveAlarms; any failed read or check leaves the previous list in
        /// place.
        /// </summary>
        public void ReadActiveAlarmsForEnergy()
        {
            // These names are both the request sent to the device and the keys read back. Their
            // order here has no effect, because the pieces are joined in the fixed order used
            // below.
            var registerDisplayNames = new List<string>()
            {
                "Active alarm bit field 0-31","Active alarm bit field 32-63","Active alarm bit field 64-95","Active alarm bit field 96-127",
                "Active alarm bit field 128-159","Active alarm bit field 160-191","Active alarm bit field 192-223","Active alarm bit field 224-255"
            };
            try
            {
                var registerData = _deviceManager.GetData(registerDisplayNames);
                // All eight registers must come back; with even one missing, nothing is updated
                // and LoadDataForActiveAlarms is not called.
                if (registerData.Count == registerDisplayNames.Count)
                {
                    #region GetBinaryBits

                    // The indexes used further down match the register names only if each piece is
                    // 32 characters long. With that width, index 161 is the second character of
                    // the 160-191 piece, and index 39 is the eighth character of the 32-63 piece.
                    var binaryBits1 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 0-31"].ToString());
                    var binaryBits2 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 32-63"].ToString());
                    var binaryBits3 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 64-95"].ToString());
                    var binaryBits4 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 96-127"].ToString());
                    var binaryBits5 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 128-159"].ToString());
                    var binaryBits6 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 160-191"].ToString());
                    var binaryBits7 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 192-223"].ToString());
                    var binaryBits8 = GetBinaryBitsForActiveAlarms(registerData["Active alarm bit field 224-255"].ToString());

                    // A single empty piece aborts the whole update, because missing characters
                    // would shift every later position.
                    if (string.IsNullOrEmpty(binaryBits1) || string.IsNullOrEmpty(binaryBits2) ||
                            string.IsNullOrEmpty(binaryBits3) || string.IsNullOrEmpty(binaryBits4) ||
                            string.IsNullOrEmpty(binaryBits5) || string.IsNullOrEmpty(binaryBits6) ||
                            string.IsNullOrEmpty(binaryBits7) || string.IsNullOrEmpty(binaryBits8))
                    {
                        return;
                    }
                    // The join order sets the position of every bit: characters 0-31 come from the
                    // 0-31 register, then 32-63, and so on up to 224-255.
                    string binaryBits = binaryBits1 + binaryBits2 + binaryBits3 + binaryBits4 + binaryBits5 +
                        binaryBits6 + binaryBits7 + binaryBits8;

                    #endregion GetBinaryBits

                    // Replaces the whole list rather than updating entries, and reads only the
                    // listed positions. Each IsActive is true only when that character is '1'.
                    // Only the LSLoad entries request notification data, and their
                    // CustomAlarmIndex is the load number minus one (LSLoad5 uses index 4 and bit
                    // 165). AlarmLogOverflow and FeatureRelatedProtectionErrors leave
                    // ShouldDisplayNotificationdata1 at its default. The final sort is by numeric
                    // enum value, so the list order follows the enum and not the bit positions.
                    ConstantsProperties.GetProduct().ActiveAlarms = new List<ActiveAlarm>()
                    {
                        new ActiveAlarm{Alarm=AlarmEnum.OverLoadPrewarning,IsActive=binaryBits[0]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.OverLoadLongTime,IsActive=binaryBits[1]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.ActivePowerLimit,IsActive=binaryBits[5]=='1',Unit="kW", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.FrequencyLimit,IsActive=binaryBits[6]=='1',Unit="Hz", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.FrequencyDeviationFromNominal,IsActive=binaryBits[7]=='1',Unit="Hz", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.VoltageLimit,IsActive=binaryBits[8]=='1',Unit="V", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.VoltageDeviationBetweenPhases,IsActive=binaryBits[9]=='1',Unit="V", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.CosPhiPowerFactor,IsActive=binaryBits[10]=='1',Unit="%", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.TanPhiReactiveFactor,IsActive=binaryBits[11]=='1',Unit="%", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalTemperature,IsActive=binaryBits[12]=='1', Unit="°C", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.BreakerOpenedbecauseofMonitoring,IsActive=binaryBits[39]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.ReversedPowerProtection,IsActive=binaryBits[41]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.OverHeatingProtection,IsActive=binaryBits[42]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InBAProtection,IsActive=binaryBits[43]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.UnBAProtection,IsActive=binaryBits[44]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.Phaseunbalanceprotection,IsActive=binaryBits[45]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.UnderFrequencyProtection,IsActive=binaryBits[47]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.OverFrequencyProtection,IsActive=binaryBits[48]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.UnderVoltageProtection,IsActive=binaryBits[49]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.OverVoltageProtection,IsActive=binaryBits[51]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.Dip,IsActive=binaryBits[52]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.VoltageInterruption,IsActive=binaryBits[53]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.Swell,IsActive=binaryBits[54]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.ExceededLimitofTotalTripCounter,IsActive=binaryBits[55]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.PhaseSequenceProtection,IsActive=binaryBits[56]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.MotorProtection,IsActive=binaryBits[60]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.TemperatureProtection,IsActive=binaryBits[62]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.AcknowledgmentRequiredforCounterTripMemory,IsActive=binaryBits[120]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.AcknowledgmentRequiredforTripMemory,IsActive=binaryBits[121]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.FanModuleErrorCode,IsActive=binaryBits[122]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.HardwareDetectionError,IsActive=binaryBits[123]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.Authenticationerror,IsActive=binaryBits[124]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.Widgeterror,IsActive=binaryBits[125]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.AlarmLogOverflow,IsActive=binaryBits[126]=='1'},
                        new ActiveAlarm{Alarm=AlarmEnum.FeatureRelatedProtectionErrors,IsActive=binaryBits[127]=='1'},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError1,IsActive=binaryBits[128]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError2,IsActive=binaryBits[129]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError3,IsActive=binaryBits[130]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError4,IsActive=binaryBits[131]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError5,IsActive=binaryBits[132]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError6,IsActive=binaryBits[133]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError7,IsActive=binaryBits[134]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError8,IsActive=binaryBits[135]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.InternalError9,IsActive=binaryBits[136]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.MaximumControlCurrentDetector,IsActive=binaryBits[151]=='1',Unit="V", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.NominalControlCurrentDetector,IsActive=binaryBits[152]=='1',Unit="V", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad1,IsActive=binaryBits[161]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=0},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad2,IsActive=binaryBits[162]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=1},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad3,IsActive=binaryBits[163]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=2},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad4,IsActive=binaryBits[164]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=3},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad5,IsActive=binaryBits[165]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=4},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad6,IsActive=binaryBits[166]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=5},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad7,IsActive=binaryBits[167]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=6},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad8,IsActive=binaryBits[168]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=7},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad9,IsActive=binaryBits[169]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=8},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad10,IsActive=binaryBits[170]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=9},
                        new ActiveAlarm{Alarm=AlarmEnum.LSLoad11,IsActive=binaryBits[171]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=10},
                       new ActiveAlarm{Alarm=AlarmEnum.LSLoad12,IsActive=binaryBits[172]=='1', ShouldDisplayNotificationdata1=true,CustomAlarmIndex=11},
                        new ActiveAlarm{Alarm=AlarmEnum.ManualControl,IsActive=binaryBits[180]=='1', Unit="%", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.OvercurrentFaultAtEnableESTAffett,IsActive=binaryBits[190]=='1', ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.OCRControl,IsActive=binaryBits[191]=='1', Unit="%", ShouldDisplayNotificationdata1=false},
                        new ActiveAlarm{Alarm=AlarmEnum.PREWARNING,IsActive=binaryBits[192]=='1', ShouldDisplayNotificationdata1=false},
                    }.OrderBy(a => (int)a.Alarm).ToList();

                    // Runs only after the new list is assigned, so it sees the current alarm
                    // states.
                    LoadDataForActiveAlarms();
                }
            }
            catch (Exception exception)
            {
                // Catches errors such as a missing key or an index past the end of the joined
                // string. An exception thrown before the assignment keeps the old list. One thrown
                // inside LoadDataForActiveAlarms comes after the new list is already stored.
                LogManager.GetCurrentClassLogger().Error(exception);
            }
        }

        /// <summary>
        /// Sets the product's feature-enable flags from the bits of a single bitfield register.
        /// </summary>
        public void ReadAppFeatureAvailablilityForEnergy()
        {
            var registerDisplayNames = new List<string>
            {
                "App - Feature Enable Bitfield"
            };
            try
            {
                var registerData = _deviceManager.GetData(registerDisplayNames);
                // The value must both be present and parse as a BigInteger under InvariantCulture.
                // If either check fails, every feature flag keeps its previous value.
                if (registerData.Count == registerDisplayNames.Count &&
                   BigInteger.TryParse(registerData["App - Feature Enable Bitfield"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
                {
                    // Padding to ConstantAppFeatureAvailablilityBitFieldLength keeps indexes 0-9
                    // readable for small values such as 0, provided that length is at least 10. If
                    // the helper writes the most significant bit first, the reverse puts bit 0 at
                    // index 0. For example, value 5 gives "101", which pads and reverses to
                    // "101000…": index 0 is '1', index 1 is '0' and index 2 is '1'.
                    var binaryString = result.BigIntToBinaryString().PadLeft(ConstantAppFeatureAvailablilityBitFieldLength, '0').ToCharArray();
                    Array.Reverse(binaryString);
                    ProductDto productDto = ConstantsProperties.GetProduct();
                    // Bit 0 switches three flags at once, so the PMD III, THD-V and THD-I features
                    // are always enabled or disabled together.
                    productDto.IsPMDIIIEnabled = productDto.IsTHDVEnabled = productDto.IsTHDIEnabled = binaryString[0] == '1';
                    productDto.IsHarmonicsEnabled = binaryString[1] == '1';
                    productDto.IsMultitariffCounterEnabled = binaryString[2] == '1';
                    productDto.IsUVnbaEnabled = binaryString[3] == '1';
                    productDto.IsDipSwellEnabled = binaryString[4] == '1';
                    productDto.IsUVOVProtectionEnabled = binaryString[5] == '1';
                    productDto.IsUFOFProtectionEnabled = binaryString[6] == '1';
                    productDto.IsInbaUnbaProtectionEnabled = binaryString[7] == '1';
                    productDto.IsReversePowerProtectionEnabled = binaryString[8] == '1';
                    productDto.IsOverheatingProtectionEnabled = binaryString[9] == '1';
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        /// <summary>
        /// Fills the home-page fields of the product for an MCCB in two device reads. The first
        /// read sets DeviceType, and that value then decides which extra registers the second read
        /// requests and stores.
        /// </summary>
        public void ReadAllDataForHomePageForMccb()
        {
            var registerDisplayNames = new List<string>
            {
                "Trip unit type"
            };
            try
            {
                // The first read covers only the trip unit type, because the second request
                // depends on the DeviceType it sets.
                var registerData = _deviceManager.GetData(registerDisplayNames);

                if (registerData.Count == registerDisplayNames.Count)
                {
                    // The raw register text is used as the key into
                    // ConstantsProperties.DeviceTypes(). If this read or lookup fails, the error
                    // is logged and DeviceType keeps whatever value it had before.
                    ConstantsProperties.GetProduct().DeviceType = ConstantsProperties.DeviceTypes()[registerData["Trip unit type"].ToString()];
                }
                registerData.Clear();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
            // The list is reused for the second read. The code between the two try blocks always
            // runs, even when the first read failed.
            registerDisplayNames.Clear();
            registerDisplayNames.Add("Product Range");
            registerDisplayNames.Add("Number of poles");
            registerDisplayNames.Add("Nominal rating - In");
            // The custom fields are requested only for types other than "MCCB LSnI". The same test
            // is repeated when storing the values, so requested and stored keys stay in step;
            // change one test and the other must change with it.
            if (ConstantsProperties.GetProduct().DeviceType != "MCCB LSnI")
            {
                registerDisplayNames.Add("Custom field 1");
                registerDisplayNames.Add("Custom Field 2");
            }
            registerDisplayNames.Add("Led RTP Green Status");
            registerDisplayNames.Add("LTD Trip Counter");
            registerDisplayNames.Add("STD Trip Counter");
            registerDisplayNames.Add("Inst Trip Counter");
            registerDisplayNames.Add("Gnd Trip Counter");
            registerDisplayNames.Add("Operating time");
            // The two resettable counters are requested only for "MCCB Energy". This test is
            // mirrored by the check before they are stored.
            if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
            {
                registerDisplayNames.Add("AX resettable counter");
                registerDisplayNames.Add("Al Resettable Counter");
            }

            try
            {
                var registerData = _deviceManager.GetData(registerDisplayNames);
                // The count check makes the update all-or-nothing: if any requested register is
                // missing, none of these product fields change.
                if (registerData.Count == registerDisplayNames.Count)
                {
                    // The raw register text is used as a key into
                    // ConstantsProperties.ProductRange(). A failing lookup ends this block through
                    // the catch, so fields assigned after it keep their old values.
                    ConstantsProperties.GetProduct().ProductRange = ConstantsProperties.ProductRange()[registerData["Product Range"].ToString()];
                    // The raw register object is passed unchanged to DevicePolesNoConverter, which
                    // turns it into the poles value.
                    ConstantsProperties.GetProduct().Poles = DevicePolesNoConverter.ConvertToEnum(registerData["Number of poles"]);
                    ConstantsProperties.GetProduct().Rating = registerData["Nominal rating - In"].ToString();
                    if (ConstantsProperties.GetProduct().DeviceType != "MCCB LSnI")
                    {
                        // TrimEnd('\0') removes trailing NUL characters that pad the register
                        // text. The value read as "Custom Field 2" is stored as LastCommissioning.
                        ConstantsProperties.GetProduct().CustomField1 = registerData["Custom field 1"].ToString().TrimEnd('\0');
                        ConstantsProperties.GetProduct().LastCommissioning = registerData["Custom Field 2"].ToString().TrimEnd('\0');
                    }
                    // The status is true only when the text equals ConstantDisplayOn, compared
                    // without regard to case; any other text, including an empty one, gives false.
                    ConstantsProperties.GetProduct().LedRtpGreenStatus = string.Compare(registerData["Led RTP Green Status"].ToString(), ConstantDisplayOn, true, CultureInfo.CurrentCulture) == 0 ? true : false;

                    // Each trip counter is set only when its text parses as an int. A value that
                    // does not parse leaves the earlier counter unchanged, and the same counter
                    // variable is reused for every parse.
                    if (int.TryParse(registerData["LTD Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var counter))
                    {
                        ConstantsProperties.GetProduct().LtdTripCounter = counter;
                    }

                    if (int.TryParse(registerData["STD Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out counter))
                    {
                        ConstantsProperties.GetProduct().StdTripCounter = counter;
                    }

                    if (int.TryParse(registerData["Inst Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out counter))
                    {
                        ConstantsProperties.GetProduct().InstTripCounter = counter;
                    }

                    if (int.TryParse(registerData["Gnd Trip Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out counter))
                    {
                        ConstantsProperties.GetProduct().GndTripCounter = counter;
                    }

                    // Operating time is kept as the raw register text, with no parsing.
                    ConstantsProperties.GetProduct().OperationgTime = registerData["Operating time"].ToString();

                    // This must match the test that added these two registers to the request.
                    // Otherwise the lookups below would throw on keys that were never requested.
                    if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
                    {
                        if (int.TryParse(registerData["AX resettable counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out counter))
                        {
                            ConstantsProperties.GetProduct().AXResettableCounter = counter;
                        }

                        if (int.TryParse(registerData["Al Resettable Counter"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out counter))
                        {
                            ConstantsProperties.GetProduct().ALResettableCounter = counter;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors here, such as a failed lookup, are logged. Assignments made before the
                // failing line stay in place.
                _logger.Error(exception);
            }
        }
    }
}
