using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Core.Helpers;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Packager;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingService.BizTalk.Helpers;
using Gallerel.Service.LoggingService.Models;

namespace Gallerel.Service.LoggingService.Helpers
{
    /// <summary>
    /// Processes one event: gives it a message type, extracts search field values from its bodies and
    /// context with the loaded plug-ins, stores them and counts the event in its log point. In test
    /// mode (expression tests of the API) a plug-in failure is thrown as PluginExtractException.
    /// </summary>
    public class EventProcessingHelper
    {
        /// <summary>
        /// Expression type 1 reads the value of the context property named by the expression.
        /// </summary>
        internal const int ContextPropertyExpressionTypeId = 1;

        private const int DefaultBatchSize = 1000;

        private readonly IServiceSettings _settings;
        private readonly string _currentUser;
        private readonly bool _test;
        private readonly int _batchSize;
        private readonly ConcurrentDictionary<int, IList<SearchField>> _searchFieldsForMessageTypeId;
        private readonly ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> _logPoints;
        private readonly ConcurrentDictionary<string, int> _messageTypes;
        // The work item's one helper for BizTalk log agents' events (null in test mode): its
        // constructor configures log4net again, and it keeps its own managers between calls.
        private readonly MessageProcessingBizTalkHelper _bizTalkHelper;

        public EventProcessingHelper(ref IServiceSettings settings, string currentUser, bool test)
            : this(ref settings, currentUser, test, DefaultBatchSize, new ConcurrentDictionary<int, IList<SearchField>>(),
                new ConcurrentDictionary<KeyValuePair<int, int>, LogPoint>(), new ConcurrentDictionary<string, int>(), null)
        {
        }

        public EventProcessingHelper(ref IServiceSettings settings, string currentUser, bool test, int batchSize,
            ConcurrentDictionary<int, IList<SearchField>> searchFieldsForMessageTypeId,
            ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> logPoints,
            ConcurrentDictionary<string, int> messageTypes,
            MessageProcessingBizTalkHelper bizTalkHelper)
        {
            _settings = settings;
            _currentUser = currentUser;
            _test = test;
            _batchSize = batchSize;
            _searchFieldsForMessageTypeId = searchFieldsForMessageTypeId;
            _logPoints = logPoints;
            _messageTypes = messageTypes;
            _bizTalkHelper = bizTalkHelper;
        }

        /// <summary>
        /// Number of events read per batch: system parameter MessageProcessingBatchSize, 1000 when it
        /// is missing or not a positive number.
        /// </summary>
        public static void GetSystemParameters(SystemParameterManager systemParameterManager, out int batchSize)
        {
            var parameter = systemParameterManager.GetByKey(SystemParameterKeys.MessageProcessingBatchSize);

            if (parameter == null || !int.TryParse(parameter.Value, out batchSize) || batchSize <= 0)
                batchSize = DefaultBatchSize;
        }

        /// <summary>
        /// An event that exists only in memory, for testing an expression on a body and context.
        /// </summary>
        public EventToProcess NewEventToProcess(ExpressionTest expressionTest)
        {
            return new EventToProcess
            {
                EventId = Guid.Empty,
                MessageGUID = Guid.Empty,
                LogDateTime = DateTimeOffset.Now,
                OriginalMessageTypeName = "Expression Test",
                TotalSize = expressionTest.Body?.Length ?? 0,
                ProcessingState = ProcessingState.Unprocessed
            };
        }

