/*
 * Sends JSON requests to the Anypoint MQ admin, stats and broker REST endpoints for one
 * organization, environment and region, using the EU hosts when a flag is set. Each public verb
 * method builds a base URI with GetBaseUri, appends the caller's relative path and hands off to
 * SendRequest. SendRequest authenticates, sends, and turns an HTTP error into an ApiResponse
 * instead of throwing. For authentication it first asks GetToken for a bearer token, which logs in
 * with client credentials or a username and password and keeps the token in instance fields until
 * it expires. If no token can be had, the request falls back to Basic auth.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Extensions;
using VALRITO.Libraries.CloudHub.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace VALRITO.Libraries.CloudHub.Managers
{
    public class AnypointMqConnectionManager
    {
        private static readonly string _baseUriStats = $"https://anypoint.mulesoft.com/mq/stats/api/v1/";
        private static readonly string _baseUriAdmin = $"https://anypoint.mulesoft.com/mq/admin/api/v1/";
        /// <summary>
        /// The doubled braces survive interpolation as a literal {0}, which GetBaseUri fills with
        /// the region through string.Format; region us-east-1 gives a host starting with
        /// mq-us-east-1.
        /// </summary>
        private static readonly string _baseUriApi = $"https://mq-{{0}}.anypoint.mulesoft.com/api/v1/";
        /// <summary>
        /// EU counterparts of the three bases above, chosen in place of them whenever the isEuPanel
        /// constructor flag was set.
        /// </summary>
        private static readonly string _Eu_baseUriStats = $"https://eu1.anypoint.mulesoft.com/mq/stats/api/v1/";
        private static readonly string _Eu_baseUriAdmin = $"https://eu1.anypoint.mulesoft.com/mq/admin/api/v1/";
        private static readonly string _Eu_baseUriApi = $"https://mq-{{0}}.eu1.anypoint.mulesoft.com/api/v1/";
        
        /// <summary>
        /// Client id or username, and its secret or password, depending on useConnectedApps; both
        /// also build the Basic auth fallback header.
        /// </summary>
        private readonly string _authId;
        private readonly string _authSecret;
        private readonly string _organizationId;
        /// <summary>
        /// Bearer token shared by every request made through this instance; GetToken sets it after
        /// a login and clears it once _access_token_expires has passed.
        /// </summary>
        private string _access_token;
        private readonly string _regionId;
        private readonly bool _useConnectedApps;
        private readonly bool _isEuPanel;
        //used by basic auth
        private readonly string _environment;
        private readonly string _environmentId;
        private readonly string _fullUserName;

        /// <summary>
        /// MinValue makes the first GetToken call treat the token as expired and log in.
        /// </summary>
        private DateTime _access_token_expires = DateTime.MinValue;
        
        /// <summary>
        /// Request timeout in seconds; null leaves the client's timeout untouched. SendRequest
        /// multiplies it by 1000, so 30 is handed on as 30000.
        /// </summary>
        public int? Timeout { set; get; }

        public AnypointMqConnectionManager(string authId, string authSecret, string organizationId, string environment, string environmentId, string regionId, bool useConnectedApps = false, bool isEuPanel = false)
        {
            Timeout = null;
            _authId = authId;
            _authSecret = authSecret;
            _environment = environment;
            _organizationId = organizationId;
            _environmentId = environmentId;
            _regionId = regionId;
            _useConnectedApps = useConnectedApps;
            _isEuPanel = isEuPanel;
            // Basic auth user name: authId alone when environment is null, otherwise
            // authId@environment, so "ops" and "Sandbox" give "ops@Sandbox"; an empty environment
            // still adds the @.
            _fullUserName = $"{_authId}{(_environment == null ? "" : "@" + _environment)}";
        }


        /// <summary>
        /// requestUri is appended as is to a base that always ends in a slash, so a leading slash
        /// in it would produce a double slash.
        /// </summary>
        public ApiResponse GetRequest(string requestUri, AnypointMqAPIType type)
        {
            var baseUri = GetBaseUri(type, _regionId, _organizationId, _environmentId);
            string uri = baseUri + requestUri;
            return SendRequest(uri, null, "GET");
        }

        /// <summary>
        /// PUT, PATCH, DELETE and POST build the URI the same way as GET and pass data as the JSON
        /// body; SendRequest turns a null body into an empty string.
        /// </summary>
        public ApiResponse PutRequest(string requestUri, string data, AnypointMqAPIType type)
        {
            var baseUri = GetBaseUri(type, _regionId, _organizationId, _environmentId);
            string uri = baseUri + requestUri;
            return SendRequest(uri, data, "PUT");
        }

        public ApiResponse PatchRequest(string requestUri, string data, AnypointMqAPIType type)
        {
            var baseUri = GetBaseUri(type, _regionId, _organizationId, _environmentId);
            string uri = baseUri + requestUri;
            return SendRequest(uri, data, "PATCH");
        }

        public ApiResponse DeleteRequest(string requestUri, string data, AnypointMqAPIType type)
        {
            var baseUri = GetBaseUri(type, _regionId, _organizationId, _environmentId);
            string uri = baseUri + requestUri;
            return SendRequest(uri, data, "DELETE");
        }

        public ApiResponse PostRequest(string requestUri, string data, AnypointMqAPIType type)
        {
            var baseUri = GetBaseUri(type, _regionId, _organizationId, _environmentId);
            string uri = baseUri + requestUri;
            return SendRequest(uri, data, "POST");
        }

        /// <summary>
        /// Creates a fresh client per call, applies the timeout, the JSON content type and an
        /// Authorization header, then sends. On success it returns OK with the response text. A
        /// WebException becomes an ApiResponse that carries the exception, the error body when it
        /// has content, and the server's status code.
        /// </summary>
        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            ApiResponse response = new ApiResponse() { StatusCode = HttpStatusCode.OK };
            try
            {
                using (var webClient = new WebClientExtension())
                {
                    if (Timeout.HasValue)
                    {
                        webClient.Timeout = Timeout.Value * 1000;
                    }
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    string token;
                    // GetToken runs on every request; when it returns false, which also covers a
                    // failed login it swallowed, the request goes out with Basic credentials
                    // instead.
                    if (GetToken(out token))
                    {
                        //OAuth
                        webClient.Headers[HttpRequestHeader.Authorization] = $"Bearer {token}";
                    }
                    else
                    {
                        //simple authentication
                        var authHeaderValue = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{_fullUserName}:{_authSecret}"));
                        webClient.Headers[HttpRequestHeader.Authorization] = $"Basic {authHeaderValue}";
                    }
                    if (string.Compare(method, "GET") == 0)
                    {
                        response.Body = webClient.DownloadString(new Uri(requestUri));
                    }
                    else if (string.Compare(method, "POST") == 0 || string.Compare(method, "PUT") == 0
                        || string.Compare(method, "DELETE") == 0 || string.Compare(method, "PATCH") == 0)
                    {
                        // WebClient.UploadString rejects a null data string, so a missing body is
                        // sent as an empty one.
                        if (data == null) data = "";
                        response.Body = webClient.UploadString(new Uri(requestUri), method, data);
                    }
                    else
                    {
                        // Only WebException is caught below, so this exception reaches the caller;
                        // the public methods pass only the four upload verbs above or GET.
                        throw new Exception($"Method '{method}' is not implemented!");
                    }
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse exResponse = (HttpWebResponse)ex.Response;
                response.Exception = ex;
                // The error body is read only when the server declared a positive Content-Length;
                // a response without one reports -1 and leaves Body null. Read failures are
                // ignored so that the status code is still recorded.
                if (exResponse != null && exResponse.ContentLength > 0)
                {
                    try
                    {
                        var encoding_err = Encoding.GetEncoding("UTF-8");
                        StreamReader reader = new StreamReader(exResponse.GetResponseStream(), encoding_err);
                        response.Body = reader.ReadToEnd();
                        reader.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                // StatusCode is replaced only when the exception carries an HTTP response;
                // otherwise it keeps the OK set at the start, and Exception is the only sign of
                // the failure.
                if (exResponse != null)
                    response.StatusCode = exResponse.StatusCode;
            }
            return response;
        }


        /// <summary>
        /// Admin and Stats bases end in a regions segment, while the default case puts the region
        /// into the host instead. For example, Admin with org o1, env e1 and region r1 gives the
        /// admin base plus organizations/o1/environments/e1/regions/r1/.
        /// </summary>
        private string GetBaseUri(AnypointMqAPIType type, string region, string organizationId, string environmentId)
        {
            switch (type)
            {
                case AnypointMqAPIType.Admin:
                    if (_isEuPanel)
                        return _Eu_baseUriAdmin + $"organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/";
                    return _baseUriAdmin + $"organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/";
                case AnypointMqAPIType.Stats:
                    if (_isEuPanel)
                        return _Eu_baseUriStats + $"organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/";
                    return _baseUriStats + $"organizations/{organizationId}/environments/{environmentId}/regions/{_regionId}/";
                default: //api
                    if (_isEuPanel)
                        return string.Format(_Eu_baseUriApi, _regionId) + $"organizations/{organizationId}/environments/{environmentId}/";
                    return string.Format(_baseUriApi, _regionId) + $"organizations/{organizationId}/environments/{environmentId}/";
            }
        }

        /// <summary>
        /// With connected apps this builds a client-credentials grant for the OAuth token endpoint;
        /// otherwise it builds a username and password login. In both cases the URL follows the EU
        /// flag and the body is JSON.
        /// </summary>
        private (string url,string body)GetAuthDetails()
        {
            string url,body;
            if (_useConnectedApps)
            {
                body = JsonConvert.SerializeObject(new
                {
                    client_id = _authId,
                    client_secret = _authSecret,
                    grant_type = "client_credentials"
                });
                url = _isEuPanel ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token" : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
            }
            else
            {
                body = JsonConvert.SerializeObject(new { username = _authId, password = _authSecret });
                url = _isEuPanel ? "https://eu1.anypoint.mulesoft.com/accounts/login" : "https://anypoint.mulesoft.com/accounts/login";
            }

            return (url,body);
        }


        /// <summary>
        /// Returns the cached token while it is still valid; otherwise posts the body from
        /// GetAuthDetails and caches the new token together with its expiry. Any failure, including
        /// a non-JSON reply or one without access_token, yields false and null.
        /// </summary>
        private bool GetToken(out string access_token)
        {
            // The time is read before the login POST, so the expiry counts from before the round
            // trip and lands slightly earlier than the server's.
            DateTime now = DateTime.UtcNow;
            // Once the stored expiry time is reached or passed, the token is dropped so that a
            // fresh login follows.
            if (now >= _access_token_expires)
                _access_token = null;

            if (_access_token != null)
            {
                access_token = _access_token;
                return true;
            }

            (string url, string body) = GetAuthDetails();

            try
            {
                using (var webClient = new WebClientExtension())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // The login call is made without the Timeout setting and without an
                    // Authorization header.
                    var result = webClient.UploadString(new Uri(url), "POST", body);
                    var response = JsonConvert.DeserializeObject<AccessTokenResponse>(result);
                    if (response != null && !string.IsNullOrWhiteSpace(response.AccessToken))
                    {
                        _access_token = response.AccessToken;
                        access_token = _access_token;
                        // The token is kept for expires_in seconds from the request time, or
                        // for 23 hours when the response gives no expires_in.
                        _access_token_expires = response.ExpiresIn.HasValue ? now.AddSeconds(response.ExpiresIn.Value) : now.AddHours(23);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            access_token = null;
            return false;
        }
    }
}
