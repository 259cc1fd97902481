/*
 * Version of the protocol, built empty or from an InfoVersion; the copy shares the source's list
 * instance.
 */
using Newtonsoft.Json.Linq;

namespace LibSolviZo.Models
{
    internal class ProtocolVersion : InfoVersion
    {
        public ProtocolVersion() : base() { }
        public ProtocolVersion(InfoVersion data)
        {
            str = data.str;
            list = data.list;
        }
    }
}
