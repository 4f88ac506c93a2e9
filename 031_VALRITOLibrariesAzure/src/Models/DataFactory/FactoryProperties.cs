/*
 * Holds the factory's provisioning state, version, creation time and public network access. All
 * are strings except CreateTime, which reads as DateTime.MinValue when absent.
 */
using System;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.DataFactory;

public class FactoryProperties
{
    [JsonProperty("provisioningState")]
    public string ProvisioningState { get; set; }

    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("createTime")]
    public DateTime CreateTime { get; set; }

    [JsonProperty("publicNetworkAccess")]
    public string publicNetworkAccess { get; set; }
}
