/*
 * Polls one monitoring agent over HTTP and mirrors what it reports into the configuration
 * database. Sync is the entry point. It loads the agent by its id and fetches the agent's "source"
 * endpoint, through either a Service Bus relay or a plain request. It maps the body into a
 * detached MonitorAgent, then reconciles the agent row, its categories, its applications and its
 * resources, in that order. State kept between calls (the last ETag, the count of failed tries and
 * the next polling delay) lets a 304 skip all writes. It also lets failures be retried a set
 * number of times before the agent and its resources are flagged unavailable.
 */
namespace Gallerel.Service.MonitoringService
{
    using VALRITO.Libraries.Common.Cache;
    using VALRITO.Libraries.Core;
    using VALRITO.Libraries.Model.Config;
    using VALRITO.Libraries.Model.Log;
    using VALRITO.Libraries.Service.Contracts;
    using VALRITO.Libraries.Utils.Extensions;
    using VALRITO.Libraries.Utils.Helpers;
    using log4net;
    using LazyCache;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Gallerel.Service.MonitoringService.Helpers;
    using Gallerel.Service.MonitoringService.Models;
    using Gallerel.Service.MonitoringService.WorkItems;

    /// <summary>
    /// Each instance is bound to one agent id for its lifetime. The ETag, try counter and interval
    /// fields carry over between Sync calls, so they only have effect when the same instance serves
    /// successive polls of that agent.
    /// </summary>
    public class SourceSyncer
    {
        /// <summary>
        /// Data-access managers. The constructor builds each one from the same connection string
        /// and current user, and Sync and its helpers go through them for every database read and
        /// write.
        /// </summary>
        private readonly AuditManager _auditManager;
        private readonly MonitorEventManager _monitorEventManager;
        private readonly MonitorAgentManager _monitorAgentManager;
        private readonly ResourceManager _resourceManager;
        private readonly ApplicationManager _applicationManager;
        private readonly CategoryManager _categoryManager;
        private readonly AlarmManager _alarmManager;
        private readonly DistributedNotificationManager _distributedNotificationManager;
        private readonly IntegrationManager _integrationManager;
        private readonly CustomFieldManager _customFieldManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly MonitorViewManager _monitorViewManager;
        private readonly UserNotificationManager _userNotificationManager;
        private readonly SystemParameterManager systemParameterManager;
        private readonly StylesheetManager _stylesheetManager;
        private readonly IAppCache _cache;

        private readonly int _sourceId;
        /// <summary>
        /// Delay in milliseconds before the next poll, as this class computes it. Each Sync sets it
        /// from the agent's polling interval (30 seconds gives 30000). When a failed try is
        /// scheduled for retry, it is replaced by the retry interval.
        /// </summary>
        public double sourcePollingInterval;
        /// <summary>
        /// Number of consecutive failed tries. The request methods only send If-None-Match while it
        /// is 0, and both failure handlers compare it with the agent's retry count. It returns to 0
        /// after a successfully mapped response or a 304.
        /// </summary>
        public int requestTries;
        private readonly ILog _log;
        /// <summary>
        /// Used for logging, for mapping the response body, and for building the lists of
        /// categories, applications and resources to delete, insert and update.
        /// </summary>
        public SourceHelper _sourceHelper;
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Last ETag returned by the agent, null until a response carries one. It is only
        /// overwritten by a non-empty header value, so a response without an ETag keeps the
        /// previous one for the next conditional request.
        /// </summary>
        private string _eTag;

