/*
 * Receives batches of log events, turns each into the internal event model and hands it to an
 * external log manager, with one correlation id for the whole batch. LogApiServiceApi reads the
 * connection string and the current Windows user once and builds a LogHelper and an AuditManager
 * from them. For each event, LogHelper picks the processing user, gathers the message bodies,
 * strips context properties matched by regex filters kept in a system parameter, and writes the
 * event with retries on timeouts. Each event yields its own success or failure receipt, so one bad
 * event does not stop the rest. The filter parameter is cached in a static cache that all
 * instances share.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Contracts.LogApi.Data;
using VALRITO.Libraries.Contracts.LogRestApi;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using LazyCache;
using log4net;
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Event = VALRITO.Libraries.Model.Log.Event;
using LogApiEvent = VALRITO.Libraries.Contracts.LogApi.Data.Event;
using LogEvent = VALRITO.Libraries.Contracts.LogRestApi.LogEvent;
using LogEventEventDirection = VALRITO.Libraries.Contracts.LogRestApi.LogEventEventDirection;

namespace Gallerel.LogApi
{
    public class LogApiServiceApi
    {
        private readonly LogHelper logHelper;
        /// <summary>
        /// Field initializers run before the constructor body, so this value is already set when
        /// the constructor passes it on. If the entry is missing from the configuration, the
        /// indexer returns null and reading ConnectionString throws while the object is being
        /// built.
        /// </summary>
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString;
        private readonly string currentUser = WindowsIdentity.GetCurrent().Name;
        private readonly AuditManager auditManager;

        public LogApiServiceApi()
        {
            logHelper = new LogHelper(connectionString, currentUser);
            auditManager = new AuditManager(connectionString, currentUser);
        }

        /// <summary>
        ///     Logs the events and returns one receipt per event.
        /// </summary>
        public List<LogReceipt> LogEvents(List<LogEvent> e)
        {
            // A single sequential id is created per call, so every event in the batch is written
            // with the same correlation id.
            return logHelper.Log(e, auditManager, (Guid)SequentialGuid.NewSequentialGuid());
        }
    }


    internal class LogHelper
    {
        private static readonly ILog _log = LogManager.GetLogger("LogApiService");
        private readonly string _connectionString;
        private readonly string _domainUser;
        private readonly SystemParameterManager _systemParameterManager;
        /// <summary>
        /// This field is overwritten by each call to the single-event Log overload. The batch
        /// overload uses a local manager instead.
        /// </summary>
        private ExternalLogManager _logManager;

        /// <summary>
        /// Static, so the cached filter parameter is shared by every LogHelper in the process and
        /// is loaded at most about once per expiry period.
        /// </summary>
        private static readonly LazyCache.IAppCache _cache = new LazyCache.CachingService(VALRITO.Libraries.Common.Cache.CacheManager.Instance.GetCache("LogHelper"));

        internal LogHelper(string connectionString, string domainUser)
        {
            _domainUser = domainUser;
            _connectionString = connectionString;
            _systemParameterManager = new SystemParameterManager(connectionString, domainUser);
        }

        public Guid? Log(LogApiEvent e,
            int logAgentValueId,
            Guid correlationId)
        {
            // A blank or whitespace ProcessingUser falls back to the account the helper was built
            // with.
            var user = string.IsNullOrWhiteSpace(e.ProcessingUser) ? _domainUser : e.ProcessingUser;
            _logManager = new ExternalLogManager(_connectionString, user);

            // An empty dictionary is turned into null, so the manager receives null rather than an
            // empty collection.
            if (e.KeyValues != null && e.KeyValues.Count == 0)
                e.KeyValues = null;

            RemoveContextPropertiesUsingSP(e.KeyValues);

            return _logManager.Log(GetModelFromLogApiContract(e, logAgentValueId), e.Message, e.KeyValues, correlationId);
        }

        public List<LogReceipt> Log(List<LogEvent> logEvents, AuditManager auditManager, Guid correlationId)
        {
            // Only TimeoutException is retried, with waits of 1, 3, 6 and 15 seconds. That gives
            // at most five attempts and 25 seconds of waiting per event. Any other exception goes
            // straight to the catch below.
            var retryPolicy = Policy.Handle<TimeoutException>()
                    .WaitAndRetry(
                        new List<TimeSpan>
                        {
                            TimeSpan.FromSeconds(1),
                            TimeSpan.FromSeconds(3),
                            TimeSpan.FromSeconds(6),
                            TimeSpan.FromSeconds(15)
                        }
                    );

            var receipts = new List<LogReceipt>();
            foreach (var le in logEvents)
                try
                {
                    var user = string.IsNullOrWhiteSpace(le.ProcessingUser) ? _domainUser : le.ProcessingUser;
                    var logManager = new ExternalLogManager(_connectionString, user);

                    var bodies = GetEventBodies(le, out var totalSize);

                    // Filtering changes the caller's Context dictionary in place. The same
                    // filtered dictionary is then sent to the manager.
                    RemoveContextPropertiesUsingSP(le.Context);

                    var logId = retryPolicy.Execute(() => logManager.Log(
                        GetModelFromRestApiContract(le, bodies.Count, totalSize),
                        bodies,
                        le.Context,
                        correlationId
                    )
                    );

                    // A null id from the manager still counts as success and is reported as
                    // Guid.Empty.
                    receipts.Add(new LogReceipt
                    {
                        EventId = logId ?? Guid.Empty,
                        Status = LogReceiptStatus.Succeed,
                        EventNumber = le.EventNumber
                    });
                }
                catch (Exception ex)
                {
                    receipts.Add(
                        new LogReceipt
                        {
                            ErrorMessage = ex.Message,
                            Status = LogReceiptStatus.Failure,
                            EventNumber = le.EventNumber
                        }
                    );

                    // Failures while logging or auditing are swallowed, so a broken audit store
                    // cannot stop the remaining events from being processed or receipts from being
                    // returned.
                    try
                    {
                        _log.Error(string.Format("Log of Event failed, EventNumber: {0}", le.EventNumber), ex);
                        auditManager.Save("LogApiServiceApi - LogEvent failed. " + ex.Message, LogAuditLevel.Error);
                    }
                    catch { }
                }

            return receipts;
        }

        /// <summary>
        /// Body is added whenever it is not null, even with zero length. Entries in Bodies are
        /// skipped when null or empty. Example: a 10-byte Body and Bodies of [null, empty, 5 bytes]
        /// give two arrays and a totalSize of 15.
        /// </summary>
        private List<byte[]> GetEventBodies(LogEvent e, out long totalSize)
        {
            var listOfByteArray = new List<byte[]>();
            totalSize = 0;

            if (e.Body != null)
            {
                listOfByteArray.Add(e.Body);
                totalSize = totalSize + e.Body.Length;
            }

            if (e.Bodies != null)
            {
                foreach (var body in e.Bodies)
                    if (body != null && body.Length > 0)
                    {
                        listOfByteArray.Add(body);
                        totalSize = totalSize + body.Length;
                    }
            }

            return listOfByteArray;
        }

        /// <summary>
        /// The endpoint strings and the message type name are trimmed. A blank LogText becomes
        /// null, and a missing ServiceInstanceActivityId becomes Guid.Empty. Every event starts in
        /// the Created processing state.
        /// </summary>
        private Event GetModelFromRestApiContract(LogEvent e, int? numberOfMessageBodies, long? totalSize)
        {
            var eventDirection = GetEventDirection(e.EventDirection);

            var modelEvent = new Event
            {
                LogDateTime = e.LogDateTime,
                AgentSourceId = e.LogAgentValueId,
                EndpointName = e.EndPointName?.Trim(),
                EndpointUri = e.EndPointUri?.Trim(),
                EndpointTypeId = (int)e.EndPointTypeId,
                EndpointDirection = (int)e.EndPointDirection,
                OriginalMessageTypeName = e.OriginalMessageTypeName?.Trim(),
                EventDirection = eventDirection,
                NumberOfMessageBodies = numberOfMessageBodies,
                EventNumber = e.EventNumber,
                LogText = GetIfNullOrWhiteSpace(e.LogText),
                LogStatusId = (long)e.LogStatus,
                ServiceInstanceActivityId = e.ServiceInstanceActivityId ?? Guid.Empty,
                SequenceNo = e.SequenceNo,
                ProcessingMachineName = e.ProcessingMachineName,
                ProcessName = e.ProcessName,
                ProcessingModuleName = e.ProcessingModuleName,
                ProcessingModuleType = e.ProcessingModuleType,
                ApplicationInterchangeId = e.ApplicationInterchangeId,
                LocalInterchangeId = e.LocalInterchangeId,
                ProcessingTime = e.ProcessingTime,
                ProcessingState = ProcessingState.Created,
                Size = totalSize
            };
            return modelEvent;
        }

        /// <summary>
        /// The conversion casts by numeric value, so it depends on the two enums using the same
        /// underlying values. Null stays null.
        /// </summary>
        private EventDirection? GetEventDirection(LogEventEventDirection? inEventDirection)
        {
            EventDirection? eventDirection = null;
            if (inEventDirection != null)
                eventDirection = (EventDirection)inEventDirection.Value;
            return eventDirection;
        }

        /// <summary>
        /// Unlike the REST mapping, this one copies strings untrimmed and sets ProcessingStateValue
        /// to 0. It does not set a body count or a size.
        /// </summary>
        private Event GetModelFromLogApiContract(LogApiEvent e, int logAgentSourceId)
        {
            var logEvent = new Event
            {
                LogDateTime = e.LogDateTime,
                AgentSourceId = logAgentSourceId,
                EventNumber = e.EventNumber,
                LogText = GetIfNullOrWhiteSpace(e.LogText),
                LogStatusId = e.LogStatusId,
                ServiceInstanceActivityId = e.ServiceInstanceActivityId,
                SequenceNo = e.SequenceNo,
                ProcessingMachineName = e.ProcessingMachineName,
                ProcessName = e.ProcessName,
                ProcessingModuleName = e.ProcessingModuleName,
                ProcessingModuleType = e.ProcessingModuleType,
                ApplicationInterchangeId = e.ApplicationInterchangeId,
                LocalInterchangeId = e.LocalInterchangeId,
                EndpointUri = e.EndPointUri,
                EndpointName = e.EndPointName,
                EndpointDirection = (int)e.EndPointDirection,
                ProcessingStateValue = 0,
                ProcessingTime = e.ProcessingTime,
                OriginalMessageTypeName = e.OriginalMessageTypeName,
                EndpointTypeId = (int)e.EndPointType
            };
            return logEvent;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only input. Any other text is returned
        /// unchanged, not trimmed, so " a " stays " a ".
        /// </summary>
        private static string GetIfNullOrWhiteSpace(string inText)
        {
            string logText = null;
            if (!string.IsNullOrWhiteSpace(inText))
                logText = inText;
            return logText;
        }

        /// <summary>
        /// Removes ContextProperties from contextProperties-collection based on filter in SP.
        /// </summary>
        private void RemoveContextPropertiesUsingSP(IDictionary<string, string> contextProperties)
        {
            if (contextProperties == null || contextProperties.Count == 0)
                return;

            try
            {
                // On a cache miss the parameter is read from the database and kept for 15 minutes
                // from that moment. Changes to the filter therefore take up to 15 minutes to be
                // applied.
                var contextPropertiesFilterParameter = _cache.GetOrAdd(
                    SystemParameterKeys.ContextPropertiesFilters,
                    () => _systemParameterManager.GetByKey(SystemParameterKeys.ContextPropertiesFilters),
                    DateTimeOffset.Now.AddMinutes(15));

                // A missing parameter or a blank value means no properties are removed.
                if (contextPropertiesFilterParameter == null || string.IsNullOrWhiteSpace(contextPropertiesFilterParameter.Value))
                    return;

                var contextPropertiesFilter = JsonConvert.DeserializeObject<VALRITO.Libraries.Model.Config.SystemParameters.ContextPropertiesFilters>(contextPropertiesFilterParameter.Value);

                RemoveContextProperties(contextPropertiesFilter, contextProperties);
            }
            catch (Exception ex)
            {
                var errorMessage = @"There is a problem with the Context properties filter in use to remove Context properties. Please review the diagnostics file for additional information'";

                _log.Error(errorMessage, ex);
            }
        }

        private bool RemoveContextProperties(VALRITO.Libraries.Model.Config.SystemParameters.ContextPropertiesFilters contextPropertiesFilters, IDictionary<string, string> contextProperties)
        {
            if (contextPropertiesFilters == null)
            {
                _log.Info("contextPropertiesFilters is empty, nothing to remove.");
                return false;
            }

            if (!contextPropertiesFilters.Enabled || contextPropertiesFilters.Filters == null)
                return false;

            var removed = false;
            // Filters are applied one after another. A key removed by an earlier filter is no
            // longer seen by later ones.
            foreach (var filter in contextPropertiesFilters.Filters.Where(f => f.Enabled == true))
            {
                // The keys are copied with ToList so the dictionary can be changed while looping.
                // Removing entries while enumerating the live dictionary would throw.
                foreach (var contextPropertyKey in contextProperties.Select(c => c.Key).ToList())
                {
                    if (!ShouldRemoveContextPropertyByRegExFilter(filter.RegExFilter, contextPropertyKey))
                        continue;
                    contextProperties.Remove(contextPropertyKey);
                    removed = true;
                }
            }

            // For example, an enabled filter "^tmp" with keys "TmpA", "tmpB" and "Id" removes the
            // first two, because matching ignores case, and returns true.
            return removed;
        }

        private bool ShouldRemoveContextPropertyByRegExFilter(string regExpression, string contextProperty)
        {
            // A blank key or a blank pattern never matches, so that filter removes nothing.
            if (string.IsNullOrWhiteSpace(contextProperty) || string.IsNullOrWhiteSpace(regExpression))
                return false;

            // Matching that runs longer than 25 ms throws RegexMatchTimeoutException, which is
            // caught by RemoveContextPropertiesUsingSP.
            var timeout = TimeSpan.FromMilliseconds(25);
            // Compile the regular expression.
            var regEx = new Regex(regExpression, RegexOptions.IgnoreCase, timeout);

            // Match is not anchored, so a pattern found anywhere in the key counts unless the
            // pattern itself uses ^ or $.
            if (regEx.Match(contextProperty).Success)
                return true;
            return false;
        }
    }
}
