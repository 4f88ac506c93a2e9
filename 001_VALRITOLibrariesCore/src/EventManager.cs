using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.BizTalkLogAgent;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Api.v1_0;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Model.Log.MessageProcessing;
using VALRITO.Libraries.Utils.Helpers;
using log4net;
using EventConstants = VALRITO.Libraries.DAL.Log.Events;
using VALRITO.Libraries.Core.Interfaces;

namespace VALRITO.Libraries.Core
{
  /// <summary>
  /// This class runs the maintenance of logged events, such as copying, cleanup, reindexing and
  /// counting. The cleanup methods log errors and audit them instead of throwing.
  /// </summary>
  public class EventManager: BaseManager
  {
    readonly Events _eventsContext;
    readonly AuditManager _auditManager;

    public EventManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
      this._eventsContext = new Events(connectionString, domainUser);
      this._auditManager = new AuditManager(connectionString, domainUser);
    }

    public DTACopyTrackedEvents CopyTrackedEvents(int maxNumberOfCopiedEventRows, string dateDiffUnit, int bizTalkLogAgentValueId, DTACopyTrackedEvents lastRun, Guid correlationId)
    {
      // lastRun is passed through to the context, and the returned DTACopyTrackedEvents can be fed
      // back in as lastRun for the next call.
      return _eventsContext.CopyTrackedEvents(maxNumberOfCopiedEventRows, dateDiffUnit, bizTalkLogAgentValueId, lastRun, GetGuid(correlationId));
    }

    /// <summary>
    /// Delete old older events and data before the Date Diff Value in input
    /// </summary>
    /// <param name="logDatabase">The log database</param>
    /// <param name="logAuditHelper">The log audit helper</param>
    public void DeleteOldEventsAndData(LogDatabase logDatabase, LogAuditHelper logAuditHelper)
    {
      // A new LogDatabasesManager is built on every call, using the same connection and user as
      // this manager.
      LogDatabasesManager logDatabaseContext = new LogDatabasesManager(_connectionString, _currentUser);
      try
      {
        // Cleanup runs only when the database is available and not read-only. In any other case
        // the method returns without doing anything or writing an audit entry.
        if (logDatabaseContext.IsAvailable(logDatabase))
        {
          if (!logDatabase.IsReadOnly)
          {
            // CorrelationId.Value throws when the helper has no correlation id. That exception is
            // caught below and audited like any other failure.
            _eventsContext.DeleteOldEventsAndData(logDatabase.Server, logDatabase.Database, logAuditHelper.CorrelationId.Value);
          }
        }
      }
      catch (Exception ex)
      {
        string logMessage = "There is a problem deleting old events and data in the Log Database: " + logDatabase.DatabaseOnServerToString();
        // The full exception goes to log4net. The audit record gets only the message text appended
        // below.
        log.Error(logMessage, ex);
        logMessage = logMessage + $". Error: {ex.Message}";
        // The exception is swallowed after auditing, so callers cannot tell that the cleanup
        // failed. This lets a loop over several log databases carry on.
        _auditManager.Save(logAuditHelper.CreateLog(logMessage, LogAuditStatus.Error, LogAuditLevel.Error));
      }
    }

    /// <summary>
    /// Delete messages who have not been processed with their data and context
    /// </summary>
    /// <param name="logDatabase">The log database</param>
    /// <param name="logAuditHelper">The log audit helper</param>
    /// <param name="lastDateTimeForTrackedBizTalk">The last tracked date times</param>
    public void DeleteOldEventsWithNoDataAndContext(LogDatabase logDatabase, LogAuditHelper logAuditHelper, List<LastDateTimeForTracked> lastDateTimeForTrackedBizTalk)
    {
      LogDatabasesManager logDatabaseContext = new LogDatabasesManager(_connectionString, _currentUser);
      try
      {
        if (logDatabaseContext.IsAvailable(logDatabase))
        {
          if (!logDatabase.IsReadOnly)
          {
            // The list of last tracked times is passed through to the context unchanged. It limits
            // which unprocessed events count as old.
            _eventsContext.DeleteOldEventsWithNoDataAndContext(logDatabase.Server, logDatabase.Database, lastDateTimeForTrackedBizTalk, logAuditHelper.CorrelationId.Value);
          }
        }
      }
      catch (Exception ex)
      {
        string logMessage = "There is a problem deleting old events with no data or context in Log Database: '" + logDatabase.Database + "' on server '" + logDatabase.Server + "'";
        log.Error(logMessage, ex);
        logMessage =  logMessage + $". Error: {ex.Message}";
        _auditManager.Save(logAuditHelper.CreateLog(logMessage, LogAuditStatus.Error, LogAuditLevel.Error));
      }
    }