        public SourceSyncer(double interval, string currentUser, ref IServiceSettings settings, int sourceId)
        {
            //Cast Service Settings
            _settings = (ExtendedServiceSettings)settings;

            // The settings cast just above throws InvalidCastException unless the object is an
            // ExtendedServiceSettings. The interval passed in only lasts until the first Sync,
            // which recomputes it from the stored agent.
            sourcePollingInterval = interval;
            _log = LogManager.GetLogger(string.Format("SourceSyncer_MonitorAgentId_{0}", sourceId));
            // The helper receives the same settings by reference and the agent id, and every log
            // line of this class goes through it.
            _sourceHelper = new SourceHelper(currentUser, ref settings, sourceId);

            //Measure performance
            var performanceWatch = new Stopwatch();
            performanceWatch.Start();

            // The cache comes from the shared CacheManager for this connection string and is
            // wrapped in a LazyCache CachingService.
            var cachingService = new CachingService(CacheManager.Instance.GetCache(settings.ConnectionString));
            _cache = cachingService;
            _sourceId = sourceId;
            _auditManager = new AuditManager(settings.ConnectionString, currentUser);
            _monitorEventManager = new MonitorEventManager(settings.ConnectionString, currentUser);
            _monitorAgentManager = new MonitorAgentManager(settings.ConnectionString, currentUser);
            _resourceManager = new ResourceManager(settings.ConnectionString, currentUser);
            _applicationManager = new ApplicationManager(settings.ConnectionString, currentUser);
            _categoryManager = new CategoryManager(settings.ConnectionString, currentUser);
            _alarmManager = new AlarmManager(settings.ConnectionString, currentUser);
            _distributedNotificationManager = new DistributedNotificationManager(settings.ConnectionString, currentUser);
            _integrationManager = new IntegrationManager(settings.ConnectionString, currentUser);
            _customFieldManager = new CustomFieldManager(settings.ConnectionString, currentUser);
            _customMetaDataManager = new CustomMetaDataManager(settings.ConnectionString, currentUser);
            _monitorViewManager = new MonitorViewManager(settings.ConnectionString, currentUser);
            _userNotificationManager = new UserNotificationManager(settings.ConnectionString, currentUser);
            systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            _stylesheetManager = new StylesheetManager(settings.ConnectionString, currentUser);

            performanceWatch.Stop();
            // Only the time spent creating the cache and the managers is measured, logged at DEBUG
            // level.
            _sourceHelper.Log($"Time elapsed in source sync constructor: {performanceWatch.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
            performanceWatch.Reset();
        }

        /// <summary>
        /// Gets the data for a specific agent with the specified timeout
        /// </summary>
        /// <param name="source">source</param>
        /// <returns></returns>
        public ServerData RequestSourceData(MonitorAgent source)
        {
            // Measure request performance
            var requestDataPerformance = new Stopwatch();
            requestDataPerformance.Start();

            // Neither request method lets a WebException escape; it is returned in
            // ServerData.Exception, so callers inspect the result instead of catching. Exceptions
            // of other types still propagate out of this method and out of Sync.
            ServerData requestJsonResult;

            // if the reachability type is SERVICEBUSRELAY
            if (source.ConnectionType == ConnectionType.ServiceBusRelay)
            {
                // Relay agents get a request with a signed Authorization token built from parts of
                // AuthenticationKey. Every other connection type goes through the plain request.
                requestJsonResult = RequestMethodServiceBusRelay(source);
            }
            else // use the default HTTP request method
            {
                requestJsonResult = RequestMethodDefault(source);
            }

            requestDataPerformance.Stop();
            _sourceHelper.Log($"Time elapsed in RequestData: {requestDataPerformance.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
            requestDataPerformance.Reset();

            return requestJsonResult;
        }

        /// <summary>
        /// Requests the data the service bus relay method.
        /// </summary>
        /// <param name="source">Source</param>
        /// <returns>Server data.</returns>
        private ServerData RequestMethodServiceBusRelay(MonitorAgent source)
        {
            // AuthenticationKey holds several named values for the relay. The key name and shared
            // key sign the token; the separate AuthenticationKey value is what goes into X-ApiKey
            // when authentication is enabled.
            var keyName = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("SharedAccessKeyName");
            var sharedKey = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("SharedAccessKey");
            var authenticationKey = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("AuthenticationKey");

            // Create a new generated token for the current source with its URL, shared key, and key name
            var generatedToken = ServiceBusRelayHelper.CreateToken(source.ServiceURL, keyName, sharedKey);

            // Get the service URL
            var requestURL = source.ServiceURL;

            // If the URL doesn't have a "/" at the end, add it
            if (requestURL.Last() != '/')
            {
                requestURL += "/";
            }

            // Append "source" to the URL request
            requestURL += "source";

            _sourceHelper.Log($"Requesting data from URL: '{requestURL}'", SourceHelper.LogLevel.DEBUG);

            var result = new ServerData();
            // HttpWebRequest reports a non-success status code as a WebException from GetResponse.
            // That is why 304 Not Modified is handled in the catch block below and not after the
            // read.
            var webRequest = (HttpWebRequest)WebRequest.Create(requestURL);

            // Set the authentication header where the generated token will be used
            webRequest.Headers.Set("Authorization", generatedToken);

            // Set the If-None-Match in the header with the ETag value
            if (!(string.IsNullOrEmpty(_eTag)) && requestTries == 0)
            {
                // The conditional header is only sent on a first try with a known ETag. Once a try
                // has failed, the request omits it, so the agent has to return a full body instead
                // of a 304.
                webRequest.Headers.Set("If-None-Match", _eTag);
            }
            else
            {
                // Setting the header to null leaves it off, making the request unconditional.
                webRequest.Headers.Set("If-None-Match", null);
            }

            if (source.Timeout != null && source.Timeout > 0)
            {
                _sourceHelper.Log($"Request Timeout: {source.Timeout.Value} Seconds", SourceHelper.LogLevel.DEBUG);
                // The agent's timeout is in seconds and the request's in milliseconds, so 45
                // becomes 45000. A null, zero or negative value falls back to 120 seconds, that is
                // 120000 ms.
                webRequest.Timeout = (int)SecondsToMilliseconds((int)source.Timeout);
            }
            else
            {
                webRequest.Timeout = (int)SecondsToMilliseconds(120);  // Increasing the request timeout.
            }

            if (source.AuthenticationEnabled)
            {
                // Only the parsed AuthenticationKey part is sent here. The plain request method
                // sends the whole AuthenticationKey string instead.
                webRequest.Headers.Set("X-ApiKey", authenticationKey); //API KEY Support
            }

            try
            {
                string content;
                string responseETag;
                // Both the body and the ETag header are read inside the using blocks, before the
                // response and its stream are disposed.
                using (var response = webRequest.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    content = reader.ReadToEnd();
                    responseETag = response.Headers.Get("ETag");
                }

                if (!(string.IsNullOrEmpty(responseETag)))
                {
                    _sourceHelper.Log("ETag found: " + responseETag, SourceHelper.LogLevel.DEBUG);
                    // Only a non-empty ETag replaces the stored one.
                    _eTag = responseETag;
                }
                else
                {
                    _sourceHelper.Log($"Empty ETag found. Possible Reason: This might be the initial call to server, Agent: {source.Name}.", SourceHelper.LogLevel.DEBUG);
                }

                result.Result = content;
            }
            catch (WebException e)
            {
                // A null Response means no HTTP reply arrived, for example a timeout or a failed
                // connection. Only Status is logged and HttpStatusCode is not assigned, but
                // Exception is still set below, so Sync counts this as a failed try.
                if (e.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)e.Response).StatusCode;

                    _sourceHelper.Log($"WebException thrown. StatusCode {statusCode}, Agent: {source.Name}.", SourceHelper.LogLevel.DEBUG);
                    // A 401 is logged without reading the body. A 304 is not logged as an error
                    // and leaves Result null. Any other status stores the error body as Result.
                    if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        _sourceHelper.Log($"Response status code: {statusCode}", SourceHelper.LogLevel.ERROR);
                    }
                    else if (statusCode != HttpStatusCode.NotModified)
                    {
                        _sourceHelper.Log($"Exception while requesting data. StatusCode: {statusCode}, Agent: {source.Name}. Exception: {e}", SourceHelper.LogLevel.ERROR);
                        result.Result = GetErrorFromResponse(e); // Getting application specific exceptions...
                    }

                    // The status is recorded for every HTTP error, 304 included, which
                    // HandleRequestException treats as an unchanged body rather than a failure.
                    result.HttpStatusCode = statusCode;
                }
                else
                {
                    _sourceHelper.Log($"WebException thrown. Status {e.Status}, Agent: {source.Name}", SourceHelper.LogLevel.DEBUG);
                }

                // Exception is set for a 304 too, so Sync routes every caught result through
                // HandleRequestException and never maps it.
                result.Exception = e;
            }

