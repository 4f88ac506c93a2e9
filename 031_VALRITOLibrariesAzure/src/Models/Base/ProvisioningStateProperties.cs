/*
 * Holds only provisioningState; BaseResourceProperties builds on it.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public class ProvisioningStateProperties
{
    [JsonProperty("provisioningState")]
    public string ProvisioningState { get; set; }
}
