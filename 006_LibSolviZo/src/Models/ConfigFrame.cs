/*
 * Describes one dictionary frame: command and subcommand ids and names, request and response
 * layouts as TramInfo lists with their sizes, and an optional table of extra properties.
 */
using System.Collections;

namespace LibSolviZo.Models
{
    internal class ConfigFrame
    {
        public int cmd_id { get; set; }
        public int scmd_id { get; set; }
        public string category { get; set; }
        public string cmd_name { get; set; }
        public string scmd_name { get; set; }
        public int frame_revision { get; set; }
        public long req_size { get; set; }
        public List<TramInfo> request { get; set; }
        public long resp_size { get; set; }
        public List<TramInfo> response { get; set; }
        public string alias { get; set; }
        public string mode { get; set; }
        public int revision { get; set; }
        public Hashtable lextprop { get; set; }

        /// <summary>
        /// Creates the table on first use; Hashtable.Add then throws ArgumentException for a key
        /// already present and ArgumentNullException for a null key.
        /// </summary>
        public void AddExtProperty(string key, object val)
        {
            if (lextprop == null)
                lextprop = new Hashtable();
            lextprop.Add(key, val);
        }
    }
}
