/*
 * Holds a display name and description, mapped from camelCase JSON keys onto PascalCase
 * properties.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models
{
    public class BaseProperties
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
