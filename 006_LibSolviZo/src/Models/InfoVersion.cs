/*
 * Holds a version both as text and as a list of integers.
 */
using LibSolviZo.Helpers;
using Newtonsoft.Json.Linq;

namespace LibSolviZo.Models
{
    internal class InfoVersion
    {
        public string str { get; set; }
        public List<int> list { get; set; }

        /// <summary>
        /// Reads the token as a string and passes that text, such as "1.2.3", to
        /// Convertor.ToListInt with '.' as the separator.
        /// </summary>
        public static InfoVersion fromJToken(JToken jdata)
        {
            InfoVersion lInfo = new InfoVersion();
            lInfo.str = jdata.Value<string>();
            lInfo.list = Convertor.ToListInt(lInfo.str, '.');
            return lInfo;
        }
    }
}
