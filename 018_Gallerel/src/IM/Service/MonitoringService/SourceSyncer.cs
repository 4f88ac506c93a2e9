/*
 * Polls one monitoring agent over HTTP, reconciles the stored agent, categories, applications and
 * resources with its reply, and sends alarms through plugins for monitor views whose status
 * changed. SyncAndNotify drives each cycle: it snapshots view statuses and resources, requests the
 * data, maps the JSON, syncs in a fixed order and ends in Notify, which groups alarms and hands
 * them to ExecuteAlarm. Failed requests and failed mappings go to two handlers that share the
 * requestTries counter and shorten sourcePollingInterval for retries until the agent's retry limit
 * is reached. After that they mark the agent down and its resources red. A stored ETag lets an
 * unchanged agent answer Not Modified, which ends the cycle without syncing.
 */
using VALRITO.Libraries.Common.ProductSecurity;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Models.Generic;
using VALRITO.Libraries.Models.Generic.ProductSecurity;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.Alarms.Interfaces;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Extensions;
using VALRITO.Libraries.Utils.Helpers;
using IM.Service.MonitoringService.Helpers;
using IM.Service.MonitoringService.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Linq;


namespace IM.Service.MonitoringService
{
    /// <summary>
    /// Each instance serves one agent id and keeps state between cycles: the ETag, the retry
    /// counter, the polling interval and the pre-sync snapshots. The same instance must therefore
    /// be reused across polls for retries and conditional requests to work.
    /// </summary>
    public class SourceSyncer
    {
        // Managers
        readonly AuditManager _auditManager;
        /// <summary>
        /// Every manager field is created in the constructor from the same connection string and
        /// current user, and none is replaced afterwards.
        /// </summary>
        readonly MonitorEventManager _monitorEventManager;
        readonly MonitorAgentManager _monitorAgentManager;
        readonly ResourceManager _resourceManager;
        readonly ApplicationManager _applicationManager;
        readonly CategoryManager _categoryManager;
        readonly AlarmManager _alarmManager;
        readonly DistributedNotificationManager _distributedNotificationManager;
        readonly IntegrationManager _integrationManager;
        readonly CustomFieldManager _customFieldManager;
        readonly CustomMetaDataManager _customMetaDataManager;
        readonly MonitorViewManager _monitorViewManager;
        readonly SystemParameterManager systemParameterManager;
        readonly StylesheetManager _stylesheetManager;

        /// <summary>
        /// Id of the agent this syncer serves; the logger name and every per-agent database lookup
        /// below use it.
        /// </summary>
        private readonly int _sourceId;
        /// <summary>
        /// Delay before the next poll. SyncAndNotify resets it at the start of each cycle to the
        /// agent's PollingInterval in milliseconds, and the failure handlers replace it with the
        /// retry interval when they schedule a retry. The constructor stores the caller's value as
        /// given.
        /// </summary>
        public double sourcePollingInterval;
        /// <summary>
        /// Status of every monitor view, read before the request is sent; Notify compares it with
        /// the statuses read after sync to decide which alarms fire.
        /// </summary>
        List<MonitorStatus> monitorViewsStatusBeforeSync;
        /// <summary>
        /// The agent's resources as stored before sync, passed to the helper in Notify as the
        /// baseline for picking resources to notify about.
        /// </summary>
        List<Resource> resourcesBeforeSync;
        /// <summary>
        /// Count of consecutive failed attempts. Both failure handlers raise it while it is below
        /// the retry limit, and a mapped reply or a Not Modified answer resets it to zero. While it
        /// is non-zero, requests are sent without If-None-Match, so a retry always asks for a full
        /// body.
        /// </summary>
        public int requestTries;
        private readonly ILog _log;
        public SourceHelper _sourceHelper;
        private readonly ExtendedServiceSettings _settings;



        /// <summary>
        /// Last non-empty ETag returned by the agent. It is sent as If-None-Match on first attempts
        /// and cleared when mapping retries run out.
        /// </summary>
        private string _eTag;

