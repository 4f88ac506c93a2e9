/*
 * Sends authenticated JSON GET and POST requests to an HTTP API whose base address is fixed at
 * construction, and reports the outcome as an ApiResponse instead of throwing on web errors.
 * GetRequest and PostRequest append a relative path to the base and pass it to SendRequest.
 * SendRequest sets up a WebClientExtension with Basic credentials, an optional timeout, UTF-8
 * encoding and a JSON content type. A WebException becomes an ApiResponse carrying the exception,
 * the HTTP status and, when readable, the error body; other exceptions propagate to the caller.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Extensions;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace VALRITO.Libraries.RabbitMQ.Utils.Managers
{
    public class RabbitMQConnectionManager
    {
        private readonly string userName;
        private readonly string password;
        private readonly string APIUri;

        public RabbitMQConnectionManager(string userName, string password, string APIUri)
        {
            this.userName = userName;
            this.password = password;
            // Makes the base end in a slash, so "api" plus "queues" gives "api/queues"; a null
            // APIUri throws here.
            this.APIUri = APIUri.EndsWith("/") ? APIUri : APIUri + "/";

            Timeout = null;
        }

        /// <summary>
        /// Given in seconds; null leaves the client's own default timeout in place.
        /// </summary>
        public int? Timeout { get; set; }

        public ApiResponse GetRequest(string requestUri)
        {
            var url = APIUri + requestUri;

            return SendRequest(url, null, "GET");
        }

        public ApiResponse PostRequest(string requestUri, string data)
        {
            var url = APIUri + requestUri;

            return SendRequest(url, data, "POST");
        }

        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            // Starts as OK and only the WebException path changes it, so any successful reply
            // reports OK whatever 2xx code the server sent.
            var response = new ApiResponse()
            {
                StatusCode = HttpStatusCode.OK
            };

            try
            {
                using (WebClientExtension client = new WebClientExtension())
                {
                    // Time in milliseconds
                    if (Timeout != null)
                    {
                        // Converts seconds to milliseconds, so 30 becomes 30000.
                        client.Timeout = ((int)Timeout) * 1000;
                    }

                    client.Encoding = Encoding.UTF8;

                    client.Headers[HttpRequestHeader.ContentType] = "application/json";

                    // Encoding.ASCII turns non-ASCII characters in the user name or password into
                    // '?' before Base64 encoding.
                    string credentials = Convert.ToBase64String(
                        Encoding.ASCII.GetBytes(userName + ":" + password)
                    );
                    client.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;

                    if (string.Compare(method, "GET") == 0)
                    {
                        response.Body = client.DownloadString(new Uri(requestUri));
                    }
                    else if (string.Compare(method, "POST") == 0 || string.Compare(method, "PUT") == 0)
                    {
                        // UploadString does not accept a null string, so a missing payload is sent
                        // as an empty body.
                        if (data == null)
                        {
                            data = "";
                        }

                        response.Body = client.UploadString(new Uri(requestUri), method, data);
                    }
                    else
                    {
                        // This plain Exception is not a WebException, so it escapes the catch
                        // below.
                        throw new Exception("Method '" + method + "' is not implemented!");
                    }
                }
            }
            catch (WebException ex)
            {
                // Get the WebResponse from the Exception
                HttpWebResponse exResponse = (HttpWebResponse)ex.Response;

                // Callers treat a non-null Exception as the failure signal.
                response.Exception = ex;

                // Get the content of the WebResponse
                if (exResponse != null && exResponse.ContentLength > 0)
                {
                    // The body is read only when the server declared a positive length; read
                    // errors are swallowed so the status code is still reported.
                    try
                    {
                        var enc = Encoding.GetEncoding("UTF-8");
                        StreamReader loResponseStream = new StreamReader(exResponse.GetResponseStream(), enc);
                        response.Body = loResponseStream.ReadToEnd();
                        loResponseStream.Close();
                    }
                    catch
                    {
                    }
                }

                // With no response at all, StatusCode stays OK, so failure must be detected
                // through Exception rather than the status.
                if (exResponse != null)
                {
                    response.StatusCode = exResponse.StatusCode;
                }
            }

            return response;
        }
    }
}
