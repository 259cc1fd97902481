using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Xunit;

namespace Braroren.Selneren.Tests
{
    /// <summary>
    /// Drives DeviceManager as the program creates it: ComApi finds the FTDI stand-in's cable,
    /// whose far end is the simulated device, and the library loads the dictionary and refinement
    /// the tests write into Resources.
    /// </summary>
    public sealed class DeviceManagerTests : IDisposable
    {
        private const string PortVariable = "FTD2XX_TCP_PORT";
        private readonly DeviceSimulator _device = new(TestDictionary.Registers, TestDictionary.Frames);
        private readonly DeviceManager _manager = new();

        public DeviceManagerTests()
        {
            TestDictionary.WriteResources();
            _device.Set(1, 2);
            _device.SetText(2, "MC1234");
            _device.Set(3, 250);
            _device.Set(4, 1125);
            _device.Set(6, 42, index: 3);
            Environment.SetEnvironmentVariable(PortVariable, _device.Port.ToString());
        }

        public void Dispose()
        {
            _manager.Disconnect();
            Environment.SetEnvironmentVariable(PortVariable, null);
            _device.Dispose();
        }

        [Fact]
        public void GetData_ReadsValuesByNameAndAliasFromTheDevice()
        {
            var values = _manager.GetData(["Trip unit type", "Serial number", "In", "Ir"]);

            Assert.Equal("LSI", values["Trip unit type"]);
            Assert.Equal("MC1234", values["Serial number"]);
            Assert.Equal(250m, values["In"]);
            Assert.Equal(112.5m, values["Ir"]);
        }

        [Fact]
        public void GetIndexedData_ReadsTheValueAtTheGivenIndex()
        {
            var values = _manager.GetIndexedData(["Output contact counter"], [new("Output contact index", 3)]);

            Assert.Equal(42m, values["Output contact counter"]);
        }

        [Fact]
        public void SetData_WritesValuesThatALaterReadReturns()
        {
            Assert.True(_manager.SetData([new("In", 400), new("Ir", 250.5)]));

            Assert.Equal(400, _device.Get(3));
            Assert.Equal(2505, _device.Get(4));
            var values = _manager.GetData(["In", "Ir"]);
            Assert.Equal(400m, values["In"]);
            Assert.Equal(250.5m, values["Ir"]);
        }

        [Fact]
        public void SendCommand_SendsTheNamedCommandWithItsParameter()
        {
            Assert.True(_manager.SendCommand([new("Log section", 2)], "Reset Logs Reset Log Section"));

            Assert.Equal(2, _device.Get(7));
        }

        [Fact]
        public void IsConnected_ConnectsAndEchoesTheDevice()
        {
            Assert.True(_manager.IsConnected());
            Assert.True(_device.Connected);
            Assert.Equal(1, _device.Echoes);

            Assert.True(_manager.Echo().Success);
            Assert.Equal(2, _device.Echoes);
        }

        [Fact]
        public void Disconnect_EndsTheSessionWithTheDevice()
        {
            Assert.True(_manager.IsConnected());

            _manager.Disconnect();

            Assert.False(_device.Connected);
            Assert.Null(_manager.Echo());
        }

        [Fact]
        public void GetData_RejectsAnUnknownAlias()
        {
            var error = Assert.ThrowsAny<Exception>(() => _manager.GetData(["No such value"]));

            Assert.Contains("UNRECOGNIZED_DATA", error.Message);
        }

        [Fact]
        public void GetData_GivesKoForAFrameTheDeviceAnswersWithAnErrorStatus()
        {
            _device.Refuse(0x21, 0x01, 2);

            var values = _manager.GetData(["Trip unit type", "In"]);

            Assert.Equal("LSI", values["Trip unit type"]);
            Assert.Equal("KO", values["In"]);
        }

        [Fact]
        public void GetData_WithNoCableAttached_ReturnsAnEmptyResult()
        {
            Environment.SetEnvironmentVariable(PortVariable, null);

            Assert.Empty(_manager.GetData(["In"]));
        }
    }
}
