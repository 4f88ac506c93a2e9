/*
 * Sends JSON GET and POST calls to a fixed admin API base address. Each call is authenticated with
 * a cached bearer token or, when no token can be obtained, with basic credentials. Callers pass a
 * path relative to the base, and SendRequest builds a new client for each call and asks GetToken
 * for a token. HTTP errors come back inside the returned ApiResponse rather than being thrown. The
 * token and its expiry are instance state, so one manager reuses a token across calls until it is
 * 23 hours old.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Extensions;
using VALRITO.Libraries.CloudHub.Model;
using Flurl;
using Newtonsoft.Json;

namespace VALRITO.Libraries.CloudHub.Managers
{
    public class CloudHubMqConnectionManager
    {
        private readonly string _userName;
        private readonly string _password;
        private readonly string _environment;
        private readonly string _environmentId;
        private readonly string _fullUserName;

        /// <summary>
        /// Holds the cached bearer token. Null means there is no valid token, which makes GetToken
        /// log in again.
        /// </summary>
        private string _access_token = null;
        public string _baseUri = "https://anypoint.mulesoft.com/mq/admin/api/v1/";
        /// <summary>
        /// Starts at MinValue so the first GetToken call always treats the cache as expired.
        /// </summary>
        private DateTime _access_token_expires = DateTime.MinValue;

        public CloudHubMqConnectionManager(string userName, string password, string organizationId, string environment, string environmentId)
        {
            Timeout = null;
            _userName = userName;
            _password = password;

            _environment = environment;
            _environmentId = environmentId;

            // Builds the basic-auth user name. User "ops" with environment "prod" becomes
            // "ops@prod"; with a null environment the bare user name is used.
            _fullUserName = _environment == null ? _userName : _userName + "@" + _environment;
        }

        /// <summary>
        /// Per-request timeout in seconds. Null leaves the client's default.
        /// </summary>
        public int? Timeout { get; set; }

        public ApiResponse GetRequest(string requestUri)
        {
            var fullUri = _baseUri + requestUri;
            return SendRequest(fullUri, null, "GET");
        }

        public ApiResponse PostRequest(string requestUri, string data)
        {
            var fullUri = _baseUri + requestUri;

            return SendRequest(fullUri, data, "POST");
        }

        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            // The status starts as OK and is replaced only when a WebException carries a response.
            // A failure with no response keeps OK but has Exception set.
            var response = new ApiResponse { StatusCode = HttpStatusCode.OK };
            try
            {
                using (var webClient = new WebClientExtension())
                {
                    if (Timeout != null)
                    {
                        webClient.Timeout = (int)Timeout * 1000;
                    }
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    if (_environmentId != null)
                    {
                        webClient.Headers.Add("X-ANYPNT-ENV-ID", _environmentId);
                    }
                    string access_token;
                    // If no token can be had, this falls back to basic auth: the full user name
                    // and the password, ASCII-encoded and then Base64-encoded.
                    if (GetToken(out access_token))
                    {
                        webClient.Headers[HttpRequestHeader.Authorization] = "Bearer " + access_token;
                    }
                    else
                    {
                        string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(_fullUserName + ":" + _password));
                        webClient.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
                    }
                    // Only GET, POST and PUT are handled. Any other method throws a plain
                    // Exception, which the WebException handler below does not catch.
                    if (string.Compare(method, "GET") == 0)
                    {
                        response.Body = webClient.DownloadString(new Uri(requestUri));
                    }
                    else
                    if (string.Compare(method, "POST") == 0 || string.Compare(method, "PUT") == 0)
                    {
                        // Null data is sent as an empty body.
                        if (data == null)
                        {
                            data = "";
                        }
                        response.Body = webClient.UploadString(new Uri(requestUri), method, data);
                    }
                    else
                    {
                        throw new Exception("Method '" + method + "' is not implemented!");
                    }
                }
            }
            catch (WebException ex)
            {
                // The error body is read only when the server declared a positive length. Read
                // failures are swallowed so the response still carries the exception and the
                // status code.
                var webResponse = ((HttpWebResponse)ex.Response);
                response.Exception = ex;
                if (webResponse != null)
                {
                    if (webResponse.ContentLength > 0)
                    {
                        try
                        {
                            Encoding enc = Encoding.GetEncoding("UTF-8");
                            StreamReader sr = new StreamReader(webResponse.GetResponseStream(), enc);
                            response.Body = sr.ReadToEnd();
                            sr.Close();
                        }
                        catch (Exception) { }
                    }
                }

                if (webResponse != null)
                {
                    response.StatusCode = webResponse.StatusCode;
                }
            }
            return response;
        }

        //https://studio.anypoint.mulesoft.com/#!/api-1.0/auth-1.0/POST/login
        private bool GetToken(out string access_token)
        {
            // The current UTC time is compared with the expiry, and a token past its 23-hour
            // lifetime is dropped and fetched again.
            var now = DateTime.UtcNow;
            if (now >= _access_token_expires)
            {
                _access_token = null;
            }

            if (_access_token != null)
            {
                access_token = _access_token;
                return true;
            }
            string url = string.Format("https://anypoint.mulesoft.com/login", Url.Encode(_userName), Url.Encode(_password));
            try
            {
                using (var webClient = new WebClientExtension())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // The body is a JSON object carrying the user name and password.
                    var json = webClient.UploadString(new Uri(url), "POST", JsonConvert.SerializeObject(new { username = _userName, password = _password }));

                    // Only a non-blank AccessToken counts as success. The expiry is set 23 hours
                    // after the moment this method started.
                    var response = JsonConvert.DeserializeObject<AccessTokenResponse>(json);
                    if (response != null && (!string.IsNullOrWhiteSpace(response.AccessToken)))
                    {
                        _access_token = response.AccessToken;
                        access_token = _access_token;
                        _access_token_expires = now.AddHours(23);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the network or from parsing, is only traced. The
                // method then reports false so that SendRequest uses basic auth.
                Trace.WriteLine(ex.Message);
            }

            access_token = null;
            return false;
        }
    }
}
