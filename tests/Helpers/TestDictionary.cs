using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using LibSolviZo;

namespace Braroren.Selneren.Tests.Helpers
{
    /// <summary>
    /// One register: Bits is the width of one item, Length the item count of an array.
    /// </summary>
    public record Reg(int Id, string Name, string Type, int Bits, string Alias = null, string Res = "1", int EnumId = 0, int Length = 0)
    {
        public int Bytes => Bits / 8 * Math.Max(Length, 1);
    }

    /// <summary>
    /// One command/subcommand pair; its request and response hold the listed registers one after
    /// the other from bit 0.
    /// </summary>
    public record Frame(int Cmd, int Scmd, string CmdName, string ScmdName, int[] Request, int[] Response);

    /// <summary>
    /// The small dictionary the tests share with the simulated device, and a writer that stores it
    /// and its refinements where the program looks for them, in the format Parser reads:
    /// AES-encrypted XML.
    /// </summary>
    public static class TestDictionary
    {
        public const string Version = "1.2.0";

        public static readonly Reg[] Registers =
        {
            new(1, "Trip unit type", "enum", 8, EnumId: 1),
            new(2, "Serial number", "array", 8, Length: 6),
            new(3, "Rated current", "unsigned", 16, Alias: "In"),
            new(4, "Long time pickup", "unsigned", 16, Alias: "Ir", Res: "0.1"),
            new(5, "Output contact index", "unsigned", 8),
            new(6, "Output contact counter", "unsigned", 32),
            new(7, "Log section", "unsigned", 8),
        };

        public static readonly (string Name, int Value)[] TripUnitTypes = { ("LSI", 2), ("LSIG", 3) };

        public static readonly Frame[] Frames =
        {
            new(0x10, 0x01, "Identification", "Read identification", [], [1, 2]),
            new(0x21, 0x01, "Protection", "Read protection", [], [3, 4]),
            new(0x21, 0x02, "Protection", "Write protection", [3, 4], []),
            new(0x30, 0x05, "Counters", "Read output contact counter", [5], [5, 6]),
            new(0x4A, 0x01, "Reset Logs", "Reset Log Section", [7], []),
        };

        private static bool _written;

        /// <summary>
        /// Writes the dictionary and the refinements into the Resources folder beside the test
        /// assembly, where Common's Utils points the program.
        /// </summary>
        public static void WriteResources()
        {
            if (_written) return;
            string folder = Braroren.Selneren.Common.Utils.RessourcesFolder;
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Braroren.Selneren.Common.Utils.DictFile, Encrypt(DictionaryXml()));
            foreach (string file in new[] { Braroren.Selneren.Common.Utils.RefinmentMCCBFile, Braroren.Selneren.Common.Utils.RefinmentBasicFile, Braroren.Selneren.Common.Utils.RefinmentEnergyFile })
                File.WriteAllBytes(file, Encrypt(RefinementXml(Path.GetFileNameWithoutExtension(file))));
            _written = true;
        }

        private static XAttribute A(string name, object value) => new(name, value);

        private static string Hex(int id) => $"{id:X2}";

        public static string DictionaryXml() => new XElement("dictionary", A("version", Version), A("protocol_version", "1.0.0"),
            new XElement("enums_definition", new XElement("enum", A("id", 1), A("type_name", "trip_unit_type"), A("name", "Trip unit type"), A("enum_type", "string"),
                TripUnitTypes.Select(v => new XElement("value", A("tag", v.Name), A("name", v.Name), v.Value)))),
            new XElement("registers_definition", Registers.Select(r => new XElement("register", A("id", r.Id), A("name", r.Name), A("type", r.Type),
                A("min", 0), A("max", uint.MaxValue), A("offset", 0), A("res", r.Res), A("unit", "N/A"), A("revision", 1), A("bit_length", r.Bits),
                r.Alias == null ? null : A("alias", r.Alias), r.EnumId == 0 ? null : A("enum_id", r.EnumId), r.Length == 0 ? null : A("array_length", r.Length)))),
            new XElement("frames_definition", Frames.GroupBy(f => f.Cmd).Select(g => new XElement("category", A("id", g.Key), A("name", g.First().CmdName),
                new XElement("command", A("id", Hex(g.Key)), A("name", g.First().CmdName), g.Select(f => new XElement("subcommand",
                    A("id", Hex(f.Scmd)), A("name", f.ScmdName), A("revision", 1), A("alias", $"{f.CmdName} {f.ScmdName}".ToLower()),
                    Layout("request", f.Request), Layout("response", f.Response)))))))).ToString();

        private static XElement Layout(string name, int[] registers)
        {
            var layout = new XElement(name);
            int bit = 0;
            foreach (Reg r in registers.Select(id => Registers.Single(r => r.Id == id)))
            {
                layout.Add(new XElement("register", A("id", r.Id), A("start_bit", bit)));
                bit += r.Bytes * 8;
            }
            layout.Add(A("data_size", bit / 8));
            return layout;
        }

        public static string RefinementXml(string name) => new XElement("refinement", A("name", name), A("version", "1.0.0"),
            new XElement("dictionary", A("version", Version)),
            new XElement("registers", Registers.Select(r => new XElement("register", A("id", r.Id), A("revision", 1), A("reg_revision", 1), A("min", "default"), A("max", "default")))),
            new XElement("frames", Frames.Select(f => new XElement("frame", A("cmd_id", Hex(f.Cmd)), A("scmd_id", Hex(f.Scmd)),
                A("revision", 1), A("frame_revision", 1), A("mode", f.Response.Length > 0 ? "GET" : "SET"))))).ToString();

        /// <summary>
        /// Encrypts with the key and IV Parser decrypts with (its private constants).
        /// </summary>
        private static byte[] Encrypt(string xml)
        {
            Type parser = typeof(BCL_API).Assembly.GetType("LibSolviZo.Components.Parser");
            string Constant(string field) => (string)parser.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            using Aes aes = Aes.Create();
            aes.Key = Encoding.ASCII.GetBytes(Constant("_key"));
            aes.IV = Encoding.ASCII.GetBytes(Constant("_iv"));
            byte[] plain = Encoding.UTF8.GetBytes(xml);
            return aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
        }
    }
}
