/*
 * Declares the device operations offered to callers: reads, writes, commands, resets, erasures,
 * and port and contact switching. Most of these return nothing, so a void read hands no data back
 * through the call. A few queries return a bool, a double, a CustomAlarmInfo or an awaitable
 * TestItem. Most members match an IProductService member with the same name and parameters. Where
 * a name or type differs, the implementation has to map it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;

namespace Braroren.Selneren.Bll.Interfaces
{
    /// <summary>
    /// What the UI calls on the device: each call reaches the product service one at a time.
    /// </summary>
    public interface IDeviceHandler
    {
        /// <summary>
        /// This is a read-only int, and IProductService has no member of that name.
        /// </summary>
        int AdditionalTestTime { get; }

        /// <summary>
        /// This returns a plain bool, while IProductService.IsConnected returns bool?. An
        /// implementation that forwards the call therefore has to turn a null into true or false.
        /// </summary>
        bool IsConnected();

        void ReevaluateIsDeviceConnected();

        void Disconnect();

        void StopReadingEvents();

        void ResetStopReadingEvents();

        /// <summary>
        /// offset defaults to 0, so callers may omit it. The bool result is the only outcome handed
        /// back. The Energy variant below has the same shape.
        /// </summary>
        bool ReadAllEventDataFromLibrary(int offset = 0);

        bool ReadAllEventDataFromLibraryForEnergy(int offset = 0);

        /// <summary>
        /// The parameter is called eventName here and eventTabName on IProductService. Both
        /// declarations share the optional offset that defaults to 0.
        /// </summary>
        void ReadEvent(string eventName, int offset = 0);

        void LoadingEventsStopRequested();

        void ReadAllDataForHomePage();

        void ReadAllDataForHomePageForMccb();

        void ReadDeviceSettingsValuesForMccbSmart();

        void ReadAllDataForHomePageForEnergy();

        void ReadDeviceType();

        void ReadDataForTestingPage();

        void ReadAllDeviceSettingsValues();

        void ReadIrMax();

        void ReadStartMode();

        void ReadDeviceSettingsValuesForEnergy();

        void ReadDeviceSettingsForSwitchingProfilesCommands();

        void ReadAdvancedSettingsValuesForEnergy();

        void ReadValueForCreatingProfileBForEnergy();

        void ReadDeviceSettingsValuesForMCCB();

        void ReadDualSettingsBankSelectionForEnergy();

        void ReadAlarmsValueForEnergy();

        void SetDualSettingsBankSelectionForEnergy(int value);

        void ReadDIPandSwellAlarmsForEnergy();

        void ReadHardwareAlarmsForEnergy();

        void ReadGroupAlarmsForEnergy();

        void ReadActiveAlarmsForEnergy();

        void ReadAppFeatureAvailablilityForEnergy();

        void SetDualSettingsEnable(bool isEnabled);

        /// <summary>
        /// This takes a List of string-keyed object values, while SendDataToBreaker accepts any
        /// IEnumerable of the same pairs. Because the values are typed object, the compiler does
        /// not check the type expected for each key.
        /// </summary>
        void SetDataForProtectionSettings(List<KeyValuePair<string, object>> settings);

        void ReadDeviceSettingsValuesForProfileBForEnergy();

        void ReadOACsignalSource();

        void ReadOacConfigurations();

        void ReadLedStatus();

        void ReadBreakerStatus();

        void ReadAllDataForMaintenancePage();

        void ReadTripsCounters();

        /// <summary>
        /// isOldProductVersion defaults to false here but has no default on IProductService. An
        /// implementation that forwards the call therefore always passes an explicit value.
        /// </summary>
        void ResetValuesForTesting(bool isOldProductVersion = false);

        void EnableLogImpact(bool status);

        void SetThermalImage();

        void ResetTrippingTime();

        void OpenCommand();

        void CloseCommand();

        /// <summary>
        /// Callers await the TestItem result. productVersion is passed as a list of doubles rather
        /// than as a single number.
        /// </summary>
        Task<TestItem> TestCommissioningAsync(string valueAlias, string delayAlias, double setValue, TestTargetEnum target, string deviceType, List<double> productVersion);

        /// <summary>
        /// This and GetMaxTrippingTimeForTarget both map a TestTargetEnum to a double. They are
        /// separate members on both interfaces, so callers must pick the one they need.
        /// </summary>
        double GetTestTrippingTimeMaxValue(TestTargetEnum target);

        void InitMinMaxValuesForTesting();

        void InitMinMaxValuesAgainForLongTimeProtection(double multiplier);

        void ReadAllIdentificationInformations();

        void ReadAllIdentificationInformationsForEnergy();

        void ReadAllIdentificationInformationsForMccb();

        void ReadProductVersionAllDevices();

        void ReadCustomFieldsForMccb();

        void ReadSerialNumber();

        void ReadProductCodeId();

        bool ReadLogImpact();

        void SendTripCommand();

        void SetConfigId(string id);

        void SetLogicalSelectivityShort(string value);

        void SetLogicalSelectivityGround(string value);

        void SetLastCommissiong(string value);

        void SetCustomField1(string value);

        void SetDeviceName(string value);

        void ReadAllDataForSettingsAlarms();

        void SetAutotestProtection(string value);

        /// <summary>
        /// Times are passed as long seconds and cycle counts as int. SaveMaintenanceSessionData
        /// also takes its date as long seconds.
        /// </summary>
        void ResetPrealarmMaintenanceData(long yearSeconds, int operationCycles);

        void SaveMaintenanceSessionData(long dateSeconds, string maintenanceType);

        void ReadTimestamp();

        void ReadAllDataForSettingsConfiguration();

        void ReadAllDataForSettingsConfigurationNetwork();

        void ReadAllDataForSettingsConfigurationBluetooth();

        void ReadAllDataForSettingsConfigurationRemoteAccess();

        void ResetMaintenanceStatus();

        void ReadSpringChargePortState();

        /// <summary>
        /// Seven positional bools select the event categories. Swapped arguments still compile but
        /// target other histories. The Energy variant inserts customAlarm before productTests, and
        /// the MCCB smart variant takes only trips and alarms.
        /// </summary>
        void EraseEventsHistory(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool productTests);

        void EraseEventsHistoryForEnergy(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings, bool customAlarm, bool productTests);

        void EraseEventsHistoryForMCCBSmart(bool trips, bool alarms);

        /// <summary>
        /// This is the five-flag variant. The MCCB, ACB energy and ACB basic variants add
        /// preTripAlarmSelected last, and the MCCB electronics variant takes only tripSelected.
        /// </summary>
        void ResetOfCounters(bool energySelected, bool OACSelected, bool AXALSelected, bool tripSelected, bool customAlarmSelected);

        void ResetOfCountersForMCCB(bool energySelected, bool OACSelected, bool AXALSelected, bool tripSelected, bool customAlarmSelected, bool preTripAlarmSelected);

        void ResetOfCountersForACBEnergy(bool energySelected, bool OACSelected, bool AXALSelected, bool tripSelected, bool customAlarmSelected, bool preTripAlarmSelected);

        void ResetOfCountersForACBBasic(bool energySelected, bool OACSelected, bool AXALSelected, bool tripSelected, bool customAlarmSelected, bool preTripAlarmSelected);

        void ResetOfCountersForMCCBElectronics(bool tripSelected);

        void FactoryReset();

        void EditTimestampUser(double value);

        void RefreshMaintenanceDateForAcbBasic();

        void ResetMaintenanceDateForAcbEnergy();

        void SetDataForConfigurationSettingsDigitalInput(DigitalInputEnum assignment);

        void ReadAllDataForSettingsConfigurationDigitalInput();

        /// <summary>
        /// Counters are named by string alias, so a misspelled alias is not caught at compile time.
        /// </summary>
        void ResetMinMaxCounters(List<string> counterAlias);

        void ReadAllDataForSettingsConfigurationModbus();

        void ReadAllDataForSettingsConfigurationOACModuleForMCCB();

        void ReadAllDataForSettingsConfigurationMeasurementForMCCB();

        void SetAxPortState();

        void ReleaseAllPorts();

        /// <summary>
        /// These three return a bool, unlike FactoryReset, which is void. Callers must spell the
        /// lowercase r in FactoryresetDisplayPassword as declared.
        /// </summary>
        bool FactoryResetWebserverPassword();

        bool FactoryresetDisplayPassword();

        bool FactoryResetPanelDisplayPassword();

        void ReadDisplayPassword();

        void OpenContact(int index);

        void CloseContact(int index);

        void OpenContactMCCBSmartPTA();

        void CloseContactMCCBSmartPTA();

        void OpenContactMCCBSmart();

        void CloseContactMCCBSmart();

        /// <summary>
        /// openClosed is an int rather than a bool, and the values it accepts are not declared
        /// here.
        /// </summary>
        void ChangeLspShortOutputPortState(int openClosed);

        void ChangeLspGroundOutputPortState(int openClosed);

        void SetLspShortInputPortState();

        void SetLspGroundInputPortState();

        /// <summary>
        /// StopCronJobsForTesting and StartCronJobsForTesting have no IProductService member of the
        /// same name.
        /// </summary>
        void StopCronJobsForTesting();

        void StartCronJobsForTesting();

        double GetMaxTrippingTimeForTarget(TestTargetEnum target);

        void ReadCustomAlarmDataForRules();

        void ReadCustomAlarmDataForMccbRules();

        void ReadCustomAlarms();

        /// <summary>
        /// This returns one CustomAlarmInfo for an index, while ReadCustomAlarms returns nothing.
        /// SaveAllCustomAlarms writes a whole list back.
        /// </summary>
        CustomAlarmInfo ReadCustomAlarmForIndex(int index);

        void SaveAllCustomAlarms(List<CustomAlarmInfo> customAlarmInfos);

        void SendDataToBreaker(IEnumerable<KeyValuePair<string, object>> data);

        /// <summary>
        /// The bool result reports whether the save succeeded. The password is passed as a plain
        /// string.
        /// </summary>
        bool SavePasswordForTcp(int index, string password);

        /// <summary>
        /// The matching IProductService members are named IsReadReadyToProtect and
        /// IsMCCBReadReadyToProtect.
        /// </summary>
        bool IsReadyToProtect();

        bool IsMCCBReadyToProtect();

        void ReadProductRange();

        void ReadActiveAlarmsForMccb();

        void ReadAllCountersPageForMccb();

        void ReadAlarmsHistoryForMccb();

        void ReadSettingsHistoryForMccb();

        void ReadTripHistoryForMccb();

        void ReadAllCountersPageForAcb();

        void ReadOacCounters();

        void ReadAlarmsValueForMccb();

        bool IsInhibitEnable();

        bool IsInhibitStatus();

        bool IsInhibitAuthorized();

        bool IsUVInhibitable();

        bool IsOVInhibitable();

        bool IsUFInhibitable();

        bool IsOFInhibitable();

        bool IsINBAInhibitable();

        bool IsUNBAInhibitable();

        bool IsRpInhibitable();
    }
}
