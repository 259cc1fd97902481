/*
 * Tests UI helper logic that runs without WPF: splitting a date span, converting between seconds
 * and years or months, reading back an edited alarm setting, progress and time estimates during
 * testing, the limits a custom alarm type takes, and exporting device events to XML. Several tests
 * set shared static state such as ConstantsProperties, TestingCurveChoices,
 * DependencyInjection.ServiceProvider and CurrentCulture. The culture and event tests put back
 * what they change in finally blocks. The nested DeviceHandlerProxy stands in for IDeviceHandler
 * by routing every call, by member name, to a lambda, so each test defines only the device answers
 * it reads.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Linq;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Alarms;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings;
using Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Choices = Braroren.Selneren.Common.ConstantsProperties.TestingCurveChoices;

namespace Braroren.Selneren.Tests.UI
{
    /// <summary>
    /// The UI rules whose code runs without WPF. The validation rules and the IValueConverter
    /// converters derive from PresentationFramework types and cannot load here.
    /// </summary>
    public class UiRuleTests
    {
        /// <summary>
        /// Worked rows: 2024-01-10 to 2024-03-12 is 0 years, 2 months, 2 days, and 2021-06-03 to
        /// 2023-06-20 is 2 years, 0 months, 17 days. The last row has the first date after the
        /// second and expects all three parts to be zero.
        /// </summary>
        [Theory]
        [InlineData("2024-01-10", "2024-03-12", 0, 2, 2)]
        [InlineData("2021-06-03", "2023-06-20", 2, 0, 17)]
        [InlineData("2020-05-15", "2022-05-10", 1, 11, 26)]
        [InlineData("2022-11-20", "2024-02-05", 1, 2, 15)]
        [InlineData("2024-03-05", "2024-01-20", 0, 0, 0)]
        public void DateDifference_SplitsSpanIntoYearsMonthsDays_AndGivesZeroWhenFirstIsLater(string first, string second, int years, int months, int days)
        {
            var difference = new DateDifference(DateTime.Parse(first), DateTime.Parse(second));

            Assert.Equal((years, months, days), (difference.Years, difference.Months, difference.Days));
        }

        [Fact]
        public void TimeThresholdConverter_CountsWholeYearsAndMonthsOnly()
        {
            // 34164000 seconds is 31536000 (365 days) plus 2628000 (one twelfth of that), which
            // reads back as 1 year and 1 month.
            Assert.Equal((1, 1), (TimeThresholdConverter.GetYearsFromSeconds(34164000), TimeThresholdConverter.GetMonthsFromSeconds(34164000)));
            // GetSeconds is the inverse of the two getters for whole values, so 1 year and 1 month
            // gives the same 34164000.
            Assert.Equal(34164000m, TimeThresholdConverter.GetSeconds(1, 1));
            // One second less gives 0 months, which shows the months are truncated and not
            // rounded.
            Assert.Equal((1, 0), (TimeThresholdConverter.GetYearsFromSeconds(34163999), TimeThresholdConverter.GetMonthsFromSeconds(34163999)));
        }

        [Theory]
        [InlineData("Prealarms", "PTA2", "ON")]
        [InlineData("Prealarms", "PreTripAlarm2PickupThreshold", "85")]
        [InlineData("Custom 3", "Custom", "OFF")]
        [InlineData("Custom 3", "CustomAlarmPickupValue", "12")]
        [InlineData("DipAndSwell", "SwellFactor", "1.1")]
        [InlineData("GroupAlarm", "Testtrip", "ON")]
        [InlineData("GroupAlarm", "Autotesttrip", "")]
        [InlineData("Static", "PTA2", "")]
        public void SaveAlarmSettingsValidatorHelper_ReadsBackTheValueOfTheEditedSetting(string type, string setting, string expected)
        {
            // Builds an alarm with a single value entry. The optional text is what custom alarms
            // are matched on, as with "Custom 3" in the rows above.
            static AlarmSettingEnergy Alarm(AlarmSettingEnum setting, string onOff, AlarmSettingValueEnum valueEnum, string value, string text = null) => new()
            {
                Setting = setting, OnOffValue = onOff, CustomAlarmText = text,
                AlarmSettingsValueList = new ObservableCollection<AlarmSettingValue> { new() { AlarmSettingValueEnum = valueEnum, ActualValue = value } }
            };
            // The rows read this fixture by setting type and by either the alarm enum name or the
            // value enum name. PTA2 with OnOffValue "True" gives "ON", and its threshold gives
            // "85". "Custom 3" is found by its text and is "OFF". A group alarm gives "ON" from
            // IsSelectedOcrValue. A group alarm not in the list, or an unknown type such as
            // "Static", gives an empty string.
            var helper = new SaveAlarmSettingsValidatorHelper
            {
                AlarmSettingList = [Alarm(AlarmSettingEnum.PTA1, "False", AlarmSettingValueEnum.PreTripAlarmPickupThreshold, "90"),
                    Alarm(AlarmSettingEnum.PTA2, "True", AlarmSettingValueEnum.PreTripAlarm2PickupThreshold, "85")],
                CustomAlarmSettingList = [Alarm(AlarmSettingEnum.Custom, "True", AlarmSettingValueEnum.CustomAlarmPickupValue, "7", "Custom 1"),
                    Alarm(AlarmSettingEnum.Custom, "False", AlarmSettingValueEnum.CustomAlarmPickupValue, "12", "Custom 3")],
                DipAndSwellSettingList = [Alarm(AlarmSettingEnum.DIP, "True", AlarmSettingValueEnum.DipFactor, "0.9"),
                    Alarm(AlarmSettingEnum.SWELL, "True", AlarmSettingValueEnum.SwellFactor, "1.1")],
                GroupAlarmSettingList = [new(new GroupAlarm { Alarm = GroupAlarmSettingEnum.Testtrip, IsSelectedOcrValue = true }),
                    new(new GroupAlarm { Alarm = GroupAlarmSettingEnum.Groundfaulttrip })]
            };

            Assert.Equal(expected, helper.ValidateSetting(new EditedSetting { SettingTypeEnum = type, SettingEnum = setting }));
        }

        [Theory]
        [InlineData("ON", false, 3, 7, 491, 3000, 4)]
        [InlineData("OFF", false, 1, 3, 1000, 3000, 0)]
        [InlineData("OFF", true, 4, 40, 0, 0, 40)]
        public void ProgressbarHandler_SplitsProgressAndTimeByTestDuration_AndDropsSettingsThatAreOff(
            string isd, bool integrity, int tests, int seconds, double firstShare, double firstTime, int secondsAfterFirst)
        {
            // The name test comes first because get_AdditionalTestTime is a getter with no
            // arguments, so args[0] would not exist. Every other call is answered with the trip
            // time for its TestTargetEnum argument, or 0 when the target is not in the table.
            var tripTimes = new Dictionary<TestTargetEnum, double> { [TestTargetEnum.Ir_LTD] = 2000, [TestTargetEnum.IsdLow] = 500, [TestTargetEnum.Isd_STD] = 600 };
            var device = DeviceHandlerProxy.Create((name, args) => name == "get_AdditionalTestTime" ? (object)400 : tripTimes.GetValueOrDefault((TestTargetEnum)args[0]));
            // Only L1 with the LTD and STD curves is selected. These statics stay set after the
            // test.
            ConstantsProperties.IsCommissioningSelected = false;
            Choices.L1IsSelected = Choices.LtdSelected = Choices.StdSelected = true;
            Choices.L2IsSelected = Choices.L3IsSelected = Choices.NIsSelected = Choices.InstSelected = Choices.GfSelected = false;
            var handler = new ProgressbarHandler();

            // With Isd "ON" the row expects 3 tests and a 7-second estimate. With Isd "OFF" only 1
            // test remains and it takes the whole 1000 share. With the integrity flag set, the row
            // expects 4 tests, a first step with no share or time, and an estimate that stays at
            // 40 s.
            handler.StartTesting(device, new ProductDto { Poles = DevicePolesNoEnum.Three, DeviceType = "ACB Sentinel LSI", Isd = isd, In_proc = "OFF" }, false, integrity);
            // The estimate is taken before any test starts. TestStarted then hands out the first
            // test's time, and TestExecuted advances Value and shrinks the remaining estimate, so
            // the three calls must stay in this order.
            var estimate = handler.TimeEstimationToTestingCompletion;
            handler.TestStarted(out var testTime);
            handler.TestExecuted();

            Assert.Equal((tests, seconds, firstShare, firstTime, secondsAfterFirst),
                (handler.NumberOfTests, (int)estimate.TotalSeconds, handler.Value, testTime, (int)handler.TimeEstimationToTestingCompletion.TotalSeconds));
        }

        /// <summary>
        /// A custom alarm's type choice takes its threshold limits and default from that type's
        /// CustomAlarms.xlsx row (the Power Factor row as the energy alarm page reads it), also in
        /// a language whose decimal separator is a comma.
        /// </summary>
        [Fact]
        public void CustomAlarmType_TakesTheLimitsOfItsSheetRow_InACommaCulture()
        {
            // de-DE uses a comma as the decimal separator, while the sheet row holds "0.5", "1"
            // and "0.01" with periods. The asserted limits show that these strings are still read
            // as 0.5, 1 and 0.01.
            var previousCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // The type, option and relation tables chain the choice Power Factor → PF total →
                // Lagging to the one config row. The child values are created up front because
                // choosing the type writes into them.
                var type = new AlarmSettingValue
                {
                    AlarmSettingValueEnum = AlarmSettingValueEnum.CustomAlarmType,
                    Types = ["Power Factor"],
                    TypeOption1Relations = new() { ["Power Factor"] = ["PF total"] },
                    TypeOption2Relations = new() { [Tuple.Create("Power Factor", "PF total")] = ["Lagging"] },
                    CustomConfigList = [new() { TypeOfMeasure = "Power Factor", Option1 = "PF total", Option2 = "Lagging", FormaThreshold = "", ResolutionThreshold = "0.01",
                        MinValueThreshold = "0.5", MaxValueThreshold = "1", PickUpAndDropOutThresholdDefault = "0.9", FormaTimeDelay = "s", ResolutionTimeDelay = "1 s",
                        MinValueTimeDelay = "1", MaxValueTimeDelay = "3000", PickUpDelaydDefault = "10", DropOutDelaydDefault = "10" }],
                    Option1Setting = new(), Option2Setting = new(), PickUpValue = new(), DropoutValue = new(), PickUpDelayValue = new(), DropoutDelayValue = new()
                };

                // Setting the type is what triggers the lookup. The default "0.9" comes back as
                // "0.90", matching the 0.01 resolution.
                type.ActualValue = "Power Factor";

                Assert.Equal(("0.90", 0.5m, 1m, 0.01m), (type.PickUpValue.ActualValue, type.PickUpValue.Minimun, type.PickUpValue.Maximum, type.PickUpValue.Step));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = previousCulture;
            }
        }

        [Fact]
        public void EventSaverHelper_WritesTheSelectedEventsToAnXmlFile_AndNothingWhenNoneAreSelected()
        {
            // Each device call adds one event to the shared product, named after the call's first
            // argument. TimestampMachine 86400 is one day, and it shows up below as
            // 2000-01-02T00:00:00.
            var device = DeviceHandlerProxy.Create((name, args) =>
            {
                ConstantsProperties.GetProduct().EventsFromDevice.Add(new LibraryEvent
                    { SectionName = (string)args[0], Name = (string)args[0], TimestampMachine = "86400", TimestampUser = "0", TimestampFine = "0" });
                return null;
            });
            // The provider and serial number are global, so they are saved here to be put back in
            // finally.
            var (previous, serial) = (DependencyInjection.ServiceProvider, ConstantsProperties.GetProduct().SerialNumber);
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // The proxy is registered as the IDeviceHandler singleton, which is where the
                // saver gets its device.
                DependencyInjection.ServiceProvider = new ServiceCollection().AddSingleton(device).BuildServiceProvider();
                ConstantsProperties.GetProduct().SerialNumber = "SN1";
                var saver = new EventSaverHelper { DirectoryPath = folder };

                // With nothing selected, no file is written at all.
                saver.Save(false, false, false, false, false, false, false, false);
                Assert.Empty(Directory.GetFiles(folder));

                // Trips, alarms and settings give four entries, because settings yields both a
                // protection and a measure section. They come out sorted as asserted below.
                saver.Save(trips: true, alarms: true, errors: false, diagnostics: false, operations: false, settings: true, customAlarms: false, productTests: false);
                var file = Assert.Single(Directory.GetFiles(folder));
                // The file name is the serial number followed by underscore-separated date and
                // time parts.
                Assert.Matches(@"^SN1_\d{4}_\d{1,2}_\d{2}_\d{2}_\d{2}_\d{2}\.xml$", Path.GetFileName(file));
                var root = XDocument.Load(file).Root;
                Assert.Equal("Events", root.Name.LocalName);
                Assert.Equal(["ALARM", "SETTINGS PROTECTION", "SETTINGS MEASURE", "TRIP"], root.Elements().Select(e => e.Element("Description").Value));
                Assert.Equal(["Alarm", "Setting", "Setting", "Trip"], root.Elements().Select(e => e.Element("Type").Value));
                Assert.All(root.Elements(), e => Assert.StartsWith("2000-01-02T00:00:00", e.Element("Timestamp").Value));
            }
            finally
            {
                (DependencyInjection.ServiceProvider, ConstantsProperties.GetProduct().SerialNumber) = (previous, serial);
                // The temporary folder is deleted recursively, together with the exported file.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// An IDeviceHandler that hands each call, by member name, to the test's function.
        /// </summary>
        public class DeviceHandlerProxy : DispatchProxy
        {
            /// <summary>
            /// Set once in Create, and used by Invoke for every call.
            /// </summary>
            private Func<string, object[], object> _handle;

            public static IDeviceHandler Create(Func<string, object[], object> handle)
            {
                // DispatchProxy builds a runtime type that derives from this class and implements
                // IDeviceHandler. The cast through object reaches that instance so its handler can
                // be set.
                var proxy = Create<IDeviceHandler, DeviceHandlerProxy>();
                ((DeviceHandlerProxy)(object)proxy)._handle = handle;
                return proxy;
            }

            /// <summary>
            /// Only the member name is passed on, so overloads look the same to the handler, and
            /// property getters arrive as "get_" names.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => _handle(method.Name, args);
        }
    }
}
