using System.Globalization;
using System.Reflection;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.UI.ViewModels.Components.Maintenance.PrealarmSettings;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// Maintenance and Commands jobs: the ProductService calls their view models make (through
    /// DeviceHandler), in the same order and with the same arguments, against the simulated ACB
    /// Sentinel Energy trip unit (the FTDI cable's refinement replaced by the Energy one, as in
    /// ProductServiceTests). The view models themselves start DispatcherTimers and read WPF
    /// resources, so they cannot run here.
    /// </summary>
    public sealed class MaintenanceAndCommandsTests : IDisposable
    {
        private const string PortVariable = "FTD2XX_TCP_PORT";
        private readonly DeviceSimulator _device = new();
        private readonly ServiceProvider _provider;
        private readonly IProductService _service;
        private readonly byte[] _mccbRefinement = File.ReadAllBytes(Utils.RefinmentMCCBFile);

        private static ProductDto Product => ConstantsProperties.GetProduct();

        public MaintenanceAndCommandsTests()
        {
            typeof(ConstantsProperties).GetField("_prod", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable(PortVariable, _device.Port.ToString());
            _provider = new ServiceCollection()
                .AddSingleton<IDeviceManager, DeviceManager>()
                .AddSingleton<IBusinessService, BusinessService>()
                .AddSingleton<IProductService, ProductService>()
                .BuildServiceProvider();
            _service = _provider.GetRequiredService<IProductService>();
            File.Copy(Utils.RefinmentEnergyFile, Utils.RefinmentMCCBFile, overwrite: true);
            Given(("Trip unit type", 5), ("Product Range", 1));
        }

        public void Dispose()
        {
            _service.Disconnect();
            _provider.Dispose();
            File.WriteAllBytes(Utils.RefinmentMCCBFile, _mccbRefinement);
            Environment.SetEnvironmentVariable(PortVariable, null);
            _device.Dispose();
        }

        private void Given(params (string Name, long Value)[] values)
        {
            foreach (var (name, value) in values)
                _device.Set(name, value);
        }

        /// <summary>
        /// SettingsMaintenanceEnergyViewModel.SaveDeviceSettings after the user turned the indicator
        /// on and chose 2 years 6 months and 7000 cycles: status reset, the prealarm block as
        /// PrealarmSettingsControlViewModel.Save builds it, then (the indicator edit being true)
        /// ResetPrealarm re-arms the countdown and rewrites the last session, and the page rereads.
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
            var (type, isLastConverted) = (Product.MaintenanceType, long.TryParse(Product.LastMaintenance, NumberStyles.Any, CultureInfo.InvariantCulture, out var last));
            _service.ResetMaintenanceDateForAcbEnergy();
            if (isLastConverted)
                _service.SaveMaintenanceSessionData(last, ConvertMaintenanceType.GetMaintenanceTypeFromEnum(type));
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
        /// CommandsFirstPage.SetOptions, then CommandsSwitchProfileViewModel.Initialize, the
        /// confirmation's SwitchClick (bank "1" flips to 0) and ReloadData. A bank the register
        /// does not hold is refused.
        /// </summary>
        [Fact]
        public void CommandsSwitchProfile_ReadsBothProfilesAndFlipsTheActiveBank()
        {
            Given(("Port state: AX", 1), ("Dual Settings Enable", 1), ("Dual Settings Bank Selection", 1), ("Digital Input", 3),
                ("Nominal rating - In", 1000), ("Ir", 800), ("Ir Factor", 80), ("Isd Factor", 40), ("Ii Factor v2", 100),
                ("Ir Factor B", 50), ("Isd Factor v2 B", 20), ("Ii Factor v2 B", 80));

            _service.ReadDeviceType();
            _service.ReadProductRange();
            _service.ReadBreakerStatus();
            _service.ReadDualSettingsBankSelectionForEnergy();
            Assert.Equal(("HW+", "ACB Sentinel Energy LSIG", true, "1"), (Product.ProductRange, Product.DeviceType, Product.BreakerStatus, Product.DualSettingsBankSelection));

            _service.ReadDeviceSettingsForSwitchingProfilesCommands();
            Assert.True(Product.DualSettingsEnable && Product.DigitalInput == DigitalInputEnum.DualSettings);
            Assert.Equal(("1000", "800.00", "0.80", "4.0", "10.0"), (Product.Rating, Product.Ir_A, Product.Ir1, Product.Isd, Product.Ii));
            Assert.Equal(("0.50", "2.0", "8.0"), (Product.IrFactorA, Product.Isd_B, Product.Ii_B));

            _service.SetDualSettingsBankSelectionForEnergy(Product.DualSettingsBankSelection == "1" ? 0 : 1);
            _service.SetDualSettingsBankSelectionForEnergy(2);
            _service.ReadDualSettingsBankSelectionForEnergy();

            Assert.Equal("0", Product.DualSettingsBankSelection);
            Assert.Equal([0], _device.Writes("Dual Settings Bank Selection"));
        }

        /// <summary>
        /// CommandsOpenCloseViewModel.OnStartClicked checks the spring; the countdown sends Close to
        /// an open breaker and judges it on the state read back (unchanged: the failed page; moved:
        /// the successful page). TestingInhibitCommandViewModel then switches the inhibit on and
        /// reloads which protections it holds.
        /// </summary>
        [Fact]
        public void CommandsOpenCloseAndInhibit_JudgeTheCommandOnTheReadBackAndSwitchTheInhibit()
        {
            Given(("Spring charge up Port State", 0), ("Port state: AX", 0), ("UV Inhibitable", 1), ("Rp Inhibitable", 1));

            _service.ReadSpringChargePortState();
            Assert.False(Product.SpringChargePortState);
            Given(("Spring charge up Port State", 1));
            _service.ReadSpringChargePortState();
            Assert.True(Product.SpringChargePortState);

            _service.ReadBreakerStatus();
            var wasOpen = !Product.BreakerStatus;
            _service.CloseCommand();
            _service.ReadBreakerStatus();
            Assert.True(wasOpen && wasOpen == !Product.BreakerStatus);
            Assert.True(_device.Received(0x4A, 0x02) && !_device.Received(0x4A, 0x01));
            Given(("Port state: AX", 1));
            _service.ReadBreakerStatus();
            Assert.NotEqual(wasOpen, !Product.BreakerStatus);

            if (!_service.IsInhibitEnable())
                _service.SetDataForProtectionSettings([new("Inhibit Status", 1)]);
            _service.ReadDeviceType();
            Assert.True(_service.IsInhibitEnable());
            Assert.Equal((true, false, true), (_service.IsUVInhibitable(), _service.IsOVInhibitable(), _service.IsRpInhibitable()));
            Assert.Equal([1], _device.Writes("Inhibit Status"));
        }
    }
}
