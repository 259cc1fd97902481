/*
 * One entry of an enumeration: an integer value, a name and a tag.
 */
namespace LibSolviZo.Models
{
    internal class ConfigEnumValue
    {
        public int val { get; set; }
        public string name { get; set; }
        public string tag { get; set; }
    }
}
