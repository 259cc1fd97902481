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
    public sealed class CommissioningTests : DeviceTestBase
    {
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
        /// The countdown's calls (its clip and timer need WPF, so they are replayed in order): the
        /// device type and connection, impact logging read as off and switched on, which the device
        /// then reads back as on, then the trip test.
        /// </summary>
        [Fact]
        public void TripCountdown_SwitchesLogImpactOnBeforeTheTripTest()
        {
            UseAcbEnergy();
            Given(("LogImpact enable", 0));

            _service.ReadDeviceType();
            Assert.True(_service.IsConnected());
            Assert.False(_service.ReadLogImpact());
            _service.EnableLogImpact(true);
            Assert.True(_service.ReadLogImpact());
            _service.SendTripCommand();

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
        /// The completed page's OK stamps the device's commissioning result: commissioned after a
        /// successful trip, failed after a failed one. The report picker sees commissioning started
        /// on anything but Pending, which a device fresh from the project file has.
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
                Assert.Equal(CommissioningStatusEnum.Commissioned, device.CommissionedStatus.Status);
                device.TripCommandStatus = "Failed";
                completed.OkCommand.Execute(null);
                Assert.Equal(CommissioningStatusEnum.Failed, device.CommissionedStatus.Status);
            });
        }

        /// <summary>
        /// MainWindowViewModel keeps pop-ups by Name. The first verification step that Testing
        /// opened (with no next-page action) must not be the one commissioning reuses, whose
        /// continue-without-connection link goes on to the no-connection page; and the energy
        /// settings page must not reuse the mismatch pop-up the basic page opened, whose save and
        /// next-page actions are the basic page's.
        /// </summary>
        [Fact]
        public void CachedPopups_CommissioningAndEachSettingsPageKeepTheirOwnActions()
        {
            var (basic, energy) = (Unbuilt<CommissioningDeviceSettingsViewModel>(), Unbuilt<CommissioningDeviceSettingsEnergyViewModel>());
            OnCommissioningPages(() =>
            {
                var main = DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>();
                var pages = new List<object>();
                main.ChangePopUp(new FirstStepCommissioningVerificationViewModel());
                ((FirstStepCommissioningVerificationViewModel)main.ChangePopUp(new FirstStepCommissioningVerificationViewModel(pages.Add))).ContinueWithoutConnection.Execute(null);
                Assert.Equal(["CommissioningNoConnectionDeviceSettingsPage"], pages);

                ConstantsProperties.SelectedBrarorenCadProject = new BrarorenCadProject();
                var basicWarning = main.ChangePopUp(new MismatchWarningViewModel(basic.GoToTheNextPage, () => { }, () => { }), true, false);
                var energyWarning = main.ChangePopUp(new MismatchWarningViewModel(energy.GoToTheNextPage, () => { }, () => { }), true, false);
                Assert.NotSame(basicWarning, energyWarning);
                Assert.Same(energyWarning, main.ChangePopUp(new MismatchWarningViewModel(energy.GoToTheNextPage, () => { }, () => { })));
            }, basic, energy);
        }

        /// <summary>
        /// The energy settings page reads tsd and tg in milliseconds; they are compared with the
        /// project's targets in seconds with their i²t state, as the basic page shows them, and the
        /// mismatch pop-up lists them so. The no-connection energy page builds ground-fault rows
        /// only for a device that has them, and its Ir1 row is the one its Lr1Setting shows.
        /// </summary>
        [Fact]
        public void EnergySettingsPages_CompareDelaysInTheTargetsSecondsAndFindTheirIr1Row()
        {
            var energy = Unbuilt<CommissioningDeviceSettingsEnergyViewModel>();
            (Product.DeviceType, Product.Tsd, Product.I2tShort, Product.Tg, Product.I2tGround) = ("ACB Sentinel Energy LSIG", "200", true, "400", false);
            OnCommissioningPages(() =>
            {
                ConstantsProperties.DeviceSelected.DictionaryOfSettingsWithValues = new DictionaryOfSettingsWithValuesItem { Tsd = "0.20, i²t ON", Tg = "0.40, i²t ON" };
                var rows = (List<DeviceSettingEnergy>)typeof(CommissioningDeviceSettingsEnergyViewModel).GetMethod("BuildSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(energy, null);
                Assert.Equal(new bool?[] { true, false }, rows.Where(r => r.Setting is DeviceSettingEnum.Tsd or DeviceSettingEnum.Tg).Select(r => r.IsMatch));

                energy.SettingsIncorrectlyConfigured = rows.Where(r => r.IsMatch == false);
                var warning = new MismatchWarningViewModel(energy.GoToTheNextPage, () => { }, () => { });
                warning.SetIncorrectlyConfiguredSettingsForEnergy();
                Assert.Equal(("0.40, i²t OFF", "0.40, i²t ON"), warning.SettingsIncorrectlyConfigured.Select(r => (r.ActualValue, r.TargetValue)).Single());

                ConstantsProperties.DeviceSelected.CommissionedDeviceSettings = new DictionaryOfSettingsWithValuesItem { Ir1 = "0.8" };
                ConstantsProperties.SelectedBrarorenCadProject = new BrarorenCadProject { ProductInformations = [] };
                var noConnection = Unbuilt<CommissioningNoConnectionEnergyDeviceSettingsViewModel>();
                var initDefaultValues = typeof(CommissioningNoConnectionEnergyDeviceSettingsViewModel).GetMethod("InitDefaultValues", BindingFlags.NonPublic | BindingFlags.Instance);
                // An LSIG device has ground-fault rows; an MCCB electronics one opened after it has none.
                ConstantsProperties.DeviceSelected.ProductType = "ACB Sentinel Energy LSIG";
                Assert.Contains((IEnumerable<DeviceSettingEnergy>)initDefaultValues.Invoke(noConnection, null), r => r.Setting == DeviceSettingEnum.Ig);
                ConstantsProperties.DeviceSelected.ProductType = "MCCB LSI";
                Assert.DoesNotContain((IEnumerable<DeviceSettingEnergy>)initDefaultValues.Invoke(noConnection, null), r => r.Setting == DeviceSettingEnum.Ig);
                ConstantsProperties.DeviceSelected.ProductType = "ACB Sentinel Energy LSI";
                noConnection.DeviceSettingsList = (System.Collections.ObjectModel.ObservableCollection<DeviceSettingEnergy>)initDefaultValues.Invoke(noConnection, null);
                Assert.Equal("0.8", noConnection.Lr1Setting?.EditableDeviceSettingValue);
            }, energy, Unbuilt<CommissioningDeviceSettingsViewModel>());
        }

        /// <summary>
        /// Runs view-model code in commissioning mode with the services its constructors resolve
        /// (the given pages stand in unbuilt, as their constructors start WPF timers).
        /// </summary>
        private static void OnCommissioningPages(Action act, params object[] pages)
        {
            var previous = DependencyInjection.ServiceProvider;
            var (commissioning, selected, project) = (ConstantsProperties.IsCommissioningSelected, ConstantsProperties.DeviceSelected, ConstantsProperties.SelectedBrarorenCadProject);
            try
            {
                var services = new ServiceCollection()
                    .AddSingleton(typeof(MainWindowViewModel), RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel)))
                    .AddSingleton(UiRuleTests.DeviceHandlerProxy.Create((name, args) => null));
                foreach (var page in pages) services.AddSingleton(page.GetType(), page);
                DependencyInjection.ServiceProvider = services.BuildServiceProvider();
                ConstantsProperties.IsCommissioningSelected = true;
                ConstantsProperties.DeviceSelected = new ProductInformationItem();
                act();
            }
            finally
            {
                DependencyInjection.ServiceProvider = previous;
                (ConstantsProperties.IsCommissioningSelected, ConstantsProperties.DeviceSelected, ConstantsProperties.SelectedBrarorenCadProject) = (commissioning, selected, project);
            }
        }
    }
}
