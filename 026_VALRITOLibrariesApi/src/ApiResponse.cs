using System;
using System.Net;

namespace VALRITO.Libraries.Api
{
    /// <summary>
    /// The outcome of one HTTP call: status, body text and the exception when the call failed.
    /// Callers test Exception for failure; StatusCode stays as set when no HTTP reply came.
    /// </summary>
    public class ApiResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Body { get; set; }

        public Exception Exception { get; set; }
    }
}
