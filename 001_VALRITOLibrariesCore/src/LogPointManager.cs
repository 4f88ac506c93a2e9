/*
 * Forwards log point merging and lookups to a LogPoints data context built from the same
 * connection string and user, with no caching or cache invalidation here.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
	public class LogPointManager : BaseManager
	{
		private readonly LogPoints logPointContext;

		public LogPointManager(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
			logPointContext = new LogPoints(connectionString, currentUser);
		}

		public List<LogPoint> Merge(List<LogPoint> logPoints)
		{
			return logPointContext.Merge(logPoints);
		}

		/// <summary>
		/// Both ids are nullable and passed through unchanged; SelectByEndPointIdOrMessageTypeId
		/// decides how a null id affects the match.
		/// </summary>
		public List<LogPoint> GetByEndPointIdOrMessageTypeId(int? endPointId, int? messageTypeId)
		{
			return logPointContext.SelectByEndPointIdOrMessageTypeId(endPointId, messageTypeId);
		}

		public List<LogPoint> GetByMetrics(List<Metric> metrics)
		{
			return logPointContext.SelectByMetrics(metrics);
		}

    }
}
