using System.Reflection;
using System.Text.RegularExpressions;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.Tests.UI;
using Braroren.Selneren.UI;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// Testing and Analysis jobs against the simulated trip unit. DeviceHandler starts
    /// DispatcherTimers, so the view models get an IDeviceHandler that hands each call, under the
    /// same name, to the ProductService built as App builds it (the one rename DeviceHandler makes,
    /// IsMCCBReadyToProtect, included). The view models that need no WPF at run time (ZSI, PTA,
    /// OAC, inhibit test, the trip steps, the report popup) are driven through their commands, with
    /// a MainWindowViewModel and a text provider that returns the key; for the others the calls
    /// their commands make are replayed in order.
    /// </summary>
    public sealed class TestingAndAnalysisTests : DeviceTestBase
    {
        private readonly IDeviceHandler _handler;
        private readonly List<object> _pages = [];

        public TestingAndAnalysisTests()
        {
            _handler = HandlerProxy();
            DependencyInjection.ServiceProvider = new ServiceCollection().AddSingleton(_handler).AddSingleton<MainWindowViewModel>()
                .AddSingleton<ITextProvider, KeyText>().BuildServiceProvider();
        }

        /// <summary>
        /// TestingStartingPageViewModel.Awake reads the type and the testing data, offers ZSI, OAC
        /// and PTA on an MCCB Smart, and the trip command on an ACB asks IsBreakerOpen first.
        /// </summary>
        [Fact]
        public void TestingStartingPage_ReadsTheTypeAndSwitchedOffProtections_AndTheTripCommandReadsTheBreakerState()
        {
            Given(("Trip unit type", 9), ("Short Protection", 0), ("Instantaneous Protection", 1), ("Port state: AX", 1));

            _handler.ReadDeviceType();
            _handler.ReadDataForTestingPage();
            Assert.Equal(("MCCB Energy", "OFF", null), (Product.DeviceType, Product.Isd, Product.Ii));
            Assert.True(ProductService.IsProductMCCBSmart(Product.DeviceType));

            Assert.True(TestingStartingPageViewModel.IsBreakerOpen(_handler, out var open));
            Assert.False(open);
            Given(("Port state: AX", 0));
            Assert.True(TestingStartingPageViewModel.IsBreakerOpen(_handler, out open) && open);
        }

        /// <summary>
        /// TestingIntegrityViewModel: home page data, the MCCB settings, then ready-to-protect from
        /// the green LED after the wait (the commissioning enclosure's ready-to-protect step makes
        /// the same read on an MCCB).
        /// </summary>
        [Fact]
        public void TestingIntegrity_ReadyToProtectFollowsTheGreenLed()
        {
            Given(("Trip unit type", 7), ("Led RTP Green Status", 1));

            _handler.ReadAllDataForHomePage();
            _handler.ReadDeviceSettingsValuesForMCCB();
            Assert.True(_handler.IsMCCBReadyToProtect());
            Given(("Led RTP Green Status", 0));
            Assert.False(_handler.IsMCCBReadyToProtect());
            Assert.False(Product.LedRtpGreenStatus);
        }

        /// <summary>
        /// ZSI and PTA pages: each link drives its output, marks the test done, and Finish
        /// goes back to the testing start page. An ACB without ground
        /// protection has no ground-fault output, so Open all leaves it alone.
        /// </summary>
        [Fact]
        public void ZsiAndPtaTests_DriveTheirOutputsAndMarkTheTestsDone()
        {
            Given(("Trip unit type", 9));
            _handler.ReadDeviceType();
            var zsi = new ZsiTestViewModel();
            zsi.SetNavigateEvent(_pages.Add);
            zsi.Initialize();
            zsi.CloseAllCommand.Execute(null);
            zsi.GfOpenClickedEvent.Execute(null);
            var pta = new PtaTestViewModel();
            pta.SetNavigateEvent(_pages.Add);
            pta.Initialize();
            pta.PTAClosedClickedEvent.Execute(null);
            pta.FinishClickedEvent.Execute(null);

            Assert.True(zsi.IsGfVisible && zsi.IsStdClosed && zsi.IsGfOpen && !zsi.IsGfClosed);
            Assert.Equal([1], _device.Writes("Lsp Short Output Port State"));
            Assert.Equal([1, 0], _device.Writes("Lsp Ground Output Port State"));
            Assert.Equal(1, _device.Get("Pap Port State"));
            Assert.Equal(("Done", true, "Done", true), (Product.ZsiStatus, Product.IsZsiTested, Product.PtaStatus, Product.IsPtaTested));
            Assert.Equal(["TestingStartingPage"], _pages);

            Product.DeviceType = "ACB Sentinel LSI";
            zsi.Initialize();
            zsi.OpenAllCommand.Execute(null);
            Assert.False(zsi.IsGfVisible || zsi.IsGfOpen);
            Assert.Equal([1, 0], _device.Writes("Lsp Short Output Port State"));
            Assert.Equal([1, 0], _device.Writes("Lsp Ground Output Port State"));
        }

        /// <summary>
        /// TestingInhibitCommandViewModel (Commands, inhibit test): the page shows the device's
        /// inhibit setting and which protections it holds back; switching it on writes it once,
        /// and setting the value it already has writes nothing.
        /// </summary>
        [Fact]
        public void InhibitCommandTest_SwitchingInhibitOnWritesItOnceAndShowsTheInhibitedProtections()
        {
            UseAcbEnergy();
            Given(("Inhibit Status", 0), ("Digital Input", 2), ("UV Inhibitable", 1));
            var page = new TestingInhibitCommandViewModel();

            page.Initialize();
            Assert.True(page.IsInhibitAuthorized && page.IsUnderVoltageOn);
            Assert.False(page.IsInhibitSettingOn || page.IsUnderVoltageStatus);

            page.IsInhibitSettingOn = true;
            page.IsInhibitSettingOn = true;
            Assert.Equal([1], _device.Writes("Inhibit Status"));
            Assert.True(page.IsUnderVoltageStatus && Product.InhibitEnable);
            Assert.False(page.IsReversePowerStatus);
        }

        /// <summary>
        /// Trip command, MCCB steps (switch on, breaker on, the countdown's trip frame, middle
        /// position, switch off, reset) and ACB OCR steps: every key they send is a case of
        /// TestingMainPageViewModel, and each answer leaves the status the report reads. A switch-off
        /// on an MCCB without the reset step is a success too.
        /// </summary>
        [Fact]
        public void TripCommand_EveryStepReachesAHandledPageAndTheAnswersRecordTheStatus()
        {
            Given(("Trip unit type", 7));
            _handler.ReadDeviceType();
            var switchOn = Page(new TripSwitchBreakerViewModel());
            var middle = Page(new TripMiddlePositionMccbViewModel());
            var switchOff = Page(new TripSwitchOffMccbViewModel());
            var reset = Page(new TripResetMccbViewModel());
            var acknowledge = Page(new TripCloseOcrAcknowledgePopupViewModel());
            var resetOcr = Page(new TripResetOcrCircuitBreakerViewModel());
            var success = Page(new CommissioningTripCmdSuccessViewModel());

            switchOn.CannotSwitchBreaketOnCommand.Execute(null);
            switchOn.NextTripCommand.Execute(null);
            Assert.True(_handler.IsConnected());
            _handler.SendTripCommand();
            Assert.True(_device.Received(0x3C, 0x01));
            middle.NextTripCommand.Execute(null);
            switchOff.NextTripCommand.Execute(null);
            Assert.Equal((true, "Success"), (Product.IsTrippingCommandTested, Product.TripCommandStatus));
            success.NavigateBack.Execute(null);
            success.NavigateNext.Execute(null);

            Product.DeviceType = "MCCB Energy";
            switchOff.NextTripCommand.Execute(null);
            reset.TestPopNotApperCommand.Execute(null);
            Assert.Equal("Failed", Product.TripCommandStatus);

            Product.DeviceType = "ACB Sentinel LSIG";
            acknowledge.AcknowledgePopupAlreadyClosed = true;
            acknowledge.NextClickedEvent.Execute(null);
            resetOcr.ResetCircuitAlreadyDone = true;
            resetOcr.NextClickedEvent.Execute(null);
            Assert.Equal((true, "Success"), (Product.IsTrippingCommandTested, Product.TripCommandStatus));
            resetOcr.NavigateBack.Execute(null);

            Assert.Equal(["TestingTripCmdAbortedPage", "TestingTripCircuitBreakerOnPage", "TripSwitchOffMccbViewModel", "TripCmdSuccessPage",
                "TripSwitchOffMccbViewModel", "TestingStartingPage", "TripResetMccbViewModel", "TripCmdFailedPage",
                "TripResetOcrCircuitBreakerViewModel", "TripCmdSuccessPage", "TripCloseOcrAcknowledgePopupViewModel"], _pages);
            var main = File.ReadAllText(Path.Combine(RepositoryFolder(), "003_BrarorenSelnerenUI", "src", "ViewModels", "TestingMainPageViewModel.cs"));
            var handled = Regex.Matches(main, @"(?:case|or) ""([^""]+)""").Select(m => m.Groups[1].Value).ToHashSet();
            Assert.All(_pages, key => Assert.Contains(key, handled));
        }

        /// <summary>
        /// OacTestViewModel: an ACB drives each output contact by its zero-based index, an MCCB
        /// Smart its single port; any click marks the test done and Finish releases the ports.
        /// </summary>
        [Fact]
        public void OacTest_DrivesTheContactsByIndexOrTheSmartPortAndFinishReleasesThePorts()
        {
            Given(("Trip unit type", 9));
            _handler.ReadDeviceType();
            var page = Page(new OacTestViewModel());
            Assert.False(Product.IsOacTested);

            page.CloseAllCommand.Execute(null);
            page.FinishClickedEvent.Execute(null);
            Assert.Equal([1], _device.Writes("Oap Port State"));
            Assert.True(page.IsOac1Closed && Product.IsOacTested && _device.Received(0x3D, 0x01));
            Assert.Equal(["TestingStartingPage"], _pages);

            _service.Disconnect();
            UseAcbEnergy();
            _handler.ReadDeviceType();
            page.Oac3OpenClickedEvent.Execute(null);
            Assert.Equal([0], _device.Writes("Output contact state"));
            Assert.Equal([2], _device.Writes("Output contact index"));
            Assert.Equal(("Done", true), (Product.OacStatus, page.IsOac3Open));
        }

        /// <summary>
        /// The testing report button's popup (SelectTestForReportViewModel): it offers only the
        /// tests run, the first box stands for the integrity test on an MCCB, and View report hands
        /// the choice on to the report action; reopening it unticks the boxes on screen too.
        /// </summary>
        [Fact]
        public void TestingReport_OffersTheTestsRunAndHandsTheChoiceOn()
        {
            Given(("Trip unit type", 7));
            Product.IsIntegrityTested = true;
            var reported = false;
            var popup = new SelectTestForReportViewModel();
            popup.SetGenerateReportAction(() => reported = true);

            Assert.Equal((true, false, false), (popup.IsTripCurveEnabled, popup.IsTripCommandEnabled, popup.IsZsiVisible));
            Assert.Equal("TestDeviceIntegrity", popup.TestTrippingCurveLabel);
            popup.TripCurveSelected = true;
            popup.ViewReportCommand.Execute(null);

            Assert.True(reported && Product.IsReportFromTestingPage && Product.IsIntegrityTestedSelected);
            Assert.False(Product.IsTrippingCurveTestedSelected || Product.IsTrippingCommandTestedSelected);

            var shown = new List<string>();
            popup.PropertyChanged += (_, e) => shown.Add(e.PropertyName);
            popup.Awake();
            Assert.False(popup.TripCurveSelected);
            Assert.Contains(nameof(popup.TripCurveSelected), shown);
        }

        /// <summary>
        /// DiagnoseEnergyActiveAlarmViewModel reads the bit fields; EventConvertor then looks up
        /// "ActiveAlarm" + the alarm's name as a resource, for every alarm the read can raise.
        /// </summary>
        [Fact]
        public void EnergyActiveAlarms_BitFieldsBecomeAlarmsWhoseResourceKeysExistInEveryLanguage()
        {
            UseAcbEnergy();
            Given(("Active alarm bit field 0-31", (1 << 5) | (1 << 8)), ("Active alarm bit field 160-191", 1 << 2));

            _handler.ReadActiveAlarmsForEnergy();

            Assert.Equal([AlarmEnum.ActivePowerLimit, AlarmEnum.VoltageLimit, AlarmEnum.LSLoad2], Product.ActiveAlarms.Where(a => a.IsActive).Select(a => a.Alarm));
            Assert.All(LanguageKeys(), keys => Assert.All(Product.ActiveAlarms, a => Assert.Contains($"ActiveAlarm{a.Alarm}", keys)));
        }

        /// <summary>
        /// DiagnoseAcbCountersViewModel: the counters page (Energy adds the advanced protection
        /// counters) and the output contact counters.
        /// </summary>
        [Fact]
        public void AcbCounters_ReadTheTripAndOutputContactCounters()
        {
            UseAcbEnergy();
            Given(("Operating time", 7200), ("LTD Trip Counter", 3), ("OV trip counter", 2), ("OH trip counter", 4), ("Total Trip Counter", 9));
            _device.Set("Output contact counter", 14, 2);

            _handler.ReadOacConfigurations();
            _handler.ReadAllCountersPageForAcb();
            _handler.ReadOacCounters();

            Assert.Equal(("ACB Sentinel Energy LSIG", "7200", 3, 2, 9), (Product.DeviceType, Product.OperationgTime, Product.LtdTripCounter, Product.OVtripCounter, Product.TotalTripCounter));
            Assert.Equal(4, Product.OHtripCounter);
            Assert.Equal(14, Product.DO3Counter);
            // The counter read keeps the contact settings the configuration read filled.
            Assert.Equal(5, Product.OacSettings.Count);
        }

        private T Page<T>(T page) where T : BaseViewModel
        {
            page.SetNavigateEvent(_pages.Add);
            return page;
        }

        private sealed class KeyText : ITextProvider
        {
            public string GetText(string key) => key;
        }
    }
}
