/*
 * A single name and value string pair, mapped to the JSON keys name and value.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites;

public class NameValue
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}
