/*
 * Tests DeviceManager end to end against a fresh DeviceSimulator per test, seeded with register
 * values, whose loopback port goes into FTD2XX_TCP_PORT before any call. Each test reads, writes,
 * sends commands or echoes through the manager, then checks the returned values or the simulator's
 * store, connection flag and echo count. Dispose disconnects before clearing the variable and
 * stopping the simulator.
 */
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using TripUnit;
using Xunit;

namespace Braroren.Selneren.Tests
{
    /// <summary>
    /// Drives DeviceManager as the program creates it: ComApi finds the FTDI stand-in's cable,
    /// whose far end is the simulated device, and the library loads the dictionary and refinement
    /// shipped in Resources.
    /// </summary>
    public sealed class DeviceManagerTests : IDisposable
    {
        private const string PortVariable = "FTD2XX_TCP_PORT";
        private readonly DeviceSimulator _device = new();
        private readonly DeviceManager _manager = new();

        public DeviceManagerTests()
        {
            _device.Set("Trip unit type", 7);
            _device.SetText("Custom Field 1", "MC1234");
            _device.Set("Ir", 250);
            _device.Set("Tr", 1125);
            // Stored under index key "3", which an indexed read whose request value is 3 joins to
            // the same key.
            _device.Set("Setting History Ir", 42, 3);
            // With this unset the manager finds no cable, as the last test shows.
            Environment.SetEnvironmentVariable(PortVariable, _device.Port.ToString());
        }

        public void Dispose()
        {
            // Runs while the simulator still listens, so the disconnect can reach it.
            _manager.Disconnect();
            Environment.SetEnvironmentVariable(PortVariable, null);
            _device.Dispose();
        }

        [Fact]
        public void GetData_ReadsValuesByNameAndAliasFromTheDevice()
        {
            var values = _manager.GetData(["Trip unit type", "Custom Field 1", "Ir", "Tr"]);

            Assert.Equal("LSI", values["Trip unit type"]);
            Assert.Equal("MC1234", values["Custom Field 1"]);
            Assert.Equal(250m, values["Ir"]);
            // The device holds 1125, so Tr is scaled by ten; the write test below stores 2505 for
            // 250.5.
            Assert.Equal(112.5m, values["Tr"]);
        }

        [Fact]
        public void GetIndexedData_ReadsTheValueAtTheGivenIndex()
        {
            var values = _manager.GetIndexedData(["Setting History Ir"], [new("History slot index", 3)]);

            Assert.Equal(42m, values["Setting History Ir"]);
        }

        [Fact]
        public void SetData_WritesValuesThatALaterReadReturns()
        {
            Assert.True(_manager.SetData([new("Ir", 400), new("Tr", 250.5)]));

            // Write frames carry no response data, so each request value lands under the empty
            // index that Get reads.
            Assert.Equal(400, _device.Get("Ir"));
            Assert.Equal(2505, _device.Get("Tr"));
            var values = _manager.GetData(["Ir", "Tr"]);
            Assert.Equal(400m, values["Ir"]);
            Assert.Equal(250.5m, values["Tr"]);
        }

        [Fact]
        public void SendCommand_SendsTheNamedCommandWithItsParameter()
        {
            Assert.True(_manager.SendCommand([new("Log section id", 2)], "Reset Logs Reset Log Section"));

            // The command frame has no response either, so its parameter is stored like a write.
            Assert.Equal(2, _device.Get("Log section id"));
        }

        [Fact]
        public void IsConnected_ConnectsAndEchoesTheDevice()
        {
            Assert.True(_manager.IsConnected());
            Assert.True(_device.Connected);
            // IsConnected both connects and echoes once, so the count is already 1.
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
            // Once disconnected, Echo returns null rather than a failed result.
            Assert.Null(_manager.Echo());
        }

        [Theory]
        [InlineData(new byte[] { 0x02, 0xAA, 0x00 })]
        [InlineData(new byte[] { 0x03, 0xAA, 0xBB, 0x00 })]
        public void GetData_SkipsAShortNoiseFrameBeforeTheAnswer(byte[] noise)
        {
            Assert.True(_manager.IsConnected());
            // Sent to the host: the cases put a one-byte and a two-byte COBS frame ahead of the
            // next answer.
            _device.Noise(noise);

            Assert.Equal(250m, _manager.GetData(["Ir"])["Ir"]);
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
            // Only the frame carrying Ir is refused, so the type in the same call still reads.
            _device.Refuse(0x07, 0x01, 2);

            var values = _manager.GetData(["Trip unit type", "Ir"]);

            Assert.Equal("LSI", values["Trip unit type"]);
            Assert.Equal("KO", values["Ir"]);
        }

        [Fact]
        public void GetData_WithNoCableAttached_ReturnsAnEmptyResult()
        {
            // Cleared after construction, so the cable lookup happens per call; GetData then
            // returns empty instead of throwing.
            Environment.SetEnvironmentVariable(PortVariable, null);

            Assert.Empty(_manager.GetData(["Ir"]));
        }
    }
}
