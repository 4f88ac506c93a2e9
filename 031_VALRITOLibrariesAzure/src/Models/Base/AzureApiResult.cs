/*
 * Internal generic result that pairs a value list of T with the inherited nextLink.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Base;

internal class AzureApiResult<T> : ApiResultNextLink
{
    /// <summary>
    /// The attribute lets Newtonsoft.Json fill this property even though it is not public.
    /// </summary>
    [JsonProperty("value")]
    internal List<T> Value { get; set; }
}
