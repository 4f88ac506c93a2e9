/*
 * Identity block of type, principalId and tenantId, each read as a plain string.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public class Identity
{
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("principalId")]
    public string PrincipalId { get; set; }

    [JsonProperty("tenantId")]
    public string TenantId { get; set; }
}
