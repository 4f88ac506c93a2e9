/*
 * Manages log database records through a LogDatabases data context and puts short-lived caches in
 * front of the most frequent reads: the full list and the active database for one minute, and each
 * database's availability for twenty seconds. Save and Delete call InvalidateCache so the
 * "LogDatabasesManager_" entries are dropped after a change. SelectLogDatabasesInInterval and
 * GetByServerAndName work on the cached full list, so they see changes made elsewhere only after
 * that entry expires or is invalidated. Reports, maintenance and access grants go straight to the
 * data context.
 */
using LazyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Api.v4.LogDatabaseReport;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Core
{
	public class LogDatabasesManager : BaseManager
	{
		private readonly LogDatabases logDatabasesContext;

		/// <summary>
		/// These keys share the "LogDatabasesManager_" prefix that InvalidateCache passes.
		/// </summary>
		const string cacheKey_GetAll = "LogDatabasesManager_GetAll";
		const string cacheKey_GetActive = "LogDatabasesManager_GetActive";
		const string cacheKey_IsAvailable = "LogDatabasesManager_IsAvailable";


		public LogDatabasesManager(string connectionString, string domainUser) : base(connectionString, domainUser)
		{
			logDatabasesContext = new LogDatabases(connectionString, domainUser);
		}

		public List<LogDatabase> GetAll()
		{
			return _cache.GetOrAdd(cacheKey_GetAll, () => logDatabasesContext.SelectAll(), DateTimeOffset.Now.AddMinutes(1));
		}

		/// <summary>
		/// The paged overload reads the database directly and never uses the cached list; CountAll
		/// supplies the matching total.
		/// </summary>
		public List<LogDatabase> GetAll(int numberOfItems, int page, string filter, string orderBy = "")
		{
			return logDatabasesContext.SelectAll(numberOfItems, page, filter, orderBy);
		}

		public LogDatabase GetById(int logDatabaseId)
		{
			return logDatabasesContext.SelectById(logDatabaseId);
		}

		public LogDatabase GetArchiveTime(LogDatabase logDatabase)
		{
			return logDatabasesContext.SelectArchiveTime(logDatabase);
		}

		public virtual int CountAll(string filter)
		{
			return logDatabasesContext.CountAll(filter);
		}

		public List<KeyValuePair<string, string>> GetPropertiesForLogDatabase(LogDatabase logDatabase)
		{
			return logDatabasesContext.GetPropertiesForLogDatabase(logDatabase);
		}

		public LogDatabaseReport LogDatabaseReport(LogDatabase logDatabase)
		{
			return logDatabasesContext.GetLogDatabaseReport(logDatabase);
		}

		public List<LogDatabaseReportIndex> LogDatabaseReport_Indexes(LogDatabase logDatabase)
		{
			return logDatabasesContext.GetLogDatabaseReportIndexes(logDatabase);
		}

		public List<LogDatabaseReportBackup> LogDatabaseReport_Backups(LogDatabase logDatabase)
		{
			return logDatabasesContext.GetLogDatabaseReportBackups(logDatabase);
		}

		public LogDatabaseReportServer LogDatabaseReport_Server(LogDatabase logDatabase)
		{
			return logDatabasesContext.GetLogDatabaseReportServer(logDatabase);
		}

		public LogDatabaseReportInformation LogDatabaseReport_Information(LogDatabase logDatabase)
		{
			return logDatabasesContext.GetLogDatabaseReportInformation(logDatabase);
		}

		public List<LogDatabaseReportEventCount> LogDatabaseReport_EventCount(LogDatabase logDatabase)
		{
			return logDatabasesContext.GetLogDatabaseReportEventCount(logDatabase);
		}

		/// <summary>
		/// Saves a log database to log database list
		/// </summary>
		/// <param name="logDatabase"></param>
		/// <param name="correlationId"></param>
		/// <returns></returns>
		public LogDatabase Save(LogDatabase logDatabase, Guid correlationId)
		{
			LogDatabase savedLogDatabase;

			// Only a database without an id is inserted; any id, including 0, goes to Update.
			if (!logDatabase.LogDatabaseId.HasValue)

			{
				//Check to see whether logdatabase is archive
				if (logDatabase.DatabaseProperties != null)
				{
					// FirstOrDefault on key/value pairs yields a pair with a null Key when there
					// is no "Archive" entry, which the Key check below catches.
					var property = logDatabase.DatabaseProperties.FirstOrDefault(k => k.Key == "Archive");
					// Boolean.TryParse ignores case, so "true" or "True" turns on the archive
					// path, while a value such as "yes" fails to parse and leaves StartDate and
					// EndDate as given.
					if (property.Key != null && Boolean.TryParse(property.Value, out bool archive) && archive)
					{
						// Archive databases take their StartDate and EndDate from
						// SelectArchiveTime before insert, replacing any values the caller set.
						var newDbArchive = logDatabasesContext.SelectArchiveTime(logDatabase);
						logDatabase.StartDate = newDbArchive.StartDate;
						logDatabase.EndDate = newDbArchive.EndDate;
					}
				}

				savedLogDatabase = logDatabasesContext.Insert(logDatabase, GetGuid(correlationId));
			}
			else
				savedLogDatabase = logDatabasesContext.Update(logDatabase, GetGuid(correlationId));


			// Runs after both insert and update, so the next GetAll or SelectActiveLogDatabase
			// reloads, and IsAvailable entries, which share the prefix, are dropped too.
			InvalidateCache();
			return savedLogDatabase;
		}

		public void Delete(int logDatabaseId, Guid correlationId)
		{
			logDatabasesContext.Delete(logDatabaseId, GetGuid(correlationId));
			InvalidateCache();
		}

		/// <summary>
		/// Selects all log databases in a specified interval.
		/// If onlyAvailable is set to true log databases that are not available will not be returned
		/// </summary>
		/// <param name="fromDate"></param>
		/// <param name="toDate"></param>
		/// <param name="onlyAvailable"></param>
		/// <returns></returns>
		public List<LogDatabase> SelectLogDatabasesInInterval(DateTime fromDate, DateTime toDate, bool onlyAvailable = false)
		{	
			var foundLogDatabases = new List<LogDatabase>();

			// Works on the cached list, newest StartDate first, so the result keeps that order. An
			// EndDate of DateTime.MinValue means not set, and together the first two tests match
			// any open-ended database whose StartDate is before toDate. For the interval 10:00 to
			// 12:00: a database started at 08:00 with no EndDate matches the first test, one
			// started at 11:00 with no EndDate matches the second, one from 09:00 to 11:00 matches
			// the third, and one from 09:00 to 10:00 matches none, since its EndDate is not after
			// fromDate. Availability is checked only when onlyAvailable is true.
			foreach (var logDatabase in GetAll().OrderByDescending(t => t.StartDate))
			{
				// not set, but ok to use StartTime instead
				if (logDatabase.EndDate == DateTime.MinValue && logDatabase.StartDate < fromDate ||
					// Endtime is not set and StartTime is within the interval
					logDatabase.EndDate == DateTime.MinValue && (fromDate <= logDatabase.StartDate && logDatabase.StartDate < toDate) ||
					// Endtime is set to be overlapping the interval 'some log databases can start at 00:00:00 and will end at 23:59:59 - 1 micro sec'
					logDatabase.EndDate > fromDate && logDatabase.StartDate < toDate)
				{
					// Exclude databases that are not available
					if (!onlyAvailable || IsAvailable(logDatabase))
						foundLogDatabases.Add(logDatabase);
				}
			}

			return foundLogDatabases;
		}

		public LogDatabase SelectActiveLogDatabase()
		{
			return _cache.GetOrAdd(cacheKey_GetActive, () => logDatabasesContext.SelectActive(), DateTimeOffset.Now.AddMinutes(1));
		}

		public List<LogDatabase> SelectAllNoneActive(bool includeReadOnly)
		{
			return logDatabasesContext.SelectAllNoneActive(includeReadOnly);
		}

		public bool IsAvailable(LogDatabase logDatabase)
		{
			// One entry per server and database: server SRV1 and database LogA give
			// "LogDatabasesManager_IsAvailable_[SRV1].[LogA]", which InvalidateCache also clears.
			var key = $"{cacheKey_IsAvailable}_[{logDatabase.Server}].[{logDatabase.Database}]";
			return _cache.GetOrAdd(key, () => logDatabasesContext.CheckAvailability(logDatabase), DateTimeOffset.Now.AddSeconds(20));
		}

		public bool IsAvailableOnCreate(LogDatabase logDatabase)
		{
			// Uncached, unlike IsAvailable, so each check during creation goes to the data
			// context.
			return logDatabasesContext.CheckAvailabilityOnCreate(logDatabase);
		}

		public bool IsConsistent(LogDatabase logDatabase)
		{
			return logDatabasesContext.CheckConsistency(logDatabase);
		}

		public void Shrink(LogDatabase logDatabase)
		{
			logDatabasesContext.Shrink(logDatabase);
		}

		/// <summary>
		/// Reorganize all indexes that are to fragmented
		/// </summary>
		/// <param name="logDatabase"></param>
		/// <returns>Returns number of indexes reorganized</returns>
		public int IndexesReorganize(LogDatabase logDatabase)
		{
			return logDatabasesContext.IndexesReorganize(logDatabase);
		}

		public int SizeInMegabyte(LogDatabase logDatabase)
		{
			return logDatabasesContext.SizeInMegabyte(logDatabase);
		}

		public LogDatabase GetByServerAndName(string server, string databaseName)
		{
			// Matches server and database name ignoring case under the current culture.
			// SingleOrDefault returns null when nothing matches and throws if the cached list
			// holds more than one match.
			return GetAll().SingleOrDefault(l => String.Compare(l.Server, server, StringComparison.CurrentCultureIgnoreCase) == 0 &&
			String.Compare(l.Database, databaseName, StringComparison.CurrentCultureIgnoreCase) == 0);
		}

		public void GrantServicesAccess(LogDatabase logDatabase, string serviceUser, string role, Guid correlationId)
		{
			logDatabasesContext.GrantServicesAccess(logDatabase, serviceUser, role, GetGuid(correlationId));
		}

		public bool IsServerAndDatabaseNameAvailable(string server, string database)
		{
			// True only when no cached database matches the server and name case-insensitively; a
			// newly saved database is seen because Save invalidates the cached list.
			var logDb = GetByServerAndName(server, database);

			if (logDb == null)
				return true;

			return false;
		}

		public void VerifyLinkedServer(string linkedServerName)
		{
			logDatabasesContext.VerifyLinkedServer(linkedServerName);
		}

		public void InvalidateCache()
		{
			_cache.Invalidate(new List<string> { "LogDatabasesManager_" });
		}
	}
}
