/*
 * Version of the dictionary, built empty or from an InfoVersion; the copy shares the source's list
 * instance rather than duplicating it.
 */
using Newtonsoft.Json.Linq;

namespace LibSolviZo.Models
{
    internal class DictionaryVersion : InfoVersion
    {
        public DictionaryVersion() : base() { }
        public DictionaryVersion(InfoVersion data)
        {
            str = data.str;
            list = data.list;
        }
    }
}
