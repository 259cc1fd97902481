/*
 * Declares the product-side operations as void reads and commands, plus a few bool, double,
 * CustomAlarmInfo and Task results. They line up with IDeviceHandler with a few differences.
 * IsConnected is nullable, the ready-to-protect checks carry different names, and
 * ResetValuesForTesting has no default. ReadAllData and RunEcho appear only here.
 * AdditionalTestTime, ReevaluateIsDeviceConnected and the cron-job pair appear only on the
 * handler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;

namespace Braroren.Selneren.Bll.Interfaces
{
    /// <summary>
    /// What DeviceHandler calls on the product service.
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// openClosed is an int, and the ground and short variants have the same shape.
        /// </summary>
        void ChangeLspGroundOutputPortState(int openClosed);

        void ChangeLspShortOutputPortState(int openClosed);

        void CloseCommand();

        void CloseContact(int index);

        void CloseContactMCCBSmart();

        void CloseContactMCCBSmartPTA();

        void Disconnect();

        void EditTimestampUser(double value);

        void EnableLogImpact(bool status);

        void EraseEventsHistory(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool productTests);

        /// <summary>
        /// customAlarms is the seventh of eight positional bools, placed between settings and
        /// productTests. A swap in argument order still compiles.
        /// </summary>
        void EraseEventsHistoryForEnergy(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool customAlarms, bool productTests);

        void EraseEventsHistoryForMCCBSmart(bool trips, bool alarms);

        void FactoryReset();

        bool FactoryResetPanelDisplayPassword();

        bool FactoryResetWebserverPassword();

        /// <summary>
        /// The lowercase r matches the IDeviceHandler member of the same name.
        /// </summary>
        bool FactoryresetDisplayPassword();

        double GetMaxTrippingTimeForTarget(TestTargetEnum target);

        double GetTestTrippingTimeMaxValue(TestTargetEnum target);

        void InitMinMaxValuesAgainForLongTimeProtection(double multiplier);

        void InitMinMaxValuesForTesting();

        /// <summary>
        /// Nullable, so null is a third outcome besides true and false. Every caller has to decide
        /// how to treat it.
        /// </summary>
        bool? IsConnected();

        bool IsINBAInhibitable();

        bool IsInhibitAuthorized();

        bool IsInhibitEnable();

        bool IsInhibitStatus();

        /// <summary>
        /// These names differ from IDeviceHandler's IsMCCBReadyToProtect and IsReadyToProtect,
        /// which have no same-named member here.
        /// </summary>
        bool IsMCCBReadReadyToProtect();

        bool IsOFInhibitable();

        bool IsOVInhibitable();

        bool IsReadReadyToProtect();

        bool IsRpInhibitable();

        bool IsUFInhibitable();

        bool IsUNBAInhibitable();

        bool IsUVInhibitable();

        void LoadingEventsStopRequested();

        void OpenCommand();

        void OpenContact(int index);

        void OpenContactMCCBSmart();

        void OpenContactMCCBSmartPTA();

        void ReadActiveAlarmsForEnergy();

        void ReadActiveAlarmsForMccb();

        void ReadAdvancedSettingsValuesForEnergy();

        void ReadAlarmsHistoryForMccb();

        void ReadAlarmsValueForEnergy();

        void ReadAlarmsValueForMccb();

        void ReadAllCountersPageForAcb();

        void ReadAllCountersPageForMccb();

        /// <summary>
        /// This takes and returns nothing, and has no same-named IDeviceHandler member.
        /// </summary>
        void ReadAllData();

        void ReadAllDataForHomePage();

        void ReadAllDataForHomePageForEnergy();

        void ReadAllDataForHomePageForMccb();

        void ReadAllDataForMaintenancePage();

        void ReadAllDataForSettingsAlarms();

        void ReadAllDataForSettingsConfiguration();

        void ReadAllDataForSettingsConfigurationBluetooth();

        void ReadAllDataForSettingsConfigurationDigitalInput();

        void ReadAllDataForSettingsConfigurationMeasurementForMCCB();

        void ReadAllDataForSettingsConfigurationModbus();

        void ReadAllDataForSettingsConfigurationNetwork();

        void ReadAllDataForSettingsConfigurationOACModuleForMCCB();

        void ReadAllDataForSettingsConfigurationRemoteAccess();

        void ReadAllDeviceSettingsValues();

        /// <summary>
        /// offset defaults to 0 here as on IDeviceHandler, and the bool is the only result
        /// returned.
        /// </summary>
        bool ReadAllEventDataFromLibrary(int offset = 0);

        bool ReadAllEventDataFromLibraryForEnergy(int offset = 0);

        void ReadAllIdentificationInformations();

        void ReadAllIdentificationInformationsForEnergy();

        void ReadAllIdentificationInformationsForMccb();

        void ReadAppFeatureAvailablilityForEnergy();

        void ReadBreakerStatus();

        void ReadCustomAlarmDataForMccbRules();

        void ReadCustomAlarmDataForRules();

        CustomAlarmInfo ReadCustomAlarmForIndex(int index);

        void ReadCustomAlarms();

        void ReadCustomFieldsForMccb();

        void ReadDIPandSwellAlarmsForEnergy();

        void ReadDataForTestingPage();

        void ReadDeviceSettingsForSwitchingProfilesCommands();

        void ReadDeviceSettingsValuesForEnergy();

        void ReadDeviceSettingsValuesForMCCB();

        void ReadDeviceSettingsValuesForMccbSmart();

        void ReadDeviceSettingsValuesForProfileBForEnergy();

        void ReadDeviceType();

        void ReadDisplayPassword();

        void ReadDualSettingsBankSelectionForEnergy();

        /// <summary>
        /// The parameter is named eventTabName here. The optional offset defaults to 0.
        /// </summary>
        void ReadEvent(string eventTabName, int offset = 0);

        void ReadGroupAlarmsForEnergy();

        void ReadHardwareAlarmsForEnergy();

        void ReadIrMax();

        void ReadLedStatus();

        bool ReadLogImpact();

        void ReadOACsignalSource();

        void ReadOacConfigurations();

        void ReadOacCounters();

        void ReadProductCodeId();

        void ReadProductRange();

        void ReadProductVersionAllDevices();

        void ReadSerialNumber();

        void ReadSettingsHistoryForMccb();

        void ReadSpringChargePortState();

        void ReadStartMode();

        void ReadTimestamp();

        void ReadTripHistoryForMccb();

        void ReadTripsCounters();

        void ReadValueForCreatingProfileBForEnergy();

        void RefreshMaintenanceDateForAcbBasic();

        void ReleaseAllPorts();

        void ResetMaintenanceDateForAcbEnergy();

        void ResetMaintenanceStatus();

        void ResetMinMaxCounters(List<string> counterAlias);

        /// <summary>
        /// The flag names are shorter than on IDeviceHandler (energy rather than energySelected),
        /// but the order is the same. Forwarding by position therefore keeps each flag in place.
        /// </summary>
        void ResetOfCounters(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm);

        void ResetOfCountersForACBBasic(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm);

        void ResetOfCountersForACBEnergy(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm);

        void ResetOfCountersForMCCB(bool energy, bool OAC, bool AXAL, bool trip, bool customAlarm, bool preTripAlarm);

        void ResetOfCountersForMCCBElectronics(bool trip);

        void ResetPrealarmMaintenanceData(long yearSeconds, int operationCycles);

        void ResetStopReadingEvents();

        void ResetTrippingTime();

        /// <summary>
        /// There is no default for isOldProductVersion, so every caller passes it explicitly.
        /// </summary>
        void ResetValuesForTesting(bool isOldProductVersion);

        /// <summary>
        /// This takes and returns nothing, and has no same-named IDeviceHandler member.
        /// </summary>
        void RunEcho();

        void SaveAllCustomAlarms(List<CustomAlarmInfo> customAlarmInfos);

        void SaveMaintenanceSessionData(long dateSeconds, string maintenanceType);

        /// <summary>
        /// An int index and a plain-string password go in, and the bool reports success.
        /// </summary>
        bool SavePasswordForTcp(int index, string passwordValue);

        /// <summary>
        /// This accepts any IEnumerable of string-keyed object pairs, while
        /// SetDataForProtectionSettings requires a List.
        /// </summary>
        void SendDataToBreaker(IEnumerable<KeyValuePair<string, object>> settings);

        void SendTripCommand();

        void SetAutotestProtection(string value);

        void SetAxPortState();

        void SetConfigId(string id);

        void SetCustomField1(string value);

        void SetDataForConfigurationSettingsDigitalInput(DigitalInputEnum assignment);

        void SetDataForProtectionSettings(List<KeyValuePair<string, object>> settings);

        void SetDeviceName(string value);

        void SetDualSettingsBankSelectionForEnergy(int value);

        void SetDualSettingsEnable(bool isEnabled);

        void SetLastCommissiong(string value);

        void SetLogicalSelectivityGround(string value);

        void SetLogicalSelectivityShort(string value);

        void SetLspGroundInputPortState();

        void SetLspShortInputPortState();

        void SetThermalImage();

        void StopReadingEvents();

        /// <summary>
        /// The signature matches IDeviceHandler.TestCommissioningAsync, and the TestItem arrives
        /// through the Task.
        /// </summary>
        Task<TestItem> TestCommissioningAsync(string valueAlias, string delayAlias, double setValue, TestTargetEnum target, string deviceType, List<double> productVersion);
    }
}
