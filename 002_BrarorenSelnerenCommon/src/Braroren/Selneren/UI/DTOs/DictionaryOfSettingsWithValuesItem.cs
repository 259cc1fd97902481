/*
 * Holds one set of protection settings as strings. Json.NET maps each property to its JSON key,
 * and many keys carry spaces and a unit, as in "In (A)" or "tr (s)". Each property is marked with
 * a default of null, which Json.NET consults only when a serializer's default-value handling is
 * set to ignore or populate defaults. ProductInformationItem uses this type twice, once for the
 * read settings and once for the commissioned settings, and reads In_A to build its display text.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Braroren.Selneren.UI.DTOs
{
    public class DictionaryOfSettingsWithValuesItem
    {
        /// <summary>
        /// ProductInformationItem.ProductDisplayDescription shows this value followed by " A"
        /// whenever it is not null or empty.
        /// </summary>
        [JsonProperty(PropertyName = "In (A)")]
        [DefaultValue(null)]
        public string In_A { get; set; }

        /// <summary>
        /// This is a separate key from "In (A)", so a JSON object may hold both and each binds to
        /// its own property.
        /// </summary>
        [JsonProperty(PropertyName = "In")]
        [DefaultValue(null)]
        public string In { get; set; }

        [JsonProperty(PropertyName = "Ir (A)")]
        [DefaultValue(null)]
        public string Ir_A { get; set; }

        [JsonProperty(PropertyName = "Ir1")]
        [DefaultValue(null)]
        public string Ir1 { get; set; }

        [JsonProperty(PropertyName = "Ir2")]
        [DefaultValue(null)]
        public string Ir2 { get; set; }

        [JsonProperty(PropertyName = "Ir Max")]
        [DefaultValue(null)]
        public string IrMax { get; set; }

        [JsonProperty(PropertyName = "tr (s)")]
        [DefaultValue(null)]
        public string Tr { get; set; }

        [JsonProperty(PropertyName = "Isd")]
        [DefaultValue(null)]
        public string Isd { get; set; }

        [JsonProperty(PropertyName = "tsd (s)")]
        [DefaultValue(null)]
        public string Tsd { get; set; }

        [JsonProperty(PropertyName = "Ii")]
        [DefaultValue(null)]
        public string Ii { get; set; }

        [JsonProperty(PropertyName = "Ig")]
        [DefaultValue(null)]
        public string Ig { get; set; }

        [JsonProperty(PropertyName = "tg (s)")]
        [DefaultValue(null)]
        public string Tg { get; set; }

        [JsonProperty(PropertyName = "IN (%)")]
        [DefaultValue(null)]
        public string In_proc { get; set; }
    }
}
