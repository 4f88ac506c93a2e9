/*
 * Extends AzureResource with managedBy and with created and changed times; these non-nullable
 * DateTime fields hold DateTime.MinValue when their keys are absent.
 */
using System;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public class AzureResourceExpanded : AzureResource
{
    [JsonProperty("managedBy")]
    public string ManagedBy { get; set; }

    [JsonProperty("changedTime")]
    public DateTime ChangedTime { get; set; }

    [JsonProperty("createdTime")]
    public DateTime CreatedTime { get; set; }
}
