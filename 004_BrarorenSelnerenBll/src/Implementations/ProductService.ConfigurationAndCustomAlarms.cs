/*
 * Reads device configuration through _deviceManager and copies it into the product object returned
 * by ConstantsProperties.GetProduct(), writes custom alarms, the digital input assignment and a
 * TCP password back to the device, and answers readiness, inhibit and device-family questions.
 * Most read methods share one pattern: request a fixed list of property names, update the product
 * only when every name came back, and log any exception instead of throwing it. Custom alarms are
 * read one index at a time, for indices 0 to 11, into CustomAlarmInfo objects, and each object in
 * a list is written back through SetCustomAlarm. The product's DeviceType string chooses which
 * properties are read and written, either through direct comparisons or through the static
 * IsProduct helpers.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Helpers;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using Converters = Braroren.Selneren.Common.DTOs.Converters;
using Math = System.Math;

namespace Braroren.Selneren.Bll.Implementations
{
    public partial class ProductService : IProductService
    {
        public void ResetMaintenanceStatus()
        {
            try
            {
                // The command goes out with a null first argument. A failure is logged and
                // swallowed, so callers cannot tell a failed reset from a successful one.
                _deviceManager.SendCommand(null, "Reset operating status Reset maintenance indicator status");
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }



        public void ReadAllDataForSettingsConfigurationNetwork()
        {
            List<string> neededProperties = new List<string>
            {
                "Grid nominal phase to phase voltage",
                "Grid nominal frequency",
                "Pn setting",
                "Power sign"
            };
            try
            {
                // The result is keyed by the requested property names. If any name is missing, the
                // count check below skips the whole update, so the product keeps all of its
                // earlier values rather than a mix of old and new ones.
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    // Each converter turns a raw device value into an enum. If one throws, the
                    // catch logs it, but the assignments made before it remain on the product.
                    ConstantsProperties.GetProduct().NetworkNominalVoltage = NetworkNominalVoltageConverter.ConvertToEnum(result["Grid nominal phase to phase voltage"]);
                    ConstantsProperties.GetProduct().NetworkNominalFrequency = NetworkNominalFrequencyConverter.ConvertToEnum(result["Grid nominal frequency"]);
                    ConstantsProperties.GetProduct().PowerSignConvention = PowerSignConventionConverter.ConvertToEnum(result["Power sign"]);
                    ConstantsProperties.GetProduct().PnSetting = result["Pn setting"].ToString();
                }
            }
            catch (Exception ex)
            {
                // A class logger is used here rather than _logger. Either way, the exception is
                // recorded and the method returns normally.
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadAllDataForSettingsConfigurationBluetooth()
        {
            List<string> neededProperties = new List<string>
            {
                "Bluetooth status",
                "Bluetooth Enable",
                "BLE Timeout Enable",
                "BLE Timeout Delay"
            };
            try
            {
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    ConstantsProperties.GetProduct().BluetoothStatus = result["Bluetooth status"].ToString();
                    // Device booleans are compared as text, ignoring case: "True" or "true" gives
                    // "ON", and any other value, such as "False" or "0", gives "OFF".
                    ConstantsProperties.GetProduct().BluetoothEnable = String.Compare(result["Bluetooth Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().BLETimeoutEnable = String.Compare(result["BLE Timeout Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? "ON" : "OFF";
                    ConstantsProperties.GetProduct().BLETimeoutDelay = result["BLE Timeout Delay"].ToString();
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadAllDataForSettingsConfigurationRemoteAccess()
        {
            List<string> neededProperties = new List<string>
            {
                "External Writing Authorization"
            };
            try
            {
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    // A result of 0 means the device reported true, ignoring case.
                    int validation = String.Compare(result["External Writing Authorization"].ToString(), "True", true, CultureInfo.CurrentCulture);
                    // The mapping is inverted for the MCCB electronic and smart families. For
                    // them, a true flag is shown as "OFF". For every other device type, including
                    // an unset one, a true flag is shown as "ON".
                    if (IsProductMCCBElectronics() || (IsProductMCCBSmart()))
                    {
                        ConstantsProperties.GetProduct().ExternalWritingAuthorization = validation == 0 ? "OFF" : "ON";
                    }
                    else
                    {
                        ConstantsProperties.GetProduct().ExternalWritingAuthorization = validation == 0 ? "ON" : "OFF";
                    }
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadSpringChargePortState()
        {
            List<string> neededProperties = new List<string>
            {
                "Spring charge up Port State"
            };
            try
            {
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    // Any value other than a case-insensitive "True" stores false.
                    ConstantsProperties.GetProduct().SpringChargePortState = string.Compare(result["Spring charge up Port State"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadAllDataForSettingsConfigurationDigitalInput()
        {
            List<string> neededProperties = new List<string>
            {
                "Dual Settings Enable",
                "Tariff Enable",
                "Inhibit Status",
                "Inhibit Setting",
                "Digital Input"
            };
            try
            {
                // Just read the values (and extract the Property value)
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    // The device name "Inhibit Status" feeds InhibitEnable and "Inhibit Setting"
                    // feeds InhibitStatus, the same pairing IsInhibitEnable and IsInhibitStatus
                    // use below.
                    ConstantsProperties.GetProduct().DualSettingsEnable = String.Compare(result["Dual Settings Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().InhibitEnable = String.Compare(result["Inhibit Status"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().InhibitStatus = String.Compare(result["Inhibit Setting"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    ConstantsProperties.GetProduct().TariffEnabled = String.Compare(result["Tariff Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
                    // The device's digital input string is mapped to DigitalInputEnum by the same
                    // converter that IsInhibitAuthorized uses.
                    ConstantsProperties.GetProduct().DigitalInput = ConvertDigitalInput.GetDigitalInputTypeFromString(result["Digital Input"].ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
        public void ReadAllDataForSettingsConfigurationModbus()
        {
            List<string> neededProperties = new List<string>
            {
                "Communication Module RTU Status",
                "Communication Module IP Status",
                "Modbus Slave Adress",
                "Modbus Baudrate",
                "Modbus Parity",
                "Modbus IP Allocation Mode",
                "Modbus IP Address",
                "Modbus IP Netmask",
                "Modbus IP Gateway Address",
                "Modbus IP TCP Security Port",
            };
            try
            {
                // Just read the values (and extract the Property value)
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    // These direct casts assume the device returns bool and decimal values. Any
                    // other type throws InvalidCastException, which is caught below after the
                    // earlier fields have already been written.
                    ConstantsProperties.GetProduct().ModbusRTUStatus = (bool)(result["Communication Module RTU Status"]);
                    ConstantsProperties.GetProduct().ModbusTCPStatus = (bool)(result["Communication Module IP Status"]);
                    // Convert.ToInt32 rounds a decimal to the nearest integer, with halves going
                    // to the even number. The TCP port below uses a cast instead, which truncates.
                    ConstantsProperties.GetProduct().ModbusRTUAddress = Convert.ToInt32((decimal)result["Modbus Slave Adress"]);
                    ConstantsProperties.GetProduct().ModbusBaud = GenericEnumConverter<ModbusBaudEnum>.ConvertToEnum(result["Modbus Baudrate"]);
                    ConstantsProperties.GetProduct().ModbusParity = GenericEnumConverter<ModbusParityEnum>.ConvertToEnum(result["Modbus Parity"]);
                    ConstantsProperties.GetProduct().ModbusAllocationMode = GenericEnumConverter<ModbusAddressModeEnum>.ConvertToEnum(result["Modbus IP Allocation Mode"]);
                    // The address, gateway and netmask arrive as numbers and are turned into their
                    // dotted representation by IPAddressConverter.
                    ConstantsProperties.GetProduct().ModbusIpAddress = IPAddressConverter.ConvertFromNumberRepresentation((decimal)result["Modbus IP Address"]);
                    ConstantsProperties.GetProduct().ModbusGatewayAddress = IPAddressConverter.ConvertFromNumberRepresentation((decimal)result["Modbus IP Gateway Address"]);
                    ConstantsProperties.GetProduct().ModbusIpNetmask = IPAddressConverter.ConvertFromNumberRepresentation((decimal)result["Modbus IP Netmask"]);
                    ConstantsProperties.GetProduct().ModbusTcpPort = (int)(decimal)result["Modbus IP TCP Security Port"];
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadAllDataForSettingsConfigurationMeasurementForMCCB()
        {
            List<string> neededProperties = new List<string>
            {
                "PHASE SEQ",
                "OnDemand mode",
                "OnDemand duration",
                "Topology",
                "CALC CONVENTION",
                "SIGN CONVENTION"
            };
            try
            {
                // Just read the values (and extract the Property value)
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    // The phase sequence, demand mode, calculation convention and power factor
                    // sign pass through their own converters. The duration is kept as the raw
                    // decimal, and the topology as its text.
                    ConstantsProperties.GetProduct().PhaseSequence = PhaseSequenceConverter.ConvertToEnum(result["PHASE SEQ"]);
                    ConstantsProperties.GetProduct().DemandIntervalMode = DemandIntervalModeConverter.ConvertToEnum(result["OnDemand mode"]);
                    ConstantsProperties.GetProduct().DemandIntervalDuration = (decimal)(result["OnDemand duration"]);
                    ConstantsProperties.GetProduct().Topoligy = result["Topology"].ToString();
                    ConstantsProperties.GetProduct().CalculationConvention = CalculationConventionConverter.ConvertToEnum(result["CALC CONVENTION"]);
                    ConstantsProperties.GetProduct().PowerFactorSign = PowerFactorSignConverter.ConvertToEnum(result["SIGN CONVENTION"]);
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadAllDataForSettingsConfigurationOACModuleForMCCB()
        {
            List<string> neededProperties = new List<string>
            {
                "Optional Alarm Status",
                "Optional Alarm Assignment",
                "Optional Alarm Mode"
            };
            try
            {
                // Just read the values (and extract the Property value)
                var result = _deviceManager.GetData(neededProperties);
                if (result.Count == neededProperties.Count)
                {
                    // The three optional alarm values are stored exactly as the device's text,
                    // with no conversion.
                    ConstantsProperties.GetProduct().OptionalAlarmStatus = result["Optional Alarm Status"].ToString();
                    ConstantsProperties.GetProduct().OptionalAlarmAssignment = result["Optional Alarm Assignment"].ToString();
                    ConstantsProperties.GetProduct().OptionalAlarmMode = result["Optional Alarm Mode"].ToString();                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        #region Costum Alarm
        public void ReadCustomAlarmDataForRules()
        {
            var neededProperties = new List<string>
            {
                "External Neutral Current Sensor Enable",
                "External Neutral Voltage Sensor Enable",
                "Number of poles",
            };

            try
            {
                // These sensor and pole values are the inputs that custom alarm rules are checked
                // against.
                var result = _deviceManager.GetData(neededProperties);

                if (result.Count == neededProperties.Count)
                {
                    ConstantsProperties.GetProduct().ExternalNeutralCurrentSensorEnable = string.Compare(result["External Neutral Current Sensor Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? true : false;
                    ConstantsProperties.GetProduct().ExternalNeutralVoltageSensorEnable = string.Compare(result["External Neutral Voltage Sensor Enable"].ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? true : false;
                    ConstantsProperties.GetProduct().Poles = Converters.DevicePolesNoConverter.ConvertToEnum(result["Number of poles"]);
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadCustomAlarmDataForMccbRules()
        {
            var neededProperties = new List<string>
            {
                "Topology",
                "Number of poles",
            };

            try
            {
                var result = _deviceManager.GetData(neededProperties);

                if (result.Count == neededProperties.Count)
                {
                    // The topology is reduced to a flag: only "3F4W", ignoring case, gives
                    // ConstantDisplayOn, and every other topology gives ConstantDisplayOff.
                    ConstantsProperties.GetProduct().Topology = String.Compare(result["Topology"].ToString(), "3F4W", true, CultureInfo.CurrentCulture) == 0 ? ConstantDisplayOn : ConstantDisplayOff;
                    ConstantsProperties.GetProduct().Poles = Converters.DevicePolesNoConverter.ConvertToEnum(result["Number of poles"]);
                }
            }
            catch (Exception ex)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(ex);
            }
        }
        public void ReadCustomAlarms()
        {
            List<CustomAlarmInfo> customAlarmInfos = new List<CustomAlarmInfo>();
            // Slots 0 to 11 inclusive are read, 12 indexed reads in all. Nothing catches here, so
            // one failing read stops the loop and leaves the product's earlier list in place.
            for (var i = 0; i <= 11; i++)
            {
                customAlarmInfos.Add(ReadCustomAlarmForIndex(i));
            }
            // The whole list is replaced at once, and only after all 12 reads have succeeded.
            ConstantsProperties.GetProduct().CustomAlarmList = customAlarmInfos;
        }
        public CustomAlarmInfo ReadCustomAlarmForIndex(int index)
        {
            List<string> neededProperties = new List<string>
            {
                "Custom alarm drop-out delay threshold",
                "Custom alarm drop-out threshold",
                "Custom alarm pickup delay threshold",
                "Custom alarm pickup threshold",
                "Custom alarm identifier",
            };
            // Only the exact type "MCCB Energy" reads a priority. "MCCB Energy AB" does not, even
            // though IsProductMCCBSmart includes it.
            if(ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
            {
                neededProperties.Add("Custom alarm priority");
            }
            // The index is sent as a selector, so the device answers with that slot's values.
            var changeList = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Custom alarm index",index)
            };
            // This method has no try/catch, so a failure in either indexed read reaches the
            // caller.
            var result = _deviceManager.GetIndexedData(neededProperties, changeList);
            CustomAlarmInfo _alarmInfo = new CustomAlarmInfo();
            // The enable flag is read in a separate indexed request, and not for "MCCB Energy", so
            // its CustomAlarmEnable stays null.
            if (ConstantsProperties.GetProduct().DeviceType != "MCCB Energy")
            {
                var customAlarmEnableList = new List<string> { "Custom alarm enable" };
                _deviceManager.GetIndexedData(customAlarmEnableList, changeList).TryGetValue("Custom alarm enable", out object enableValue);
                if (enableValue != null)
                    _alarmInfo.CustomAlarmEnable = enableValue != null ? enableValue.ToString() : null;
            }
            result.TryGetValue("Custom alarm identifier", out object identifierValue);
            // Without an identifier, the returned object carries at most the enable flag. Index
            // then stays null as well, and SaveAllCustomAlarms would pass that null on.
            if (identifierValue != null)
            {
                _alarmInfo.CustomAlarmIdentifier = identifierValue.ToString();
                // The defaults of multiplier 1 and a null format leave the thresholds numerically
                // unchanged when no calculation entry matches the identifier.
                double multiplier = 1;
                string stringFormat = null;
                // For "MCCB Energy", the MCCB-specific calculation table is searched first. Every
                // other type, and an MCCB Energy identifier missing from that table, falls through
                // to the general table.
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" && ConstantsProperties.EventSectionDataCalculationsForMccbCustomAlarms().ContainsKey("CUSTOM ALARM") &&
                    ConstantsProperties.EventSectionDataCalculationsForMccbCustomAlarms()["CUSTOM ALARM"].Any(e => e.LogId == _alarmInfo.CustomAlarmIdentifier))
                {
                    var calculation = ConstantsProperties.EventSectionDataCalculationsForMccbCustomAlarms()["CUSTOM ALARM"].FirstOrDefault(e => e.LogId == _alarmInfo.CustomAlarmIdentifier);
                    multiplier = calculation.MultiplierToApplyToData;
                    stringFormat = calculation.StringFormat;
                }
                else if (ConstantsProperties.EventSectionDataCalculations().ContainsKey("CUSTOM ALARM") &&
                    ConstantsProperties.EventSectionDataCalculations()["CUSTOM ALARM"].Any(e => e.LogId == _alarmInfo.CustomAlarmIdentifier))
                {
                    var calculation = ConstantsProperties.EventSectionDataCalculations()["CUSTOM ALARM"].FirstOrDefault(e => e.LogId == _alarmInfo.CustomAlarmIdentifier);
                    multiplier = calculation.MultiplierToApplyToData;
                    stringFormat = calculation.StringFormat;
                }
                result.TryGetValue("Custom alarm pickup threshold", out object thresholdValue);
                string realCalculation = thresholdValue != null ? thresholdValue.ToString() : null;
                // Parsing uses the current culture, while the output below is formatted with the
                // invariant culture. A value that does not parse, or a null value, is stored
                // unchanged.
                if (double.TryParse(realCalculation, out double num))
                {
                    // Rounding to 6 decimals removes binary noise before formatting. For example,
                    // a multiplier of 0.1 on a raw value of 3 gives 0.30000000000000004, which
                    // rounds to 0.3. A null stringFormat gives the default general format.
                    realCalculation = Math.Round((multiplier * num), 6).ToString(stringFormat, System.Globalization.CultureInfo.InvariantCulture);
                }
                _alarmInfo.PickupThreshold = realCalculation;
                result.TryGetValue("Custom alarm pickup delay threshold", out object pickDelayThresholdValue);
                // The delay thresholds are copied as text with no multiplier, unlike the pickup
                // and drop-out thresholds.
                _alarmInfo.PickupDelayThreshold = pickDelayThresholdValue != null ? pickDelayThresholdValue.ToString() : null;
                result.TryGetValue("Custom alarm drop-out threshold", out object dropoutThresholdValue);
                realCalculation = dropoutThresholdValue != null ? dropoutThresholdValue.ToString() : null;
                if (double.TryParse(realCalculation, out double dropOutNum))
                {
                    // The drop-out threshold uses the same multiplier and format as the pickup
                    // threshold.
                    realCalculation = Math.Round((multiplier * dropOutNum), 6).ToString(stringFormat, System.Globalization.CultureInfo.InvariantCulture);
                }
                _alarmInfo.DropoutThreshold = realCalculation;
                result.TryGetValue("Custom alarm drop-out delay threshold", out object dropoutDelayThresholdValue);
                _alarmInfo.DropoutDelayThreshold = dropoutDelayThresholdValue != null ? dropoutDelayThresholdValue.ToString() : null;
                if (ConstantsProperties.GetProduct().DeviceType == "MCCB Energy")
                {
                    result.TryGetValue("Custom alarm priority", out object priorityValue);
                    _alarmInfo.Priority = priorityValue != null ? priorityValue.ToString() : null;
                }
                // Index is set only on this path, from the requested slot number.
                _alarmInfo.Index = index.ToString();
            }
            return _alarmInfo;
        }
        public void SaveAllCustomAlarms(List<CustomAlarmInfo> customAlarmInfos)
        {
            // The alarms are written in list order, each one through separate device writes.
            // Nothing catches here, so a failure stops the remaining writes, and the alarms before
            // it stay written.
            foreach (var item in customAlarmInfos)
            {
                SetCustomAlarm(item.Index, item.CustomAlarmEnable, item.CustomAlarmIdentifier, item.PickupThreshold, item.PickupDelayThreshold, item.DropoutThreshold, item.DropoutDelayThreshold, item.Priority);
            }
        }
        public void SetCustomAlarm(string index, string enable, string identifier, string pickupThreshold, string pickupDelayThreshold, string dropOutThreshold, string dropOutDelayThreshold, string priority)
        {
            // Every type except "MCCB Energy" first writes the enable flag on its own, as "1" or
            // "0". Any enable text other than a case-insensitive "True", including null, writes
            // "0".
            if (ConstantsProperties.GetProduct().DeviceType != "MCCB Energy")
            {
                List<KeyValuePair<string, object>> changeList;
                if (string.Compare(enable, "True", true, CultureInfo.CurrentCulture) == 0)
                {
                    changeList = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>("Custom alarm index", index),
                        new KeyValuePair<string, object>("Custom alarm enable", "1")
                    };
                }
                else
                {
                    changeList = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>("Custom alarm index", index),
                        new KeyValuePair<string, object>("Custom alarm enable", "0")
                    };
                }
                _deviceManager.SetData(changeList);
            }
            // The full alarm definition is written only for an enabled alarm, or always for ACB
            // Energy and MCCB smart devices, whatever the enable text says. A disabled alarm on
            // other types gets only the enable flag written above.
            if (string.Compare(enable, "True", true, CultureInfo.CurrentCulture) == 0 || IsProductACBEnergy() || IsProductMCCBSmart())
            {
                // The thresholds go out as the caller's strings. The multiplier that
                // ReadCustomAlarmForIndex applies is not reversed here.
                var changeList = new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>("Custom alarm index", index),
                    new KeyValuePair<string, object>("Custom alarm identifier", identifier),
                    new KeyValuePair<string, object>("Custom alarm pickup threshold", pickupThreshold),
                    new KeyValuePair<string, object>("Custom alarm pickup delay threshold", pickupDelayThreshold),
                    new KeyValuePair<string, object>("Custom alarm drop-out delay threshold", dropOutDelayThreshold),
                    new KeyValuePair<string, object>("Custom alarm drop-out threshold", dropOutThreshold),
                    new KeyValuePair<string, object>("Custom alarm priority", ConstantsProperties.GetProduct().DeviceType == "MCCB Energy" ? priority : "1")
                };
                _deviceManager.SetData(changeList);
            }
        }
        #endregion
        public void SetDataForConfigurationSettingsDigitalInput(DigitalInputEnum assignment)
        {
            // The enum is turned back into the device's string form by the same converter that the
            // digital input reads use.
            var changeList = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Digital Input",ConvertDigitalInput.GetDigitalInputTypeFromEnum(assignment)),
            };

            // The result of SetData is not returned, so callers get no signal that the write
            // failed.
            _deviceManager.SetData(changeList);
        }
        public double GetMaxTrippingTimeForTarget(TestTargetEnum target)
        {
            // The stored value is divided by ConstantDoubleThousand and rounded to two decimals.
            return Math.Round(_minMaxValues[target].Value / ConstantDoubleThousand, 2);
        }
        public bool SavePasswordForTcp(int index, string passwordValue)
        {
            List<KeyValuePair<string, object>> changeList = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Password Value", passwordValue),
                new KeyValuePair<string, object>("Password Index", index)
            };
            // The password value and index are written in one change list, and the SetData result
            // is passed straight back to the caller.
            bool result = _deviceManager.SetData(changeList);
            return result;
        }
        #region Check
        public bool IsReadReadyToProtect()
        {
            List<string> message = new List<string>
            {
                "Ready-to-protect status"
            };

            string propertyString = "Ready-to-protect status";

            // The value is read through the indexer with no TryGetValue and no catch, so a missing
            // property or a failing read reaches the caller.
            var response = _deviceManager.GetData(message);

            // Only a case-insensitive "True" counts as ready. Any other text returns false.
            if (String.Compare(response[propertyString].ToString(), "True", true, CultureInfo.CurrentCulture) != 0)
            {
                return false;
            }

            return true;
        }
        public bool IsMCCBReadReadyToProtect()
        {
            List<string> message = new List<string>
            {
                "Led RTP Green Status"
            };

            string propertyString = "Led RTP Green Status";

            // The value must equal ConstantDisplayOn exactly, with a case-sensitive match. A
            // missing property stores and returns false.
            ConstantsProperties.GetProduct().LedRtpGreenStatus = (_deviceManager.GetData(message).TryGetValue(propertyString, out object response) && response.ToString() == ConstantDisplayOn);

            return ConstantsProperties.GetProduct().LedRtpGreenStatus;
        }
        public static bool IsProductACBEnergy(string deviceType = null)
        {
            if(deviceType == null)
            {
                // Called without an argument, the helper checks the current product's type. A null
                // product gives a null type, which matches no name and returns false.
                deviceType = ConstantsProperties.GetProduct()?.DeviceType;
            }
            // Exact, case-sensitive string matches decide each device family here and in the
            // helpers below.
            return (deviceType == "ACB Sentinel Energy LSI" || deviceType == "ACB Sentinel Energy LSIG");
        }
        public static bool IsProductACBBasic(string deviceType = null)
        {
            if(deviceType == null)
            {
                deviceType = ConstantsProperties.GetProduct()?.DeviceType;
            }
            return (deviceType == "ACB Sentinel LI" || deviceType == "ACB Sentinel LSI" || deviceType == "ACB Sentinel LSIG");
        }
        public static bool IsProductMCCBSmart(string deviceType = null)
        {
            if(deviceType == null)
            {
                deviceType = ConstantsProperties.GetProduct()?.DeviceType;
            }
            // Both "MCCB Energy" and "MCCB Energy AB" count as smart, while several branches above
            // test only "MCCB Energy".
            return (deviceType == "MCCB Energy" || deviceType == "MCCB Energy AB");
        }
        public static bool IsProductMCCBElectronics(string deviceType = null)
        {
            if (deviceType == null)
            {
                deviceType = ConstantsProperties.GetProduct()?.DeviceType;
            }
            return (deviceType == "MCCB LSIG" || deviceType == "MCCB LSnI" || deviceType == "MCCB LSI" || deviceType == "MCCB LSI Neutral" ||
                deviceType == "MCCB LSI Plus" || deviceType == "MCCB LSI Plus AB");
        }
        public static bool IsProductMCCBTm(string deviceType = null)
        {
            if (deviceType == null)
            {
                deviceType = ConstantsProperties.GetProduct()?.DeviceType;
            }
            return (deviceType == "MCCB TM" || deviceType == "MCCB TM Neutral");
        }
        public static bool IsPlugNeeded(string deviceType = null)
        {
            if (deviceType == null)
            {
                deviceType = ConstantsProperties.GetProduct()?.DeviceType;
            }
            // A plug is needed for every type except the two thermal-magnetic MCCB types,
            // including an unknown or null type.
            return !IsProductMCCBTm(deviceType);
        }
        public bool IsInhibitEnable()
        {
            List<string> properties = new List<string>
            {
                "Inhibit Status"
            };

            string propertyString = "Inhibit Status";

            var response = _deviceManager.GetData(properties);

            // A missing property, or anything other than a case-insensitive "True", stores and
            // returns false.
            ConstantsProperties.GetProduct().InhibitEnable = response.TryGetValue(propertyString, out object result) && string.Compare(result.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? true : false;

            return ConstantsProperties.GetProduct().InhibitEnable;
        }

        public bool IsInhibitStatus()
        {
            List<string> properties = new List<string>
            {
                "Inhibit Setting"
            };

            string propertyString = "Inhibit Setting";

            var response = _deviceManager.GetData(properties);

            // The device property "Inhibit Setting" is stored as InhibitStatus, matching the
            // digital input read above.
            ConstantsProperties.GetProduct().InhibitStatus = response.TryGetValue(propertyString, out object result) && string.Compare(result.ToString(), "True", true, CultureInfo.CurrentCulture) == 0 ? true : false;

            return ConstantsProperties.GetProduct().InhibitStatus;
        }

        /// <summary>
        /// The inhibit acts through the digital input, so it is authorized only while the digital
        /// input is assigned to Inhibit. The assignment read is stored on the product.
        /// </summary>
        public bool IsInhibitAuthorized()
        {
            string propertyString = "Digital Input";

            // Unlike the configuration reads, this read has no catch, so a failed request reaches
            // the caller.
            var response = _deviceManager.GetData(new List<string> { propertyString });

            // A missing property becomes DigitalInputEnum.Invalid, and a null value is passed on
            // as null to the converter, so either way authorization is false unless the device
            // reports Inhibit.
            ConstantsProperties.GetProduct().DigitalInput = response.TryGetValue(propertyString, out object result)
                ? ConvertDigitalInput.GetDigitalInputTypeFromString(result?.ToString())
                : DigitalInputEnum.Invalid;

            return ConstantsProperties.GetProduct().DigitalInput == DigitalInputEnum.Inhibit;
        }

        /// <summary>
        /// Each protection's flag is read on demand. The product receives the display text, and the
        /// caller receives the boolean.
        /// </summary>
        public bool IsUVInhibitable() => ReadInhibitable("UV Inhibitable", value => ConstantsProperties.GetProduct().UVInhibitable = value);

        public bool IsOVInhibitable() => ReadInhibitable("OV Inhibitable", value => ConstantsProperties.GetProduct().OVInhibitable = value);

        public bool IsUFInhibitable() => ReadInhibitable("UF Inhibitable", value => ConstantsProperties.GetProduct().UFInhibitable = value);

        public bool IsOFInhibitable() => ReadInhibitable("OF Inhibitable", value => ConstantsProperties.GetProduct().OFInhibitable = value);

        public bool IsINBAInhibitable() => ReadInhibitable("INBA Inhibitable", value => ConstantsProperties.GetProduct().INBAInhibitable = value);

        public bool IsUNBAInhibitable() => ReadInhibitable("UNBA Inhibitable", value => ConstantsProperties.GetProduct().UNBAInhibitable = value);

        public bool IsRpInhibitable() => ReadInhibitable("Rp Inhibitable", value => ConstantsProperties.GetProduct().RpInhibitable = value);

        /// <summary>
        /// Reads one Inhibitable flag: a missing property counts as false, like IsInhibitEnable.
        /// The product gets the display value (Enable or Disable) through store.
        /// </summary>
        private bool ReadInhibitable(string propertyString, Action<string> store)
        {
            var response = _deviceManager.GetData(new List<string> { propertyString });

            // The null-conditional call keeps a null value from throwing, and a null value
            // compares as not equal to "True", so it yields false.
            var isInhibitable = response.TryGetValue(propertyString, out object result) && string.Compare(result?.ToString(), "True", true, CultureInfo.CurrentCulture) == 0;
            // The display value is stored before the result is returned, so the product matches
            // what the caller sees.
            store(isInhibitable ? ConstantDisplayEnable : ConstantDisplayDisable);

            return isInhibitable;
        }

        /// <summary>
        /// Reads the identification and then all the protection settings of the device.
        /// </summary>
        public void ReadAllData()
        {
            // Neither call is wrapped in a catch here, so a failure in the identification read
            // stops the settings read from running.
            ReadAllIdentificationInformations();
            ReadAllDeviceSettingsValues();
        }
        #endregion
    }
}
