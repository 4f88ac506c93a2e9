/*
 * Looks up log status codes by id or by log agent through a LogStatusCodes data context. Unlike
 * the other managers, it does not derive from BaseManager, so it has no cache.
 */
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
	public class LogStatusCodeManager
	{
		private readonly LogStatusCodes logStatusContext;

		public LogStatusCodeManager(string connectionString, string domainUser)
		{
			logStatusContext = new LogStatusCodes(connectionString, domainUser);
		}

		public LogStatusCode GetById(int logStatusCodeId)
		{
			return logStatusContext.SelectById(logStatusCodeId);
		}
		public List<LogStatusCode> GetByLogAgent(int logAgentId)
		{
			return logStatusContext.SelectByLogAgent(logAgentId);
		}
	}
}
