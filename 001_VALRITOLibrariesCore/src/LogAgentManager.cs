/*
 * Manages log agent records by forwarding to a LogAgents data context built from the same
 * connection string and user, with BaseManager's _cache in front of two lookups by value id. Reads
 * pass an includeDeleted flag: the GetAll variants include soft-deleted agents and the
 * GetAllActive variants exclude them. Save and Delete call InvalidateCache afterwards, so the
 * cached entries, whose keys all start with "LogAgentManager_", are dropped after a change.
 * CreateIfNotExistsByValueId finds, inserts or restores an agent and caches the outcome for one
 * minute.
 */
using LazyCache;
using VALRITO.Libraries.Core.Extensions;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
	public class LogAgentManager : BaseManager
	{
		private readonly LogAgents logAgentsContext;

		public LogAgentManager(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
			logAgentsContext = new LogAgents(connectionString, currentUser);
		}

		public List<LogAgent> GetAll()
		{
			return logAgentsContext.SelectAll(includeDeleted: true);
		}

		public List<LogAgent> GetAllActive()
		{
			return logAgentsContext.SelectAll(includeDeleted: false);
		}

		/// <summary>
		/// Paged variant with includeDeleted true; CountAll with the same filter and value id gives
		/// the total for the same set.
		/// </summary>
		public List<LogAgent> GetAll(int numberOfItems, int page, string filter, long? filterByLogAgentValueId, string orderBy = null)
		{
			return logAgentsContext.SelectAll(true, numberOfItems, page, filter, filterByLogAgentValueId, orderBy);
		}

		public List<LogAgent> GetAllActive(int numberOfItems, int page, string filter, long? filterByLogAgentValueId, string orderBy = null)
		{
			return logAgentsContext.SelectAll(false, numberOfItems, page, filter, filterByLogAgentValueId, orderBy);
		}

		public List<LogAgent> GetAllByLogViewId(int messageViewId)
		{
			return logAgentsContext.SelectAllByLogViewId(messageViewId, includeDeleted: true);
		}

		public List<LogAgent> GetAllActiveByLogViewId(int logViewId)
		{
			return logAgentsContext.SelectAllByLogViewId(logViewId, includeDeleted: false);
		}

		public LogAgent GetById(int logAgentId)
		{
			return logAgentsContext.SelectById(logAgentId);
		}

		public LogAgent GetByName(string name)
		{
			return logAgentsContext.SelectByName(name);
		}

		public int CountAll(string filter, long? filterByLogAgentValueId)
		{
			return logAgentsContext.CountAll(true, filter, filterByLogAgentValueId);
		}

		public int CountAllActive(string filter, long? filterByLogAgentValueId)
		{
			return logAgentsContext.CountAll(includeDeleted: false, filter, filterByLogAgentValueId);
		}

		public void Delete(LogAgent logAgent, Guid correlationId)
		{
			logAgentsContext.Delete(logAgent, GetGuid(correlationId));
			InvalidateCache();
		}

		public void Restore(LogAgent logAgent, Guid correlationId)
		{
			logAgentsContext.Restore(logAgent, GetGuid(correlationId));
			// Sets the flag on the caller's object as well, so the instance passed in reads as
			// restored without a fresh select.
			logAgent.IsDeleted = false;
		}

		public LogAgent Save(LogAgent logAgent, Guid correlationId)
		{
			LogAgent savedLogAgent;

			// A LogAgentId that is null or not above zero counts as new: 0 leads to Insert, while
			// 42 leads to Update.
			if (logAgent.LogAgentId != null && logAgent.LogAgentId > 0)
				savedLogAgent = logAgentsContext.Update(logAgent, GetGuid(correlationId));

			else
				savedLogAgent = logAgentsContext.Insert(logAgent, GetGuid(correlationId));

			// Drops cached results such as IsLogAgentBizTalkLogAgent answers, which could
			// otherwise reflect the state before this save for up to five minutes.
			InvalidateCache();

			return savedLogAgent;
		}

	    public bool IsLogAgentBizTalkLogAgent(long logAgentValueId)
	    {
	        // One cache entry per value id: value id 7 uses
	        // "LogAgentManager_IsLogAgentBizTalkLogAgent_7". The lookup runs only on a miss, and
	        // the answer lives five minutes unless InvalidateCache runs first.
	        string cacheKey = $"LogAgentManager_IsLogAgentBizTalkLogAgent_{logAgentValueId}";

	        return _cache.GetOrAdd(cacheKey, () => IsLogAgentBizTalkLogAgentInternal(logAgentValueId), DateTimeOffset.Now.AddMinutes(5));
	    }

	    private bool IsLogAgentBizTalkLogAgentInternal(long logAgentValueId)
	    {
	        var logAgent = logAgentsContext.SelectByValueId(logAgentValueId);
	        // False both when no agent has this value id and when one exists but its
	        // BizTalkLogAgent is null.
	        if (logAgent?.BizTalkLogAgent != null)
	            return true;
	        return false;
	    }


		/// <summary>
		/// Creates a logagent if the logagent does not exist by its id. 
		/// <para />
		/// This should only be done from the enqueuer where multiple concurrent calls can be executed which would result in duplicated serviceNames!
		/// </summary>
		/// <param name="logAgentValueId"></param>
		/// <param name="correlationId"></param>
		/// <returns></returns>
		public LogAgent CreateIfNotExistsByValueId(long logAgentValueId, Guid correlationId)
		{
			// one minute caching because of possibility of multiple concurrent calls to this method.
			// This is safe since the values are not changed in this method, not though in general.
			var cacheEnq = $"LogAgentManager_ValueId_{logAgentValueId}";
			// Within the minute, repeat calls with the same value id get the cached agent back
			// without touching the database.
			return _cache.GetOrAdd(cacheEnq, () => CreateIfNotExistsByValueIdInternal(logAgentValueId, GetGuid(correlationId)), new TimeSpan(0, 1, 0));
		}

		internal LogAgent CreateIfNotExistsByValueIdInternal(long logAgentValueId, Guid correlationId)
		{
			// The IsDeleted branch below relies on this lookup being able to return a soft-deleted
			// agent.
			var logAgent = logAgentsContext.SelectByValueId(logAgentValueId);

			if (logAgent == null)
			{
				// A missing agent is created with a placeholder name and description; for value id
				// 7 the name becomes "Not Set (Value Id 7)".
				logAgent = logAgentsContext.Insert(new LogAgent
				{
					LogAgentValueId = logAgentValueId,
					Description = "Inserted from some external service",
					Name = $"Not Set (Value Id {logAgentValueId})"
				}, GetGuid(correlationId));
			}
			else if (logAgent.IsDeleted) // Restore it
			{
				logAgentsContext.Restore(logAgent, GetGuid(correlationId));
				// Reads the agent again after restoring, so the returned object carries the stored
				// state instead of the deleted copy.
				logAgent = logAgentsContext.SelectByValueId(logAgentValueId);
			}

			return logAgent;
		}

		public LogAgent GetByLogAgentValueId(long logAgentValueId)
		{
			return logAgentsContext.SelectByValueId(logAgentValueId);
		}

		public bool IsNameAvailable(string logAgentName)
		{
			var logAgent = logAgentsContext.SelectByName(logAgentName);

			// The name counts as available only when SelectByName finds nothing; whether
			// soft-deleted agents block a name depends on that select.
			if (logAgent == null)
				return true;

			return false;
		}

		public void InvalidateCache()
		{
			// Passes the "LogAgentManager_" prefix that both cache keys in this class start with.
			_cache.Invalidate(new List<string> { "LogAgentManager_" });
		}
	}
}
