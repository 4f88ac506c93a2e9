/*
 * Repeatedly pulls batches of unprocessed events, and at timed intervals batches of events still
 * to be counted, from a list of log databases that a subclass supplies. Run walks that list and
 * calls ProcessEventsInDatabase for each database, then CountEventsInDatabase when the count
 * interval has passed. Each loop keeps fetching batches until one comes back smaller than
 * batchSize. A processing batch goes through three phases: a parallel set-up and context
 * decompression, a single-threaded step for message types, repository binding and search fields,
 * then parallel message processing. The search-field, message-type and log-point dictionaries are
 * passed to every per-event EventProcessingHelper and are cleared when each batch ends.
 */
using log4net;
using log4net.Config;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Utils.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using VALRITO.Libraries.Packager;
using VALRITO.Libraries.Common.Cache;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Service.WorkItems.Base;
using LazyCache;
using System.IO.Compression;
using VALRITO.Libraries.Core.Helpers;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Model.Config;
using Gallerel.Service.LoggingService.Models;
using Gallerel.Service.LoggingService.Helpers;
using Gallerel.Service.LoggingService.BizTalk.Helpers;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Log;

namespace Gallerel.Service.LoggingService.WorkItems
{
    /// <summary>
    /// Subclasses choose which databases are scanned and what type label they carry; everything
    /// else is shared batch logic.
    /// </summary>
    internal abstract class EventProcessingDatabaseWorkItem : VALRITO.Libraries.CoreServices.CoreServiceWorkItem
    {
        /// <summary>
        /// Filled by GetSystemParameters in the constructor. It sets the batch size, and a batch
        /// that returns exactly this many rows makes the loops fetch another batch.
        /// </summary>
        protected int batchSize;
        /// <summary>
        /// Minutes between count passes. The constructor always overwrites this initial value with
        /// its lastCountCheckDuration argument.
        /// </summary>
        private int LastCountCheckDuration = 5;
        /// <summary>
        /// Upper bound on parallel workers for both processing and counting. ProcessEvents lowers
        /// it to 1 for a batch with very large bodies.
        /// </summary>
        private int MaxNumberOfThreads = 25;
        protected ConcurrentBag<Gallerel.Service.LoggingService.Models.ProcessingPlugin> _processingPlugins;
        protected IServiceSettings _settings;
        /// <summary>
        /// Starts at MinValue, so the first Run whose serial key is valid always counts.
        /// </summary>
        protected DateTime _lastCountEventCheck;
        protected readonly ILog _log;


        private readonly LogDatabases _logDatabasesContext;
        private readonly MessageData _messageDataContext;
        private readonly LogPoints _logPointsContext;
        private readonly LogPointMetricHelper _logPointMetricHelper;
        private readonly MessageManager _messageManager;
        private readonly SearchFields _sfManager;

        private readonly RepositoryBindingHelper _repositoryBindingHelper;
        private readonly EventManager _eventManager;

        /// <summary>
        /// Static, so every instance and subclass shares it. Each cache entry acts as a five-minute
        /// timer: while an entry for a key is live, GetOrAdd does not run its factory, so the
        /// clearing it triggers happens at most once per live period for that key.
        /// </summary>
        private static IAppCache _cache = new CachingService(
            CacheManager.Instance.GetCache(nameof(EventProcessingHelper)));

        /// <summary>
        /// Search fields per message type id, loaded lazily and shared by all helpers in a batch.
        /// </summary>
        private ConcurrentDictionary<int, IList<VALRITO.Libraries.Model.Config.SearchField>> _searchFieldsForMessageTypeId;
        /// <summary>
        /// Log points collected during one batch. The dictionary is created anew per batch and
        /// merged into the database in the batch's finally block.
        /// </summary>
        private ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> _logPoints;
        /// <summary>
        /// Message type lookup by string, shared with every helper. It is cleared after each batch.
        /// </summary>
        private ConcurrentDictionary<string, int> _messageTypes;
        private readonly MessageProcessingBizTalkHelper _bizTalkHelper;

