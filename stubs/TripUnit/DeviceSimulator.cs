// Stand-in for the trip unit at the far end of the FTDI cable (a device is not rebuilt): it plays
// the device's side of the link on a loopback TCP port, which the FTDI stand-in relays to.
using System.Net;
using System.Net.Sockets;

namespace TripUnit
{
    /// <summary>
    /// Plays the trip unit at the far end of the FTDI stand-in's cable, on a loopback TCP port
    /// (the given one, or any free one).
    /// Link frames are COBS(header, payload, CRC-16 big-endian) then 0x00; each data frame is
    /// acknowledged and answered: connect C0 with C1, echo C2 with C3, data C4 with
    /// [cmd, scmd|0x80, status, data]; disconnect C5 ends the session. Register values live in a
    /// store keyed by register id and index (the request values of an indexed read, joined by "/";
    /// empty otherwise); frames whose answer carries no data store their request values unindexed
    /// and, when they carry more than one, also under the first one's value (an index and its
    /// settings).
    /// A register nothing has set reads as its dictionary minimum.
    /// </summary>
    public sealed class DeviceSimulator : IDisposable
    {
        private const byte DevicePid = 1;
        private readonly TcpListener _listener;
        private readonly Dictionary<int, Reg> _registers;
        private readonly Frame[] _frames;
        private readonly Dictionary<(int Reg, string Index), byte[]> _store = new();
        private readonly Dictionary<(int Cmd, int Scmd), byte> _refusals = new();
        private readonly List<(int Cmd, int Scmd)> _received = new();
        private readonly List<(int Reg, byte[] Value)> _writes = new();
        private Socket _client;
        private int _frameId;

        public bool Connected { get; private set; }
        public int Echoes { get; private set; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public DeviceSimulator(int port = 0)
        {
            _listener = new(IPAddress.Loopback, port);
            _registers = TripUnitDictionary.Registers.ToDictionary(r => r.Id);
            _frames = TripUnitDictionary.Frames;
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Set(string name, long value, params long[] index) => Store(TripUnitDictionary.Id(name), Key(index), BitConverter.GetBytes(value));

        public void SetText(string name, string text, params long[] index) => Store(TripUnitDictionary.Id(name), Key(index), text.Select(c => (byte)c).ToArray());

        public long Get(string name, params long[] index)
        {
            lock (_store)
                return ToLong(_store[(TripUnitDictionary.Id(name), Key(index))]);
        }

        private static string Key(IEnumerable<long> index) => string.Join("/", index);

        public string GetText(string name)
        {
            lock (_store)
                return new string(_store[(TripUnitDictionary.Id(name), "")].TakeWhile(b => b != 0).Select(b => (char)b).ToArray());
        }

        /// <summary>
        /// The raw values written to this register, oldest first.
        /// </summary>
        public long[] Writes(string name)
        {
            lock (_store) return _writes.Where(w => w.Reg == TripUnitDictionary.Id(name)).Select(w => ToLong(w.Value)).ToArray();
        }

        /// <summary>
        /// Whether the device received the frame with this command and subcommand.
        /// </summary>
        public bool Received(int cmd, int scmd)
        {
            lock (_store) return _received.Contains((cmd, scmd));
        }

        private static long ToLong(byte[] bytes) => BitConverter.ToInt64(bytes.Concat(new byte[8]).Take(8).ToArray());

        /// <summary>
        /// The device answers this frame with the given non-zero status and no data.
        /// </summary>
        public void Refuse(int cmd, int scmd, byte status)
        {
            lock (_store) _refusals[(cmd, scmd)] = status;
        }

        /// <summary>
        /// Puts these bytes on the line as they are, as noise on the cable would.
        /// </summary>
        public void Noise(params byte[] bytes) => _client.Send(bytes);

        private void Store(int reg, string index, byte[] bytes)
        {
            lock (_store) _store[(reg, index)] = bytes.Concat(new byte[_registers[reg].Bytes]).Take(_registers[reg].Bytes).ToArray();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    using Socket client = _listener.AcceptSocket();
                    _client = client;
                    Serve(client);
                }
            }
            catch (Exception)
            {
                // Dispose stopped the listener or closed the client.
            }
        }

