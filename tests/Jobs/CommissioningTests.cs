using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.Tests.UI;
using Braroren.Selneren.UI;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// The commissioning job's device calls, made in the order its pages make them (enclosure
    /// checks, settings page, trip countdown) through ProductService wired as App wires it,
    /// against the simulated trip unit. ACBs are played by swapping the Energy refinement in for
    /// the FTDI cable's MCCB one, as the ProductService tests do. The trip result and completed
    /// pages, which need no WPF at run time, are driven through their commands.
    /// </summary>
    public sealed class CommissioningTests : IDisposable
    {
        private readonly DeviceSimulator _device = new();
        private readonly ServiceProvider _provider;
        private readonly IProductService _service;
        private readonly byte[] _mccbRefinement = File.ReadAllBytes(Utils.RefinmentMCCBFile);

        private static ProductDto Product => ConstantsProperties.GetProduct();

        public CommissioningTests()
        {
            typeof(ConstantsProperties).GetField("_prod", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable("FTD2XX_TCP_PORT", _device.Port.ToString());
            _provider = new ServiceCollection()
                .AddSingleton<IDeviceManager, DeviceManager>()
                .AddSingleton<IBusinessService, BusinessService>()
                .AddSingleton<IProductService, ProductService>()
                .BuildServiceProvider();
            _service = _provider.GetRequiredService<IProductService>();
        }

        public void Dispose()
        {
            _service.Disconnect();
            _provider.Dispose();
            File.WriteAllBytes(Utils.RefinmentMCCBFile, _mccbRefinement);
            Environment.SetEnvironmentVariable("FTD2XX_TCP_PORT", null);
            _device.Dispose();
        }

        private void Given(params (string Name, long Value)[] values)
        {
            foreach (var (name, value) in values)
                _device.Set(name, value);
        }

        private void UseAcbEnergy()
        {
            File.Copy(Utils.RefinmentEnergyFile, Utils.RefinmentMCCBFile, overwrite: true);
            Given(("Trip unit type", 5));
        }

        /// <summary>
        /// Steps four to seven of the enclosure's popups judge the ready-to-protect state, the
        /// breaker (it must be open), the long-time curve (thermal image) and the settings bank
        /// (profile A), all read from the device.
        /// </summary>
        [Fact]
        public void EnclosureChecks_ReadWhatTheLaterStepsJudgeOnAnAcb_AndAnUnprotectedClosedBreakerIsStopped()
        {
            UseAcbEnergy();
            Given(("Ready-to-protect status", 1), ("LTD curve setting", 0), ("Dual Settings Bank Selection", 0), ("Port state: AX", 0));

            _service.ReadDeviceType();
            _service.ReadDeviceSettingsValuesForEnergy();
            Assert.True(ProductService.IsProductACBEnergy());
            Assert.True(_service.IsReadReadyToProtect());
            _service.ReadBreakerStatus();
            Assert.False(Product.BreakerStatus);
            Assert.Equal(("Thermal image", "0"), (Product.LCurveType, Product.DualSettingsBankSelection));

            Given(("Ready-to-protect status", 0), ("Port state: AX", 1));
            Assert.False(_service.IsReadReadyToProtect());
            _service.ReadBreakerStatus();
            Assert.True(Product.BreakerStatus);
        }

        [Fact]
        public void MccbEnclosureCheck_ReadsTheGreenReadyToProtectLed()
        {
            Given(("Trip unit type", 7), ("Led RTP Green Status", 1));

            _service.ReadDeviceType();
            Assert.True(ProductService.IsProductMCCBElectronics(Product.DeviceType));
            Assert.True(_service.IsMCCBReadReadyToProtect());
            Given(("Led RTP Green Status", 0));
            Assert.False(_service.IsMCCBReadReadyToProtect());
        }

        /// <summary>
        /// The energy settings page shows the device's settings beside the project's targets; a
        /// mismatch (here Tr) goes to the mismatch popup. Saving stamps the last commissioning
        /// and the device name on the trip unit.
        /// </summary>
        [Fact]
        public void EnergySettingsPage_ComparesDeviceSettingsWithTheTargets_AndSavingStampsTheDevice()
        {
            UseAcbEnergy();
            Given(("Nominal rating - In", 1000), ("Ir", 800), ("Tr", 100), ("Isd Factor", 40), ("Short Protection", 1));

            _service.ReadAllDataForHomePage();
            _service.ReadDeviceSettingsValuesForEnergy();
            var rows = new[]
            {
                new DeviceSettingEnergy { Setting = DeviceSettingEnum.Ir_A, TargetValue = "800", ActualValue = Product.Ir_A },
                new DeviceSettingEnergy { Setting = DeviceSettingEnum.Tr, TargetValue = "12", ActualValue = Product.Tr },
                new DeviceSettingEnergy { Setting = DeviceSettingEnum.Isd, TargetValue = "4", ActualValue = Product.Isd },
            };
            Assert.Equal(new bool?[] { true, false, true }, rows.Select(r => r.IsMatch));

            _service.SetLastCommissiong("13/12/2026 14:00 - Ada Lovelace");
            _service.SetDeviceName("Feeder 2");
            Assert.Equal(("Feeder 2", "13/12/2026 14:00 - Ada Lovelace"), (_device.GetText("Custom Field 1"), _device.GetText("Custom Field 2")));
        }

        /// <summary>
        /// The countdown switches impact logging on when the device has it off, then sends the
        /// trip test; with logging already on, nothing is written.
        /// </summary>
        [Fact]
        public void TripCountdown_SwitchesLogImpactOnBeforeTheTripTest_AndLeavesItWhenAlreadyOn()
        {
            UseAcbEnergy();
            Given(("LogImpact enable", 0));

            _service.ReadDeviceType();
            Assert.True(_service.IsConnected());
            if (!_service.ReadLogImpact()) _service.EnableLogImpact(true);
            _service.SendTripCommand();
            if (!_service.ReadLogImpact()) _service.EnableLogImpact(true);

            Assert.Equal([1], _device.Writes("LogImpact enable"));
            Assert.True(_device.Received(0x3C, 0x01));
        }
            /// <summary>
        /// The trip result pages as the commissioning main page hosts them: the ACB acknowledge
        /// and reset pages and the MCCB switch, middle-position, switch-off and reset pages record
        /// the trip command's result on the selected device and send page keys that the main
        /// page's switch must handle (a key with no case leaves the technician on the page). The
        /// success page ends the trip, so the device handler polls the connection again.
        /// </summary>
        [Fact]
        public void TripResultPages_RecordTheResultAndSendKeysTheMainPageHandles()
        {
            var pages = new List<object>();
            OnCommissioningPages(() =>
            {
                T Page<T>() where T : BaseViewModel, new() { var page = new T(); page.SetNavigateEvent(pages.Add); return page; }

                var acknowledge = Page<TripCloseOcrAcknowledgePopupViewModel>();
                acknowledge.AcknowledgePopupAlreadyClosed = true;
                acknowledge.NextClickedEvent.Execute(null);
                var reset = Page<TripResetOcrCircuitBreakerViewModel>();
                reset.ResetCircuitAlreadyDone = true;
                reset.NextClickedEvent.Execute(null);
                ConstantsProperties.IsTriping = true;
                Page<CommissioningTripCmdSuccessViewModel>().NavigateNext.Execute(null);
                Assert.Equal(("Success", false), (ConstantsProperties.DeviceSelected.TripCommandStatus, ConstantsProperties.IsTriping));
                Assert.Equal(["TripResetOcrCircuitBreakerViewModel", "TripCmdSuccessPage", "CommissioningCompletedPage"], pages);

                var switchOn = Page<TripSwitchBreakerViewModel>();
                switchOn.NextTripCommand.Execute(null);
                switchOn.CannotSwitchBreaketOnCommand.Execute(null);
                var middle = Page<TripMiddlePositionMccbViewModel>();
                middle.NextTripCommand.Execute(null);
                middle.CannotBeOnMiddlePositionCommand.Execute(null);
                Assert.Equal("Failed", ConstantsProperties.DeviceSelected.TripCommandStatus);
                var switchOff = Page<TripSwitchOffMccbViewModel>();
                Product.DeviceType = "MCCB Energy";
                switchOff.NextTripCommand.Execute(null);
                var resetMccb = Page<TripResetMccbViewModel>();
                resetMccb.NextTripCommand.Execute(null);
                resetMccb.NavigateBack.Execute(null);
                Assert.Equal("Success", ConstantsProperties.DeviceSelected.TripCommandStatus);
                switchOff.CannotSwitchOffCommand.Execute(null);
                Product.DeviceType = "MCCB LSI";
                switchOff.NextTripCommand.Execute(null);
                Assert.Equal("Success", ConstantsProperties.DeviceSelected.TripCommandStatus);
            });

            var mainPage = File.ReadAllText(Path.Combine(RepositoryFolder(), "003_BrarorenSelnerenUI", "src", "ViewModels", "CommissioningMainPageViewModel.cs"));
            var handled = Regex.Matches(mainPage, @"(?:case|or) (?:""(\w+)""|nameof\((\w+)\))").Select(m => m.Groups[1].Value + m.Groups[2].Value).ToHashSet();
            Assert.All(pages, key => Assert.Contains(key.ToString(), handled));
        }

        /// <summary>
        /// The completed page's OK stamps the device's commissioning result, under the names the
        /// readers use: the enclosure counts Yes or YesSameSettings as commissioned, the project
        /// tree Commissioned or PartiallyCommissioned, the report prints Success for Partially or
        /// NotCommissioned, and the report picker sees commissioning started on anything but
        /// Pending, which a device fresh from the project file has.
        /// </summary>
        [Fact]
        public void CompletedPage_StampsAResultTheEnclosureProjectAndReportRead()
        {
            var device = new ProductInformationItem { TripCommandStatus = "Success" };
            var picked = new DeviceReportItem { DeviceEnclosureItem = new DeviceEnclosureItem { Device = device } };
            Assert.False(picked.HasCommissioningStarted);
            OnCommissioningPages(() =>
            {
                ConstantsProperties.DeviceSelected = device;
                var factory = DispatchProxy.Create<IGeneratePdfReportFactory, UiRuleTests.DeviceHandlerProxy>();
                typeof(UiRuleTests.DeviceHandlerProxy).GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(factory, (Func<string, object[], object>)((name, args) => null));
                var completed = new CommissioningCompletedViewModel(factory, null);
                completed.SetNavigateEvent(page => Assert.Equal("CommissioningEnclosurePage", page));

                completed.OkCommand.Execute(null);
                Assert.True(picked.HasCommissioningStarted);
                Assert.Equal([CommissioningStatusEnum.Yes, CommissioningStatusEnum.Commissioned, CommissioningStatusEnum.Partially], Enumerable.Repeat(device.CommissionedStatus.Status, 3));
                device.TripCommandStatus = "Failed";
                completed.OkCommand.Execute(null);
                Assert.DoesNotContain(device.CommissionedStatus.Status, new[] { CommissioningStatusEnum.Yes, CommissioningStatusEnum.YesSameSettings, CommissioningStatusEnum.Partially, CommissioningStatusEnum.NotCommissioned });
            });
            Assert.Equal([CommissioningStatusEnum.YesSameSettings, CommissioningStatusEnum.PartiallyCommissioned, CommissioningStatusEnum.NotCommissioned],
                new[] { CommissioningStatusEnum.Comissioned, CommissioningStatusEnum.Successful, CommissioningStatusEnum.NoConnectionDevicesSettings });
        }

        /// <summary>
        /// Runs view-model code in commissioning mode with the services its constructors resolve.
        /// </summary>
        private static void OnCommissioningPages(Action act)
        {
            var previous = DependencyInjection.ServiceProvider;
            var (commissioning, selected) = (ConstantsProperties.IsCommissioningSelected, ConstantsProperties.DeviceSelected);
            try
            {
                DependencyInjection.ServiceProvider = new ServiceCollection()
                    .AddSingleton(typeof(MainWindowViewModel), RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel)))
                    .AddSingleton(UiRuleTests.DeviceHandlerProxy.Create((name, args) => null)).BuildServiceProvider();
                ConstantsProperties.IsCommissioningSelected = true;
                ConstantsProperties.DeviceSelected = new ProductInformationItem();
                act();
            }
            finally
            {
                DependencyInjection.ServiceProvider = previous;
                (ConstantsProperties.IsCommissioningSelected, ConstantsProperties.DeviceSelected) = (commissioning, selected);
            }
        }

        private static string RepositoryFolder()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Braroren.Selneren.sln"))) folder = folder.Parent;
            return folder.FullName;
        }
    }
}