        /// <summary>
        /// The settings are cast to ExtendedServiceSettings, so a settings object of another type
        /// makes the constructor throw. The same settings reference and user are shared with the
        /// helper and with every manager, and the construction time is logged at debug level.
        /// </summary>
        public SourceSyncer(double interval, string currentUser, ref IServiceSettings settings, int sourceId)
        {
            _settings = (ExtendedServiceSettings)settings;
            sourcePollingInterval = interval;
            // The logger name carries the agent id; for agent 7 it is
            // SourceSyncer_MonitorAgentId_7, so log output can be filtered per agent.
            _log = LogManager.GetLogger(string.Format("SourceSyncer_MonitorAgentId_{0}", sourceId));
            _sourceHelper = new SourceHelper(currentUser, ref settings, sourceId);

            var timer = new Stopwatch();
            timer.Start();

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
            systemParameterManager = new SystemParameterManager(settings.ConnectionString, currentUser);
            _stylesheetManager = new StylesheetManager(settings.ConnectionString, currentUser);
            
            timer.Stop();
            _sourceHelper.Log($"Time elapsed in source sync constructor: {timer.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
            timer.Reset();
        }


        /// <summary>
        /// Picks the transport from the agent's connection type. Both paths return a ServerData
        /// whose Result holds the body on success, and whose Exception and, when a response came
        /// back, HttpStatusCode describe a failure. The call is timed at debug level.
        /// </summary>
        public ServerData RequestSourceData(MonitorAgent source)
        {
            var timer = new Stopwatch();
            timer.Start();

            ServerData result;

            if (source.ConnectionType == ConnectionType.ServiceBusRelay)
            {
                result = RequestMethodServiceBusRelay(source);
            }
            else
            {
                result = RequestMethodDefault(source);
            }

            timer.Stop();
            _sourceHelper.Log($"Time elapsed in RequestData: {timer.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
            timer.Reset();
            return result;
        }

        /// <summary>
        /// Reads three named values from the agent's AuthenticationKey. The shared access key name
        /// and key sign a token for the service URL that goes into the Authorization header, and
        /// the third value is used as the API key.
        /// </summary>
        private ServerData RequestMethodServiceBusRelay(MonitorAgent source)
        {
            string sharedAccessKeyName = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("SharedAccessKeyName");
            string sharedAccessKey = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("SharedAccessKey");
            string apikey = source.AuthenticationKey.GetServiceBusRelayAuthenticationValue("AuthenticationKey");
            string token = ServiceBusRelayHelper.CreateToken(
                source.ServiceURL,
                sharedAccessKeyName,
                sharedAccessKey);

            string requestUrl = source.ServiceURL;
            if (requestUrl.Last() != '/')
                requestUrl += "/";
            requestUrl += "source";
            _sourceHelper.Log($"Requesting data from URL: '{requestUrl}'");

            ServerData result = new ServerData();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
            request.Headers.Set("Authorization", token);

            // The conditional header goes only on a first attempt with a known ETag; otherwise the
            // header is set to null so no earlier value is sent.
            if (!string.IsNullOrEmpty(_eTag) && requestTries == 0)
                request.Headers.Set("If-None-Match", _eTag);
            else
                request.Headers.Set("If-None-Match", null);

            // A positive agent timeout in seconds is converted to milliseconds, so 30 becomes
            // 30000. A null, zero or negative timeout falls back to 120 seconds, which is 120000
            // ms.
            if (source.Timeout != null && source.Timeout > 0)
            {
                _sourceHelper.Log(string.Format("Request Timeout: {0} Seconds", (int)source.Timeout));
                request.Timeout = (int)SecondsToMilliseconds((int)source.Timeout);
            }
            else
            {
                request.Timeout = (int)SecondsToMilliseconds(120);
            }
            

            // The relay path sends the extracted AuthenticationKey value as X-ApiKey, while the
            // default path sends the whole AuthenticationKey string.
            if (source.AuthenticationEnabled)
            {
                request.Headers.Set("X-ApiKey", apikey);
            }

            try
            {
                string strResponse;
                string approvedETag;
                // HttpWebRequest.GetResponse throws WebException for error statuses and for 304
                // Not Modified, so only a successful reply reaches the body read.
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    strResponse = reader.ReadToEnd();
                    // The ETag header is read before the using blocks dispose the response.
                    approvedETag = response.Headers.Get("ETag");
                }
                // Only a non-empty ETag replaces the stored one, so a reply without an ETag keeps
                // the previous value for the next first attempt.
                if (!string.IsNullOrEmpty(approvedETag))
                {
                    _sourceHelper.Log($"ETag found: {approvedETag}");
                    _eTag = approvedETag;
                }
                else
                {
                    _sourceHelper.Log($"Empty ETag found. Possible Reason: This might be the initial call to server, Agent: {source.Name}.");
                }
                result.Result = strResponse;
            }
            catch (WebException e)
            {
                // A response on the exception means the server answered with an error status.
                // Without one the failure was at transport level, such as a timeout or a refused
                // connection, and HttpStatusCode keeps its default.
                if (e.Response != null)
                {
                    var StatusCode = ((HttpWebResponse)e.Response).StatusCode;
                    _sourceHelper.Log(string.Format("WebException thrown. StatusCode {0}, Agent: {1}.", StatusCode, source.Name));

                    // Unauthorized is logged as an error, but its body is not copied into Result.
                    if (StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _sourceHelper.Log(string.Format("Response status code: {0}", StatusCode), SourceHelper.LogLevel.ERROR);
                    }
                    else if (StatusCode != HttpStatusCode.NotModified)
                    {
                        _sourceHelper.Log(string.Format("Exception while requesting data. StatusCode: {0}, Agent: {1}. Exception: {2}", StatusCode, source.Name, e), SourceHelper.LogLevel.ERROR);
                        result.Result = GetErrorFromResponse(e);
                    }
                    // The status is recorded for HandleRequestException, which treats Not Modified
                    // and Unauthorized specially.
                    result.HttpStatusCode = StatusCode;
                }
                else
                {
                    _sourceHelper.Log(string.Format("WebException thrown. Status {0}, Agent: {1}", e.Status, source.Name));
                }
                // Every WebException is stored, 304 included, so SyncAndNotify's exception check
                // sends Not Modified into HandleRequestException, which then recognises it by the
                // status.
                result.Exception = e;
            }

            return result;
        }

        /// <summary>
        /// Returns the body of an error response as text, or null when it cannot be read. It
        /// expects the response stream to be a MemoryStream; if the cast or the read fails, the
        /// catch logs the original web exception and null is returned.
        /// </summary>
        public string GetErrorFromResponse(WebException wex)
        {
            try
            {
                string data = "";
                using (var memoryStream = (MemoryStream)((HttpWebResponse)wex.Response).GetResponseStream())
                {
                    // The stream is rewound to position 0 so the whole body is read from its
                    // start.
                    memoryStream.Position = 0;
                    using (var reader = new System.IO.StreamReader(memoryStream))
                    {
                        data = reader.ReadToEnd();
                    }
                    // The body is logged inside the outer using block, before the stream is
                    // disposed.
                    _sourceHelper.Log("Error Body: '" + data + "'");
                }
                return data;
            }
            catch (Exception e)
            {
                _sourceHelper.Log(String.Format("GetErrorFromResponse: There is a problem reading the response for Web Exception: '{0}'", wex), SourceHelper.LogLevel.ERROR, e);
            }
            return null;
        }

        /// <summary>
        /// Same request flow as the relay path without a signed token: the URL, If-None-Match rule,
        /// timeout, ETag handling and error mapping match, and authentication is only the X-ApiKey
        /// header.
        /// </summary>
        private ServerData RequestMethodDefault(MonitorAgent source)
        {
            string requestUrl = source.ServiceURL;
            if (requestUrl.Last() != '/')
                requestUrl += "/";
            requestUrl += "source";
            _sourceHelper.Log("Requesting data from URL: '" + requestUrl + "'");

            ServerData result = new ServerData();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);

            if (!string.IsNullOrEmpty(_eTag) && requestTries == 0)
                request.Headers.Set("If-None-Match", _eTag);
            else
                request.Headers.Set("If-None-Match", null);

            if (source.Timeout != null && source.Timeout > 0)
            {
                _sourceHelper.Log(string.Format("Request Timeout: {0} Seconds", (int)source.Timeout));
                request.Timeout = (int)SecondsToMilliseconds((int)source.Timeout);
            }
            else
            {
                request.Timeout = (int)SecondsToMilliseconds(120);
            }


            if (source.AuthenticationEnabled)
            {
                // When authentication is enabled, the agent's AuthenticationKey is sent unchanged
                // as the API key.
                request.Headers.Set("X-ApiKey", source.AuthenticationKey);
            }
            
            try
            {
                string strResponse;
                string approvedETag;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    strResponse = reader.ReadToEnd();
                    approvedETag = response.Headers.Get("ETag");
                }
                if (!string.IsNullOrEmpty(approvedETag))
                {
                    _sourceHelper.Log("ETag found: " + approvedETag);
                    _eTag = approvedETag;
                }
                else
                {
                    _sourceHelper.Log($"Empty ETag found. Reason: This might be the initial call to server.");
                }
                result.Result = strResponse;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    var StatusCode = ((HttpWebResponse)e.Response).StatusCode;
                    _sourceHelper.Log(string.Format("WebException thrown. StatusCode {0}.", StatusCode));

                    if (StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _sourceHelper.Log(string.Format("Response status code: {0}", StatusCode), SourceHelper.LogLevel.ERROR);
                    }
                    else if (StatusCode != HttpStatusCode.NotModified)
                    {
                        _sourceHelper.Log(string.Format("Exception while requesting data. StatusCode: {0}. Exception: {1}", StatusCode, e), SourceHelper.LogLevel.ERROR);
                        result.Result = GetErrorFromResponse(e);
                    }
                    result.HttpStatusCode = StatusCode;
                }
                else
                {
                    _sourceHelper.Log(string.Format("WebException thrown. Status: {0}.", e.Status));
                }
                result.Exception = e;
            }

