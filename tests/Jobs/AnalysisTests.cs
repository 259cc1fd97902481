using System.Reflection;
using System.Text.RegularExpressions;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.Tests.UI;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// Analysis on an MCCB trip unit against the simulated device. The MCCB analysis pages fill
    /// and filter their lists through the WPF dispatcher, so the device calls their workers make
    /// are replayed in order through an IDeviceHandler that hands each call to ProductService;
    /// what the pages then look up in the language dictionaries is checked against the files.
    /// </summary>
    public sealed class AnalysisTests : DeviceTestBase
    {
        private readonly IDeviceHandler _handler;
        private readonly Dictionary<string, string> _previousTableA = ConstantsProperties.ActiveAlarmTableAMccb;

        public AnalysisTests()
        {
            _handler = HandlerProxy();
            DependencyInjection.ServiceProvider = new ServiceCollection().AddSingleton(_handler).BuildServiceProvider();
        }

        public override void Dispose()
        {
            ConstantsProperties.ActiveAlarmTableAMccb = _previousTableA;
            base.Dispose();
        }

        /// <summary>
        /// DiagnoseMccbActiveAlarmViewModel: DiagnoseViewModel reads the type, the alarms tab reads
        /// the active alarms. The type decides which alarms exist, an active one gets its
        /// notification timestamp, and EventConvertor finds "ActiveAlarm" + the alarm's name in
        /// every language.
        /// </summary>
        [Fact]
        public void MccbActiveAlarms_TheTypeDecidesTheAlarms_ActiveOnesGetTheirTimestamp_AndEveryNameIsTranslated()
        {
            _device.Set("Trip unit type", 7);
            _device.Set("Trip Alarm Complex Status", 1);
            _device.Set("Hardware fault", 1);
            _device.Set("Notification timestamp", 86400, (long)AlarmEnum.Ulpg);

            _handler.ReadDeviceType();
            _handler.ReadActiveAlarmsForMccb();
            Assert.Equal([AlarmEnum.Ulpg, AlarmEnum.Ae, AlarmEnum.Uo, AlarmEnum.Ap], Product.ActiveAlarms.Select(a => a.Alarm));
            Assert.Equal([AlarmEnum.Ulpg, AlarmEnum.Ae], Product.ActiveAlarms.Where(a => a.IsActive).Select(a => a.Alarm));
            Assert.Equal(("86400", "%"), (Product.ActiveAlarms[0].Timestamp, Product.ActiveAlarms[0].Unit));

            _device.Set("Trip unit type", 3);
            _handler.ReadDeviceType();
            _handler.ReadActiveAlarmsForMccb();
            Assert.Equal([AlarmEnum.Ulpg, AlarmEnum.Ae], Product.ActiveAlarms.Select(a => a.Alarm));

            _device.Set("Trip unit type", 9);
            _device.Set("Custom alarm 12", 1);
            _handler.ReadDeviceType();
            _handler.ReadActiveAlarmsForMccb();
            Assert.Equal(16, Product.ActiveAlarms.Count);
            Assert.Equal([AlarmEnum.Ulpg, AlarmEnum.Ae, AlarmEnum.TkjA12], Product.ActiveAlarms.Where(a => a.IsActive).Select(a => a.Alarm));
            Assert.All(LanguageKeys(), keys => Assert.All(Product.ActiveAlarms, a => Assert.Contains($"ActiveAlarm{a.Alarm}", keys)));
        }

        /// <summary>
        /// DiagnoseMccbHistoryViewModel.LoadEventsByCategory on an MCCB Energy: custom alarm, setting
        /// and trip history in turn into the product's events. A trip keeps its duration and its
        /// current (which EventConvertor shows as "Current ... A"), and every setting event's name
        /// is a resource key EventConvertor looks up in every language. The page's erase-history
        /// pop-up (its delay needs WPF, so its call is replayed) with trips chosen erases the trip
        /// events only.
        /// </summary>
        [Fact]
        public void MccbHistory_ReadsAlarmsSettingsAndTrips_TripsKeepTheirCurrent_AndSettingNamesAreTranslated()
        {
            ConstantsProperties.ActiveAlarmTableAMccb = new Dictionary<string, string> { ["5"] = "Overload" };
            _device.Set("Trip unit type", 9);
            _device.Set("Custom Alarm History Identifier", 5, 1);
            _device.Set("Custom Alarm History Timestamp Machine", 86400, 1);
            _device.Set("Custom Alarm History Timestamp User", 90000, 1);
            foreach (var group in new[] { "Ir", "Tr", "Tsd", "I2T Short", "Ii", "Short", "Isd", "Ground", "I2T Ground", "Ig", "Tg", "Logsel Short", "Logsel Ground" })
            {
                _device.Set($"{group} Setting History Timestamp Machine", 100, 1);
                _device.Set($"{group} Setting History Timestamp User", 200, 1);
            }
            _device.Set("Setting History Ir", 250, 1);
            _device.Set("history trip event alarm id", 7, 1);
            _device.Set("history trip event time machine", 300, 1);
            _device.Set("history trip event time user", 400, 1);
            _device.Set("history trip event duration", 40, 1);
            _device.Set("history trip event current", 1200, 1);

            Product.EventsFromDevice = new List<LibraryEvent>();
            _handler.ReadAlarmsHistoryForMccb();
            _handler.ReadSettingsHistoryForMccb();
            _handler.ReadTripHistoryForMccb();

            var alarm = Assert.Single(Product.EventsFromDevice, e => e.SectionName == "ALARM");
            Assert.Equal(("5", "Overload", "86400", "90000"), (alarm.Name, alarm.Details, alarm.TimestampMachine, alarm.TimestampUser));
            var settings = Product.EventsFromDevice.Where(e => e.SectionName == "SETTINGS PROTECTION").ToList();
            Assert.Equal(13, settings.Count);
            Assert.Equal("250", settings.Single(e => e.Name == "SettingHistoryIr").LogData);
            var trip = Assert.Single(Product.EventsFromDevice, e => e.SectionName == "TRIP" && e.Name == "7");
            Assert.Equal(("40", "1200", "300", "400"), (trip.LogData, trip.Tag, trip.TimestampMachine, trip.TimestampUser));
            Assert.All(LanguageKeys(), keys => Assert.All(settings, e => Assert.Contains(e.Name, keys)));

            // A stop asked for while the page is left is consumed by the next read, which reads nothing.
            _handler.LoadingEventsStopRequested();
            Product.EventsFromDevice = new List<LibraryEvent>();
            _handler.ReadAlarmsHistoryForMccb();
            _handler.ReadSettingsHistoryForMccb();
            Assert.Equal(13, Product.EventsFromDevice.Count);

            _handler.EraseEventsHistoryForMCCBSmart(true, false);
            Assert.True(_device.Received(0x4E, 0x01) && !_device.Received(0x4E, 0x02));
        }
    }
}
