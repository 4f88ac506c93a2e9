/*
 * Sends authenticated GET, POST and PUT calls to the CloudHub REST API and hands back each outcome
 * as an ApiResponse instead of throwing on HTTP errors. The public request methods put the
 * configured base URI in front of the relative path, except PostMonitoringRequest, and all of them
 * go through SendRequest. SendRequest builds a WebClientExtension with the timeout, proxy, UTF-8
 * encoding and organization/environment headers, then asks GetToken for an access token. GetToken
 * reuses a cached token or logs in through GetAuthDetails; when no token comes back, SendRequest
 * falls back to Basic authentication. The token and its expiry are instance state reused by every
 * later call on the same object.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Extensions;
using VALRITO.Libraries.CloudHub.Extensions;
using VALRITO.Libraries.CloudHub.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace VALRITO.Libraries.CloudHub
{
    public class CloudHubConnectionManager
    {
        /// <summary>
        /// Used as the base URI when none is passed; the EU default below is chosen instead when
        /// isEuPanel is true.
        /// </summary>
        private readonly string _defaultCloudHubBaseUri = "https://anypoint.mulesoft.com/cloudhub/api/v2/";
        private readonly string _defaultEUPanelCloudHubBaseUri = "https://eu1.anypoint.mulesoft.com/cloudhub/api/v2/";
        /// <summary>
        /// Holds the login user name or, in connected-app mode, the OAuth client id; _authSecret is
        /// the matching password or client secret.
        /// </summary>
        private readonly string _authId;
        private readonly string _authSecret;
        private readonly string _environment;
        private readonly string _environmentId;
        /// <summary>
        /// Login name for Basic authentication, built in the constructor from _authId and
        /// _environment.
        /// </summary>
        private readonly string _fullUserName;
        private readonly string _organizationId;
        private readonly bool _isEUPanel;
        private readonly string _proxyUri;
        private readonly int? _proxyPort;
        /// <summary>
        /// Selects the OAuth client-credentials login over username/password, and also changes how
        /// the token expiry is computed and what GetToken returns when login fails.
        /// </summary>
        private bool _useConnectedApps, _useProxy;
        /// <summary>
        /// Joined to relative paths with plain string concatenation, so the defaults end in a slash
        /// and a custom base URI needs one too.
        /// </summary>
        public string _baseUri;
        private string _access_token;
        /// <summary>
        /// Held in local time and compared against DateTime.Now in GetToken.
        /// </summary>
        private DateTime _access_token_expires;
        private readonly ICredentials _proxyCredential;

        public int? Timeout { get; set; }

        private static readonly ILog _log = LogManager.GetLogger("CloudHubConnectionManager - Lib");
        public CloudHubConnectionManager( string authId
                                   , string authSecret
                                   , string organizationId
                                   , string environmentId
                                   , string baseUri = null
                                   , string environment = null
                                   , bool isEuPanel = false
                                   , bool useProxy = false
                                   , string proxyUri = null
                                   , int? proxyPort = null
                                   , ICredentials proxyCredential = null
                                   , bool useConnectedApps = false )
        {

            _authId = authId;
            _authSecret = authSecret;
            _organizationId = organizationId;
            _environmentId = environmentId;
            _baseUri = baseUri;
            _environment = environment;
            _isEUPanel = isEuPanel;
            _useProxy = useProxy;
            _proxyUri = proxyUri;

            _proxyPort = proxyPort;
            _useConnectedApps = useConnectedApps;
            _proxyCredential = proxyCredential;
            // Starting at MinValue makes the first GetToken call treat the cache as expired and
            // log in.
            _access_token_expires = DateTime.MinValue;
            _log.Debug($"proxyUri: {proxyUri}, proxyPort: {proxyPort}");

            // An empty string is treated like null and also gets the default base URI.
            if (String.IsNullOrEmpty(_baseUri))
            {
                _baseUri = isEuPanel ? _defaultEUPanelCloudHubBaseUri : _defaultCloudHubBaseUri;
            }
            
            _fullUserName = _authId;
            // For example, authId "ops" with environment "Prod" gives "ops@Prod"; on the EU panel
            // the environment is ignored and the name stays "ops".
            if (!String.IsNullOrEmpty(_environment) && !_isEUPanel)
            {
                _fullUserName = _authId + "@" + _environment;
            }
            // This sets the protocol list for the whole process, not just this instance, so it
            // also affects every other connection made by the application.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        public ApiResponse GetRequest(string requestUri)
        {
            return SendRequest(_baseUri + requestUri, null, "GET");
        }

        public ApiResponse PostRequest(string requestUri, string data)
        {
            return SendRequest(_baseUri + requestUri, data, "POST");
        }

        public ApiResponse PUTRequest(string requestUri, string data)
        {
            return SendRequest(_baseUri + requestUri, data, "PUT");
        }

        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            // Status stays OK unless a WebException carries an HTTP response, so callers must
            // check Exception rather than StatusCode alone.
            var response = new ApiResponse
                {
                    StatusCode = HttpStatusCode.OK
                };

            try
            {
                using (var wc = new WebClientExtension())
                {
                    wc.SetTimeOutIfHasValue(Timeout);
                    wc.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);
                    wc.SetEncoding(Encoding.UTF8);
                    wc.AddCustomHeadersWithDefaultJsonContentType(new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"X-ANYPNT-ENV-ID", _environmentId},
                        {"X-ANYPNT-ORG-ID", _organizationId}
                    });

                    //Use an OAuth access token when one is available, otherwise fall back to basic credentials.

                    string access_token;
                    // A token is tried first on every request; a cached, unexpired token avoids a
                    // new login call.
                    if (GetToken(out access_token))
                    {
                        wc.Headers[HttpRequestHeader.Authorization] = "Bearer " + access_token;
                    }
                    else
                    {
                        // Encodes "user:secret" as UTF-8 bytes and then Base64, as Basic
                        // authentication requires.
                        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_fullUserName + ":" + _authSecret));
                        wc.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
                    }

                    // The method match is case-sensitive, so a lowercase "get" falls through to
                    // the exception below.
                    if (String.Compare(method, "GET") == 0)
                    {
                        response.Body = wc.DownloadString(new Uri(requestUri));
                        return response;
                    }

                    if (String.Compare(method, "POST") == 0
                            || String.Compare(method, "PUT") == 0)
                    {
                        // A null body is sent as an empty string, so POST and PUT always upload
                        // something.
                        if (data == null) data = "";
                        response.Body = wc.UploadString(new Uri(requestUri), method, data);
                        return response;
                    }

                    // This exception is not a WebException, so the catch below does not handle it
                    // and it reaches the caller.
                    throw new Exception("Request method '" + method + "' is not implemented!");
                }

            }
            catch (WebException ex)
            {
                // The response is null for failures with no HTTP reply, such as timeouts or
                // connection errors.
                HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                response.Exception = ex;
                // HttpWebResponse reports -1 when there is no Content-Length header, so such error
                // bodies are not read.
                if (httpWebResponse != null && httpWebResponse.ContentLength > 0)
                {
                    // A failure while reading the error body is ignored, which leaves Body null
                    // but keeps the exception and status.
                    try
                    {
                        // Grab the response
                        var encoding = Encoding.GetEncoding("UTF-8");
                        StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), encoding);

                        response.Body = reader.ReadToEnd();
                        reader.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (httpWebResponse != null)
                {
                    response.StatusCode = httpWebResponse.StatusCode;
                    return response;
                }
                // With no HTTP response the status stays OK and only Exception signals the
                // failure.
                return response;
            }
        }

        private bool GetToken(out string access_token)
        {
            // An expired token is dropped here so that the null check below triggers a new login.
            if (DateTime.Now >= _access_token_expires)
            {
                _access_token = null;
            }

            if (_access_token != null)
            {
                access_token = _access_token;
                return true;
            }

            string requestUri;
            string data;
            // Picks the login endpoint and JSON body for the current mode and panel.
            GetAuthDetails(out requestUri, out data);

            try
            {
                using (var wc = new WebClientExtension())
                {
                    wc.Encoding = Encoding.UTF8;
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    wc.SetTimeOutIfHasValue(Timeout);
                    wc.SetProxyIfRequired(_useProxy, _proxyUri, _proxyPort, _proxyCredential);

                    // The login request uses the proxy and timeout but not the
                    // org/environment headers used for API calls.
                    var authResult = JsonConvert.DeserializeObject<AccessTokenResponse>(wc.UploadString(new Uri(requestUri), "POST", data));

                    // A null result or a blank token counts as a failed login, and nothing is
                    // cached.
                    if (authResult != null && !String.IsNullOrWhiteSpace(authResult.AccessToken))
                    {
                        _access_token = authResult.AccessToken;
                        access_token = _access_token;
                        _access_token_expires = SetTokenExpirationTime(authResult);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Login errors are swallowed and written only to Trace, not to the log4net logger.
                Trace.WriteLine(ex.Message);
            }

            access_token = null;
            // In connected-app mode a failed login still returns true, so SendRequest takes the
            // Bearer path and basic credentials are tried only for username/password logins.
            return _useConnectedApps;
        }

        private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
        {
            if (!_useConnectedApps)
            {
                // Username/password logins return no lifetime that is used here, so a fixed 23
                // hours is assumed.
                return DateTime.Now.AddHours(23);
            }

            // For example, ExpiresIn 3600 gives 3300 seconds; when ExpiresIn is null, the
            // subtraction is null and 3000 seconds is used.
            var expiryIn = (accessTokenResponse.ExpiresIn - 300) ?? 3000;  //Subtract 5 mins for server sync
            return DateTime.Now.AddSeconds(expiryIn);
        }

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

                // The token endpoint follows the panel choice so that the token is issued by the
                // same region as the API calls.
                requestUri = _isEUPanel ?
                                 @"https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token"
                                 : @"https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
            }
            else
            {
                data = JsonConvert.SerializeObject(new
                {
                    username = _authId,
                    password = _authSecret
                });

                // Username/password logins post to the accounts login endpoint of the selected
                // region.
                requestUri = _isEUPanel ?
                                 @"https://eu1.anypoint.mulesoft.com/accounts/login"
                                 : @"https://anypoint.mulesoft.com/accounts/login";
            }
        }
        public ApiResponse PostMonitoringRequest(string requestUri, string data)
        {
            // The body comes from the caller, and the URI is used as a full URI without the base
            // prefix.
            return SendRequest(requestUri, data, "POST");
        }
    }
}
