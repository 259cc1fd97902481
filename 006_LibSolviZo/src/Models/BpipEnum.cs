/*
 * Links a ConfigEnum to an id and a name.
 */
namespace LibSolviZo.Models
{
    internal class BpipEnum
    {
        public ConfigEnum RefEnum { get; set; }
        public long id { get; set; }
        public string name { get; set; }
    }
}
