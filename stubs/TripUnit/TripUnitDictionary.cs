// Part of the trip unit stand-in: the register and frame model it plays, read from the plain
// dictionary.
using System.Globalization;
using System.Xml.Linq;

namespace TripUnit
{
    /// <summary>
    /// One register: Bits is the width of one item, Length the item count of an array; Min is the
    /// raw value the device holds before anything sets it.
    /// </summary>
    public record Reg(int Id, string Name, int Bits, int Length = 0, long Min = 0)
    {
        public int Bytes => Bits / 8 * Math.Max(Length, 1);
    }

    /// <summary>
    /// One command/subcommand pair; its request and response hold the listed registers one after
    /// the other from bit 0.
    /// </summary>
    public record Frame(int Cmd, int Scmd, int[] Request, int[] Response);

    /// <summary>
    /// The register and frame model of the shipped dictionary, read from its plain XML source
    /// (stubs/TripUnit/dictionary.xml, copied beside the assembly).
    /// </summary>
    public static class TripUnitDictionary
    {
        private static readonly XElement Root = XElement.Load(Path.Join(AppContext.BaseDirectory, "dictionary.xml"));

        public static readonly Reg[] Registers = Root.Element("registers_definition").Elements("register").Select(r => new Reg(
            (int)r.Attribute("id"), (string)r.Attribute("name"), (int)r.Attribute("bit_length"), (int?)r.Attribute("array_length") ?? 0,
            (long)((decimal.Parse((string)r.Attribute("min"), CultureInfo.InvariantCulture) - decimal.Parse((string)r.Attribute("offset"), CultureInfo.InvariantCulture))
                / decimal.Parse((string)r.Attribute("res"), CultureInfo.InvariantCulture)))).ToArray();

        public static readonly Frame[] Frames = Root.Element("frames_definition").Descendants("subcommand").Select(s => new Frame(
            Hex(s.Parent.Attribute("id")), Hex(s.Attribute("id")), Layout(s.Element("request")), Layout(s.Element("response")))).ToArray();

        private static int Hex(XAttribute id) => Convert.ToInt32((string)id, 16);

        private static int[] Layout(XElement part) =>
            part.Elements("register").OrderBy(r => (int)r.Attribute("start_bit")).Select(r => (int)r.Attribute("id")).ToArray();

        /// <summary>
        /// The id of the register with this name.
        /// </summary>
        public static int Id(string name) => Registers.Single(r => r.Name == name).Id;
    }
}
