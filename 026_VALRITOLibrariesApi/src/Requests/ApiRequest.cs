using System.Collections.Generic;

namespace VALRITO.Libraries.Api.Requests
{
    /// <summary>
    /// One request to send: address, method, body (null for none) and extra headers.
    /// </summary>
    public class ApiRequest : IApiRequest
    {
        public string Uri { get; set; }

        public ApiRequestMethod Method { get; set; }

        public string Body { get; set; }

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
    }
}
