/*
 * Maps a tag's JSON id, name, type and nested properties. The properties hold only a display name.
 */
using Newtonsoft.Json;
using System;

namespace VALRITO.Libraries.Azure.Models.ApiManagementServices
{
    public class TagContract
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("properties")]
        public Properties Properties { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// This class is declared at namespace level, so any code in this namespace that names
    /// Properties gets this type.
    /// </summary>
    public class Properties
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }
}
