/*
 * Describes one register from the configuration dictionary: its type, limits, scaling, unit, bit
 * layout and optional sub-items. It can be built empty, from an XML node or from a JSON object;
 * both non-empty constructors read the same fields through Convertor. SetBasicProperties later
 * lets the attached refinement properties replace the naming and enum fields.
 */
using LibSolviZo.Helpers;
using Newtonsoft.Json.Linq;

namespace LibSolviZo.Models
{
    internal class ConfigRegister
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public object min { get; set; }
        public object max { get; set; }
        public decimal offset { get; set; }
        public decimal res { get; set; }
        public string unit { get; set; }
        public object reg_revision { get; set; }
        public int bit_length { get; set; }
        public string alias { get; set; }
        public long enum_id { get; set; }
        public int enum_index { get; set; }
        public long array_length { get; set; }
        public List<ConfigRegister> items { get; set; }
        public long start_bit { get; set; }
        public bool used { get; set; }
        /// <summary>
        /// Read only by SetBasicProperties; it stays null until it is assigned.
        /// </summary>
        public ConfigRegisterRefiProp refiprops { get; set; }

        public ConfigRegister() { }

        /// <summary>
        /// Every attribute is read without a presence check, so a node missing any of them makes
        /// the constructor throw; the revision comes from the attribute named "revision".
        /// </summary>
        public ConfigRegister(System.Xml.XmlNode aRegNode)
        {
            try
            {
                var lType = aRegNode.Attributes["type"].Value;
                var lRes = aRegNode.Attributes["res"].Value;
                var lOffset = aRegNode.Attributes["offset"].Value;

                this.id = XMLHelper.GetAttributeValue<int>(aRegNode, "id");
                this.name = aRegNode.Attributes["name"].Value;
                this.type = lType;
                this.min = Convertor.ToNumber(aRegNode.Attributes["min"].Value);
                this.max = Convertor.ToNumber(aRegNode.Attributes["max"].Value);
                this.offset = Convertor.ToDecimal(lOffset, 0);
                this.res = Convertor.ToDecimal(lRes, 1);
                this.unit = aRegNode.Attributes["unit"].Value;
                this.reg_revision = Convertor.ToNumber(aRegNode.Attributes["revision"].Value);
                // Convert.ToInt32 parses the text, so "12" gives 12, and text that is not numeric
                // throws FormatException.
                this.bit_length = Convert.ToInt32(aRegNode.Attributes["bit_length"].Value);
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Reads the same fields as the XML constructor, but takes the revision from the
        /// "reg_revision" key and reads id directly as an int; every field is read unconditionally,
        /// so the object must carry each key.
        /// </summary>
        public ConfigRegister(JObject jReg)
        {
            var lType = jReg["type"].Value<string>();
            var lRes = jReg["res"].Value<string>();
            var lOffset = jReg["offset"].Value<string>();

            this.id = jReg["id"].Value<int>();
            this.name = jReg["name"].Value<string>();
            this.type = lType;
            this.min = Convertor.ToNumber(jReg["min"].Value<string>());
            this.max = Convertor.ToNumber(jReg["max"].Value<string>());
            this.offset = Convertor.ToDecimal(lOffset, 0);
            this.res = Convertor.ToDecimal(lRes, 1);
            this.unit = jReg["unit"].Value<string>();
            this.reg_revision = Convertor.ToNumber(jReg["reg_revision"].Value<string>());
            // A JSON null read as a string reaches Convert.ToInt32 as null and gives 0.
            this.bit_length = Convert.ToInt32(jReg["bit_length"].Value<string>());
        }

        /// <summary>
        /// Call this after refiprops is assigned; with no refiprops or no ext_props, nothing
        /// changes. Only the keys name, unit, alias, enum_id and enum_index are applied, and other
        /// keys are ignored, so {"unit": "mV"} replaces unit alone. A null value becomes "" for the
        /// string fields and 0 for the numeric ones, following Convert's handling of null.
        /// </summary>
        public void SetBasicProperties()
        {
            if (refiprops != null && refiprops.ext_props != null)
            {
                foreach (var lProp in refiprops.ext_props)
                {
                    if (lProp.Key == "name")
                        name = Convert.ToString(lProp.Value);
                    if (lProp.Key == "unit")
                        unit = Convert.ToString(lProp.Value);
                    if (lProp.Key == "alias")
                        alias = Convert.ToString(lProp.Value);
                    // enum_id is converted through Int32, so a value outside the int range throws
                    // OverflowException even though the field is a long.
                    if(lProp.Key == "enum_id")
                        enum_id = Convert.ToInt32(lProp.Value);
                    if(lProp.Key == "enum_index")
                        enum_index = Convert.ToInt32(lProp.Value);
                }
            }
        }
    }
}
