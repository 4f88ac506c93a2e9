using System.Collections.Generic;

namespace VALRITO.Libraries.Api.Requests
{
    /// <summary>
    /// One request to send: address, method, body and extra headers.
    /// </summary>
    public interface IApiRequest
    {
        string Uri { get; set; }

        ApiRequestMethod Method { get; set; }

        string Body { get; set; }

        Dictionary<string, string> Headers { get; set; }
    }
}