    /// <summary>
    /// This uses the same availability, read-only and audit-on-error pattern as the two delete
    /// methods above.
    /// </summary>
    public void DeleteDuplicatedDataAndContext(LogDatabase logDatabase, LogAuditHelper logAuditHelper)
    {

      LogDatabasesManager logDatabaseContext = new LogDatabasesManager(_connectionString, _currentUser);
      try
      {
        if (logDatabaseContext.IsAvailable(logDatabase))
        {
          if (!logDatabase.IsReadOnly)
          {
            _eventsContext.DeleteDuplicatedDataAndContext(logDatabase.Server, logDatabase.Database, logAuditHelper.CorrelationId.Value);
          }
        }
      }
      catch (Exception ex)
      {
        string logMessage = "There is a problem deleting duplicated data or context in database " + logDatabase.Database + " on server " + logDatabase.Server;
        log.Error(logMessage, ex);
        logMessage = logMessage + $". Error: {ex.Message}";
        _auditManager.Save(logAuditHelper.CreateLog(logMessage, LogAuditStatus.Error, LogAuditLevel.Error));
      }
    }

    /// <summary>
    /// Reindex a message type in Elastic Search
    /// </summary>
    /// <param name="messageTypeId">Message Type Id</param>
    /// <param name="logDatabase">Log Database</param>
    /// <param name="fromDate">from date</param>
    /// <param name="toDate">to date</param>
    /// <returns>Total number of reindexed messages</returns>
    public int ReindexMessageType(int messageTypeId, LogDatabase logDatabase, DateTime? fromDate, DateTime? toDate, Guid correlationId)
    {
      return _eventsContext.ReindexMessageType(messageTypeId, logDatabase, fromDate, toDate, GetGuid(correlationId));
    }

    /// <summary>
    /// Reindex a message in Elastic Search
    /// </summary>
    /// <param name="eventId">Event Id</param>
    /// <param name="logDatabase">Log Database</param>
    /// <returns>Total number of reindexed messages</returns>
    public int ReindexEvent(Guid eventId, LogDatabase logDatabase, Guid correlationId)
    {
      return _eventsContext.ReindexEvent(eventId, logDatabase, GetGuid(correlationId));
    }

    public void DeleteEvents(List<EventItem> eventItem, Guid correlationId)
    {
      _eventsContext.DeleteEvents(eventItem, GetGuid(correlationId));
    }

    public int GetNumberOfUnprocessed(int messageTypeId, LogDatabase logDatabase)
    {
      return _eventsContext.SelectNumberOfUnprocessed(messageTypeId, logDatabase);
    }
 
    public void UpdateProcessedEvent(EventToProcess eventToProcess, DefaultContextPropertyValues defaultContextPropertyValues)
    {
      _eventsContext.UpdateProcessedEvent(eventToProcess, defaultContextPropertyValues);
    }

    /// <summary>
    /// Saves the message data in the Database
    /// </summary>
    /// <param name="event">The Event</param>
    /// <param name="messageGuid">Message GUID</param>
    /// <param name="logAgentId">Log Agent Id</param>
    /// <param name="endPointId">EndPoint Id</param>
    /// <returns>Event guid</returns>
    [Obsolete("Send event with AgentSourceId = logAgentId instead", true)]
    public Guid Save(VALRITO.Libraries.Model.Log.Event @event, Guid messageGuid, int logAgentId, int endPointId)
    {
      @event.MessageGuid = messageGuid;
      @event.EndpointId = endPointId;
      if (String.IsNullOrEmpty(@event.OriginalMessageTypeName))
      {
        @event.OriginalMessageTypeName = "Unknown";
      }
      @event.AgentSourceId = logAgentId;
      // The cast to Guid throws when Insert returns null. The Save overload below returns the
      // nullable value instead.
      return (Guid)_eventsContext.Insert(@event);
      
    }

    /// <summary>
    /// Saves the message data in the Database
    /// </summary>
    /// <param name="event">The Event</param>
    /// <returns>Event guid</returns>
    public Guid? Save(VALRITO.Libraries.Model.Log.Event @event)
    {
      // An empty or null type name is replaced with "Unknown" before the insert. The caller's
      // event object is modified in place.
      if (String.IsNullOrEmpty(@event.OriginalMessageTypeName))
      {
        @event.OriginalMessageTypeName = "Unknown";
      }
      return _eventsContext.Insert(@event);
    }
    
    /// <summary>
    /// Returns total number of messages in selected database between the from and to time
    /// </summary>
    /// <param name="fromDateTime">Lower time boundary</param>
    /// <param name="toDateTime">Upper time boundary</param>
    /// <returns>Total number of matching messages</returns>
    public int CountAll(DateTime fromDateTime, DateTime toDateTime)
    {
      LogDatabasesManager logDatabaseContext = new LogDatabasesManager(_connectionString, _currentUser);
      // Only log databases that overlap the interval are counted. Passing true as the third
      // argument is part of that selection.
      List<LogDatabase> logDatabaseList = logDatabaseContext.SelectLogDatabasesInInterval(fromDateTime, toDateTime, true);
      int eventNumber = 0;
      foreach (LogDatabase logDatabase in logDatabaseList)
      {
        // Counts from each database are added into an int. For example, 3 databases holding 1000,
        // 2500 and 0 messages give 3500.
        eventNumber += _eventsContext.CountAll(fromDateTime, toDateTime, logDatabase);
      }
      return eventNumber;
    }

    /// <summary>
    /// The logger is named "MessageDataManager", not after this class. Log filters must use that
    /// name.
    /// </summary>
    internal static readonly ILog log = LogManager.GetLogger("MessageDataManager");
  }
}
