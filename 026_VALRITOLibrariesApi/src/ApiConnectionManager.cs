/*
 * Client for an agent API, where each operation is a path under one base URL. Every call goes
 * through SendRequest, which builds the URL, sends JSON with the X-ApiKey header over a fresh
 * WebClientExtension and returns an ApiResponse. A WebException never escapes SendRequest: it is
 * stored in the response with the server's status and body when there is one. IsAlive turns
 * failures into false, Actions rethrows the stored exception, and the Post, Put, Delete and Get
 * helpers hand the response back for the caller to inspect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using VALRITO.Libraries.Api.Extensions;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

namespace VALRITO.Libraries.Api
{
    /// <summary>
    /// Calls the operations of a service or monitoring agent API at {serviceUrl}/{operation},
    /// sending the X-ApiKey header.
    /// </summary>
    public class ApiConnectionManager
    {
        private readonly string _serviceUrl;
        private readonly string _authenticationKey;

        public ApiConnectionManager(string serviceUrl, string authenticationKey)
        {
            _serviceUrl = (serviceUrl ?? string.Empty).TrimEnd('/');
            _authenticationKey = authenticationKey;
        }

        /// <summary>
        /// True only when IsAlive answers true.
        /// </summary>
        public bool IsAlive()
        {
            var response = SendRequest("IsAlive", null, "GET");
            bool isAlive;

            // A JSON answer "\"true\"" is trimmed to true; a failed call, an empty body or any
            // other text gives false.
            return response.Exception == null && bool.TryParse(response.Body?.Trim().Trim('"'), out isAlive) && isAlive;
        }

        /// <summary>
        /// The actions the API offers for a category, read from the items of its Collection+JSON
        /// answer. Throws when the call fails.
        /// </summary>
        public IEnumerable<Action> Actions(string categoryName)
        {
            // The category is escaped for the query string; a null category sends "filter=".
            var response = SendRequest("Actions", "filter=" + Uri.EscapeDataString(categoryName ?? string.Empty), "GET");

            // Rethrows the WebException that SendRequest stored, with its own stack trace.
            if (response.Exception != null)
                throw response.Exception;

            // An empty item list becomes an empty list, not null; a body that fails to parse
            // throws from Json.NET.
            return JsonConvert.DeserializeObject<ApiCollection>(response.Body).ToObject<List<Action>>() ?? new List<Action>();
        }

        public ApiResponse PostAction(string actionName, object actionBody)
        {
            // The body is the Json.NET serialization of actionBody; a null actionBody is sent as
            // the text null.
            return SendRequest(actionName, null, "POST", JsonConvert.SerializeObject(actionBody));
        }

        public ApiResponse PutAction(string actionName, object actionBody)
        {
            return SendRequest(actionName, null, "PUT", JsonConvert.SerializeObject(actionBody));
        }

        public ApiResponse DeleteAction(string actionName, string queryString)
        {
            // Sends an empty body because UploadString is used for every method except GET.
            return SendRequest(actionName, queryString, "DELETE", string.Empty);
        }

        public ApiResponse GetAction(string actionName, string queryString)
        {
            return SendRequest(actionName, queryString, "GET");
        }

        private ApiResponse SendRequest(string operation, string queryString, string method, string data = null)
        {
            var url = _serviceUrl + "/" + operation + (string.IsNullOrEmpty(queryString) ? string.Empty : "?" + queryString);
            // Starts at OK because a successful WebClient call exposes no status; only the catch
            // below overwrites it.
            var response = new ApiResponse { StatusCode = HttpStatusCode.OK };

            try
            {
                using (var client = new WebClientExtension())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers["X-ApiKey"] = _authenticationKey;

                    // Only GET uses DownloadString; every other method string goes through
                    // UploadString with data as the body.
                    response.Body = method == "GET" ? client.DownloadString(new Uri(url)) : client.UploadString(new Uri(url), method, data);
                }
            }
            catch (WebException ex)
            {
                // Only WebException is caught; other exceptions, such as a malformed URL, escape
                // to the caller.
                response.Exception = ex;

                var httpWebResponse = ex.Response as HttpWebResponse;
                // Only HTTP error replies carry a response; timeouts and connection failures leave
                // status OK and body null, with only Exception set.
                if (httpWebResponse != null)
                {
                    response.StatusCode = httpWebResponse.StatusCode;

                    using (var reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        response.Body = reader.ReadToEnd();
                    }
                }
            }

            return response;
        }
    }
}
