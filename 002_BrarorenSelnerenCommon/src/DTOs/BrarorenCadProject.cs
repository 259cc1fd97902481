/*
 * Holds a project's name, timestamp text, structure and product lists and two note strings for
 * Newtonsoft JSON, plus a Hash key built from name and timestamp.
 */
using System.Collections.Generic;
using Braroren.Selneren.UI.DTOs;
using Newtonsoft.Json;

namespace Braroren.Selneren.Common.DTOs
{
    public class BrarorenCadProject
    {
        public string ProjectName { get; set; }
        public string CurrentDateAndTime { get; set; }

        [JsonProperty("ProjectStructure")]
        public List<ProjectStructureItem> ProjectStructure { get; set; }

        [JsonProperty("ProductInformations")]
        public List<ProductInformationItem> ProductInformations { get; set; }
        [JsonProperty("Notes")]
        public string Notes { get; set; }
        [JsonProperty("NotesTesting")]
        public string NotesTesting { get; set; }

        /// <summary>
        /// Hash is computed on every read and has no setter, so Json.NET writes it out but cannot
        /// fill it from incoming JSON.
        /// </summary>
        [JsonProperty("Hash")]
        public string Hash => GetHash();

        public string GetHash()
        {
            // Returns null unless both parts are set; otherwise it trims each part and joins them
            // with a tilde, so " Site " and "t1 " give "Site~t1".
            if (ProjectName == null || CurrentDateAndTime == null) return null;
            return ProjectName?.Trim() + "~" + CurrentDateAndTime?.Trim();
        }
    }
}
