/*
 * Returns the logical operators list, which a new LogicalOperators context loads on a cache miss
 * and which is kept for five minutes under one fixed key.
 */
using LazyCache;
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
	public class LogicalOperatorsManager : BaseManager
	{
		public LogicalOperatorsManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
		{
		}

		public IList<LogicalOperator> GetAll()
		{
			var cacheKey = "cnfg_LogicalOperators_SelectAll";
			// The key has no manager prefix, and nothing in this class invalidates it, so changes
			// show up only after the five minutes expire.
			return _cache.GetOrAdd(cacheKey, () => new LogicalOperators(_connectionString).SelectAll(), new TimeSpan(0, 5, 0));
		}
	}
}
