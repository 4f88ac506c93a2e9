/*
 * Root resource shape of id, name and type; derived models parse the subscription and the resource
 * group out of Id.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public class AzureResourceReference : IAzureResourceReference
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}
