using System.Reflection;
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
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.ViewModels;
using Braroren.Selneren.UI.ViewModels.Commands;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// Maintenance and Commands jobs: the ProductService calls their view models make (through
    /// DeviceHandler), in the same order and with the same arguments, against the simulated ACB
    /// Sentinel Energy trip unit (the FTDI cable's refinement replaced by the Energy one, as in
    /// ProductServiceTests). The command pages and pop-ups that need no WPF at run time are driven
    /// through their commands, with an IDeviceHandler that hands each call to ProductService (as in
    /// TestingAndAnalysisTests); the maintenance pages, the countdown and the confirmations start
    /// DispatcherTimers or read WPF resources, so the calls they make are replayed in order.
    /// </summary>
    public sealed class MaintenanceAndCommandsTests : DeviceTestBase
    {
        private readonly IDeviceHandler _handler;
        private readonly SettingsMaintenanceBasicViewModel _basicPage = Unbuilt<SettingsMaintenanceBasicViewModel>();
        private readonly List<object> _pages = [];

        public MaintenanceAndCommandsTests()
        {
            _handler = HandlerProxy();
            // The basic maintenance page starts a DispatcherTimer when built; the alarm save pop-up
            // only reads its SettingsChanged, so an unbuilt instance stands in for it.
            DependencyInjection.ServiceProvider = new ServiceCollection().AddSingleton(_handler).AddSingleton<MainWindowViewModel>()
                .AddSingleton(_basicPage).AddSingleton<SettingsAlarmsEnergyViewModel>().AddSingleton<SettingsAlarmsMccbViewModel>().BuildServiceProvider();
            UseAcbEnergy();
            Given(("Product Range", 1));
        }

        /// <summary>
        /// SettingsMaintenanceEnergyViewModel.SaveDeviceSettings after the user turned the indicator
        /// on and chose 2 years 6 months and 7000 cycles (its page refresh needs WPF, so its calls
        /// are replayed): status reset, the prealarm block as PrealarmSettingsControlViewModel.Save
        /// builds it, then ResetPrealarm re-arms the countdown and rewrites the last session read
        /// before, and the page rereads.
        /// </summary>
        [Fact]
        public void MaintenanceEnergy_SaveWritesThePrealarmBlockRearmsTheCountdownAndKeepsTheLastSession()
        {
            Given(("Maintenance Date and time", 700000000), ("Maintenance Type", 2), ("Maintenance operating time threshold", 31536000),
                ("Maintenance operation cycle threshold", 5000), ("Maintenance trip enable", 1), ("Timestamp User", 800000000));
            _service.ReadAllDataForMaintenancePage();
            Assert.False(Product.MaintenanceIndicatorEnable);

            _service.ResetMaintenanceStatus();
            _service.SendDataToBreaker([new("Maintenance indicator enable", Convert.ToInt32(true)), new("Maintenance operating time enable", 1),
                new("Maintenance operating time threshold", TimeThresholdConverter.GetSeconds(2, 6)), new("Maintenance operation cycle enable", 1),
                new("Maintenance operation cycle threshold", 7000m), new("Maintenance trip enable", Convert.ToInt32(true))]);
            _service.ResetMaintenanceDateForAcbEnergy();
            _service.SaveMaintenanceSessionData(700000000, ConvertMaintenanceType.GetMaintenanceTypeFromEnum(EMaintenanceType.Corrective));
            _service.ReadAllDataForMaintenancePage();
            _service.ReadTimestamp();

            Assert.Equal("ACB Sentinel Energy LSIG", Product.DeviceType);
            Assert.True(Product.MaintenanceIndicatorEnable && Product.MaintenanceTripEnable);
            Assert.Equal((78840000m, 7000m), (Product.MaintenanceOperatingTimeThreshold, Product.MaintenanceOperationCycleThreshold));
            Assert.Equal(("700000000", EMaintenanceType.Corrective, "800000000"), (Product.LastMaintenance, Product.MaintenanceType, Product.TimestampUser));
            // The indicator block went out twice (the save, then the re-arm), each followed by a status reset.
            Assert.Equal([1, 1], _device.Writes("Maintenance indicator enable"));
            Assert.True(_device.Received(0x4C, 0x01));
        }

        /// <summary>
        /// SettingsMaintenancePerformingViewModel.SaveToBreakerButtonClick: the session is saved with
        /// the chosen radio's type. "Other" is the device's type 0 and reads back as Other; with no
        /// radio chosen the type converts to an empty name, which the device never receives.
        /// </summary>
        [Fact]
        public void MaintenanceLog_SavesTheChosenTypeAndNoChoiceLeavesTheStoredType()
        {
            Given(("Maintenance Type", 1));

            _service.SaveMaintenanceSessionData(790000000, ConvertMaintenanceType.GetMaintenanceTypeFromEnum(EMaintenanceType.Other));
            _service.ReadAllDataForMaintenancePage();
            Assert.Equal((0, 790000000), (_device.Get("Maintenance Type"), _device.Get("Maintenance Date and time")));
            Assert.Equal(EMaintenanceType.Other, Product.MaintenanceType);

            _service.SaveMaintenanceSessionData(795000000, ConvertMaintenanceType.GetMaintenanceTypeFromEnum((EMaintenanceType)(-1)));

            Assert.Equal([0], _device.Writes("Maintenance Type"));
        }

        /// <summary>
        /// SettingsMaintenanceBasicViewModel on an ACB Sentinel LSI (the Basic refinement in place):
        /// SaveDeviceSettings resets the status, writes the block it builds (3 years, 6000 cycles,
        /// trip off) and refreshes the countdowns; the Energy re-arm does nothing on a Basic unit.
        /// Then SettingsMaintenanceConfirmationViewModel.ResetPrealarmButtonClick re-arms the
        /// prealarm (trip on) and keeps the last session.
        /// </summary>
        [Fact]
        public void MaintenanceBasic_SaveWritesTheBlockAndTheConfirmationRearmsThePrealarm()
        {
            File.Copy(Utils.RefinmentBasicFile, Utils.RefinmentMCCBFile, overwrite: true);
            Given(("Trip unit type", 1), ("Maintenance indicator enable", 1), ("Maintenance Date and time", 700000000), ("Maintenance Type", 1),
                ("Maintenance operating time countdown", 86400), ("Maintenance operation cycle countdown", 40));
            _service.ReadAllDataForMaintenancePage();
            Assert.Equal(("ACB Sentinel LSI", true, "40"), (Product.DeviceType, Product.MaintenanceIndicatorEnable, Product.MaintenanceOperationCycleCountdown));

            _service.ResetMaintenanceStatus();
            _service.SendDataToBreaker([new("Maintenance indicator enable", 1), new("Maintenance operating time enable", 1),
                new("Maintenance operating time threshold", TimeThresholdConverter.GetSeconds(3, 0)), new("Maintenance operation cycle enable", 1),
                new("Maintenance operation cycle threshold", 6000m), new("Maintenance trip enable", 0)]);
            _service.RefreshMaintenanceDateForAcbBasic();
            _service.ResetMaintenanceDateForAcbEnergy();
            Assert.Equal([1], _device.Writes("Maintenance indicator enable"));

            _service.ResetPrealarmMaintenanceData(94608000, 6000);
            _service.SaveMaintenanceSessionData(700000000, ConvertMaintenanceType.GetMaintenanceTypeFromEnum(Product.MaintenanceType));
            _service.ReadAllDataForMaintenancePage();

            Assert.Equal((94608000m, 6000m, true), (Product.MaintenanceOperatingTimeThreshold, Product.MaintenanceOperationCycleThreshold, Product.MaintenanceTripEnable));
            Assert.Equal(("700000000", EMaintenanceType.Preventive), (Product.LastMaintenance, Product.MaintenanceType));
            Assert.Equal([0, 1], _device.Writes("Maintenance trip enable"));
            Assert.True(_device.Received(0x4C, 0x01));
        }

        /// <summary>
        /// SettingsMaintenanceViewModel's connection poll (its DispatcherTimer needs WPF, so the
        /// tick is called on an unbuilt page): the basic page was shown for an ACB that went away,
        /// and an MCCB, which the page does not serve, connects: no child page stays selected.
        /// </summary>
        [Fact]
        public void MaintenanceHost_AnIncompatibleDeviceConnectingClearsTheEarlierPage()
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            var host = Unbuilt<SettingsMaintenanceViewModel>();
            typeof(SettingsMaintenanceViewModel).GetField("_deviceHandler", Private).SetValue(host, _handler);
            typeof(SettingsMaintenanceViewModel).GetField("_mainWindowViewModel", Private).SetValue(host, DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>());
            typeof(SettingsMaintenanceViewModel).GetField("<BasicViewModel>k__BackingField", Private).SetValue(host, _basicPage);
            host.SelectedViewModel = _basicPage;
            Given(("Trip unit type", 8));

            typeof(SettingsMaintenanceViewModel).GetMethod("UpdateViewModelData", Private).Invoke(host, [null, EventArgs.Empty]);

            Assert.True(host.IsDeviceConnected && !host.IsProductCompatible);
            Assert.Null(host.SelectedViewModel);
        }

        /// <summary>
        /// MainWindowViewModel keeps pop-ups by Name. The basic maintenance page's save warning must
        /// not be the one the alarm page opened earlier (its actions would cancel or save the alarm
        /// page), and shown again it lists the page's current changes. Likewise the connect pop-up a
        /// page without a hide action opens must not run the commands page's.
        /// </summary>
        [Fact]
        public void CachedPopups_KeepTheirOwnPagesActionsAndShowTheCurrentChanges()
        {
            var main = DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>();
            int alarmsCancelled = 0, maintenanceCancelled = 0, commandsAwoken = 0;
            main.ChangePopUp(new SaveAlarmSettingsWarningViewModel(() => { }, () => alarmsCancelled++, "AlarmsEnergy"), true, true);

            _basicPage.SettingsChanged = [new EditedSetting { SettingEnum = "Trigger2", EditedValue = "7100" }];
            var popup = (SaveAlarmSettingsWarningViewModel)main.ChangePopUp(new SaveAlarmSettingsWarningViewModel(() => { }, () => maintenanceCancelled++, "Maintenance"));
            popup.GoBackToSettingCommand.Execute(null);
            _basicPage.SettingsChanged = [new EditedSetting { SettingEnum = "Trigger2", EditedValue = "7200" }];

            Assert.Same(popup, main.ChangePopUp(new SaveAlarmSettingsWarningViewModel(() => { }, () => maintenanceCancelled++, "Maintenance")));
            Assert.Equal((0, 1), (alarmsCancelled, maintenanceCancelled));
            Assert.Equal("7200", popup.SettingsChanged.Single().EditedValue);

            main.ChangePopUp(new ConnectPopupViewModel { OnPopupHide = () => commandsAwoken++ });
            ((ConnectPopupViewModel)main.ChangePopUp(new ConnectPopupViewModel())).ChangePopUpVisibility(false);
            Assert.Equal(0, commandsAwoken);
        }

        /// <summary>
        /// CommandsFirstPage.SetOptions reads the breaker (bank "1": profile B runs), then
        /// CommandsSwitchProfileViewModel shows both profiles, with dual settings on and the digital
        /// input assigned to them. The switch click and its confirmation (WPF resources and timer)
        /// are replayed: writing bank 0 makes the reread page show profile A. A bank the register
        /// does not hold is refused.
        /// </summary>
        [Fact]
        public void CommandsSwitchProfile_ShowsBothProfilesAndFlipsTheActiveBank()
        {
            Given(("Port state: AX", 1), ("Dual Settings Enable", 1), ("Dual Settings Bank Selection", 1), ("Digital Input", 3),
                ("Nominal rating - In", 1000), ("Ir", 800), ("Ir Factor", 80), ("Isd Factor", 40), ("Ii Factor v2", 100),
                ("Ir Factor B", 50), ("Isd Factor v2 B", 20), ("Ii Factor v2 B", 80));
            _handler.ReadDeviceType();
            _handler.ReadProductRange();
            _handler.ReadBreakerStatus();
            _handler.ReadDualSettingsBankSelectionForEnergy();
            Assert.Equal(("HW+", "ACB Sentinel Energy LSIG", true, "1"), (Product.ProductRange, Product.DeviceType, Product.BreakerStatus, Product.DualSettingsBankSelection));

            var page = new CommandsSwitchProfileViewModel();
            page.SetNavigateEvent(_pages.Add);
            page.Initialize();
            Assert.True(page.IsProfileBRunningProfile && !page.IsProfileARunningProfile && page.IsProfileBEnabled);
            Assert.Equal(("In 1000 A", "0.80 x In", "=800 A", "4.0 x Ir", "=3200 A", "10.0 x In", "=10000 A"),
                (page.InDisplayValue, page.IrA, page.IrACalculated, page.IsdA, page.IsdACalculated, page.IiA, page.IiACalculated));
            Assert.Equal(("0.50 x In", "=500 A", "2.0 x Ir", "=1000 A", "8.0 x In", "=8000 A"),
                (page.IrB, page.IrBCalculated, page.IsdB, page.IsdBCalculated, page.IiB, page.IiBCalculated));

            Assert.Equal(DigitalInputEnum.DualSettings, Product.DigitalInput);

            _handler.SetDualSettingsBankSelectionForEnergy(0);
            _handler.SetDualSettingsBankSelectionForEnergy(2);
            page.Initialize();
            page.NavigateBack.Execute(null);

            Assert.True(page.IsProfileARunningProfile && !page.IsProfileBRunningProfile);
            Assert.Equal([0], _device.Writes("Dual Settings Bank Selection"));
            Assert.Equal(["CommandsStartingPage"], _pages);
        }

        /// <summary>
        /// Open/close from an open breaker: the accessories warning, then the start click's spring
        /// check (replayed, its pop-ups need WPF: a discharged spring blocks), the start page; the
        /// countdown (video and timer need WPF, replayed) sends Close and judges it on the state
        /// read back: unchanged gives the failed page, moved the successful one.
        /// </summary>
        [Fact]
        public void CommandsOpenClose_SendsTheReverseCommandAndJudgesItOnTheReadBack()
        {
            Given(("Spring charge up Port State", 0), ("Port state: AX", 0));
            var main = DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>();
            _handler.ReadBreakerStatus();
            var openClose = new CommandsOpenCloseViewModel();
            openClose.SetNavigateEvent(_pages.Add);
            openClose.Initialize();
            ((OpenCloseCommandWarningViewModel)main.CurrentPopUp).AccessoriesMountedCommand.Execute(null);
            Assert.False(openClose.IsOpen || main.PopUpVisibility);

            _handler.ReadSpringChargePortState();
            Assert.False(Product.SpringChargePortState);
            Given(("Spring charge up Port State", 1));
            _handler.ReadSpringChargePortState();
            Assert.True(Product.SpringChargePortState);
            var start = new CommandOpenCloseStartCountdownViewModel();
            start.SetNavigateEvent(_pages.Add);
            start.Initialize();
            start.StartCountdown.Execute(null);
            Assert.True(start.IsOpen);

            _handler.CloseCommand();
            _handler.ReadBreakerStatus();
            var failed = new CommandsOpenCloseFailedViewModel();
            failed.SetNavigateEvent(_pages.Add);
            failed.Initialize();
            failed.StartProcedureAgainCommand.Execute(null);
            Given(("Port state: AX", 1));
            _handler.ReadBreakerStatus();
            var done = new CommandsOpenCloseSuccessfulViewModel();
            done.SetNavigateEvent(_pages.Add);
            done.Initialize();
            done.NavigateNext.Execute(null);

            Assert.True(failed.IsOpen && !done.IsOpen);
            Assert.True(_device.Received(0x4A, 0x02) && !_device.Received(0x4A, 0x01));
            Assert.Equal(["CommandsOpenCloseCountdownPage", "CommandsOpenClosePage", "CommandsStartingPage"], _pages);
        }
    }
}
