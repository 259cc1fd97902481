/*
 * Drives ProductService against a simulated trip unit and checks both sides of each exchange. A
 * test seeds device registers through Given, Set or SetText and runs one or more read, write or
 * command methods. It then asserts on the shared Product fields, on the values the device stored
 * (Get, GetText, Writes), or on the command pairs it Received. The service, the device and Product
 * come from DeviceTestBase. UseAcbEnergy switches a test to an ACB where a feature exists only
 * there. Dispose clears the static commissioning flag so that the trip-curve test's setting does
 * not carry into later tests.
 */
using System.Reflection;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests
{
    /// <summary>
    /// Runs ProductService's jobs as the program wires it (App registers DeviceManager,
    /// BusinessService and ProductService as singletons) against the simulated MCCB trip unit
    /// behind the FTDI stand-in, which loads the shipped dictionary and MCCB refinement. Results
    /// land in the shared ProductDto, which each test starts afresh.
    /// </summary>
    public sealed class ProductServiceTests : DeviceTestBase
    {
        public override void Dispose()
        {
            // ConstantsProperties is static and outlives this instance, so a true value left by
            // the trip-curve test would still be set in every test that runs after it.
            ConstantsProperties.IsCommissioningSelected = false;
            base.Dispose();
        }

        [Fact]
        public void HomePage_ReadsRatingCustomFieldsAndTripCounters()
        {
            // Given fills several named registers at once. Trip unit type 7 must come back as
            // "MCCB LSI", and 4 poles as FourPoles.
            Given(("Trip unit type", 7), ("Number of poles", 4), ("Nominal rating - In", 250), ("LTD Trip Counter", 3), ("Gnd Trip Counter", 9));
            _device.SetText("Custom Field 1", "Feeder 2");

            // A single home-page read fills the rating, the custom text field and both trip
            // counters.
            _service.ReadAllDataForHomePageForMccb();

            Assert.Equal("MCCB LSI", Product.DeviceType);
            Assert.Equal(DevicePolesNoEnum.FourPoles, Product.Poles);
            Assert.Equal("250", Product.Rating);
            Assert.Equal("Feeder 2", Product.CustomField1);
            Assert.Equal((3, 9), (Product.LtdTripCounter, Product.GndTripCounter));
        }

        [Fact]
        public void ReadProtectionSettings_FillsTheMccbSettingsFromTheDevice()
        {
            // The instantaneous registers are left unset, so the read must report that protection
            // and Ii as "OFF".
            Given(("Trip unit type", 8), ("Number of poles", 4), ("Nominal rating In", 250), ("Ir", 200), ("Knob position: Ir1", 2),
                ("Knob position: Ir2", 1), ("Tr", 125), ("Short Protection", 1), ("Isd Factor", 60), ("Tsd", 200),
                ("Ground Protection", 1), ("Ig Factor", 50), ("Tg", 300), ("Neutral Protection", 1), ("Neutral coefficient", 50));

            _service.ReadDeviceSettingsValuesForMCCB();

            // The device stores several values in scaled units. Tr 125 reads as "12.5" and Isd
            // Factor 60 as "6.0" (tenths), while Tsd 200 and Tg 300 become 0.2 s and 0.3 s.
            Assert.Equal(("250", "200"), (Product.Rating, Product.Ir_A));
            Assert.Equal(("150.00", "0.92"), (Product.Ir1, Product.Ir2));
            Assert.Equal(("12.5", "ON", "6.0"), (Product.Tr, Product.ShortProtectionActive, Product.Isd));
            Assert.Equal(0.2, Product.TsdInSeconds);
            Assert.Equal(("OFF", "OFF"), (Product.InstantaneousProtectionActive, Product.Ii));
            Assert.Equal(("ON", 0.3), (Product.GroundProtectionActive, Product.TgInSeconds));
            Assert.Equal("ON", Product.NeutralProtectionActive);
        }

        [Fact]
        public void WriteProtectionSettings_ReachTheDeviceAndAnOutOfRangeValueIsRefused()
        {
            // Values go in display units and are stored scaled: Tr 8.5 lands as 85, while Ir 160
            // is stored unchanged.
            _service.SetDataForProtectionSettings([new("Ir", 160), new("Tr", 8.5)]);

            Assert.Equal((160, 85), (_device.Get("Ir"), _device.Get("Tr")));

            // Both writes are refused: 7000 is outside the range of Tr, and the second name
            // matches no setting. Neither write may throw.
            _service.SendDataToBreaker([new("Tr", 7000)]);
            _service.SendDataToBreaker([new("No such setting", 1)]);

            // Tr still holds the 85 from the first write, which shows that the refused value never
            // reached the device.
            Assert.Equal(85, _device.Get("Tr"));
        }

        [Fact]
        public void Alarms_ReadThePreTripAlarmSettings()
        {
            // The threshold is stored in hundredths and the time delay in tenths, so 90 reads as
            // "0.90" and 15 as "1.5". Enable 1 reads as "True".
            Given(("Trip unit type", 8), ("Pre Trip Alarm Enable", 1), ("Pre Trip Alarm Pickup Threshold", 90), ("Pre Trip Alarm Pickup Timedelay", 15));

            // The device type is read into the shared product before the alarm read runs.
            _service.ReadDeviceType();
            _service.ReadAlarmsValueForMccb();

            Assert.Equal(("True", "0.90", "1.5"), (Product.PreTripAlarmEnable, Product.PreTripAlarmPickupThreshold, Product.PreTripAlarmPickupTimedelay));
        }

        [Fact]
        public void ConfigurationPages_ReadMeasurementAndOptionalAlarmSettings()
        {
            // Raw codes are turned into text: assignment 3 reads as "Auto test failure" and mode 1
            // as "Latching". The demand duration keeps its value, 15.
            Given(("OnDemand duration", 15), ("Optional Alarm Mode", 1), ("Optional Alarm Assignment", 3));

            _service.ReadAllDataForSettingsConfigurationMeasurementForMCCB();
            _service.ReadAllDataForSettingsConfigurationOACModuleForMCCB();

            Assert.Equal(15m, Product.DemandIntervalDuration);
            Assert.Equal(("Auto test failure", "Latching"), (Product.OptionalAlarmAssignment, Product.OptionalAlarmMode));
        }

        [Fact]
        public void Counters_ReadTheTripCountersAndResetOnlyTheSelectedOnes()
        {
            Given(("Trip unit type", 8), ("Operating time", 3600), ("STD Trip Counter", 4), ("Test Trip Counter", 12));

            _service.ReadAllCountersPageForMccb();
            // Only the AXAL and trip flags are set. The two command pairs asserted below must be
            // sent, and the three asserted absent must not be.
            _service.ResetOfCountersForMCCB(energy: false, OAC: false, AXAL: true, trip: true, customAlarm: false, preTripAlarm: false);

            // The operating time comes back as the unscaled string "3600". The STD and test trip
            // counters come back as integers.
            Assert.Equal(("3600", 4, 12), (Product.OperationgTime, Product.StdTripCounter, Product.TestTripCounter));
            Assert.True(_device.Received(0x5B, 0x01) && _device.Received(0x5C, 0x01));
            Assert.False(_device.Received(0x4F, 0x01) || _device.Received(0x5A, 0x03) || _device.Received(0x5A, 0x04));
        }

        [Fact]
        public void Maintenance_ReadsTheMaintenancePageAndWritesASessionAndPrealarmThresholds()
        {
            // Type 2 reads as kCorrective. The operating-time threshold of 31536000 is read back
            // unchanged as a decimal.
            Given(("Trip unit type", 8), ("Maintenance Type", 2), ("Maintenance indicator enable", 1),
                ("Maintenance operating time threshold", 31536000), ("Maintenance trip enable", 1));

            _service.ReadAllDataForMaintenancePage();
            // Saving the session writes the timestamp to "Maintenance Date and time" and
            // overwrites the type register; afterwards the test expects 1 there.
            _service.SaveMaintenanceSessionData(1700000000, "Preventive maintenance");
            // The two new thresholds are written as given, and the reset also sends the command
            // pair checked below.
            _service.ResetPrealarmMaintenanceData(63072000, 500);

            Assert.Equal(EMaintenanceType.kCorrective, Product.MaintenanceType);
            Assert.True(Product.MaintenanceIndicatorEnable && Product.MaintenanceTripEnable);
            Assert.Equal(31536000m, Product.MaintenanceOperatingTimeThreshold);
            Assert.Equal((1700000000, 1), (_device.Get("Maintenance Date and time"), _device.Get("Maintenance Type")));
            Assert.Equal((63072000, 500), (_device.Get("Maintenance operating time threshold"), _device.Get("Maintenance operation cycle threshold")));
            Assert.True(_device.Received(0x4C, 0x01));
        }

        [Fact]
        public async Task TripCurveTest_LimitsComeFromTheSettingsAndTheTrippingTimeIsJudgedAgainstThem()
        {
            // The overdrive registers exist on ACBs only. Ir = In = 100 A, Tr = 10 s, short-time,
            // instantaneous and ground protection off, as the settings pages leave them.
            UseAcbEnergy();
            // The flag stays set after this test, which is why Dispose clears it.
            ConstantsProperties.IsCommissioningSelected = true;
            (Product.Rating, Product.Ir_A, Product.Tr) = ("100", "100", "10.0");
            (Product.ShortProtectionActive, Product.InstantaneousProtectionActive, Product.GroundProtectionActive, Product.NeutralProtectionActive) = ("OFF", "OFF", "OFF", "OFF");
            const string current = "RMS overdrive current: Phase 1 (R) v2", delay = "RMS overdrive delay: Phase 1 (R)";

            // The limits are computed from the product values just assigned. With Ir = In = 100 A
            // and Tr = 10 s, the band for Irup is 7980 to 10030.
            _service.InitMinMaxValuesForTesting();
            _device.Set("Tripping time", 9000);
            // A tripping time of 9000 lies inside 7980 to 10030, so Status is true, and
            // TargetDelayInSeconds is 9.
            var inside = await _service.TestCommissioningAsync(current, delay, 600, TestTargetEnum.Irup, Product.DeviceType, [2, 0, 0]);
            _device.Set("Tripping time", 5000);
            // A tripping time of 5000 is below the minimum of 7980, so the second run fails.
            var early = await _service.TestCommissioningAsync(current, delay, 600, TestTargetEnum.Irup, Product.DeviceType, [2, 0, 0]);

            Assert.Equal((7980, 10030), (inside.MinValue, inside.MaxValue));
            Assert.Equal(10030, _service.GetTestTrippingTimeMaxValue(TestTargetEnum.Irup));
            Assert.True(inside.Status);
            Assert.Equal(9, inside.TargetDelayInSeconds);
            Assert.False(early.Status);
            // Each test point drives the overdrive up to the band's end plus margins, then clears it.
            Assert.Equal([6000, 0, 6000, 0], _device.Writes(current));
            // The delay written, 11130, is the band maximum of 10030 plus 1100. Each of the two
            // runs writes its values and then a 0, which gives four entries per register.
            Assert.Equal([11130, 0, 11130, 0], _device.Writes(delay));
            Assert.True(_device.Received(0x3F, 0x01));
        }

        [Fact]
        public void Commands_OpenCloseTheBreakerAndSwitchTheOptionalAlarmContact()
        {
            // Open and close must each send their own command pair, 0x4A with 0x01 and 0x02.
            _service.OpenCommand();
            _service.CloseCommand();
            _service.CloseContactMCCBSmart();
            // The PTA contact is closed and then opened, so its final state of 0 shows that the
            // open came last. The plain contact, only closed, reads 1.
            _service.CloseContactMCCBSmartPTA();
            _service.OpenContactMCCBSmartPTA();

            Assert.True(_device.Received(0x4A, 0x01) && _device.Received(0x4A, 0x02));
            Assert.Equal((1, 0), (_device.Get("Oap Port State"), _device.Get("Pap Port State")));
        }

        [Fact]
        public void PasswordsAndFactoryReset_ReadTheDisplayPasswordAndSendTheResets()
        {
            _device.SetText("Display Password", "1234");

            _service.ReadDisplayPassword();
            // The display password reset reports success and then sends the command pair checked
            // below.
            Assert.True(_service.FactoryresetDisplayPassword());
            _service.FactoryReset();

            Assert.Equal("1234", Product.DisplayPassword);
            Assert.True(_device.Received(0x3E, 0x03) && _device.Received(0x3E, 0x04));
            // The MCCB refinement has no web server: that reset is refused before it is sent.
            Assert.False(_service.FactoryResetWebserverPassword());
            // The refused web-server reset must not put its command pair on the wire.
            Assert.False(_device.Received(0x3E, 0x01));
        }

        [Fact]
        public void InhibitChecks_ReadInhibitStateAuthorisationAndInhibitableFunctions()
        {
            UseAcbEnergy();
            // Inhibit Status 1 makes IsInhibitEnable true while IsInhibitStatus stays false.
            // Digital Input 2 maps to DigitalInputEnum.Inhibit, which authorises inhibit.
            Given(("Inhibit Status", 1), ("Digital Input", 2), ("UV Inhibitable", 1));

            Assert.True(_service.IsInhibitEnable());
            Assert.False(_service.IsInhibitStatus());
            Assert.True(_service.IsInhibitAuthorized());
            Assert.True(_service.IsUVInhibitable());
            // The Rp register is unset, so Rp is not inhibitable and reads "Disable", while UV
            // reads "Enable".
            Assert.False(_service.IsRpInhibitable());

            Assert.Equal(DigitalInputEnum.Inhibit, Product.DigitalInput);
            Assert.Equal(("Enable", "Disable"), (Product.UVInhibitable, Product.RpInhibitable));
            // After Digital Input changes to 1, authorisation turns false. This shows the check
            // re-reads the device instead of using the earlier value.
            Given(("Digital Input", 1));
            Assert.False(_service.IsInhibitAuthorized());
        }

        [Fact]
        public void OutputContacts_SwitchTheIndexedContactOfAnAcb()
        {
            UseAcbEnergy();

            // The contact index selects the register instance: contact 3 closed reads 1, contact 1
            // opened reads 0.
            _service.CloseContact(3);
            _service.OpenContact(1);

            Assert.Equal((1, 0), (_device.Get("Output contact state", 3), _device.Get("Output contact state", 1)));
        }

        [Fact]
        public void TcpPassword_IsWrittenWithItsIndex()
        {
            UseAcbEnergy();

            // The password text and its index go to two separate registers, and the call returns
            // true.
            Assert.True(_service.SavePasswordForTcp(2, "Secret42"));

            Assert.Equal("Secret42", _device.GetText("Password Value"));
            Assert.Equal(2, _device.Get("Password Index"));
        }

        [Fact]
        public void CustomAlarms_SavedSettingsAreReadBackUnderTheirIndex()
        {
            UseAcbEnergy();
            _service.ReadDeviceType();

            _service.SaveAllCustomAlarms([new CustomAlarmInfo { Index = "3", CustomAlarmEnable = "True", CustomAlarmIdentifier = "95",
                PickupThreshold = "420", PickupDelayThreshold = "5", DropoutThreshold = "400", DropoutDelayThreshold = "2" }]);
            // Index 4 was never saved, so it reads back with the enable flag "False" and
            // identifier "0".
            var saved = _service.ReadCustomAlarmForIndex(3);
            var other = _service.ReadCustomAlarmForIndex(4);

            // The enable flag, the identifier, both delays and the index come back as they were
            // saved.
            Assert.Equal(("True", "95", "5", "2", "3"), (saved.CustomAlarmEnable, saved.CustomAlarmIdentifier, saved.PickupDelayThreshold, saved.DropoutDelayThreshold, saved.Index));
            // Thresholds are saved in device units (the settings page scales them) and read back
            // scaled by the measure's resolution: 0.1 for identifier 95.
            Assert.Equal(("42", "40"), (saved.PickupThreshold, saved.DropoutThreshold));
            Assert.Equal(("False", "0"), (other.CustomAlarmEnable, other.CustomAlarmIdentifier));
        }
    }
}
