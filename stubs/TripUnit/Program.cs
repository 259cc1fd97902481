// Stand-in for a trip unit at the far end of the FTDI cable (a device is not rebuilt): listens on
// the port given as the first argument, presets the registers named by the further arguments
// ("Register name=value", raw values), prints the port and plays the trip unit until stopped.
using TripUnit;

var device = new DeviceSimulator(int.Parse(args[0]));
foreach (string preset in args.Skip(1))
{
    int at = preset.LastIndexOf('=');
    device.Set(preset[..at], long.Parse(preset[(at + 1)..]));
}
Console.WriteLine($"Trip unit stand-in listening on 127.0.0.1:{device.Port}");
Thread.Sleep(Timeout.Infinite);
