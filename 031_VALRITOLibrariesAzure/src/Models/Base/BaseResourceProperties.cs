/*
 * Adds created and changed times and a state string to the provisioningState inherited from
 * ProvisioningStateProperties.
 */
using System;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public class BaseResourceProperties : ProvisioningStateProperties
{
    [JsonProperty("createdTime")]
    public DateTime CreatedTime { get; set; }

    [JsonProperty("changedTime")]
    public DateTime ChangedTime { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }
}
