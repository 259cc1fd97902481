/*
 * Names a category by id and holds a list of int frame values.
 */
namespace LibSolviZo.Models
{
    internal class ConfigCategory
    {
        public string name { get; set; }
        public long id { get; set; }
        public List<int> frames { get; set; }
    }
}
