using System.Reflection;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// The commissioning job's device calls, made in the order its pages make them (enclosure
    /// checks, settings page, trip countdown) through ProductService wired as App wires it,
    /// against the simulated trip unit. ACBs are played by swapping the Energy refinement in for
    /// the FTDI cable's MCCB one, as the ProductService tests do.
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
            _service.ReadAllDeviceSettingsValues();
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
    }
}
