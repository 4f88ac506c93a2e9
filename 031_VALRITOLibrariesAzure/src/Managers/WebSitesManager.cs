/*
 * Wraps Azure App Service operations for one subscription and resource group. Management REST
 * calls are built from _subscriptionId and _resourceGroup and go through the inherited Get,
 * GetList and Post helpers or the connection's Managment client. WebJob control and log reads go
 * to the site's scm host with Basic authentication. Function metrics come from Application
 * Insights Kusto queries. The scm calls depend on TryGetPublishingProfile, which parses the site's
 * publish XML, picks the MSDeploy profile and keeps it in instance fields. The query methods
 * compose Kusto text, escape quoted values with EscapeKustoString, wrap the text with ToQueryJson
 * and post it through GetPrimaryResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using Cache = VALRITO.Libraries.Api.Extensions.Cache;
using CachePriority = VALRITO.Libraries.Api.Extensions.CachePriority;
using QueryParamCollection = Flurl.QueryParamCollection;
using WebSiteFunction = VALRITO.Libraries.Azure.Models.AppServices.Functions.Function;
using WebSiteFunctionKey = VALRITO.Libraries.Azure.Models.AppServices.Functions.FunctionKey;
using PublishingProfile = VALRITO.Libraries.Azure.Models.AppServices.WebSites.PublishingProfile;
using WebJob = VALRITO.Libraries.Azure.Models.AppServices.WebJobs.WebJob;
using WebJobsHistory = VALRITO.Libraries.Azure.Models.AppServices.WebJobs.WebJobsHistory;
using WebJobTriggeredJobRun = VALRITO.Libraries.Azure.Models.AppServices.WebJobs.WebJobTriggeredJobRun;
using WebSite = VALRITO.Libraries.Azure.Models.AppServices.WebSites.WebSite;

namespace VALRITO.Libraries.Azure.Managers
{
    /// <summary>
    /// Each instance is bound to the subscription and resource group given to the constructor. The
    /// site name varies per call. Because the publishing profile fields are per instance,
    /// concurrent calls for different sites on one instance share that state.
    /// </summary>
    public class WebSitesManager : _BaseResourceManager
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Web Sites Manager");
        /// <summary>
        /// Holds the MSDeploy profile of the site named in _publishingProfileSiteName. Together
        /// these two fields let repeated scm calls for the same site skip both the cache lookup and
        /// the publish XML request.
        /// </summary>
        private PublishingProfile _publishingProfile;
        private string _publishingProfileSiteName;

        public WebSitesManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup)
            : base(azureApiConnection, subscriptionId, resourceGroup)
        {
        }

        /// <summary>
        /// Queries the Microsoft.Web provider at subscription level, not under the resource group,
        /// with the older API version. It returns the raw ApiResponse for the caller to parse.
        /// </summary>
        public Api.ApiResponse GetApiVersions()
        {
            return Get<Api.ApiResponse>($"subscriptions/{_subscriptionId}/providers/Microsoft.Web", ApiVersion.V_2019_08_01);
        }

        public Api.ApiResponse InvokeFunction(string siteName, string functionName, string invokeUrlTemplate, string body, Api.Requests.ApiRequestMethod method, Dictionary<string, string> headers, QueryParamCollection queryParameters)
        {
            // The template may already carry a query string. Flurl's SetQueryParams then adds or
            // overrides the given parameters on it.
            var invokeUrl = new Flurl.Url(invokeUrlTemplate);
            if (queryParameters != null)
            {
                invokeUrl.SetQueryParams(queryParameters);
            }
            var request = new Api.Requests.ApiRequest
            {
                Uri = invokeUrl.ToString(),
                Body = body,
                Headers = headers,
                Method = method
            };

            // Goes straight to invokeUrlTemplate with queryParameters added. siteName and
            // functionName are not used in building the request.
            var response = _azureApiConnection.SendRequest(request, AzureApiType.None);
            return response;
        }

        public List<WebSite> GetAll()
        {
            return GetList<WebSite>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites", ApiVersion.V_2022_03_01);
        }

        public WebSite Get(string siteName)
        {
            return Get<WebSite>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}", ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Listing keys is a POST action on the management API, so this uses Post rather than Get
        /// even though nothing is changed.
        /// </summary>
        public Models.AppServices.WebSites.HostKeys GetHostKeys(string siteName)
        {
            return Post<Models.AppServices.WebSites.HostKeys>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/host/default/listkeys", ApiVersion.V_2022_03_01);
        }

        public Dictionary<string, string> GetFunctionKeys(string siteName, string functionName)
        {
            // The result is a name-to-value map of the function's keys, deserialized by the base
            // Post helper.
            return Post<Dictionary<string, string>>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/listkeys", ApiVersion.V_2022_03_01);
        }

        public bool DeleteFunctionKey(string siteName, string functionName, string keyName)
        {
            // Only 200 counts as success. Any other status, including 204, returns false rather
            // than throwing.
            Api.ApiResponse response = _azureApiConnection.Managment.HttpDelete($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/keys/{keyName}", ApiVersion.V_2022_03_01);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;

        }

        public WebSiteFunctionKey CreateOrUpdateFunctionKey(string siteName, string functionName, string keyName, string keyValue = null)
        {
            string uri = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/keys/{keyName}";
            // The JSON is assembled by concatenation. With a null or whitespace keyValue the body
            // carries a JSON null value; otherwise it carries the given string. Example: keyName
            // "k1", keyValue "abc" gives {"properties": { "name": "k1" ,"value": "abc"} }.
            string body = "";
            if (string.IsNullOrWhiteSpace(keyValue))
            {
                body = "{\"properties\": { \"name\": \"" + keyName + "\" ,\"value\": null} }";
            }
            else
            {
                body = "{\"properties\": { \"name\": \"" + keyName + "\" ,\"value\": \"" + keyValue + "\"} }";
            }

            var response = _azureApiConnection.Managment.HttpPut(uri, body, ApiVersion.V_2022_03_01);
            // Both 200 and 201 are accepted, so the same path handles updating an existing key and
            // creating a new one. The response body is deserialized into the key model.
            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
            {
                return JsonConvert.DeserializeObject<WebSiteFunctionKey>(response.Body);
            }

            // Any status other than 200 or 201 throws, with the connection's exception attached as
            // the inner exception when it has one.
            throw new Exception($"Failed to create function key {keyName} for function {functionName} in web site {siteName}", response.Exception);
        }

        public bool Stop(string siteName)
        {
            // Stop and Start send a commandName header alongside the POST. Each returns true only
            // on a 200 response.
            var headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.StopWebsite" } };

            string uri = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/stop";
            var response = _azureApiConnection.Managment.HttpPost(uri, queryParameters: null, headers: headers, body: null, ApiVersion.V_2022_03_01);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;
        }

        public bool Start(string siteName)
        {
            var headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.StartWebsite" } };

            string uri = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/start";
            var response = _azureApiConnection.Managment.HttpPost(uri, queryParameters: null, headers: headers, body: null, ApiVersion.V_2022_03_01);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;

        }

        public Models.AppServices.WebSites.Config.AppSettings GetConfig(string siteName)
        {
            // App settings are read through the appsettings/list POST action; the result is
            // deserialized into AppSettings.
            return Post<Models.AppServices.WebSites.Config.AppSettings>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/config/appsettings/list", ApiVersion.V_2022_03_01);
        }

        public List<WebJob> GetAllWebJobs(string siteName)
        {
            
            return GetList<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/webjobs", ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Fetches the publishing profie info for the provided website
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        public List<PublishingProfile> GetPublishingProfile(string siteName)
        {
            // The publishxml action returns XML rather than JSON, so the body is parsed here
            // instead of going through the JSON helpers.
            string uri = $"subscriptions/{_subscriptionId}/resourcegroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/publishxml";
            var response = _azureApiConnection.Managment.HttpPost(uri, ApiVersion.V_2022_03_01);
            //Parse the xml to get the different publish methods...
            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, external entities and DTD references in the response
            // are not resolved while loading. LoadXml throws XmlException if the body is not
            // well-formed XML.
            doc.XmlResolver = null;
            doc.LoadXml(response.Body);
            // Each publishProfile element under the publishData root becomes one
            // PublishingProfile. If there are no such elements, an empty list is returned.
            XmlNodeList publishProfileNodeList = doc.DocumentElement.SelectNodes("/publishData/publishProfile");
            List<PublishingProfile> publishingProfileList = new List<PublishingProfile>();

            foreach (XmlNode node in publishProfileNodeList)
            {
                var profile = new PublishingProfile();
                // Only the attribute names listed in the switch are copied. Unknown attributes are
                // ignored, and missing ones leave the property at its default.
                foreach (XmlAttribute attr in node.Attributes)
                {
                    switch (attr.Name)
                    {
                        case "profileName":
                            profile.ProfileName = attr.Value;
                            break;
                        case "publishMethod":
                            profile.PublishMethod = attr.Value;
                            break;
                        case "publishUrl":
                            profile.PublishUrl = attr.Value;
                            break;
                        case "msdeploySite":
                            profile.MSDeploySite = attr.Value;
                            break;
                        case "userName":
                            profile.UserName = attr.Value;
                            break;
                        case "userPWD":
                            profile.UserPWD = attr.Value;
                            break;
                        case "destinationAppUrl":
                            profile.DestinationAppUrl = attr.Value;
                            break;
                        case "SQLServerDBConnectionString":
                            profile.SQLServerDBConnectionString = attr.Value;
                            break;
                        case "mySQLDBConnectionString":
                            profile.MySQLDBConnectionString = attr.Value;
                            break;
                        case "hostingProviderForumLink":
                            profile.HostingProviderForumLink = attr.Value;
                            break;
                        case "controlPanelLink":
                            profile.ControlPanelLink = attr.Value;
                            break;
                        case "webSystem":
                            profile.WebSystem = attr.Value;
                            break;
                    }
                }
                publishingProfileList.Add(profile);
            }
            return publishingProfileList;
        }

        public List<WebJob> GetTriggeredWebJobs(string siteName)
        {
            return GetList<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs", ApiVersion.V_2022_03_01);
        }

        public WebJob GetTriggeredWebJob(string siteName, string jobName)
        {
            return Get<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs/{jobName}", ApiVersion.V_2022_03_01);
        }

        public string GetTriggeredWebJobOutput(string siteName, string jobName, string id)
        {
            // Loads the MSDeploy profile into _publishingProfile before the field is read below.
            // Calling it first is required, or the field may be null or belong to another site.
            TryGetPublishingProfile(siteName);

            //need url for WebJob std_out
            var uri = $"https://{siteName}.scm.azurewebsites.net/vfs/data/jobs/triggered/{jobName}/{id}/output_log.txt";
            // The request goes to the site's scm host under vfs, using the profile's user name and
            // password as Basic credentials. It blocks on .Result, and the body text is returned
            // whatever the HTTP status.
            var webJobTriggeredHistoryRaw = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD).GetAsync(uri).Result.Content.ReadAsStringAsync().Result;

            return webJobTriggeredHistoryRaw;
        }

        public List<WebJobTriggeredJobRun> GetTriggeredWebJobRunCommand(string siteName, string jobName)
        {
            TryGetPublishingProfile(siteName);

            var uri = $"https://{siteName}.scm.azurewebsites.net/api/triggeredwebjobs/{jobName}/history";
            var webJobTriggeredHistoryRaw = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD).GetAsync(uri).Result.Content.ReadAsStringAsync().Result;

            // The history JSON is deserialized into WebJobsHistory, and only its Runs list is
            // returned.
            var schedules = JsonConvert.DeserializeObject<WebJobsHistory>(webJobTriggeredHistoryRaw);

            return schedules.Runs;
        }

        public List<WebJobTriggeredJobRun> GetTriggeredWebJobHistory(string siteName, string jobName)
        {
            // The profile is loaded first, then the run history of the triggered job is fetched
            // from the scm API and reduced to its Runs list.
            TryGetPublishingProfile(siteName);
            string uri = $"https://{siteName}.scm.azurewebsites.net/api/triggeredwebjobs/{jobName}/history";
            var webJobTriggeredHistoryRaw = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD).GetAsync(uri).Result.Content.ReadAsStringAsync().Result;
            var schedules = JsonConvert.DeserializeObject<WebJobsHistory>(webJobTriggeredHistoryRaw);

            return schedules.Runs;
        }

        /// <summary>
        /// Lookup order is: the instance field when it matches siteName, then the cache under a key
        /// built from subscription, resource group and site, then a fresh publish XML request.
        /// Callers ignore the return value and read _publishingProfile directly.
        /// </summary>
        private PublishingProfile TryGetPublishingProfile(string siteName)
        {
            // The profile is held in a field after the first call and is reloaded when a
            // different siteName is requested on the same instance.
            if (_publishingProfile == null || _publishingProfileSiteName != siteName)
            {
                //First try getting it out of the cache
                var cacheKey = $"PublishingProfile{_subscriptionId}{_resourceGroup}{siteName}";
                var cache = new Cache();
                // The field is overwritten with the cache result before the fallback. So if the
                // request below finds no MSDeploy profile and throws, the field is left null and
                // the next call retries.
                _publishingProfile = (PublishingProfile)cache.Get(cacheKey);
                if (_publishingProfile == null)
                {
                    // Of the profiles in the publish XML, only the one whose publishMethod is
                    // exactly "MSDeploy" is used. Its UserName and UserPWD become the Basic
                    // credentials for every scm request in this class.
                    _publishingProfile = GetPublishingProfile(siteName).FirstOrDefault(pp => pp.PublishMethod == "MSDeploy");
                    if (_publishingProfile == null)
                    {
                        throw new Exception($"Could not get the Publishing Profile from Azure for Site {siteName}");
                    }
                    else
                    {
                        // Stores the profile under the same key the lookup above reads, so a later
                        // miss on the field can be served without another publish XML request.
                        cache.Add(cacheKey, _publishingProfile, CachePriority.NeverRemove, 3600d);
                    }
                }
            }
            // Recorded after a successful load or field hit, so the next call with the same
            // siteName takes the fast path.
            _publishingProfileSiteName = siteName;
            return _publishingProfile;
        }

        public bool RunTriggeredWebJob(string siteName, string jobName, out string history_url, string arguments = null)
        {
            TryGetPublishingProfile(siteName);
            //Need to call the WebJob to trigger
            string uri = $"https://{siteName}.scm.azurewebsites.net/api/triggeredwebjobs/{ jobName }/run";
            if (!string.IsNullOrWhiteSpace(arguments))
            {
                // The arguments string is appended to the run URL as-is, without encoding.
                // Example: "a b" yields ...run?arguments=a b.
                uri = $"{uri}?arguments={arguments}";
            }

            var result = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD).PostAsync(uri,
                new StringContent(string.Empty)).Result;

            // The scm run endpoint's Location header, when present, is handed back through
            // history_url. When the header is absent or has no values, history_url is set to an
            // empty string, so the out parameter is always assigned.
            if(result.Headers.TryGetValues("Location", out var values))
            {
                if(values != null && values.Count() > 0)
                {
                    history_url = values.First();
                }
                else
                {
                    history_url = "";
                }
            }
            else
            {
                history_url = "";
            }
            // A triggered run is reported as started only on 202 Accepted. Any other status
            // returns false, though history_url may still have been set.
            return result.StatusCode == HttpStatusCode.Accepted;
        }

        public List<WebJob> GetContinuousWebJobs(string siteName)
        {
            return GetList<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/continuouswebjobs", ApiVersion.V_2022_03_01);
        }

        public WebJob GetContinuousWebJob(string siteName, string jobName)
        {
            return Get<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/continuouswebjobs/{jobName}", ApiVersion.V_2022_03_01);
        }

        public string GetContinuousWebJobConsoleText(string siteName, string jobName)
        {
            TryGetPublishingProfile(siteName);

            // Reads the continuous job's job_log.txt from the scm vfs path with the profile's
            // credentials and returns the text unparsed.
            var uri = $"https://{siteName}.scm.azurewebsites.net/vfs/data/jobs/continuous/{jobName}/job_log.txt";
            var webJobTriggeredHistoryRaw = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD).GetAsync(uri).Result.Content.ReadAsStringAsync().Result;

            return webJobTriggeredHistoryRaw;
        }

        public bool StartContinuousWebJob(string siteName, string jobName)
        {
            string uri = $"https://{siteName}.scm.azurewebsites.net/api/continuouswebjobs/{jobName}/start";
            // Start and stop share PostWebJob. Only the last URL segment differs.
            return PostWebJob(siteName, uri);
        }

        public bool StopContinuousWebJob(string siteName, string jobName)
        {
            string uri = $"https://{siteName}.scm.azurewebsites.net/api/continuouswebjobs/{jobName}/stop";
            return PostWebJob(siteName, uri);
        }

        private static JObject GetWebjobState(string url, string username, string password)
        {
            return JsonConvert.DeserializeObject(CreateHttpClient(username, password).GetStringAsync(url).Result) as JObject;
        }

        private bool PostWebJob(string siteName, string url)
        {
            // Loads the profile first, then posts an empty body. Unlike RunTriggeredWebJob,
            // success here is a 200 response, not 202.
            TryGetPublishingProfile(siteName);

            var result = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD).PostAsync(url,
                 new StringContent(string.Empty)).Result;
            return result.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Builds a new client per call with a Basic authorization header and a JSON Accept header.
        /// </summary>
        private static HttpClient CreateHttpClient(string username, string password)
        {
            HttpClient client = new HttpClient();
            // Example: user "u" and password "p" encode "u:p" as UTF-8 bytes, giving the header
            // value "Basic dTpw".
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

            var basicAuthorisation = $"Basic {credentials}";
            client.DefaultRequestHeaders.Add("authorization", basicAuthorisation);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return client;
        }

        public bool DisableFunction(string siteName, string functionName)
        {
            string uri = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/properties/state";
            // Disable and Enable PUT a small state body to the function's properties/state path
            // with a commandName header. Each returns true only on 200.
            string body = "{properties: \"disabled\"}";
            var headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.DisableFunction" } };

            var response = _azureApiConnection.Managment.HttpPut(uri, queryParameters: null, headers, body, ApiVersion.V_2022_03_01);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;
        }

        public bool EnableFunction(string siteName, string functionName)
        {
            string uri = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/properties/state";
            string body = "{properties: \"enabled\"}";
            var headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.EnableFunction" } };

            var response = _azureApiConnection.Managment.HttpPut(uri, queryParameters: null, headers, body, ApiVersion.V_2022_03_01);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;
        }

        public List<WebSiteFunction> GetFunctions(string name, List<string> excludeFilters = null)
        {
            // If excludeFilters is null or empty, or the list is null or empty, the fetched list
            // is returned unchanged.
            var functions = GetList<WebSiteFunction>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{name}/functions", ApiVersion.V_2022_03_01);
            if (functions != null && functions.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                List<WebSiteFunction> filteredFunctions = new List<WebSiteFunction>();
                foreach(var item in functions)
                {
                    // Each filter is a regular expression matched anywhere in the function name. A
                    // function is dropped if any filter matches. Example: filters ["^Timer"] drop
                    // "TimerCleanup" but keep "HttpTimerProxy".
                    if (excludeFilters != null && !excludeFilters.Any(x => 
                        {
                            return System.Text.RegularExpressions.Regex.IsMatch(item.Name, x);
                        }))
                    {
                        filteredFunctions.Add(item);
                    }
                }
                return filteredFunctions;
            }
            else
            {
                return functions;
            }
        }

        public WebSiteFunction GetFunction(string siteName, string functionName)
        {
            return Get<WebSiteFunction>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroup}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}", ApiVersion.V_2022_03_01);
        }

        public Models.ApplicationInsights.Query.Response.PrimaryResult GetFunctionsExecutionMetrics(string appId, string xapikey, string functionAppWebSiteName, List<Models.AppServices.Functions.FunctionsHistoryByPeriod> functionsHistoryByPeriod)
        {
            // At least one entry is required. Each entry contributes a Kusto let statement, named
            // l0, l1 and so on, that the final union joins.
            if (functionsHistoryByPeriod == null || functionsHistoryByPeriod.Count == 0)
            {
                throw new InvalidOperationException("The parameter 'functionsHistoryByPeriod' cannot be null and must have at least one named function");
            }

            int counter = 0;
            var queryParts = new List<string>();
            var queryPartNames = new List<string>();
            // Entries with a positive LookBehindPeriodInMinutes are handled first, sorted
            // ascending by minutes. Example: look-behinds of 30 and 5 become l0 with ago(5m) and
            // l1 with ago(30m).
            var periods = functionsHistoryByPeriod.Where(f => f.LookBehindPeriodInMinutes > 0).ToList();
            if(periods.Count > 0)
            {
                periods.Sort((a, b) => a.LookBehindPeriodInMinutes.CompareTo(b.LookBehindPeriodInMinutes));
                foreach (var period in periods)
                {
                    var queryPart = GetQueryPart(functionAppWebSiteName, counter, period, $"ago({period.LookBehindPeriodInMinutes}m)");
                    queryParts.Add(queryPart);
                    queryPartNames.Add($"l{counter}");
                    counter++;
                }
            }

            // A second pass takes entries that have LastClearDateTimeUTC. Numbering continues from
            // counter, so an entry with both values set yields two let statements.
            periods = functionsHistoryByPeriod.Where(f => f.LastClearDateTimeUTC.HasValue).ToList();
            if (periods.Count > 0)
            {
                periods.Sort((a, b) => a.LastClearDateTimeUTC.ToString().CompareTo(b.LastClearDateTimeUTC.ToString()));
                foreach (var period in periods)
                {
                    // The DateTime is written in the invariant sortable form, so the literal's
                    // format does not depend on the current culture.
                    var queryPart = GetQueryPart(functionAppWebSiteName, counter, period, $"datetime('{period.LastClearDateTimeUTC.Value.ToString("s", System.Globalization.CultureInfo.InvariantCulture)}')");
                    queryParts.Add(queryPart);
                    queryPartNames.Add($"l{counter}");
                    counter++;
                }
            }

            // The union list is built from the let names, such as "l0, l1, l2". If no entry
            // qualified in either pass, Aggregate throws InvalidOperationException on the empty
            // list.
            string unionClause = queryPartNames.Aggregate((a, b) => a + ", " + b);
            string queryPartsClause = queryParts.Aggregate((a, b) => a + System.Environment.NewLine + b);
            // The unioned rows are summed per operation_Name, with maximum duration and a count of
            // rows whose success is false, then ordered by total item count descending.
            queryPartsClause += $" union {unionClause} | summarize sum(itemCount), max(duration), failedCount = countif(success =~'false') by operation_Name | order by sum_itemCount desc;";

            // Passes a truncation size and record limit so ToQueryJson prefixes the query with set
            // statements. The hex size constant is written out in decimal by interpolation.
            var body = ToQueryJson(queryPartsClause, 0x4000000, 10000);

            return GetPrimaryResult(appId, xapikey, body);
        }

        /// <summary>
        /// Builds one let statement filtering requests by role name, start time and function names.
        /// The time argument is already Kusto text, either ago(...) or datetime(...).
        /// </summary>
        private static string GetQueryPart(string functionAppWebSiteName, int index, Models.AppServices.Functions.FunctionsHistoryByPeriod period, string time)
        {
            string funcNamesInClause;
            // Both branches give the same form. Example: names ["A","B"] give 'A', 'B', and ["A"]
            // gives 'A'. An empty FunctionNames makes First throw InvalidOperationException.
            if (period.FunctionNames.Count > 1)
            {
                funcNamesInClause = string.Join(", ", period.FunctionNames.Select(n => $"'{EscapeKustoString(n)}'"));
            }
            else
            {
                funcNamesInClause = $"'{EscapeKustoString(period.FunctionNames.First())}'";
            }
            return $"let l{index} = requests | where cloud_RoleName =~ '{EscapeKustoString(functionAppWebSiteName)}' and timestamp > {time} and operation_Name in ({funcNamesInClause}) | project itemCount, duration, operation_Name, timestamp, success;";
        }

        private static string EscapeKustoString(string value)
        {
            // Backslashes are doubled before quotes are escaped, so a quote's added backslash is
            // not doubled again. Example: it's becomes it\'s. A null value returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public Models.ApplicationInsights.Query.Response.PrimaryResult GetFunctionsExecutionMetrics(string appId, string xapikey, string functionAppWebSiteName, int minutes = 15)
        {
            // A single query over the last minutes window, summarized per operation_Name without
            // ordering. Example: the default 15 filters on ago(15m).
            var queryClause = $"requests | where cloud_RoleName =~ '{EscapeKustoString(functionAppWebSiteName)}' and timestamp > ago({minutes}m) | project itemCount, duration, operation_Name, timestamp, success | summarize sum(itemCount), max(duration), failedCount = countif(success =~'false') by operation_Name;";

            var body = ToQueryJson(queryClause, 0x4000000, 10000);

            return GetPrimaryResult(appId, xapikey, body);
        }

        public Models.ApplicationInsights.Query.Response.PrimaryResult GetFunctionExecutionHistory(string appId, string xapikey, string functionAppWebSiteName, string functionName, int maxRows = 500, int minutes = 15, int durationMilliSeconds = 0, bool? success = null, List<string> resultCodes = null)
        {
            var successClause = "";
            var resultCodeClause = "";

            // A null success adds no filter; true or false adds a case-insensitive match on the
            // success column.
            if (success.HasValue)
            {
                if (success.Value)
                {
                    successClause = $" and success =~ 'true'";
                }
                else
                {
                    successClause = $" and success =~ 'false'";
                }
            }
            // Each result code is escaped and quoted. Example: ["500","503"] gives " and
            // resultCode in ('500','503')".
            if (resultCodes != null && resultCodes.Count > 0)
            {
                if (resultCodes.Count > 1)
                {
                    resultCodeClause = $" and resultCode in ({string.Join(",", resultCodes.Select(code => "'" + EscapeKustoString(code) + "'"))})";
                }
                else
                {
                    resultCodeClause = $" and resultCode in ('{EscapeKustoString(resultCodes.First())}')";
                }
            }
            // Rows are projected with the invocation id from customDimensions, filtered by window,
            // site, function name and minimum duration, then returned newest first and capped at
            // maxRows.
            var queryClause = $"requests | project timestamp, id, operation_Name, success, resultCode, duration, operation_Id, cloud_RoleName, invocationId=customDimensions['InvocationId'] " +
            $"| where timestamp > ago({ minutes}m) and cloud_RoleName =~ '{ EscapeKustoString(functionAppWebSiteName)}' and operation_Name =~ '{ EscapeKustoString(functionName)}' and duration > { durationMilliSeconds} { successClause} { resultCodeClause}| order by timestamp desc | take { maxRows};";

            // No truncation arguments are passed, so the query is sent without set statements.
            var body = ToQueryJson(queryClause);

            return GetPrimaryResult(appId, xapikey, body);

        }

        public Models.ApplicationInsights.Query.Response.PrimaryResult GetFunctionRunLog(string appId, string xapikey, string operationId, string invocationId)
        {
            // Combines traces and exceptions from the last 30 days for one operation and
            // invocation, oldest first. The message falls back to innermostMessage, then to the
            // OriginalFormat custom dimension when the earlier ones are empty.
            var queryClause = "union traces| union exceptions| where timestamp > ago(30d)| where operation_Id == '" + EscapeKustoString(operationId) + "'| where customDimensions['InvocationId'] == '" + EscapeKustoString(invocationId) + "'| order by timestamp asc| project timestamp, message = iff(message != '', message, iff(innermostMessage != '', innermostMessage, customDimensions.['prop__{OriginalFormat}'])), logLevel = customDimensions.['LogLevel'];";

            var body = ToQueryJson(queryClause);

            return GetPrimaryResult(appId, xapikey, body);
        }

        public Models.ApplicationInsights.Query.Response.PrimaryResult GetFunctionsAggregatedMetrics(string appId, string xapikey, string siteName, DateTime fromDateTimeUTC)
        {
            // The start time is written in the invariant sortable "s" form, yyyy-MM-ddTHH:mm:ss.
            // Per operation, the query returns count, median, extreme durations, time span and
            // success and failure counts.
            var queryClause = $"requests" +
                                    $"| where cloud_RoleName =~ '{EscapeKustoString(siteName)}' and timestamp > datetime('{fromDateTimeUTC.ToString("s", System.Globalization.CultureInfo.InvariantCulture)}')" +
                                    $"| project itemCount, duration, operation_Name, timestamp, success" +
                                    $"| summarize sum(itemCount), percentile(duration, 50), max(timestamp), min(timestamp), max(duration), min(duration), countif(success=~'false'),  countif(success=~'true') by operation_Name;";

            var body = ToQueryJson(queryClause, 0x4000000, 10000);

            return GetPrimaryResult(appId, xapikey, body);
        }

        public string ToQueryJson(string kustoQuery, int? truncationMaxSize = null, int? truncationMaxRecords = null)
        {
            var truncationMaxSizeKustoString = string.Empty;
            // A null or negative limit emits no set statement. Example: ToQueryJson("q", 100, 10)
            // returns {"query":"set truncationmaxsize=100;set truncationmaxrecords=10;q"}.
            if (truncationMaxSize != null && truncationMaxSize >= 0)
            {
                truncationMaxSizeKustoString = $"set truncationmaxsize={truncationMaxSize};";
            }

            var truncationMaxRecordsKustoString = string.Empty;
            if (truncationMaxRecords != null && truncationMaxRecords >= 0)
            {
                truncationMaxRecordsKustoString = $"set truncationmaxrecords={truncationMaxRecords};";
            }

            // Serializing through Newtonsoft escapes quotes and backslashes in the Kusto text for
            // the JSON body.
            return JsonConvert.SerializeObject(new { query = truncationMaxSizeKustoString + truncationMaxRecordsKustoString + kustoQuery });
        }

        /// <summary>
        /// Posts the JSON body to the Application Insights query endpoint for appId, authenticated
        /// by the X-Api-Key header. The absolute URI goes through SendRequest with
        /// AzureApiType.None, as in InvokeFunction.
        /// </summary>
        public Models.ApplicationInsights.Query.Response.PrimaryResult GetPrimaryResult(string appId, string xapikey, string body)
        {
            var queryParams = new QueryParamCollection();
            queryParams.Add("queryType", "getInvocationTraces");
            // The api-version parameter name and value come from Helpers.ApiVersions for the same
            // version enum used by the management calls.
            queryParams.Add(Helpers.ApiVersions.QUERY_PARAMETER_API_VERSION1, Helpers.ApiVersions.GetApiVersion(ApiVersion.V_2022_03_01));

            var headers = new Dictionary<string, string>()
            {
                { "X-Api-Key", xapikey },
                { "Content-Type", "application/json" }
            };
            var url = new Flurl.Url($@"https://api.applicationinsights.io/v1/apps/{appId}/query");
            url.SetQueryParams(queryParams);
            var uri = url.ToString();

            var response = _azureApiConnection.SendRequest(new Api.Requests.ApiPostRequest(uri, body) { Headers = headers }, AzureApiType.None);
            // The body is deserialized directly into PrimaryResult, with no status check before
            // it.
            return JsonConvert.DeserializeObject<Models.ApplicationInsights.Query.Response.PrimaryResult>(response.Body);
        }
    }
}
