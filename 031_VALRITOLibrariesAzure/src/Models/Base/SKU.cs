/*
 * SKU name, tier and capacity; capacity is read as a string, not as a number.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public class SKU
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("tier")]
    public string Tier { get; set; }

    [JsonProperty("capacity")]
    public string Capacity { get; set; }
}
