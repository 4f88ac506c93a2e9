/*
 * Holds the host-level keys read from JSON: one masterKey string plus two name-to-key maps, one
 * for function keys and one for system keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.AppServices.WebSites;

public class HostKeys
{
    [JsonProperty("masterKey")]
    public string MasterKey { get; set; }

    [JsonProperty("functionKeys")]
    public Dictionary<string, string> FunctionKeys { get; set; }

    [JsonProperty("systemKeys")]
    public Dictionary<string, string> SystemKeys { get; set; }
}
