/*
 * Exposes the logging service's API operations: listing actions, testing and resolving search
 * field expressions against a sample body and context, re-indexing events or message types across
 * log databases, and switching maintenance mode. Most operations check authentication first and
 * wrap their result in a Collection returned through the Response_* helpers. The expression,
 * re-index and maintenance operations turn exceptions into 500 responses. Expression work goes
 * either straight to the request context or to a processing plugin chosen by expression type id
 * from the shared plugin bag, after the plugin folder system parameter is read through a
 * five-minute cache. Re-index requests fan out to background tasks that signal a shared wait
 * handle, while the caller polls for about 30 seconds and reports how many items were re-indexed.
 */
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Api.Extensions;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Contracts.ServiceContracts;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;
using VALRITO.Libraries.Models.Generic.Mustache;
using VALRITO.Libraries.Models.Generic.Mustache.Actions;
using VALRITO.Libraries.Model.Api.v1_0;
using VALRITO.Libraries.Model.Api.v4.SearchFieldExpressions;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using VALRITO.Libraries.Service;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using LazyCache;
using Gallerel.Service.LoggingService.Contracts;
using Gallerel.Service.LoggingService.Helpers;
using Gallerel.Service.LoggingService.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VALRITO.Libraries.Contracts.LogApi;

namespace Gallerel.Service.LoggingService
{
    /// <summary>
    /// Implements ILoggingService on top of ServiceApiBase, which is handed the version, API
    /// connection, current user, settings and the core object's runtime type in the constructor.
    /// </summary>
    public class ServiceApi : ServiceApiBase, ILoggingService
    {
        #region Variables & Constants

        /// <summary>
        /// LazyCache wrapper over the object cache obtained for this connection string; it holds
        /// the plugin folder parameter and the per-id log databases, each with a five-minute
        /// absolute expiry.
        /// </summary>
        protected readonly IAppCache _cache;
        /// <summary>
        /// Reads system parameters for the current user; here only the plugin folder key is read.
        /// </summary>
        private readonly SystemParameterManager _systemParameterManager;
        /// <summary>
        /// Receives the info and warning text collected by the two expression operations.
        /// </summary>
        private readonly AuditManager _auditManager;
        /// <summary>
        /// Service core that MaintenanceMode uses to read the polling intervals and start worker
        /// threads again.
        /// </summary>
        private readonly Core _core;
        /// <summary>
        /// Not readonly because it is passed by ref to EventProcessingHelper, and C# only allows a
        /// readonly field to be passed by ref inside a constructor. It is cast to
        /// ExtendedServiceSettings for cache keys, the work item controller and the maintenance
        /// flag.
        /// </summary>
        private IServiceSettings _settings;
        /// <summary>
        /// The same bag instance the caller passed in is stored, not a copy, so plugins added to it
        /// elsewhere are visible here. It is searched by expression type id and is also handed
        /// whole to the extraction helper.
        /// </summary>
        private readonly ConcurrentBag<ProcessingPlugin> _processingPlugins;

        #endregion Variables & Constants

        #region Construtors

        /// <summary>
        /// The ref parameters are forwarded to the base constructor. settings must be non-null with
        /// a connection string, because the managers and the cache below are all built from it.
        /// </summary>
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser,
            ref IServiceSettings settings, Core core, ref ConcurrentBag<ProcessingPlugin> processingPlugins) : base(
            version, ref apiConnection, currentUser, ref settings, core.GetType())
        {
            _settings = settings;
            _core = core;
            _processingPlugins = processingPlugins;
            _systemParameterManager = new SystemParameterManager(_settings.ConnectionString, currentUser);
            _auditManager = new AuditManager(_settings.ConnectionString, currentUser);
            // Entries live in the cache CacheManager returns for this connection string, not in a
            // per-request store.
            _cache = new CachingService(CacheManager.Instance.GetCache(_settings.ConnectionString));
        }

        #endregion Construtors

        /// <summary>
        /// Builds one Item per entry from ActionsHelper.GetActions, in the order it yields them.
        /// </summary>
        public override ApiCollection Actions(string filter = "")
        {
            // Unauthenticated callers get the unauthorized response before any work is done.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            var response = new Collection
            {
                Version = _version,
                Items = new List<Item>()
            };

            foreach (var action in ActionsHelper.GetActions())
            {
                var item = new Item
                {
                    Data = action
                };
                response.Items.Add(item);
            }

            // The collection carries the base class's version and no pagination.
            return Response_Ok_WithEtag(response);
        }

        /// <inheritdoc />
        public override ApiCollection Configuration()
        {
            // This service offers no configuration reading; every call gets the not-implemented
            // response, with no authentication check.
            return Response_NotImplemented();
        }

