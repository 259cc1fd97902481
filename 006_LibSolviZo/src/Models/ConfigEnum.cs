/*
 * Holds one enumeration definition from the dictionary together with its list of named values.
 */
using Newtonsoft.Json.Linq;

namespace LibSolviZo.Models
{
    internal class ConfigEnum
    {
        public long id { get; set; }
        public string type_name { get; set; }
        public string name { get; set; }
        public string enum_type { get; set; }
        public List<ConfigEnumValue> values { get; set; }

        /// <summary>
        /// Serializes the whole object to JSON and compares the property whose name matches
        /// aSearchKey exactly; for example, ("id", 3) is true only when id is 3, and an unknown key
        /// gives false.
        /// </summary>
        public bool CheckKeyValue(string aSearchKey, int aSearchValue)
        {
            JObject lJSon = JObject.FromObject(this);
            if (lJSon.TryGetValue(aSearchKey, out var lTkn))
            {
                if (lTkn.Value<int>() == aSearchValue)
                    return true;
            }
            return false;
        }
    }
}