            return result;
        }


        /// <summary>
        /// Runs one poll cycle: load the agent, stop if it is deleted, snapshot statuses, request
        /// data, map it, then sync the agent fields, categories, applications and resources in that
        /// order and notify. A request failure or a mapping failure hands over to its handler and
        /// returns, so nothing is synced in that cycle. isDeleted is true only when the stored
        /// agent is flagged deleted.
        /// </summary>
        public void SyncAndNotify(out bool isDeleted, ref LogAuditHelper logAuditHelper)
        {
            //Var: Measure process time.
            var timer = new Stopwatch();
            timer.Start();
            _sourceHelper.Log($"Executing SyncAndNotify for agent: {_sourceId}");
            MonitorAgent monitorAgent = _monitorAgentManager.GetById(_sourceId, true);
            // The interval is reset from the agent's setting every cycle, so a shortened retry
            // interval lasts one cycle only. For example, PollingInterval 60 gives 60000 ms.
            sourcePollingInterval = SecondsToMilliseconds(monitorAgent.PollingInterval);

            // A deleted agent ends the cycle before any request, snapshot or status change.
            if (monitorAgent.IsDeleted)
            {
                isDeleted = true;
                _sourceHelper.Log($"Monitoring Agent with id {_sourceId} is flagged as deleted. Exiting SyncAndNotify", SourceHelper.LogLevel.INFO);
                return;
            }
            isDeleted = false;
            // Both snapshots must be taken before sync writes anything; Notify later compares them
            // with the post-sync state, and taking them later would hide every change.
            monitorViewsStatusBeforeSync = _monitorViewManager.GetAllStatus();
            resourcesBeforeSync = _resourceManager.GetByMonitorAgentId(_sourceId).ToList();

            // The stored children are attached so the failure handlers can mark resources red and
            // the diff helpers can compare against the stored state.
            monitorAgent.Categories = _categoryManager.GetByMonitorAgentId(_sourceId).ToList();
            monitorAgent.Applications = _applicationManager.GetByMonitorAgentId(_sourceId).ToList();
            monitorAgent.Resources = _resourceManager.GetByMonitorAgentId(_sourceId);

            ServerData serverData = RequestSourceData(monitorAgent);

            // This branch also takes the 304 Not Modified case, because the request methods store
            // the exception for it too.
            if (serverData.Exception != null)      //No respons from Monitoring Agent or an error was returned
            {
                HandleRequestException(ref isDeleted, monitorAgent, serverData, ref logAuditHelper);
                return;
            }

            MonitorAgent externalMonitorAgent;

            try
            {
                _sourceHelper.Log($"Start mapping response to model for agent {_sourceId}...", SourceHelper.LogLevel.DEBUG);
                // The reply is mapped into a fresh agent that carries only the id and name. Stored
                // fields are therefore never overwritten wholesale; SyncMonitorAgent copies only
                // selected fields.
                externalMonitorAgent = _sourceHelper.MapJsonResponseToMonitorAgentModel(new MonitorAgent { MonitorAgentId = monitorAgent.MonitorAgentId, Name = monitorAgent.Name }, serverData.Result, ref logAuditHelper);
                _sourceHelper.Log($"... End mapping response to model for agent {_sourceId}", SourceHelper.LogLevel.DEBUG);
            }
            catch (Exception e)
            {
                HandleMapJsonResponseToSourceModelException(monitorAgent, serverData, ref logAuditHelper, e);
                return;
            }


            // A mapped reply marks the agent alive and clears the retry count, so the next request
            // may send If-None-Match again.
            _monitorAgentManager.AliveStatus(monitorAgent, true);
            requestTries = 0;

            // Stored error text from an earlier failure is cleared once; when it is already null,
            // no write is made.
            if (monitorAgent.LogText != null)
            {
                monitorAgent.LogText = null;
                _monitorAgentManager.SaveLogText(monitorAgent, null);
            }

            // Saves agent-level fields that differ before the child collections are reconciled.
            monitorAgent = SyncMonitorAgent(monitorAgent, externalMonitorAgent, ref logAuditHelper);

            // Categories are synced first. The stored active categories are then reloaded, and the
            // helper rebuilds the external model from them before applications are compared.
            SyncCategories(monitorAgent, externalMonitorAgent, ref logAuditHelper);
            monitorAgent.Categories = _categoryManager.GetActiveByMonitorAgentId(_sourceId).ToList();
            externalMonitorAgent = _sourceHelper.UpdateExternalSourceWithCategories(monitorAgent, externalMonitorAgent);

            // Applications follow the same pattern as categories: sync them, reload the active
            // ones, then refresh the external model before resources are compared.
            SyncApplications(monitorAgent, externalMonitorAgent, ref logAuditHelper);
            monitorAgent.Applications = _applicationManager.GetActiveByMonitorAgentId(_sourceId).ToList();
            externalMonitorAgent = _sourceHelper.UpdateExternalSourceWithApplications(monitorAgent, externalMonitorAgent);
            
            // Resources are reconciled last, after categories and applications have been brought
            // up to date.
            SyncResources(monitorAgent, externalMonitorAgent, ref logAuditHelper);
            // Notify runs only after a successful sync, or from a failure handler once retries are
            // exhausted.
            Notify(ref logAuditHelper);

            timer.Stop();
            _sourceHelper.Log($"Time elapsed in SyncAndNotify  for agent: '{_sourceId}': {timer.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
            timer.Reset();
        }

        /// <summary>
        /// Compares six agent fields with the reply and, only when at least one differs, copies all
        /// six and saves once. It returns the same instance, changed or not. The Guid cast requires
        /// the audit helper to carry a correlation id.
        /// </summary>
        private MonitorAgent SyncMonitorAgent(MonitorAgent monitorAgent, MonitorAgent externalMonitorAgent, ref LogAuditHelper logAuditHelper)
        {
            if (monitorAgent.Environment != externalMonitorAgent.Environment ||
                monitorAgent.Server != externalMonitorAgent.Server ||
                monitorAgent.Version != externalMonitorAgent.Version ||
                monitorAgent.AgentType != externalMonitorAgent.AgentType ||
                monitorAgent.IsSupportingMetrics != externalMonitorAgent.IsSupportingMetrics ||
                monitorAgent.IsSupportingDynamicValues != externalMonitorAgent.IsSupportingDynamicValues
               )
            {
                _sourceHelper.Log("SyncMonitorAgent: Updating the Monitoring Agent, " + monitorAgent.Name);
                monitorAgent.Environment = externalMonitorAgent.Environment;
                monitorAgent.Server = externalMonitorAgent.Server;
                monitorAgent.Version = externalMonitorAgent.Version;
                monitorAgent.AgentType = externalMonitorAgent.AgentType;
                monitorAgent.IsSupportingMetrics = externalMonitorAgent.IsSupportingMetrics;
                monitorAgent.IsSupportingDynamicValues = externalMonitorAgent.IsSupportingDynamicValues;
                _monitorAgentManager.SaveSync(monitorAgent, (Guid)logAuditHelper.CorrelationId);
            }
            return monitorAgent;
        }

        /// <summary>
        /// Reconciles categories in three passes: delete those missing from the reply, insert new
        /// ones, then update those that changed. The helper builds each list, and each item is
        /// written with its own call under the cycle's correlation id. Empty lists make no calls
        /// and write no log.
        /// </summary>
        private void SyncCategories(MonitorAgent monitorAgent, MonitorAgent externalMonitorAgent, ref LogAuditHelper logAuditHelper)
        {
            List<Category> categoriesToDelete = _sourceHelper.GetCategoriesToDelete(monitorAgent, externalMonitorAgent);
            if (categoriesToDelete.Count > 0)
            {
                _sourceHelper.Log($"Deleting {categoriesToDelete.Count} categories in the model no longer part of the response for agent: {monitorAgent.Name}.");
                foreach (Category category in categoriesToDelete)
                {
                    _categoryManager.Delete(category, (Guid)logAuditHelper.CorrelationId);
                }
            }

            List<Category> categoriesToInsert = _sourceHelper.GetCategoriesToInsert(monitorAgent, externalMonitorAgent);
            if (categoriesToInsert.Count > 0)
            {
                _sourceHelper.Log($"Insert {categoriesToInsert.Count} categories that no longer exist for agent: '{monitorAgent.Name}'");
                foreach (Category category in categoriesToInsert)
                {
                    _categoryManager.Insert(category, (Guid)logAuditHelper.CorrelationId);
                }
            }

            List<Category> categoriesToUpdate = _sourceHelper.GetCategoriesToUpdate(monitorAgent, externalMonitorAgent);
            if (categoriesToUpdate.Count > 0)
            {
                _sourceHelper.Log($"Update {categoriesToUpdate.Count} existing categories with the ones received for agent {monitorAgent.Name}");
                foreach (Category category in categoriesToUpdate)
                {
                    _categoryManager.Update(category, (Guid)logAuditHelper.CorrelationId);
                }
            }
        }

        /// <summary>
        /// Reconciles applications with the same delete, insert, update order as categories,
        /// writing each item with its own call.
        /// </summary>
        private void SyncApplications(MonitorAgent monitorAgent, MonitorAgent externalMonitorAgent, ref LogAuditHelper logAuditHelper)
        {
            List<Application> applicationsToDelete = _sourceHelper.GetApplicationsToDelete(monitorAgent, externalMonitorAgent);
            if (applicationsToDelete.Count > 0)
            {
                _sourceHelper.Log($"Deleting {applicationsToDelete.Count} applications in model that have not been found in response for agent {monitorAgent.Name}");
                foreach (Application application in applicationsToDelete)
                {
                    _applicationManager.Delete(application, (Guid)logAuditHelper.CorrelationId);
                }
            }

            List<Application> applicationsToInsert = _sourceHelper.GetApplicationsToInsert(monitorAgent, externalMonitorAgent);
            if (applicationsToInsert.Count > 0)
            {
                _sourceHelper.Log($"Insert {applicationsToInsert.Count} applications that no longer exist for agent {monitorAgent.Name}");
                foreach (Application application in applicationsToInsert)
                {
                    _applicationManager.Insert(application, (Guid)logAuditHelper.CorrelationId);
                }
            }

            List<Application> applicationsToUpdate = _sourceHelper.GetApplicationsToUpdate(monitorAgent, externalMonitorAgent);
            if (applicationsToUpdate.Count > 0)
            {
                _sourceHelper.Log($"Update {applicationsToUpdate.Count} existing applications with the ones received for agent {monitorAgent.Name}.");
                foreach (Application application in applicationsToUpdate)
                {
                    _applicationManager.Update(application, (Guid)logAuditHelper.CorrelationId);
                }
            }
        }

        /// <summary>
        /// Here source is the stored agent and monitorAgent is the mapped reply. Unlike categories
        /// and applications, resources are written with one bulk call for each of the delete,
        /// insert and update lists.
        /// </summary>
        private void SyncResources(MonitorAgent source, MonitorAgent monitorAgent, ref LogAuditHelper logAuditHelper)
        {
            List<Resource> resourcesToDelete = _sourceHelper.GetResourcesToDelete(source, monitorAgent);
            if (resourcesToDelete.Count > 0)
            {
                _sourceHelper.Log($"Deleting {resourcesToDelete.Count} resources in model that no longer exist for agent {monitorAgent.Name}");
                _resourceManager.BulkDelete(resourcesToDelete, (Guid)logAuditHelper.CorrelationId);
            }

            List<Resource> resourcesToInsert = _sourceHelper.GetResourcesToInsert(source, monitorAgent);
            if (resourcesToInsert.Count > 0)
            {
                _sourceHelper.Log($"Insert {resourcesToInsert.Count} resources that no longer exist for agent {monitorAgent.Name}");
                _resourceManager.BulkInsert(resourcesToInsert, (Guid)logAuditHelper.CorrelationId);
            }

            List<Resource> resourcesToUpdate = _sourceHelper.GetResourcesToUpdate(source, monitorAgent);
            if (resourcesToUpdate.Count > 0)
            {
                _sourceHelper.Log($"Update {resourcesToUpdate.Count} existing resources with the ones received for agent {monitorAgent.Name}");
                _resourceManager.BulkUpdate(resourcesToUpdate, (Guid)logAuditHelper.CorrelationId);
            }
        }

        /// <summary>
        /// Handles a reply that arrived but could not be mapped. The failure is always audited and
        /// logged together with the raw response. While retries remain, it schedules a quick retry;
        /// after that it marks the agent down, stores the error on the agent, turns its resources
        /// red and notifies.
        /// </summary>
        private void HandleMapJsonResponseToSourceModelException(MonitorAgent monitorAgent, ServerData serverData, ref LogAuditHelper logAuditHelper, Exception exception)
        {
            // Defaults are 2 retries 5 seconds apart. With those, the first and second failures
            // retry after 5000 ms, and the third, with requestTries at 2, takes the down branch.
            int retryCount = 2;
            int retryInterval = 5;
            // RetryCount 0 is accepted and sends the first failure straight to the down branch. A
            // RetryInterval of 0 or less keeps the 5 second default.
            if (monitorAgent.RetryCount != null && monitorAgent.RetryCount >= 0)
                retryCount = (int)monitorAgent.RetryCount;
            if (monitorAgent.RetryInterval != null && monitorAgent.RetryInterval > 0)
                retryInterval = (int)monitorAgent.RetryInterval;

            string auditLogText = string.Format("Monitoring Agent '{0}' with id '{1}' is not available. Failed while mapping data contract. Exception: {2}", monitorAgent.Name, monitorAgent.MonitorAgentId, exception.Message);
            _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Failed, LogAuditLevel.Warning));
            _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.WARNING);

            _sourceHelper.Log(string.Format("Monitoring Agent '{0}' with id '{1}' got response: '{2}'", monitorAgent.Name, monitorAgent.MonitorAgentId, serverData.Result), SourceHelper.LogLevel.WARNING);
            if (requestTries < retryCount)
            {
                requestTries++;

                auditLogText = string.Format("Retrying to request source [{0} of {1}] in {2} second(s)", requestTries, retryCount, retryInterval);
                _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Failed, LogAuditLevel.Audit));
                _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.INFO);
                // Only the next poll is brought forward; SyncAndNotify restores the normal
                // interval on the cycle after.
                sourcePollingInterval = SecondsToMilliseconds(retryInterval);
            }
            else
            {
                _monitorAgentManager.AliveStatus(monitorAgent, false);
                // The stored ETag belongs to a body that failed to map, so the next poll asks for
                // a full body.
                _eTag = null;
                List<Resource> resourcesToSave = new List<Resource>();
                string message = "Error while mapping the Monitoring Agent response to model, exception: '" + exception.Message + "', response: '" + serverData.Result + "'";
                // The agent's log text is written only when the message differs, so repeated
                // identical failures do not rewrite it every cycle.
                if (string.Compare(monitorAgent.LogText, message) != 0)
                {
                    monitorAgent.LogText = message;
                    _monitorAgentManager.SaveLogText(monitorAgent, message);
                }

                // Every non-deleted resource is turned red with the same text and error code, so
                // its views change status and can trigger alarms in Notify.
                foreach (Resource resource in monitorAgent.Resources)
                {
                    message = "Monitoring Agent is not available";
                    if (resource.IsDeleted == false)
                    {
                        // Resources already red with this exact text are skipped, so a long outage
                        // does not resave them every cycle.
                        if (resource.StatusCode != MonitorStatusCode.Red || string.Compare(resource.LogText, message) != 0)
                        {
                            resource.StatusCode = MonitorStatusCode.Red;
                            resource.LogText = message;
                            resource.ErrorCode = MonitorConnectionErrorCode.MonitorAgentNotAvailable;
                            resourcesToSave.Add(resource);
                        }
                    }
                }
                // The bulk update runs even when the list is empty.
                _resourceManager.BulkUpdate(resourcesToSave, (Guid)logAuditHelper.CorrelationId);
                // Notify compares against the snapshot taken at the start of the cycle, so the red
                // resources produce alarms on the first cycle they turn red.
                Notify(ref logAuditHelper);
            }
        }

        private void HandleRequestException(ref bool isDeleted, MonitorAgent monitorAgent, ServerData serverData, ref LogAuditHelper logAuditHelper)
        {
            //No respons from Monitoring Agent or an error was returned
            if (serverData.HttpStatusCode == HttpStatusCode.NotModified)
            {
                // A 304 means the agent's data matches the stored ETag. The agent is marked alive
                // and the retry count cleared, and the cycle ends without sync or Notify.
                requestTries = 0;
                _monitorAgentManager.AliveStatus(monitorAgent, true);
                return;
            }

            // Same retry defaults and override rules as the mapping handler: 2 retries, 5 seconds,
            // RetryCount accepted from 0 and RetryInterval only when positive.
            int retryCount = 2;
            int retryInterval = 5;
            if (monitorAgent.RetryCount != null && monitorAgent.RetryCount >= 0)
                retryCount = (int)monitorAgent.RetryCount;
            if (monitorAgent.RetryInterval != null && monitorAgent.RetryInterval > 0)
                retryInterval = (int)monitorAgent.RetryInterval;
            string auditLogText, status;

            // While retries remain, the failure is audited as a warning and the next poll is
            // brought forward to the retry interval.
            if (requestTries < retryCount)
            {
                // An Unauthorized reply is only audited and logged. The method returns without
                // raising requestTries or shortening the interval, so it does not count toward
                // taking the agent down.
                if (serverData.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    auditLogText = string.Format("Monitoring Agent '{0}' with id {1} returned HTTP status : Unauthorized", monitorAgent.Name, _sourceId);
                    _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Warning, LogAuditLevel.Warning));
                    _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.WARNING);
                    return;
                }

                // The status description stays empty when no response came back, for example on a
                // timeout.
                status = string.Empty;
                if (serverData.Exception.Response != null)
                {
                    status = ((HttpWebResponse)serverData.Exception.Response).StatusDescription;
                }

                auditLogText = "Error requesting the Monitoring Agent response HTTP status: " + status + ", Exception: '" + serverData.Exception.Message + "'";
                _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Warning, LogAuditLevel.Warning));
                _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.WARNING);

                // The counter is raised before the retry message, so the message reads 1 of 2 on
                // the first retry.
                requestTries++;

                auditLogText = string.Format("Retrying to request Monitoring Agent [{0} of {1}] in {2} second(s)", requestTries, retryCount, retryInterval);
                _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Failed, LogAuditLevel.Audit));
                _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.INFO);
                sourcePollingInterval = SecondsToMilliseconds(retryInterval);
            }
            else
            {
                // Once retries are used up, the agent is marked down and the connection error is
                // audited at warning level and logged as an error.
                _monitorAgentManager.AliveStatus(monitorAgent, false);

                auditLogText = string.Format("Connection Error, Monitoring Agent '{0}' with id {1} is not available", monitorAgent.Name, _sourceId);
                _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Failed, LogAuditLevel.Warning));
                _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.ERROR);

                List<Resource> resourcesToSave = new List<Resource>();
                
                status = string.Empty;
                if (serverData.Exception.Response != null)
                {
                    status = ((HttpWebResponse)serverData.Exception.Response).StatusDescription;
                }

                // Builds a multi-line message: a fixed first line, the exception text, then the
                // HTTP status and the error body only when each is non-empty. A timeout therefore
                // yields two lines.
                StringBuilder message = new StringBuilder();
                message.AppendLine("Connection Error, Monitoring Agent is not available.");
                message.AppendLine("Exception: '" + serverData.Exception.Message + "'");
                if(string.IsNullOrEmpty(status) == false)
                    message.AppendLine("HTTP status: " + status);
                if (string.IsNullOrEmpty(serverData.Result) == false)
                    message.AppendLine("Response:\r\n" + serverData.Result);
                auditLogText = message.ToString();

                // As in the mapping handler, the agent's log text is saved only when it changed.
                if (string.Compare(monitorAgent.LogText, auditLogText) != 0)
                {
                    monitorAgent.LogText = auditLogText;
                    _monitorAgentManager.SaveLogText(monitorAgent, auditLogText);
                }

                // The resource text is a fixed string, so the equality check below lets repeated
                // outages skip resources that are already marked.
                auditLogText = "Monitoring Agent is not available";

                foreach (Resource resource in monitorAgent.Resources)
                {
                    if (resource.IsDeleted == false)
                    {
                        if (resource.StatusCode != MonitorStatusCode.Red || string.Compare(resource.LogText, auditLogText) != 0)
                        {
                            resource.StatusCode = MonitorStatusCode.Red;
                            resource.LogText = auditLogText;
                            resource.ErrorCode = MonitorConnectionErrorCode.MonitorAgentNotAvailable;
                            resourcesToSave.Add(resource);
                        }
                    }
                }
                _resourceManager.BulkUpdate(resourcesToSave, (Guid)logAuditHelper.CorrelationId);
                Notify(ref logAuditHelper);
            }
        }

        /// <summary>
        /// Turns status changes into alarm deliveries. It picks resources against the pre-sync
        /// snapshot and walks their monitor views. A view is kept when its status changed or when
        /// it has an Always alarm. Matching alarms are merged into AlarmGroups of views and
        /// resources, and each view's StatusCode is set to the status being sent before
        /// ExecuteAlarm delivers the groups.
        /// </summary>
        private void Notify(ref LogAuditHelper logAuditHelper)
        {
            //Var: Measure process time.
            var timer = new Stopwatch();
            timer.Start();

            // Only active resources of this agent are considered; the helper selects from them
            // against the resources read before sync.
            List<Resource> resources = _resourceManager.GetActiveByMonitorAgentId(_sourceId).ToList();
            List<Resource> resourcesToNotifyAbout = _sourceHelper.GetResroucesToNotify(resources, resourcesBeforeSync);

            List<AlarmGroup> alarmGroups = new List<AlarmGroup>();

            _sourceHelper.Log($"Creating AlarmGroups which will be sent to ExecuteAlarm(), NumberOfResources: {resourcesToNotifyAbout.Count}");

            //Debug, count the number of DB calls (time consuming operation)
            int resourceCount = 0;
            // Debug counters: resourceCount counts view lookups per resource, monitorViewCount
            // counts full view loads, and alarmCount counts alarm detail fetches.
            int monitorViewCount = 0;
            int alarmCount = 0;

            // Statuses after sync are read once for all views instead of once per view.
            var monitorViewStatuses = _monitorViewManager.GetAllStatus();

            foreach (Resource resource in resourcesToNotifyAbout)
            {
                //Kostly DB operation, increment debug-counter.
                List<MonitorView> monitorViewsForResource = _monitorViewManager.GetMonitorViewsByResource((int)resource.ResourceId).ToList();
                // Counts one view lookup per resource being notified about.
                resourceCount++;

                foreach (MonitorView monitorView in monitorViewsForResource)
                {
                    #region LightStatusCodes

                    //Try to find a View that has already been shipped to plugins, with status set to current...
                    MonitorStatusCode previousStatusCode = GetMonitorStatusCodeOrDefault(monitorViewsStatusBeforeSync.First(s => s.MessageViewId == monitorView.MonitorViewId).StatusCode);
                    // Both lookups expect the view to be present in each status list. A missing
                    // status on either side becomes Ignored, so a view with no status before and
                    // after counts as unchanged.
                    MonitorStatusCode currentStatusCode = GetMonitorStatusCodeOrDefault(monitorViewStatuses.First(s => s.MessageViewId == monitorView.MonitorViewId).StatusCode);

                    // Alarms with the Always trigger type fire on every notified cycle, even when
                    // the view's status did not move.
                    bool hasTriggerTypeAlways = monitorView.Alarms.Any(a => a.AlarmTriggerType == AlarmTriggerTypes.Always);

                    // Unchanged views without an Always alarm are skipped entirely, so they join
                    // no group and their StatusCode is not touched.
                    if (previousStatusCode == currentStatusCode && hasTriggerTypeAlways == false)
                    {
                        //.... don't send it again if it's unchanged, unless it contains "Always" AlarmTriggerType
                        //     Then we need to keep the cycle going for the plugin to the requested new time etc... !
                        continue;
                    }
                    #endregion

                    #region Iterate each alarm found and add/update/insert Alarm-->Resources-->MonitorView
                    List<Alarm> alarmsToExecute;

                    // On a status change every alarm of the view fires. Otherwise only its Always
                    // alarms fire, for example one of three alarms when that one is Always.
                    if (previousStatusCode != currentStatusCode)
                    {
                        alarmsToExecute = monitorView.Alarms; //Add ALL alarms, with all their options and output
                    }
                    else
                    {
                        //Check for AlarmTriggerType, ignore the rest of the Alarms, since their not "on"
                        alarmsToExecute = monitorView.Alarms.Where(a => a.AlarmTriggerType == AlarmTriggerTypes.Always).ToList();
                    }
                    
                    // Alarms are merged into one group when the alarm id, the specific stylesheet
                    // id and the specific options all match. Two views that share alarm A with the
                    // same settings therefore produce one group holding both views and all their
                    // resources, and a single plugin call.
                    foreach (Alarm alarm in alarmsToExecute)
                    {
                        //Does the Alarm already exist in our list?
                        //Also, see if we can merge the search-parameters for a clash.
                        AlarmGroup targetAlarm = alarmGroups.FirstOrDefault(ag => ag.Alarm.AlarmId == alarm.AlarmId && ag.Alarm.SpecificStylesheetId == alarm.SpecificStylesheetId
                            && ag.Alarm.SpecificOptions == alarm.SpecificOptions);

                        //Do we have a pre-fetched Alarm/Resource/MonitorView-group, or should we fetch mee a blank one...?
                        if (targetAlarm == null)
                        {
                            //Create a new AlarmGroup with our Alarm...
                            targetAlarm = new AlarmGroup() { Alarm = alarm };

                            // The alarm attached to the view lacks settings, so the full alarm is
                            // fetched once per new group and its settings copied across.
                            Alarm fullDetailsAlarm = _alarmManager.GetById(alarm.AlarmId.Value);
                            targetAlarm.Alarm.Settings = fullDetailsAlarm.Settings;

                            //ALARM STYLESHEETS
                            if (alarm.UsingStylesheet)
                            {
                                // Only the alarm's own stylesheet is copied here. A specific
                                // stylesheet id is resolved later in ExecuteAlarm through its
                                // per-call cache.
                                if (!alarm.SpecificStylesheetId.HasValue)
                                {
                                    targetAlarm.Alarm.Stylesheet = fullDetailsAlarm.Stylesheet;
                                }
                            }

                            // Counts alarm detail fetches, which happen once per new group.
                            alarmCount++;
                            alarmGroups.Add(targetAlarm);                          
                        }

                        //Does the MonitorView already exist in the list?
                        if (!targetAlarm.MonitorViews.Any(amv => amv.MonitorViewId == monitorView.MonitorViewId))
                        {
                            //Load the messageview in full, get all the "extra" information that wasn't fetched with the message views when their "multi-loaded"
                            monitorView.Resources = _resourceManager.GetAllByMessageViewId((int)monitorView.MonitorViewId);
                            // The view's resources and integrations are loaded only when it first
                            // joins a group; a view joining a second group is loaded again for
                            // that group.
                            monitorViewCount++;

                            // Each active integration is filled with its custom fields and custom
                            // metadata before the view is added.
                            monitorView.Integrations = _integrationManager.GetAllActiveByMessageViewId((int)monitorView.MonitorViewId).ToList();

                            if (monitorView.Integrations != null)
                            {
                                foreach (Integration integration in monitorView.Integrations)
                                {
                                    integration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId((int)integration.IntegrationId);
                                    integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId((int)integration.IntegrationId);
                                }
                            }

                            // The same view object may end up in several groups, and its
                            // StatusCode is set after this point.
                            targetAlarm.MonitorViews.Add(monitorView);
                        }

                        //Does the Resource already exist in the list?
                        if (!targetAlarm.Resources.Any(ar => ar.ResourceId == resource.ResourceId))
                        {
                            // A resource is added once per group even when several of the group's
                            // views contain it.
                            targetAlarm.Resources.Add(resource);
                        }

                        //Update MonitorView with new StatusCode depending on what was sent out
                        monitorView.StatusCode = (MonitorStatusCode)currentStatusCode;
                    }
                    #endregion
                }
            }

            // Runs even when no group was built; ExecuteAlarm itself does nothing for an empty
            // list.
            ExecuteAlarm(alarmGroups, ref logAuditHelper);
            _sourceHelper.Log(
                string.Format("Number of DB calls MonitorViews: {0}, Resources: {1}, Alarm : {2}",
                resourceCount,
                monitorViewCount,
                alarmCount
                ), SourceHelper.LogLevel.INFO);

            //Var: Measure process time.
            timer.Stop();
            // The elapsed time is logged only when debug output is enabled in the extended
            // settings.
            if (_settings.EnableDebugOutput)
            {
                _sourceHelper.Log($"Time elapsed in Notify: {timer.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
            }
            timer.Reset();
        }

        /// <summary>
        /// Maps a missing status to Ignored so nullable statuses can be compared directly; for
        /// example, null and Ignored compare as equal.
        /// </summary>
        MonitorStatusCode GetMonitorStatusCodeOrDefault(MonitorStatusCode? statusCode)
        {
            if (statusCode.HasValue)
            {
                return statusCode.Value;
            }
            else
            {
                return MonitorStatusCode.Ignored;
            }
        }

        /// <summary>
        /// Delivers each alarm group through the plugin whose id equals the alarm id. The
        /// environment name, customer name, file version and product status are read once per call,
        /// not per group. A failure in one group is audited as critical and does not stop the
        /// remaining groups.
        /// </summary>
        private void ExecuteAlarm(List<AlarmGroup> alarmGroups, ref LogAuditHelper logAuditHelper)
        {

            if (alarmGroups.Count > 0)
            {
                //Var: Measure process time.
                var timer = new Stopwatch();
                timer.Start();

                _sourceHelper.Log("Executing Alarm");

                // The version sent with alarms is the file version of the assembly running this
                // code.
                string defaultVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                string environmentName = systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value;
                string customerName = systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;

                // Product status is computed once and set on every alarm object built in this
                // call.
                ProductStatus productStatus = GetProductStatus();

                _sourceHelper.Log(string.Format("AlarmGroups bigger than 0. AlarmGroups.Count: {0}", alarmGroups.Count), SourceHelper.LogLevel.DEBUG);
                // Stylesheets looked up by specific id are cached for this call only, so groups
                // sharing a stylesheet load it once.
                List<Stylesheet> cachedStylesheets = new List<Stylesheet>();

                foreach (AlarmGroup ag in alarmGroups)
                {
                    // A group whose alarm id has no loaded plugin is audited as critical in the
                    // else branch below.
                    IAlarmPluginBase alarmPlugin = _settings.AlarmPlugins.Where(ap => ap.AlarmPluginId == ag.Alarm.AlarmId).FirstOrDefault();
                    if (alarmPlugin != null)
                    {
                        try
                        {
                            _sourceHelper.Log(string.Format("Executing Alarm [Id={0}].", alarmPlugin.AlarmPluginId), SourceHelper.LogLevel.DEBUG);
                            _sourceHelper.Log(string.Format("Number of monitor views '{0}', number of resources '{1}', Environment '{2}', Customer '{3}', Version '{4}'.", ag.MonitorViews.Count, ag.Resources.Count, environmentName, customerName, defaultVersion), SourceHelper.LogLevel.DEBUG);

                            // The alarm object is built from the group's views and resources plus
                            // the environment, customer and version values.
                            AlarmObject alarmObject = AlarmConvertModelContractHelper.CreateAlarmObject(ag.MonitorViews, ag.Resources, environmentName, customerName, defaultVersion, _settings);

                            if (alarmObject != null)
                            {
                                alarmObject.ProductStatus = productStatus;

                                _sourceHelper.Log(string.Format("Product status: IsTrial: {0}", alarmObject.ProductStatus.IsTrial), SourceHelper.LogLevel.DEBUG);

                                //ALARM STYLESHEETS
                                Stylesheet stylesheetToUse = null;

                                if (ag.Alarm.UsingStylesheet)
                                {
                                    // A specific stylesheet id takes precedence over the alarm's
                                    // own stylesheet. It is looked up first in the cache, then
                                    // loaded and cached.
                                    if (ag.Alarm.SpecificStylesheetId.HasValue)
                                    {
                                        //Find and check the cache if it already exists;
                                        stylesheetToUse = cachedStylesheets.FirstOrDefault(s => s.StylesheetId.Value == ag.Alarm.SpecificStylesheetId.Value);

                                        if (stylesheetToUse == null)
                                        {
                                            stylesheetToUse = _stylesheetManager.GetById(ag.Alarm.SpecificStylesheetId.Value);
                                            cachedStylesheets.Add(stylesheetToUse);
                                        }
                                    }
                                    else
                                    {
                                        stylesheetToUse = ag.Alarm.Stylesheet;
                                    }
                                }

                                // The chosen stylesheet, which may be null, is reduced by the
                                // helper before the alarm is sent.
                                AlarmDistribution result = DistributeAlarmHelper.SendAlarm(alarmPlugin, ag.Alarm, alarmObject, DistributeAlarmHelper.CreateLightStylesheet(stylesheetToUse));

                                foreach (MonitorView mv in ag.MonitorViews)
                                {
                                    // History and the sent status are recorded for every view
                                    // before any delivery error is rethrown, so a failed delivery
                                    // is still recorded.
                                    DistributeAlarmHelper.SaveHistory(_distributedNotificationManager, result, mv, ag.Alarm, (Guid)logAuditHelper.CorrelationId);

                                    MonitorStatusCode statusCode;
                                    if (mv.StatusCode.HasValue)
                                    {
                                        statusCode = (MonitorStatusCode)mv.StatusCode;
                                    }
                                    else
                                    {
                                        statusCode = MonitorStatusCode.Ignored;
                                    }
                                    // A view without a status is recorded as Ignored, with the
                                    // current UTC time as the sent time.
                                    _alarmManager.SetSentForAlarmInMonitorView(alarmPlugin.AlarmPluginId, mv.MonitorViewId.Value, (MonitorStatusCode)statusCode, DateTime.UtcNow);
                                }
                                _sourceHelper.Log("Alarm executed.", SourceHelper.LogLevel.DEBUG);

                                // A delivery error carried on the result is rethrown, so the catch
                                // below audits it as critical like any other failure.
                                if (result != null && result.Exception != null)
                                    throw result.Exception;
                            }
                            else
                            {
                                // A null alarm object is turned into an exception so it reaches
                                // the same critical audit path.
                                throw new System.IO.InvalidDataException("AlarmObject is null...");
                            }
                        }
                        catch (System.Exception e)
                        {
                            // The audit text includes the full exception, not only its message.
                            string auditLogText = string.Format("Alarm plugin failed to handle distributed alarm. Alarm '{0}' with id {1} Exception '{2}'", alarmPlugin.Name, alarmPlugin.AlarmPluginId, e);
                            _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Failed, LogAuditLevel.Critical));
                            _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.FATAL);
                        }
                    }
                    else
                    {
                        // Uses the alarm's name and id because no plugin was found to name.
                        string auditLogText = string.Format("Alarm plugin failed to handle distributed alarm. Alarm '{0}' with id {1}  was not found", ag.Alarm.Name, ag.Alarm.AlarmId);
                        _auditManager.Save(logAuditHelper.CreateLog(auditLogText, LogAuditStatus.Failed, LogAuditLevel.Critical));
                        _sourceHelper.Log(auditLogText, SourceHelper.LogLevel.FATAL);
                    }
                }

                //Var: Measure process time.
                timer.Stop();
                if(_settings.EnableDebugOutput)
                {
                    _sourceHelper.Log($"Time elapsed in ExecuteAlarm: {timer.Elapsed.TotalMilliseconds} ms", SourceHelper.LogLevel.DEBUG);
                }
                timer.Reset();
            }
        }

        /// <summary>
        /// Reports whether the product runs on a trial key by verifying the stored customer name
        /// and product key. The expiration date is filled in only for a trial key.
        /// </summary>
        private ProductStatus GetProductStatus()
        {
            ProductStatus productStatus = new ProductStatus();

            string customerName = systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value;
            string productKey = systemParameterManager.GetByKey(SystemParameterKeys.ProductKey).Value;
            
            // Verification is tried with the first mode and, only when that key is not valid,
            // repeated with the second mode; the second result is used whatever it is.
            SerialKey serialKey = SerialKeyVerification.VerifyKey(3, customerName, productKey);
            if (!serialKey.IsValid)
            {
                serialKey = SerialKeyVerification.VerifyKey(1, customerName, productKey);
            }
            
            // Any key type other than Trial leaves IsTrial false and ExpirationDate unset.
            productStatus.IsTrial = serialKey.Type == SerialKeyType.Trial;

            if (serialKey.Type == SerialKeyType.Trial)
            {
                productStatus.ExpirationDate = serialKey.ExpirationDate;
            }

            return productStatus;
        }

        /// <summary>
        /// Multiplies in integer arithmetic and widens the result to double, so 5 seconds gives
        /// 5000.
        /// </summary>
        private double SecondsToMilliseconds(int seconds)
        {
            return seconds * 1000;
        }
    }
}
