/*
 * Abstract base that carries the nextLink string of a paged JSON result.
 */
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

public abstract class ApiResultNextLink : IApiResultNextLink
{
    [JsonProperty("nextLink")]
    public string NextLink { get; set; }
}