            return result;
        }

        /// <summary>
        /// Gets the specific error from an exception
        /// </summary>
        /// <param name="wex"></param>
        /// <returns></returns>
        public string GetErrorFromResponse(WebException wex)
        {
            try
            {
                string result;

                // The cast expects the response stream to be a MemoryStream that can be rewound.
                // Any failure here, that cast included, is caught below, logged and turned into a
                // null result.
                using (var stream = (MemoryStream)((HttpWebResponse)wex.Response).GetResponseStream())
                {
                    // Rewinding to 0 reads the body from its start even if the stream was read
                    // before.
                    stream.Position = 0;
                    using (var sReader = new StreamReader(stream))
                    {
                        result = sReader.ReadToEnd();
                    }

                    _sourceHelper.Log("Error Body: '" + result + "'", SourceHelper.LogLevel.DEBUG);
                }

                return result;
            }
            catch (Exception e)
            {
                _sourceHelper.Log($"GetErrorFromResponse: There is a problem reading the response for Web Exception: '{wex}'", SourceHelper.LogLevel.ERROR, exception: e);
            }

            // Reached only after a logged failure, so the caller gets null in Result instead of an
            // exception.
            return null;
        }

        /// <summary>
        /// Requests the data the default method.
        /// </summary>
        /// <param name="source">Source</param>
        /// <returns>Server data.</returns>
        private ServerData RequestMethodDefault(MonitorAgent source)
        {
            // Get the service URL
            var requestURL = source.ServiceURL;

            // If the URL doesn't have a "/" at the end, add it
            if (requestURL.Last() != '/')
            {
                requestURL += "/";
            }

            // Append "source" to the URL request
            requestURL += "source";

            _sourceHelper.Log($"Requesting data from URL: '{requestURL}'", SourceHelper.LogLevel.DEBUG);

            var result = new ServerData();
            var webRequest = (HttpWebRequest)WebRequest.Create(requestURL);

            // Set the If-None-Match in the header with the ETag value
            if (!(string.IsNullOrEmpty(_eTag)) && requestTries == 0)
            {
                // Same conditional-request rule as the relay path: If-None-Match only on a first
                // try after an ETag has been stored.
                webRequest.Headers.Set("If-None-Match", _eTag);
            }
            else
            {
                webRequest.Headers.Set("If-None-Match", null);
            }

            if (source.Timeout != null && source.Timeout > 0)
            {
                _sourceHelper.Log($"Request Timeout: {source.Timeout.Value} Seconds", SourceHelper.LogLevel.DEBUG);
                // Same conversion and 120-second fallback as the relay path.
                webRequest.Timeout = (int)SecondsToMilliseconds((int)source.Timeout);
            }
            else
            {
                webRequest.Timeout = (int)SecondsToMilliseconds(120);  // Increasing the request timeout.
            }

            if (source.AuthenticationEnabled)
            {
                // The whole AuthenticationKey value is sent as the API key; no token or
                // Authorization header is used on this path.
                webRequest.Headers.Set("X-ApiKey", source.AuthenticationKey); //API KEY Support
            }

            try
            {
                string content;
                string responseETag;
                using (var response = webRequest.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    content = reader.ReadToEnd();

                    //Get the Header ETag data
                    responseETag = response.Headers.Get("ETag");
                }

                if (!(string.IsNullOrEmpty(responseETag)))
                {
                    _sourceHelper.Log("ETag found: " + responseETag, SourceHelper.LogLevel.DEBUG);
                    // As on the relay path, an empty ETag keeps the one stored earlier.
                    _eTag = responseETag;
                }
                else
                {
                    _sourceHelper.Log("Empty ETag found. Reason: This might be the initial call to server.", SourceHelper.LogLevel.DEBUG);
                }

                result.Result = content;
            }
            catch (WebException e)
            {
                // Same status handling as the relay path: no reply leaves HttpStatusCode
                // unassigned, 401 and 304 leave Result empty, and other codes store the error
                // body.
                if (e.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)e.Response).StatusCode;

                    _sourceHelper.Log($"WebException thrown. StatusCode {statusCode}.", SourceHelper.LogLevel.DEBUG);
                    if (statusCode == HttpStatusCode.Unauthorized)
                    {
                        _sourceHelper.Log($"Response status code: {statusCode}", SourceHelper.LogLevel.ERROR);
                    }
                    else if (statusCode != HttpStatusCode.NotModified)
                    {
                        _sourceHelper.Log($"Exception while requesting data. StatusCode: {statusCode}. Exception: {e}", SourceHelper.LogLevel.ERROR);
                        result.Result = GetErrorFromResponse(e); // Getting application specific exceptions...
                    }

                    result.HttpStatusCode = statusCode;
                }
                else
                {
                    _sourceHelper.Log($"WebException thrown. Status: {e.Status}.", SourceHelper.LogLevel.DEBUG);
                }