        /// <summary>
        /// Runs each expression with the plug-in of its expression type (type 1: the context value)
        /// on the body in streamReader and adds the values found under the expression's search field
        /// id. Problems go to warningMessages (unless the expression suppresses warnings); a missing
        /// plug-in goes to infoMessages.
        /// </summary>
        public Dictionary<int, HashSet<string>> ExtractSearchFieldValuesFromPlugins(ref LogAuditHelper logAuditHelper,
            Dictionary<int, HashSet<string>> dataFound, EventToProcess eventToProcess,
            ref DefaultContextPropertyValues defaultContextPropertyValues, ConcurrentBag<ProcessingPlugin> processingPlugins,
            List<SearchFieldExpression> searchFieldExpressions, StreamReader streamReader,
            IDictionary<string, object> contextProperties, StringBuilder infoMessages, StringBuilder warningMessages)
        {
            contextProperties = contextProperties ?? new Dictionary<string, object>();

            foreach (var expression in searchFieldExpressions)
            {
                var typeId = expression.SearchFieldExpressionType?.SearchFieldExpressionTypeId;
                IEnumerable<string> values;

                try
                {
                    if (typeId == ContextPropertyExpressionTypeId)
                    {
                        values = contextProperties.TryGetValue(expression.Expression, out var value) && value != null
                            ? new[] { value.ToString() }
                            : new string[0];
                    }
                    else
                    {
                        var plugin = processingPlugins.FirstOrDefault(p => p.Loaded && p.SearchFieldExpressionType != null &&
                                                                           p.SearchFieldExpressionType.SearchFieldExpressionTypeId == typeId)?.Plugin;
                        if (plugin == null)
                        {
                            infoMessages.AppendLine($"{logAuditHelper.CorrelationId} No loaded plugin for search field expression type {typeId}, expression '{expression.Expression}' (event {eventToProcess.EventId})");
                            continue;
                        }

                        values = ExtractValues(plugin, expression, streamReader, contextProperties, dataFound);
                    }
                }
                catch (Exception ex)
                {
                    if (_test) throw new PluginExtractException("Search field expression failed", ex);

                    if (!expression.SuppressWarnings)
                        warningMessages.AppendLine($"{logAuditHelper.CorrelationId} Search field expression '{expression.Expression}' failed on event {eventToProcess.EventId} in {eventToProcess.LogDatabase?.DatabaseOnServerToString()}: {ex.Message}");
                    continue;
                }

                foreach (var value in values.Where(v => !string.IsNullOrWhiteSpace(v)))
                {
                    if (!dataFound.TryGetValue(expression.SearchFieldId, out var set))
                        dataFound[expression.SearchFieldId] = set = new HashSet<string>();
                    set.Add(value);
                }
            }

            return dataFound;
        }

        /// <summary>
        /// Calls the plug-in through the interface it implements, with the body read from its start.
        /// </summary>
        private static IEnumerable<string> ExtractValues(ISearchFieldExpressionTypeBase plugin, SearchFieldExpression expression,
            StreamReader streamReader, IDictionary<string, object> contextProperties, Dictionary<int, HashSet<string>> dataFound)
        {
            streamReader.BaseStream.Position = 0;
            streamReader.DiscardBufferedData();
            var stream = streamReader.BaseStream;

            switch (plugin)
            {
                case ISearchFieldExpressionType single:
                    return new[] { single.ExtractValueFromMessage(expression.Expression, stream) };
                case ISearchFieldMultipleValuesExpressionType multiple:
                    return multiple.ExtractValuesFromMessage(expression.Expression, stream) ?? new List<string>();
                case ISearchFieldContextBodyExpressionType contextBody:
                    return contextBody.ExtractValuesFromEvent(expression.Expression, contextProperties, stream) ?? new HashSet<string>();
                case ISearchFieldContextBodyMultipleExpressionType contextBodyMultiple:
                    var found = contextBodyMultiple.ExtractValuesFromEvent(
                        new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(expression.SearchFieldId, expression.Expression) },
                        contextProperties, stream);
                    return found != null && found.TryGetValue(expression.SearchFieldId, out var set) ? set : new HashSet<string>();
                case ISearchFieldContextBodyFieldExpressionType contextBodyField:
                    // The values found so far, by search field id, are the fields the expression can refer to.
                    var fieldValues = dataFound.ToDictionary(kv => kv.Key.ToString(), kv => (object)kv.Value.FirstOrDefault());
                    return contextBodyField.ExtractValuesFromEvent(expression.Expression, contextProperties, stream, fieldValues) ?? new HashSet<string>();
                default:
                    throw new NotSupportedException($"Plugin '{plugin.Name}' implements no search field expression interface");
            }
        }

        /// <summary>
        /// The event's message type id: the one it has, else the type named by its original message
        /// type name (for a BizTalk log agent's event, as MessageProcessingBizTalkHelper resolves it
        /// from the body, end point or context), created when missing. Names are cached in the
        /// shared dictionary for the batch.
        /// </summary>
        public int CreateMessageTypeIfNotExists(LogAuditHelper logAuditHelper, IDictionary<string, object> contextProperties, ref EventToProcess eventToProcess)
        {
            if (eventToProcess.MessageTypeId.HasValue) return eventToProcess.MessageTypeId.Value;

            var name = eventToProcess.OriginalMessageTypeName;
            if (new LogAgentManager(_settings.ConnectionString, _currentUser).IsLogAgentBizTalkLogAgent(eventToProcess.LogAgentValueId))
            {
                string nameFromContext = null;
                name = _bizTalkHelper.ResolveMessageTypeFromBizTalk(contextProperties, ref eventToProcess, name, name, ref nameFromContext);
            }
            if (string.IsNullOrWhiteSpace(name)) name = "Unparsed Interchange";

            var correlationId = (Guid)logAuditHelper.CorrelationId;
            var messageTypeId = _messageTypes.GetOrAdd(name, n =>
                new MessageTypeManager(_settings.ConnectionString, _currentUser).CreateIfNotExists(n, correlationId).MessageTypeId.Value);

            eventToProcess.MessageTypeId = messageTypeId;
            return messageTypeId;
        }

