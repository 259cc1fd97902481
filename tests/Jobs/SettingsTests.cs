using System.Collections.ObjectModel;
using System.Reflection;
using System.Text;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.ViewModels;
using ExcelDataReader;
using Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// Settings jobs: the ProductService and helper calls their view models make (through
    /// DeviceHandler), in the same order and with the same arguments, against the simulated ACB
    /// Sentinel Energy trip unit (the FTDI cable's refinement replaced by the Energy one, as in
    /// ProductServiceTests). The view models start DispatcherTimers and read WPF resources, so
    /// they cannot run here.
    /// </summary>
    public sealed class SettingsTests : DeviceTestBase
    {
        public SettingsTests()
        {
            UseAcbEnergy();
        }

        private static AlarmSettingEnergy Row(AlarmSettingEnum setting, string onOff, params (AlarmSettingValueEnum Value, string Actual)[] values) => new()
        {
            Setting = setting, OnOffValue = onOff,
            AlarmSettingsValueList = new ObservableCollection<AlarmSettingValue>(values.Select(v => new AlarmSettingValue { AlarmSettingValueEnum = v.Value, ActualValue = v.Actual }))
        };

        /// <summary>
        /// SettingsAlarmsEnergyViewModel.SaveDeviceSettings after the user switched pre-trip alarm 2
        /// on, set its threshold and ticked the "Test trip" group alarm: the enable batch, the
        /// value batch, then SetGroupAlarms' word (the read-back word with that bit set); then
        /// Initialize rereads and ValidateSaveSettings asks the validator, under the types the page
        /// gives its rows, for each edited setting's read-back value. A delay beyond the
        /// register's range is refused, so its read-back differs and the save is reported failed.
        /// </summary>
        [Fact]
        public void AlarmsEnergy_SavedAlarmsAreReadBackAndAValueTheDeviceRefusedIsReported()
        {
            Given(("General alarm source availablility bit field", 0b111), ("General high alarm settings", 0b010), ("Pre Trip Alarm 2 Pickup Timedelay", 200));
            _service.ReadGroupAlarmsForEnergy();
            var testTrip = new GroupAlarmSetting(Product.GroupAlarms.Single(a => a.Alarm == GroupAlarmSettingEnum.Testtrip)) { IsSelected = true };

            _service.SetDataForProtectionSettings([new("Pre Trip Alarm 2 Enable", 1)]);
            _service.SetDataForProtectionSettings([new("Pre Trip Alarm 2 Pickup Threshold", "85"), new("Pre Trip Alarm 2 Pickup Timedelay", "9000")]);
            var word = new StringBuilder(Product.GeneralHighAlarmSetting) { [2] = testTrip.IsSelected ? '1' : '0' };
            _service.SetDataForProtectionSettings([new("General high alarm settings", Utils.FromBinaryToBigInt(new string(word.ToString().Reverse().ToArray())).ToString())]);
            _service.ReadAlarmsValueForEnergy();
            _service.ReadGroupAlarmsForEnergy();

            Assert.Equal(0b110, _device.Get("General high alarm settings"));
            var validator = new SaveAlarmSettingsValidatorHelper
            {
                AlarmSettingList = [Row(AlarmSettingEnum.PreTrip2AlarmSettings, Product.PreTripAlarm2Enable,
                    (AlarmSettingValueEnum.PreTrip2PickupIrThreshold, Product.PreTripAlarm2PickupThreshold), (AlarmSettingValueEnum.PreTrip2PickupTrThreshold, Product.PreTripAlarm2PickupTimedelay))],
                GroupAlarmSettingList = Product.GroupAlarms.Where(a => a.IsAvailable).Select(a => new GroupAlarmSetting(a)).ToList()
            };
            string ReadBack(string type, object setting) => validator.ValidateSetting(new EditedSetting { SettingTypeEnum = type, SettingEnum = setting.ToString() });

            Assert.Equal("ON", ReadBack(nameof(AlarmSettingTypeEnum.Alert), AlarmSettingEnum.PreTrip2AlarmSettings));
            Assert.Equal(85m, decimal.Parse(ReadBack(nameof(AlarmSettingTypeEnum.Alert), AlarmSettingValueEnum.PreTrip2PickupIrThreshold)));
            Assert.Equal("ON", ReadBack(nameof(AlarmSettingTypeEnum.GeneralHighAlarmSettings), testTrip.Alarm));
            Assert.Equal("OFF", ReadBack(nameof(AlarmSettingTypeEnum.GeneralHighAlarmSettings), GroupAlarmSettingEnum.Autotestalarm));
            Assert.Equal(20m, decimal.Parse(ReadBack(nameof(AlarmSettingTypeEnum.Alert), AlarmSettingValueEnum.PreTrip2PickupTrThreshold)));
        }

        /// <summary>
        /// SettingsProtectionEnergyViewModel.SaveDeviceSettings after the user created profile B,
        /// chose the I4t curve, switched short-time i²t on and set neutral to 150 %: dual settings
        /// on, the profile A batch (the curve as the page's code, 5 for I4t, neutral as a
        /// fraction), the profile B batch; the device's LtdCurve enum reads both curves back by
        /// name. The page's closing reread (Init) sets WPF collection views, so it is made here
        /// through ProductService. The digital input the delete-profile-B check compares is read
        /// as DualSettings. A profile B ZSI row set by an imported file is not sent (the device has
        /// no profile B ZSI key), so profile A's ZSI is left alone.
        /// </summary>
        [Fact]
        public void ProtectionEnergy_SavedProfilesAndCurveCodesAreReadBack()
        {
            Given(("Digital Input", 3), ("Dual Settings Bank Selection", 1));
            _service.ReadAllDataForHomePage();
            var page = Unbuilt<SettingsProtectionEnergyViewModel>();
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(SettingsProtectionEnergyViewModel).GetField("_deviceHandler", Private).SetValue(page, HandlerProxy());
            typeof(SettingsProtectionEnergyViewModel).GetField("connectedDevice", Private).SetValue(page, Product);
            typeof(SettingsProtectionEnergyViewModel).GetProperty("CurrentDualSettingsEnable", Private).SetValue(page, true);
            DeviceSettingEnergy Edit(ProfileTypeEnum profile, DeviceSettingEnum setting, string value) =>
                new() { ProfileType = profile, SettingType = DeviceSettingTypeEnum.LongDelay, Setting = setting, ActualValue = value };
            page.DeviceSettingEnergyList = [];
            page.DeviceSettingEnergyProfileBList = (ObservableCollection<DeviceSettingEnergy>)typeof(SettingsProtectionEnergyViewModel).GetMethod("InitDefaultValuesProfileB", Private).Invoke(page, null);
            var zsiB = page.DeviceSettingEnergyProfileBList.Single(s => s.Setting == DeviceSettingEnum.ZSI_Std);
            zsiB.ActualValue = "ON";
            page.SettingsChanged = [Edit(ProfileTypeEnum.Profile_A, DeviceSettingEnum.Ir_Factor, "0.8"), Edit(ProfileTypeEnum.Profile_A, DeviceSettingEnum.LCurve_Type, "I4t"),
                Edit(ProfileTypeEnum.Profile_A, DeviceSettingEnum.Tsd, "i²t ON"), Edit(ProfileTypeEnum.Profile_A, DeviceSettingEnum.In_Factor, "150"),
                Edit(ProfileTypeEnum.Profile_B, DeviceSettingEnum.Tr, "5"), Edit(ProfileTypeEnum.Profile_B, DeviceSettingEnum.LCurve_Type, "I2t"), zsiB];

            var init = Assert.Throws<TargetInvocationException>(() => typeof(SettingsProtectionEnergyViewModel).GetMethod("SaveDeviceSettings", Private).Invoke(page, null));
            Assert.IsType<FileNotFoundException>(init.InnerException);
            _service.ReadAllDataForHomePage();
            _service.ReadDeviceSettingsValuesForEnergy();
            _service.ReadValueForCreatingProfileBForEnergy();
            _service.ReadDeviceSettingsValuesForProfileBForEnergy();

            Assert.Equal([5], _device.Writes("LTD curve setting"));
            Assert.Empty(_device.Writes("Logical Selectivity Short"));
            Assert.Equal((true, "1", DigitalInputEnum.DualSettings), (Product.DualSettingsEnable, Product.DualSettingsBankSelection, Product.DigitalInput));
            Assert.Equal(("0.80", "I4t", true, "150"), (Product.Ir1, Product.LCurveType, Product.I2tShort, Product.In_proc));
            Assert.Equal(("5.0", "I2t"), (Product.Tr_B, Product.LCurveTypeB));
        }

        /// <summary>
        /// SettingsProtectionMccbSmartViewModel.Init when the MCCB smart unit is lost after the
        /// dashboard read, so no valid ranges are read: the rows are still built, with no length
        /// limit on the range-limited values. (Init's closing view-source step is WPF.)
        /// </summary>
        [Fact]
        public void ProtectionMccbSmart_PageIsBuiltWhenNoValidRangesWereRead()
        {
            File.WriteAllBytes(Utils.RefinmentMCCBFile, _mccbRefinement);
            Given(("Trip unit type", 9));
            _service.ReadAllDataForHomePageForMccb();
            _device.Dispose();
            _service.ReadDeviceSettingsValuesForMccbSmart();

            var rows = (ObservableCollection<DeviceSettingEnergy>)typeof(SettingsProtectionMccbSmartViewModel)
                .GetMethod("InitDefaultValues", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Unbuilt<SettingsProtectionMccbSmartViewModel>(), null);
            Assert.Null(Product.IrMax);
            Assert.Equal(0, rows.Single(s => s.Setting == DeviceSettingEnum.LongProtectionSettings).MaxLenght);
        }

        /// <summary>
        /// The MCCB electronics page with the rows its Init builds (InitDefaultValues); the rest of
        /// Init sets WPF collection views.
        /// </summary>
        private static SettingsProtectionMccbElectronicsViewModel ElectronicsPageWithItsRows()
        {
            var page = Unbuilt<SettingsProtectionMccbElectronicsViewModel>();
            page.DeviceSettingsList = new((List<DeviceSetting>)typeof(SettingsProtectionMccbElectronicsViewModel)
                .GetMethod("InitDefaultValues", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null));
            return page;
        }

        /// <summary>
        /// SettingsProtectionMccbElectronicsViewModel.ReloadData, as the settings page's refresh
        /// calls it after ReadDeviceSettingsValuesForMCCB, on a four-pole MCCB LSI whose rows Init
        /// built: after the Ir dial alone moved, the ampere rows derived from Ir (Isd x Ir, neutral
        /// % x Ir) follow; after Isd and Ii moved together, so does Ii x In.
        /// </summary>
        [Fact]
        public void ProtectionMccbElectronics_ReloadRecomputesTheAmpereRows()
        {
            File.WriteAllBytes(Utils.RefinmentMCCBFile, _mccbRefinement);
            Given(("Trip unit type", 7), ("Number of poles", 4), ("Nominal rating In", 250), ("Ir", 200), ("Short Protection", 1), ("Isd Factor", 100),
                ("Instantaneous Protection", 1), ("Ii Factor", 80), ("Neutral Protection", 1), ("Neutral coefficient", 50));
            _service.ReadDeviceSettingsValuesForMCCB();
            var page = ElectronicsPageWithItsRows();
            (string, string, string) Amperes() => (page.DeviceSettingsList.Single(s => s.Setting == DeviceSettingEnum.Ssd).ActualValue,
                page.DeviceSettingsList.Single(s => s.Setting == DeviceSettingEnum.S185).ActualValue, page.DeviceSettingsList.Single(s => s.Setting == DeviceSettingEnum.Si).ActualValue);
            Assert.Equal(("2000", "100", "2000"), Amperes());

            Given(("Ir", 160));
            _service.ReadDeviceSettingsValuesForMCCB();
            page.ReloadData();
            Assert.Equal(("1600", "80", "2000"), Amperes());

            Given(("Isd Factor", 50), ("Ii Factor", 100));
            _service.ReadDeviceSettingsValuesForMCCB();
            page.ReloadData();
            Assert.Equal(("800", "80", "2500"), Amperes());
        }

        /// <summary>
        /// The same reload on a three-pole MCCB LSIG after the Ig dial moved: LgSetting, the
        /// ground row the page offers for that device, is raised with the other row properties.
        /// </summary>
        [Fact]
        public void ProtectionMccbElectronics_ReloadRaisesTheGroundRowOfAThreePoleLsig()
        {
            File.WriteAllBytes(Utils.RefinmentMCCBFile, _mccbRefinement);
            Given(("Trip unit type", 8), ("Number of poles", 3), ("Nominal rating In", 250), ("Ground Protection", 1), ("Ig Factor", 40));
            _service.ReadDeviceSettingsValuesForMCCB();
            var page = ElectronicsPageWithItsRows();
            var raised = new List<string>();
            page.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

            Given(("Ig Factor", 60));
            _service.ReadDeviceSettingsValuesForMCCB();
            page.ReloadData();
            Assert.Contains(nameof(page.LgSetting), raised);
            Assert.Equal((DeviceSettingEnum.Sg, "150"), (page.LgSetting.Setting, page.LgSetting.ActualValue));
        }

        /// <summary>
        /// SettingsProtectionBasicView's ZSI dropdown sets the row's SelectedOnOffValue; only a
        /// changed choice on a ZSI row calls the page back (ZsiSettingChanged, which opens
        /// ZsiSettingConfirmationViewModel); the page's own refresh (SetSelectedOnOffValue) and
        /// the i²t choice of a delay row do not. Confirming writes the row's value.
        /// </summary>
        [Fact]
        public void ProtectionBasic_ZsiChoiceOpensTheConfirmationWhichWritesTheSelectivity()
        {
            var opened = new List<object>();
            var zsi = new DeviceSetting(opened.Add) { ActualValue = "OFF", Setting = DeviceSettingEnum.ZsiStd, SettingType = DeviceSettingTypeEnum.ShortDelay };
            var tsd = new DeviceSetting(opened.Add) { Setting = DeviceSettingEnum.Tsd, EditableDeviceSettingValue = "200" };
            zsi.SetSelectedOnOffValue("OFF");
            tsd.SelectedOnOffValue = "ON";
            zsi.SelectedOnOffValue = "OFF";
            Assert.Empty(opened);

            zsi.SelectedOnOffValue = "ON";
            Assert.Equal([zsi], opened);
            Assert.Equal(("ON", "200, i²t ON"), (zsi.ActualValue, tsd.ActualValue));
            _service.SetLogicalSelectivityShort(((DeviceSetting)opened[0]).ActualValue);
            Assert.Equal(1, _device.Get("Logical Selectivity Short"));
        }

        /// <summary>
        /// SettingsConfigurationMccbSmartViewModel.Save after the user changed phase sequence,
        /// calculation convention, demand mode and sign convention: the measurement batch under
        /// the keys the page writes, then Init rereads them with
        /// ReadAllDataForSettingsConfigurationMeasurementForMCCB, so the verification sees them.
        /// The energy page's "Phase sequence" is another register, which this reread ignores.
        /// </summary>
        [Fact]
        public void ConfigurationMccbSmart_MeasurementEditsAreReadBackWhereTheyWereWritten()
        {
            _service.SetDataForProtectionSettings([new("PHASE SEQ", "1,3,2"), new("CALC CONVENTION", "Vector"),
                new("OnDemand duration", "30"), new("OnDemand mode", "Sliding window"), new("SIGN CONVENTION", "IEC")]);
            _service.ReadAllDataForSettingsConfigurationMeasurementForMCCB();

            Assert.Equal((PhaseSequenceEnum.L1L3L2, CalculationConventionEnum.Vector, 30m, DemandIntervalModeEnum.SlidingWindow, PowerFactorSignEnum.IEC),
                (Product.PhaseSequence, Product.CalculationConvention, Product.DemandIntervalDuration, Product.DemandIntervalMode, Product.PowerFactorSign));
            _service.SetDataForProtectionSettings([new("Phase sequence", "1,2,3")]);
            _service.ReadAllDataForSettingsConfigurationMeasurementForMCCB();
            Assert.Equal(PhaseSequenceEnum.L1L3L2, Product.PhaseSequence);
        }

        /// <summary>
        /// SettingsConfigurationEnergyViewModel.SaveDeviceSettings after the user changed phase
        /// sequence, demand duration, calculation convention and grid frequency: the measurement
        /// and network batches as their controls' Save builds them (enum values through the
        /// Common converters, DeviceHandler.SendDataToBreaker), then Init rereads them. (The
        /// controls themselves hold WPF brushes and cannot load here.)
        /// </summary>
        [Fact]
        public void ConfigurationEnergy_SectionEditsAreSavedAndReadBack()
        {
            Given(("Grid nominal phase to phase voltage", 400), ("Grid nominal frequency", 50));
            _service.ReadAllDataForSettingsConfiguration();
            _service.SendDataToBreaker([new("Phase sequence", PhaseSequenceConverter.ConvertToString(PhaseSequenceEnum.L1L3L2)),
                new("OnDemand mode", DemandIntervalModeConverter.ConvertToString(Product.DemandIntervalMode)), new("OnDemand duration", 30m),
                new("Calculation convention", CalculationConventionConverter.ConvertToString(CalculationConventionEnum.Vector))]);
            _service.SendDataToBreaker([new("Grid nominal frequency", NetworkNominalFrequencyConverter.ConvertToString(NetworkNominalFrequencyEnum.Frec_60))]);
            _service.ReadAllDataForSettingsConfiguration();
            _service.ReadAllDataForSettingsConfigurationNetwork();

            Assert.Equal((PhaseSequenceEnum.L1L3L2, 30m, CalculationConventionEnum.Vector, NetworkNominalFrequencyEnum.Frec_60, NetworkNominalVoltageEnum.Voltage400),
                (Product.PhaseSequence, Product.DemandIntervalDuration, Product.CalculationConvention, Product.NetworkNominalFrequency, Product.NetworkNominalVoltage));
        }

        /// <summary>
        /// What the settings pages send comes back as they show it: the MCCB smart OAC rows'
        /// source and behaviour names, advanced protection's monitored voltage name, the network
        /// section's Pn (kW x 1000, read back as watts also by the advanced protection read); each
        /// digital input option (the enum's values less None) once, saved and read back as itself;
        /// then, on the MCCB refinement, the MCCB page's neutral percentage.
        /// </summary>
        [Fact]
        public void SavedOptionNamesUnitsAndDigitalInputsAreReadBackAsThePagesShowThem()
        {
            Given(("Grid nominal phase to phase voltage", 400), ("Grid nominal frequency", 50));
            _service.SetDataForProtectionSettings([new("Optional Alarm Assignment", "Over temperature"), new("Optional Alarm Mode", "Latching")]);
            _service.SetDataForProtectionSettings([new("UOV Monitored Voltage setting", "Line to neutral")]);
            _service.SendDataToBreaker([new("Pn setting", 2500 * 1000)]);
            _service.ReadAllDataForSettingsConfigurationOACModuleForMCCB();
            _service.ReadAllDataForSettingsConfigurationNetwork();
            var networkPn = Product.PnSetting;
            Product.PnSetting = null;
            _service.ReadAdvancedSettingsValuesForEnergy();
            Assert.Equal(("Over temperature", "Latching", "Line to neutral", "2500000", "2500000"),
                (Product.OptionalAlarmAssignment, Product.OptionalAlarmMode, Product.UOVMonitoredVoltageSetting, networkPn, Product.PnSetting));

            var options = Enum.GetValues<DigitalInputEnum>().Where(v => v != DigitalInputEnum.None).ToList();
            var readBack = options.Select(option =>
            {
                _service.SetDataForConfigurationSettingsDigitalInput(option);
                _service.ReadAllDataForSettingsConfigurationDigitalInput();
                return Product.DigitalInput;
            }).ToList();
            Assert.Equal([DigitalInputEnum.RemoteReset, DigitalInputEnum.Tariff, DigitalInputEnum.Inhibit, DigitalInputEnum.DualSettings], readBack);
            Assert.Equal(readBack, options);

            _service.Disconnect();
            File.WriteAllBytes(Utils.RefinmentMCCBFile, _mccbRefinement);
            Given(("Trip unit type", 9), ("Number of poles", 4), ("Neutral Protection", 1), ("Neutral coefficient", 50));
            _service.ReadDeviceSettingsValuesForMccbSmart();
            var read = Product.In_proc;
            _service.SetDataForProtectionSettings([new("Neutral coefficient", "100")]);
            _service.ReadDeviceSettingsValuesForMccbSmart();
            Assert.Equal(("50", "100"), (read, Product.In_proc));
        }
    }
}
