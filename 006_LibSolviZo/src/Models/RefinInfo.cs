/*
 * Holds a refinement's name and version.
 */
using Newtonsoft.Json.Linq;

namespace LibSolviZo.Models
{
    internal class RefinInfo
    {
        public string name { get; set; }
        public InfoVersion version { get; set; }

        /// <summary>
        /// Requires the keys RefinementName and RefinementVersion; the version text is parsed by
        /// InfoVersion.fromJToken.
        /// </summary>
        public static RefinInfo fromJObject(JObject jdata)
        {
            RefinInfo lInfo = new RefinInfo();

            lInfo.name = jdata["RefinementName"].Value<string>();

            lInfo.version = InfoVersion.fromJToken(jdata["RefinementVersion"]);

            return lInfo;
        }
    }
}
