/*
 * Holds refinement settings for a register, including the free-form extra properties that
 * ConfigRegister.SetBasicProperties applies.
 */
namespace LibSolviZo.Models
{
    internal class ConfigRegisterRefiProp
    {
        public int revision { get; set; }
        public object min_ref { get; set; }
        public object max_ref { get; set; }
        public string type_api { get; set; }
        public int bit_length_api { get; set; }
        public decimal offset_api { get; set; }
        public decimal res_api { get; set; }
        public Dictionary<string, object> ext_props { get; set; }

        public ConfigRegisterRefiProp()
        {
            // ext_props starts empty so it can be iterated at once, but the setter can still
            // replace it with null.
            ext_props = new Dictionary<string, object>();
        }
    }
}
