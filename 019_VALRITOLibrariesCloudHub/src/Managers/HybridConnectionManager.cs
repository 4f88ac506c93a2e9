/*
 * Sends JSON requests to the hybrid API and the monitoring query API, choosing global or EU
 * addresses, with optional proxy and timeout settings. Each public call adds a relative path to
 * one of two base addresses and goes through SendRequest. SendRequest sets up a new client, gets a
 * token from GetToken and adds environment, organization and XSRF headers. GetToken logs in either
 * with a user name and password or with connected-app client credentials. It caches the token, its
 * expiry and an XSRF value taken from the login cookie. Errors come back in the returned
 * ApiResponse rather than as thrown WebExceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Extensions;
using VALRITO.Libraries.CloudHub.Extensions;
using VALRITO.Libraries.CloudHub.Model;
using log4net;
using Newtonsoft.Json;

namespace VALRITO.Libraries.CloudHub.Managers
{
    public class HybridConnectionManager
    {
        private readonly string _defaultHybridBaseUri = "https://anypoint.mulesoft.com/hybrid/api/v1/";
        private readonly string _defaultEuPanelHybridBaseUri = "https://eu1.anypoint.mulesoft.com/hybrid/api/v1/";

        private readonly string _authId;
        private readonly string _authSecret;
        private readonly string _environment;
        private readonly bool _isEUPanel;
        private readonly string _environmentId;
        private readonly string _fullUserName;
        private readonly string _organizationId;
        private bool _useConnectedApps;
        private bool _useProxy;
        /// <summary>
        /// Base address for the hybrid API. A value supplied by the caller wins; otherwise the
        /// constructor picks the global or EU default.
        /// </summary>
        public string _baseUri;
        private readonly string _proxyUri;
        private readonly int? _proxyPort;
        private readonly ICredentials _proxyCredential;

        private string _access_token;
        /// <summary>
        /// XSRF value parsed from the login Set-Cookie header. It stays null until a login returns
        /// one, and while it is null no XSRF header is sent.
        /// </summary>
        private string _xsrf_token;
        public string _baseMonitoringUri = "https://anypoint.mulesoft.com/monitoring/query/api/v1/";
        public string _baseEUMonitoringUri = "https://eu1.anypoint.mulesoft.com/monitoring/query/api/v1/";
        private DateTime _access_token_expires = DateTime.MinValue;
        private static readonly ILog _log = LogManager.GetLogger("HybridConnectionManager - Lib");
        public HybridConnectionManager(string authId, string authSecret, string organizationId, string environmentId, string baseUri = null, string environment = null, bool isEuPanel = false, bool useProxy = false, string proxyUri = null, int? proxyPort = null, ICredentials proxyCredential = null, bool useConnectedAppsAuth = false)
        {
            Timeout = null;

            _authId = authId;
            _authSecret = authSecret;
            _organizationId = organizationId;
            _environmentId = environmentId;
            _baseUri = baseUri;
            _environment = environment;
            _isEUPanel = isEuPanel;
            _useConnectedApps = useConnectedAppsAuth;

            _proxyUri = proxyUri;
            _proxyPort = proxyPort;
            _proxyCredential = proxyCredential;
            _useProxy = useProxy;

            if (string.IsNullOrEmpty(_baseUri))
            {
                _baseUri = isEuPanel ? _defaultEuPanelHybridBaseUri : _defaultHybridBaseUri;
            }

            _fullUserName = _authId;
            // The "@environment" suffix is added only outside the EU panel. For EU, the basic-auth
            // user is the bare id.
            if (!string.IsNullOrEmpty(_environment) && !_isEUPanel)
            {
                _fullUserName = _authId + "@" + _environment;
            }

            _baseMonitoringUri = isEuPanel ? _baseEUMonitoringUri : _baseMonitoringUri;
            // Builds the monitoring base from the organization and environment. For example, "o1"
            // and "e1" give ".../monitoring/query/api/v1/organizations/o1/environments/e1/".
            _baseMonitoringUri = _baseMonitoringUri + "organizations/" + _organizationId + "/environments/" + _environmentId + "/";

            // This sets the TLS protocols for the whole process, so creating any instance affects
            // every ServicePointManager connection.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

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

        public ApiResponse PatchRequest(string requestUri, string data)
        {
            var fullUri = _baseUri + requestUri;

            return SendRequest(fullUri, data, "PATCH");
        }

        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            var response = new ApiResponse { StatusCode = HttpStatusCode.OK };
            try
            {
                using (var webClient = new WebClientExtension())
                {
                    if (Timeout != null)
                    {
                        webClient.Timeout = (int)Timeout * 1000;
                    }
                    webClient.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);
                    webClient.Encoding = Encoding.UTF8;
                    string access_token;
                    // The token is fetched before the headers are built because a login can
                    // refresh _xsrf_token, which the header dictionary reads next.
                    bool hasToken = GetToken(out access_token);

                    // Entries with a null or empty value, such as a missing XSRF token, are
                    // dropped by AddCustomHeadersWithDefaultJsonContentType.
                    var headersToSet = new Dictionary<string, string>
                    {
                        { "X-ANYPNT-ENV-ID", _environmentId },
                        { "X-ANYPNT-ORG-ID", _organizationId },
                        { "XSRF-TOKEN", _xsrf_token }
                    };
                    webClient.AddCustomHeadersWithDefaultJsonContentType(headersToSet);

                    if (hasToken)
                    {
                        webClient.Headers[HttpRequestHeader.Authorization] = "bearer " + access_token;
                    }
                    else
                    {
                        // The basic-auth fallback encodes the full user name and the secret as
                        // UTF-8 before Base64.
                        string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_fullUserName + ":" + _authSecret));
                        webClient.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
                    }
                    if (string.Compare(method, "GET") == 0)
                    {
                        response.Body = webClient.DownloadString(new Uri(requestUri));
                    }
                    else
                    if (string.Compare(method, "POST") == 0 || string.Compare(method, "PUT") == 0 || string.Compare(method, "PATCH") == 0)
                    {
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
                // The error body is read only when a positive length was declared. Read failures
                // are ignored so the exception and the status code are still returned.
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

        internal bool GetToken(out string access_token)
        {
            // Uses local time, which matches SetTokenExpirationTime because it also stores
            // DateTime.Now-based expiries.
            var now = DateTime.Now;
            if (now >= _access_token_expires)
            {
                _access_token = null;
            }

            if (_access_token != null)
            {
                access_token = _access_token;
                return true;
            }
            GetAuthDetails(out string url, out string data);
            try
            {
                using (var webClient = new WebClientExtension())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    webClient.SetTimeOutIfHasValue(Timeout);
                    webClient.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);

                    var json = webClient.UploadString(new Uri(url), "POST", data);
                    // The Set-Cookie value is split on ";" and, for any piece containing "XSRF",
                    // the text after the last "=" is kept. For example, "XSRF-TOKEN=abc; Path=/"
                    // yields "abc", and a later match overwrites an earlier one.
                    var cookie = webClient.ResponseHeaders.Get("Set-Cookie");
                    if (!string.IsNullOrWhiteSpace(cookie))
                    {
                        cookie.Split(';').ToList().ForEach(s =>
                            {
                                if (s.Contains("XSRF"))
                                {
                                    var xsrf = s.Split('=');
                                    _xsrf_token = xsrf.Last();
                                }
                            }
                        );
                    }
                    var response = JsonConvert.DeserializeObject<AccessTokenResponse>(json);
                    if (response != null && (!string.IsNullOrWhiteSpace(response.AccessToken)))
                    {
                        _access_token = response.AccessToken;
                        access_token = _access_token;
                        // The expiry depends on the login mode and is computed by
                        // SetTokenExpirationTime.
                        _access_token_expires = SetTokenExpirationTime(response);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            access_token = null;
            // On failure the method returns _useConnectedApps. With connected apps it returns true
            // with a null token, so SendRequest sends "bearer " without a token instead of basic
            // auth.
            return _useConnectedApps;
        }
        private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
        {
            double toAddSeconds;
            if (!_useConnectedApps)
            {
                return DateTime.Now.AddHours(23.0);
            }
            // Password logins get 23 hours. For connected apps the lifetime is ExpiresIn minus 300
            // seconds, so 3600 gives 3300. A null ExpiresIn makes the subtraction null, and 3000
            // seconds are used instead.
            toAddSeconds = (accessTokenResponse.ExpiresIn - 300L) ?? 3000L;
            return DateTime.Now.AddSeconds(toAddSeconds);
        }
        /// <summary>
        /// Chooses the login endpoint and JSON body. Connected apps use a client-credentials grant
        /// on the OAuth token endpoint; otherwise the user name and password go to the accounts
        /// login endpoint. Either one uses the EU host when _isEUPanel is set.
        /// </summary>
        private void GetAuthDetails(out string requestUri, out string data)
        {
            if (_useConnectedApps)
            {
                data = JsonConvert.SerializeObject(new
                {
                    client_id = _authId,
                    client_secret = _authSecret,
                    grant_type = "client_credentials"
                });
                requestUri = _isEUPanel ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token" : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
                return;
            }
            data = JsonConvert.SerializeObject(new
            {
                username = _authId,
                password = _authSecret
            });
            requestUri = _isEUPanel ? "https://eu1.anypoint.mulesoft.com/accounts/login" : "https://anypoint.mulesoft.com/accounts/login";
        }

        /// <summary>
        /// Monitoring calls go through the same SendRequest, so they use the same token, headers,
        /// proxy and timeout.
        /// </summary>
        public ApiResponse PostMonitoringRequest(string requestUri, string data)
        {
            var fullUri = _baseMonitoringUri + requestUri;

            return SendRequest(fullUri, data, "POST");
        }

        public ApiResponse GetMonitoringRequest(string requestUri)
        {
            var fullUri = _baseMonitoringUri + requestUri;
            return SendRequest(fullUri, null, "GET");
        }
    }
}