                // Set for every caught WebException, 304 included, so Sync never maps this result.
                result.Exception = e;
            }

            return result;
        }

        /// <summary>
        /// Synchronizes the MonitoringAgent with the data JsonResult response
        /// </summary>
        public void Sync(out bool isDeleted, ref LogAuditHelper logAuditHelper)
        {
            //Measure performance
            var performanceWatch = new Stopwatch();
            performanceWatch.Start();

            //Get agent from configDb based on it's agent
            _sourceHelper.Log($"Executing Sync for agent: {_sourceId}", SourceHelper.LogLevel.DEBUG);
            // The agent is re-read from the database on every call, so changes to its settings
            // take effect on the next poll.
            var monitorAgent = _monitorAgentManager.GetById(_sourceId, true);

            // A missing row and a row flagged IsDeleted both report isDeleted = true and end the
            // call before any request is made.
            if (monitorAgent == null)
            {
                isDeleted = true;
                _sourceHelper.Log($"Monitoring Agent with id {_sourceId} is not found in the database. It is now flagged as deleted. Exiting Sync", SourceHelper.LogLevel.INFO);
                return;
            }

            // Recomputed on every call, after the null check (it needs the row) but before the
            // deleted check. CheckAndGetMinPollingInterval's result is treated as seconds, so 60
            // becomes 60000 ms.
            sourcePollingInterval = SecondsToMilliseconds(SourceCoordinatorWorkerItem.CheckAndGetMinPollingInterval(monitorAgent.PollingInterval, 30));

            if (monitorAgent.IsDeleted)
            {
                isDeleted = true;
                _sourceHelper.Log($"Monitoring Agent with id {_sourceId} is flagged as deleted. Exiting Sync", SourceHelper.LogLevel.INFO);
                return;
            }

            // As an out parameter, isDeleted must be assigned on every path.
            // HandleRequestException receives it by ref but does not change it, so it stays false
            // from here on.
            isDeleted = false;

            //Try to get the data from source
            var serverData = RequestSourceData(monitorAgent);
            // Any exception in ServerData, a 304 included, ends the sync here. Categories,
            // applications and resources are only loaded when there is a body to map.
            if (serverData.Exception != null)
            {
                HandleRequestException(ref isDeleted, monitorAgent, serverData, ref logAuditHelper);
                return;
            }

            //get extra info
            monitorAgent.Categories = _categoryManager.GetByMonitorAgentId(_sourceId).ToList();
            monitorAgent.Applications = _applicationManager.GetByMonitorAgentId(_sourceId).ToList();
            monitorAgent.Resources = _resourceManager.GetByMonitorAgentId(_sourceId);

            MonitorAgent externalMonitorAgent;
            try
            {
                _sourceHelper.Log($"Start mapping response to model for agent {_sourceId}...", SourceHelper.LogLevel.DEBUG);
                // The body is mapped into a fresh agent seeded only with the id and name. The
                // stored agent is left unchanged by mapping and stays available for comparison.
                externalMonitorAgent = _sourceHelper.MapJsonResponseToMonitorAgentModel(new MonitorAgent { MonitorAgentId = monitorAgent.MonitorAgentId, Name = monitorAgent.Name }, serverData.Result, ref logAuditHelper);
                _sourceHelper.Log($"... End mapping response to model for agent {_sourceId}", SourceHelper.LogLevel.DEBUG);
            }
            catch (Exception e)
            {
                // A mapping failure counts as a failed try like a request failure, using the same
                // retry count and interval.
                HandleMapJsonResponseToSourceModelException(monitorAgent, serverData, ref logAuditHelper, e);
                return;
            }

            // Set source ConnectionStatus to Connected
            _monitorAgentManager.AliveStatus(monitorAgent, true);
            // A mapped body ends any failure streak, so the next request may be conditional again.
            requestTries = 0;

            // Reset LogText to null
            if (monitorAgent.LogText != null)
            {
                monitorAgent.LogText = null;
                _monitorAgentManager.SaveLogText(monitorAgent, null);
            }

            // Order matters here. Categories are written, then reloaded as active rows, before the
            // external model is updated from them; applications go through the same cycle before
            // resources. Each later diff therefore sees the stored rows of the step before it,
            // including rows just inserted.
            monitorAgent = SyncMonitorAgent(monitorAgent, externalMonitorAgent, ref logAuditHelper);
            SyncCategories(monitorAgent, externalMonitorAgent, ref logAuditHelper);
            monitorAgent.Categories = _categoryManager.GetActiveByMonitorAgentId(_sourceId).ToList();
            externalMonitorAgent = _sourceHelper.UpdateExternalSourceWithCategories(monitorAgent, externalMonitorAgent);
            SyncApplications(monitorAgent, externalMonitorAgent, ref logAuditHelper);
            monitorAgent.Applications = _applicationManager.GetActiveByMonitorAgentId(_sourceId).ToList();
            externalMonitorAgent = _sourceHelper.UpdateExternalSourceWithApplications(monitorAgent, externalMonitorAgent);
            SyncResources(monitorAgent, externalMonitorAgent, ref logAuditHelper);

            performanceWatch.Stop();
            _sourceHelper.Log($"Time elapsed in Sync  for agent: '{_sourceId}': {performanceWatch.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
            performanceWatch.Reset();
        }

        /// <summary>
        /// Synchronizes the monitor agent based on the provided monitor agent and external source data.
        /// </summary>
        /// <param name="monitorAgent">The monitor agent.</param>
        /// <param name="externalMonitorAgent">The external monitor agent.</param>
        /// <param name="logAuditHelper">The log audit helper.</param>
        /// <returns>The synchronized monitor agent.</returns>
        private MonitorAgent SyncMonitorAgent(MonitorAgent monitorAgent, MonitorAgent externalMonitorAgent, ref LogAuditHelper logAuditHelper)
        {
            // Compares the six fields the agent reports about itself. Only when one differs are
            // all six copied and SaveSync called, so an unchanged agent costs no write. The same
            // instance is returned either way.
            if (monitorAgent.Environment != externalMonitorAgent.Environment ||
                monitorAgent.Server != externalMonitorAgent.Server ||
                monitorAgent.Version != externalMonitorAgent.Version ||
                monitorAgent.AgentType != externalMonitorAgent.AgentType ||
                monitorAgent.IsSupportingMetrics != externalMonitorAgent.IsSupportingMetrics ||
                monitorAgent.IsSupportingDynamicValues != externalMonitorAgent.IsSupportingDynamicValues)
            {
                _sourceHelper.Log("SyncMonitorAgent: Updating the Monitoring Agent, " + monitorAgent.Name, SourceHelper.LogLevel.DEBUG);
                monitorAgent.Environment = externalMonitorAgent.Environment;
                monitorAgent.Server = externalMonitorAgent.Server;
                monitorAgent.Version = externalMonitorAgent.Version;
                monitorAgent.AgentType = externalMonitorAgent.AgentType;
                monitorAgent.IsSupportingMetrics = externalMonitorAgent.IsSupportingMetrics;
                monitorAgent.IsSupportingDynamicValues = externalMonitorAgent.IsSupportingDynamicValues;

                _monitorAgentManager.SaveSync(monitorAgent, logAuditHelper.CorrelationId);
            }

            return monitorAgent;
        }

        /// <summary>
        /// Applies the helper's three lists in the order delete, insert, update, with one manager
        /// call per category, each tagged with the audit correlation id. An empty list skips both
        /// its step and its log line.
        /// </summary>
        private void SyncCategories(MonitorAgent monitorAgent, MonitorAgent externalMonitorAgent, ref LogAuditHelper logAuditHelper)
        {
            //delete categories that no longer exist
            var categoriesToDelete = _sourceHelper.GetCategoriesToDelete(monitorAgent, externalMonitorAgent);
            if (categoriesToDelete.Count > 0)
            {
                _sourceHelper.Log($"Deleting {categoriesToDelete.Count} categories in the model no longer part of the response for agent: {monitorAgent.Name}.", SourceHelper.LogLevel.DEBUG);

                foreach (var categoryToDelete in categoriesToDelete)
                {
                    _categoryManager.Delete(categoryToDelete, logAuditHelper.CorrelationId);
                }
            }

            //insert new categories
            var categoriesToInsert = _sourceHelper.GetCategoriesToInsert(monitorAgent, externalMonitorAgent);
            if (categoriesToInsert.Count > 0)
            {
                _sourceHelper.Log($"Insert {categoriesToInsert.Count} categories that no longer exist for agent: '{monitorAgent.Name}'", SourceHelper.LogLevel.DEBUG);

                foreach (var categoryToInsert in categoriesToInsert)
                {
                    _categoryManager.Insert(categoryToInsert, logAuditHelper.CorrelationId);
                }
            }

            //update categories
            var categoriesToUpdate = _sourceHelper.GetCategoriesToUpdate(monitorAgent, externalMonitorAgent);
            if (categoriesToUpdate.Count > 0)
            {
                _sourceHelper.Log($"Update {categoriesToUpdate.Count} existing categories with the ones received for agent {monitorAgent.Name}", SourceHelper.LogLevel.DEBUG);

                foreach (var categoryToUpdate in categoriesToUpdate)
                {
                    _categoryManager.Update(categoryToUpdate, logAuditHelper.CorrelationId);
                }
            }
        }

        /// <summary>
        /// Same delete, insert, update pattern as the categories, one call per application. It runs
        /// after the categories are reloaded, so the helper compares against the stored category
        /// rows.
        /// </summary>
        private void SyncApplications(MonitorAgent monitorAgent, MonitorAgent externalMonitorAgent, ref LogAuditHelper logAuditHelper)
        {
            var applicationsToDelete = _sourceHelper.GetApplicationsToDelete(monitorAgent, externalMonitorAgent);
            if (applicationsToDelete.Count > 0)
            {
                _sourceHelper.Log($"Deleting {applicationsToDelete.Count} applications in model that have not been found in response for agent {monitorAgent.Name}", SourceHelper.LogLevel.DEBUG);

                foreach (var applicationToDelete in applicationsToDelete)
                {
                    _applicationManager.Delete(applicationToDelete, logAuditHelper.CorrelationId);
                }
            }

            var applicationsToInsert = _sourceHelper.GetApplicationsToInsert(monitorAgent, externalMonitorAgent);
            if (applicationsToInsert.Count > 0)
            {
                _sourceHelper.Log($"Insert {applicationsToInsert.Count} applications that no longer exist for agent {monitorAgent.Name}", SourceHelper.LogLevel.DEBUG);

                foreach (var applicationToInsert in applicationsToInsert)
                {
                    _applicationManager.Insert(applicationToInsert, logAuditHelper.CorrelationId);
                }
            }

            var applicationsToUpdate = _sourceHelper.GetApplicationsToUpdate(monitorAgent, externalMonitorAgent);
            if (applicationsToUpdate.Count > 0)
            {
                _sourceHelper.Log($"Update {applicationsToUpdate.Count} existing applications with the ones received for agent {monitorAgent.Name}.", SourceHelper.LogLevel.DEBUG);

                foreach (var applicationToUpdate in applicationsToUpdate)
                {
                    _applicationManager.Update(applicationToUpdate, logAuditHelper.CorrelationId);
                }
            }
        }

        /// <summary>
        /// Here source is the stored agent and monitorAgent is the one mapped from the response, so
        /// the log lines use the mapped agent's name. Resources are written in bulk, one manager
        /// call per non-empty list, in delete, insert, update order.
        /// </summary>
        private void SyncResources(MonitorAgent source, MonitorAgent monitorAgent, ref LogAuditHelper logAuditHelper)
        {
            var resourcesToDelete = _sourceHelper.GetResourcesToDelete(source, monitorAgent);
            if (resourcesToDelete.Count > 0)
            {
                _sourceHelper.Log($"Deleting {resourcesToDelete.Count} resources in model that no longer exist for agent {monitorAgent.Name}", SourceHelper.LogLevel.DEBUG);

                _resourceManager.BulkDelete(resourcesToDelete, logAuditHelper.CorrelationId);
            }

            var resourcesToInsert = _sourceHelper.GetResourcesToInsert(source, monitorAgent);
            if (resourcesToInsert.Count > 0)
            {
                _sourceHelper.Log($"Insert {resourcesToInsert.Count} new resources for agent {monitorAgent.Name}", SourceHelper.LogLevel.DEBUG);

                _resourceManager.BulkInsert(resourcesToInsert, logAuditHelper.CorrelationId);
            }

            var resourcesToUpdate = _sourceHelper.GetResourcesToUpdate(source, monitorAgent);
            if (resourcesToUpdate.Count > 0)
            {
                _sourceHelper.Log($"Update {resourcesToUpdate.Count} existing resources with the ones received for agent {monitorAgent.Name}", SourceHelper.LogLevel.DEBUG);

                _resourceManager.BulkUpdate(resourcesToUpdate, logAuditHelper.CorrelationId);
            }
        }

        private void HandleMapJsonResponseToSourceModelException(MonitorAgent monitorAgent, ServerData serverData, ref LogAuditHelper logAuditHelper, Exception exception)
        {
            // Defaults are 3 tries and 10 seconds. A stored RetryCount of 0 or more replaces the
            // count, so 0 means the first failure marks the agent down. RetryInterval replaces the
            // interval only when it is above 0.
            var retryCount = 3;
            var retryInterval = 10;
            if (monitorAgent.RetryCount != null && monitorAgent.RetryCount >= 0)
            {
                retryCount = (int)monitorAgent.RetryCount;
            }

            if (monitorAgent.RetryInterval != null && monitorAgent.RetryInterval > 0)
            {
                retryInterval = (int)monitorAgent.RetryInterval;
            }

            var log = $"Monitoring Agent '{monitorAgent.Name}' with id '{monitorAgent.MonitorAgentId}' is not available. Failed while mapping data contract. Exception: {exception.Message}";
            // The failure and the raw response are written to the audit log and the service log on
            // every try, retries included.
            _auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.WARNING, LogAuditLevel.WARNING));

            _sourceHelper.Log(log, SourceHelper.LogLevel.WARNING);
            _sourceHelper.Log($"Monitoring Agent '{monitorAgent.Name}' with id '{monitorAgent.MonitorAgentId}' got response: '{serverData.Result}'", SourceHelper.LogLevel.WARNING);

            // Example with the defaults: failures one to three raise requestTries to 1, 2 and 3
            // and set the next poll to 10000 ms. The fourth finds 3 not below 3 and falls through
            // to mark the agent down.
            if (requestTries < retryCount)
            {
                requestTries++;
                //wait some seconds before calling the request again (increased by one request try)...

                log = $"Retrying to request source from '{monitorAgent.Name}', [{requestTries} of {retryCount}] in {retryInterval} second(s)";
                _auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.WARNING, LogAuditLevel.INFORMATION));

                _sourceHelper.Log(log, SourceHelper.LogLevel.INFO);
                sourcePollingInterval = SecondsToMilliseconds(retryInterval);
                // Returning here leaves the agent's alive status, LogText and resources untouched
                // while retries remain.
                return;
            }

            //flag the agent "connected" status to false.
            _monitorAgentManager.AliveStatus(monitorAgent, false);
            // The stored ETag belongs to a body that failed to map, so the next poll asks for a
            // full body.
            _eTag = null;

            var updateResources = new List<Resource>();
            // The agent's LogText is rewritten only when the text differs, so identical failures
            // on later polls cause no further write.
            var logText = $"Error while mapping the Monitoring Agent: '{monitorAgent.Name}' response to model, exception: '{exception.Message}', response: '{serverData.Result}'";
            if (String.Compare(monitorAgent.LogText, logText) != 0)
            {
                //set an errorlog message at Source level (for Monitoring view)
                monitorAgent.LogText = logText;
                _monitorAgentManager.SaveLogText(monitorAgent, logText);
            }

            //flag all resources for the excluded source to not available...
            foreach (var resource in monitorAgent.Resources)
            {
                // The resources come from the list Sync loaded before mapping. Each non-deleted
                // one is changed only if its status or text differs, so BulkUpdate gets just the
                // changed rows and may get an empty list.
                logText = $"Monitoring Agent is not available";
                if (resource.IsDeleted == false)
                {
                    if (resource.StatusCode != MonitorStatusCode.CONNECTION_ERROR || String.Compare(resource.LogText, logText) != 0)
                    {
                        //flag the resource as not available due to source error state
                        resource.StatusCode = MonitorStatusCode.CONNECTION_ERROR;
                        resource.LogText = logText;
                        resource.ErrorCode = MonitorConnectionErrorCode.MonitorAgentNotAvailable;
                        updateResources.Add(resource);
                    }
                }
            }

            _resourceManager.BulkUpdate(updateResources, logAuditHelper.CorrelationId);
        }

        private void HandleRequestException(ref bool isDeleted, MonitorAgent monitorAgent, ServerData serverData, ref LogAuditHelper logAuditHelper)
        {
            // A 304 means the agent has nothing new. The failure streak ends, the agent is marked
            // alive and nothing else is written.
            if (serverData.HttpStatusCode == HttpStatusCode.NotModified)
            {
                requestTries = 0;
                _monitorAgentManager.AliveStatus(monitorAgent, true);
                return;
            }

            // Same defaults and overrides as the mapping-failure handler: 3 tries and 10 seconds,
            // with RetryCount accepted from 0 and RetryInterval from 1.
            var retryCount = 3;
            var retryInterval = 10;
            if (monitorAgent.RetryCount != null && monitorAgent.RetryCount >= 0)
            {
                retryCount = (int)monitorAgent.RetryCount;
            }

            if (monitorAgent.RetryInterval != null && monitorAgent.RetryInterval > 0)
            {
                retryInterval = (int)monitorAgent.RetryInterval;
            }

            if (requestTries < retryCount)
            {
                // A 401 within the retry budget is audited and returns before requestTries is
                // incremented and before the interval is replaced. The next poll therefore uses
                // the normal polling interval, and the try count does not advance.
                if (serverData.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    var logMessageUnauthorized = $"The request to synchronize with the Monitoring Agent: '{monitorAgent.Name}' with id: {_sourceId} is not authorized.";

                    //Log error to DB
                    _auditManager.Save(logAuditHelper.CreateLog(logMessageUnauthorized, LogAuditStatus.FAILED, LogAuditLevel.WARNING));

                    _sourceHelper.Log(logMessageUnauthorized, SourceHelper.LogLevel.WARNING);
                    return;
                }

                // StatusDescription exists only when an HTTP reply was received; for a timeout or
                // refused connection the status text stays empty.
                var httpStatus = String.Empty;
                if (serverData.Exception.Response != null)
                {
                    httpStatus = ((HttpWebResponse)serverData.Exception.Response).StatusDescription;
                }

                var logMessage = $"Failed to synchronize with the Monitoring Agent: '{monitorAgent.Name}' with id: {_sourceId}. HTTP status: {httpStatus}, Exception: '{serverData.Exception.Message}'";

                //Log error to DB
                _auditManager.Save(logAuditHelper.CreateLog(logMessage, LogAuditStatus.FAILED, LogAuditLevel.WARNING));

                _sourceHelper.Log(logMessage, SourceHelper.LogLevel.WARNING);

                //retry the request instead of marking it as an error
                requestTries++;

                //wait some seconds before calling the request again (increased by one request try)...

                logMessage = $"The request to synchronize with the Monitoring Agent : '{monitorAgent.Name}' with id: {_sourceId} will be retried. [{requestTries} of {retryCount}] in {retryInterval} second(s)";

                //Log error to DB
                _auditManager.Save(logAuditHelper.CreateLog(logMessage, LogAuditStatus.WARNING, LogAuditLevel.INFORMATION));

                _sourceHelper.Log(logMessage, SourceHelper.LogLevel.INFO);
                // The next poll is moved to the retry interval, e.g. 10000 ms with the default.
                sourcePollingInterval = SecondsToMilliseconds(retryInterval);
                return;
            }

            //disable the source if the maximum retry for a request timed out...
            _monitorAgentManager.AliveStatus(monitorAgent, false);

            // Past the retry budget the agent is marked not alive, and the failure goes to both
            // the audit log and the service log.
            var log = $"There is a problem to connect with the Monitoring Agent: '{monitorAgent.Name}' with id {_sourceId}. Agent is not available";
            _auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.WARNING, LogAuditLevel.WARNING));
            _sourceHelper.Log(log, SourceHelper.LogLevel.ERROR);

            var updateResources = new List<Resource>();
            var httpStatusDescription = String.Empty;
            if (serverData.Exception.Response != null)
            {
                httpStatusDescription = ((HttpWebResponse)serverData.Exception.Response).StatusDescription;
            }

            // The LogText is built from the exception message, then the HTTP status text and the
            // response body only when each is present. A timeout gives two lines; an HTTP error
            // with a body gives up to four entries.
            var sb = new global::System.Text.StringBuilder();

            sb.AppendLine($"Connection Error, Monitoring Agent: '{monitorAgent.Name}' is not available.");
            sb.AppendLine($"Exception: '{serverData.Exception.Message}'");

            if (!String.IsNullOrEmpty(httpStatusDescription))
            {
                sb.AppendLine($"HTTP status: {httpStatusDescription}");
            }

            if (!String.IsNullOrEmpty(serverData.Result))
            {
                sb.AppendLine($"Response:\r\n{serverData.Result}");
            }

            var logText = sb.ToString();

            // Written only when the text differs from the stored one, so repeated identical
            // failures do not rewrite it.
            if (String.Compare(monitorAgent.LogText, logText) != 0)
            {
                //set an errorlog message at Source level (for Monitoring view)
                monitorAgent.LogText = logText;
                _monitorAgentManager.SaveLogText(monitorAgent, logText);
            }

            //flag all resources for the excluded source to not available...
            monitorAgent.Resources = _resourceManager.GetByMonitorAgentId(_sourceId);

            // Resources are reloaded just above because a request failure returns from Sync before
            // they were loaded. Only non-deleted resources whose status or text differs are
            // changed and collected.
            logText = $"Monitoring Agent '{monitorAgent.Name}' is not available";
            foreach (var resource in monitorAgent.Resources)
            {
                if (resource.IsDeleted == false)
                {
                    if (resource.StatusCode != MonitorStatusCode.CONNECTION_ERROR || String.Compare(resource.LogText, logText) != 0)
                    {
                        //flag the resource as not available due to source error state
                        resource.StatusCode = MonitorStatusCode.CONNECTION_ERROR;
                        resource.LogText = logText;
                        resource.ErrorCode = MonitorConnectionErrorCode.MonitorAgentNotAvailable;
                        updateResources.Add(resource);
                    }
                }
            }

            // Called even when no resource changed, in which case the list is empty.
            _resourceManager.BulkUpdate(updateResources, logAuditHelper.CorrelationId);
        }

        /// <summary>
        /// Converts seconds to milliseconds
        /// </summary>
        /// <param name="seconds">Time in seconds</param>
        /// <returns>Time in milliseconds.</returns>
        private double SecondsToMilliseconds(int seconds)
        {
            // Example: 30 seconds gives 30000. The product is computed in int arithmetic and then
            // widened to double.
            return seconds * 1000;
        }

        /// <summary>
        /// Converts seconds to milliseconds
        /// </summary>
        /// <param name="seconds">Time in seconds</param>
        /// <returns>Time in milliseconds.</returns>
        private double SecondsToMilliseconds(double seconds)
        {
            // Keeps fractions, e.g. 1.5 seconds gives 1500 ms.
            return seconds * 1000;
        }
    }
}
