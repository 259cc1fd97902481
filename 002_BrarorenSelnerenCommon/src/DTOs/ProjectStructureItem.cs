/*
 * Describes one item of a project structure for Newtonsoft.Json: two names, two flags, a level,
 * several integer ids and an optional ParentId.
 */
using Newtonsoft.Json;
using System;

namespace Braroren.Selneren.Common.DTOs
{
    public class ProjectStructureItem
    {
        /// <summary>
        /// Each JsonProperty name equals its property name, so renaming a C# property keeps the
        /// JSON key unchanged.
        /// </summary>
        [JsonProperty("StructureNodeName")]
        public String StructureNodeName { get; set; }

        [JsonProperty("StructureNodeLabel")]
        public String StructureNodeLabel { get; set; }

        [JsonProperty("IsSubdivision")]
        public bool IsSubdivision { get; set; }

        [JsonProperty("IsLocation")]
        public bool IsLocation { get; set; }

        [JsonProperty("Level")]
        public int Level { get; set; }

        [JsonProperty("Identifier")]
        public int Identifier { get; set; }

        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("IdentifierHagercad")]
        public int IdentifierHagercad { get; set; }

        /// <summary>
        /// Nullable, so an item may have no parent. The other integers stay 0 when absent from the
        /// JSON.
        /// </summary>
        [JsonProperty("ParentId")]
        public int? ParentId { get; set; }
    }
}
