/*
 * Sets a JSON Content-Type on the web client, then copies each caller-supplied header onto it,
 * skipping any entry whose key or value is null or empty.
 */
using VALRITO.Libraries.Api.Extensions;
using System.Collections.Generic;
using System.Net;

namespace VALRITO.Libraries.CloudHub.Extenstions
{
    public static class MyExtenstions
    {
        public static void AddCustomHeadersWithDefaultJsonContentType(this WebClientExtension webclient, Dictionary<string, string> headers)
        {
            webclient.Headers[HttpRequestHeader.ContentType] = "application/json";
            // A null dictionary throws here; an empty one leaves only the JSON content type set.
            foreach (var header in headers)
            {
                if (!string.IsNullOrEmpty(header.Key) && !string.IsNullOrEmpty(header.Value))
                {
                    webclient.Headers.Add(header.Key, header.Value);
                }
            }
        }
    }
}