        /// <inheritdoc />
        public override ApiCollection SaveConfiguration(string configuration)
        {
            // Saving configuration is likewise answered with not-implemented, and the argument is
            // not read.
            return Response_NotImplemented();
        }

        /// <summary>
        /// Runs one expression of the given type against the request's body and context, and
        /// returns the distinct values it yields as a single ExpressionTestResult item.
        /// Context-property expressions are looked up directly in the context. Other types go
        /// through the first loaded plugin for that type id, by way of EventProcessingHelper.
        /// Plugin extraction failures are reported in the collection's Error with an empty value
        /// set, while other exceptions become a 500 response.
        /// </summary>
        public ApiCollection SearchFieldExpressionTest(ExpressionTest expressionTest)
        {
            if (!IsAuthenticated()) return Response_Unauthorized();

            if (expressionTest == null) return Response_BadRequest("400", "Bad Request",
                "Parameter expressionTest must be set as an ExpressionTest object");

            try
            {
                // The audit helper gets a fresh sequential correlation id, and its timer starts
                // before any extraction takes place.
                var auditHelper = new LogAuditHelper("Logging Service", "Search Field Expression Test")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };

                auditHelper.StartTimer();

                // Extraction appends diagnostics to these builders. They are flushed to the log
                // and the audit store after extraction ends or after a plugin extraction failure.
                var infoMessages = new StringBuilder();
                var warningMessages = new StringBuilder();

                var eventProcessingHelper =
                    new EventProcessingHelper(ref _settings, _currentUser, true);

                // Maps an int key to the values found under it. Values from every key are merged
                // later, so the keys themselves never reach the response.
                Dictionary<int, HashSet<string>> dataFound = new Dictionary<int, HashSet<string>>();

                var apiCollection = new Collection();

                try
                {
                    // A null body becomes an empty stream, so the reader and the Size below are
                    // always defined; Size is 0 in that case.
                    using (var memoryStream = new MemoryStream(expressionTest.Body ?? new byte[0]))
                    {
                        var streamReader = new StreamReader(memoryStream);

                        // The request context is copied into a plain dictionary that is passed on
                        // as an IDictionary. Add throws if the source yields the same key twice,
                        // and that ends in the 500 response.
                        IDictionary<string, object> context = new Dictionary<string, object>();

                        if (expressionTest.Context != null)
                            foreach (var kv in expressionTest.Context)
                                context.Add(kv.Key, kv.Value);

                        // For the context-property type the expression is a context key. For
                        // example, Expression "OrderId" with context {OrderId: 42} stores {"42"}
                        // under key 0. A missing key or a blank value leaves dataFound empty, so
                        // the result has zero values.
                        if (expressionTest.SearchFieldExpressionTypeId == EventProcessingHelper.ContextPropertyExpressionTypeId)
                        {
                            if (context.ContainsKey(expressionTest.Expression) &&
                                !string.IsNullOrWhiteSpace(context[expressionTest.Expression].ToString()))
                            {
                                var results = new HashSet<string>
                                {
                                    context[expressionTest.Expression].ToString()
                                };

                                dataFound.Add(0, results);
                            }
                        }
                        else
                        {
                            // Get Plugin by id
                            var pluginFolder = _cache.GetOrAdd(SystemParameterKeys.SearchFieldExpressionTypesPluginFolder,
                                () => _systemParameterManager.GetByKey(
                                    SystemParameterKeys.SearchFieldExpressionTypesPluginFolder),
                                DateTimeOffset.Now.AddMinutes(5));

                            // The folder parameter comes from the cache with a five-minute
                            // absolute expiry, so a changed value can take up to five minutes to
                            // be picked up. A null parameter, or a folder that does not exist on
                            // disk, raises an ArgumentException that ends in the 500 response.
                            if (pluginFolder == null)
                            {
                                throw new ArgumentException(
                                    "SearchFieldExpressionTypesPluginFolder can not/should not be null.");
                            }

                            if (!Directory.Exists(pluginFolder.Value))
                            {
                                throw new ArgumentException("Folder '" + pluginFolder.Value +
                                                            "' does not exist or is not accessible for the service. " +
                                                            "Make sure that the system parameter SearchFieldExpressionTypesPluginFolder points to a valid accessible folder for plugins.");
                            }

                            // Only loaded plugins are considered, and the first one whose type id
                            // matches wins. If none match, a plain Exception naming the folder
                            // becomes a 500 response rather than a collection error.
                            var processingPlugin = _processingPlugins
                                .Where(p => p.Loaded && p.SearchFieldExpressionType.SearchFieldExpressionTypeId ==
                                            expressionTest.SearchFieldExpressionTypeId).FirstOrDefault();

                            if (processingPlugin != null)
                            {
                                DefaultContextPropertyValues defaultContextValues = default(DefaultContextPropertyValues);
                                var eventToProcess = eventProcessingHelper.NewEventToProcess(expressionTest);
                                eventToProcess.LogDatabase = new LogDatabase {Server = "Test", Database = "Test"};
                                eventToProcess.LogAgentValueId = 1;

                                // Add body to process
                                eventToProcess.BodiesToProcess = new List<BodyToProcess>
                                {
                                    new BodyToProcess
                                    {
                                        // A single body entry with id 0 describes the stream. Body
                                        // is SqlBinary.Null and Size is the stream length; the
                                        // bytes themselves reach the extraction through
                                        // streamReader.
                                        BodyId = 0,
                                        Body = SqlBinary.Null,
                                        IsFragmented = false,
                                        Size = memoryStream.Length
                                    }
                                };

                                var searchFieldExpressions = new List<SearchFieldExpression>();

                                // Only this one expression, carrying just its text and type id, is
                                // evaluated. The full plugin bag is passed along, not only the
                                // plugin found above.
                                var searchFieldExpression = new SearchFieldExpression
                                {
                                    Expression = expressionTest.Expression,
                                    SearchFieldExpressionType = new SearchFieldExpressionType
                                    {
                                        SearchFieldExpressionTypeId = expressionTest.SearchFieldExpressionTypeId
                                    },
                                    SearchFieldId = -1
                                };

                                searchFieldExpressions.Add(searchFieldExpression);

                                // The helper's return value replaces dataFound. auditHelper is
                                // passed by ref, so the audit entry built below uses whatever
                                // instance the helper leaves in it.
                                dataFound = eventProcessingHelper.ExtractSearchFieldValuesFromPlugins(ref auditHelper,
                                    dataFound, eventToProcess, ref defaultContextValues, _processingPlugins,
                                    searchFieldExpressions, streamReader, context, infoMessages, warningMessages);
                            }
                            else
                            {
                                throw new Exception("The search plugin was not found in the Plugins folder '" +
                                                    pluginFolder.Value + "' for Gallerel Logging Service.");
                            }
                        }
                    }
                }
                catch (PluginExtractException pluginEx)
                {
                    // The collection error carries the inner exception's message. Processing then
                    // continues, so the collected messages are still logged and an empty result is
                    // returned alongside the error.
                    apiCollection.Error = new Error
                    {
                        Message = pluginEx.InnerException.Message
                    };
                }

                // Info text is written with LogError and saved to the audit store as a plain
                // string at Error level.
                if (infoMessages.Length > 0)
                {
                    var message = infoMessages.ToString();

                    LogError(message);

                    _auditManager.Save(message, LogAuditLevel.Error);
                }

                // Warning text is logged as a warning and saved as an entry built by
                // auditHelper.CreateLog, with Failed status and Warning level.
                if (warningMessages.Length > 0)
                {
                    var message = warningMessages.ToString();

                    LogWarning(message);

                    _auditManager.Save(auditHelper.CreateLog(message, LogAuditStatus.Failed,
                        LogAuditLevel.Warning));
                }

                var items = new List<Item>();

                var resolveExpressionResult = new ExpressionTestResult();

                // Values are flattened across all keys into one set, so duplicates collapse. For
                // example, {0:{"a","b"}, 1:{"b"}} gives {"a","b"} and NumberOfValues 2. On a
                // plugin error Values is empty and NumberOfValues is not set here.
                if (apiCollection.Error == null)
                {
                    resolveExpressionResult.Values =
                        new HashSet<string>(dataFound.SelectMany(a => a.Value).ToList());

                    resolveExpressionResult.NumberOfValues = resolveExpressionResult.Values.Count;
                }
                else
                {
                    resolveExpressionResult.Values = new HashSet<string>();
                }

                items.Add(new Item
                {
                    Data = resolveExpressionResult
                });

                apiCollection.Items = items;

                // The response always holds one item on page 1. Pagination counts values rather
                // than items, and NumberOfValues is cast to int for NumberOfItems.
                apiCollection.Pagination = new Pagination
                {
                    Page = 1,
                    NumberOfItems = (int) resolveExpressionResult.NumberOfValues,
                    TotalNumberOfItemsAvailable = resolveExpressionResult.NumberOfValues
                };

                return Response_Ok_WithEtag(apiCollection);
            }
            catch (Exception exception)
            {
                // Exceptions outside plugin extraction end here, such as a missing folder or a
                // missing plugin. The collected messages are not flushed on this path.
                return Response_Exception(exception, "An error occurred while testing the Search Field Expression",
                    "500");
            }
        }

        /// <summary>
        /// Asks a plugin to turn a selection in the body or in a context value into expressions.
        /// Each expression is then evaluated against the same body, giving one
        /// ResolveExpressionsResult per distinct expression with the values it found. For the
        /// context-property type, the selected context key is returned as the single expression
        /// together with its value.
        /// </summary>
        public ApiCollection SearchFieldResolveExpressions(ResolveExpressions resolveExpressions)
        {
            if (!IsAuthenticated()) return Response_Unauthorized();

            if (resolveExpressions == null) return Response_BadRequest("400", "Bad Request",
                "Parameter resolveExpressions must be set as an ResolveExpressions object");

            // Declared outside the try block so the catch block can still log info text collected
            // before a failure.
            var infoMessages = new StringBuilder();
            var warningMessages = new StringBuilder();

            try
            {
                var helper = new LogAuditHelper("Logging Service", "Search Field Expression Resolve Expressions")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };
                helper.StartTimer();

                var results = new List<ResolveExpressionsResult>();

                // Tracks the expressions already evaluated, so each one yields at most one result;
                // HashSet.Add returns false for repeats.
                var evaluatedExpressions = new HashSet<string>();

                using (var memoryStream = new MemoryStream(resolveExpressions.Body ?? new byte[0]))
                {
                    IDictionary<string, object> context = new Dictionary<string, object>();

                    if (resolveExpressions.Context != null)
                        foreach (var kv in resolveExpressions.Context)
                            context.Add(kv.Key, kv.Value);

                    if (resolveExpressions.SearchFieldExpressionTypeId == EventProcessingHelper.ContextPropertyExpressionTypeId)
                    {
                        // For example, ContextKeySelected "Region" with context {Region: "North"}
                        // gives one result: Expression "Region", NumberOfValues 1, Values
                        // {"North"}. A blank or absent key returns an empty list with a success
                        // response.
                        if (!string.IsNullOrWhiteSpace(resolveExpressions.ContextKeySelected) &&
                            context.ContainsKey(resolveExpressions.ContextKeySelected) &&
                            evaluatedExpressions.Add(resolveExpressions.ContextKeySelected))
                            results.Add(new ResolveExpressionsResult
                            {
                                Expression = resolveExpressions.ContextKeySelected,
                                NumberOfValues = 1,
                                Values = new HashSet<string>
                                    {context[resolveExpressions.ContextKeySelected].ToString()}
                            });
                    }
                    else
                    {
                        // Get Plugin by id
                        var pluginFolder = _cache.GetOrAdd(SystemParameterKeys.SearchFieldExpressionTypesPluginFolder,
                            () => _systemParameterManager.GetByKey(
                                SystemParameterKeys.SearchFieldExpressionTypesPluginFolder),
                            DateTimeOffset.Now.AddMinutes(5));

                        // These are the same cached plugin folder checks as in the test operation;
                        // a failure ends in the catch below with a 500.
                        if (pluginFolder == null)
                        {
                            throw new ArgumentException(
                                "SearchFieldExpressionTypesPluginFolder can not/should not be null.");
                        }

                        if (!Directory.Exists(pluginFolder.Value))
                        {
                            throw new ArgumentException("Folder '" + pluginFolder.Value +
                                                        "' does not exist or is not accessible for the service. " +
                                                        "Make sure that the system parameter SearchFieldExpressionTypesPluginFolder points to a valid accessible folder for plugins.");
                        }

                        // Unlike the test operation, this lookup takes the first plugin with a
                        // matching type id whether or not it is loaded, and only then requires it
                        // to be loaded. A match that is not loaded falls through to the not-found
                        // exception.
                        var searchExpressionTypePlugin = _processingPlugins.Where(p =>
                            p.SearchFieldExpressionType.SearchFieldExpressionTypeId ==
                            resolveExpressions.SearchFieldExpressionTypeId).FirstOrDefault();

                        if (searchExpressionTypePlugin != null && searchExpressionTypePlugin.Loaded)
                        {
                            // Resolving needs a plugin that implements IExpressionResolver.
                            // Otherwise the call returns 501 naming the plugin, and the collected
                            // messages are not logged.
                            var expressionResolver = (searchExpressionTypePlugin.Plugin as IExpressionResolver);

                            if (expressionResolver == null)
                            {
                                return Response_NotImplemented("501", "Error",
                                    "Plugin '" + searchExpressionTypePlugin.Plugin.Name +
                                    "' does not support resolving of expressions");
                            }

                            // Selections are copied field by field into the InputSelection type
                            // the resolver takes. A null selection on the request stays null for
                            // the plugin.
                            InputSelection bodyInputSelection = null;

                            if (resolveExpressions.BodyInputSelection != null)
                            {
                                bodyInputSelection = new InputSelection
                                {
                                    StartLine = resolveExpressions.BodyInputSelection.StartLine,
                                    StartChar = resolveExpressions.BodyInputSelection.StartChar,
                                    EndLine = resolveExpressions.BodyInputSelection.EndLine,
                                    EndChar = resolveExpressions.BodyInputSelection.EndChar
                                };
                            }

                            InputSelection contextValueInputSelection = null;

                            if (resolveExpressions.ContextValueInputSelection != null)
                            {
                                contextValueInputSelection = new InputSelection
                                {
                                    StartLine = resolveExpressions.ContextValueInputSelection.StartLine,
                                    StartChar = resolveExpressions.ContextValueInputSelection.StartChar,
                                    EndLine = resolveExpressions.ContextValueInputSelection.EndLine,
                                    EndChar = resolveExpressions.ContextValueInputSelection.EndChar
                                };
                            }

                            HashSet<string> foundExpressionResults;

                            // Copy to find references to object
                            using (var bodyCopy = new MemoryStream())
                            {
                                // Always reset position
                                memoryStream.Position = 0;

                                // CopyTo reads from the current position, which is why the stream
                                // is rewound before the copy. The resolver gets its own rewound
                                // copy, and that copy is disposed when the using block ends.
                                memoryStream.CopyTo(bodyCopy);

                                bodyCopy.Position = 0;

                                // Always reset position
                                memoryStream.Position = 0;

                                foundExpressionResults = expressionResolver.ResolveExpressions(context,
                                    bodyCopy, bodyInputSelection,
                                    resolveExpressions.ContextKeySelected, contextValueInputSelection);
                            }

                            // A null result from the resolver leaves the results list empty, and
                            // the response then lists no items.
                            if (foundExpressionResults != null)
                            {
                                //Create fake Eventprocessor
                                var eventProcessingHelpers =
                                    new EventProcessingHelper(ref _settings, _currentUser, true);

                                // Each distinct, non-blank expression is evaluated on its own. For
                                // example, a resolver returning {"/order/id", " "} produces one
                                // extraction run, for "/order/id"; the blank entry is skipped.
                                foreach (var foundExpressionResult in foundExpressionResults)
                                {
                                    if (!string.IsNullOrWhiteSpace(foundExpressionResult) &&
                                        evaluatedExpressions.Add(foundExpressionResult))
                                    {
                                        // The stream is rewound and a fresh reader is made for
                                        // every expression, so each run starts at the first byte.
                                        // The reader is not disposed, because disposing a
                                        // StreamReader would close memoryStream before the later
                                        // expressions run.
                                        memoryStream.Position = 0;
                                        var streamReader = new StreamReader(memoryStream);

                                        Dictionary<int, HashSet<string>> dataFound =
                                            new Dictionary<int, HashSet<string>>();

                                        DefaultContextPropertyValues defaultContextValues = default(DefaultContextPropertyValues);

                                        // The event has empty ids and a fixed message type name.
                                        // Its single body entry holds only the stream length; the
                                        // bytes come through streamReader.
                                        var eventToProcess = new EventToProcess
                                        {
                                            EventId = Guid.Empty,
                                            MessageGUID = Guid.Empty,
                                            BodiesToProcess = new List<BodyToProcess>
                                            {
                                                new BodyToProcess
                                                {
                                                    BodyId = 0,
                                                    Body = SqlBinary.Null,
                                                    IsFragmented = false,
                                                    Size = memoryStream.Length
                                                }
                                            },
                                            EndPointId = null,
                                            LogDatabase = new LogDatabase {Server = "Test", Database = "Test"},
                                            OriginalMessageTypeName = "Expression Test",
                                            LogAgentValueId = 1
                                        };

                                        var searchFieldExpressions = new List<SearchFieldExpression>();


                                        var searchFieldExpression = new SearchFieldExpression
                                        {
                                            Expression = foundExpressionResult,
                                            SearchFieldExpressionType = new SearchFieldExpressionType
                                            {
                                                SearchFieldExpressionTypeId =
                                                    resolveExpressions.SearchFieldExpressionTypeId
                                            },
                                            SearchFieldId = -1
                                        };

                                        searchFieldExpressions.Add(searchFieldExpression);

                                        // dataFound is created new for each expression, so values
                                        // found for one expression never mix into another
                                        // expression's result.
                                        dataFound = eventProcessingHelpers.ExtractSearchFieldValuesFromPlugins(
                                            ref helper,
                                            dataFound, eventToProcess, ref defaultContextValues, _processingPlugins,
                                            searchFieldExpressions, streamReader, context, infoMessages,
                                            warningMessages);

                                        // Values from every key are merged into one set, and
                                        // NumberOfValues counts the distinct values. For example,
                                        // {0:{"7","9"}, 3:{"9"}} gives Values {"7","9"} and
                                        // NumberOfValues 2.
                                        var resolveExpressionResult =
                                            new ResolveExpressionsResult {Expression = foundExpressionResult, Values = new HashSet<string>() };
                                        foreach (
                                            var intToHashSetKv in
                                            dataFound)
                                            foreach (var value in intToHashSetKv.Value)
                                                resolveExpressionResult.Values.Add(value);
                                        resolveExpressionResult.NumberOfValues = resolveExpressionResult.Values.Count;
                                        results.Add(resolveExpressionResult
                                        );
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A plugin that is missing or not loaded raises an Exception naming
                            // the folder, and the catch below answers it with a 500.
                            throw new Exception("The search plugin was not found in the Plugins folder '" +
                                                pluginFolder.Value + "' for Gallerel Logging Service.");
                        }
                    }
                }

                // On success, info text is logged as an error and warning text as a warning, and
                // each is saved to the audit store as a plain string.
                if (infoMessages.Length > 0)
                {
                    var message = infoMessages.ToString();

                    LogError(message);

                    _auditManager.Save(message, LogAuditLevel.Error);
                }

                if (warningMessages.Length > 0)
                {
                    var message = warningMessages.ToString();

                    LogWarning(message);

                    _auditManager.Save(message, LogAuditLevel.Warning);
                }

                var apiCollection = new Collection();

                var items = new List<Item>();

                foreach (var result in results)
                    items.Add(new Item
                    {
                        Data = result
                    });

                apiCollection.Items = items;

                // One item per result on page 1; both counts equal the number of distinct
                // expressions resolved.
                apiCollection.Pagination = new Pagination
                {
                    Page = 1,
                    NumberOfItems = results.Count,
                    TotalNumberOfItemsAvailable = results.Count
                };

                return Response_Ok_WithEtag(apiCollection);
            }
            catch (Exception exception)
            {
                // On failure only the info text is logged, now with the exception attached;
                // warning text collected so far is not written.
                if (infoMessages.Length > 0)
                {
                    var message = infoMessages.ToString();

                    LogError(message, exception);

                    _auditManager.Save(message, LogAuditLevel.Error);
                }

                return Response_Exception(exception, "An error occurred while testing the Search Field Expression",
                    "500");
            }
        }

        /// <summary>
        /// Re-indexes the given events, grouped by log database, with each group on its own
        /// background task. The call returns once every group has reported or once the polling
        /// window of about 30 seconds closes. Data is true only if every group reported in time,
        /// and the counts are the sum of the per-group totals that arrived. A null list ends in the
        /// 500 response, because GroupBy rejects null.
        /// </summary>
        public ApiCollection ReindexEvents(List<EventItem> eventsToReindex)
        {
            try
            {
                if (!IsAuthenticated()) return Response_Unauthorized();

                // The stopwatch starts before the cache clearing and the task start-up, so the
                // 30-second limit covers the whole request.
                var stopwatch = new Stopwatch();
                stopwatch.Start();

                // The same correlation id is passed to every ReindexEvent call in every task.
                var correlationId = (Guid) SequentialGuid.NewSequentialGuid();

                var eventManager = new EventManager(_settings.ConnectionString, _currentUser);
                var logDatabasesManager = new LogDatabasesManager(_settings.ConnectionString, _currentUser);

                // These are the event processing work items' cache entries for search fields per
                // message type, in the active and archive databases. They are dropped before any
                // re-index starts, so the work that follows reads current mappings.
                var logDatabasesCache = new CachingService(CacheManager.Instance.GetCache(nameof(EventProcessingHelper)));

                logDatabasesCache.Remove(((ExtendedServiceSettings) _settings).CacheKey_SearchFieldsInMessageTypes_ActiveDatabase);
                logDatabasesCache.Remove(((ExtendedServiceSettings) _settings).CacheKey_SearchFieldsInMessageTypes_ArchiveDatabase);

                var returningTasks = new List<Task<KeyValuePair<int, int>>>();

                var logDatabaseIds = new List<int>();

                // Each task sets this auto-reset handle when it finishes. The handle only wakes
                // the polling loop early; the loop itself decides completion from task status.
                var ewh = new EventWaitHandle(false,
                    EventResetMode.AutoReset);

                // GroupBy yields one group per distinct LogDatabaseId, so each id is listed once
                // and counted once. For example, events in databases 3, 3 and 7 start two tasks:
                // one with two events for database 3 and one with one event for database 7.
                foreach (var group in eventsToReindex.GroupBy(e => e.LogDatabaseId))
                {
                    var logDatabaseId = group.Key;
                    logDatabaseIds.Add(logDatabaseId);
                    returningTasks.Add(ReindexEvent(logDatabasesManager, eventManager, logDatabaseId, group.ToList(), ewh, correlationId));
                }

                var count = 0;

                // Each pass waits up to five seconds for a signal and sleeps 100 ms. It then adds
                // the totals of tasks that ran to completion and removes their ids so they are not
                // added again. The loop stops when no ids remain or once more than 30 seconds have
                // passed. Tasks still running after that keep running, but their counts are not
                // included.
                do
                {
                    ewh.WaitOne(new TimeSpan(0, 0, 5));
                    Thread.Sleep(100);
                    foreach (var task in returningTasks)
                    {
                        // Faulted tasks never count and keep their id in the list. For example, if
                        // the task for database 7 finishes with 1, count becomes 1 and the ids
                        // left are [3]; if the task for 3 then finishes with 2, count becomes 3,
                        // the list empties and Data is true.
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            if (logDatabaseIds.Contains(task.Result.Key))
                            {
                                count += task.Result.Value;
                                logDatabaseIds.Remove(task.Result.Key);
                            }
                        }
                    }
                } while (stopwatch.Elapsed.TotalSeconds <= 30 && logDatabaseIds.Count > 0);

                var apiCollection = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            Data = logDatabaseIds.Count == 0
                        }
                    },
                    Pagination = new Pagination
                    {
                        Page = 1,
                        NumberOfItems = count,
                        TotalNumberOfItemsAvailable = count
                    }
                };

                return Response_Ok_WithEtag(apiCollection);
            }
            catch (Exception exception)
            {
                return Response_Exception(exception, "An error occurred while set Event(s) for re-index", "500");
            }
        }

        /// <summary>
        /// Re-indexes each given message type across the log databases selected for the interval
        /// DateTime.MinValue to DateTime.MaxValue, with one background task per message type. It
        /// uses the same polling loop and 30-second window as ReindexEvents, with results keyed by
        /// message type id. Data is true only when every id has reported in time.
        /// </summary>
        public ApiCollection Reindex(List<MessageType> messageTypes)
        {
            try
            {
                if (!IsAuthenticated()) return Response_Unauthorized();

                var stopwatch = new Stopwatch();
                stopwatch.Start();

                var correlationId = (Guid) SequentialGuid.NewSequentialGuid();

                var eventManager = new EventManager(_settings.ConnectionString, _currentUser);
                var logDatabasesManager = new LogDatabasesManager(_settings.ConnectionString, _currentUser);

                var logDatabasesCache = new CachingService(CacheManager.Instance.GetCache(nameof(EventProcessingHelper)));

                // The same two search-field cache entries as in ReindexEvents are dropped before
                // any task starts.
                logDatabasesCache.Remove(((ExtendedServiceSettings) _settings).CacheKey_SearchFieldsInMessageTypes_ActiveDatabase);
                logDatabasesCache.Remove(((ExtendedServiceSettings) _settings).CacheKey_SearchFieldsInMessageTypes_ArchiveDatabase);


                var returningTasks = new List<Task<KeyValuePair<int, int>>>();

                // The ids to wait for come straight from the request, and each completed task's
                // key is removed once. A null list throws here and ends in the 500 response.
                var messageTypeIds = messageTypes.Select(mt => mt.MessageTypeId.Value).ToList();
                var ewh = new EventWaitHandle(false,
                    EventResetMode.AutoReset);

                foreach (var messageType in messageTypes)
                {
                    returningTasks.Add(ReindexMessageType(logDatabasesManager, eventManager, messageType, ewh, correlationId));
                }

                var count = 0;

                do
                {
                    ewh.WaitOne(new TimeSpan(0, 0, 5));
                    Thread.Sleep(100);
                    foreach (var task in returningTasks)
                    {
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            if (messageTypeIds.Contains(task.Result.Key))
                            {
                                count += task.Result.Value;
                                messageTypeIds.Remove(task.Result.Key);
                            }
                        }
                    }
                } while (stopwatch.Elapsed.TotalSeconds <= 30 && messageTypeIds.Count > 0);

                var apiCollection = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            Data = messageTypeIds.Count == 0
                        }
                    },
                    Pagination = new Pagination
                    {
                        Page = 1,
                        NumberOfItems = count,
                        TotalNumberOfItemsAvailable = count
                    }
                };

                return Response_Ok_WithEtag(apiCollection);
            }
            catch (Exception exception)
            {
                return Response_Exception(exception, "An error occurred while set Message Type(s) for re-index",
                    "500");
            }
        }

        /// <summary>
        /// Runs as a task started with Task.Factory.StartNew. It loads the log databases for the
        /// full date range, sums the counts EventManager.ReindexMessageType returns for each,
        /// signals the handle and returns (message type id, total). For example, three databases
        /// returning 4, 0 and 2 give (id, 6). If a call throws, the task faults before Set, and the
        /// poller only notices at its five-second timeout.
        /// </summary>
        private Task<KeyValuePair<int, int>> ReindexMessageType(LogDatabasesManager logDatabasesContext, EventManager eventManager, MessageType messageType, EventWaitHandle ewh, Guid correlationId)
        {
            return Task.Factory.StartNew(() =>
            {
                var logDatabases = logDatabasesContext.SelectLogDatabasesInInterval(DateTime.MinValue, DateTime.MaxValue, true);

                var count = 0;

                foreach (var logDatabase in logDatabases)
                    count += eventManager.ReindexMessageType(messageType.MessageTypeId.Value, logDatabase, null, null, correlationId: correlationId);

                ewh.Set();

                return new KeyValuePair<int, int>(messageType.MessageTypeId.Value, count);
            });
        }

        /// <summary>
        /// Gets the log database from the instance cache under a per-id key with a five-minute
        /// expiry, re-indexes each event in it, signals the handle and returns (log database id,
        /// summed count). For example, id 3 with two events returning 1 each gives (3, 2).
        /// </summary>
        private Task<KeyValuePair<int, int>> ReindexEvent(LogDatabasesManager logDatabasesContext, EventManager eventManager, int logDatabaseId, List<EventItem> eventItems, EventWaitHandle ewh, Guid correlationId)
        {
            return Task.Factory.StartNew(() =>
            {
                var logDatabase = _cache.GetOrAdd($"LogDatabase_{logDatabaseId}", () => logDatabasesContext.GetById(logDatabaseId), DateTimeOffset.Now.AddMinutes(5));
                var count = 0;

                foreach (var eventItem in eventItems)
                    count += eventManager.ReindexEvent(eventItem.EventId, logDatabase, correlationId: correlationId);

                ewh.Set();

                return new KeyValuePair<int, int>(logDatabaseId, count);
            });
        }

        /// <summary>
        /// Switches the service into or out of maintenance mode using the flag on the shared
        /// settings. Asking for the mode already in effect changes nothing and still returns true.
        /// </summary>
        public ApiCollection MaintenanceMode(bool isMaintenance)
        {
            try
            {
                if (!IsAuthenticated()) return Response_Unauthorized();

                var workItemController = ((ExtendedServiceSettings) _settings).WorkItemController;

                // When entering, the flag is set before the work items are stopped, and the log
                // line records how many work items there were.
                if (isMaintenance)
                {
                    if (!((ExtendedServiceSettings) _settings).InMaintenanceMode)
                    {
                        ((ExtendedServiceSettings) _settings).InMaintenanceMode = true;
                        LogInformation($"Entering Maintenance Mode, stop all {workItemController.CountWorkItems()} threads");
                        workItemController.StopAll();
                        LogInformation("Entered Maintenance Mode, all threads are now stopped");
                    }
                }
                else
                {
                    // When leaving, the existing work items are removed and worker threads are
                    // started with the intervals read from core. The flag is cleared only after
                    // that, so if the restart throws, the service still reports maintenance mode
                    // and a 500 is returned.
                    if (((ExtendedServiceSettings) _settings).InMaintenanceMode)
                    {
                        LogInformation("Exit Maintenance Mode, start threads");

                        // Remove all threads
                        workItemController.RemoveAll();

                        // Start threads with correct intervals
                        _core.GetIntervals(out double loggingServiceInterval, out double loggingServiceRetryInterval);
                        _core.StartWorkerThreads(loggingServiceInterval, loggingServiceRetryInterval, false);

                        ((ExtendedServiceSettings) _settings).InMaintenanceMode = false;

                        LogInformation(
                            $"Exited Maintenance Mode, all {workItemController.CountWorkItems()} threads are now started");
                    }
                }

                // The response carries only a Data item set to true and no pagination; failures
                // come back through the catch as a 500 naming the requested mode.
                var apiCollection = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            Data = true
                        }
                    }
                };

                return Response_Ok_WithEtag(apiCollection);
            }
            catch (Exception exception)
            {
                return Response_Exception(exception, $"An error occurred while setting Maintenance Mode='{isMaintenance}'",
                    "500");
            }
        }
    }
}
