/*
 * Writes audit entries through one LogAudits context and reads them back across the configured log
 * databases. Each Save overload builds or passes the text and a correlation id, then runs the
 * insert through the inherited policy. GetUsers and GetFunctions query every available log
 * database, merge the results without duplicates, and cache the list for five minutes under a
 * fixed key. CountBySearch and GetBySearch first choose log databases from the search dates, then
 * run the query and turn SQL errors 208 and -2 into messages that name the databases involved.
 */
using LazyCache;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Log;
using VALRITO.Libraries.Model.Api.v4.LogAuditSearch;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// The audit manager class
    /// </summary>
    public class AuditManager : BaseManager
    {
        /// <summary>
        /// Created once in the constructor and shared by every insert, purge and select below.
        /// </summary>
        private readonly LogAudits _logAuditsContext;

        /// <summary>
        /// Initialises a new instance of <see cref="AuditManager"/>.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="currentUser">Current user</param>
        public AuditManager(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            _logAuditsContext = new LogAudits(connectionString, currentUser);
        }

        /// <summary>
        /// Save a general audit.
        /// </summary>
        /// <param name="auditLogText">Audit text</param>
        /// <param name="logAuditLevel">Audit level</param>
        public void Save(string auditLogText, LogAuditLevel logAuditLevel)
        {
            // Each call gets a new sequential Guid, so entries from separate calls are not linked;
            // callers who need several entries grouped should use the overload that takes a
            // correlationId.
            var correlationId = SequentialGuid.NewSequentialGuid();

            policy.Execute(() => _logAuditsContext.Insert(auditLogText, logAuditLevel, correlationId));
        }

        /// <summary>
        /// Save an audit.
        /// </summary>
        /// <param name="source">Source</param>
        /// <param name="function">Function</param>
        /// <param name="operation">Operation</param>
        /// <param name="duration">Duration in millisecond</param>
        /// <param name="logAuditLevel">Audit level</param>
        public void Save(string source, string function, string operation, double duration, LogAuditLevel logAuditLevel)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();
            // For source "Api", function "Get", operation "Read" and duration 12.5 this gives "Api
            // - Get: Read | Time elapsed: 12.5 ms"; the double is formatted with the current
            // culture, so the decimal separator can differ.
            var auditLogText = $"{source} - {function}: {operation} | Time elapsed: {duration} ms";

            policy.Execute(() => _logAuditsContext.Insert(auditLogText, logAuditLevel, correlationId));
        }

        /// <summary>
        /// Save an audit using correlationId.
        /// </summary>
        /// <param name="source">Source</param>
        /// <param name="function">Function</param>
        /// <param name="operation">Operation</param>
        /// <param name="correlationId">Correlation Id</param>
        /// <param name="duration">Duration in millisecond</param>
        /// <param name="logAuditLevel">Audit level</param>
        public void Save(string source, string function, string operation, Guid correlationId, double duration, LogAuditLevel logAuditLevel)
        {
            var auditLogText = $"{source} - {function}: {operation} | Time elapsed: {duration} ms";

            // Unlike the overloads above, the caller's id is used, passed through GetGuid before
            // the insert.
            policy.Execute(() => _logAuditsContext.Insert(auditLogText, logAuditLevel, GetGuid(correlationId)));
        }

        /// <summary>
        /// Save an audit.
        /// </summary>
        /// <param name="logAudit">
        /// An <see cref="LogAudit"/> object.
        /// </param>
        public void Save(LogAudit logAudit)
        {
            // The LogAudit object is inserted as given; no text or correlation id is built here.
            policy.Execute(() => _logAuditsContext.Insert(logAudit));
        }

        /// <summary>
        /// Delete audit.
        /// </summary>
        /// <param name="correlationId">
        /// The correlation identifier Guid.Empty is equal to all.
        /// </param>
        public void Purge(Guid correlationId)
        {
            // Not wrapped in policy, so a failure surfaces on the first attempt.
            _logAuditsContext.Purge(_currentUser, GetGuid(correlationId));
        }

        /// <summary>
        /// Get all audit users.
        /// </summary>
        /// <returns>List of all users from all log databases</returns>
        public List<string> GetUsers()
        {
            // The expiry is absolute, five minutes from the call that fills the entry, so users
            // added to a log database appear only after the entry expires.
            return _cache.GetOrAdd("AuditManager_GetUsers", () => GetUsersInternal(), DateTimeOffset.Now.AddMinutes(5));
        }

        /// <summary>
        /// Builds a fresh LogDatabasesManager on each cache miss rather than holding one in a
        /// field.
        /// </summary>
        private List<string> GetUsersInternal()
        {
            LogDatabasesManager logManager = new LogDatabasesManager(_connectionString, _currentUser);
            // Databases for which IsAvailable returns false are skipped without error, so the
            // result can be partial.
            List<LogDatabase> availableLogDatabases = logManager.GetAll()
                .Where(lt => logManager.IsAvailable(lt)).ToList();

            // A HashSet drops users found in more than one database; the order of the returned
            // list is not defined.
            var users = new HashSet<string>();
            foreach (var logDatabase in availableLogDatabases)
            {
                foreach (var user in _logAuditsContext.SelectUsers(logDatabase.Server, logDatabase.Database))
                {
                    users.Add(user);
                }
            }

            return users.ToList();
        }

        /// <summary>
        /// Get all audit functions.
        /// </summary>
        /// <returns>List of all functions from all log databases</returns>
        public List<string> GetFunctions()
        {
            // Same caching as GetUsers, but under its own key, so the two lists expire
            // independently.
            return _cache.GetOrAdd("AuditManager_GetFunctions", () => GetFunctionsInternal(), DateTimeOffset.Now.AddMinutes(5));
        }

        private List<string> GetFunctionsInternal()
        {
            LogDatabasesManager logManager = new LogDatabasesManager(_connectionString, _currentUser);
            List<LogDatabase> availableLogDatabases = logManager.GetAll()
                .Where(lt => logManager.IsAvailable(lt)).ToList();

            var functions = new HashSet<string>();
            foreach (var logDatabase in availableLogDatabases)
            {
                foreach (var function in _logAuditsContext.SelectFunctions(logDatabase.Server, logDatabase.Database))
                {
                    functions.Add(function);
                }
            }

            return functions.ToList();
        }

        /// <summary>
        /// Count audits by search.
        /// </summary>
        /// <param name="searchJson">All query parameters.</param>
        public int CountBySearch(LogAuditSearchJson searchJson)
        {
            // The database set is resolved before the try block, so errors while choosing
            // databases are not translated below.
            List<LogDatabase> availableLogDatabases = GetLogDatabasesByDate(searchJson.From, searchJson.To);

            try
            {
                return _logAuditsContext.CountBySearch(searchJson, availableLogDatabases);
            }
            catch (SqlException sqlException)
            {
                // Yields text such as "[srv1].[LogDb1], [srv2].[LogDb2]" for the messages below.
                string logDatabases = string.Join(", ", availableLogDatabases
                    .Select(db => $"[{db.Server}].[{db.Database}]").ToList());

                // 208 is SQL Server's invalid object name error; the wrapper keeps the
                // SqlException as inner exception.
                if (sqlException.Number == 208)
                {
                    throw new Exception($"Inaccessible, or invalid database configuration. One of these databases are unavailable or does not exist: {logDatabases}.", sqlException);
                }

                // -2 is the SqlClient timeout number.
                if (sqlException.Number == -2)
                {
                    throw new Exception($"Search failed due to a timeout in one of the following databases: {logDatabases}.", sqlException);
                }
                else
                {
                    // Any other SQL error is rethrown with its original stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Get audits by search.
        /// </summary>
        /// <param name="searchJson">All query parameters.</param>
        public List<LogAudit> GetBySearch(LogAuditSearchJson searchJson)
        {
            List<LogDatabase> availableLogDatabases = GetLogDatabasesByDate(searchJson.From, searchJson.To);

            try
            {
                // Uses the same error mapping as CountBySearch; the two catch blocks should be
                // kept in step.
                return _logAuditsContext.SelectBySearch(searchJson, availableLogDatabases);
            }
            catch (SqlException sqlException)
            {
                string logDatabases = string.Join(", ", availableLogDatabases
                    .Select(db => $"[{db.Server}].[{db.Database}]").ToList());

                if (sqlException.Number == 208)
                {
                    throw new Exception($"Inaccessible, or invalid database configuration. One of these databases are unavailable or does not exist: {logDatabases}.", sqlException);
                }

                if (sqlException.Number == -2)
                {
                    throw new Exception($"Search failed due to a timeout in one of the following databases: {logDatabases}.", sqlException);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// With no From date every available log database is returned, and To is ignored.
        /// </summary>
        private List<LogDatabase> GetLogDatabasesByDate(DateTimeOffset? fromDate, DateTimeOffset? toDate)
        {
            LogDatabasesManager logManager = new LogDatabasesManager(_connectionString, _currentUser);
            List<LogDatabase> availableLogDatabases;
            if (fromDate.HasValue)
            {
                if (!toDate.HasValue)
                {
                    // A missing To becomes the current UTC time, but only when From is set.
                    toDate = DateTimeOffset.UtcNow;
                }

                // Both values are set by this point, so the DateTime.MinValue fallbacks are not
                // reached. DateTime takes the clock time and drops the offset: a From of 10:00 at
                // +02:00 is passed as 10:00, while a defaulted To is UTC clock time.
                availableLogDatabases = logManager.SelectLogDatabasesInInterval(fromDate.HasValue ? fromDate.Value.DateTime : DateTime.MinValue, toDate.HasValue ? toDate.Value.DateTime : DateTime.MinValue, true);
            }
            else
            {
                availableLogDatabases = logManager.GetAll()
                    .Where(lt => logManager.IsAvailable(lt)).ToList();
            }

            return availableLogDatabases;
        }
    }
}