        private void Serve(Socket client)
        {
            var frame = new List<byte>();
            var buffer = new byte[256];
            try
            {
                for (int n; (n = client.Receive(buffer)) > 0;)
                {
                    foreach (byte b in buffer.Take(n))
                    {
                        if (b != 0) { frame.Add(b); continue; }
                        if (frame.Count > 0) OnFrame(client, CobsDecode(frame));
                        frame.Clear();
                    }
                }
            }
            catch (SocketException)
            {
            }
        }

        private void OnFrame(Socket client, byte[] frame)
        {
            if (frame.Length < 3 || Crc16(frame[..^2]) != (frame[^2] << 8 | frame[^1]) || (frame[0] & 0xE0) != 0x20)
                return;
            // The answer is worked out before the ack goes out, so the host sees its effect.
            byte[] answer = OnPacket(frame[1..^2]);
            Send(client, 0x80 | (frame[0] & 0x1F), []);
            if (answer != null)
                Send(client, 0x20 | (_frameId++ & 3), answer);
        }

        private byte[] OnPacket(byte[] packet)
        {
            byte address = (byte)(DevicePid | (packet[1] & 0x0F) << 4);
            switch (packet[0])
            {
                case 0xC0:
                    Connected = true;
                    // Takes the host's attributes, packet size and timings as they are.
                    return [0xC1, address, .. packet[4..9]];
                case 0xC2:
                    Echoes++;
                    return [0xC3, address];
                case 0xC4:
                    return [0xC4, address, .. Answer(packet[2..])];
                case 0xC5:
                    Connected = false;
                    return null;
                default:
                    return null;
            }
        }

        private byte[] Answer(byte[] request)
        {
            byte[] head = [request[0], (byte)(request[1] | 0x80)];
            Frame frame = _frames.FirstOrDefault(f => f.Cmd == request[0] && f.Scmd == request[1]);
            if (frame == null)
                return [.. head, 4];
            lock (_store)
            {
                _received.Add((frame.Cmd, frame.Scmd));
                if (_refusals.TryGetValue((frame.Cmd, frame.Scmd), out byte status))
                    return [.. head, status];
                var values = new Dictionary<int, byte[]>();
                int at = 2;
                foreach (int reg in frame.Request)
                {
                    values[reg] = request[at..(at + _registers[reg].Bytes)];
                    at += _registers[reg].Bytes;
                }
                if (frame.Response.Length == 0)
                {
                    foreach (var value in values)
                    {
                        _writes.Add((value.Key, value.Value));
                        _store[(value.Key, "")] = value.Value;
                        if (values.Count > 1 && value.Key != frame.Request[0])
                            _store[(value.Key, Key([ToLong(values[frame.Request[0]])]))] = value.Value;
                    }
                    return [.. head, 0];
                }
                string index = Key(frame.Request.Select(reg => ToLong(values[reg])));
                return [.. head, 0, .. frame.Response.SelectMany(reg => values.TryGetValue(reg, out byte[] v) ? v
                    : _store.TryGetValue((reg, index), out v) ? v : Initial(_registers[reg]))];
            }
        }

        private static byte[] Initial(Reg reg) => BitConverter.GetBytes(reg.Length > 0 ? 0 : reg.Min).Concat(new byte[reg.Bytes]).Take(reg.Bytes).ToArray();

        private static void Send(Socket client, int header, byte[] payload)
        {
            byte[] body = [(byte)header, .. payload];
            ushort crc = Crc16(body);
            client.Send([.. CobsEncode([.. body, (byte)(crc >> 8), (byte)crc]), 0]);
        }

        private static List<byte> CobsEncode(byte[] data)
        {
            var output = new List<byte> { 0 };
            int code = 0;
            foreach (byte b in data)
            {
                if (b != 0) { output.Add(b); continue; }
                output[code] = (byte)(output.Count - code);
                code = output.Count;
                output.Add(0);
            }
            output[code] = (byte)(output.Count - code);
            return output;
        }

        private static byte[] CobsDecode(List<byte> data)
        {
            var output = new List<byte>();
            for (int i = 0; i < data.Count;)
            {
                int code = data[i++];
                for (int j = 1; j < code && i < data.Count; j++) output.Add(data[i++]);
                if (i < data.Count) output.Add(0);
            }
            return output.ToArray();
        }

        /// <summary>
        /// CRC-16, polynomial 0x8005 reflected (0xA001), initial value 0.
        /// </summary>
        private static ushort Crc16(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }

        public void Dispose()
        {
            _listener.Stop();
            _client?.Close();
        }
    }
}
