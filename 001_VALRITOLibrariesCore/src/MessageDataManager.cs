/*
 * Coordinates message data in log databases by passing tracked-data copy runs and body inserts and
 * updates to the MessageData DAL. It also runs retention clean-ups for message data and log
 * audits. Before deleting, the clean-ups check the target database through a new
 * LogDatabasesManager and skip unavailable or read-only databases. They catch every exception,
 * write it to log4net and save a failed audit entry through AuditManager instead of rethrowing.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.BizTalkLogAgent;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using VALRITO.Libraries.Utils.Helpers;
using log4net;
using Microsoft.Data.SqlClient;
using Polly;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
  public class MessageDataManager : BaseManager
  {
    internal static readonly ILog log = LogManager.GetLogger(nameof(MessageDataManager));
    /// <summary>
    /// Used only to record failed clean-ups.
    /// </summary>
    private readonly AuditManager _auditManager;
    private readonly MessageData _messageDataDal;

    public MessageDataManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
      _messageDataDal = new MessageData(connectionString, domainUser);
      _auditManager = new AuditManager(connectionString, domainUser);
    }

    public DTACopyTrackedData CopyTrackedData(int maxNumberOfCopiedDataRows, int logAgentValueId, DTACopyTrackedData lastTrackedData, bool continueOnMissingParts, Guid correlationId)
    {
      return _messageDataDal.CopyTrackedData(maxNumberOfCopiedDataRows, logAgentValueId, lastTrackedData, continueOnMissingParts, GetGuid(correlationId));
    }

    public DTACopyTrackedData RetryCopyTrackedData(int maxNumberOfCopiedDataRows, int logAgentValueId, DTACopyTrackedData lastTrackedData, bool continueOnMissingParts, Guid correlationId)
    {
      return _messageDataDal.RetryCopyTrackedData(maxNumberOfCopiedDataRows, logAgentValueId, lastTrackedData, continueOnMissingParts, correlationId);
    }

    public DateTimeOffset GetLastFromBizTalk(int logAgentValueId)
    {
      return _messageDataDal.SelectLastFromBizTalk(logAgentValueId);
    }

    public void DeleteMessageDataForMissingEvents(LogDatabase logDatabase, List<LogAgent> logAgents, int days, LogAuditHelper logAuditHelper)
    {
      try
      {
        var now = DateTime.UtcNow;

        // Example with days = 30: a database that started 40 days ago passes this check. If it
        // ended 35 days ago it also passes the next check, whose cut-off is 37 days ago (30 + 7).
        // If it ended 40 days ago, it is skipped.
        if (logDatabase.StartDate.AddDays(days) < now)
        {
          // DateTime.MinValue marks a database with no end date, which is treated as still open.
          if (logDatabase.EndDate == DateTime.MinValue || logDatabase.EndDate > now.Subtract(TimeSpan.FromDays(days) + TimeSpan.FromDays(7)))
          {
            var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            if (logDatabasesManager.IsAvailable(logDatabase) && !logDatabase.IsReadOnly)
            {
              // The cast throws InvalidOperationException when the helper has no CorrelationId;
              // the catch below turns that into an error log and a failed audit.
              _messageDataDal.DeleteMessageDataRowsForMissingEvents(days, logAgents, logDatabase.Server, logDatabase.Database, (Guid)logAuditHelper.CorrelationId);
            }
          }
        }
      }
      catch (Exception e)
      {
        var message = $"Problem to Delete message data for missing events older than {days} days in log {logDatabase.DatabaseOnServerToString()}";
        log.Error(message, e);
        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Error));
      }
    }

    /// <summary>
    /// Returns the number of audit rows deleted, which is 0 when the database is skipped or the
    /// delete fails.
    /// </summary>
    public int DeleteLogAudits(LogDatabase logDatabase, int days, LogAuditHelper logAuditHelper, Guid correlationId)
    {
      var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
      var logAuditDal = new LogAudits(_connectionString, _currentUser);
      var rowsAffected = 0;
      try
      {
        if (logDatabasesManager.IsAvailable(logDatabase) && !logDatabase.IsReadOnly)
        {
          rowsAffected = logAuditDal.DeleteByDays(days, logDatabase.Server, logDatabase.Database, GetGuid(correlationId));
        }
      }
      catch (Exception e)
      {
        var message = $"There is a problem to Delete log audits older than {days} days in the database {logDatabase.Database} on server {logDatabase.Server}";
        log.Error(message, e);
        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.Error));
      }

      return rowsAffected;
    }

    [Obsolete("Use Insert instead")]
    public void SaveTrackedData(Guid messageGuid, DateTimeOffset logDateTime, byte[] messageBody, long logAgentSourceId)
    {
      // Writes the body as part 0 with no size, matching Insert with those values.
      _messageDataDal.Insert(messageGuid, 0, logDateTime, messageBody, null, logAgentSourceId);
    }

    public void Insert(Guid messageGuid, int bodyId, DateTimeOffset logDateTime, byte[] messageBody, long? size, long logAgentSourceId)
    {
      _messageDataDal.Insert(messageGuid, bodyId, logDateTime, messageBody, size, logAgentSourceId);
    }

    public void Update(LogDatabase logDatabase, Guid messageGuid, int bodyId, long size)
    {
      // The DAL update runs inside the inherited Polly policy rather than being called directly.
      policy.Execute(() =>
      {
        _messageDataDal.Update(logDatabase, messageGuid, bodyId, size);
      });
    }
  }
}