        /// <summary>
        /// Extracts the search field values of the event's message type from each body, replaces the
        /// event's stored values with them, saves the processing state and counts the event. A failure
        /// saves the event as FailedToProcess.
        /// </summary>
        public MessageProcessingStatistic ProcessMessage(EventToProcess eventToProcess, ConcurrentBag<ProcessingPlugin> processingPlugins,
            IDictionary<string, object> contextProperties, DefaultContextPropertyValues defaultContextPropertyValues)
        {
            var statistic = new MessageProcessingStatistic { NumberOfItems = 1, TotalSize = eventToProcess.TotalSize ?? 0 };
            var logAuditHelper = new LogAuditHelper("Logging Service", "Process Event") { CorrelationId = SequentialGuid.NewSequentialGuid() };
            var eventManager = new EventManager(_settings.ConnectionString, _currentUser);

            try
            {
                var infoMessages = new StringBuilder();
                var warningMessages = new StringBuilder();
                var dataFound = new Dictionary<int, HashSet<string>>();

                _searchFieldsForMessageTypeId.TryGetValue(defaultContextPropertyValues.MessageTypeId, out var searchFields);
                var expressions = (searchFields ?? new List<SearchField>())
                    .Where(sf => sf.SearchFieldExpressions != null)
                    .SelectMany(sf => sf.SearchFieldExpressions)
                    .Where(e => e.SearchFieldExpressionType != null)
                    .ToList();

                if (expressions.Count > 0)
                {
                    var bodies = eventToProcess.BodiesToProcess ?? new List<BodyToProcess>();
                    foreach (var body in bodies.Count > 0 ? bodies : new List<BodyToProcess> { new BodyToProcess() })
                    {
                        using (var streamReader = body.Body.IsNull
                                   ? new StreamReader(new MemoryStream())
                                   : new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(new DTASpyDecompressor().DecompressMessage(body.Body.Value)))))
                        {
                            dataFound = ExtractSearchFieldValuesFromPlugins(ref logAuditHelper, dataFound, eventToProcess,
                                ref defaultContextPropertyValues, processingPlugins, expressions, streamReader, contextProperties,
                                infoMessages, warningMessages);
                        }
                    }
                }

                if (warningMessages.Length > 0 && defaultContextPropertyValues.ProcessingState == ProcessingState.Processed)
                    defaultContextPropertyValues.ProcessingState = ProcessingState.PartialProcessed;

                var searchFieldValues = new SearchFieldValues(_settings.ConnectionString, _currentUser);
                searchFieldValues.Delete(eventToProcess);
                statistic.TotalNumberOfSearchFieldValues = searchFieldValues.Insert(eventToProcess, dataFound);

                eventManager.UpdateProcessedEvent(eventToProcess, defaultContextPropertyValues);

                CountEvent(eventToProcess, logAuditHelper);
            }
            catch (Exception)
            {
                statistic.NumberOfItemsFailed = 1;
                eventManager.UpdateProcessedEvent(eventToProcess, new DefaultContextPropertyValues
                {
                    MessageTypeId = defaultContextPropertyValues.MessageTypeId,
                    ProcessingState = ProcessingState.FailedToProcess
                });
            }

            return statistic;
        }

        /// <summary>
        /// Counts the event in the log point of its end point and message type (skipped when either
        /// is unknown): one more in each time bucket of the event's log time.
        /// </summary>
        public void CountEvent(EventToProcess eventToProcess, LogAuditHelper logAuditHelper)
        {
            if (!eventToProcess.EndPointId.HasValue || !eventToProcess.MessageTypeId.HasValue) return;

            var metricHelper = new LogPointMetricHelper(_settings.ConnectionString, _currentUser);
            var key = new KeyValuePair<int, int>(eventToProcess.EndPointId.Value, eventToProcess.MessageTypeId.Value);
            var logPoint = _logPoints.GetOrAdd(key, k => new LogPoint
            {
                EndPoint = new EndPoint { EndPointId = k.Key },
                MessageType = new MessageType { MessageTypeId = k.Value },
                Metrics = metricHelper.CreateMetrics()
            });

            var logDateTime = eventToProcess.LogDateTime.UtcDateTime;

            lock (logPoint)
            {
                // Add puts the event in the buckets of LastSeen, so LastSeen is this event's time
                // while it runs and the latest time afterwards.
                var lastSeen = logPoint.LastSeen;
                logPoint.LastSeen = logDateTime;
                metricHelper.Add(logPoint);

                logPoint.Count++;
                if (!logPoint.FirstSeen.HasValue || logDateTime < logPoint.FirstSeen) logPoint.FirstSeen = logDateTime;
                if (lastSeen.HasValue && lastSeen > logDateTime) logPoint.LastSeen = lastSeen;
            }
        }
    }
}
