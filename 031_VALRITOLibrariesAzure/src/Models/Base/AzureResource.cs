/*
 * Adds location, tags and kind to the id, name and type of AzureResourceReference; WebSite,
 * Pipeline and Factory all extend it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public class AzureResource : AzureResourceReference, IAzureResource
{
    [JsonProperty("location")]
    public string Location { get; set; }

    [JsonProperty("tags")]
    public Dictionary<string, string> Tags { get; set; }

    [JsonProperty("kind")]
    public string Kind { get; set; }
}