        /// <summary>
        /// Settings are passed by reference through to the base class and the helpers. WorkItemName
        /// is assigned before the logger is created because the logger is named after it.
        /// </summary>
        internal EventProcessingDatabaseWorkItem(double interval,
                                                 string currentUser,
                                                 ref IServiceSettings settings,
                                                 ref ConcurrentBag<Models.ProcessingPlugin> processingPlugins, string workItemName, int lastCountCheckDuration) : 
                                                 base(interval, currentUser, ref settings)
        {
            _settings = settings;
            _bizTalkHelper = new MessageProcessingBizTalkHelper(ref settings, currentUser);
            _processingPlugins = processingPlugins;
            _lastCountEventCheck = DateTime.MinValue;
            LastCountCheckDuration = lastCountCheckDuration;

            base.WorkItemName = workItemName;

            _log = LogManager.GetLogger(base.WorkItemName);

            // batchSize comes from system parameters at construction and is not read again
            // afterwards.
            EventProcessingHelper.GetSystemParameters(systemParameterManager, out batchSize);

            _logDatabasesContext = new LogDatabases(_settings.ConnectionString, currentUser);
            _messageDataContext = new MessageData(_settings.ConnectionString, currentUser);
            _logPointsContext = new LogPoints(_settings.ConnectionString, currentUser);
            _logPointMetricHelper = new LogPointMetricHelper(_settings.ConnectionString, currentUser);
            _messageManager = new MessageManager(_settings.ConnectionString, this.CurrentUser);
            _sfManager = new VALRITO.Libraries.DAL.Config.SearchFields(_settings.ConnectionString, base.CurrentUser);
            _repositoryBindingHelper = new RepositoryBindingHelper(ref _settings, base.CurrentUser);
            _eventManager = new EventManager(_settings.ConnectionString, base.CurrentUser);

        }

        /// <summary>
        /// Guard that makes a Run call return at once while an earlier call has not reached its
        /// finally block.
        /// </summary>
        bool isRunning = false;

        /// <summary>
        /// The databases Run will drain, in the order returned.
        /// </summary>
        protected abstract List<VALRITO.Libraries.Model.Config.LogDatabase> GetLogDatabases();

        /// <summary>
        /// Used for log text and to choose the cache key: "Archive" selects the archive key, and
        /// any other value selects the active one.
        /// </summary>
        protected abstract string LogDatabaseType();

        protected override void Run()
        {
            if (isRunning)
                return;

            isRunning = true;

            try
            {

                // With an invalid serial key a run does nothing and the guard is released in
                // finally.
                if (this.IsSerialKeyValid)
                {

                    // One audit helper and correlation id cover every database and batch in this
                    // run.
                    LogAuditHelper LAH = new LogAuditHelper("Logging Service", String.Format("Count Events ({0})", LogDatabaseType()));
                    LAH.CorrelationId = SequentialGuid.NewSequentialGuid();

                    // If _settings is not an ExtendedServiceSettings, this cast throws and the run
                    // ends in the catch below.
                    string cacheKey = LogDatabaseType() == "Archive" ? ((ExtendedServiceSettings) _settings).CacheKey_SearchFieldsInMessageTypes_ArchiveDatabase : ((ExtendedServiceSettings) _settings).CacheKey_SearchFieldsInMessageTypes_ActiveDatabase;

                    List<VALRITO.Libraries.Model.Config.LogDatabase> logDatabasesWithUnProcessedData = GetLogDatabases();

                    _log.Info(string.Format("Perform processing and count of events in {0} {1} database(s)", logDatabasesWithUnProcessedData.Count, LogDatabaseType()));

                    // Once one database triggers a count, doCount stays true. The || then skips
                    // HasCountDatePassed, so every later database in the same run is also counted,
                    // and the timestamp is set only once. For example, with three databases and
                    // the interval elapsed at the first, all three get counted.
                    bool doCount = false;

                    foreach (VALRITO.Libraries.Model.Config.LogDatabase logDatabase in logDatabasesWithUnProcessedData)
                    {
                        _log.Info("Run processing of events in database: " + logDatabase.Database + "@" + logDatabase.Server);

                        // Processing happens before counting for each database, so events handled
                        // in this pass can already be seen by the count that follows.
                        ProcessEventsInDatabase(logDatabase, this, _log, _processingPlugins, cacheKey, LAH);

                        if (doCount || HasCountDatePassed(out doCount))
                        {
                            CountEventsInDatabase(logDatabase, this, _log, LAH);
                        }
                    }
                }

            } 
            catch (Exception ex)
            {
                // Any exception ends the whole run, so later databases in the list wait for the
                // next run.
                base.LogError("There is a problem in the Run", ex);
            }
            finally
            {
                isRunning = false;
            }
        }

        /// <summary>
        /// Returns true and restamps when the last check is older than LastCountCheckDuration
        /// minutes. With 5 minutes and a last check at 10:00: at 10:06 the threshold is 10:01, so
        /// the method returns true and the stamp becomes 10:06; at 10:04 the threshold is 09:59, so
        /// it returns false.
        /// </summary>
        private bool HasCountDatePassed(out bool doCount)
        {
            doCount = false;

            if (_lastCountEventCheck < DateTime.Now.AddMinutes(-LastCountCheckDuration))
            {
                doCount = true;
                _lastCountEventCheck = DateTime.Now;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Loops batch by batch until a batch is short. When the database is unavailable it returns
        /// at once, but Run can still go on to the count step, which checks availability again.
        /// </summary>
        private void ProcessEventsInDatabase(VALRITO.Libraries.Model.Config.LogDatabase logDatabase,
                                             WorkItem workItem,
                                             ILog log,
                                             ConcurrentBag<Models.ProcessingPlugin> processingPlugins,
                                             string cacheKey,
                                             LogAuditHelper logAuditHelper)
        {                        
                // A starting value of 0 is harmless because the do loop runs at least one batch
                // before testing it.
                int moreToProcess = 0;

                do
                {
                    // Checked before every batch, so a stop request waits at most for the batch
                    // that is running.
                    if (workItem.State == WorkItemState.StopPending || workItem.State == WorkItemState.Stopping) break; // Yield execution; 

                    if (this._logDatabasesContext.CheckAvailability(logDatabase))
                    {
                        moreToProcess = this.ProcessEvents(cacheKey, batchSize, processingPlugins, logDatabase, logAuditHelper);

                        // Two full collections after each batch, before the next one is selected.
                        GC.Collect(); // Collects all the Spaghetti! 
                        GC.Collect(); // Collects all the Spaghetti! 

                        log.Info("Completed run processing of events - " + (moreToProcess > 0 ? "Found events to process" : "No more events to process"));


                    }
                    else
                    {
                        log.Error("Log database is not available and events cannot be processed " + logDatabase.DatabaseOnServerToString());
                        return;

                    }
                } while (moreToProcess == batchSize);

            
    }

        /// <summary>
        /// Processes a batch of events from the log database.
        /// Function:
        ///  * Decompress the context properties of every event
        ///  * Create message types that do not exist yet
        ///  * Do repository binding if allowed
        ///  * Get all searchfields for every messageTypeId in the current set
        ///  * Process every message and save the log point metrics
        /// </summary>
        /// <returns>Returns # number of events that was selected for processing in one chunk</returns>
        private int ProcessEvents(string cacheKey, int batchSize, ConcurrentBag<Models.ProcessingPlugin> processingPlugins, VALRITO.Libraries.Model.Config.LogDatabase logDatabase, LogAuditHelper logAuditHelper)
        {

            // Fresh per batch so log points from a previous batch are never merged twice.
            this._logPoints = new ConcurrentDictionary<KeyValuePair<int, int>, LogPoint>();

            // When no live entry exists for cacheKey, the factory clears the shared dictionaries
            // and its true result is cached for five minutes. This runs before the lazy creation
            // below, which is why the clear method uses null-conditional calls.
            _cache.GetOrAdd(cacheKey, () => this.ClearMessageTypesAndSearchFieldsForMessageTypes(), DateTimeOffset.Now.AddMinutes(5));

            if (this._searchFieldsForMessageTypeId == null) this._searchFieldsForMessageTypeId = new ConcurrentDictionary<int, IList<SearchField>>();

            if (this._messageTypes == null) this._messageTypes = new ConcurrentDictionary<string, int>();

            _log.Info("Started to select messages to process from database [" + logDatabase.Server + "].[" + logDatabase.Database + "]");

            var totalProcessingTime = new Stopwatch();
            totalProcessingTime.Start();

            Dictionary<Guid, EventToProcess> messagesToProcess = this._messageDataContext.SelectMessagesToProcess(batchSize, logDatabase);

            if (messagesToProcess.Count > 0)
            {

                _log.Info(string.Format("Started processing {0} messages from database [{1}].[{2}], ", messagesToProcess.Count, logDatabase.Server, logDatabase.Database) +
                           string.Format("took {0} milliseconds to get messages", totalProcessingTime.ElapsedMilliseconds));

                totalProcessingTime.Restart();

                MessageProcessingStatistic stats = new MessageProcessingStatistic();

                DateTimeOffset firstEvent = DateTimeOffset.MaxValue;
                DateTimeOffset lastEvent = DateTimeOffset.MinValue;
                int numberOfThreads = this.MaxNumberOfThreads;

                // Only events with a known TotalSize contribute. Events without one add nothing to
                // the total.
                var combinedMessageBodySize = messagesToProcess.Where(e => e.Value.TotalSize.HasValue).Sum(e => e.Value.TotalSize);

                // The limit is 1024*1024*1024/2 = 536,870,912 bytes. For example, 600 events of
                // 1,048,576 bytes each total 629,145,600 bytes, which is over the limit, so the
                // whole batch runs on one thread.
                if (combinedMessageBodySize.HasValue && combinedMessageBodySize.Value > 1024 * 1024 * 1024 / 2)
                {
                    numberOfThreads = 1; // Large batch; process it on a single thread
                }

                try
                {

                    // The containers hold the per-event state carried through the phases. The
                    // exception map records FailedToProcess, which drops the event from later
                    // phases, or PartialProcessed, which still processes the event with that
                    // state.
                    var messagesToProcessWithExtras = new System.Collections.Concurrent.ConcurrentDictionary<Guid, EventToProcessContainer>();
                    var messagesWithException = new System.Collections.Concurrent.ConcurrentDictionary<Guid, ProcessingState>();

                    // Phase one runs in parallel: it builds the per-event helper and decompresses
                    // the context.
                    Parallel.ForEach(messagesToProcess, new ParallelOptions() { MaxDegreeOfParallelism = numberOfThreads }, item =>
                    {

                        var eventToProcess = item.Value;

                        EventToProcessContainer etpContainer = null;

                        try
                        {

                            // Each event gets its own helper, but all helpers share the same three
                            // dictionaries. The state starts as Processed and can be downgraded
                            // later.
                            etpContainer = new EventToProcessContainer()
                            {
                                EventToProcess = eventToProcess,

                                EPH = new EventProcessingHelper(ref _settings, this.CurrentUser, false, batchSize,
                                        this._searchFieldsForMessageTypeId, _logPoints, _messageTypes, _bizTalkHelper), // Process Event Helper
                                DefaultContextPropertyValues = new DefaultContextPropertyValues
                                {
                                    ProcessingState = VALRITO.Libraries.Model.Log.ProcessingState.Processed
                                },

                            };

                            messagesToProcessWithExtras[item.Key] = etpContainer;

                        }
                        catch (Exception ex)
                        {
                            // When set-up fails, the event never enters the container map; it is
                            // marked FailedToProcess and written back as failed below.
                            _log.Error($"Failed to initialize classes for message processing for event ID '{eventToProcess.EventId}'", ex);
                            messagesWithException.TryAdd(item.Key, ProcessingState.FailedToProcess);
                            return;

                        }

                        // When the event has no context, ContextProperties stays null and
                        // repository binding is skipped later.
                        if (eventToProcess.ContextToProcess != null)
                        {
                            try
                            {
                                // The stored context is decompressed and then passed through
                                // ProtectContextValues before later phases read it.
                                etpContainer.ContextProperties = (Dictionary<string, object>)_messageManager.ProtectContextValues(
                                    (Dictionary<string, object>)new DTASpyDecompressor().DecompressContext(
                                        eventToProcess.ContextToProcess.Context,
                                        eventToProcess.ContextToProcess.IsCompressed));
                            }
                            catch (Exception ex)
                            {
                                // Both the container's and the event's context are cleared, so
                                // later phases see no context, and the event continues as
                                // PartialProcessed.
                                _log.Warn($"Failed to decompress context properties for event ID '{eventToProcess.EventId}'", ex);
                                etpContainer.ContextProperties = null;
                                eventToProcess.ContextToProcess = null;

                                messagesWithException.TryAdd(item.Key, ProcessingState.PartialProcessed);
                            }
                        }

                    });



                    // Runs sync
                    foreach (var item in messagesToProcessWithExtras)
                    {

                        // Phase two runs on the calling thread, one event at a time, for message
                        // type creation, repository binding and search-field loading.
                        ProcessingState ps;

                        // Don't process if we know that there is a failure.
                        if (messagesWithException.TryGetValue(item.Key, out ps) && ps == ProcessingState.FailedToProcess)
                            continue;

                        var etpContainer = item.Value;
                        var eventToProcess = etpContainer.EventToProcess;

                        try
                        {
                            var defaultContextPropertyValues = etpContainer.DefaultContextPropertyValues;
                            // The values are read, changed and stored back, which keeps the change
                            // even if DefaultContextPropertyValues is a value type.
                            defaultContextPropertyValues.MessageTypeId = etpContainer.EPH.CreateMessageTypeIfNotExists(logAuditHelper, etpContainer.ContextProperties, ref eventToProcess);
                            etpContainer.DefaultContextPropertyValues = defaultContextPropertyValues;
                        }
                        catch (Exception ex)
                        {
                            _log.Warn($"Failed to create message type if it did not exist for event ID '{eventToProcess.EventId}'", ex);
                            // When this fails, MessageTypeId keeps its default value, and the
                            // binding and search-field steps below still run with it.
                            messagesWithException.TryAdd(item.Key, ProcessingState.PartialProcessed);
                        }

                        try
                        {
                            // Do repository binding if set
                            if (etpContainer.ContextProperties != null && this._repositoryBindingHelper != null && this._repositoryBindingHelper.AllowRepositoryBinding)
                            {
                                // Runs only when a context exists and binding is allowed. The
                                // message type id from the step above is passed in.
                                _repositoryBindingHelper.RepositoryBinding(logAuditHelper, etpContainer.ContextProperties, ref eventToProcess,
                                                                           etpContainer.DefaultContextPropertyValues.MessageTypeId);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Warn($"Failed to process repository binding for event ID '{eventToProcess.EventId}'", ex);
                            messagesWithException.TryAdd(item.Key, ProcessingState.PartialProcessed);
                        }

                        try
                        {
                            // Loads search fields only once per message type per batch. For
                            // example, 500 events spread over 3 message types cause 3
                            // SelectForMessageType calls.
                            if (!this._searchFieldsForMessageTypeId.ContainsKey(etpContainer.DefaultContextPropertyValues.MessageTypeId))
                            {
                                // Get search fields to index
                                // !IMPORTANT. We CANNOT set excludeDefaultSearchFields to true, to be able to handle all other defined search fields.
                                IList<VALRITO.Libraries.Model.Config.SearchField> searchFields =
                                    this._sfManager.SelectForMessageType(etpContainer.DefaultContextPropertyValues.MessageTypeId, false);

                                this._searchFieldsForMessageTypeId.TryAdd(etpContainer.DefaultContextPropertyValues.MessageTypeId, searchFields);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Warn($"Failed to get search fields for event ID '{eventToProcess.EventId}'", ex);
                            messagesWithException.TryAdd(item.Key, ProcessingState.PartialProcessed);
                        }
                    }

                    // Only FailedToProcess entries are written back here. The lookup uses the
                    // original batch because events that failed set-up have no container, while
                    // PartialProcessed entries are handled in phase three.
                    foreach (var etp in messagesWithException)
                    {

                        EventToProcess etw = null;

                        if (etp.Value == ProcessingState.FailedToProcess && messagesToProcess.TryGetValue(etp.Key, out etw))
                        {
                            _eventManager.UpdateProcessedEvent(etw, new DefaultContextPropertyValues() { ProcessingState = ProcessingState.FailedToProcess });

                            // Counted into the same statistic that phase three adds ProcessMessage
                            // failures to.
                            System.Threading.Interlocked.Add(ref stats.NumberOfItemsFailed, 1);
                        }
                    }

                    // Phase three processes messages in parallel with the same thread limit as
                    // phase one.
                    Parallel.ForEach(messagesToProcessWithExtras, new ParallelOptions() { MaxDegreeOfParallelism = numberOfThreads }, item =>
                    {
                        // The default value marks "no recorded state". Any other recorded state,
                        // such as PartialProcessed, replaces the Processed default before the
                        // message is processed.
                        ProcessingState ps = default(ProcessingState);

                        // Don't process if we know that there is a failure.
                        if (messagesWithException.TryGetValue(item.Key, out ps) && ps == ProcessingState.FailedToProcess)
                            return;

                        var etpContainer = item.Value;

                        var eventToProcess = etpContainer.EventToProcess;

                        // The earliest and latest LogDateTime feed the statistics line and its
                        // time-difference value.
                        if (eventToProcess.LogDateTime > lastEvent) lastEvent = eventToProcess.LogDateTime;
                        if (eventToProcess.LogDateTime < firstEvent) firstEvent = eventToProcess.LogDateTime;

                        if (ps != default(ProcessingState))
                        {
                            // Override current status
                            var defaultContextPropertyValues = etpContainer.DefaultContextPropertyValues;
                            defaultContextPropertyValues.ProcessingState = ps;
                            etpContainer.DefaultContextPropertyValues = defaultContextPropertyValues;
                        }

                        MessageProcessingStatistic mps;

                        // Counted before processing, so NumberOfItems includes events whose
                        // processing reports failures.
                        System.Threading.Interlocked.Increment(ref stats.NumberOfItems);
                        mps = etpContainer.EPH.ProcessMessage(eventToProcess, processingPlugins, etpContainer.ContextProperties, etpContainer.DefaultContextPropertyValues);

                        // Per-event results from ProcessMessage are added atomically because
                        // several workers update the totals at once.
                        System.Threading.Interlocked.Add(ref stats.TotalSize, mps.TotalSize);
                        System.Threading.Interlocked.Add(ref stats.NumberOfItemsFailed, mps.NumberOfItemsFailed);
                        System.Threading.Interlocked.Add(ref stats.TotalNumberOfSearchFieldValues, mps.TotalNumberOfSearchFieldValues);

                        mps = null;
                    });
                }
                finally
                {
                    try
                    {
                        // Runs in finally, so log points gathered before an exception are still
                        // merged. Merge returns the stored list, which Complete receives together
                        // with the in-memory dictionary.
                        List<VALRITO.Libraries.Model.Config.LogPoint> logPointList = this._logPointsContext.Merge(this._logPoints.Select(kv => kv.Value).ToList());
                        this._logPointMetricHelper.Complete(logPointList, _logPoints);
                        logPointList.Clear();
                    }
                    catch (Exception ex)
                    {
                        // A failed metric save is only logged; the batch still reports its count
                        // and the loop goes on.
                        _log.Error("Failed to save metrics to database: '" + logDatabase.DatabaseOnServerToString() + "'", ex);
                    }

                    // Clearing after every batch means the next batch reloads message types and
                    // search fields.
                    this.ClearMessageTypesAndSearchFieldsForMessageTypes();
                }

                totalProcessingTime.Stop();

                _log.Info(string.Format(
                     "Statistics: Processing time: {0} milliseconds using [{1}].[{2}], #Number of messages: {3}, #Failed to process: {4}, #Search Field Values Inserted: {5}, Total Size in bytes: {6}, First Event time: {7}, Last Event time: {8}, Time difference: {9}",
                       totalProcessingTime.ElapsedMilliseconds,
                       logDatabase.Server,
                       logDatabase.Database,
                       stats.NumberOfItems, stats.NumberOfItemsFailed, stats.TotalNumberOfSearchFieldValues, stats.TotalSize, firstEvent, lastEvent,
                       TimeSpans.ToReadableString(TimeSpans.Floor(lastEvent.Subtract(firstEvent), 1), 1, TimeSpans.DisplayFormat.Complete)));


                // Returns the number selected, not the number processed. With batchSize 1000, a
                // result of 1000 fetches another batch, and 999 ends the loop.
                return messagesToProcess.Count;

            }
            else
            {
                // An empty batch also clears the shared dictionaries.
                this.ClearMessageTypesAndSearchFieldsForMessageTypes();

                _log.Info("Found no messages to process in the database: '" + logDatabase.DatabaseOnServerToString() + "'");
                return 0;
            }
        }

        /// <summary>
        /// Carries one event's state through the three processing phases.
        /// </summary>
        private class EventToProcessContainer
        {
            public EventToProcess EventToProcess { get; set; }
            public DefaultContextPropertyValues DefaultContextPropertyValues { get; set; }
            public IDictionary<string, object> ContextProperties { get; set; }
            /// <summary>
            /// The per-event helper, built around the shared dictionaries.
            /// </summary>
            public Gallerel.Service.LoggingService.Helpers.EventProcessingHelper EPH { get; set; }
        }

        /// <summary>
        /// Same batch loop as processing, but an unavailable database breaks out instead of
        /// returning, and the collections run once after the loop rather than per batch.
        /// </summary>
        internal void CountEventsInDatabase(VALRITO.Libraries.Model.Config.LogDatabase logDatabase,
                                            WorkItem workItem,
                                            ILog log,
                                            LogAuditHelper logAuditHelper)
        {
            int moreToProcess = 0;

            do
            {
                if (workItem.State == WorkItemState.StopPending || workItem.State == WorkItemState.Stopping) break; // Yield execution; 

                if (this._logDatabasesContext.CheckAvailability(logDatabase))
                {
                    // The loop repeats while a full batch of events to count came back.
                    moreToProcess = this.ProcessCountEvents(batchSize, logDatabase, logAuditHelper);

                    log.Info("Completed run processing of events to be counted - " + (moreToProcess > 0 ? " Found events to count" : "No more events to count"));
                }
                else
                {
                    log.Error("Log database is not available and events cannot be counted " + logDatabase.DatabaseOnServerToString());
                    break;
                }
            } while (moreToProcess == batchSize);


            GC.Collect(); // Collects all the Spaghetti! 
            GC.Collect(); // Collects all the Spaghetti! 
        }


        /// <summary>
        /// Count a batch of events in the log database.
        /// Function:
        ///  * Get the events to be counted
        ///  * Count every event
        ///  * Save the log point metrics
        /// </summary>
        /// <returns>Returns # number of events that was selected for counting in one chunk</returns>
        internal int ProcessCountEvents(int batchSize, VALRITO.Libraries.Model.Config.LogDatabase logDatabase, LogAuditHelper logAuditHelper)
        {

            // Counting has no five-minute cache check and no size-based thread limit, but it uses
            // the same per-batch log-point dictionary and the same clearing.
            this._logPoints = new ConcurrentDictionary<KeyValuePair<int, int>, LogPoint>();

            if (this._searchFieldsForMessageTypeId == null) this._searchFieldsForMessageTypeId = new ConcurrentDictionary<int, IList<SearchField>>();

            if (this._messageTypes == null) this._messageTypes = new ConcurrentDictionary<string, int>();


            _log.Info("Started to select events to be counted from database [" + logDatabase.Server + "].[" + logDatabase.Database + "]");

            var totalProcessingTime = new Stopwatch();
            totalProcessingTime.Start();
            Dictionary<Guid, EventToProcess> eventsToBeCounted = _messageDataContext.SelectEventsToBeCounted(batchSize, logDatabase);

            if (eventsToBeCounted.Count > 0)
            {
                _log.Info(string.Format("Started counting {0} events from database [{1}].[{2}], took {3} milliseconds to get events", eventsToBeCounted.Count, logDatabase.Server, logDatabase.Database, totalProcessingTime.ElapsedMilliseconds));
                totalProcessingTime.Restart();

                MessageProcessingStatistic stats = new MessageProcessingStatistic();

                DateTimeOffset firstEvent = DateTimeOffset.MaxValue;
                DateTimeOffset lastEvent = DateTimeOffset.MinValue;

                try
                {
                    // Each event gets its own helper sharing the dictionaries, including the fresh
                    // log-point dictionary, and CountEvent runs on up to MaxNumberOfThreads
                    // workers.
                    Parallel.ForEach(eventsToBeCounted, new ParallelOptions() { MaxDegreeOfParallelism = this.MaxNumberOfThreads }, eventToBeCounted =>
                    {

                        if (eventToBeCounted.Value.LogDateTime > lastEvent) lastEvent = eventToBeCounted.Value.LogDateTime;
                        if (eventToBeCounted.Value.LogDateTime < firstEvent) firstEvent = eventToBeCounted.Value.LogDateTime;

                        var  eventProcessingHelper = new EventProcessingHelper(ref _settings, this.CurrentUser, false, batchSize, 
                                                                                            this._searchFieldsForMessageTypeId, _logPoints, _messageTypes, _bizTalkHelper); // Process Event Helper

                        System.Threading.Interlocked.Increment(ref stats.NumberOfItems);

                        eventProcessingHelper.CountEvent(eventToBeCounted.Value, logAuditHelper);
                    });
                }
                finally
                {
                    try
                    {
                        // Runs in finally like the processing merge, so partial results are saved
                        // even if counting throws.
                        List<VALRITO.Libraries.Model.Config.LogPoint> logPointList = this._logPointsContext.Merge(this._logPoints.Select(kv => kv.Value).ToList());
                        this._logPointMetricHelper.Complete(logPointList, _logPoints);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to save metrics to database", ex);
                    }

                    this.ClearMessageTypesAndSearchFieldsForMessageTypes();
                }

                totalProcessingTime.Stop();
                _log.Info(string.Format("Counting the events took {0} milliseconds [{1}].[{2}]. Number of messages {3}, Event time: {4} between {5}", totalProcessingTime.ElapsedMilliseconds, logDatabase.Server, logDatabase.Database, stats.NumberOfItems, firstEvent, lastEvent));

                // Returns the number selected; the caller compares it with batchSize to decide
                // whether to fetch another batch.
                return eventsToBeCounted.Count;
            }

            // Reached only when no events were selected, which leaves the shared dictionaries
            // empty.
            this.ClearMessageTypesAndSearchFieldsForMessageTypes();

            return 0;
        }


        /// <summary>
        /// Returns true only so it can serve as the cached value in ProcessEvents. The
        /// null-conditional calls cover a first call made before the dictionaries exist.
        /// </summary>
        private bool ClearMessageTypesAndSearchFieldsForMessageTypes()
        {
            this._searchFieldsForMessageTypeId?.Clear();
            this._messageTypes?.Clear();
            this._logPoints?.Clear();

            return true;
        }

    }
}
